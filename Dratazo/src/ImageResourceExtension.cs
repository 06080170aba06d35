/*
 * XAML markup extension that loads an image embedded in this assembly by its resource name.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Dratazo
{
    [ContentProperty("Source")]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // A missing Source yields no image.
            if (Source == null)
            {
                return null;
            }

            return ImageSource.FromResource(Source, typeof(ImageResourceExtension).Assembly);
        }
    }
}

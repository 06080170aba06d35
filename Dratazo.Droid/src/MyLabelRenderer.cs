/*
 * Renders MyLabel as a standard label whose native text view uses the neuropol.ttf font from the
 * app assets. The font is loaded from the assets each time an element is set.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Xaml;
using Android.Widget;
using Android.Graphics;

[assembly: ExportRenderer(typeof(Dratazo.MyLabel), typeof(Dratazo.Droid.MyLabelRenderer))]

namespace Dratazo.Droid
{
    public class MyLabelRenderer : LabelRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            var label = Control;
            Typeface font = Typeface.CreateFromAsset(Forms.Context.Assets, "neuropol.ttf");
            label.Typeface = font;
        }
    }
}

/*
 * Renders the shared CustomSliderFromView as a native VerticalSlider and keeps the two in step.
 * The native control is created once, with a thumb drawable and a transparent track. Dragging
 * copies Progress into Element.Value, and a layout change copies Element.Value back. A property
 * change of the element copies its minimum, maximum and orientation to the control. The property
 * handler moves from the old element to the new one when the element changes.
 */
using Android.Widget;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Xaml;

[assembly: ExportRenderer(typeof(Dratazo.CustomSliderFromView), typeof(Dratazo.Droid.CustomSliderRenderer))]

namespace Dratazo.Droid
{
    class CustomSliderRenderer : ViewRenderer<CustomSliderFromView, VerticalSlider>
    {
        private VerticalSlider UIVerticalSlider = null;

        protected override void OnElementChanged(ElementChangedEventArgs<CustomSliderFromView> _E)
        {
            base.OnElementChanged(_E);

            if (Control == null)
            {
                UIVerticalSlider = new VerticalSlider(Context);
                SetNativeControl(UIVerticalSlider);

                Control.ProgressChanged += ValueOfSliderChanged;
                Control.LayoutChange += LayoutChanged;

                SliderInit(Control);
            }

            if (_E.OldElement != null)
            {
                _E.OldElement.PropertyChanged -= ElementOnPropertyChanged;
            }

            if (_E.NewElement != null)
            {
                _E.NewElement.PropertyChanged += ElementOnPropertyChanged;
            }
        }

        void SliderInit(VerticalSlider _Control)
        {
            // Looks up a drawable named "SliderThumb" in the app resources.
            var drawable = Xamarin.Forms.Platform.Android.ResourceManager.GetDrawable(Resources, "SliderThumb");
            _Control.SetThumb(drawable);
            _Control.ProgressDrawable = new Android.Graphics.Drawables.ColorDrawable(Android.Graphics.Color.Transparent);
        }

        void LayoutChanged(object _Sender, Android.Views.View.LayoutChangeEventArgs _E)
        {
            Control.Progress = Element.Value;
        }

        void ValueOfSliderChanged(object _Sender, SeekBar.ProgressChangedEventArgs _E)
        {
            // Two-way sync back to the Forms element.
            Element.Value = Control.Progress;
        }

        void ElementOnPropertyChanged(object _Sender, System.ComponentModel.PropertyChangedEventArgs _E)
        {
            if (Control == null)
                return;

            // Any property change, whichever property it is, copies all three values; Value itself
            // is not copied here.
            Control.Min = Element.Minimum;
            Control.Max = Element.Maximum;
            Control.Orientation = Element.Orientation;
        }
    }
}

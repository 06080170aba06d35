/*
 * Declares a view with no drawing code of its own, exposing integer Value, Minimum and Maximum
 * plus an Orientation as two-way bindable properties. Each CLR setter raises its matching event
 * with the old and new values before storing the new one. The event fires even when the value is
 * unchanged. Writes made straight through SetValue, as bindings do, skip the setter and raise
 * nothing. Nothing keeps Value between Minimum and Maximum.
 */
using System;
using Xamarin.Forms;

namespace Dratazo
{
    public class CustomSliderFromView : View
    {
        /// <summary>
        /// All four events reuse ValueChangedEventArgs, whose values are doubles, so the integers
        /// are widened.
        /// </summary>
        public event EventHandler<ValueChangedEventArgs> ValueChanged;
        public event EventHandler<ValueChangedEventArgs> MaximumChanged;
        public event EventHandler<ValueChangedEventArgs> MinimumChanged;
        public event EventHandler<ValueChangedEventArgs> OrientationChanged;

        public enum eOrientation
        {
            VerticalUp,
            VerticalDown,
            HorizontalLeftToRight,
            HorizontalRightToLeft,
        }

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }         
            // The old value is read before SetValue, so handlers see the previous value as
            // OldValue.
            set 
            { 
                if(ValueChanged != null)
                    ValueChanged(this, new ValueChangedEventArgs((int)GetValue(ValueProperty), value));

                SetValue(ValueProperty, value); 
            }
        }

        public int Maximum
        {
            get { return (int)GetValue(MaximumProperty); }           
            set
            {
                if (MaximumChanged != null)
                    MaximumChanged(this, new ValueChangedEventArgs((int)GetValue(MaximumProperty), value));

                SetValue(MaximumProperty, value); 
            }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set
            {
                if (MinimumChanged != null)
                    MinimumChanged(this, new ValueChangedEventArgs((int)GetValue(MinimumProperty), value));

                SetValue(MinimumProperty, value); 
            }
        }

        public eOrientation Orientation
        {
            get { return (eOrientation)GetValue(OrientationProperty); }
            set
            {
                // The enum is cast to int, so handlers get member positions, for example
                // VerticalUp as 0 and HorizontalRightToLeft as 3.
                if (OrientationChanged != null)
                    OrientationChanged(this, new ValueChangedEventArgs((int)GetValue(OrientationProperty), (int)value));

                SetValue(OrientationProperty, value); }
        }

        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create<CustomSliderFromView, int>(p => p.Value, default(int), BindingMode.TwoWay);
        /// <summary>
        /// Maximum defaults to 100; Value and Minimum default to 0.
        /// </summary>
        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create<CustomSliderFromView, int>(p => p.Maximum, 100, BindingMode.TwoWay);
        public static readonly BindableProperty MinimumProperty =
            BindableProperty.Create<CustomSliderFromView, int>(p => p.Minimum, default(int), BindingMode.TwoWay);
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create<CustomSliderFromView, eOrientation>(p => p.Orientation, eOrientation.HorizontalLeftToRight, BindingMode.TwoWay);
    }
}

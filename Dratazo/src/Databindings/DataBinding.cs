/*
 * Holds view-model state for battery and layout display as properties. Each property raises
 * PropertyChanged through the shared SetProperty helper, and only when its value actually changes.
 * Setting MobileBatteryValue or DratazoPackBatteryValue also writes the matching formatted percent
 * string. So one set can raise two notifications: first for the string, then for the number. The
 * battery getters clamp their stored values by writing back to the field, and that write raises no
 * notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Dratazo.Databindings
{
    public class DataBinding : INotifyPropertyChanged
    {
        private bool uiUpdateAsync;
        

        public bool UIUpdateAsync
        {
            set
            {
                SetProperty(ref this.uiUpdateAsync, value);
            }

            get
            {
                return this.uiUpdateAsync;
            }
        }

        BatteryStatus mobileBatteryIsCharging = BatteryStatus.Unknown;
        public BatteryStatus MobileBatteryIsCharging
        {
            set
            {
                SetProperty(ref this.mobileBatteryIsCharging, value);
            }

            get
            {
                return this.mobileBatteryIsCharging;
            }
        }



        double deviceWidth;
        public double DeviceWidth
        {
            set
            {
                SetProperty(ref this.deviceWidth, value);
            }

            get
            {
                return this.deviceWidth;
            }
        }


        double deviceHeight;
        public double DeviceHeight
        {
            set
            {
                SetProperty(ref this.deviceHeight, value);
            }

            get
            {
                return this.deviceHeight;
            }
        }
        
        double batteryFillDelta = 0.13;
        public double BatteryFillDelta
        {
            set
            {
                SetProperty(ref this.batteryFillDelta, value);
            }

            get
            {
                return this.batteryFillDelta;
            }
        }


        bool bluetoothTalkDevice = true;




        string dratazoPackLoading = "false";
        public string DratazoPackLoading
        {
            set
            {
                SetProperty(ref this.dratazoPackLoading, value);
            }

            get
            {
                return this.dratazoPackLoading;
            }
        }

        int mobileBatteryValue = 0;
        public int MobileBatteryValue
        {
            set
            {
                // The string is built before the number is stored, so its notification comes
                // first. "00" pads to at least two digits: 7 gives " 07%" and 100 gives " 100%".
                // The string uses the unclamped value, so 120 gives " 120%" while the getter
                // returns 100.
                MobileBatteryValueString = " " + value.ToString("00") + "%";
                SetProperty(ref this.mobileBatteryValue, value);
            }

            get
            {
				// Clamps only the upper bound, overwriting the field without notifying listeners.
				// Negative values pass through unchanged.
				if (mobileBatteryValue > 100)
				{
					mobileBatteryValue = 100;
				}

                return this.mobileBatteryValue;
            }
        }


        int dratazoPackBatteryValue = 0;
        public int DratazoPackBatteryValue
        {
            set
            {
				// Readings of 5 or below become 0 before formatting, so 4 is shown as " 00%" and
				// stored as 0.
				if (value <= 5)
				{
					value = 0;
				}

                DratazoPackBatteryValueString = " " + value.ToString("00") + "%";
                SetProperty(ref this.dratazoPackBatteryValue, value);
            }

            get
            {
				// Same silent upper clamp as the mobile value. A stored 150 reads as 100 while the
				// string still says " 150%".
				if (dratazoPackBatteryValue > 100)
				{
					dratazoPackBatteryValue = 100;
				}

				if (dratazoPackBatteryValue <= 5)
				{
					dratazoPackBatteryValue = 0;
				}

                return this.dratazoPackBatteryValue;
            }
        }

        /// <summary>
        /// Starts as "0%", without the leading space and padding the setter produces. This lasts
        /// until MobileBatteryValue is first assigned, and assigning 0 then changes it to " 00%".
        /// </summary>
        string mobileBatteryValueString = "0%";
        public string MobileBatteryValueString
        {
            set
            {
                SetProperty(ref this.mobileBatteryValueString, value);
            }

            get
            {
                return this.mobileBatteryValueString;
            }
        }

        string dratazoPackBatteryValueString = "0%";
        public string DratazoPackBatteryValueString
        {
            set
            {
                SetProperty(ref this.dratazoPackBatteryValueString, value);
            }

            get
            {
                return this.dratazoPackBatteryValueString;
            }
        }

        double mobileBatteryFillImageValue = 0;
        public double MobileBatteryFillImageValue
        {
            set
            {
                SetProperty(ref this.mobileBatteryFillImageValue, value);
            }

            get
            {
                return this.mobileBatteryFillImageValue;
            }
        }

        double dratazoPackBatteryFillImageValue = 0;
        public double DratazoPackBatteryFillImageValue
        {
            set
            {
                SetProperty(ref this.dratazoPackBatteryFillImageValue, value);
            }

            get
            {
                return this.dratazoPackBatteryFillImageValue;
            }
        }

        string msliderTextBinding = "0%";
        public string mSliderTextBinding
        {
            set
            {
                SetProperty(ref this.msliderTextBinding, value);
            }

            get
            {
                return this.msliderTextBinding;
            }
        }

        string dsliderTextBinding = "0%";
        public string dSliderTextBinding
        {
            set
            {
                SetProperty(ref this.dsliderTextBinding, value);
            }

            get
            {
                return this.dsliderTextBinding;
            }
        }

        /// <summary>
        /// Compares with EqualityComparer&lt;T&gt;.Default, so ints, doubles and strings are
        /// compared by value and an unchanged set raises nothing. The backing field is assigned
        /// through ref. CallerMemberName fills _Name with the calling property's name, so setting
        /// DeviceWidth raises "DeviceWidth". The null check skips raising the event when there are
        /// no subscribers.
        /// </summary>
        void SetProperty<T>(ref T _OldValue, T _NewValue, [CallerMemberNameAttribute]string _Name= "")
        {
            if(!EqualityComparer<T>.Default.Equals(_OldValue, _NewValue))
            {
                _OldValue = _NewValue;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(_Name));
                }
            }    
        }

        /// <summary>
        /// Raised only from SetProperty, once per changed property.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
            

    }
}

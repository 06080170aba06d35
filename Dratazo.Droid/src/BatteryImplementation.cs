/*
 * Exposes the device battery to shared Xamarin.Forms code as the IBattery dependency service. Each
 * property registers a null receiver for the sticky battery-changed broadcast, reads the extras it
 * needs from the returned intent, and disposes the intent and the filter. The charge percent is
 * scaled from the level and scale extras. The status treats any plugged-in source as charging
 * before it looks at the reported status, and the power source is chosen from the plug type alone.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(Dratazo.Droid.BatteryImplementation))]

namespace Dratazo.Droid
{
    // You should use the Application Context because the reference will exist for the lifetime of your process
    // and Application and Context do not introduce any memory leak.

    public class BatteryImplementation : IBattery
    {
        /// <summary>
        /// DependencyService creates the instance through this parameterless constructor.
        /// </summary>
        public BatteryImplementation()
        {
        }

        public int RemainingChargePercent
        {
            get
            {
                try
                {
                    // Registering with a null receiver only returns the current sticky battery
                    // intent; no receiver stays registered.
                    using (var filter = new IntentFilter(Intent.ActionBatteryChanged))
                    {
                        using (var battery = Application.Context.RegisterReceiver(null, filter))
                        {
                            int level = battery.GetIntExtra(BatteryManager.ExtraLevel, -1);
                            int scale = battery.GetIntExtra(BatteryManager.ExtraScale, -1);
                            // The level is scaled to 100 and floored. For example, level 37 of
                            // scale 50 gives floor(74.0) = 74.
                            return (int)Math.Floor(level * 100D / scale);
                        }
                    }
                }
                catch
                {
                    // The catch rethrows unchanged, so any failure reaches the caller.
                    throw;
                }
            }
        }

        /// <summary>
        /// Any recognised plug type returns Charging first. A full battery on a charger therefore
        /// reports Charging, not Full; only an unplugged device reaches the switch over the raw
        /// status.
        /// </summary>
        public BatteryStatus Status
        {
            get
            {
                try
                {
                    using (var filter = new IntentFilter(Intent.ActionBatteryChanged))
                    {
                        using (var battery = Application.Context.RegisterReceiver(null, filter))
                        {
                            int status = battery.GetIntExtra(BatteryManager.ExtraStatus, -1);
                            bool isCharging = status == (int)BatteryStatus.Charging || status == (int)BatteryStatus.Full;
                            int chargePlug = battery.GetIntExtra(BatteryManager.ExtraPlugged, -1);
                            bool usbCharge = chargePlug == (int)BatteryPlugged.Usb;
                            bool acCharge = chargePlug == (int)BatteryPlugged.Ac;
                            bool wirelessCharge = chargePlug == (int)BatteryPlugged.Wireless;

                            if (usbCharge || acCharge || wirelessCharge)
                            {
                                return BatteryStatus.Charging;
                            }

                            // Reached only when no known plug is reported. For example,
                            // Discharging gives Discharging, while a code outside the four cases,
                            // including the -1 default for a missing extra, gives Unknown.
                            switch (status)
                            {
                                case (int)Android.OS.BatteryStatus.Charging:
                                    {
                                        return BatteryStatus.Charging;
                                    }
                                case (int)Android.OS.BatteryStatus.Discharging:
                                    {
                                        return BatteryStatus.Discharging;
                                    }
                                case (int)Android.OS.BatteryStatus.Full:
                                    {
                                        return BatteryStatus.Full;
                                    }
                                case (int)Android.OS.BatteryStatus.NotCharging:
                                    {
                                        return BatteryStatus.NotCharging;
                                    }
                                default:
                                    {
                                        return BatteryStatus.Unknown;
                                    }
                            }
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The plug extra is compared for equality, so at most one of the three flags is true. A
        /// value matching none of them, including the -1 default, returns Battery; otherwise AC,
        /// USB and wireless are checked in that order.
        /// </summary>
        public PowerSource PowerSource
        {
            get
            {
                try
                {
                    using (var filter = new IntentFilter(Intent.ActionBatteryChanged))
                    {
                        using (var battery = Application.Context.RegisterReceiver(null, filter))
                        {
                            int status = battery.GetIntExtra(BatteryManager.ExtraStatus, -1);
                            bool isCharging = status == (int)BatteryStatus.Charging || status == (int)BatteryStatus.Full;

                            // How are we charging?
                            int chargePlug = battery.GetIntExtra(BatteryManager.ExtraPlugged, -1);
                            bool usbCharge = chargePlug == (int)BatteryPlugged.Usb;
                            bool acCharge = chargePlug == (int)BatteryPlugged.Ac;
                            bool wirelessCharge = chargePlug == (int)BatteryPlugged.Wireless;

                            // Return powersource
                            if (!(usbCharge || acCharge || wirelessCharge))
                            {
                                return PowerSource.Battery;
                            }

                            if (acCharge)
                            {
                                return PowerSource.Ac;
                            }

                            if (usbCharge)
                            {
                                return PowerSource.Usb;
                            }

                            if (wirelessCharge)
                            {
                                return PowerSource.Wireless;
                            }

                            return PowerSource.Other;
                        }
                    }
                }
                catch
                {
                    throw;
                }
            }
        }
    }
}

/*
 * Defines the power source and charge status enums, and IBattery, which gives read-only access to
 * remaining charge percent, charging status and power source.
 */
namespace Dratazo
{
    public enum PowerSource
    {
        Battery,
        Ac,
        Usb,
        Wireless,
        Other
    }

    public enum BatteryStatus
    {
        Charging,
        Discharging,
        Full,
        NotCharging,
        Unknown
    }



    public interface IBattery
    {
        int RemainingChargePercent { get; }

        BatteryStatus Status { get; }

        PowerSource PowerSource { get; }
    }
}

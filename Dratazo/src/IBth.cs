/*
 * Defines the Bluetooth contract: connecting and disconnecting by device name, adapter readiness,
 * background update control, and paired async request and synchronous read methods for pack
 * battery and charging state. It also defines charge start and stop, and a smaller internal
 * interface with battery and standby-status calls.
 */
using System.Threading.Tasks;

namespace Dratazo
{
    public interface IBth
    {
        Task Connect(string _DeviceName);
        Task Disconnect();

        string Connected();
        bool BLEAdapterReady();
        void StartBackgroundThreadBLEUpdate();
        void StopBackgroundThreadBLEUpdate();

        Task RequestDrataZoBattery();
        int DrataZoBatteryValue();
        Task IsChargingSelf();
        string IsChargingSelfValue();

        Task StartCharging();
        Task StopCharging();


        bool NoRequestRunningYouAreAllowedToSendANewOne();
    }

    interface IBthDratazoConnect
    {
        void GetBattery();
        void Status(bool _Standby);
    }


}

/*
 * Connects to a bonded Bluetooth LE peer by name, finds three GATT characteristics and serves
 * battery, charging-state and on/off requests from shared code as the IBth dependency service. Bth
 * is itself the GATT callback: Connect runs ConnectToDeviceAsync on the pool,
 * OnConnectionStateChange starts service discovery, and OnServicesDiscovered stores the
 * characteristics. The flags ReadChar, WriteChar and SearchServiceChar, shared between the request
 * methods and the callbacks, keep requests one at a time. Each request waits in
 * WaitForCleanCharacteristicsBeforeReturn before and after its GATT call, and the matching
 * callback clears the flag. CleanupAfterDC resets the connection state on disconnect or timeout.
 */
using Android.Bluetooth;
using Android.Content;
using Android.Runtime;
using System;
using Java;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;

[assembly: Xamarin.Forms.Dependency(typeof(Dratazo.Droid.Bth))]

namespace Dratazo.Droid
{
    public class Bth : BluetoothGattCallback, IBth
    {
        /// <summary>
        /// Set in OnCharacteristicWrite from the text just written: 1 after "on", 0 after "off", -1
        /// after "dfu".
        /// </summary>
        public int IsCharging = 0;
        /// <summary>
        /// Last battery percent read from the peer, clamped to 0..100. It keeps its previous value
        /// when no usable read happens.
        /// </summary>
        public int DratazoBattery = 0;
        /// <summary>
        /// Kept as the text "true" or "false", like the result of Connected().
        /// </summary>
        public string IsChargingSelfState = "false";

        /// <summary>
        /// Non-null while a connection attempt or a connection is active, so Connect does nothing
        /// during that time; CleanupAfterDC sets it back to null.
        /// </summary>
        private Task WorkingTask = null;
        /// <summary>
        /// Holds the token of the latest connect attempt, so CleanupAfterDC can stop that attempt's
        /// retry loop.
        /// </summary>
        private CancellationTokenSource CancellationTokenSourceReference = null;

        private BluetoothAdapter adapterReference = null;
        private BluetoothDevice device = null;
        private BluetoothGatt gatt = null;

        // GATT - Characteristics bzw. Sensoren
        private BluetoothGattCharacteristic char_DratazoBattery = null;
        private BluetoothGattCharacteristic char_onoff = null;
        private BluetoothGattCharacteristic char_DratazoCharging = null; // read- and writable

        /// <summary>
        /// Set before a characteristic read and cleared in OnCharacteristicRead.
        /// </summary>
        private bool ReadChar;
        /// <summary>
        /// Set before a characteristic write and cleared in OnCharacteristicWrite.
        /// </summary>
        private bool WriteChar;
        /// <summary>
        /// Set in Connect and cleared when the characteristics are stored or on cleanup.
        /// </summary>
        private bool SearchServiceChar;

        /// <summary>
        /// Pause in milliseconds after each finished request, applied by the second wait call.
        /// </summary>
        public int StandardThreadDelayBetweenBLECalls = 250;

        private string LogInformation;

        /// <summary>
        /// Registered for UPDATE_STRING after Connect, so the background service's broadcasts reach
        /// it.
        /// </summary>
        private CustomBroadcastReceiver MyReceiver;

        public Bth()
        {
        }

        /// <summary>
        /// Constructor used by the Java bridge when it wraps an existing Java object.
        /// </summary>
        public Bth(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        void RegisterBroadcastReceiver()
        {
            IntentFilter filter = new IntentFilter(CustomBroadcastReceiver.UPDATE_STRING);
            filter.AddCategory(Intent.CategoryDefault);

            // A link the peer dropped leaves the earlier receiver registered; it is undone first.
            UnRegisterBroadcastReceiver();
            MyReceiver = new CustomBroadcastReceiver();

            Android.App.Application.Context.RegisterReceiver(MyReceiver, filter);
        }

        void UnRegisterBroadcastReceiver()
        {
            if (MyReceiver != null)
            {
                Android.App.Application.Context.UnregisterReceiver(MyReceiver);
                MyReceiver = null;
            }
        }

        /// <summary>
        /// Does nothing while WorkingTask is set. When the attempt ends, it registers the receiver
        /// and starts the background service, whether or not a link was made.
        /// </summary>
        public async Task Connect(string _DeviceName)
        {
            if (WorkingTask == null)
            {
                // Blocks all requests until OnServicesDiscovered clears it through
                // StoreGattCharacteristics; set before connecting, so an early discovery is not
                // missed.
                SearchServiceChar = true;

                WorkingTask = Task.Run(() => ConnectToDeviceAsync(_DeviceName));
                await WorkingTask;

                // Registration is undone in Disconnect; Disconnect without an earlier Connect
                // has no receiver to unregister.
                RegisterBroadcastReceiver();
                StartBackgroundThreadBLEUpdate();
            }
        }

        /// <summary>
        /// StopCharging runs first, while gatt still exists, so "off" is written before the cleanup
        /// drops the link; without a link it only waits.
        /// </summary>
        public async Task Disconnect()
        {
            // Falls noch im Chargingmode falscher Response auf letzten BLE Call
            await StopCharging();

            UnRegisterBroadcastReceiver();
            CleanupAfterDC();
            StopBackgroundThreadBLEUpdate();
        }

        /// <summary>
        /// Spins until no flag is set or 10 s have passed, then waits _MilliSecondsDelay. On
        /// timeout the stuck flags are cleared so later requests can proceed, and a stuck discovery
        /// also triggers a reconnect to "DRATAZO_PACK".
        /// </summary>
        public async Task WaitForCleanCharacteristicsBeforeReturn(int _MilliSecondsDelay, string _Caller)
        {
            int MillisecondsBeforeTimeout = 10 * 1000; // Wait 10 seconds
            Stopwatch ConnectionTimeoutTimer = new Stopwatch();
            ConnectionTimeoutTimer.Start();

            // sleeping - Blocking method in here
            while (!NoRequestRunningYouAreAllowedToSendANewOne() && ConnectionTimeoutTimer.ElapsedMilliseconds < MillisecondsBeforeTimeout)
            {
            }

            // A discovery that never answered forces a new connection; the cleanup drops the old
            // one and clears WorkingTask, so Connect really connects again.
            if (SearchServiceChar && ConnectionTimeoutTimer.ElapsedMilliseconds >= MillisecondsBeforeTimeout)
            {
                ReadChar = false;
                WriteChar = false;
                SearchServiceChar = false;

                // falls lange keine Serviceantwort kam dann reconnect
                CleanupAfterDC();
                await Connect("DRATAZO_PACK");
            }
            else if (ConnectionTimeoutTimer.ElapsedMilliseconds >= MillisecondsBeforeTimeout)
            {
                ReadChar = false;
                WriteChar = false;
            }

            ConnectionTimeoutTimer.Reset();
            ConnectionTimeoutTimer.Stop();

            await Task.Delay(_MilliSecondsDelay);
        }

        /// <summary>
        /// Called from Disconnect, from a failed or dropped link, and after connect and discovery
        /// timeouts. Afterwards Connected() returns "false" and Connect may start a new attempt.
        /// The stored characteristics are kept, but every request also checks gatt, which is now
        /// null.
        /// </summary>
        public void CleanupAfterDC()
        {
            if (CancellationTokenSourceReference != null)
            {
                // Cancelling stops a ConnectToDeviceAsync loop that is still retrying.
                CancellationTokenSourceReference.Cancel();
            }

            CancellationTokenSourceReference = null;

            adapterReference = null;
            device = null;
            // The client is disconnected and closed, so it frees its slot in the Bluetooth stack.
            if (gatt != null)
            {
                gatt.Disconnect();
                gatt.Close();
            }
            gatt = null;

            WorkingTask = null;

            ReadChar = false;
            WriteChar = false;
            SearchServiceChar = false;
        }

        public void StartBackgroundThreadBLEUpdate()
        {
            // Starting a service that is already running only calls OnStartCommand again, which
            // starts no second loop.
            Intent ToStartService = new Intent(Android.App.Application.Context, typeof(BackgroundBLEUpdateService));
            Android.App.Application.Context.StartService(ToStartService);
        }

        public void StopBackgroundThreadBLEUpdate()
        {
            Intent ToStopService = new Intent(Android.App.Application.Context, typeof(BackgroundBLEUpdateService));
            Android.App.Application.Context.StopService(ToStopService);
        }

        public bool BLEAdapterReady()
        {
            return BluetoothAdapter.DefaultAdapter.IsEnabled;
        }

        /// <summary>
        /// Returns "true" only when the adapter, device and gatt are all set, Bluetooth is on and
        /// the device is bonded.
        /// </summary>
        public string Connected()
        {
            if (adapterReference != null && device != null && gatt != null && BluetoothAdapter.DefaultAdapter.IsEnabled && device.BondState == Bond.Bonded)
            {
                return "true";
            }
            return "false";
        }

        /// <summary>
        /// Waits for a free channel, starts a read, then waits again until OnCharacteristicRead
        /// clears ReadChar; the value is then taken from the characteristic's stored bytes.
        /// </summary>
        public async Task RequestDrataZoBattery()
        {
            await WaitForCleanCharacteristicsBeforeReturn(50, "RequestDrataZoBattery()");
            if (char_DratazoBattery != null && gatt != null)
            {
                ReadChar = true;
                gatt.ReadCharacteristic(char_DratazoBattery);

                await WaitForCleanCharacteristicsBeforeReturn(StandardThreadDelayBetweenBLECalls, "RequestDrataZoBattery()");

                byte[] charValue = char_DratazoBattery.GetValue();

                if (charValue != null && charValue.Length >= 1)
                {
                    // The first byte is read as 0..255. For example, 120 is stored as 100 and 57
                    // as 57.
                    int sensorValue = charValue[0];

                    // Ueberpruefung falls Sensor nicht richtig kalibriert ist
                    if (sensorValue > 100)
                    {
                        sensorValue = 100;
                    }
                    else if (sensorValue < 0)
                    {
                        sensorValue = 0;
                    }

                    DratazoBattery = sensorValue;
                }
            }
        }

        public int DrataZoBatteryValue()
        {
            return DratazoBattery;
        }

        /// <summary>
        /// Reads one byte from the charging characteristic. A value of 1 gives "true" and any other
        /// value "false"; an empty read keeps the previous state.
        /// </summary>
        public async Task IsChargingSelf()
        {
            await WaitForCleanCharacteristicsBeforeReturn(50, "IsChargingSelf()");
            if (char_DratazoCharging != null && gatt != null)
            {
                ReadChar = true;
                gatt.ReadCharacteristic(char_DratazoCharging);

                await WaitForCleanCharacteristicsBeforeReturn(StandardThreadDelayBetweenBLECalls, "IsChargingSelf()");

                byte[] charValue = char_DratazoCharging.GetValue();

                if (charValue != null && charValue.Length >= 1)
                {
                    if (charValue[0] == 1)
                    {
                        IsChargingSelfState = "true";
                    }
                    else
                    {
                        IsChargingSelfState = "false";
                    }
                }
            }
        }

        public string IsChargingSelfValue()
        {
            return IsChargingSelfState;
        }

        /// <summary>
        /// Writes "on" to the on/off characteristic. IsCharging changes only when
        /// OnCharacteristicWrite reports the write.
        /// </summary>
        public async Task StartCharging()
        {
            await WaitForCleanCharacteristicsBeforeReturn(50, "StartCharging()");
            if (char_onoff != null && gatt != null)
            {
                // Charge ON
                // The string is sent as text through SetValue; the peer interprets "on" and "off".
                char_onoff.SetValue("on");

                WriteChar = true;
                gatt.WriteCharacteristic(char_onoff);

                await WaitForCleanCharacteristicsBeforeReturn(StandardThreadDelayBetweenBLECalls, "StartCharging()");
            }
        }

        /// <summary>
        /// Same sequence as StartCharging but writes "off"; Disconnect also calls it.
        /// </summary>
        public async Task StopCharging()
        {
            await WaitForCleanCharacteristicsBeforeReturn(50, "StopCharging()");
            if (char_onoff != null && gatt != null)
            {
                // Charge OFF
                char_onoff.SetValue("off");

                WriteChar = true;
                gatt.WriteCharacteristic(char_onoff);

                await WaitForCleanCharacteristicsBeforeReturn(StandardThreadDelayBetweenBLECalls, "StopCharging()");
            }
        }

        /// <summary>
        /// Returns true only when none of the three flags is set.
        /// </summary>
        public bool NoRequestRunningYouAreAllowedToSendANewOne()
        {
            if (ReadChar || WriteChar || SearchServiceChar)
            {
                return false;
            }
            return true;
        }

        // Entnommen aus "Code-Blick" aus 05/2018 Seite 77
        private async Task ConnectToDeviceAsync(string _DeviceName)
        {
            // The loop retries every 50 ms until adapter, device and gatt are all set, for at most
            // 10 seconds, e.g. while the named device is not bonded or Bluetooth is off.
            CancellationTokenSource TokenSource = new CancellationTokenSource(10 * 1000);
            // Stored so that CleanupAfterDC can cancel this attempt. A newer attempt replaces it,
            // and the final check below relies on that.
            CancellationTokenSourceReference = TokenSource;

            while (!TokenSource.IsCancellationRequested)
            {
                if (adapterReference == null)
                {
                    try
                    {
                        adapterReference = BluetoothAdapter.DefaultAdapter;
                    }
                    catch (System.NullReferenceException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                }

                // The device is looked up only once the adapter is known. The gatt connect is
                // tried only in a later pass after the device was found, so even a quick connect
                // takes two passes.
                if (device == null)
                {
                    try
                    {
                        device = GetDeviceByName(_DeviceName);
                    }
                    catch (System.NullReferenceException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                }
                else if (gatt == null)
                {
                    try
                    {
                        // With autoConnect false, a direct connection is requested and the
                        // callbacks arrive on this object. gatt is set as soon as the call
                        // returns, before the link is up, and that ends the retry loop.
                        gatt = device.ConnectGatt(Android.App.Application.Context, false, this);
                    }
                    catch (System.NullReferenceException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                }

                if (adapterReference != null && device != null && gatt != null)
                {
                    // Cancelling its own token ends the loop as a success; the link itself is
                    // confirmed later in OnConnectionStateChange.
                    TokenSource.Cancel();
                }
                else
                {
                    await Task.Delay(50);
                }
            }

            // No connection within the time: the flags are cleared, so the caller sees "false"
            // from Connected() and later requests are not blocked. A cleanup that already ended
            // this try is not repeated over a newer one.
            if (gatt == null && CancellationTokenSourceReference == TokenSource)
            {
                CleanupAfterDC();
            }
        }

        private void Log(string LogID, BluetoothDevice bd)
        {
            // Overwrites LogInformation with a text block of the device's name, address, bond
            // state, type, handles and service UUIDs.
            LogInformation = "############ " + LogID + " ############\n";
            LogInformation = LogInformation + "> Name:     " + bd.Name.ToUpper() + "\n";
            LogInformation = LogInformation + "> Adress:   " + bd.Address + "\n";
            LogInformation = LogInformation + "> Bondstate: " + bd.BondState.ToString() + "\n";
            LogInformation = LogInformation + "> Type:     " + bd.Type.ToString() + "\n";
            LogInformation = LogInformation + "> PeerReference: " + bd.PeerReference.ToString() + "\n";
            LogInformation = LogInformation + "> Handle:   " + bd.Handle.ToString() + "\n";
            LogInformation = LogInformation + "> HashCode: " + bd.GetHashCode().ToString() + "\n";
            // Null while the peer's services are not cached yet, e.g. right after bonding.
            var uuids = bd.GetUuids();

            for (int i = 0; uuids != null && i < uuids.Length; i++)
            {
                LogInformation = LogInformation + "> UUID " + i.ToString() + ": " + uuids[i].ToString() + "\n";
            }

            LogInformation = LogInformation + "> ###############################################\n";
        }

        // Device werden mitgelesen, zu der selben Zeit wo Connected state wechselt und UUIDs bekommt
        private BluetoothDevice GetDeviceByName(string _DeviceName)
        {
            // Only bonded devices are searched, and names are compared after ToUpper. The first
            // match wins, so "Dratazo_Pack" matches "DRATAZO_PACK". Without a match, null is
            // returned and the caller retries after 50 ms.
            foreach (var bd in adapterReference.BondedDevices)
            {
                if (bd.Name.ToUpper() == _DeviceName.ToUpper())
                {
                    Log("GetDeviceByName", bd);
                    return adapterReference.GetRemoteDevice(bd.Address);
                }
            }

            return null;
        }

        /// <summary>
        /// Scans every characteristic of every discovered service and keeps the last match for each
        /// of three UUIDs; a UUID that is not offered leaves its field unchanged. Clearing
        /// SearchServiceChar at the end releases waiting requests.
        /// </summary>
        private void StoreGattCharacteristics(BluetoothGatt _Gatt)
        {
            // Durchsuchen und Suchen der verschiedenen UUIDs
            for (int i = 0; i < _Gatt.Services.Count; ++i)
            {
                for (int j = 0; j < _Gatt.Services[i].Characteristics.Count; ++j)
                {
                    // Java UUID text is lowercase, so the lowercase constants match with a plain
                    // string comparison.
                    if (_Gatt.Services[i].Characteristics[j].Uuid.ToString() == "00002a19-0000-1000-8000-00805f9b34fb")
                    {
                        char_DratazoBattery = _Gatt.Services[i].Characteristics[j];
                    }
                    else if (_Gatt.Services[i].Characteristics[j].Uuid.ToString() == "6e400002-b5a3-f393-e0a9-e50e24dcca9e")
                    {
                        char_onoff = _Gatt.Services[i].Characteristics[j];
                    }
                    else if (_Gatt.Services[i].Characteristics[j].Uuid.ToString() == "00001702-0000-1000-8000-00805f9b34fb")
                    {
                        char_DratazoCharging = _Gatt.Services[i].Characteristics[j];
                    }
                }
            }
            SearchServiceChar = false;
        }

        // http://developer.android.com/reference/android/bluetooth/BluetoothGattCallback.html
        // Wird als Event gecallt
        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            base.OnCharacteristicChanged(gatt, characteristic);
        }

        // Event
        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            base.OnCharacteristicRead(gatt, characteristic, status);
            // Cleared whatever the status, so a failed read also ends the wait.
            ReadChar = false;
        }

        // Event
        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            // The value is the text just written, so IsCharging follows the last command; any
            // other text leaves it unchanged.
            byte[] charValue = characteristic.GetValue();
            string sensorValueString_InChargingState = System.Text.Encoding.UTF8.GetString(charValue);

            if (sensorValueString_InChargingState == "on")
            {
                IsCharging = 1;
            }
            else if (sensorValueString_InChargingState == "off")
            {
                IsCharging = 0;
            }
            else if (sensorValueString_InChargingState == "dfu")
            {
                IsCharging = -1;
            }

            base.OnCharacteristicWrite(gatt, characteristic, status);
            // Cleared after the base call, whatever the status.
            WriteChar = false;
        }

        // Event
        // nrf connected -> gefunden DRATAZO_Pack -> disconnect -> verbindungsaufbau
        public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] Android.Bluetooth.ProfileState newState)
        {
            if (status == GattStatus.Success && newState == Android.Bluetooth.ProfileState.Connected)
            {
                // Scannen der Services (und Characteristics), muessen nach Connecten
                // zwingend gescannt werden
                adapterReference.CancelDiscovery();

                // Its results arrive in OnServicesDiscovered, which stores the characteristics and
                // clears SearchServiceChar.
                gatt.DiscoverServices();
            }

            // A failure status or a link going down resets all state through CleanupAfterDC, which
            // also closes the stored gatt.
            if (status == GattStatus.Failure || newState == Android.Bluetooth.ProfileState.Disconnected || newState == Android.Bluetooth.ProfileState.Disconnecting)
            {
                CleanupAfterDC();
            }

            base.OnConnectionStateChange(gatt, status, newState);
        }

        // Event
        public override void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            base.OnDescriptorRead(gatt, descriptor, status);
        }

        // Event
        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            base.OnDescriptorWrite(gatt, descriptor, status);
        }

        // Event
        public override void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status)
        {
            base.OnMtuChanged(gatt, mtu, status);
        }

        // Event
        public override void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, [GeneratedEnum] GattStatus status)
        {
            base.OnReadRemoteRssi(gatt, rssi, status);
        }

        // Event
        public override void OnReliableWriteCompleted(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            base.OnReliableWriteCompleted(gatt, status);
        }

        // Event
        // Nach Discover vom OnConnectionStateChange wird OnServicesDiscovered gecallt
        public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            // The characteristics are stored whatever the status, so SearchServiceChar is cleared
            // in either case.
            StoreGattCharacteristics(gatt);
            base.OnServicesDiscovered(gatt, status);
        }
    }
}

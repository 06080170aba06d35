// Stand-in of Android.Bluetooth with a small working charging-pack peer (a device, not rebuilt);
// not the real Mono.Android. Callbacks come on another thread after a short delay, as on Android.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.OS
{
    public sealed class ParcelUuid : Java.Lang.Object
    {
        public Java.Util.UUID Uuid { get; }
        public ParcelUuid(Java.Util.UUID uuid) { Uuid = uuid; }
        public override string ToString() => Uuid.ToString();
    }
}

namespace Android.Bluetooth
{
    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }
    public enum BluetoothDeviceType { Unknown = 0, Classic = 1, Le = 2, Dual = 3 }
    public enum GattStatus { Success = 0, Failure = 257 }
    public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }

    public class BluetoothAdapter : Java.Lang.Object
    {
        readonly List<BluetoothDevice> bonded = new List<BluetoothDevice>();

        /// <summary>
        /// Never null in this stub. On Android the default adapter is null on a device without
        /// Bluetooth.
        /// </summary>
        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        /// <summary>Follows the phone's Bluetooth switch.</summary>
        public bool IsEnabled { get; private set; } = true;

        public ICollection<BluetoothDevice> BondedDevices
        {
            get { lock (bonded) return IsEnabled ? bonded.ToList() : new List<BluetoothDevice>(); }
        }

        public BluetoothDevice GetRemoteDevice(string address)
        {
            // An address with no bonded device throws InvalidOperationException here. Android
            // returns a device object for any valid address.
            lock (bonded) return bonded.First(d => d.Address == address);
        }

        public bool CancelDiscovery() { return IsEnabled; }

        /// <summary>The user pairs a pack of that name with the phone.</summary>
        public BluetoothDevice Bond(string name)
        {
            lock (bonded)
            {
                var device = new BluetoothDevice(name, string.Format("C0:FF:EE:00:00:{0:X2}", bonded.Count + 1));
                bonded.Add(device);
                return device;
            }
        }

        /// <summary>The phone's Bluetooth switch; off drops every pack's connection.</summary>
        public void Switch(bool on)
        {
            IsEnabled = on;
            if (!on)
                lock (bonded) bonded.ForEach(device => device.Pack.DropLinks());
        }

        /// <summary>Calls back on a thread of its own (Android's binder thread, not the app's thread pool) after a
        /// delay: link set-up and discovery take longer than a read.</summary>
        internal static void Later(Action callback, int milliseconds = 50)
        {
            new System.Threading.Thread(() => { System.Threading.Thread.Sleep(milliseconds); callback(); }) { IsBackground = true }.Start();
        }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string name, string address)
        {
            Name = name;
            Address = address;
            Pack = new PackPeer();
        }

        public string Name { get; }
        public string Address { get; }
        /// <summary>
        /// Bond state and type are fixed here, since every device in this stub comes from Bond.
        /// Android reports what the device really is.
        /// </summary>
        public Bond BondState => Bond.Bonded;
        public BluetoothDeviceType Type => BluetoothDeviceType.Le;
        public PackPeer Pack { get; }

        public ParcelUuid[] GetUuids()
        {
            return Pack.Services.Select(s => new ParcelUuid(s.Uuid)).ToArray();
        }

        /// <summary>Starts connecting; the result comes to the callback's OnConnectionStateChange.</summary>
        public BluetoothGatt ConnectGatt(Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            // The context and autoConnect are ignored: while Bluetooth is on, the link comes up
            // after 500 ms, and otherwise it fails. On Android, autoConnect true instead waits
            // until the device is in range.
            var gatt = new BluetoothGatt(Pack, callback);
            BluetoothAdapter.Later(() =>
            {
                if (BluetoothAdapter.DefaultAdapter.IsEnabled)
                {
                    Pack.Link(gatt);
                    gatt.Call(c => c.OnConnectionStateChange(gatt, GattStatus.Success, ProfileState.Connected));
                }
                else
                    gatt.Call(c => c.OnConnectionStateChange(gatt, GattStatus.Failure, ProfileState.Disconnected));
            }, 500);
            return gatt;
        }
    }

    /// <summary>The charging pack: its battery level, whether it is on its own charger, and whether it
    /// charges the phone. GATT: battery level (one byte), on/off (written text), own charging flag (one byte).</summary>
    public class PackPeer
    {
        public const string BatteryLevelUuid = "00002a19-0000-1000-8000-00805f9b34fb";
        public const string OnOffUuid = "6e400002-b5a3-f393-e0a9-e50e24dcca9e";
        public const string ChargingUuid = "00001702-0000-1000-8000-00805f9b34fb";

        readonly List<BluetoothGatt> links = new List<BluetoothGatt>();

        public volatile int Level = 100;
        public volatile bool OnOwnCharger;

        internal readonly List<BluetoothGattService> Services = new List<BluetoothGattService>
        {
            new BluetoothGattService("0000180f-0000-1000-8000-00805f9b34fb", BatteryLevelUuid),
            new BluetoothGattService("6e400001-b5a3-f393-e0a9-e50e24dcca9e", OnOffUuid),
            new BluetoothGattService("00001700-0000-1000-8000-00805f9b34fb", ChargingUuid),
        };

        internal bool IsLinked(BluetoothGatt gatt) { lock (links) return links.Contains(gatt); }
        internal void Link(BluetoothGatt gatt) { lock (links) links.Add(gatt); }
        internal bool Unlink(BluetoothGatt gatt) { lock (links) return links.Remove(gatt); }

        internal void DropLinks()
        {
            List<BluetoothGatt> dropped;
            lock (links) { dropped = links.ToList(); links.Clear(); }
            foreach (var gatt in dropped)
                BluetoothAdapter.Later(() => gatt.Call(c => c.OnConnectionStateChange(gatt, GattStatus.Success, ProfileState.Disconnected)));
        }

        internal byte[] Read(string uuid)
        {
            if (uuid == BatteryLevelUuid) return new[] { (byte)Level };
            if (uuid == ChargingUuid) return new[] { (byte)(OnOwnCharger ? 1 : 0) };
            return new byte[0];
        }

        internal void Write(string uuid, byte[] value)
        {
            if (uuid != OnOffUuid) return;
            string text = System.Text.Encoding.UTF8.GetString(value);
            if (text == "on") Android.OS.Handset.ChargedByPack = true;
            else if (text == "off") Android.OS.Handset.ChargedByPack = false;
            Android.OS.Handset.Print("pack: written \"" + text + "\"");
        }
    }

    public class BluetoothGatt : Java.Lang.Object
    {
        static int openClients;
        readonly PackPeer pack;
        readonly List<BluetoothGattService> services = new List<BluetoothGattService>();
        readonly BluetoothGattCallback callback;
        volatile bool closed;

        internal BluetoothGatt(PackPeer pack, BluetoothGattCallback callback)
        {
            this.pack = pack;
            this.callback = callback;
            System.Threading.Interlocked.Increment(ref openClients);
        }

        /// <summary>GATT clients the app opened and has not closed; the phone's stack holds only a few.</summary>
        public static int OpenClients => openClients;

        /// <summary>Calls the app back, as Android does, only while the client is not closed.</summary>
        internal void Call(Action<BluetoothGattCallback> callback)
        {
            if (!closed) callback(this.callback);
        }

        /// <summary>Drops the link; the callback hears of it unless the client is closed first.</summary>
        public void Disconnect()
        {
            if (pack.Unlink(this))
                BluetoothAdapter.Later(() => Call(c => c.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected)));
        }

        /// <summary>Ends the client: no more callbacks, and its slot in the stack is free again.</summary>
        public void Close()
        {
            pack.Unlink(this);
            if (!closed) System.Threading.Interlocked.Decrement(ref openClients);
            closed = true;
        }

        public IList<BluetoothGattService> Services { get { lock (services) return services.ToList(); } }

        public bool DiscoverServices()
        {
            if (!pack.IsLinked(this)) return false;
            BluetoothAdapter.Later(() =>
            {
                lock (services) { services.Clear(); services.AddRange(pack.Services); }
                Call(c => c.OnServicesDiscovered(this, GattStatus.Success));
            }, 300);
            return true;
        }

        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            // In this stub any number of reads and writes may be pending at once, and it does not
            // check the characteristic's read or write property. Android's client returns false
            // while another GATT operation is unfinished.
            if (!pack.IsLinked(this)) return false;
            BluetoothAdapter.Later(() =>
            {
                characteristic.Value = pack.Read(characteristic.Uuid.ToString());
                Call(c => c.OnCharacteristicRead(this, characteristic, GattStatus.Success));
            });
            return true;
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            if (!pack.IsLinked(this)) return false;
            byte[] written = characteristic.GetValue();
            BluetoothAdapter.Later(() =>
            {
                pack.Write(characteristic.Uuid.ToString(), written);
                characteristic.Value = written;
                Call(c => c.OnCharacteristicWrite(this, characteristic, GattStatus.Success));
            });
            return true;
        }
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        internal BluetoothGattService(string uuid, string characteristic)
        {
            Uuid = Java.Util.UUID.FromString(uuid);
            Characteristics = new List<BluetoothGattCharacteristic> { new BluetoothGattCharacteristic(characteristic) };
        }

        public Java.Util.UUID Uuid { get; }
        public IList<BluetoothGattCharacteristic> Characteristics { get; }
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        internal volatile byte[] Value;

        internal BluetoothGattCharacteristic(string uuid) { Uuid = Java.Util.UUID.FromString(uuid); }

        public Java.Util.UUID Uuid { get; }
        public byte[] GetValue() { return Value; }
        public bool SetValue(string value) { Value = System.Text.Encoding.UTF8.GetBytes(value); return true; }
    }

    public class BluetoothGattDescriptor : Java.Lang.Object { }

    public abstract class BluetoothGattCallback : Java.Lang.Object
    {
        protected BluetoothGattCallback() { }
        protected BluetoothGattCallback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// This stub never calls OnCharacteristicChanged or the descriptor, MTU, RSSI and
        /// reliable-write callbacks, since its client has no notifications, descriptors or such
        /// requests.
        /// </summary>
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status) { }
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState) { }
        public virtual void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status) { }
        public virtual void OnMtuChanged(BluetoothGatt gatt, int mtu, [GeneratedEnum] GattStatus status) { }
        public virtual void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, [GeneratedEnum] GattStatus status) { }
        public virtual void OnReliableWriteCompleted(BluetoothGatt gatt, [GeneratedEnum] GattStatus status) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status) { }
    }
}

// Stand-in of Android.OS: the phone's battery, power manager and main thread; not the real Mono.Android.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public interface IBinder { }

    public enum BatteryStatus { Unknown = 1, Charging = 2, Discharging = 3, NotCharging = 4, Full = 5 }

    [Flags]
    public enum BatteryPlugged { Ac = 1, Usb = 2, Wireless = 4 }

    public class BatteryManager : Java.Lang.Object
    {
        public const string ExtraLevel = "level";
        public const string ExtraScale = "scale";
        public const string ExtraStatus = "status";
        public const string ExtraPlugged = "plugged";
    }

    public enum WakeLockFlags { Partial = 1 }

    public class PowerManager : Java.Lang.Object
    {
        public readonly List<WakeLock> WakeLocks = new List<WakeLock>();

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag)
        {
            var wakeLock = new WakeLock(tag);
            lock (WakeLocks) WakeLocks.Add(wakeLock);
            return wakeLock;
        }

        public class WakeLock : Java.Lang.Object
        {
            public string Tag { get; }
            public bool IsHeld { get; private set; }
            internal WakeLock(string tag) { Tag = tag; }
            public void Acquire() { IsHeld = true; }
        }
    }

    /// <summary>The main (UI) thread: runs posted work in order, and is the SynchronizationContext there.</summary>
    public sealed class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;

        public static Looper MainLooper { get; } = new Looper();

        Looper()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var work in queue.GetConsumingEnumerable())
            {
                try { work(); }
                catch (Exception e) { Handset.Print("main thread: " + e.GetType().Name + ": " + e.Message); }
            }
        }

        public void Post(Action work) { queue.Add(work); }

        public override void Post(SendOrPostCallback d, object state) { Post(() => d(state)); }

        /// <summary>Runs the work on the main thread and waits for it.</summary>
        public void Invoke(Action work)
        {
            if (IsCurrentThread) { work(); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() => { try { work(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
            }
            if (error != null) throw error;
        }
    }

    /// <summary>The phone's hardware as its owner sets it (stubs/Phone): battery, screen, data folder, and where
    /// what the phone shows is printed.</summary>
    public static class Handset
    {
        public static int BatteryLevel = 100;
        public static BatteryPlugged BatteryPlugged = 0;
        public static BatteryStatus BatteryStatus = BatteryStatus.Discharging;
        /// <summary>Set by a bonded pack while it charges the phone: plugged USB, status charging.</summary>
        public static volatile bool ChargedByPack;
        public static int ScreenWidth = 360, ScreenHeight = 640;
        public static string DataDir = System.IO.Path.GetTempPath();
        public static Action<string> Print = Console.WriteLine;
    }
}

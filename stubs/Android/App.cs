// Stand-in of Android.App and Android.Content: the app context with receivers, broadcasts, services,
// notifications and the power manager, activities and their attributes; not the real Mono.Android.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    public interface IServiceConnection { }

    public class Context : Java.Lang.Object
    {
        public const string PowerService = "power";
        public const string NotificationService = "notification";

        static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        static readonly Dictionary<Type, Android.App.Service> services = new Dictionary<Type, Android.App.Service>();
        static readonly PowerManager power = new PowerManager();
        static readonly Android.App.NotificationManager notifications = new Android.App.NotificationManager();
        static int startId;

        public Res.AssetManager Assets { get; } = new Res.AssetManager();
        public Res.Resources Resources { get; } = new Res.Resources();

        public static IReadOnlyCollection<Type> RunningServices { get { lock (services) return services.Keys.ToList(); } }

        /// <summary>With a receiver, registers it; for the battery action, returns the phone's sticky battery intent.</summary>
        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver != null)
                lock (receivers) receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            // Only the battery action gives a sticky intent in this stub, and every other filter
            // gives null. Android hands back the last sticky broadcast matching the filter.
            if (!filter.HasAction(Intent.ActionBatteryChanged))
                return null;
            var battery = new Intent(Intent.ActionBatteryChanged);
            battery.Extras[BatteryManager.ExtraLevel] = Handset.BatteryLevel;
            battery.Extras[BatteryManager.ExtraScale] = 100;
            battery.Extras[BatteryManager.ExtraPlugged] = (int)(Handset.ChargedByPack ? BatteryPlugged.Usb : Handset.BatteryPlugged);
            battery.Extras[BatteryManager.ExtraStatus] = (int)(Handset.ChargedByPack ? BatteryStatus.Charging : Handset.BatteryStatus);
            return battery;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers) receivers.RemoveAll(r => r.Key == receiver);
        }

        public static int ReceiverCount { get { lock (receivers) return receivers.Count; } }

        /// <summary>Delivers the intent on the main thread to each registered receiver whose filter has its action.</summary>
        public void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> matching;
            lock (receivers) matching = receivers.Where(r => r.Value.HasAction(intent.Action)).Select(r => r.Key).ToList();
            foreach (var receiver in matching)
                Looper.MainLooper.Post(() => receiver.OnReceive(this, intent));
        }

        /// <summary>As Android, on the main thread: creates the service when it is not running, then OnStartCommand.</summary>
        public void StartService(Intent service)
        {
            Looper.MainLooper.Post(() =>
            {
                Android.App.Service running;
                lock (services)
                {
                    if (!services.TryGetValue(service.Component, out running))
                    {
                        running = (Android.App.Service)Activator.CreateInstance(service.Component, true);
                        services[service.Component] = running;
                        running.OnCreate();
                    }
                }
                running.OnStartCommand(service, 0, ++startId);
            });
        }

        public void StopService(Intent service)
        {
            Looper.MainLooper.Post(() =>
            {
                Android.App.Service running;
                lock (services)
                    if (services.TryGetValue(service.Component, out running)) services.Remove(service.Component);
                    else return;
                running.OnDestroy();
            });
        }

        public object GetSystemService(string name)
        {
            if (name == PowerService) return power;
            if (name == NotificationService) return notifications;
            // Only the power and notification services exist in this stub, so any other name gives
            // null. Android returns the system service of that name.
            return null;
        }

        /// <summary>
        /// Does nothing in this stub. Android unbinds the connection, and throws when it was never
        /// bound.
        /// </summary>
        public virtual void UnbindService(IServiceConnection conn) { }
    }

    public class ContextWrapper : Context { }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBatteryChanged = "android.intent.action.BATTERY_CHANGED";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        internal readonly Dictionary<string, int> Extras = new Dictionary<string, int>();
        public string Action { get; }
        public Type Component { get; }

        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { Component = type; }

        public int GetIntExtra(string name, int defaultValue)
        {
            return Extras.TryGetValue(name, out var value) ? value : defaultValue;
        }
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly string action;

        public IntentFilter(string action) { this.action = action; }
        /// <summary>
        /// This stub drops the category, and matching goes by the single action alone. Android
        /// keeps categories on the filter and matches an intent's categories against them.
        /// </summary>
        public void AddCategory(string category) { }
        public bool HasAction(string action) { return this.action == action; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 128, ScreenSize = 1024 }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Exception
        {
            public NotFoundException(string name) : base("Resource not found: " + name) { }
        }
    }

    /// <summary>The app's Assets/ folder, copied beside its assembly.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public string Root => System.IO.Path.Combine(AppContext.BaseDirectory, "Assets");
    }
}

namespace Android.App
{
    using Android.Content;

    public class Application : ContextWrapper
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : ContextWrapper
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnConfigurationChanged() { }

        // What Android itself calls on the main thread, as the activity's life goes on.
        public void PerformCreate(Bundle savedInstanceState) { OnCreate(savedInstanceState); }
        public void PerformStart() { OnStart(); }
        public void PerformResume() { OnResume(); }
        public void PerformPause() { OnPause(); }
        public void PerformConfigurationChanged() { OnConfigurationChanged(); }
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : ContextWrapper
    {
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) { return StartCommandResult.Sticky; }
        public virtual void OnDestroy() { }
        public abstract Android.OS.IBinder OnBind(Intent intent);
    }

    public class Notification : Java.Lang.Object
    {
        public string Title, Text;
        public bool Ongoing;
        public override string ToString() => Title + ": " + Text + (Ongoing ? " (ongoing)" : "");
    }

    /// <summary>Keeps the shown notifications by id.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly SortedDictionary<int, Notification> shown = new SortedDictionary<int, Notification>();

        public void Notify(int id, Notification notification) { lock (shown) shown[id] = notification; }
        public void CancelAll() { lock (shown) shown.Clear(); }
        public IList<KeyValuePair<int, Notification>> Shown { get { lock (shown) return shown.ToList(); } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }
}

namespace Android.Support.V4.App
{
    public class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            readonly Android.App.Notification notification = new Android.App.Notification();

            public Builder(Android.Content.Context context) { }
            /// <summary>
            /// In this stub, SetSmallIcon, SetTicker, SetWhen and SetAutoCancel keep nothing, and
            /// the context is ignored. Android's builder stores each of these on the notification
            /// it builds.
            /// </summary>
            public Builder SetSmallIcon(int icon) { return this; }
            public Builder SetTicker(string ticker) { return this; }
            public Builder SetWhen(long when) { return this; }
            public Builder SetAutoCancel(bool autoCancel) { return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetOngoing(bool ongoing) { notification.Ongoing = ongoing; return this; }
            /// <summary>
            /// Every call hands out the same Notification object, so later setter calls change a
            /// notification that was already built. Android's builder makes a new one each time.
            /// </summary>
            public Android.App.Notification Build() { return notification; }
        }
    }
}

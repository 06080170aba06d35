/*
 * Runs an Android started service that, once every BackgroundUpdateTime milliseconds, sends an
 * update broadcast, posts the "UpdateId" message through the Xamarin.Forms MessagingCenter and
 * refreshes an ongoing notification. OnCreate creates the cancellation source, OnStartCommand
 * starts a single pool-thread loop that checks it, and OnDestroy cancels it. After cancellation
 * the loop finishes its current pass and then cancels the app's notifications. Bth starts this
 * service after a connection attempt and stops it on Disconnect.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Java.Util;

namespace Dratazo.Droid
{
    [Service(Label = "DrataZoService", Icon = "@drawable/Icon")]
    internal class BackgroundBLEUpdateService : Service
    {
        /// <summary>
        /// Created in OnCreate and cancelled in OnDestroy. The loop checks it only between passes,
        /// so after cancellation up to one full pass of sleeping still runs before the loop exits.
        /// </summary>
        public CancellationTokenSource CancelTokenReference;
        private Task UpdateLoop;
        /// <summary>
        /// Length of one loop pass in milliseconds. It must be at least 500, because the second
        /// sleep takes whatever remains after the first 500 ms.
        /// </summary>
        public static int BackgroundUpdateTime = 30000;

        public override void OnCreate()
        {
            CancelTokenReference = new CancellationTokenSource();
            // This method is optional to implement
            base.OnCreate();
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // The loop runs on a pool thread so OnStartCommand returns at once; each pass takes
            // BackgroundUpdateTime in total, e.g. 500 + 29500 = 30000 ms. A start command while it
            // runs starts no second loop.
            UpdateLoop = UpdateLoop ?? Task.Run(() =>
            {
                int CounterLocal = 0;

                while (!CancelTokenReference.IsCancellationRequested)
                {
                    SendBroadCast();
                    UpdateDataEvent();

                    Thread.Sleep(500);

                    // The notification always uses id 0, so each pass replaces the same
                    // notification instead of adding another.
                    ShowUpdateNotification(CounterLocal, true);

                    Thread.Sleep(BackgroundUpdateTime - 500);

                    CounterLocal++;
                }

                // Reached only after cancellation; passing false removes the notifications instead
                // of posting one.
                ShowUpdateNotification(CounterLocal, false);
            });

            // StickyCompatibility lets the system recreate the service after killing it. A
            // recreated service runs OnCreate again and gets a fresh token source.
            return StartCommandResult.StickyCompatibility;
        }

        void ShowUpdateNotification(int _UpdateNumber, bool _Show)
        {
            // build notification
            NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);
            if (_Show)
            {
                var calender = Calendar.Instance;
                var hour = calender.Get(CalendarField.Hour);
                var minute = calender.Get(CalendarField.Minute);
                var second = calender.Get(CalendarField.Second);

                NotificationCompat.Builder builder = new NotificationCompat.Builder(this);

                builder.SetSmallIcon(Resource.Drawable.Icon);
                builder.SetTicker("Ticker");
                builder.SetWhen(0);
                builder.SetAutoCancel(true);
                builder.SetContentTitle("DrataZo");

                builder.SetContentText("DrataZo App aktiv");
                builder.SetOngoing(true);

                Android.App.Notification notification = builder.Build();

                notificationManager.Notify(0, notification);
            }
            else
            {
                notificationManager.CancelAll();
            }
        }

        // Zum Update
        void UpdateDataEvent()
        {
            Xamarin.Forms.MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "UpdateId");
        }

        void SendBroadCast()
        {
            // The receiver registered in Bth listens for this action.
            Intent intent = new Intent(CustomBroadcastReceiver.UPDATE_STRING);
            SendBroadcast(intent);
        }

        public override void OnDestroy()
        {
            CancelTokenReference.Cancel();
            // This method is optional to implement
            base.OnDestroy();
        }

        public override IBinder OnBind(Intent intent)
        {
            // Returning null makes this a start-only service; clients cannot bind to it.
            return null;
        }

        public override void UnbindService(IServiceConnection conn)
        {
            // This method is optional to implement
            base.UnbindService(conn);
        }
    }
}

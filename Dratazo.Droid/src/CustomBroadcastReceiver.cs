/*
 * Declares a receiver for the app's update action, which the background service broadcasts on each
 * pass; receiving it does nothing.
 */
using Android.App;
using Android.Content;

namespace Dratazo.Droid
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { "Dratazo.Droid.Update" })]
    class CustomBroadcastReceiver : BroadcastReceiver
    {
        public static readonly string UPDATE_STRING = "Dratazo.Droid.Update";

        public override void OnReceive(Context context, Intent intent)
        {
        }
    }
}

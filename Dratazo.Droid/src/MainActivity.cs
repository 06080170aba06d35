/*
 * Starts the app: the launcher activity acquires a partial wake lock, which keeps the CPU running
 * while the screen is off, then initializes Xamarin.Forms and loads the shared App.
 */
using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Util;
using Android.Graphics;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;

namespace Dratazo.Droid
{
    /// <summary>
    /// Because the activity handles size and orientation changes itself, a rotation does not
    /// recreate it.
    /// </summary>
    [Activity(Label = "DrataZo", Icon = "@drawable/icon", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, Theme = "@style/NoTitleBarTheme")]
    public class MainActivity : FormsApplicationActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            PowerManager pm = (PowerManager)GetSystemService(Context.PowerService);
            PowerManager.WakeLock wakelock = pm.NewWakeLock(WakeLockFlags.Partial, "DrataZo_Tag");
            wakelock.Acquire();
            global::Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App());
        }
    }
}

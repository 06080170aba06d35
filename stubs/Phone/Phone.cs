// The phone's launcher (host side of the start): launches the app's MainLauncher activity as Android
// would, runs the main thread, and takes typed commands for what a person does with the phone.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using Android.Bluetooth;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

public class Phone
{
    readonly TextWriter output;
    Activity activity;
    BluetoothDevice pack;

    public Phone(TextWriter output, string dataDir)
    {
        this.output = TextWriter.Synchronized(output);
        Handset.Print = this.output.WriteLine;
        Handset.DataDir = dataDir;
    }

    public static void Main(string[] args)
    {
        string dataDir = args.Length > 0 ? args[0] : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "dratazo-phone");
        var phone = new Phone(Console.Out, dataDir);
        phone.Launch();
        string line;
        while ((line = Console.ReadLine()) != null && phone.Do(line)) { }
    }

    public void Launch()
    {
        Type main = Assembly.Load("DratazoDroid").GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        Looper.MainLooper.Invoke(() =>
        {
            activity = (Activity)Activator.CreateInstance(main);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
        });
        output.WriteLine("launched " + main.Name + " on a " + Handset.ScreenWidth + " x " + Handset.ScreenHeight + " screen");
    }

    /// <summary>Runs one typed command; false once the phone is put away.</summary>
    public bool Do(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        output.WriteLine("> " + line);
        try
        {
            switch (words[0])
            {
                case "tap": Looper.MainLooper.Invoke(() => Tap(words[1])); break;
                case "touch": Looper.MainLooper.Invoke(() => Touch(words[1], float.Parse(words[2]), float.Parse(words[3]))); break;
                case "battery": Battery(words); break;
                case "bond": pack = BluetoothAdapter.DefaultAdapter.Bond(words[1]); output.WriteLine("bonded " + pack.Name + " " + pack.Address); break;
                case "pack": pack.Pack.Level = int.Parse(words[1]); pack.Pack.OnOwnCharger = words.Contains("charging"); break;
                case "bluetooth": BluetoothAdapter.DefaultAdapter.Switch(words[1] == "on"); break;
                case "rotate":
                    Handset.ScreenWidth = int.Parse(words[1]);
                    Handset.ScreenHeight = int.Parse(words[2]);
                    // Here the running activity is only told of the new size. Android instead
                    // destroys and recreates an activity on rotation unless it declares that it
                    // handles the change itself.
                    Looper.MainLooper.Invoke(activity.PerformConfigurationChanged);
                    break;
                // Here "sleep" only calls OnPause and "resume" only calls OnResume. Android also
                // stops the activity when the screen goes off, and calls OnRestart and OnStart
                // before OnResume.
                case "sleep": Looper.MainLooper.Invoke(activity.PerformPause); break;
                case "resume": Looper.MainLooper.Invoke(activity.PerformResume); break;
                case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture))); break;
                case "screen": Looper.MainLooper.Invoke(Screen); break;
                case "quit":
                    // The app goes to the background and its process ends, taking its services with it.
                    Looper.MainLooper.Invoke(activity.PerformPause);
                    // Each running service is stopped through StopService; when Android ends a
                    // process, its services get no such call.
                    foreach (Type service in Android.Content.Context.RunningServices)
                        Android.App.Application.Context.StopService(new Android.Content.Intent(Android.App.Application.Context, service));
                    return false;
                default: output.WriteLine("unknown command " + words[0]); break;
            }
        }
        catch (Exception e)
        {
            output.WriteLine("cannot do that: " + e.GetType().Name + ": " + e.Message);
        }
        return true;
    }

    static Element Find(string name)
    {
        var page = Platform.Page;
        return page.Descendants().FirstOrDefault(e => e.StyleId == name)
            ?? page.Descendants().OfType<Button>().FirstOrDefault(b => b.Text == name);
    }

    void Tap(string name)
    {
        var element = Find(name);
        if (element is Button button) ((IButtonController)button).SendClicked();
        else if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.SendTapped(view);
        else { output.WriteLine("nothing to tap: " + name); return; }
        output.WriteLine("tapped " + name);
    }

    void Touch(string name, float x, float y)
    {
        var native = Find(name) is VisualElement visual ? Control(visual) : null;
        if (native == null) { output.WriteLine("no native view: " + name); return; }
        // Down and Up go straight to the native view's OnTouchEvent; Android passes them through
        // DispatchTouchEvent of the parent views first.
        native.OnTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Down, x, y));
        native.OnTouchEvent(new Android.Views.MotionEvent(Android.Views.MotionEventActions.Up, x, y));
        output.WriteLine("touched " + name + " at " + x + "," + y);
    }

    void Battery(string[] words)
    {
        Handset.BatteryLevel = int.Parse(words[1]);
        foreach (string word in words.Skip(2))
        {
            if (word == "none") Handset.BatteryPlugged = 0;
            else if (Enum.TryParse(word, true, out BatteryPlugged plugged)) Handset.BatteryPlugged = plugged;
            else Handset.BatteryStatus = (BatteryStatus)Enum.Parse(typeof(BatteryStatus), word, true);
        }
    }

    void Screen()
    {
        var text = new StringBuilder();
        foreach (var visual in Platform.Page.Descendants().OfType<VisualElement>().Where(e => e.StyleId != null))
        {
            var b = visual.Bounds;
            text.AppendFormat("{0} {1} at {2},{3} size {4}x{5}", visual.StyleId, visual.GetType().Name, b.X, b.Y, b.Width, b.Height);
            if (visual is Label label)
            {
                var control = Control(label) as Android.Widget.TextView;
                text.Append(" text \"" + (control?.Text ?? label.Text) + "\"");
                if (control?.Typeface != null) text.Append(" font " + control.Typeface.Asset);
            }
            if (visual is Image image && image.Source is FileImageSource file)
                text.Append(" image " + file.File + (ResourceManager.GetDrawableByName(file.File) == 0 ? " (missing)" : ""));
            if (visual is Dratazo.CustomSliderFromView slider)
                text.Append(" value " + slider.Value + " native " + ((Android.Widget.ProgressBar)Control(slider)).Progress);
            if (visual is BoxView) text.AppendFormat(" translationY {0:0.##}", visual.TranslationY);
            if (visual is Dratazo.MyBoxView) text.Append(" draws " + Platform.GetRenderer(visual)?.View.DrawCount);
            text.AppendLine();
        }
        var grid = (Grid)Find("innerGrid");
        text.AppendLine("innerGrid rows " + string.Join(",", grid.RowDefinitions.Select(r => Length(r.Height)))
            + " columns " + string.Join(",", grid.ColumnDefinitions.Select(c => Length(c.Width))));
        text.AppendLine("alert " + (Platform.LastAlert ?? "none"));
        var notifications = ((NotificationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.NotificationService)).Shown;
        text.AppendLine("notifications " + (notifications.Count == 0 ? "none" : string.Join("; ", notifications.Select(n => n.Key + " " + n.Value))));
        var power = (PowerManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.PowerService);
        text.AppendLine("wake locks held " + string.Join(",", power.WakeLocks.Where(w => w.IsHeld).Select(w => w.Tag)));
        text.AppendLine("services " + string.Join(",", Android.Content.Context.RunningServices.Select(t => t.Name))
            + "; receivers " + Android.Content.Context.ReceiverCount + "; gatt clients " + BluetoothGatt.OpenClients);
        text.Append("phone battery " + Handset.BatteryLevel + "%" + (Handset.ChargedByPack ? ", charged by the pack" : ""));
        output.WriteLine(text.ToString());
    }

    /// <summary>The native view of the element's renderer: its Control, else the renderer itself.</summary>
    static Android.Views.View Control(VisualElement element)
    {
        var renderer = Platform.GetRenderer(element)?.View;
        return renderer?.GetType().GetProperty("Control")?.GetValue(renderer) as Android.Views.View ?? renderer;
    }

    static string Length(GridLength length) => length.IsStar ? length.Value + "*" : length.Value.ToString();
}

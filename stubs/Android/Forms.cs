// Stand-in of Xamarin.Forms' Android platform (Forms.Init, FormsApplicationActivity, the renderer base
// classes, ResourceManager, the platform services); Xamarin.Forms core itself is the real package.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            // The idiom is always Phone here. Xamarin.Forms on Android picks Tablet when the
            // screen is wide enough.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.PlatformServices = new Platform.Android.PlatformServices();
            Platform.Android.ResourceManager.Init(activity.GetType().Assembly);
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            DependencyService.Register<ISystemResourcesProvider, Platform.Android.SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Platform.Android.Deserializer>();
            MessagingCenter.Subscribe<Page, AlertArguments>(activity, Page.AlertSignalName, (page, alert) =>
            {
                Platform.Android.Platform.LastAlert = alert.Title + ": " + alert.Message + " [" + alert.Cancel + "]";
                Handset.Print("alert " + Platform.Android.Platform.LastAlert);
                // No dialog appears: the alert is logged and answered at once with false, as if
                // cancel were tapped. Xamarin.Forms shows an AlertDialog and waits for the user.
                alert.SetResult(false);
            });
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using Looper = global::Android.OS.Looper;

    public class FormsApplicationActivity : global::Android.App.Activity
    {
        Application application;
        bool started, paused;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Platform.SetPage(application.MainPage);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started) { started = true; application.SendStart(); }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused) { paused = false; application.SendResume(); }
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application.SendSleep();
        }

        protected override void OnConfigurationChanged() { Platform.LayoutPage(); }
    }

    /// <summary>Gives each element its renderer and lays the page out on the screen.</summary>
    public static class Platform
    {
        static readonly Dictionary<VisualElement, IVisualElementRenderer> renderers = new Dictionary<VisualElement, IVisualElementRenderer>();

        public static Page Page { get; private set; }
        public static string LastAlert;

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        internal static void SetPage(Page page)
        {
            Page = page;
            SetUp(page);
            foreach (var element in page.Descendants()) SetUp(element);
            page.DescendantAdded += (sender, e) => SetUp(e.Element);
            // As on Android, the first layout pass comes after the activity has started and resumed.
            Looper.MainLooper.Post(LayoutPage);
        }

        static void SetUp(Element element)
        {
            if (!(element is VisualElement visual) || visual.IsPlatformEnabled) return;
            visual.IsPlatformEnabled = true;
            Type type = Registrar.Registered.GetHandlerTypeForObject(visual);
            if (type == null) return;
            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, true);
            renderers[visual] = renderer;
            renderer.SetElement(visual);
            visual.SizeChanged += (sender, e) => renderer.View.Layout((int)visual.X, (int)visual.Y, (int)(visual.X + visual.Width), (int)(visual.Y + visual.Height));
        }

        internal static void LayoutPage()
        {
            var screen = new Rectangle(0, 0, Handset.ScreenWidth, Handset.ScreenHeight);
            if (Page is IMasterDetailPageController masterDetail)
            {
                masterDetail.MasterBounds = new Rectangle(0, 0, screen.Width * 0.8, screen.Height);
                masterDetail.DetailBounds = screen;
            }
            Page.Layout(screen);
        }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        public VisualElementRenderer() : base(Forms.Context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public global::Android.Views.View View => this;

        void IVisualElementRenderer.SetElement(VisualElement element) { SetElement((TElement)element); }

        public void SetElement(TElement element)
        {
            TElement old = Element;
            if (old != null) old.PropertyChanged -= ElementPropertyChanged;
            Element = element;
            element.PropertyChanged += ElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        void ElementPropertyChanged(object sender, PropertyChangedEventArgs e) { OnElementPropertyChanged(sender, e); }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }
    }

    public class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            control.Layout(0, 0, Width, Height);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            Control?.Layout(0, 0, right - left, bottom - top);
        }
    }

    public class BoxRenderer : VisualElementRenderer<BoxView> { }

    /// <summary>Its Control is a TextView that shows the Label's Text.</summary>
    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (Control == null) SetNativeControl(new global::Android.Widget.TextView(Context));
            Control.Text = e.NewElement.Text;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName) Control.Text = Element.Text;
        }
    }

    /// <summary>Drawables by name, through the app's Resource.Drawable fields.</summary>
    public static class ResourceManager
    {
        static Type drawableClass;

        internal static void Init(Assembly app)
        {
            drawableClass = app.GetTypes().First(t => t.Name == "Drawable" && t.DeclaringType?.Name == "Resource");
        }

        public static int GetDrawableByName(string name)
        {
            name = Path.GetFileNameWithoutExtension(name);
            var field = drawableClass.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            return field == null ? 0 : (int)field.GetValue(null);
        }

        public static global::Android.Graphics.Drawables.Drawable GetDrawable(this global::Android.Content.Res.Resources resource, string name)
        {
            if (GetDrawableByName(name) == 0) throw new global::Android.Content.Res.Resources.NotFoundException(name);
            // Any name with a Resource.Drawable field gives an empty Drawable here, with no image
            // loaded from the app's resources.
            return new global::Android.Graphics.Drawables.Drawable();
        }
    }

    /// <summary>Keeps Application.Properties in a file of the app's data folder.</summary>
    class Deserializer : IDeserializer
    {
        static string File => Path.Combine(Handset.DataDir, "PropertyStore.forms");
        static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!System.IO.File.Exists(File)) return Task.FromResult<IDictionary<string, object>>(null);
            using (var stream = System.IO.File.OpenRead(File))
                return Task.FromResult((IDictionary<string, object>)serializer.ReadObject(stream));
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            Directory.CreateDirectory(Handset.DataDir);
            using (var stream = System.IO.File.Create(File))
                serializer.WriteObject(stream, new Dictionary<string, object>(properties));
            return Task.CompletedTask;
        }
    }

    class SystemResourcesProvider : ISystemResourcesProvider
    {
        /// <summary>
        /// The dictionary is empty in this stub, so the system styles that Xamarin.Forms provides
        /// on Android, such as the body and title styles, are absent.
        /// </summary>
        public IResourceDictionary GetSystemResources() { return new ResourceDictionary(); }
    }

    class Ticker : Xamarin.Forms.Internals.Ticker
    {
        Timer timer;
        protected override void EnableTimer() { timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 16, 16); }
        protected override void DisableTimer() { timer?.Dispose(); timer = null; }
    }

    class PlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
        /// <summary>
        /// Always Light here, whatever the phone's setting. Xamarin.Forms follows the system's dark
        /// mode.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) { Looper.MainLooper.Post(action); }
        public Xamarin.Forms.Internals.Ticker CreateTicker() { return new Ticker(); }

        public Assembly[] GetAssemblies()
        {
            return System.Runtime.Loader.AssemblyLoadContext.GetLoadContext(GetType().Assembly).Assemblies.ToArray();
        }

        public string GetHash(string input) { return GetMD5Hash(input); }

        public string GetMD5Hash(string input)
        {
            return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input)));
        }

        /// <summary>
        /// Here Large gives 22 and every other size gives 14. Xamarin.Forms on Android has a
        /// separate size for each NamedSize.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) { return size == NamedSize.Large ? 22 : 14; }
        public Color GetNamedColor(string name) { return Color.Default; }
        /// <summary>
        /// Every URI fails here. Xamarin.Forms downloads it over HTTP.
        /// </summary>
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) { throw new NotSupportedException("no network on this phone"); }
        public IIsolatedStorageFile GetUserStoreForApplication() { throw new NotSupportedException(); }
        /// <summary>
        /// Only logs the URI here. Xamarin.Forms starts an Android activity to open it.
        /// </summary>
        public void OpenUriAction(Uri uri) { Handset.Print("opened " + uri); }
        public void QuitApplication() { }

        /// <summary>Repeats on the main thread while the callback returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Looper.MainLooper.Post(() => { if (!callback()) timer.Dispose(); }), null, interval, interval);
        }

        /// <summary>Text takes 9 x 20 a character; other views ask for nothing.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            string text = (view as Label)?.Text ?? (view as Button)?.Text ?? "";
            return new SizeRequest(new Size(text.Length * 9, text.Length == 0 ? 0 : 20));
        }
    }
}

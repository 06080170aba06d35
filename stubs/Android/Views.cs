// Stand-in of Android.Views, Android.Widget and Android.Graphics: the view, seek bar, text view, canvas,
// typeface and drawables that the app's renderers use; not the real Mono.Android.
using System;
using Android.Content;
using Android.Graphics;

namespace Android.Util
{
    // MainActivity imports this namespace and uses nothing of it.
    public static class Log { }
}

namespace Android.Graphics
{
    public struct Color
    {
        public static Color Transparent => new Color();
    }

    /// <summary>Draws nowhere: there is no screen to draw on.</summary>
    public class Canvas : Java.Lang.Object
    {
        public void Rotate(float degrees) { }
        public void Translate(float dx, float dy) { }
        public void Scale(float sx, float sy, float px, float py) { }
    }

    public class Typeface : Java.Lang.Object
    {
        public string Asset { get; private set; }

        /// <summary>Opens the app's asset; throws, as Android does, when it is missing.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            if (!System.IO.File.Exists(System.IO.Path.Combine(mgr.Root, path)))
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface { Asset = path };
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { }
    }
}

namespace Android.Views
{
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public class MotionEvent : Java.Lang.Object
    {
        readonly float x, y;
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; this.x = x; this.y = y; }
        public MotionEventActions Action { get; }
        public float GetX() { return x; }
        public float GetY() { return y; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context.Resources;
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        public bool Pressed { get; set; }
        public int DrawCount { get; private set; }

        public event EventHandler<LayoutChangeEventArgs> LayoutChange;

        /// <summary>Places the view; a new size calls OnSizeChanged, then OnLayout and LayoutChange follow.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldWidth = Width, oldHeight = Height;
            bool changed = l != Left || t != Top || r - l != Width || b - t != Height;
            Left = l; Top = t; Width = r - l; Height = b - t;
            if (Width != oldWidth || Height != oldHeight)
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            OnLayout(changed, l, t, r, b);
            if (changed && LayoutChange != null)
                LayoutChange(this, new LayoutChangeEventArgs());
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The raw measure specs are stored as the size here. Android's default instead decodes
            // each spec, whose top bits hold a mode, through getDefaultSize.
            SetMeasuredDimension(widthMeasureSpec, heightMeasureSpec);
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        public virtual void Draw(Canvas canvas)
        {
            DrawCount++;
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas) { }

        /// <summary>Asks for a redraw, which comes on the main thread.</summary>
        public void Invalidate()
        {
            // Each call posts its own draw here, so DrawCount grows with every call; Android
            // merges invalidations into the next frame.
            Android.OS.Looper.MainLooper.Post(() => Draw(new Canvas()));
        }

        public virtual bool OnTouchEvent(MotionEvent e) { return false; }

        public class LayoutChangeEventArgs : EventArgs { }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void DispatchDraw(Canvas canvas) { }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context) { }
        public string Text { get; set; }
        public Typeface Typeface { get; set; }
    }

    public class ProgressBar : View
    {
        int progress, max = 100;

        public ProgressBar(Context context) : base(context) { }

        public virtual int Progress
        {
            get { return progress; }
            set { progress = Math.Max(0, Math.Min(max, value)); }
        }

        public virtual int Max
        {
            get { return max; }
            // Here a lower Max leaves a larger Progress as it is; Android's ProgressBar.setMax
            // lowers the progress to the new max.
            set { max = value; }
        }

        public Android.Graphics.Drawables.Drawable ProgressDrawable { get; set; }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { }

        public void SetThumb(Android.Graphics.Drawables.Drawable thumb) { }

        public class ProgressChangedEventArgs : EventArgs
        {
            /// <summary>
            /// The arguments are dropped here; in Mono.Android these args carry the seek bar, the
            /// progress and whether the user moved it.
            /// </summary>
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { }
        }

        public class StartTrackingTouchEventArgs : EventArgs
        {
            public StartTrackingTouchEventArgs(SeekBar seekBar) { }
        }

        public class StopTrackingTouchEventArgs : EventArgs
        {
            public StopTrackingTouchEventArgs(SeekBar seekBar) { }
        }
    }
}

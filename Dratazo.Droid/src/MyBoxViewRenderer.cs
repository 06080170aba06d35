/*
 * Renders MyBoxView with the standard box renderer and forces a redraw on every property change of
 * the element. The handler is attached when the element changes and removed in Dispose. Redraws
 * are skipped while the view has no height. The other overrides only call their base methods.
 */
using System.ComponentModel;
using Android.Graphics;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(Dratazo.MyBoxView), typeof(Dratazo.Droid.MyBoxViewRenderer))]

namespace Dratazo.Droid
{
    public class MyBoxViewRenderer : BoxRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<BoxView> e)
        {
            base.OnElementChanged(e);
            // Every property change of the element redraws the box, once it has height.
            Element.PropertyChanged += InvalidateChecked;
        }

        protected override void Dispose(bool disposing)
        {
            Element.PropertyChanged -= InvalidateChecked;
            base.Dispose(disposing);
        }

        public void InvalidateChecked(object sender, PropertyChangedEventArgs e)
        {
            // A zero or negative height skips the redraw; a later layout draws the view anyway.
            if (Height <= 0)
            {
                return;
            }

            Invalidate();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            base.DispatchDraw(canvas);
        }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
        }

        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected override void OnDraw(Canvas canvas)
        {
            base.OnDraw(canvas);
        }
    }
}

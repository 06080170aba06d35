/*
 * A SeekBar that can be drawn, measured and touched in one of four orientations, with a lower
 * bound added on top of the base Max. The Orientation, Min and Progress setters each re-run
 * OnSizeChanged with zero old sizes so the base recomputes its track against current bounds.
 * OnMeasure and OnSizeChanged swap width and height for the two rotated orientations, Draw turns
 * the canvas to match, and OnTouchEvent maps finger coordinates back to a value through
 * CalcProgress, raising this class's own tracking and change events.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using static Dratazo.CustomSliderFromView;
using EventHandler = System.EventHandler;
namespace Dratazo.Droid
{
    public class VerticalSlider : SeekBar
    {
        /// <summary>
        /// Lower bound of the value; the Progress getter never reports less than this.
        /// </summary>
        private int min;

        private eOrientation orientation;

        public VerticalSlider(Context context) : base(context)
        {
        }

        public eOrientation Orientation
        {
            get { return orientation; }
            set
            {
                orientation = value;
                OnSizeChanged(Width, Height, 0, 0);
            }
        }

        public int Min
        {
            get { return min; }
            set
            {
                // Progress is raised before min changes, so the Progress setter still clamps
                // against the old bound and accepts the new one.
                if (value > Progress)
                    Progress = value;

                min = value;
                OnSizeChanged(Width, Height, 0, 0);
            }
        }

        /// <summary>
        /// These events hide the SeekBar ones of the same name, so only handlers attached through a
        /// VerticalSlider reference receive what OnTouchEvent raises.
        /// </summary>
        public new event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public new event VerticalSeekBarStartTrackingTouchEventHandler StartTrackingTouch;

        public new event VerticalSeekBarStopTrackingTouchEventHandler StopTrackingTouch;

        public override int Progress
        {
            get
            {
                // Reports the larger of the stored value and Min, so a stored value below a
                // later-raised Min reads as Min.
                if (base.Progress > Min)
                    return base.Progress;
                return Min;
            }
            set
            {
                // Clamps into [Min, Max]; out-of-range touch results from CalcProgress land on an
                // edge here.
                if (value <= Min)
                    base.Progress = Min;
                else if (value >= Max)
                    base.Progress = Max;
                else
                    base.Progress = value;

                OnSizeChanged(Width, Height, 0, 0);
            }
        }

        public override void Draw(Canvas canvas)
        {
            // The canvas is transformed first, then the SeekBar's own OnDraw paints track and
            // thumb into the transformed space.
            switch (orientation)
            {
                case eOrientation.VerticalUp:

                    // Turns the horizontal track upright; the translation moves the rotated
                    // drawing back into the view's bounds.
                    canvas.Rotate(-90);
                    canvas.Translate(-Height, Width*0.2f);
                    canvas.Scale(1, 1, 0, 0);
                    break;

                case eOrientation.HorizontalLeftToRight:
                    canvas.Rotate(90);
                    canvas.Translate(0, -(Width*1.0f));
                    break;

                // Any orientation value not listed falls through to this HorizontalRightToLeft branch.
                case eOrientation.HorizontalRightToLeft:
                default:
                    canvas.Rotate(0);
                    canvas.Translate(0, -Width);
                    break;


                case eOrientation.VerticalDown:

                    canvas.Rotate(0);
                    canvas.Translate(0, Width);
                    break;
            }


            base.OnDraw(canvas);
        }


        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // For VerticalUp and HorizontalLeftToRight the base measures with swapped specs and
            // the result is swapped back, so the view reports a transposed size.
            switch (orientation)
            {
                case eOrientation.VerticalUp:
                    base.OnMeasure(heightMeasureSpec, widthMeasureSpec);
                    SetMeasuredDimension(MeasuredHeight, MeasuredWidth);
                    break;
                case eOrientation.HorizontalLeftToRight:
                    base.OnMeasure(heightMeasureSpec, widthMeasureSpec);
                    SetMeasuredDimension(MeasuredHeight, MeasuredWidth);
                    break;
                case eOrientation.HorizontalRightToLeft:
                default:
                    base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
                    SetMeasuredDimension(MeasuredWidth, MeasuredHeight);
                    break;
                case eOrientation.VerticalDown:
                    base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
                    SetMeasuredDimension(MeasuredWidth, MeasuredHeight);
                    break;
            }
        }

        /// <summary>
        /// VerticalUp and HorizontalLeftToRight are laid out rotated, so the base class gets width and height
        /// swapped to match the drawn track length. Setters call this with old sizes 0 to force the
        /// base to recompute with the current bounds.
        /// </summary>
        protected override void OnSizeChanged(int Width, int Height, int OldWidth, int OldHeight)
        {
            if (orientation == eOrientation.VerticalUp || orientation == eOrientation.HorizontalLeftToRight)
            {
                base.OnSizeChanged(Height, Width, OldHeight, OldWidth);
                return;
            }

            base.OnSizeChanged(Width, Height, OldWidth, OldHeight);
        }


        public override bool OnTouchEvent(MotionEvent e)
        {
            // A disabled slider leaves the touch unconsumed so it can reach other views.
            if (!Enabled)
                return false;

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    // Start is raised before the first value is set, so handlers see the value
                    // from before the touch.
                    if (StartTrackingTouch != null)
                        StartTrackingTouch(this, new StartTrackingTouchEventArgs(this));

                    Progress = CalcProgress(true, true, e);

                    if (ProgressChanged != null)
                        ProgressChanged(this, new ProgressChangedEventArgs(this, Progress, true));

                    break;

                case MotionEventActions.Move:
                    Progress = CalcProgress(true, true, e);

                    if (ProgressChanged != null)
                        ProgressChanged(this, new ProgressChangedEventArgs(this, Progress, true));

                    break;

                case MotionEventActions.Up:
                    // Stop is raised before the final value is applied; passing false to
                    // CalcProgress clears Selected.
                    if (StopTrackingTouch != null)
                        StopTrackingTouch(this, new StopTrackingTouchEventArgs(this));

                    Progress = CalcProgress(false, false, e);

                    // Raised on every Down, Move and Up, even when the value did not change.
                    if (ProgressChanged != null)
                        ProgressChanged(this, new ProgressChangedEventArgs(this, Progress, true));

                    break;

                case MotionEventActions.Cancel:
                    // A cancelled gesture only clears the visual state; the value stays as the
                    // last Move left it.
                    Selected = false;
                    Pressed = false;
                    break;
            }

            // Every action other than the disabled case is consumed, including ones not handled
            // above.
            return true;
        }

        public int CalcProgress(bool Selected, bool Move, MotionEvent e)
        {
            var progress = 0;
            // Sets the view's Selected state to the argument, shadowed here by the parameter name.
            this.Selected = Selected;
            switch (orientation)
            {
                case eOrientation.VerticalUp:
                    // The top edge gives Max and the bottom 0: with Max 100, Height 400 and y 100,
                    // 100 - 25 = 75. The float result is truncated toward zero.
                    progress = Max - (int) (Max*e.GetY()/Height);
                    break;
                case eOrientation.VerticalDown:
                default:
                    // With Max 100, Width 200 and x 50: 100 - 25 = 75. A touch outside the view
                    // gives a value below 0 or above Max.
                    progress = Max - (int) (Max*e.GetX()/Width);
                    break;
                case eOrientation.HorizontalRightToLeft:
                    // The right edge is 0 and the left edge Max.
                    progress = Max - (int) (Max*e.GetX()/Width);
                    break;
                case eOrientation.HorizontalLeftToRight:
                    // Drawn turned by 90 degrees, so the track starts at the top: 0 there, Max at
                    // the bottom.
                    progress = (int) (Max*e.GetY()/Height);
                    break;
            }
            return progress;
        }
    }

    /// <summary>
    /// Handler type for the StartTrackingTouch event this slider raises.
    /// </summary>
    public delegate void VerticalSeekBarStartTrackingTouchEventHandler(object sender, SeekBar.StartTrackingTouchEventArgs args);

    /// <summary>
    /// Handler type for the StopTrackingTouch event this slider raises.
    /// </summary>
    public delegate void VerticalSeekBarStopTrackingTouchEventHandler(object sender, SeekBar.StopTrackingTouchEventArgs args);
}

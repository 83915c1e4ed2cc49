/*
 * Draws an interactive SkiaSharp pie dial with three coloured wedges (Open, Close, Seat) and a
 * draggable pointer, and writes the pointer's angle back to the selected wedge's angle property or
 * to OffsetAngle. OnTouch turns each touch into an angle and a distance from the ring. It then
 * updates the pointer state held on ZennetraPieChartUtility, such as position, drag flag and
 * clockwise distances, and requests a repaint. OnPaintSurface reads that same state together with
 * pieDataModels to draw the circle, the wedges, the offset overlay, the process-value line and the
 * pointer halo. Property changes rebuild the wedge models through CreatePieDataModel, which
 * repositions the pointer with SetTheTouchPoint, so bound values and drags both end in the same
 * redraw path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using UIComponent.Shared.Common;
using UIComponent.Shared.Models;
using Xamarin.Forms;

namespace UIComponent.Shared.MVQ
{
    public class zennetraPieChartView : zennetraSimplePieChartView
    {
        /// <summary>
        /// When true, the chart is drawn rotated by OffsetRotateAngle while no drag is active, an
        /// overlay wedge runs from 0 to the pointer, and a pointer change with no wedge selected is
        /// written to OffsetAngle.
        /// </summary>
        public static readonly BindableProperty IsOffsetProperty = BindableProperty.Create(nameof(IsOffset), typeof(bool), typeof(zennetraPieChartView), false, BindingMode.TwoWay);

        public static readonly BindableProperty OffsetAngleProperty = BindableProperty.Create(nameof(OffsetAngle), typeof(float), typeof(zennetraPieChartView), 0f, BindingMode.TwoWay);

        /// <summary>
        /// Read through zennetraUtility.GetCurrentSelectedArc and compared with each model's
        /// AngleId and the PieChartType values; it decides which wedge follows the pointer and
        /// which angle property receives it.
        /// </summary>
        public static readonly BindableProperty CurrentSelectedArcProperty = BindableProperty.Create(nameof(CurrentSelectedArc), typeof(string), typeof(zennetraPieChartView), null, BindingMode.TwoWay);

        public static readonly BindableProperty DecimalPointsProperty = BindableProperty.Create(nameof(DecimalPoints), typeof(string), typeof(zennetraPieChartView), null, BindingMode.TwoWay);

        /// <summary>
        /// The three flags are set to true on every handled drag move and reset to false on release
        /// or cancel.
        /// </summary>
        public static readonly BindableProperty zennetraIsSSC1UpdatingValueProperty = BindableProperty.Create(nameof(zennetraIsSSC1UpdatingValue), typeof(bool), typeof(zennetraPieChartView), false, BindingMode.OneWay);

        public static readonly BindableProperty zennetraIsSSC2UpdatingValueProperty = BindableProperty.Create(nameof(zennetraIsSSC2UpdatingValue), typeof(bool), typeof(zennetraPieChartView), false, BindingMode.OneWay);

        public static readonly BindableProperty zennetraIsSSC3UpdatingValueProperty = BindableProperty.Create(nameof(zennetraIsSSC3UpdatingValue), typeof(bool), typeof(zennetraPieChartView), false, BindingMode.OneWay);

        /// <summary>
        /// TouchFocused fires when a press lands on the pointer and starts a drag; TouchUnFocused
        /// fires after a drag is released, and on cancel only if a drag was in progress.
        /// </summary>
        public EventHandler TouchFocused;
        public EventHandler TouchUnFocused;
        /// <summary>
        /// Holds at most one model per PieChartType, created or updated by SetPieModelData. As a
        /// field initializer it exists before any constructor runs, so early property-change
        /// callbacks can already use it.
        /// </summary>
        List<PieDataModel> pieDataModels = new List<PieDataModel>();
        /// <summary>
        /// Set to true on the first press and never reset. Until then the selected wedge keeps its
        /// stored StartAngle and the orange drag halo is not drawn.
        /// </summary>
        private bool IsReDrawDueToTouch;
        public bool IsOffset
        {
            get { return (bool)GetValue(IsOffsetProperty); }
            set { SetValue(IsOffsetProperty, value); }
        }

        public float OffsetAngle
        {
            // The stored value passes through ConvertValue on every read, so the getter can return
            // a different number from the one last set.
            get { return (float)ConvertValue((float)GetValue(OffsetAngleProperty)); }
            set { SetValue(OffsetAngleProperty, value); }
        }

        public string CurrentSelectedArc
        {
            get { return (string)GetValue(CurrentSelectedArcProperty); }
            set { SetValue(CurrentSelectedArcProperty, value); }
        }

        public string DecimalPoints
        {
            get { return (string)GetValue(DecimalPointsProperty); }
            set { SetValue(DecimalPointsProperty, value); }
        }

        public bool zennetraIsSSC1UpdatingValue
        {
            get { return (bool)GetValue(zennetraIsSSC1UpdatingValueProperty); }
            set { SetValue(zennetraIsSSC1UpdatingValueProperty, value); }
        }

        public bool zennetraIsSSC2UpdatingValue
        {
            get { return (bool)GetValue(zennetraIsSSC2UpdatingValueProperty); }
            set { SetValue(zennetraIsSSC2UpdatingValueProperty, value); }
        }

        public bool zennetraIsSSC3UpdatingValue
        {
            get { return (bool)GetValue(zennetraIsSSC3UpdatingValueProperty); }
            set { SetValue(zennetraIsSSC3UpdatingValueProperty, value); }
        }

        private PieDataModel CurrentArc
        {
            // Returns null when no model has the selected id, for example before any wedge is
            // selected.
            get { return pieDataModels.Where(a => a.AngleId == zennetraUtility.GetCurrentSelectedArc(CurrentSelectedArc)).FirstOrDefault(); }
        }

        public zennetraPieChartView()
        {
            // Without this, the canvas view does not call OnTouch.
            EnableTouchEvents = true;
            HeightRequest = ZennetraPieChartUtility.HeightRequest;
            WidthRequest = ZennetraPieChartUtility.WidthRequest;
        }

        protected override void OnTouch(SKTouchEventArgs e)
        {
            // Scales the touch location by DPTOPX_SCALE into the same units as Width and Height,
            // then shifts it so the view centre becomes the origin.
            float x = (e.Location.X / ZennetraPieChartUtility.DPTOPX_SCALE - (float)Width / 2);
            float y = (e.Location.Y / ZennetraPieChartUtility.DPTOPX_SCALE - (float)Height / 2);

            float dx, dy;
            dx = ZennetraPieChartUtility.mCircleRectF.MidX - x;
            dy = ZennetraPieChartUtility.mCircleRectF.MidY - y;
            // The distance from the circle rectangle's middle is computed in the scaled units and
            // then multiplied back, so it can be compared with the circle sizes below.
            float distanceTouch = (float)Math.Sqrt(Math.Pow(dx, 2) + Math.Pow(dy, 2));
            distanceTouch = distanceTouch * ZennetraPieChartUtility.DPTOPX_SCALE;

            float minCircleTouch = ZennetraPieChartUtility.MIN_TOUCH_TARGET_DP * ZennetraPieChartUtility.DPTOPX_SCALE;
            float minMargin;
            // The ring's touch tolerance is half of the larger of the stroke width and the minimum
            // touch target; for example, stroke 10 against a target of 48 gives 24 before scaling.
            if (ZennetraPieChartUtility.mCircleStrokeWidth < minCircleTouch)
            {
                minMargin = minCircleTouch / 2;
            }
            else
            {
                minMargin = ZennetraPieChartUtility.mCircleStrokeWidth / 2;
            }
            minMargin = minMargin * ZennetraPieChartUtility.DPTOPX_SCALE;

            // A touch counts as on the ring only when its distance lies between the smaller circle
            // size minus the margin and the larger size plus the margin.
            float maxDistance = Math.Max(ZennetraPieChartUtility.mCircleHeight, ZennetraPieChartUtility.mCircleWidth) + minMargin;
            float minDistance = Math.Min(ZennetraPieChartUtility.mCircleHeight, ZennetraPieChartUtility.mCircleWidth) - minMargin;

            // Atan2 measures from the positive x axis, with y growing downward. Adding 90 and
            // wrapping negatives makes the top 0 and increases clockwise: a touch straight above
            // gives -90+90=0, and one straight left gives 180+90=270.
            float angle = (float)(Math.Atan2(y, x) / Math.PI * 180 % 360);
            angle = angle + 90;
            angle = angle < 0 ? 360 + angle : angle;

            // Clockwise distances are wrapped into 0..360; for example, angle 30 with start 300
            // gives -270, then 90. The counter-clockwise distance is the remainder to 360.
            ZennetraPieChartUtility.cwDistanceFromStart = angle - ZennetraPieChartUtility.mStartAngle;
            ZennetraPieChartUtility.cwDistanceFromStart = ZennetraPieChartUtility.cwDistanceFromStart < 0 ? (360 + ZennetraPieChartUtility.cwDistanceFromStart) : ZennetraPieChartUtility.cwDistanceFromStart;
            ZennetraPieChartUtility.ccwDistanceFromStart = 360 - ZennetraPieChartUtility.cwDistanceFromStart;

            ZennetraPieChartUtility.cwDistanceFromEnd = angle - ZennetraPieChartUtility.mEndAngle;
            ZennetraPieChartUtility.cwDistanceFromEnd = ZennetraPieChartUtility.cwDistanceFromEnd < 0 ? (360 + ZennetraPieChartUtility.cwDistanceFromEnd) : ZennetraPieChartUtility.cwDistanceFromEnd;
            ZennetraPieChartUtility.ccwDistanceFromEnd = 360 - ZennetraPieChartUtility.cwDistanceFromEnd;
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    {
                        // Converts the pointer radius into degrees on a circle whose radius is the
                        // larger circle size: deg = r*180/(π*R), so r=10 and R=100 give about
                        // 5.7°.
                        float pointerRadiusDegree = (float)((ZennetraPieChartUtility.mPointerRadius * 180) / (Math.PI * Math.Max(ZennetraPieChartUtility.mCircleHeight, ZennetraPieChartUtility.mCircleWidth)));
                        ZennetraPieChartUtility.cwDistanceFromPointer = angle - ZennetraPieChartUtility.mPointerPosition;
                        ZennetraPieChartUtility.cwDistanceFromPointer = ZennetraPieChartUtility.cwDistanceFromPointer < 0 ? (360 + ZennetraPieChartUtility.cwDistanceFromPointer) : ZennetraPieChartUtility.cwDistanceFromPointer;
                        ZennetraPieChartUtility.ccwDistanceFromPointer = 360 - ZennetraPieChartUtility.cwDistanceFromPointer;
                        IsReDrawDueToTouch = true;

                        if (distanceTouch >= minDistance && distanceTouch <= maxDistance)
                        {
                            // The pointer is grabbed when the touch is within that many degrees of
                            // it in either direction; this starts a drag from the pointer's
                            // current position.
                            if (ZennetraPieChartUtility.cwDistanceFromPointer <= pointerRadiusDegree || ZennetraPieChartUtility.ccwDistanceFromPointer <= pointerRadiusDegree)
                            {
                                ZennetraPieChartUtility.setProgressBasedOnAngle(ZennetraPieChartUtility.mPointerPosition);
                                ZennetraPieChartUtility.lastCWDistanceFromStart = ZennetraPieChartUtility.cwDistanceFromStart;
                                ZennetraPieChartUtility.mIsMovingCW = true;
                                ZennetraPieChartUtility.recalculateAll();
                                InvalidateSurface();
                                ZennetraPieChartUtility.mUserIsMovingPointer = true;
                                TouchFocused?.Invoke(this, e);
                                // Leaves the switch so the tap handling below does not also run
                                // for a grab.
                                break;
                            }
                        }

                        // Touches past the arc's total travel are ignored and end any drag.
                        if (ZennetraPieChartUtility.cwDistanceFromStart > ZennetraPieChartUtility.mTotalCircleDegrees)
                        {
                            ZennetraPieChartUtility.mUserIsMovingPointer = false;
                        }
                        else if (distanceTouch >= minDistance && distanceTouch <= maxDistance)
                        {
                            // A tap on the ring jumps the pointer there. The selected wedge's
                            // tolerance is subtracted to offset the pointer position from the
                            // touched angle, and the new angle is then written to the bound
                            // property.
                            SetTheTouchPoint(angle - (CurrentArc != null ? CurrentArc.Tolerance : 0));
                            ZennetraPieChartUtility.NeedToShowAlert = true;
                            SetSSCAngleValue(ZennetraPieChartUtility.mPointerPosition);
                        }
                        else
                        {
                            ZennetraPieChartUtility.mUserIsMovingPointer = false;
                        }
                        break;
                    }
                case SKTouchAction.Moved:
                    {
                        // Moves are only acted on after a press has grabbed the pointer.
                        if (ZennetraPieChartUtility.mUserIsMovingPointer)
                        {
                            // The direction of travel comes from comparing this move's clockwise
                            // distance with the one stored on the previous move or press.
                            if (ZennetraPieChartUtility.lastCWDistanceFromStart < ZennetraPieChartUtility.cwDistanceFromStart)
                            {
                                ZennetraPieChartUtility.mIsMovingCW = true;
                            }
                            else
                            {
                                ZennetraPieChartUtility.mIsMovingCW = false;
                            }

                            // Only the outer bound is checked here, so a drag continues even when
                            // the finger passes inside the ring.
                            if (distanceTouch <= maxDistance)
                            {
                                // Beyond the arc's total travel the pointer stays where it was,
                                // but the view is still recalculated and repainted.
                                if (ZennetraPieChartUtility.cwDistanceFromStart <= ZennetraPieChartUtility.mTotalCircleDegrees)
                                {
                                    ZennetraPieChartUtility.setProgressBasedOnAngle(angle);
                                    SetSSCAngleValue(ZennetraPieChartUtility.mPointerPosition);
                                }
                                ZennetraPieChartUtility.recalculateAll();
                                InvalidateSurface();
                                zennetraIsSSC1UpdatingValue = true;
                                zennetraIsSSC2UpdatingValue = true;
                                zennetraIsSSC3UpdatingValue = true;
                                ZennetraPieChartUtility.lastCWDistanceFromStart = ZennetraPieChartUtility.cwDistanceFromStart;
                            }
                        }
                        break;
                    }
                case SKTouchAction.Cancelled:
                    {
                        // Captured before clearing, so TouchUnFocused is raised only when a drag
                        // was actually cancelled.
                        bool wasMovingPointer = ZennetraPieChartUtility.mUserIsMovingPointer;
                        ZennetraPieChartUtility.mUserIsMovingPointer = false;
                        InvalidateSurface();
                        ZennetraPieChartUtility.NeedToShowAlert = true;
                        SetSSCAngleValue(ZennetraPieChartUtility.mPointerPosition);
                        if (wasMovingPointer)
                        {
                            TouchUnFocused?.Invoke(this, e);
                        }
                        zennetraIsSSC1UpdatingValue = false;
                        zennetraIsSSC2UpdatingValue = false;
                        zennetraIsSSC3UpdatingValue = false;
                        break;
                    }
                case SKTouchAction.Released:
                    {
                        if (ZennetraPieChartUtility.mUserIsMovingPointer)
                        {
                            ZennetraPieChartUtility.mUserIsMovingPointer = false;
                            if (IsOffset)
                            {
                                // Animates OffsetRotateAngle from 0 to the pointer angle over 1000
                                // ms at 16 ms steps without repeating. Angles above 180 become
                                // negative (270 becomes -90), so the chart turns the short way
                                // round.
                                new Animation(value =>
                                {
                                    var _angle = ZennetraPieChartUtility.mPointerPosition > 180 ? ZennetraPieChartUtility.mPointerPosition - 360 : ZennetraPieChartUtility.mPointerPosition;
                                    ZennetraPieChartUtility.OffsetRotateAngle = _angle * (float)value;
                                    InvalidateSurface();
                                })?.Commit(this, "rotateAnimation", 16, 1000, null, null, () => false);
                            }
                            else
                            {
                                InvalidateSurface();
                            }
                            // The final pointer angle is written to the bound property once more
                            // after release.
                            ZennetraPieChartUtility.NeedToShowAlert = true;
                            SetSSCAngleValue(ZennetraPieChartUtility.mPointerPosition);
                            TouchUnFocused?.Invoke(this, e);
                            zennetraIsSSC1UpdatingValue = false;
                            zennetraIsSSC2UpdatingValue = false;
                            zennetraIsSSC3UpdatingValue = false;
                        }
                        break;
                    }
            }
            // Marks every touch as handled so that later Moved and Released events for the same
            // touch keep arriving.
            e.Handled = true;
        }

        /// <summary>
        /// Moves the pointer to touchAngle, resets drag bookkeeping as if moving clockwise,
        /// recalculates, and either animates the chart rotation toward that angle or simply
        /// repaints.
        /// </summary>
        public void SetTheTouchPoint(float touchAngle)
        {
            ZennetraPieChartUtility.setProgressBasedOnAngle(touchAngle);
            ZennetraPieChartUtility.lastCWDistanceFromStart = ZennetraPieChartUtility.cwDistanceFromStart;
            ZennetraPieChartUtility.mIsMovingCW = true;
            ZennetraPieChartUtility.recalculateAll();
            // No rotation animation runs during a drag; OnPaintSurface also skips the rotation at
            // that time.
            if (IsOffset && !ZennetraPieChartUtility.mUserIsMovingPointer)
            {
                new Animation(value =>
                {
                    var _angle = touchAngle > 180 ? touchAngle - 360 : touchAngle;
                    ZennetraPieChartUtility.OffsetRotateAngle = _angle * (float)value;
                    InvalidateSurface();
                })?.Commit(this, "rotateAnimationTouch", 16, 1000, null, null, () => false);
            }
            else
            {
                InvalidateSurface();
            }
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            // The origin is the canvas centre because the canvas is translated before drawing, so
            // all wedges are centred on (0,0).
            var center = new SKPoint(0, 0);
            SKRect rect = new SKRect(center.X - ZennetraPieChartUtility.radius,
                center.Y - ZennetraPieChartUtility.radius,
                center.X + ZennetraPieChartUtility.radius,
                center.Y + ZennetraPieChartUtility.radius);

            SKCanvas canvas = e.Surface.Canvas;
            canvas.Clear();
            canvas.Translate(e.Info.Width / 2, e.Info.Height / 2);
            // Turns the whole drawing by the negative offset rotation; during the release
            // animation, this swings the chart step by step toward the pointer.
            if (IsOffset && !ZennetraPieChartUtility.mUserIsMovingPointer)
            {
                canvas.RotateDegrees(-ZennetraPieChartUtility.OffsetRotateAngle);
            }
            canvas.DrawPath(ZennetraPieChartUtility.mCirclePath, ZennetraPieChartUtility.mCirclePaint);
            CreateAndAssignArc(center, rect, canvas);
            canvas.Save();
            canvas.RotateDegrees(zennetraPieChartUtility.DEFAULT_ROTATION);
            // The halo paint is reset to grey on every paint because the orange drag colour below
            // is assigned to the same paint object.
            ZennetraPieChartUtility.mPointerHaloPaint.Color = Color.FromHex("#9B9B9B").ToSKColor();
            canvas.DrawCircle(ZennetraPieChartUtility.mPointerPositionXY[0], ZennetraPieChartUtility.mPointerPositionXY[1], ZennetraPieChartUtility.mPointerRadius + ZennetraPieChartUtility.mPointerHaloWidth, ZennetraPieChartUtility.mPointerHaloPaint);
            // A larger orange ring marks the pointer only while it is being dragged after a touch.
            if (ZennetraPieChartUtility.mUserIsMovingPointer && IsReDrawDueToTouch)
            {
                ZennetraPieChartUtility.mPointerHaloPaint.Color = SKColors.Orange;
                canvas.DrawCircle(ZennetraPieChartUtility.mPointerPositionXY[0], ZennetraPieChartUtility.mPointerPositionXY[1], ZennetraPieChartUtility.mPointerRadius + ZennetraPieChartUtility.mPointerHaloWidth + zennetraPieChartUtility.DEFAULT_ENLARGERADIUS, ZennetraPieChartUtility.mPointerHaloPaint);
            }
            canvas.Restore();
            canvas.Save();
        }

        /// <summary>
        /// Draws one filled slice and one centre line per model, then the offset overlay when
        /// enabled, then a line at CurrentProcessValue. Each is drawn with DEFAULT_ROTATION applied
        /// around the centre.
        /// </summary>
        private void CreateAndAssignArc(SKPoint center, SKRect rect, SKCanvas canvas)
        {
            if (pieDataModels != null && pieDataModels.Count > 0)
            {
                foreach (PieDataModel item in pieDataModels)
                {
                    float sweepValue = 0;
                    // After a touch, the selected wedge is centred on the pointer and its
                    // StartAngle is stored signed: pointer 100 with sweep 20 gives a start of 90
                    // and a slice from 90 to 110. Pointer 10 with sweep 40 gives -10.
                    if (zennetraUtility.GetCurrentSelectedArc(CurrentSelectedArc) == item.AngleId && IsReDrawDueToTouch)
                    {
                        sweepValue = zennetraUtility.GetAngleWithoutRounding(ZennetraPieChartUtility.mPointerPosition - (item.SweepAngle / 2));
                        item.StartAngle = sweepValue > 180 ? sweepValue - 360 : sweepValue;
                    }
                    else
                    {
                        // Other wedges, and all wedges before any touch, start at their stored
                        // StartAngle.
                        sweepValue = sweepValue + item.StartAngle;
                    }

                    using (SKPath path = new SKPath())
                    using (SKPaint paint = new SKPaint())
                    {
                        path.MoveTo(center);
                        // Because the move is not forced, ArcTo joins the centre to the arc's
                        // start; Close then returns to the centre and completes a pie slice.
                        path.ArcTo(rect, sweepValue, item.SweepAngle, false);
                        path.Close();
                        paint.Style = SKPaintStyle.Fill;
                        // The selected wedge uses its full colour, and the others use the alpha
                        // variant of their colour code.
                        if (zennetraUtility.GetCurrentSelectedArc(CurrentSelectedArc) == item.AngleId)
                        {
                            paint.Color = Color.FromHex(zennetraUtility.GetColorFromCode(item.ColorCode)).ToSKColor();
                        }
                        else
                        {
                            paint.Color = Color.FromHex(zennetraUtility.GetAlphaColorFromCode(item.ColorCode)).ToSKColor();
                        }
                        paint.IsAntialias = true;
                        paint.IsDither = true;
                        canvas.Save();
                        canvas.RotateDegrees(zennetraPieChartUtility.DEFAULT_ROTATION, center.X, center.Y);
                        canvas.DrawPath(path, paint);
                        canvas.Restore();
                    }
                    using (SKPath pathDotted = new SKPath())
                    {
                        pathDotted.MoveTo(center);
                        // A 1° arc starting at the wedge's middle angle, drawn from the centre,
                        // gives a radial line to the rim through the middle of the slice.
                        pathDotted.ArcTo(rect, (sweepValue + (item.SweepAngle / 2)), 1, false);
                        canvas.Save();
                        canvas.RotateDegrees(zennetraPieChartUtility.DEFAULT_ROTATION, center.X, center.Y);
                        canvas.DrawPath(pathDotted, ZennetraPieChartUtility.dottedLine);
                        canvas.Restore();
                    }
                }

                // Overlays a blended slice from 0 to the signed pointer angle, plus a dotted line
                // at that angle, to show the offset.
                if (IsOffset)
                {
                    using (SKPath path = new SKPath())
                    using (SKPaint paint = new SKPaint())
                    {
                        var _angle = ZennetraPieChartUtility.mPointerPosition > 180 ? ZennetraPieChartUtility.mPointerPosition - 360 : ZennetraPieChartUtility.mPointerPosition;
                        path.MoveTo(center);
                        path.ArcTo(rect, 0, _angle, false);
                        path.Close();
                        paint.Style = SKPaintStyle.Fill;
                        paint.Color = Color.FromHex("#A03833").ToSKColor();
                        paint.IsAntialias = true;
                        paint.BlendMode = SKBlendMode.Overlay;
                        paint.IsDither = true;
                        canvas.Save();
                        canvas.RotateDegrees(zennetraPieChartUtility.DEFAULT_ROTATION, center.X, center.Y);
                        canvas.DrawPath(path, paint);
                        using (var anglePath = zennetraUtility.CreateDottedLinePath(center, rect, _angle, 1))
                        using (var anglePaint = zennetraUtility.DottedLinePaintCreator())
                        {
                            canvas.DrawPath(anglePath, anglePaint);
                        }
                        canvas.Restore();
                    }
                }

                canvas.Save();
                canvas.RotateDegrees(zennetraPieChartUtility.DEFAULT_ROTATION, center.X, center.Y);
                // The process-value line is drawn whether or not offset mode is on.
                using (var currentAnglePath = zennetraUtility.CreateDottedLinePath(center, rect, CurrentProcessValue, 1))
                using (var currentAnglePaint = zennetraUtility.DottedLinePaintCreator())
                {
                    canvas.DrawPath(currentAnglePath, currentAnglePaint);
                }
                canvas.Restore();
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Every property change except CurrentProcessValue rebuilds the models and repositions
            // the pointer. This includes this class's own bindable properties whenever their value
            // changes, such as the updating flags set during a drag.
            if (propertyName != CurrentProcessValueProperty.PropertyName)
            {
                CreatePieDataModel();
            }
        }

        private void CreatePieDataModel()
        {
            SetPieModelData();
            // Puts the pointer back on the selected wedge's configured angle: StartAngle was set
            // to angle minus tolerance, so angle 45 with tolerance 5 stores 40, and adding 5 gives
            // 45.
            if (zennetraUtility.GetCurrentSelectedArc(CurrentSelectedArc) > 0)
            {
                SetTheTouchPoint(CurrentArc.StartAngle + CurrentArc.Tolerance);
            }
            // In offset mode the pointer is then moved again to OffsetAngle, replacing the
            // position set above.
            if (IsOffset)
            {
                SetTheTouchPoint(OffsetAngle);
            }

            InvalidateSurface();
        }

        /// <summary>
        /// For each of Open, Close and Seat, updates any existing model from the current angle,
        /// tolerance, hysteresis and colour properties, or adds one when it is missing.
        /// </summary>
        private void SetPieModelData()
        {
            if (pieDataModels.Where(a => a.AngleId == (int)PieChartType.Open).ToList().Count > 0)
            {
                pieDataModels.Where(a => a.AngleId == (int)PieChartType.Open).ToList().ForEach(i =>
                {
                    i.StartAngle = OpenAngle - OpenTolerance;
                    i.SweepAngle = zennetraUtility.GetSweepAngle(OpenTolerance);
                    i.Hysteresis = OpenHysteresis;
                    i.ColorCode = OpenColor;
                    i.Tolerance = OpenTolerance;
                });
            }
            else
            {
                // A new model receives the raw angle as its start. The tolerance is subtracted
                // only when an existing model is updated.
                pieDataModels.Add(new PieDataModel((int)PieChartType.Open, OpenAngle, zennetraUtility.GetSweepAngle(OpenTolerance), OpenHysteresis, OpenColor, null));
            }

            if (pieDataModels.Where(a => a.AngleId == (int)PieChartType.Close).ToList().Count > 0)
            {
                pieDataModels.Where(a => a.AngleId == (int)PieChartType.Close).ToList().ForEach(i =>
                {
                    i.StartAngle = CloseAngle - CloseTolerance;
                    i.SweepAngle = zennetraUtility.GetSweepAngle(CloseTolerance);
                    i.Hysteresis = CloseHysteresis;
                    i.ColorCode = CloseColor;
                    // Only the Close wedge carries the seal warning.
                    i.Seal = CloseSealWarning;
                    i.Tolerance = CloseTolerance;
                });
            }
            else
            {
                pieDataModels.Add(new PieDataModel((int)PieChartType.Close, CloseAngle, zennetraUtility.GetSweepAngle(CloseTolerance), CloseHysteresis, CloseColor, CloseSealWarning));
            }

            if (pieDataModels.Where(a => a.AngleId == (int)PieChartType.Seat).ToList().Count > 0)
            {
                pieDataModels.Where(a => a.AngleId == (int)PieChartType.Seat).ToList().ForEach(i =>
                {
                    i.StartAngle = SeatAngle - SeatTolerance;
                    i.SweepAngle = zennetraUtility.GetSweepAngle(SeatTolerance);
                    i.Hysteresis = SeatHysteresis;
                    i.ColorCode = SeatColor;
                    i.Tolerance = SeatTolerance;
                });
            }
            else
            {
                pieDataModels.Add(new PieDataModel((int)PieChartType.Seat, SeatAngle, zennetraUtility.GetSweepAngle(SeatTolerance), SeatHysteresis, SeatColor, null));
            }
        }

        private void SetSSCAngleValue(float changedAngle)
        {
            // Maps the angle into -180..180 and rounds it to two decimals through a string; 270
            // becomes -90, and 200.456 becomes -159.544, then -159.54. Formatting and parsing both
            // use the current culture.
            double _changedAngle = double.Parse((changedAngle > 180 ? changedAngle - 360 : changedAngle).ToString("0.00"));
            switch (zennetraUtility.GetCurrentSelectedArc(CurrentSelectedArc))
            {
                case (int)PieChartType.Open:
                    OpenAngle = (float)ConvertToDisplayFormat(ConvertBack(_changedAngle));
                    break;
                case (int)PieChartType.Close:
                    CloseAngle = (float)ConvertToDisplayFormat(ConvertBack(_changedAngle));
                    break;
                case (int)PieChartType.Seat:
                    SeatAngle = (float)ConvertToDisplayFormat(ConvertBack(_changedAngle));
                    break;
                // With no wedge selected, the angle is stored only in offset mode; otherwise it is
                // dropped.
                default:
                    if (IsOffset)
                    {
                        OffsetAngle = (float)ConvertToDisplayFormat(ConvertBack(_changedAngle));
                    }
                    break;
            }
        }
    }
}

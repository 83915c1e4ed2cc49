/*
 * Builds the geometry and paints for a circular dial with a draggable pointer, and converts
 * between a pointer angle and an integer progress count. The constructor picks a dial size from
 * the device idiom and platform, chooses a dp-to-pixel factor, sizes the dial, then fills in the
 * default widths and colours and builds the paints. recalculateAll is the core pipeline: each step
 * reads fields written by the step before it, ending with the arc paths and the pointer's XY
 * position. setProgressBasedOnAngle runs the other way, from an angle back to a progress count.
 * All state lives in public fields that drawing and touch code read and write directly.
 */
using System;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using UIComponent.Shared.Common;
using SkiaSharp.Views.Forms;

namespace UIComponent.Shared.Common
{
    public class zennetraPieChartUtility
    {
        public static float DEFAULT_CIRCLE_X_RADIUS = 30f;
        public static float DEFAULT_CIRCLE_Y_RADIUS = 30f;
        public static float DEFAULT_POINTER_RADIUS = Device.RuntimePlatform == Device.Android ? 15f : 20f;
        public static float DEFAULT_POINTER_HALO_WIDTH = 0.7f;
        public static float DEFAULT_POINTER_HALO_BORDER_WIDTH = 0.7f;
        public static float DEFAULT_CIRCLE_STROKE_WIDTH = 0.5f;
        public static float DEFAULT_START_ANGLE = 0f;
        public static float DEFAULT_END_ANGLE = 360f;
        public static int DEFAULT_MAX = 3600;// Tolerance angle is limited to 0.1 degree. So 10 times the limit is set here to make it possible to move 0.1 degree (0.1 * 10)
        public static int DEFAULT_PROGRESS = 0;
        public static float DEFAULT_ROTATION = -90;
        public static float DEFAULT_ENLARGERADIUS = 12f;

        public static SKColor DEFAULT_POINTER_COLOR = Color.FromRgba(235, 74, 138, 255).ToSKColor();
        public static SKColor DEFAULT_CIRCLE_COLOR = Color.DarkGray.ToSKColor();
        public static SKColor DEFAULT_CIRCLE_PROGRESS_COLOR = Color.FromRgba(235, 74, 138, 255).ToSKColor();
        public static SKColor DEFAULT_CIRCLE_FILL_COLOR = Color.Transparent.ToSKColor();

        public float MIN_TOUCH_TARGET_DP = 12;

        /// <summary>
        /// iOS uses this fixed factor instead of the display density that other platforms read.
        /// </summary>
        public static float DPTOPX_SCALE_IOS = 2.0f;
        /// <summary>
        /// Multiplier from dp to pixels, set first in the constructor because OnMeasureChange and
        /// initAttributes both scale by it.
        /// </summary>
        public float DPTOPX_SCALE;

        public SKPaint mCirclePaint;
        public SKPaint mCircleFillPaint;
        public SKPaint mCircleProgressPaint;
        public SKPaint mCircleProgressGlowPaint;
        public SKPaint mPointerPaint;
        public SKPaint mPointerHaloPaint;
        public SKPaint mDegreeLabelPaint;
        public SKPaint mPointerHaloBorderPaint;
        public SKPaint dottedLine;
        public SKColor mPointerColor = DEFAULT_POINTER_COLOR;
        public SKColor mCircleColor = DEFAULT_CIRCLE_COLOR;
        public SKColor mCircleFillColor = DEFAULT_CIRCLE_FILL_COLOR;
        public SKColor mCircleProgressColor = DEFAULT_CIRCLE_PROGRESS_COLOR;

        public float mCircleStrokeWidth;
        public float mCircleXRadius;
        public float mCircleYRadius;
        public float mPointerRadius;
        public float mPointerHaloWidth;
        public float mPointerHaloBorderWidth;
        public float mStartAngle;
        public float mEndAngle;
        public float OffsetRotateAngle;
        /// <summary>
        /// Stays 0.001 until initAttributes sets DEFAULT_MAX; calculatePointerAngle divides by it
        /// during the constructor's earlier OnMeasureChange call, and a zero here would turn 0 / 0
        /// into NaN.
        /// </summary>
        public float mMax = 0.001f;
        public SKRect mCircleRectF;
        public float mTotalCircleDegrees;
        public float mProgressDegrees;
        public SKPath mCirclePath;
        public SKPath mCircleProgressPath;
        public int mProgress;
        /// <summary>
        /// Pointer centre relative to the dial centre, X at index 0 and Y at index 1, refreshed by
        /// calculatePointerXYPosition.
        /// </summary>
        public float[] mPointerPositionXY = new float[2];
        public bool mUserIsMovingPointer;
        public float cwDistanceFromStart;
        public float ccwDistanceFromStart;
        public float cwDistanceFromEnd;
        public float ccwDistanceFromEnd;
        public float lastCWDistanceFromStart;
        public float cwDistanceFromPointer;
        public float ccwDistanceFromPointer;
        public bool mIsMovingCW;
        public float mCircleWidth;
        public float mCircleHeight;
        public float mPointerPosition;
        public float radius;
        public bool NeedToShowAlert;
        public bool isTouchEnabled = true;
        //set pie chart width and height
        public double HeightRequest { get; set; }
        public double WidthRequest { get; set; }
        //hight and width for circle
        public double HeightForCircle;
        public double WidthForCircle;

        /// <summary>
        /// Order matters: the dial size and DPTOPX_SCALE must be set before OnMeasureChange, and
        /// the paints are built last because they read the widths and colours that initAttributes
        /// fills in.
        /// </summary>
        public zennetraPieChartUtility()
        {
            
            // Tablets get a smaller dial than phones; for example an Android phone uses 450 by 450
            // and an iOS tablet 250 by 250.
            if (Device.Idiom == TargetIdiom.Tablet)
            {
                WidthForCircle = Device.RuntimePlatform == Device.Android ? 220 : 250;
                HeightForCircle = Device.RuntimePlatform == Device.Android ? 220 : 250;
            }
            else
            {
                HeightForCircle = Device.RuntimePlatform == Device.Android ? 450 : 350;
                WidthForCircle = Device.RuntimePlatform == Device.Android ? 450 : 350;

            }
            if (Device.RuntimePlatform == Device.iOS)
            {
                DPTOPX_SCALE = DPTOPX_SCALE_IOS;
            }
            else
            {
                DPTOPX_SCALE = (float)DeviceDisplay.MainDisplayInfo.Density;
            }
            OnMeasureChange(WidthForCircle, HeightForCircle);
            initAttributes();
            initPaints();

            
        }

        /// <summary>
        /// The request becomes the smaller constraint so the view is square. Each half-size is half
        /// its constraint minus the stroke, pointer and halo insets, converted to pixels, and both
        /// are then set to the smaller one so the arc stays circular. For example, 450 by 300
        /// constraints give a request of 300, and the 300 side's half-size is used for both axes.
        /// recalculateAll runs at the end so the paths match the new size.
        /// </summary>
        protected void OnMeasureChange(double widthConstraint, double heightConstraint)
        {

            var desiredHeight = Math.Min(widthConstraint, heightConstraint);
            HeightRequest = desiredHeight;
            WidthRequest = desiredHeight;

            mCircleHeight = (float)heightConstraint / 2 - mCircleStrokeWidth - mPointerRadius - mPointerHaloBorderWidth * 1.5f;
            mCircleWidth = (float)widthConstraint / 2 - mCircleStrokeWidth - mPointerRadius - mPointerHaloBorderWidth * 1.5f;
            mCircleHeight *= DPTOPX_SCALE;
            mCircleWidth *= DPTOPX_SCALE;
            var minValue = Math.Min(mCircleHeight, mCircleWidth);
            mCircleHeight = minValue;
            mCircleWidth = minValue;
            
            recalculateAll();

        }

        protected void initAttributes()
        {
            mCircleXRadius = DEFAULT_CIRCLE_X_RADIUS * DPTOPX_SCALE;
            mCircleYRadius = DEFAULT_CIRCLE_Y_RADIUS * DPTOPX_SCALE;
            mPointerRadius = DEFAULT_POINTER_RADIUS * DPTOPX_SCALE;
            mPointerHaloWidth = DEFAULT_POINTER_HALO_WIDTH * DPTOPX_SCALE;
            mPointerHaloBorderWidth = DEFAULT_POINTER_HALO_BORDER_WIDTH * DPTOPX_SCALE;
            mCircleStrokeWidth = DEFAULT_CIRCLE_STROKE_WIDTH * DPTOPX_SCALE;

            mPointerColor = DEFAULT_POINTER_COLOR;
            mCircleColor = DEFAULT_CIRCLE_COLOR;
            mCircleProgressColor = DEFAULT_CIRCLE_PROGRESS_COLOR;
            mCircleFillColor = DEFAULT_CIRCLE_FILL_COLOR;
            mMax = DEFAULT_MAX;
            mProgress = DEFAULT_PROGRESS;

            // Normalises into 0 to 360 even for negative input: -90 gives (360 + -90) % 360 = 270,
            // and 360 gives 0.
            mStartAngle = (360 + DEFAULT_START_ANGLE % 360) % 360;
            mEndAngle = (360 + DEFAULT_END_ANGLE % 360) % 360;
        }

        /// <summary>
        /// Every paint copies the colour and width fields, so initAttributes must run first, and a
        /// later change to those fields has no effect until this runs again.
        /// </summary>
        protected void initPaints()
        {
            mCirclePaint = new SKPaint();
            mCirclePaint.IsAntialias = true;
            mCirclePaint.IsDither = true;
            mCirclePaint.Color = mCircleColor;

            mCirclePaint.StrokeWidth = mCircleStrokeWidth;
            mCirclePaint.Style = SKPaintStyle.Stroke;
            mCirclePaint.StrokeJoin = SKStrokeJoin.Round;
            mCirclePaint.StrokeCap = SKStrokeCap.Round;

            mCircleFillPaint = new SKPaint();
            mCircleFillPaint.IsAntialias = true;
            mCircleFillPaint.IsDither = true;
            mCircleFillPaint.Color = mCircleFillColor;
            mCircleFillPaint.Style = SKPaintStyle.Stroke;

            mCircleProgressPaint = new SKPaint();
            mCircleProgressPaint.IsAntialias = true;
            mCircleProgressPaint.IsDither = true;
            mCircleProgressPaint.Color = mCircleProgressColor;
            mCircleProgressPaint.StrokeWidth = mCircleStrokeWidth;
            mCircleProgressPaint.Style = SKPaintStyle.Stroke;
            mCircleProgressPaint.StrokeJoin = SKStrokeJoin.Round;
            mCircleProgressPaint.StrokeCap = SKStrokeCap.Round;

            mCircleProgressGlowPaint = new SKPaint();


            mPointerPaint = new SKPaint();
            mPointerPaint.IsAntialias = true;
            mPointerPaint.IsDither = true;
            mPointerPaint.Style = SKPaintStyle.Fill;
            mPointerPaint.Color = mPointerColor;
            mPointerPaint.StrokeWidth = mPointerRadius;

            mPointerHaloPaint = new SKPaint();
            mPointerHaloPaint.IsAntialias = true;
            mPointerHaloPaint.IsDither = true;
            mPointerHaloPaint.Style = SKPaintStyle.Fill;

            mPointerHaloPaint.Color = Color.FromHex("#9B9B9B").ToSKColor();

            mDegreeLabelPaint = new SKPaint();
            mDegreeLabelPaint.Color = SKColors.White;
            mDegreeLabelPaint.IsAntialias = true;
            mDegreeLabelPaint.IsDither = true;
            mDegreeLabelPaint.TextSize = 12;

            dottedLine = new SKPaint();
            dottedLine.Color = SKColors.White;
            dottedLine.PathEffect = SKPathEffect.CreateDash(new float[] { 4, 4 }, 1);
            dottedLine.StrokeWidth = 0.5F;
            dottedLine.IsAntialias = true;
            dottedLine.IsDither = true;
            dottedLine.Style = SKPaintStyle.Stroke;

            mPointerHaloBorderPaint = mPointerPaint.Clone();
            mPointerHaloBorderPaint.StrokeWidth = mPointerHaloBorderWidth;
            mPointerHaloBorderPaint.Style = SKPaintStyle.Stroke;

        }

        /// <summary>
        /// The span feeds the pointer angle, which feeds the progress sweep. The rect must exist
        /// before the paths are built, and the pointer XY is measured along the new progress path,
        /// so this order is required.
        /// </summary>
        public void recalculateAll()
        {
            calculateTotalDegrees();
            calculatePointerAngle();
            calculateProgressDegrees();

            initRects();
            initPaths();

            calculatePointerXYPosition();
        }

        /// <summary>
        /// Inverse of calculatePointerAngle. With start 0, a 360 span and mMax 3600, an angle of
        /// 90.1 gives 3600 * 90.1 / 360 = 901. Paths and pointer XY are not rebuilt here.
        /// </summary>
        public void setProgressBasedOnAngle(float angle)
        {
            mPointerPosition = angle;
            calculateProgressDegrees();
            mProgress = (int)Math.Round((mMax * mProgressDegrees / mTotalCircleDegrees));
        }

        /// <summary>
        /// Clockwise span from start to end. Start 270 and end 90 give (360 - 180) % 360 = 180,
        /// while equal angles, such as the defaults 0 and 0, give 0 and are treated as a full 360.
        /// </summary>
        protected void calculateTotalDegrees()
        {
            mTotalCircleDegrees = ((360 - (mStartAngle - mEndAngle)) % 360.0f);
            if (mTotalCircleDegrees <= 0)
            {
                mTotalCircleDegrees = 360;
            }

        }

        /// <summary>
        /// Clockwise distance from the start angle to the pointer, kept in 0 to 360; pointer 30
        /// with start 270 gives -240, which wraps to 120.
        /// </summary>
        protected void calculateProgressDegrees()
        {
            mProgressDegrees = mPointerPosition - mStartAngle;
            mProgressDegrees = mProgressDegrees < 0 ? 360 + mProgressDegrees : mProgressDegrees;
        }

        /// <summary>
        /// Maps mProgress onto the span from the start angle: 900 of 3600 over 360 degrees from
        /// start 0 puts the pointer at 90, and the modulo keeps the result below 360.
        /// </summary>
        protected void calculatePointerAngle()
        {
            var progressPercent = mProgress / mMax;
            mPointerPosition = (progressPercent * mTotalCircleDegrees) + mStartAngle;
            mPointerPosition %= 360;
        }

        protected void calculatePointerXYPosition()
        {

            // Get position at the end of the progress path, and save it
            SKPathMeasure pm = new SKPathMeasure(mCircleProgressPath, false, 1.0f);
            SKPoint point = new SKPoint(mPointerPositionXY[0], mPointerPositionXY[1]);
            SKPoint tan;
            bool result = pm.GetPositionAndTangent(pm.Length, out point, out tan);
            pm.Dispose();
            mPointerPositionXY[0] = point.X;
            mPointerPositionXY[1] = point.Y;
            // Measuring fails when the progress path has zero length, so the pointer falls back to
            // the start of the full circle. Only this branch sets radius; with start angle 0 that
            // point is (mCircleWidth, 0), so radius becomes the half-width.
            if (!result)
            {
                // If point not found then use start of circle.
                using (var startMeasure = new SKPathMeasure(mCirclePath, false, 1.0f)) startMeasure.GetPositionAndTangent(0, out point, out tan);
                mPointerPositionXY[0] = point.X;
                mPointerPositionXY[1] = point.Y;
                radius = point.X;
            }
        }

        /// <summary>
        /// Both arcs start at mStartAngle, measured clockwise from the positive X axis as SkiaSharp
        /// does. The track sweeps the whole span and the progress arc only mProgressDegrees, so
        /// both must be rebuilt whenever either value changes.
        /// </summary>
        protected void initPaths()
        {
            mCirclePath = new SKPath();
            mCirclePath.AddArc(mCircleRectF, mStartAngle, mTotalCircleDegrees);

            mCircleProgressPath = new SKPath();
            mCircleProgressPath.AddArc(mCircleRectF, mStartAngle, mProgressDegrees);
        }

        /// <summary>
        /// The box is centred on the origin, so the paths and mPointerPositionXY are in coordinates
        /// relative to the dial centre.
        /// </summary>
        protected void initRects()
        {

            mCircleRectF.Left = -mCircleWidth;
            mCircleRectF.Right = mCircleWidth;
            mCircleRectF.Top = -mCircleHeight;
            mCircleRectF.Bottom = mCircleHeight;

        }



    }
}

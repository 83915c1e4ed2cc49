/*
 * Draws an interactive TCC output configuration graph. Each paint sizes the plot from the canvas
 * and draws the axes, gridlines with count-down X labels and value labels on Y. Unless IsAEPOff is
 * set, it then draws the cosine curve with a translucent CCL band, plus the AEP and ASP lines with
 * labels and round drag handles at the right edge. Touch input uses the pixel rows and
 * HeightForEachValue from the last paint to decide whether a press hits a handle. Vertical drags
 * become rounded AEPValue or ASPValue updates clamped to their limits, and release or cancel
 * clears the press state, with a repaint only on release.
 */
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace UIComponent.Shared.TCC
{
    public class zennetraTCCOutputConfigurationGraph : zennetraTCCGraphBase
    {
        /// <summary>
        /// Press state written in OnTouch. IsPressedInZone is true only between a press on a handle
        /// and its release or cancel, and the two Pressed flags also tint the matching handle
        /// during paint.
        /// </summary>
        bool IsAEPPreseed;
        bool IsASPPressed;
        bool IsPressedInZone;
        /// <summary>
        /// Widthofbar, WidthForUse and HeightForEachValue are written first because the grid loops,
        /// SetASPAndAEPValue and OnTouch all read them. Example: a 1000 x 600 canvas gives
        /// Widthofbar 850, WidthForUse 942 and plot rows 50 to 550; with the default span of 185
        /// that is about 2.70 px per value unit.
        /// </summary>
        protected  override void OnPaintSurface(SKPaintSurfaceEventArgs args)
        {
            var info = args.Info;
            var canvas = args.Surface.Canvas;
            Widthofbar = info.Width - widthbarOffset;
            WidthForUse = Widthofbar + WidthForUseOffset;
            // height is the bottom row of the plot, where the X axis runs; the top row is
            // heightOffset.
            var height = info.Height - heightOffset; 
            var offsetOfX = offsetForWidth;
            var step = Widthofbar / XMaxValue;
            HeightForEachValue = (height - heightOffset) / (float)TCCYMaxValue;
            // CCL span in value units; it sets the half-width of the translucent band around the
            // curve.
            var xSpan = (float)CCLValue - (float)CCLLowValue;
            canvas.Clear();
            var strokePaint = new SKPaint();
            strokePaint.Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();
            strokePaint.Style = SKPaintStyle.Stroke;
            strokePaint.StrokeWidth = 3;
            int x = 0;
            var point = new SKPoint(offsetForWidth,height);
            var vertical = new SKPath();
            vertical.MoveTo(point);
            vertical.LineTo(offsetForWidth, heightOffset);
            canvas.DrawPath(vertical, strokePaint);
            var horizontal = new SKPath();
            horizontal.MoveTo(point);
            horizontal.LineTo(WidthForUse, height);
            canvas.DrawPath(horizontal, strokePaint);
            // paint1 uses DstOut, so its lines and rectangle clear what is already drawn rather
            // than painting over it.
            var paint1 = new SKPaint();
            paint1.BlendMode = SKBlendMode.DstOut;
            paint1.Style = SKPaintStyle.Stroke;
            paint1.StrokeWidth = 3;
            paint1.Color = ((Color)Application.Current.Resources["DefaultTextColor"]).ToSKColor();
            var paint2 = new SKPaint();
            paint2.IsAntialias = true;
            paint2.IsDither = true;
            paint2.Style = SKPaintStyle.Fill;
            paint2.Color = Color.FromHex("#9B9B9B").ToSKColor();
            // Walks the X axis one value step at a time from the axis at 90 px. Every tenth step
            // gets a gridline and a label, counting down from XMaxValue on the left to 0 on the
            // right. The step > 0 test keeps the loop from running when a step would not move i
            // forward.
            for (float i = offsetOfX; step > 0 && i < WidthForUse; i = i + step)
            {
                if (x <= XMaxValue && x % GapInXAxis == 0)
                {
                    canvas.DrawLine(i, heightOffset, i, height, paint);
                    canvas.DrawText((XMaxValue - x).ToString(), i, info.Height - 30, TextPaint);
                }
                x++;
            }

            
            // Design the Y-Axis steps
            float y = 0;
            // One iteration per value unit, starting from the top row. Every TCCGapInYAxis units a
            // gridline is labelled AEPHighValue - y, so the defaults give 160, 130, 100, 70, 40,
            // 10 and -20.
            for (float i = heightOffset; i < height; i = i + HeightForEachValue)
            {
                if (y <= (float)TCCYMaxValue && y % TCCGapInYAxis == 0)
                {
                    canvas.DrawLine(offsetForWidth, i, WidthForUse, i, paint);
                    canvas.DrawText(ToFormatedDisplay(AEPHighValue - y), 10, i, TextPaint);
                }
                y = y + 1;
            }
            
            // Define points to join each other from the ASP and AEP Current
            var points = SetASPAndAEPValue(Widthofbar, (float)height).ToArray();
            if (YAxisUnit!=null)
            {
                canvas.DrawText(YAxisUnit, 80f, 30, TextPaint);
            }
            canvas.DrawText("Sec", info.Width - 30f, info.Height - 30, TextPaint);
            // All AEP and ASP drawing is skipped while IsAEPOff is set, which leaves only the
            // axes, grid and unit labels.
            if (!IsAEPOff)
            {
                // The curve is drawn twice from the same points: first as a 3 px line, then as a
                // band 2 * xSpan * HeightForEachValue px wide, which is xSpan value units on each
                // side, in a translucent colour with DstATop blending.
                canvas.DrawPoints(SKPointMode.Polygon, points, strokePaint);
                strokePaint.StrokeWidth = (float)(xSpan * HeightForEachValue * 2); // Compare Width with aep and asp
                strokePaint.Color = Color.FromHex("#4D7295C2").ToSKColor();
                strokePaint.BlendMode = SKBlendMode.DstATop;
                canvas.DrawPoints(SKPointMode.Polygon, points, strokePaint);
                // Draw horizontal line to show the AEP
                var aepY = (float)((AEPHighValue - AEPValue) * HeightForEachValue) + heightOffset;
                canvas.DrawLine(offsetForWidth, aepY, WidthForUse, aepY, paint1);
                paint2.Color = Color.FromHex("#9B9B9B").ToSKColor();
                // Current labels sit 120 px left of the line ends and 12 px above their line.
                canvas.DrawText(AEPCurrent, WidthForUse - 120, aepY - 12, SetRestText);
                // Draw horizontal line to show the ASP
                var aspY = (float)(AEPHighValue - ASPValue) * HeightForEachValue + heightOffset;
                // A pressed handle turns red when aepY > aspY, which means AEP is drawn below ASP,
                // and orange otherwise; unpressed handles stay grey. Handles are 25 px circles
                // centred 25 px right of WidthForUse.
                if (IsAEPPreseed)
                {
                    paint2.Color = aepY > aspY ? Color.FromHex("#E34B35").ToSKColor() : SKColors.Orange;
                    canvas.DrawCircle(WidthForUse + 25f, aepY, 25, paint2);
                }
                else
                {
                    canvas.DrawCircle(WidthForUse + 25f, aepY, 25, paint2);
                }
                // Resets paint2 to grey before the ASP handle, because the AEP branch may have
                // tinted it.
                paint2.Color = Color.FromHex("#9B9B9B").ToSKColor();
                canvas.DrawLine(offsetForWidth, aspY, WidthForUse, aspY, paint1);
                if (IsASPPressed)
                {
                    paint2.Color = aepY > aspY ? Color.FromHex("#E34B35").ToSKColor() : SKColors.Orange;
                    canvas.DrawCircle(WidthForUse + 25f, aspY, 25, paint2);
                }
                else
                {
                    canvas.DrawCircle(WidthForUse + 25f, aspY, 25, paint2);
                }
                canvas.DrawText(ASPCurrent, WidthForUse - 120, aspY - 12, SetRestText);
                // When AEP lies below ASP on screen, paint1 is switched to fill and cuts out the
                // area between the two lines; the width info.Width - widthbarOffset equals
                // Widthofbar.
                if (aepY > aspY)
                {
                    paint1.Color = Color.FromHex("#E34B35").ToSKColor();
                    paint1.Style = SKPaintStyle.Fill;
                    paint1.BlendMode = SKBlendMode.DstOut;
                    canvas.DrawRect(offsetForWidth, aspY, info.Width - widthbarOffset, aepY - aspY, paint1);
                }
            }
            strokePaint.Dispose();
            vertical.Dispose();
            horizontal.Dispose();
            paint1.Dispose();
            paint2.Dispose();
        }
        /// <summary>
        /// Works in the pixel space of the last paint: AEPOff and ASPOff repeat the aepY and aspY
        /// formulas using the stored HeightForEachValue. The hit zone runs from 30 px left of
        /// WidthForUse to 45 px right of it, covering the handle circles, and 60 px above and below
        /// each line. Handled is set so that the view keeps receiving the Moved and Released events
        /// of the same touch.
        /// </summary>
        protected override void OnTouch(SKTouchEventArgs e)
        {
            double AEPOff = (AEPHighValue - AEPValue) * HeightForEachValue + heightOffset;
            double ASPOff = (AEPHighValue - ASPValue) * HeightForEachValue + heightOffset;
            float middleLineMax = WidthForUse + 45f;
            float middleLineMin = WidthForUse - 30;
            e.Handled = true;
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:

                    // AEP is tested first and breaks on a hit, so when both handles fall inside
                    // the zone the AEP handle wins.
                    if (e.Location.X > middleLineMin && e.Location.X < middleLineMax)
                    {
                        if (e.Location.Y > AEPOff -60 && e.Location.Y < AEPOff + 60)
                        {
                            IsAEPPreseed = true;
                            IsASPPressed = false;
                            IsPressedInZone = true;
                            break;
                        }
                    }
                    if (e.Location.X > middleLineMin && e.Location.X < middleLineMax)
                    {
                        if (e.Location.Y > ASPOff - 60 && e.Location.Y < ASPOff + 60)
                        {
                            IsASPPressed = true;
                            IsAEPPreseed = false;
                            IsPressedInZone = true;
                        }
                    }

                    break;

                case SKTouchAction.Moved:
                    // touchedAt converts the touch row into value units below the top at 50 px.
                    // The value is capped at AEPHighValue, passed through ConvertBack, rounded to
                    // a whole number by formatting with "0" and parsing back, then clamped to
                    // AEPLowValue..AEPHighValue through the converting getter. Example: at 2.70 px
                    // per unit, Y = 320 gives touchedAt 100 and 160 - 100 = 60 before ConvertBack.
                    // This case does not call InvalidateSurface itself.
                    if (IsAEPPreseed && IsPressedInZone && !IsAEPOff)
                    {
                        zennetraIsUpperHandlerUpdatingValue = true;
                        var touchedAt = (e.Location.Y - 50) / HeightForEachValue;
                        AEPValue = double.Parse((ConvertBack(AEPHighValue - touchedAt > AEPHighValue ? AEPHighValue : AEPHighValue - touchedAt)).ToString("0"));
                        if (AEPValue < AEPLowValue)
                        {
                            AEPValue = AEPLowValue;
                        }
                        else if ( AEPValue > AEPHighValue)
                        {
                            AEPValue = AEPHighValue;
                        }
                    }

                    // Same conversion for ASP, clamped between ASPLowValue and AEPHighValue.
                    if (IsASPPressed && IsPressedInZone && !IsAEPOff)
                    {
                        zennetraIsLowerHandlerUpdatingValue = true;
                        var touchedAt = (e.Location.Y - 50) /HeightForEachValue;
                        ASPValue = double.Parse((ConvertBack( AEPHighValue - touchedAt > AEPHighValue ? AEPHighValue : AEPHighValue - touchedAt)).ToString("0"));
                        if (ASPValue < ASPLowValue)
                        {
                            ASPValue = ASPLowValue;
                        }
                        else if (ASPValue > AEPHighValue)
                        {
                            ASPValue = AEPHighValue;
                        }
                    }
                    break;

                // Ends the drag and repaints; Cancelled clears the same state but does not request
                // a repaint.
                case SKTouchAction.Released:
                    IsAEPPreseed = false;
                    IsPressedInZone = false;
                    IsASPPressed = false;
                    zennetraIsUpperHandlerUpdatingValue = false;
                    zennetraIsLowerHandlerUpdatingValue = false;
                    InvalidateSurface();
                    break;

                case SKTouchAction.Cancelled:
                    IsAEPPreseed = false;
                    IsPressedInZone = false;
                    IsASPPressed = false;
                    zennetraIsUpperHandlerUpdatingValue = false;
                    zennetraIsLowerHandlerUpdatingValue = false;
                    break;
            }
        }
    }
}

/*
 * The angle pie of the switch point pages: one arc per switch point of _ChartData in its colour and
 * a pointer at mPointerPosition (degrees clockwise from the top). The arc of the page being set
 * (CurrentPageIndex; none on the offset page) follows the pointer. Dragging sends "ANGLECALCULATING"
 * and letting go "ANGLECALCULATED" through MessagingCenter with this view, so the page can read the
 * angle.
 */
using System;
using System.Collections.Generic;
using DrateMex.Classes;
using DrateMex.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using UIComponent.Shared.Common;
using Xamarin.Forms;

namespace DrateMex.Controls
{
    public class TouchProgressPieView : SKCanvasView
    {
        public static int CurrentPageIndex;
        public static bool NeedToShowAlert;

        public TouchProgressPieView(List<PieDataModel> chartData)
        {
            _ChartData = chartData;
            CurrentSelectArc = CurrentPageIndex < chartData.Count ? chartData[CurrentPageIndex] : null;
            if (CurrentSelectArc != null)
            {
                mPointerPosition = Normalize(CurrentSelectArc.StartAngle + CurrentSelectArc.Tolerance + (CurrentSelectArc.Seal ?? 0f));
            }
            EnableTouchEvents = true;
            HeightRequest = 250;
            WidthRequest = 250;
        }

        public List<PieDataModel> _ChartData { get; }

        public PieDataModel CurrentSelectArc { get; }

        public float mPointerPosition { get; private set; }

        /// <summary>
        /// Puts the pointer, and the arc being set, at the angle.
        /// </summary>
        public void SetTheTouchPoint(float angle)
        {
            mPointerPosition = Normalize(angle);
            if (CurrentSelectArc != null)
            {
                CurrentSelectArc.StartAngle = PieDataPlottingLogic.GetStartAngle(mPointerPosition, CurrentSelectArc.Tolerance, CurrentSelectArc.Seal);
            }
            InvalidateSurface();
        }

        protected override void OnTouch(SKTouchEventArgs e)
        {
            var dx = e.Location.X - (float)Width / 2;
            var dy = e.Location.Y - (float)Height / 2;
            var angle = (float)(Math.Atan2(dy, dx) * 180 / Math.PI) + 90;
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                case SKTouchAction.Moved:
                    SetTheTouchPoint(angle);
                    MessagingCenter.Send(this, "ANGLECALCULATING");
                    break;
                case SKTouchAction.Released:
                case SKTouchAction.Cancelled:
                    SetTheTouchPoint(angle);
                    NeedToShowAlert = true;
                    MessagingCenter.Send(this, "ANGLECALCULATED");
                    break;
            }
            e.Handled = true;
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear();
            var radius = Math.Min(e.Info.Width, e.Info.Height) / 2f * 0.85f;
            var center = new SKPoint(e.Info.Width / 2f, e.Info.Height / 2f);
            var rect = new SKRect(center.X - radius, center.Y - radius, center.X + radius, center.Y + radius);

            using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill })
            {
                paint.Color = SKColors.LightGray;
                canvas.DrawCircle(center, radius, paint);
                foreach (var arc in _ChartData)
                {
                    paint.Color = Color.FromHex(zennetraUtility.GetColorFromCode(arc.ColorCode)).ToSKColor();
                    canvas.DrawArc(rect, arc.StartAngle - 90, arc.SweepAngle, true, paint);
                }

                var pointerRadians = (mPointerPosition - 90) * Math.PI / 180;
                var pointer = new SKPoint(center.X + radius * (float)Math.Cos(pointerRadians), center.Y + radius * (float)Math.Sin(pointerRadians));
                paint.Color = SKColors.DimGray;
                canvas.DrawCircle(pointer, radius / 10, paint);
            }
        }

        private static float Normalize(float angle)
        {
            angle %= 360;
            return angle < 0 ? angle + 360 : angle;
        }
    }
}

/*
 * The small donut of a switch point tile on the parameterization overview: a ring in the donut
 * colours, the switch point's arc on it, and its angle as text in the middle.
 */
using System;
using DrateMex.Models;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace DrateMex.Controls
{
    public class DonutViewBuilder : SKCanvasView
    {
        public static readonly BindableProperty DonutViewParameterModelProperty =
            BindableProperty.Create(nameof(DonutViewParameterModel), typeof(DonutViewParameterModel), typeof(DonutViewBuilder), null,
                propertyChanged: (bindable, oldValue, newValue) => ((DonutViewBuilder)bindable).InvalidateSurface());

        public DonutViewParameterModel DonutViewParameterModel
        {
            get => (DonutViewParameterModel)GetValue(DonutViewParameterModelProperty);
            set => SetValue(DonutViewParameterModelProperty, value);
        }

        protected override void OnPaintSurface(SKPaintSurfaceEventArgs e)
        {
            var canvas = e.Surface.Canvas;
            canvas.Clear();
            var model = DonutViewParameterModel;
            if (model == null)
            {
                return;
            }

            var radius = Math.Min(e.Info.Width, e.Info.Height) / 2f;
            var center = new SKPoint(e.Info.Width / 2f, e.Info.Height / 2f);
            var rect = new SKRect(center.X - radius, center.Y - radius, center.X + radius, center.Y + radius);
            var holeRadius = model.RatioOfCircles > 0 ? radius * (model.RatioOfCircles - 1) / model.RatioOfCircles : 0;

            using (var paint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill })
            {
                paint.Color = model.DonutBackgroundColor;
                canvas.DrawCircle(center, radius, paint);
                paint.Color = model.ArcColor;
                canvas.DrawArc(rect, model.StartAngle - 90, model.SweepAngle, true, paint);
                paint.Color = model.DonutForgroundColor;
                canvas.DrawCircle(center, holeRadius, paint);

                if (model.CenterTextRequire && !string.IsNullOrEmpty(model.CenterText))
                {
                    paint.Color = model.CenterTextColor;
                    paint.TextSize = model.CenterTextSize;
                    paint.TextAlign = SKTextAlign.Center;
                    canvas.DrawText(model.CenterText, center.X, center.Y + model.CenterTextSize / 3, paint);
                }
            }
        }
    }
}

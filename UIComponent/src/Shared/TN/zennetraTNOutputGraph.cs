/*
 * Draws a SkiaSharp graph of a cosine wave over a time and value grid, with up to three overlays:
 * a band between two FNO lines, a hysteresis fill under the wave between two HNO crossings, and
 * AEP/ASP lines with the wave rescaled to lie between them. A value maps to the pixel row
 * (XAxisHighLimit − value) × HeightForEachValue + heightOffset, and touches are hit-tested with
 * the same formula. OnPaintSurface stores the last overlay it drew in CurrentGraphType, and
 * OnTouch reads it to pick which value pair a handle drag edits. Callbacks on OU2Value and on the
 * set/reset values fill the HNO or FNO pair, and any property change repaints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;

namespace UIComponent.Shared.TN
{
	/// <summary>
	/// Members used here but not declared here, such as XAxisHighLimit, XAxisLowLimit, YMaxValue,
	/// HeightForEachValue, ConvertValue and _sKTypeface, come from zennetraParameterOverviewGraph.
	/// </summary>
	public class zennetraTNOutputGraph : zennetraParameterOverviewGraph
	{

		/// <summary>
		/// A vertical grid line and a time label are drawn on every tenth x step, counted from the
		/// value axis.
		/// </summary>
		public const int GapInXAxis = 10;
		/// <summary>
		/// Top margin of the plot in pixels. It is also subtracted from the surface height to give
		/// the baseline row, and added in every value-to-pixel conversion.
		/// </summary>
		private float heightOffset = 50.0f;
		/// <summary>
		/// X pixel of the value axis, where grid lines, threshold lines and bands start.
		/// </summary>
		private const float offsetForWidth = 90.0f;
		/// <summary>
		/// Surface width minus this gives Widthofbar. It is also used as the width of the FNO and
		/// AEP/ASP band rectangles.
		/// </summary>
		private const float widthbarOffset = 150.0f;
		/// <summary>
		/// Added to Widthofbar to give WidthForUse, the right end of the time axis. For an 800 px
		/// surface, Widthofbar is 650 and WidthForUse is 742.
		/// </summary>
		private const float WidthForUseOffset = 92f;
		/// <summary>
		/// Pixel row of the wave crest before any amplitude is added to it.
		/// </summary>
		private const float CosineGraphHeightOffset = 52f;
		/// <summary>
		/// X pixel of the first point of the idle cosine wave.
		/// </summary>
		private const float XStartOffset = 100;
		private const float OffsetForLine = 60;
		/// <summary>
		/// Subtracted from the touch Y before converting it to a value. It equals the starting
		/// heightOffset of 50, so a touch on a drawn line maps back to that line's value.
		/// </summary>
		private const float OffsetXAxisText = 50;

		/// <summary>
		/// Serves as the radius of the handle circles, as the distance of their centres to the
		/// right of WidthForUse, and as the text size of the line labels.
		/// </summary>
		private const float HNO_Const = 25;
		/// <summary>
		/// Both widths are recomputed on every paint and read later by the wave builders and
		/// OnTouch, so they stay 0 until the first paint.
		/// </summary>
		private float WidthForUse = 0;
		private float Widthofbar = 0;
		/// <summary>
		/// Text drawn beside the AEP and ASP lines. CurrentOu2Value replaces it for OU2 codes 1, 2,
		/// 10 and 11, and leaves it unchanged for other codes.
		/// </summary>
		string AEPCurrent = "20mA";
		string ASPCurrent = "4mA";
		/// <summary>
		/// Recomputed on each HNO paint as 0.6 % of the matching value, which shifts the crossing
		/// threshold slightly down the screen.
		/// </summary>
		double HNOFNOOffset = 1.5;
		double HNOFNOResetOffset = 1.5;
		/// <summary>
		/// Buffer reused by GetCosinePoints. It is cleared and refilled on every idle-wave paint,
		/// so callers get the same list instance each time.
		/// </summary>
		List<SKPoint> cosine_points = new List<SKPoint>();
		/// <summary>
		/// Set by OnPaintSurface to the last overlay drawn. FNO, then HNO, then AEP/ASP overwrite
		/// it in that order.
		/// </summary>
		private TypeOfGraph CurrentGraphType;
		/// <summary>
		/// Drag flags set by SetPressEvent and cleared on release or cancel. A Moved event changes
		/// a value only while IsPressedInZone is also true.
		/// </summary>
		private bool IsAEPPreseed;
		private bool IsASPPressed;
		private bool IsPressedInZone;

		/// <summary>
		/// Read during painting to choose between two band and fill colours.
		/// </summary>
		public static readonly BindableProperty IsOut2GraphProperty = BindableProperty.Create(
				nameof(IsOut2Graph),
				typeof(bool),
				typeof(zennetraTNOutputGraph),
				false,
				BindingMode.OneTime);

		public bool IsOut2Graph
		{
			get { return (bool)GetValue(IsOut2GraphProperty); }
			set { SetValue(IsOut2GraphProperty, value); }
		}

		/// <summary>
		/// Two-way value that touch drags write in the FNO and HNO modes. Each change runs
		/// SetPointValueUpdated, which copies it into the HNO or FNO pair.
		/// </summary>
		public static readonly BindableProperty SetPointValueProperty = BindableProperty.Create(
			   nameof(SetPointValue),
			   typeof(double),
			   typeof(zennetraTNOutputGraph),
			   (double)0,
			   BindingMode.TwoWay,
			   propertyChanged: SetPointValueUpdated);

		/// <summary>
		/// Reads pass the stored value through ConvertValue, so a value read back may differ from
		/// the one written.
		/// </summary>
		public double SetPointValue
		{
			get { return ConvertValue((double)GetValue(SetPointValueProperty)); }
			set { SetValue(SetPointValueProperty, value); }
		}

		public static readonly BindableProperty ResetPointValueProperty = BindableProperty.Create(
			   nameof(ResetPointValue),
			   typeof(double),
			   typeof(zennetraTNOutputGraph),
			   (double)0,
			   BindingMode.TwoWay,
			   propertyChanged: SetPointValueUpdated);

		public double ResetPointValue
		{
			get { return ConvertValue((double)GetValue(ResetPointValueProperty)); }
			set { SetValue(ResetPointValueProperty, value); }
		}

		/// <summary>
		/// When the HNO switch and reset values are both 0, or both 32, the HNO overlay is not
		/// drawn.
		/// </summary>
		public static readonly BindableProperty HNOSwitchPointValueProperty = BindableProperty.Create(
			   nameof(HNOSwitchPointValue),
			   typeof(double),
			   typeof(zennetraTNOutputGraph),
			   (double)0,
			   BindingMode.TwoWay);

		/// <summary>
		/// Reads go through GetValueWithMultiplier with false before the value is used for drawing
		/// or hit-testing.
		/// </summary>
		public double HNOSwitchPointValue
		{
			get { return GetValueWithMultiplier((double)GetValue(HNOSwitchPointValueProperty), false); }
			set { SetValue(HNOSwitchPointValueProperty, value); }
		}

		public static readonly BindableProperty HNOResetPointValueProperty = BindableProperty.Create(
			   nameof(HNOResetPointValue),
			   typeof(double),
			   typeof(zennetraTNOutputGraph),
			   (double)0,
			   BindingMode.TwoWay);

		public double HNOResetPointValue
		{
			get { return GetValueWithMultiplier((double)GetValue(HNOResetPointValueProperty), false); }
			set { SetValue(HNOResetPointValueProperty, value); }
		}

		/// <summary>
		/// When the FNO switch and reset values are both 0, or both 32, the FNO band is not drawn.
		/// </summary>
		public static readonly BindableProperty FNOSwitchPointValueProperty = BindableProperty.Create(
			   nameof(FNOSwitchPointValue),
			   typeof(double),
			   typeof(zennetraTNOutputGraph),
			   (double)0,
			   BindingMode.TwoWay);

		public double FNOSwitchPointValue
		{
			get { return GetValueWithMultiplier((double)GetValue(FNOSwitchPointValueProperty), false); }
			set { SetValue(FNOSwitchPointValueProperty, value); }
		}

		public static readonly BindableProperty FNOResetPointValueProperty = BindableProperty.Create(
			   nameof(FNOResetPointValue),
			   typeof(double),
			   typeof(zennetraTNOutputGraph),
			   (double)0,
			   BindingMode.TwoWay);

		public double FNOResetPointValue
		{
			get { return GetValueWithMultiplier((double)GetValue(FNOResetPointValueProperty), false); }
			set { SetValue(FNOResetPointValueProperty, value); }
		}

		/// <summary>
		/// Used as the wave's top value in SetASPAndAEPValue when XAxisLowLimit is negative.
		/// </summary>
		public static readonly BindableProperty AEPHighValueProperty = BindableProperty.Create(
			   nameof(AEPHighValue),
			   typeof(double),
			   typeof(zennetraTNOutputGraph),
			   (double)1500,
			   BindingMode.TwoWay);

		public double AEPHighValue
		{
			get { return ConvertValue((double)GetValue(AEPHighValueProperty)); }
			set { SetValue(AEPHighValueProperty, value); }
		}

		public static readonly BindableProperty ASPHighValueProperty = BindableProperty.Create(
			   nameof(ASPHighValue),
			   typeof(double),
			   typeof(zennetraTNOutputGraph),
			   (double)1450,
			   BindingMode.TwoWay);

		public double ASPHighValue
		{
			get { return ConvertValue((double)GetValue(ASPHighValueProperty)); }
			set { SetValue(ASPHighValueProperty, value); }
		}

		/// <summary>
		/// When AEPValue and ASPValue are both 0, or both 32, the AEP/ASP lines are hidden and the
		/// idle cosine wave is drawn instead.
		/// </summary>
		public static readonly BindableProperty AEPValueProperty = BindableProperty.Create(
			   nameof(AEPValue),
			   typeof(double),
			   typeof(zennetraTNOutputGraph),
			   (double)0,
			   BindingMode.TwoWay);

		public double AEPValue
		{
			get { return ConvertValue((double)GetValue(AEPValueProperty)); }
			set { SetValue(AEPValueProperty, value); }
		}

		public static readonly BindableProperty ASPValueProperty = BindableProperty.Create(
			   nameof(ASPValue),
			   typeof(double),
			   typeof(zennetraTNOutputGraph),
			   (double)0,
			   BindingMode.TwoWay);

		public double ASPValue
		{
			get { return ConvertValue((double)GetValue(ASPValueProperty)); }
			set { SetValue(ASPValueProperty, value); }
		}

		/// <summary>
		/// Each change runs CurrentOu2Value, which sets the line labels and moves the set/reset
		/// values into the HNO or FNO pair.
		/// </summary>
		public static readonly BindableProperty OU2ValueProperty = BindableProperty.Create(
			   nameof(OU2Value),
			   typeof(int),
			   typeof(zennetraTNOutputGraph),
			   0, BindingMode.TwoWay, null, CurrentOu2Value);

		public int OU2Value
		{
			get { return (int)GetValue(OU2ValueProperty); }
			set { SetValue(OU2ValueProperty, value); }
		}

		/// <summary>
		/// Paints the grid, the wave, the FNO band, the HNO fill and the AEP/ASP lines in that
		/// order, so later overlays cover earlier ones and set the final CurrentGraphType.
		/// </summary>
		protected override void OnPaintSurface(SKPaintSurfaceEventArgs args)
		{
			var info = args.Info;
			var canvas = args.Surface.Canvas;

			// For an 800×600 surface: Widthofbar = 650, WidthForUse = 742, height = 550. With
			// YMaxValue 100, HeightForEachValue = (550 − 50) / 100 = 5.
			Widthofbar = info.Width - widthbarOffset;
			WidthForUse = Widthofbar + WidthForUseOffset;
			float height = info.Height - heightOffset;

			float WidthForEachValue = Widthofbar / XMaxValue;
			HeightForEachValue = (float)(((float)height - heightOffset) / YMaxValue);
			canvas.Clear();
			// The canvas is cleared before this check, so a surface too narrow for a positive step
			// is left blank.
			if (WidthForEachValue <= 0) return;

			SKPaint mainPath = new SKPaint()
			{
				IsAntialias = true,
				IsDither = true,
				Style = SKPaintStyle.Fill,
				Color = SKColors.Orange
			};

			SKPaint axisPaint = new SKPaint
			{
				Color = ((Color)Application.Current.Resources["GraphAxisColor"]).ToSKColor().WithAlpha(76),
				Style = SKPaintStyle.Stroke,
				StrokeWidth = 3
			};

			int xCount = 0;

			// Bottom-left corner of the plot, where both axes start.
			SKPoint zero = new SKPoint(offsetForWidth, height);

			SKPath path = new SKPath();
			path.MoveTo(zero);
			path.LineTo(offsetForWidth, heightOffset);
			canvas.DrawPath(path, axisPaint);

			SKPath path1 = new SKPath();
			path1.MoveTo(zero);
			path1.LineTo(WidthForUse, height);
			canvas.DrawPath(path1, axisPaint);

			// Labels count down from the left. With XMaxValue 100, the labels read 100, 90, … 0
			// from the axis rightwards.
			for (float x = offsetForWidth; x < WidthForUse; x += WidthForEachValue)
			{
				if (xCount <= XMaxValue)
				{
					if (xCount % zennetraTNOutputGraph.GapInXAxis == 0)
					{
						canvas.DrawLine(x, heightOffset, x, height, paint);
						canvas.DrawText((XMaxValue - xCount).ToString(), x, info.Height - 30, TextPaint);
					}
				}
				xCount++;
			}

			int yCount = 0;

			// Rows run from the top margin downwards, so the top label is XAxisHighLimit and each
			// row below it is one unit lower.
			for (float y = heightOffset; y < height; y += HeightForEachValue)
			{
				if (yCount <= YMaxValue)
				{
					if (yCount % GapInYAxis == 0)
					{
						canvas.DrawLine(offsetForWidth, y, WidthForUse, y, paint);
						canvas.DrawText(ToFormatedDisplay(RevertMultiplier(XAxisHighLimit - yCount, false)), 10, y, TextPaint);
					}
				}
				yCount++;
			}
			// Either the idle cosine wave or the AEP/ASP-scaled wave, drawn as single dots. The
			// HNO block also reuses these points to find its crossings.
			var points = GetArcPoints(Widthofbar, height).ToArray();

			canvas.DrawPoints(SKPointMode.Points, points, axisPaint);

			SKPaint paint1 = new SKPaint();
			paint1.BlendMode = SKBlendMode.HardLight;
			if (((FNOSwitchPointValue == 0) && (FNOResetPointValue == 0)) || ((FNOSwitchPointValue == 32) && (FNOResetPointValue == 32)))
			{
				Console.WriteLine("No FNO Value define");
			}
			else
			{
				paint1.Color = Xamarin.Forms.Color.FromHex("#7CA8E1").ToSKColor();
				mainPath.Color = Xamarin.Forms.Color.FromHex("#9B9B9B").ToSKColor();
				paint1.StrokeWidth = 3;
				// Named col_res_point but computed from the switch value. With XAxisHighLimit 100,
				// switch 60 and HeightForEachValue 5, the row is 40 × 5 + 50 = 250.
				float col_res_point = (float)((XAxisHighLimit - FNOSwitchPointValue)
				  * HeightForEachValue) + heightOffset;

				canvas.DrawLine(offsetForWidth, col_res_point, info.Width - OffsetForLine, col_res_point, paint1);

				canvas.DrawText("SP_FH", WidthForUse - offsetForWidth, col_res_point - 12, SetRestText);
				if (IsAEPPreseed)
				{
					// While the upper handle is held, it turns red if reset lies above switch, and
					// orange otherwise.
					mainPath.Color = FNOResetPointValue > FNOSwitchPointValue ? Xamarin.Forms.Color.FromHex("#E34B35").ToSKColor() : SKColors.Orange;
					canvas.DrawCircle((WidthForUse + HNO_Const), col_res_point, HNO_Const, mainPath);
				}
				else
				{
					canvas.DrawCircle((WidthForUse + HNO_Const), col_res_point, HNO_Const, mainPath);
				}
				mainPath.Color = Xamarin.Forms.Color.FromHex("#9B9B9B").ToSKColor();
				float col_set_point = (float)((XAxisHighLimit - FNOResetPointValue)
				* HeightForEachValue) + heightOffset;

				canvas.DrawLine(offsetForWidth, col_set_point, info.Width - OffsetForLine, col_set_point, paint1);
				canvas.DrawText("rP_FL", WidthForUse - offsetForWidth, col_set_point - 12, SetRestText);


				if (IsASPPressed)
				{
					mainPath.Color = FNOResetPointValue > FNOSwitchPointValue ? Xamarin.Forms.Color.FromHex("#E34B35").ToSKColor() : SKColors.Orange;
					canvas.DrawCircle((WidthForUse + HNO_Const), col_set_point, HNO_Const, mainPath);
				}
				else
				{
					canvas.DrawCircle((WidthForUse + HNO_Const), col_set_point, HNO_Const, mainPath);
				}
				// A reset value above the switch value paints the band red. Otherwise the band
				// colour depends on IsOut2Graph.
				if (FNOResetPointValue > FNOSwitchPointValue)
				{
					paint1.Color = Color.FromHex("#E34B35").ToSKColor();
				}
				else
				{
					paint1.Color = IsOut2Graph ? Xamarin.Forms.Color.FromHex("#7295C2").ToSKColor() : Color.FromHex("#A343CA").ToSKColor();
				}
				paint1.Style = SKPaintStyle.Fill;
				paint1.BlendMode = SKBlendMode.HardLight;
				// DrawRect takes x, y, width and height. The height is the signed row difference
				// between the switch line and the reset line.
				canvas.DrawRect(offsetForWidth,
					col_set_point,
					info.Width - widthbarOffset,
					(col_res_point - col_set_point), paint1);

				CurrentGraphType = TypeOfGraph.FNO;
			}
			if (HNOSwitchPointValue == 0 && HNOResetPointValue == 0 || (HNOSwitchPointValue == 32 && HNOResetPointValue == 32))
			{
				Console.WriteLine("No HNO Value define");
			}
			else
			{
				paint1.Color = IsOut2Graph ? Xamarin.Forms.Color.FromHex("#7295C2").ToSKColor() : Color.FromHex("#A343CA").ToSKColor();
				paint1.Style = SKPaintStyle.StrokeAndFill;
				paint1.IsAntialias = true;
				paint1.IsDither = true;
				paint1.BlendMode = SKBlendMode.HardLight;
				SKPath Hysterisispath = new SKPath();

				// For a switch value of 200, the offset is 1.2 units, so the threshold row sits
				// 1.2 × HeightForEachValue pixels below the switch line.
				HNOFNOOffset = HNOSwitchPointValue * .006;
				HNOFNOResetOffset = HNOResetPointValue * .006;
				// The wave is a hump whose crest has the smallest Y. The points above the
				// threshold form a middle run, so FirstOrDefault gives its left crossing and
				// LastOrDefault its right one. If no point is above the threshold, (0,0) is
				// returned.
				var point = points.Where(
								a => a.Y < ((XAxisHighLimit + HNOFNOOffset - HNOSwitchPointValue) * HeightForEachValue) + heightOffset)
								.LastOrDefault();

				var startofswitchpoint = points.Where(a => a.Y < ((XAxisHighLimit + HNOFNOOffset - HNOSwitchPointValue) * HeightForEachValue) + heightOffset).FirstOrDefault();
				var startofresetpoint = points.Where(
								a => a.Y < ((XAxisHighLimit + HNOFNOResetOffset - HNOResetPointValue) * HeightForEachValue) + heightOffset)
								.LastOrDefault();

				// The path starts at the crossing of whichever of the two values is larger.
				if (HNOResetPointValue > HNOSwitchPointValue)
				{
					Hysterisispath.MoveTo(startofresetpoint);
				}
				else
				{
					Hysterisispath.MoveTo(startofswitchpoint);
				}
				// For every wave point between the switch's left crossing and the reset's right
				// crossing, this adds two closed triangles that together fill the slice from q to
				// the next point down to the baseline.
				for (int i = 0; i < points.Length; ++i)
				{
					SKPoint p;
					SKPoint q = points[i];
					// On the last point, p equals q, so the final slice has zero width.
					if (i == points.Length - 1)
					{
						p = points[i];
					}
					else
					{
						p = points[i + 1];
					}


					if (q.X >= startofswitchpoint.X && q.X <= startofresetpoint.X)
					{
						Hysterisispath.LineTo(q.X, q.Y);
						Hysterisispath.LineTo(q.X, height);
						Hysterisispath.LineTo(p.X, height);
						Hysterisispath.Close();
						Hysterisispath.LineTo(q.X, q.Y);
						Hysterisispath.LineTo(p.X, p.Y);
						Hysterisispath.LineTo(p.X, height);
						Hysterisispath.Close();
					}
					// The move starts a new subpath at the next point, so slices are not joined by
					// stray lines.
					Hysterisispath.MoveTo(p);
				}
				canvas.DrawPath(Hysterisispath, paint1);


				// Crossing markers use mainPath's current colour, which is whatever the FNO block
				// left it as, or orange if that block was skipped.
				canvas.DrawCircle(startofswitchpoint.X, startofswitchpoint.Y, 10, mainPath);
				canvas.DrawCircle(startofresetpoint.X, startofresetpoint.Y, 10, mainPath);

				mainPath.Color = Xamarin.Forms.Color.FromHex("#9B9B9B").ToSKColor();
				paint1.Color = Xamarin.Forms.Color.FromHex("#7295C2").ToSKColor();
				paint1.StrokeWidth = 3;
				canvas.DrawLine(offsetForWidth,
								 startofswitchpoint.Y,
								 startofswitchpoint.X,
								 startofswitchpoint.Y, paint1);
				canvas.DrawText("SP_FH", WidthForUse - offsetForWidth, startofswitchpoint.Y - 12, SetRestText);
				// The segment above the wave's hump, between the two crossings, is dashed with 5
				// px dashes and gaps.
				paint1.PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 3);
				canvas.DrawLine(startofswitchpoint.X,
								startofswitchpoint.Y,
								point.X,
								startofswitchpoint.Y, paint1);

				// The effect is disposed and cleared so that the following segment is drawn solid
				// again.
				paint1.PathEffect.Dispose();
				paint1.PathEffect = null;
				canvas.DrawLine(point.X,
								 startofswitchpoint.Y,
								 WidthForUse,
								 startofswitchpoint.Y, paint1);
				if (IsAEPPreseed)
				{
					mainPath.Color = SKColors.Orange;
					canvas.DrawCircle((WidthForUse + HNO_Const), startofswitchpoint.Y, HNO_Const, mainPath);
				}
				else
				{
					canvas.DrawCircle((WidthForUse + HNO_Const), startofswitchpoint.Y, HNO_Const, mainPath);
				}
				mainPath.Color = Xamarin.Forms.Color.FromHex("#9B9B9B").ToSKColor();
				// The solid part of the reset line ends at the switch crossing's X, and the dashed
				// part runs from there to the reset crossing.
				canvas.DrawLine(offsetForWidth,
								 startofresetpoint.Y,
								 startofswitchpoint.X,
								 startofresetpoint.Y, paint1);
				canvas.DrawText("rP_FL", WidthForUse - offsetForWidth, startofresetpoint.Y - 12, SetRestText);
				paint1.PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 3);
				canvas.DrawLine(startofswitchpoint.X,
								startofresetpoint.Y,
								startofresetpoint.X,
								startofresetpoint.Y, paint1);

				paint1.PathEffect.Dispose();
				paint1.PathEffect = null;
				canvas.DrawLine(startofresetpoint.X,
								 startofresetpoint.Y,
								 WidthForUse,
								 startofresetpoint.Y, paint1);
				if (IsASPPressed)
				{
					mainPath.Color = SKColors.Orange;
					canvas.DrawCircle((WidthForUse + HNO_Const), startofresetpoint.Y, HNO_Const, mainPath);
				}
				else
				{
					canvas.DrawCircle((WidthForUse + HNO_Const), startofresetpoint.Y, HNO_Const, mainPath);
				}
				CurrentGraphType = TypeOfGraph.HNO;
				Hysterisispath.Dispose();
			}

			// paint1 is set up again as a plain stroke in the default text colour for the AEP/ASP
			// lines.
			paint1.Style = SKPaintStyle.Stroke;
			paint1.StrokeWidth = 3;
			paint1.Color = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["DefaultTextColor"]).ToSKColor();

			if ((ASPValue == 0 && AEPValue == 0) || (ASPValue == 32 && AEPValue == 32))
			{
				Console.WriteLine("No AEP ASP Value define");
			}
			else
			{
				mainPath.Color = Xamarin.Forms.Color.FromHex("#9B9B9B").ToSKColor();

				// Same value-to-row mapping as the FNO lines. A higher AEPValue gives a smaller Y.
				float AEPPoint = (float)(((XAxisHighLimit - AEPValue) * HeightForEachValue) + heightOffset);
				canvas.DrawLine(offsetForWidth, AEPPoint, WidthForUse, AEPPoint, paint1);
				canvas.DrawCircle((WidthForUse + HNO_Const), AEPPoint, HNO_Const, mainPath);

				canvas.DrawText(AEPCurrent, WidthForUse - 120, AEPPoint - 15, SetRestText);

				float ASPPoint = (float)(((XAxisHighLimit - ASPValue) * HeightForEachValue) + heightOffset);
				// The AEP handle is redrawn over the grey one while held, in red if the AEP line
				// lies below the ASP line.
				if (IsAEPPreseed)
				{
					mainPath.Color = AEPPoint > ASPPoint ? Xamarin.Forms.Color.FromHex("#E34B35").ToSKColor() : SKColors.Orange;
					canvas.DrawCircle((WidthForUse + HNO_Const), AEPPoint, HNO_Const, mainPath);
				}

				canvas.DrawLine(offsetForWidth, ASPPoint, WidthForUse, ASPPoint, paint1);

				mainPath.Color = Xamarin.Forms.Color.FromHex("#9B9B9B").ToSKColor();
				if (IsASPPressed)
				{
					mainPath.Color = AEPPoint > ASPPoint ? Xamarin.Forms.Color.FromHex("#E34B35").ToSKColor() : SKColors.Orange;
					canvas.DrawCircle((WidthForUse + HNO_Const), ASPPoint, HNO_Const, mainPath);
				}
				// Draws the ASP handle in mainPath's current colour, which is the pressed colour
				// when the lower handle is held.
				canvas.DrawCircle((WidthForUse + HNO_Const), ASPPoint, HNO_Const, mainPath);
				canvas.DrawText(ASPCurrent, WidthForUse - 120, ASPPoint - 15, SetRestText);

				// AEPPoint > ASPPoint means the AEP value is below the ASP value. In that case the
				// area between the two lines is filled red.
				if (AEPPoint > ASPPoint)
				{
					paint1.Color = Xamarin.Forms.Color.FromHex("#E34B35").ToSKColor();
					paint1.Style = SKPaintStyle.Fill;
					paint1.BlendMode = SKBlendMode.HardLight;
					canvas.DrawRect(offsetForWidth,
						ASPPoint,
						info.Width - widthbarOffset,
						(AEPPoint - ASPPoint), paint1);
				}

				CurrentGraphType = TypeOfGraph.AEPASP;
			}


			TextPaint.StrokeWidth = 1;
			canvas.DrawText("Time", (info.Width - 45), info.Height - 30, TextPaint);

			// The last non-null unit is cached so that the label remains when YAxisUnit later
			// becomes null.
			if (YAxisUnit != null)
			{
				canvas.DrawText(YAxisUnit, 80, 30, TextPaint);
				CurrentDisplayYUnit = YAxisUnit;
			}
			else
			{
				canvas.DrawText(CurrentDisplayYUnit, 80, 30, TextPaint);
			}
			// These paints and paths are created on every paint call, so they are released here at
			// its end.
			mainPath.Dispose();
			axisPaint.Dispose();
			path.Dispose();
			path1.Dispose();
			paint1.Dispose();
		}

		/// <summary>
		/// Any property change, including those made by drags and callbacks, schedules a repaint.
		/// </summary>
		protected override void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			InvalidateSurface();
		}

		/// <summary>
		/// Each read builds a new SKPaint, so a setting changed on one read does not carry over to
		/// the next read.
		/// </summary>
		private SKPaint paint
		{
			get
			{
				return new SKPaint
				{
					Color = ((Color)Application.Current.Resources["GraphAxisColor"]).ToSKColor().WithAlpha(76),
					Style = SKPaintStyle.Stroke,
					StrokeWidth = 1
				};
			}
		}

		private SKPaint TextPaint
		{
			get
			{
				return new SKPaint
				{
					Style = SKPaintStyle.Fill,
					Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
					TextSize = 20,
					StrokeWidth = 1,
					Typeface = _sKTypeface
				};
			}
		}

		private SKPaint SetRestText
		{
			get
			{
				return new SKPaint
				{
					Style = SKPaintStyle.Fill,
					Color = ((Color)Application.Current.Resources["ButtonTextColor"]).ToSKColor(),
					TextSize = HNO_Const,
					StrokeWidth = 5,
					Typeface = _sKTypeface
				};
			}
		}

		/// <summary>
		/// The idle wave is used when the AEP/ASP pair is hidden by the same 0/0 or 32/32 rule that
		/// OnPaintSurface applies.
		/// </summary>
		private List<SKPoint> GetArcPoints(float width, float height)
		{
			if ((ASPValue == 0 && AEPValue == 0) || (ASPValue == 32 && AEPValue == 32))
			{
				return GetCosinePoints(width, height);
			}
			else
			{
				return SetASPAndAEPValue(width, height);
			}
		}

		/// <summary>
		/// Reads Widthofbar and HeightForEachValue from the current paint. With Widthofbar 410, x
		/// runs from −195 to 205, giving 401 points from X = 100 to X = 500.
		/// </summary>
		List<SKPoint> GetCosinePoints(float width, float height)
		{
			cosine_points.Clear();
			if (cosine_points.Count == 0)
			{
				float rt_Margin = 10;

				// coordinate transform values
				float w_leftSide = Widthofbar / 2 - rt_Margin;
				float w_rightSide = Widthofbar / 2;
				// Half of the plot height less one row. It is used both as the amplitude and as
				// the vertical shift.
				float ampt = (float)((YMaxValue - 1) * HeightForEachValue / 2);
				float h1_topSide = ampt;
				float h2_bottomSide = ampt;
				float wt = w_leftSide + w_rightSide;
				float h_offset = w_leftSide + XStartOffset;


				for (float x = -w_leftSide; x <= w_rightSide; x += 1)
				{
					// y = −cos(2πx/wt)·amp + amp + 52. At x = 0 this gives the crest at y = 52;
					// near the ends it gives about 2·amp + 52.
					double y = (double)((Math.Cos((((double)2 * x * Math.PI / wt))) * h1_topSide * -1) + h2_bottomSide + CosineGraphHeightOffset);

					cosine_points.Add(new SKPoint((float)(x + h_offset), (float)y));
				}
			}
			return cosine_points;
		}

		/// <summary>
		/// Scales the wave between the two lines. With AEP 80, ASP 20, YMaxValue 100 and
		/// HeightForEachValue 4, amp = 120, the crest is at 20 × 4 + 52 = 132 and the troughs are
		/// near 372.
		/// </summary>
		List<SKPoint> SetASPAndAEPValue(float width, float height)
		{
			float highY = 0;
			// A non-negative lower limit puts the wave top relative to YMaxValue. Otherwise
			// AEPHighValue is used.
			if (XAxisLowLimit >= 0)
			{
				highY = (float)YMaxValue;
			}
			else
			{
				highY = (float)AEPHighValue;
			}
			float rt_Margin = 10;
			float graphHeight = CosineGraphHeightOffset;


			float w_leftSide = Widthofbar / 2 - rt_Margin;
			float w_rightSide = Widthofbar / 2;

			// The absolute value difference is halved, so the gap from crest to trough spans the
			// full AEP–ASP distance in pixels.
			float amp = (float)(ASPValue > AEPValue ? (ASPValue - AEPValue) * HeightForEachValue / 2 : (AEPValue - ASPValue) * HeightForEachValue / 2);

			float wt = w_leftSide + w_rightSide;
			float h1_TopSide = (float)((highY - AEPValue) * HeightForEachValue) + graphHeight;
			// This wave starts at X = 95, which is 5 px left of the idle wave's start.
			float h_offset = w_leftSide + 95;

			List<SKPoint> points = new List<SKPoint>();
			for (float x = -w_leftSide; x <= w_rightSide; x += 1)
			{
				double y1 = (double)((Math.Cos((2 * x * Math.PI / wt)) * amp * -1) + (amp) + h1_TopSide);
				points.Add(new SKPoint((float)(x + h_offset), (float)y1));
			}

			return points;
		}

		/// <summary>
		/// Codes 1, 2, 10 and 11 choose the AEP/ASP label texts. Codes 3–4 draw the set/reset pair
		/// as HNO, and codes 5–6 draw it as FNO. Each of these clears the other pair so that only
		/// one overlay is shown.
		/// </summary>
		private static void CurrentOu2Value(BindableObject bindable, object oldValue, object newValue)
		{
			var element = bindable as zennetraTNOutputGraph;
			if ((int)newValue == 1)
			{
				element.AEPCurrent = "AEP/20mA";
				element.ASPCurrent = "ASP/4mA";
			}
			else if ((int)newValue == 10)
			{
				element.ASPCurrent = "ASP/20mA";
				element.AEPCurrent = "AEP/4mA";
			}
			else if ((int)newValue == 2)
			{
				element.ASPCurrent = "ASP/0V";
				element.AEPCurrent = "AEP/10V";
			}
			else if ((int)newValue == 11)
			{
				element.ASPCurrent = "ASP/10V";
				element.AEPCurrent = "AEP/0V";
			}

			if ((int)newValue == 3 || (int)newValue == 4)
			{
				// Zeroing both FNO values meets the 0/0 rule in OnPaintSurface, which hides the
				// FNO band.
				element.FNOSwitchPointValue = 0;
				element.FNOResetPointValue = 0;
				element.HNOSwitchPointValue = element.SetPointValue;
				element.HNOResetPointValue = element.ResetPointValue;
			}
			else if ((int)newValue == 5 || (int)newValue == 6)
			{
				element.HNOSwitchPointValue = 0;
				element.HNOResetPointValue = 0;
				element.FNOSwitchPointValue = element.SetPointValue;
				element.FNOResetPointValue = element.ResetPointValue;
			}
			element.InvalidateSurface();
		}

		/// <summary>
		/// Runs on every SetPointValue or ResetPointValue change. In OU2 modes 3–6 it copies the
		/// pair into HNO or FNO; in other modes it only repaints.
		/// </summary>
		private static void SetPointValueUpdated(BindableObject bindable, object oldValue, object newValue)
		{
			var element = bindable as zennetraTNOutputGraph;

			if ((element.OU2Value == 3 || element.OU2Value == 4))
			{
				element.FNOSwitchPointValue = 0;
				element.FNOResetPointValue = 0;
				element.HNOSwitchPointValue = element.SetPointValue;
				element.HNOResetPointValue = element.ResetPointValue;
			}
			else if ((element.OU2Value == 5 || element.OU2Value == 6))
			{
				element.HNOSwitchPointValue = 0;
				element.HNOResetPointValue = 0;
				element.FNOSwitchPointValue = element.SetPointValue;
				element.FNOResetPointValue = element.ResetPointValue;
			}
			element.InvalidateSurface();
		}

		protected override void OnTouch(SKTouchEventArgs e)
		{
			// The hit band spans from 30 px left of WidthForUse to 45 px right of it, covering the
			// handle circles centred at WidthForUse + 25.
			float LowAxisValue = WidthForUse + 45;
			float HighAxisValue = WidthForUse - 30;

			// Marking the event handled lets the view keep receiving the Moved and Released events
			// for this touch.
			e.Handled = true;

			switch (e.ActionType)
			{
				// Hit-tests against the pair that matches the last overlay drawn. Only one branch
				// can match per press.
				case SKTouchAction.Pressed:
					if (CurrentGraphType == TypeOfGraph.AEPASP)
					{
						SetPressEvent(e, LowAxisValue, HighAxisValue, XAxisHighLimit, AEPValue, ASPValue);
					}
					if (CurrentGraphType == TypeOfGraph.FNO)
					{
						SetPressEvent(e, LowAxisValue, HighAxisValue, XAxisHighLimit, FNOSwitchPointValue, FNOResetPointValue);
					}
					if (CurrentGraphType == TypeOfGraph.HNO)
					{
						SetPressEvent(e, LowAxisValue, HighAxisValue, XAxisHighLimit, HNOSwitchPointValue, HNOResetPointValue);
					}
					break;

				case SKTouchAction.Moved:

					if (IsAEPPreseed && IsPressedInZone)
					{
						zennetraIsUpperHandlerUpdatingValue = true;
						if (CurrentGraphType == TypeOfGraph.AEPASP)
						{
							// The touched value is clamped to the axis limits. Each assignment
							// raises a property change, which repaints.
							AEPValue = GetCurrentHighLowPoint(e, XAxisHighLimit, XAxisLowLimit);
							if (AEPValue < XAxisLowLimit)
							{
								AEPValue = XAxisLowLimit;
							}
							else if (AEPValue > XAxisHighLimit)
							{
								AEPValue = XAxisHighLimit;
							}
						}
						else
						{
							// In FNO/HNO modes the drag writes SetPointValue, which
							// SetPointValueUpdated copies into the drawn pair. The low clamp uses
							// ConvertBackFixedValue, while the high clamp uses RevertMultiplier.
							SetPointValue = RevertMultiplier(GetCurrentHighLowPoint(e, XAxisHighLimit, XAxisLowLimit), true);
							if (SetPointValue < RevertMultiplier(XAxisLowLimit, false))
							{
								SetPointValue = ConvertBackFixedValue(XAxisLowLimit);
							}
							else if (SetPointValue > RevertMultiplier(XAxisHighLimit, false))
							{
								SetPointValue = RevertMultiplier(XAxisHighLimit, false);
							}
						}
					}

					if (IsASPPressed && IsPressedInZone)
					{
						zennetraIsLowerHandlerUpdatingValue = true;
						if (CurrentGraphType == TypeOfGraph.AEPASP)
						{
							ASPValue = GetCurrentHighLowPoint(e, XAxisHighLimit, XAxisLowLimit);
							if (ASPValue < XAxisLowLimit)
							{
								ASPValue = XAxisLowLimit;
							}
							else if (ASPValue > XAxisHighLimit)
							{
								ASPValue = XAxisHighLimit;
							}
						}
						else
						{
							// The lower handle writes ResetPointValue the same way, with the same
							// clamping.
							ResetPointValue = RevertMultiplier(GetCurrentHighLowPoint(e, XAxisHighLimit, XAxisLowLimit), true);
							if (ResetPointValue < RevertMultiplier(XAxisLowLimit, false))
							{
								ResetPointValue = ConvertBackFixedValue(XAxisLowLimit);
							}
							else if (ResetPointValue > RevertMultiplier(XAxisHighLimit, false))
							{
								ResetPointValue = RevertMultiplier(XAxisHighLimit, false);
							}
						}
					}


					break;
				// Releasing clears every drag flag and repaints, so the handles return to their
				// idle colours.
				case SKTouchAction.Released:
					IsAEPPreseed = false;
					IsPressedInZone = false;
					IsASPPressed = false;
					zennetraIsUpperHandlerUpdatingValue = false;
					zennetraIsLowerHandlerUpdatingValue = false;
					InvalidateSurface();
					break;
				// Cancelling clears the same flags but does not repaint.
				case SKTouchAction.Cancelled:
					IsAEPPreseed = false;
					IsPressedInZone = false;
					IsASPPressed = false;
					zennetraIsUpperHandlerUpdatingValue = false;
					zennetraIsLowerHandlerUpdatingValue = false;
					break;
			}
		}

		/// <summary>
		/// Converts the touch row back to a value. With AxisHighValue 100 and HeightForEachValue 4,
		/// a touch at Y = 250 gives 100 − 50 = 50, and a touch at Y = 30 is capped at 100.
		/// ConvertBack is applied and the result is rounded to a whole number through a string.
		/// </summary>
		double GetCurrentHighLowPoint(SKTouchEventArgs e, double AxisHighValue, double AxisLowValue)
		{
			float YPoint = (e.Location.Y - OffsetXAxisText) / HeightForEachValue;

			return double.Parse(ConvertBack(AxisHighValue - YPoint > AxisHighValue ? AxisHighValue : AxisHighValue - YPoint).ToString("0"));
		}

		void SetPressEvent(SKTouchEventArgs e, float lowval, float highval, double AxisHighValue, double currentHigh, double currentLow)
		{
			// These locals hide the label fields of the same name. They hold the pixel rows of the
			// upper and lower values.
			double AEPCurrent = (AxisHighValue - currentHigh) * HeightForEachValue + heightOffset;
			double ASPCurrent = (AxisHighValue - currentLow) * HeightForEachValue + heightOffset;

			// A press counts within 70 px above or below a line inside the handle band. The upper
			// value is checked first, so it wins when both lines are near. A miss leaves the flags
			// as they were.
			if (e.Location.X > highval && e.Location.X < lowval &&
					e.Location.Y > (AEPCurrent - 70) && e.Location.Y < (AEPCurrent + 70))
			{
				IsAEPPreseed = true;
				IsASPPressed = false;
				IsPressedInZone = true;
			}
			else if (e.Location.X > highval && e.Location.X < lowval &&
				e.Location.Y > (ASPCurrent - 70) && e.Location.Y < (ASPCurrent + 70))
			{
				IsASPPressed = true;
				IsAEPPreseed = false;
				IsPressedInZone = true;
			}
		}
	}
}

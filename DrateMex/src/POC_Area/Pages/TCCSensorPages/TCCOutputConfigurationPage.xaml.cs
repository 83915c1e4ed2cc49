/*
 * Shows the analog output settings for a TCC sensor: an output-mode selector, a unit selector,
 * three sliders (AEP, ASP, CCL) and a SkiaSharp graph that draws the AEP and ASP levels with a
 * cosine curve between them. The sliders, the graph's draggable handles and the buttons all write
 * into the bound ConfigureTCCPageModel, and each change triggers a repaint. The paint handler
 * computes the pixel scale (HeightForEachValue, heightOffset, Widthofbar) that the touch handler
 * and the curve builder later reuse, so touches map correctly only after at least one paint. ASP
 * is held at least AEPHighValue − ASPHighValue below AEP by the AEP slider, the curve builder and
 * the touch handler alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using DrateMex.Controls;
using DrateMex.Controls.SelectableButtons;
using DrateMex.POC_Area.PageModels.TCCSensorPageModels;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelectableButton = DrateMex.Controls.SelectableButtons.SelectableButtons.SelectableButton;

namespace DrateMex.POC_Area.Pages.TCCSensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TCCOutputConfigurationPage : ContentView
    {
        /// <summary>
        /// Vertical pixels per temperature unit, recomputed on every paint; the equality guard
        /// stops a repaint from raising PropertyChanged when the scale is unchanged.
        /// </summary>
        public float HeightForEachValue
        {
            get => heightForEachValue;
            set
            {
                if (heightForEachValue == value) return;
                heightForEachValue = value;
                OnPropertyChanged(nameof(HeightForEachValue));
            }
        }

        float heightForEachValue;
        System.String unitType = string.Empty;
        /// <summary>
        /// The 150 start value never survives construction, because TryParse sets its out argument
        /// to 0 when parsing fails.
        /// </summary>
        float ASPValue = 150;
        float AEPValue;
        /// <summary>
        /// Current labels drawn at the right end of the AEP and ASP lines; SetASPAEPParent swaps
        /// them when the output mode changes.
        /// </summary>
        string ASPcurrent = "4mA";
        string AEPcurrent = "20mA";
        /// <summary>
        /// Layout values written by the paint handler and read afterwards by SetASPAndAEPValue and
        /// the touch handler.
        /// </summary>
        float WidthForUse;
        float heightOffset;
        float Widthofbar;

        public TCCOutputConfigurationPage(ConfigureTCCPageModel pvrConfigureTCCPageModel)
        {
            this.InitializeComponent();
            // A model string that fails to parse leaves the value at 0 rather than keeping the
            // field initializer.
            Single.TryParse(pvrConfigureTCCPageModel.ASPTemprature, out ASPValue);
            Single.TryParse(pvrConfigureTCCPageModel.AEPTemprature, out AEPValue);
            BindingContext = pvrConfigureTCCPageModel;
            CreateDefaultValues(pvrConfigureTCCPageModel);
        }

        /// <summary>
        /// Builds both button lists before assigning ParamName and ButtonValue, so the selectable
        /// controls already hold their ButtonList when the initial value arrives.
        /// </summary>
        private void CreateDefaultValues(ConfigureTCCPageModel pvrConfigureTCCPageModel)
        {
            AddOUButtonType();
            AddUnitButtonType();
            SelectableOUButtons.ParamName = pvrConfigureTCCPageModel.tccParamClass.OUTValue;
            SelectableOUButtons.ButtonValue = pvrConfigureTCCPageModel.Ou2Value;
            SelectableUnitButtons.ParamName = pvrConfigureTCCPageModel.tccParamClass.UnitTypeValue;
            SelectableUnitButtons.ButtonValue = pvrConfigureTCCPageModel.UnitTypeValue;
            SetASPAEPParent(pvrConfigureTCCPageModel.Ou2Value);
            // AEP is set before ASP because the AEP slider's ValueChanged handler sets
            // ASPSlider.Maximum, so the ASP value is applied against the limit it depends on.
            CCLSlider.Minimum = pvrConfigureTCCPageModel.CCLLowValue;
            AEPSlider.Value = AEPValue;
            ASPSlider.Value = ASPValue;
        }

        /// <summary>
        /// Drag state for the graph: which handle was grabbed on Pressed, cleared again on Released
        /// or Cancelled.
        /// </summary>
        bool IsAEPPreseed;
        bool IsASPPressed;
        bool IsPressedInZone;
        List<SelectableButton> selectableButtonsForOU;
        List<SelectableButton> selectableButtonsForUnit;

        public List<SelectableButton> SelectableButtonsForOU
        {
            get => selectableButtonsForOU;
            set
            {
                if (Equals(this.SelectableButtonsForOU, value)) return;
                selectableButtonsForOU = value;
                OnPropertyChanged(nameof(SelectableButtonsForOU));
            }
        }

        public List<SelectableButton> SelectableButtonsForUnit
        {
            get => selectableButtonsForUnit;
            set
            {
                if (Equals(this.SelectableButtonsForUnit, value)) return;
                selectableButtonsForUnit = value;
                OnPropertyChanged(nameof(SelectableButtonsForUnit));
            }
        }

        /// <summary>
        /// Each read returns a new Command; the instance is read once in AddOUButtonType and handed
        /// to the button control.
        /// </summary>
        public Command<SelectableButton> OnOUButtonSelectedCommand
        {

            get { return new Command<SelectableButton>(this.OnOUButtonSelected); }
        }

        public Command<SelectableButton> OnUnitButtonSelectedCommand
        {
            get
            {
                return new Command<SelectableButton>(this.OnUnitButtonSelected);
            }
        }

        /// <summary>
        /// Stores the button's numeric State as a string (for example 10 becomes "10"), which is
        /// the same key SetASPAEPParent switches on.
        /// </summary>
        private void OnOUButtonSelected(SelectableButton oubuttons)
        {
            (BindingContext as ConfigureTCCPageModel).Ou2Value = oubuttons.State.ToString();
            SetASPAEPParent(oubuttons.State.ToString());
        }

        /// <summary>
        /// "1" maps ASP to 4 mA and AEP to 20 mA, and "10" reverses them. Any other value leaves
        /// the labels and enabled state unchanged, but the graph is still redrawn.
        /// </summary>
        void SetASPAEPParent(string selectedbutton)
        {
            switch (selectedbutton)
            {

                case "1": SetASPAEPStatus();
                    ASPcurrent = "4mA";
                    AEPcurrent = "20mA";
                    break;
                case "10":

                    SetASPAEPStatus();
                    ASPcurrent = "20mA";
                    AEPcurrent = "4mA";
                    break;
                // OFF dims both groups and disables the sliders; the touch handler checks
                // IsEnabled, so the graph handles cannot be dragged either.
                case "16":
                    ASPStack.Opacity = 0.5;
                    AEPStack.Opacity = 0.5;
                    ASPSlider.IsEnabled = false;
                    AEPSlider.IsEnabled = false;

                    break;
            }
            sKCanvasViewGraph.InvalidateSurface();
        }

        void SetASPAEPStatus()
        {
            ASPStack.Opacity = 1;
            AEPStack.Opacity = 1;
            ASPSlider.IsEnabled = true;
            AEPSlider.IsEnabled = true;
        }

        /// <summary>
        /// Writes the unit to the model and to TCCPassedUnit, while the graph and value labels
        /// append TCCCurrentUnit.
        /// </summary>
        private void OnUnitButtonSelected(SelectableButton unitButtons)
        {
            (BindingContext as ConfigureTCCPageModel).UnitTypeValue = unitButtons.State.ToString();
            ParameterConfigurationSingleton.TCCPassedUnit = unitButtons.Title;
        }

        private void AddOUButtonType()
        {
            SelectableButtonsForOU = new List<SelectableButton>()
            {
                new SelectableButton()
                {
                    // State values 1, 10 and 16 must match the case labels in SetASPAEPParent.
                    State = 1,Title = "I", IsSelected = false,

                },
                new SelectableButton()
                {
                    State = 10, Title = "InEG", IsSelected = false
                },
                new SelectableButton()
                {
                    State = 16, Title = "OFF", IsSelected = true

                }

                };
            SelectableOUButtons.ButtonList = SelectableButtonsForOU;
            SelectableOUButtons.OnButtonSelectCommand = OnOUButtonSelectedCommand;

        }

        private void AddUnitButtonType()
        {
            SelectableButtonsForUnit = new List<SelectableButton>()
            {
                new SelectableButton()
                {
                    State = 0, Title = "°C", IsSelected = true

                },
                new SelectableButton()
                {
                    State =  1,Title = "ºF", IsSelected = false
                }};
            SelectableUnitButtons.ButtonList = SelectableButtonsForUnit;
            SelectableUnitButtons.OnButtonSelectCommand = OnUnitButtonSelectedCommand;
        }

        /// <summary>
        /// The model gets two decimals and the label gets one; the repaint is queued on the main
        /// thread.
        /// </summary>
        private void ASPSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            (BindingContext as ConfigureTCCPageModel).ASPTemprature = e.NewValue.ToString("0.00");
            ASPValue = (float)e.NewValue;
            ASPCurrentValue.TextColor = CheckAndAssignColorToDirtyChange(Controls.DirtyChangeType.ASP);
            ASPCurrentValue.Text = e.NewValue.ToString("0.0") + ParameterConfigurationSingleton.TCCCurrentUnit;
            Device.BeginInvokeOnMainThread(() =>
            {
                sKCanvasViewGraph.InvalidateSurface();
            });
        }
        /// <summary>
        /// Limits is the fixed spacing ASP must keep below AEP, taken from the difference of the
        /// two high limits.
        /// </summary>
        private void AEPSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            try
            {
                ConfigureTCCPageModel config = BindingContext as ConfigureTCCPageModel;
                float AEPHighlimit = (float)config.AEPHighValue;
                float AspHighlimit = (float)config.ASPHighValue;
                float Limits = AEPHighlimit - AspHighlimit;

                (BindingContext as ConfigureTCCPageModel).AEPTemprature = e.NewValue.ToString("0.00");
                AEPValue = (float)e.NewValue;
                AEPCurrentValue.TextColor = CheckAndAssignColorToDirtyChange(Controls.DirtyChangeType.AEP);
                AEPCurrentValue.Text = e.NewValue.ToString("0.00") + ParameterConfigurationSingleton.TCCCurrentUnit;
                Device.BeginInvokeOnMainThread(() =>
                {
                    sKCanvasViewGraph.InvalidateSurface();
                });
                // Example: AEPHighValue 150 and ASPHighValue 140 give Limits 10, so moving AEP to
                // 120 caps the ASP slider at 110.
                ASPSlider.Maximum = e.NewValue - Limits;

            }
            catch (Exception ex)
            {
                // Any exception in this handler, such as a missing binding context, is written to
                // the console and swallowed.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other sliders, this handler only updates the label and color; the CCL value
        /// reaches the graph through the model's CCLValue.
        /// </summary>
        private void CCLSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            CCLCurrentValue.Text = e.NewValue.ToString("0.0") + ParameterConfigurationSingleton.TCCCurrentUnit;
            CCLCurrentValue.TextColor = CheckAndAssignColorToDirtyChange(Controls.DirtyChangeType.CCL);
            Device.BeginInvokeOnMainThread(() =>
            {
                sKCanvasViewGraph.InvalidateSurface();
            });
        }
        /// <summary>
        /// Maps temperatures to a vertical scale whose top is AEPHighValue. Draws axes, grid lines,
        /// a band around the curve, and the AEP and ASP handle lines, then disposes every paint and
        /// path it created.
        /// </summary>
        private void sKCanvasViewGraph_PaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            ConfigureTCCPageModel graphDrawm = BindingContext as ConfigureTCCPageModel;
            float maxLimitForValues = (float)graphDrawm.AEPHighValue;

            // This is the span of the scale, not a minimum. Example: AEPHighValue 150 and
            // ASPLowValue −40 give a span of 190, so the axis runs from 150 down to −40.
            float minLimitForValuesForGraph = maxLimitForValues + Math.Abs((float)graphDrawm.ASPLowValue);
            // CCLValue is parsed with float.Parse, so a non-numeric string makes the paint throw.
            float gapBetweenASPandAEP = float.Parse(graphDrawm.CCLValue) - (float)graphDrawm.CCLLowValue;
            SKImageInfo info2 = args.Info;
            SKSurface surface = args.Surface;
            SKCanvas canvas = surface.Canvas;
            // The y axis sits at x = 90 and the plot starts 50 px from the top; Widthofbar leaves
            // 150 px of horizontal margin.
            float startingWidthOffset = 90;
            float startingHeightOffset = 150;
            heightOffset = 50;
            Widthofbar = info2.Width - startingHeightOffset;
            WidthForUse = Widthofbar + 92;
            var HeightForOrigin = info2.Height - heightOffset;
            // The x axis represents 60 seconds, so this is pixels per second.
            float sixtyAsWidthForXAxis = Widthofbar / 60.0f;
            // Example: a height of 600 gives an origin at 550, and (550 − 50) / 190 ≈ 2.63 px per
            // unit.
            HeightForEachValue = ((float)HeightForOrigin - heightOffset) / minLimitForValuesForGraph;
            canvas.Clear();
            SKPaint paintCircle = new SKPaint
            {
                IsAntialias = true,
                IsDither = true,
                Style = SKPaintStyle.Fill,
                Color = SKColors.Orange
            };

            SKPaint paint = new SKPaint
            {
                Color = Util.GetColor("DefaultTextColor").ToSKColor(),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 5,
            };

            SKPaint tickMarks = new SKPaint
            {
                Style = SKPaintStyle.Stroke,
                Color = Util.GetColor("GraphScaleValuesTextColor").ToSKColor(),
                StrokeWidth = 1

            };

            SKPaint tickMarksText = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = Util.GetColor("GraphScaleValuesTextColor").ToSKColor(),
                TextSize = 25,
                StrokeWidth = 1
            };
            int i = 0;
            SKPoint startPoint = new SKPoint(startingWidthOffset, HeightForOrigin);
            SKPath myPath = new SKPath();
            myPath.MoveTo(startPoint);
            myPath.LineTo(startingWidthOffset, heightOffset);
            canvas.DrawPath(myPath, paint);

            SKPath myPath2 = new SKPath();
            myPath2.MoveTo(startPoint);
            myPath2.LineTo(WidthForUse, HeightForOrigin);
            canvas.DrawPath(myPath2, paint);

            SKPaint paintfor2 = new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = Util.GetColor("DefaultTextColor").ToSKColor(),
                TextSize = 25,
                StrokeWidth = 8,

            };
            canvas.DrawText("Sec", WidthForUse + 10, info2.Height - 45, paintfor2);
            canvas.DrawText(ParameterConfigurationSingleton.TCCCurrentUnit, startingWidthOffset - 10, 30, paintfor2);

            // The positive-step guard keeps the loop from running forever when the canvas is 150
            // px wide or less. Every tenth step draws a grid line.
            for (float i3 = startingWidthOffset; sixtyAsWidthForXAxis > 0 && i3 < WidthForUse; i3 = i3 + sixtyAsWidthForXAxis)
            {
                //defines the vertical line
                if (i <= 60 && i % 10 == 0)
                {
                    canvas.DrawLine(i3, heightOffset, i3, HeightForOrigin, tickMarks);
                    // Labels count down from 60 at the y axis to 0 at the right end.
                    canvas.DrawText((60 - i).ToString(), i3, info2.Height - 30, tickMarksText);
                }

                i++;
            }

            int result = 0;
            // Each step is one temperature unit: a grid line is drawn every 10 units and a label
            // every 20, reading down from AEPHighValue.
            for (float j = heightOffset; j < HeightForOrigin; j = j + HeightForEachValue)
            {
                // defines the horizontal line
                if (result <= minLimitForValuesForGraph && result % 10 == 0)
                {
                    canvas.DrawLine(startingWidthOffset, j, WidthForUse, j, tickMarks);

                    if (result % 20 == 0)
                        canvas.DrawText((maxLimitForValues - result).ToString(), startingWidthOffset - 60, j, tickMarksText);

                }
                result += 1;
            }




            // From here tickMarks becomes the dashed style used for the AEP and ASP lines, with 5
            // px dashes and gaps.
            tickMarks.PathEffect = SKPathEffect.CreateDash(new float[] { 5, 5 }, 3);
            tickMarks.StrokeWidth = 5;
            tickMarks.Color = Util.GetColor("DefaultTextColor").ToSKColor();
            tickMarksText.Color = Util.GetColor("DefaultTextColor").ToSKColor();

            paint.StrokeWidth = 3;
            paint.Style = SKPaintStyle.Stroke;
            paint.StrokeJoin = SKStrokeJoin.Round;
            paint.IsAntialias = true;
            paint.Color = Util.GetColor("DefaultTextColor").ToSKColor();
            // Calls SetASPAndAEPValue, which can also clamp ASPValue and move ASPSlider while
            // painting.
            canvas.DrawPoints(SKPointMode.Points, SetASPAndAEPValue(WidthForUse, HeightForOrigin).ToArray(), paint);
            // Each point is redrawn with a stroke twice the CCL gap in pixels, so the translucent
            // band reaches the gap above and below the curve. Example: a gap of 5 at 2.63 px per
            // unit gives a stroke of about 26 px.
            paint.StrokeWidth = (gapBetweenASPandAEP * HeightForEachValue) * 2;
            paint.Color = Color.FromHex("#4D7295C2").ToSKColor();
            paint.BlendMode = SKBlendMode.Lighten;
            canvas.DrawPoints(SKPointMode.Points, SetASPAndAEPValue(WidthForUse, HeightForOrigin).ToArray(), paint);

            // Converts a temperature to y as (top − value) × scale + top margin. This is the same
            // formula the touch handler uses for hit testing.
            var aep = (maxLimitForValues - AEPValue) * HeightForEachValue + heightOffset;
            canvas.DrawLine(startingWidthOffset, aep, WidthForUse, aep, tickMarks);
            canvas.DrawCircle(startingWidthOffset, aep, 40, paintCircle);
            canvas.DrawText("AEP", 70, aep + 10, tickMarksText);
            paintfor2.TextSize = 20;
            canvas.DrawText(AEPcurrent, WidthForUse, aep, tickMarksText);
            var asp = (maxLimitForValues - ASPValue) * HeightForEachValue + heightOffset;
            canvas.DrawLine(startingWidthOffset, asp, WidthForUse, asp, tickMarks);
            canvas.DrawCircle(startingWidthOffset, asp, 40, paintCircle);
            paintfor2.TextSize = 25;
            canvas.DrawText("ASP", 70, asp + 10, tickMarksText);
            paintfor2.TextSize = 20;
            canvas.DrawText(ASPcurrent, WidthForUse, asp, tickMarksText);
            // Disposing the path effect separately releases the dash effect assigned to tickMarks.
            tickMarks.PathEffect?.Dispose();
            paintCircle.Dispose();
            paint.Dispose();
            tickMarks.Dispose();
            tickMarksText.Dispose();
            paintfor2.Dispose();
            myPath.Dispose();
            myPath2.Dispose();
        }

        /// <summary>
        /// Clamps ASP against AEP, then returns one point per pixel of a cosine curve running from
        /// the ASP level up to the AEP level and back down.
        /// </summary>
        List<SKPoint> SetASPAndAEPValue(float width, float height)
        {
            ConfigureTCCPageModel config = BindingContext as ConfigureTCCPageModel;
            float AEPHighlimit = (float)config.AEPHighValue;
            float AspHighlimit = (float)config.ASPHighValue;

            float range = 10;
            float Limits = AEPHighlimit - AspHighlimit;
            // Setting ASPSlider.Value here fires ASPSlider_ValueChanged when the value changes,
            // which updates the model and queues another repaint.
            if (ASPValue >= AEPValue - Limits)
            {
                ASPValue = AEPValue - Limits;
                ASPSlider.Value = (AEPValue - Limits);
            }

            // The curve's period (xAverage) is Widthofbar − 10. x runs from minus half that period
            // to Widthofbar / 2.
            var maxPositionWidth = (Widthofbar / 2) - range;
            var xdelta = Widthofbar / 2;

            var gap = ((float)HeightForEachValue / 2);
            // sDelta is half the pixel distance between the ASP and AEP lines, so the cosine
            // swings 2 × sDelta in total.
            var sDelta = ASPValue > AEPValue ? (ASPValue - AEPValue) * gap : (AEPValue - ASPValue) * gap;

            var xAverage = maxPositionWidth + (xdelta);
            // This is the AEP line's y; the literal 50 matches heightOffset.
            var yAverage = (AEPHighlimit - AEPValue) * (float)HeightForEachValue + 50;
            var xmargin = maxPositionWidth + 100;
            List<SKPoint> points = new List<SKPoint>();
            for (float x = -maxPositionWidth; x <= (xdelta); x++)
            {
                // At x = 0 the cosine is 1 and y is the AEP line. At ±half the period it is −1 and
                // y lies 2 × sDelta lower, which is the ASP line when ASP is below AEP.
                double y = Math.Cos(x * 2 * Math.PI / (xAverage)) * (double)-sDelta + sDelta + yAverage;

                // Example: Widthofbar 400 gives xmargin 290, so the points run from screen x 100
                // to 490, just inside WidthForUse 492.
                points.Add(new SKPoint(x + xmargin, (float)y));
            }

            return points;
        }

        /// <summary>
        /// Example: "25.5°C" returns "25.5". "2550" has no degree sign, so it is scaled by 0.01 to
        /// "25.5".
        /// </summary>
        private string RemoveUnit(string value)
        {
            string actualValue;
            int index = value.IndexOf("°");
            // A string that begins with the degree sign gives index 0, so it takes the numeric
            // branch and goes through float.Parse.
            if (index > 0)
            {
                actualValue = value.Substring(0, index);
            }
            else
            {
                actualValue = (float.Parse(value) * 0.01f).ToString("0.0");
            }

            return actualValue;
        }

        private void sKCanvasViewGraph_Touch(object sender, SKTouchEventArgs e)
        {
            ConfigureTCCPageModel config = BindingContext as ConfigureTCCPageModel;
            float AEPHighlimit = (float)config.AEPHighValue;
            float AspHighlimit = (float)config.ASPHighValue;
            float AEPLowlimit = (float)config.AEPLowValue;
            float AspLowlimit = (float)config.ASPLowValue;
            float Limits = AEPHighlimit - AspHighlimit;
            // Marking the event handled keeps the canvas receiving the later Moved and Released
            // events of the same gesture.
            e.Handled = true;
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    var aep = (AEPHighlimit - AEPValue) * (float)HeightForEachValue + heightOffset;
                    var asp = (AEPHighlimit - ASPValue) * (float)HeightForEachValue + heightOffset;
                    // The hit box is x 60–125 around the handle circle at x 90, and ±60 px around
                    // the line. AEP is tested first, so it wins when the two boxes overlap.
                    if (e.Location.X > 60 &&
                        e.Location.X < 125 &&
                        e.Location.Y > ((aep) - 60) &&
                        e.Location.Y < ((aep) + 60))
                    {
                        IsAEPPreseed = true;
                        IsASPPressed = false;
                        IsPressedInZone = true;
                        break;
                    }

                    if (e.Location.X > 60 &&
                        e.Location.X < 125 &&
                        e.Location.Y > ((asp) - 60) &&
                        e.Location.Y < ((asp) + 60))
                    {
                        IsASPPressed = true;
                        IsAEPPreseed = false;
                        IsPressedInZone = true;
                    }
                    break;
                case SKTouchAction.Moved:
                    if (IsAEPPreseed && IsPressedInZone && AEPSlider.IsEnabled)
                    {
                        // Converts the finger's y back to units below the top of the scale; the
                        // ternary stops drags above the top from exceeding AEPHighValue.
                        var value = (e.Location.Y - 50) / (float)HeightForEachValue;
                        // AEP is then clamped to its low and high limits, and the slider is set to
                        // match, which runs the slider handler and moves the ASP maximum.
                        AEPValue = ((AEPHighlimit - value) <= AEPHighlimit) ? AEPHighlimit - value : AEPHighlimit;
                        if (AEPValue < AEPLowlimit)
                        {
                            AEPValue = AEPLowlimit;
                            AEPSlider.Value = AEPLowlimit;
                        }
                        else if (AEPValue > AEPHighlimit)
                        {
                            AEPValue = AEPHighlimit;
                            AEPSlider.Value = AEPHighlimit;
                        }
                        else
                        {
                            AEPSlider.Value = AEPValue;
                        }

                        // Dragging AEP down onto ASP pushes ASP to AEP − Limits.
                        if (ASPValue >= AEPValue)
                        {
                            ASPValue = AEPValue - Limits;
                            ASPSlider.Value = AEPValue - Limits;
                        }
                    }

                    if (IsASPPressed && IsPressedInZone && ASPSlider.IsEnabled)
                    {
                        var value = (e.Location.Y - 50) / (float)HeightForEachValue;
                        // ASP uses the same scale, whose top is AEPHighValue, and is clamped to
                        // ASPLowValue below and AEPHighValue above.
                        ASPValue = ((AEPHighlimit - value) <= AEPHighlimit) ? AEPHighlimit - value : AEPHighlimit;
                        if (ASPValue < AspLowlimit)
                        {
                            ASPValue = AspLowlimit;
                            ASPSlider.Value = AspLowlimit;
                        }
                        else if (ASPValue > AEPHighlimit)
                        {
                            ASPValue = AEPHighlimit;
                            ASPSlider.Value = AEPHighlimit;
                        }
                        else
                        {
                            ASPSlider.Value = ASPValue;
                        }
                        if (ASPValue >= AEPValue)
                        {
                            ASPValue = AEPValue - Limits;
                            ASPSlider.Value = AEPValue - Limits;
                        }
                    }
                    break;
                // Both ending actions clear all three flags, so later moves do nothing until a new
                // press lands on a handle.
                case SKTouchAction.Cancelled:
                    IsAEPPreseed = false;
                    IsPressedInZone = false;
                    IsASPPressed = false;
                    break;
                case SKTouchAction.Released:
                    IsAEPPreseed = false;
                    IsPressedInZone = false;
                    IsASPPressed = false;
                    break;
            }
        }
        /// <summary>
        /// This function is to check and assign colors for the values that weere dirty when the values are changed in config page
        /// </summary>
        Color CheckAndAssignColorToDirtyChange(DirtyChangeType dirtyChangeType)
        {
            // Maps each slider type to its model parameter id. With no model, or any other type,
            // it falls back to the DefaultTextColor resource.
            var context = BindingContext as ConfigureTCCPageModel;
            if (context != null)
            {
                if (dirtyChangeType == DirtyChangeType.ASP)
                {
                    return ReturnCurrentColor(context.tccParamClass.ASPTemperature);

                }
                else if (dirtyChangeType == DirtyChangeType.AEP)
                {
                    return ReturnCurrentColor(context.tccParamClass.AEPTemperature);
                }

                else if (dirtyChangeType == DirtyChangeType.CCL)
                {
                    return ReturnCurrentColor(context.tccParamClass.CCLValue);
                }
            }
            return (Color)Xamarin.Forms.Application.Current.Resources["DefaultTextColor"];
        }

        /// <summary>
        /// Returns ChangedTextColor only when a matching command exists, its NewValue is not null
        /// and differs from CurrentValue; every other case gets DefaultTextColor.
        /// </summary>
        Color ReturnCurrentColor(string uniqueId)
        {
            // ReturnCommandType runs up to three times here, each time a linear search of the
            // step's commands.
            if (ReturnCommandType(uniqueId)?.CommandType.NewValue != null)
            {
                if (ReturnCommandType(uniqueId)?.CommandType.NewValue != ReturnCommandType(uniqueId)?.CommandType.CurrentValue)
                {
                    return (Color)Xamarin.Forms.Application.Current.Resources["ChangedTextColor"];
                }
            }
            return (Color)Xamarin.Forms.Application.Current.Resources["DefaultTextColor"];
        }

        ConfigurationCommand<SingleValueCommandType<object>> ReturnCommandType(string uniqueId)
        {
            // Returns the first command whose device parameter equals uniqueId, or null if none
            // matches. Every entry must be this command type, because the lambda dereferences the
            // cast result.
            return (BindingContext as ConfigureTCCPageModel).CurrentConfigurationStep.ConfigurationCommands.Find(x => (x as ConfigurationCommand<SingleValueCommandType<object>>).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId) as ConfigurationCommand<SingleValueCommandType<object>>;
        }
    }
}

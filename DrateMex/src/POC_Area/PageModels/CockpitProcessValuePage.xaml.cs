/*
 * Shows a live process value as a pie and as a scrolling line graph of the last 60 steps, drawn
 * with SkiaSharp on two canvas views. While the view is visible it listens to
 * ProcessValueSingleton. Each process value update stores the first value, pushes it into the
 * shared GraphPoints list and redraws both canvases on the main thread. Each event update is
 * parsed and published through MessagingCenter. A two-second timer, started and stopped through
 * static delegates that the constructor points at this instance, only toggles the
 * IsCurrentAngleBeingFetched flag, which event handling and errors clear again. The graph paint
 * maps angles from 180 at the top to -180 at the bottom and shades the pie sections as horizontal
 * bands behind the line.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Models;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.Resources.Localization.cmnLocalization;
using Newtonsoft.Json;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using UIComponent.Shared.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.PageModels
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CockpitProcessValuePage : BaseContentView, IResponseDataListener
    {
        /// <summary>
        /// Static, so every page instance draws the same history; AddNewChartData reassigns it to a
        /// new list on each call rather than editing it in place.
        /// </summary>
        public static List<LineChartData> GraphPoints = new List<LineChartData>();
        /// <summary>
        /// Set outside this class; GetProcessValues raises IsCurrentAngleBeingFetched only while
        /// this is true.
        /// </summary>
        public static bool IsProcessValueBeingFetched { get; set; }
        /// <summary>
        /// Set by GetProcessValues and cleared by StopProcessValueUpdate, OnEventReceived and
        /// OnError.
        /// </summary>
        public static bool IsCurrentAngleBeingFetched { get; set; }

        /// <summary>
        /// Latest list from a process value update; the pie builder and the section checks receive
        /// it, so they work from the same data the graph plotted.
        /// </summary>
        private List<DeviceProcessValueDto> PDList = new List<DeviceProcessValueDto>();
        public List<ProcessParameterModel> _ProcessParameterModels;
        private int Widthofbar;
        private float HeightofBar;
        private CockpitProcessValuePageModel currentContext;

        /// <summary>
        /// Pixels per second on the x axis and per degree on the y axis, recomputed on every graph
        /// paint.
        /// </summary>
        private float widthForEachValue, heightForEachValue;
        /// <summary>
        /// Static and reassigned by each constructor, so these delegates start and stop the most
        /// recently built page.
        /// </summary>
        public static CockpitCarouselPageModel.StopProcessValueUpdate StopProcessValueUpdateDelegate;
        public static CockpitCarouselPageModel.StartProcessValueUpdateDelegate StartProcessValueDelegate;
        private bool shouldStopProcessValueUpdate;
        /// <summary>
        /// Null until the first update with a value; the pie paint turns null into 0 and treats 0
        /// as a cue to draw ParameterConfigurationSingleton.CurrentProcessValue instead.
        /// </summary>
        private float? randomValue = null;
        public const int COMMAND_ID_FOR_READ_PROCESS_VALUE = 1;
        public const int COMMAND_ID_FOR_EVENTS = 2;
        public const int COMMAND_ID_FOR_SIMULATION = 3;
        /// <summary>
        /// Filled by SetUpEventsCommand and fired by GetEvents.
        /// </summary>
        ConfigurationCommand<SingleValueCommandType<int>> GetEventsCommand = new ConfigurationCommand<SingleValueCommandType<int>>();
        private bool IsFirstEntry = true;

        /// <summary>
        /// Counts OnError calls; see OnError for the wrap after three.
        /// </summary>
        int RetryCount;

        public CockpitProcessValuePage(List<ProcessParameterModel> processParameterModels)
        {
            _ProcessParameterModels = processParameterModels;
            currentContext = new CockpitProcessValuePageModel(processParameterModels);
            InitializeComponent();

            // Lets other code start and stop the timer for this instance without holding a
            // reference to it.
            StopProcessValueUpdateDelegate = StopProcessValueUpdate;
            StartProcessValueDelegate = StartProcessValueUpdate;
            shouldStopProcessValueUpdate = false;
            IsCurrentAngleBeingFetched = false;
            BindingContext = currentContext;
        }

        /// <summary>
        /// Only sets a flag; the running timer ends at its next two-second tick, when
        /// GetProcessValues returns false.
        /// </summary>
        private void StopProcessValueUpdate()
        {
            shouldStopProcessValueUpdate = true;
            IsCurrentAngleBeingFetched = false;
        }

        /// <summary>
        /// Each call registers another Device.StartTimer callback. The stop flag is cleared first
        /// so that the new callback keeps running.
        /// </summary>
        private void StartProcessValueUpdate(int timeDelay)
        {
            shouldStopProcessValueUpdate = false;
            StartGettingProcessValue();
        }

        private void StartGettingProcessValue()
        {
            Device.StartTimer(TimeSpan.FromSeconds(2), GetProcessValues);
        }

        /// <summary>
        /// Updates the page model's angle from the given value and the current PDList, then queues
        /// the pie redraw on the UI thread, whichever thread calls this.
        /// </summary>
        public void SetProcessValueOnPie(float currentProcessValue)
        {
            currentContext.UpdateCurrentAngle(currentProcessValue, PDList);
            Device.BeginInvokeOnMainThread(() =>
            {
                sKCanvasViewPie.InvalidateSurface();
            });
        }

        internal override void ViewIsAppearing()
        {
            base.ViewIsAppearing();
            // The handlers are attached only while the view is visible; ViewIsDisappearing removes
            // the same handlers, so a hidden page stops receiving updates.
            ProcessValueSingleton.Instance.OnProcessValueChange += OnResposeDataReceived;
            ProcessValueSingleton.Instance.OnEventReceived += OnEventReceived;
        }

        internal override void ViewIsDisappearing()
        {
            base.ViewIsDisappearing();
            ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
            ProcessValueSingleton.Instance.OnEventReceived -= OnEventReceived;
        }

        public void InvalidateControls()
        {
            sKCanvasViewPie.InvalidateSurface();
            sKCanvasViewGraph.InvalidateSurface();
        }

        /// <summary>
        /// The angle comes from randomValue unless it is 0, in which case the stored
        /// CurrentProcessValue is used. After an update with 42, both hold 42. Before any update,
        /// randomValue becomes 0 and the singleton's value is drawn.
        /// </summary>
        private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            if (randomValue == null) randomValue = 0;

            var info = args.Info;
            var canvas = args.Surface.Canvas;

            canvas.Clear();
            var angle = randomValue.Value == 0 ? ParameterConfigurationSingleton.CurrentProcessValue : randomValue.Value;

            PieChartBuilder.CreateBasePieDesign(canvas, info, angle, _ProcessParameterModels, PDList);
        }

        /// <summary>
        /// Timer callback: returning false ends the Device.StartTimer loop, and true keeps it
        /// ticking every two seconds. It fetches nothing itself; it only marks a fetch as pending
        /// when none is pending and IsProcessValueBeingFetched is true.
        /// </summary>
        private bool GetProcessValues()
        {
            if (shouldStopProcessValueUpdate == true)
            {
                return false;
            }

            if (IsCurrentAngleBeingFetched)
            {
                return true;
            }

            if (!IsProcessValueBeingFetched)
            {
                return true;
            }

            IsCurrentAngleBeingFetched = true;

            return true;
        }
        /// <summary>
        /// Builds the active-events request for the port in App.SelectedPortNumber, with this page
        /// as the listener so replies reach OnResponseDataReceived and OnError. The URL string is
        /// fixed when this runs, so a later port change is picked up only by running it again.
        /// </summary>
        private void SetUpEventsCommand()
        {
            SingleValueCommandType<int> basicInfo = new SingleValueCommandType<int>();
            basicInfo.CommandId = COMMAND_ID_FOR_EVENTS;
            basicInfo.ResposeDataListener = this;
            basicInfo.IoTCoreRequest = new PlugCommandApi.Classes.Models.IoTCore.Request.IoTCoreRequest
            {
                Code = 10,
                Url = $"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/iolinkevent/getdata",
                CommandId = 101,
                CommandName = "getactiveevent",
            };
            GetEventsCommand.CommandType = basicInfo;
        }

        public void OnResponseDataReceived(ResponseModel response)
        {

        }

        /// <summary>
        /// The cast expects IOLinkEventArgs; with any other EventArgs type it yields null and the
        /// call throws. The payload text is turned into bytes and parsed with the vendor ID, the
        /// device ID and the current UI culture. Both the active and past event lists are then
        /// broadcast under their MessagingCenter keys before the pending flag is cleared.
        /// </summary>
        public void OnEventReceived(object sender, EventArgs args)
        {
            var events = ((args as IOLinkEventArgs).Data).ToString();
            ProcessValueParser.Instance.ParseAndAddEventFromIoTCore(events.ToByteArray(), ProcessValueParser.VendorIDInDecimal.ToString(),
                ProcessValueParser.DeviceIDInDecimal.ToString(), "", pvrResource.Culture.Name);

            MessagingCenter.Send(ProcessValueParser.Instance.GetAvailableEvents(), "active_event_list");
            MessagingCenter.Send(ProcessValueParser.Instance.GetPastEvents(), "past_event_list");

            IsCurrentAngleBeingFetched = false;
        }

        /// <summary>
        /// Any exception, including one from a failed cast of eventArgs, is only written to the
        /// console. Only a PDList[0] that holds a value updates randomValue and the shared
        /// CurrentProcessValue. An empty, null or valueless list still reaches PlotGraphValue,
        /// which then plots the previous value again if there is one.
        /// </summary>
        public void OnResposeDataReceived(object sender, EventArgs eventArgs)
        {
            try
            {
                ProcessValueEventArgs args = eventArgs as ProcessValueEventArgs;

                PDList = args.PDList;

                if (PDList != null && PDList.Count > 0)
                {
                    if (PDList[0].Value.HasValue)
                    {
                        randomValue = float.Parse(PDList[0].Value.ToString());
                        ParameterConfigurationSingleton.CurrentProcessValue = randomValue.Value;
                    }
                }
                PlotGraphValue();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

        }


        // The last process value joins the 60 s line graph; the pie and the graph are redrawn with it.
        private void PlotGraphValue()
        {
            if (randomValue != null)
            {
                // Built with 60 as its first argument, matching the 60-step x range that
                // AddNewChartData counts down.
                AddNewChartData(new LineChartData(60f, randomValue.Value, 0));
                Device.BeginInvokeOnMainThread(() =>
                {
                    sKCanvasViewPie.InvalidateSurface();
                    sKCanvasViewGraph.InvalidateSurface();
                });
            }
        }

        /// <summary>
        /// Does nothing until SetUpEventsCommand has set a CommandType, because of the
        /// null-conditional call.
        /// </summary>
        private void GetEvents()
        {
            (GetEventsCommand?.CommandType)?.FireCommand();
        }

        /// <summary>
        /// Clears the pending flag on every error. RetryCount goes to 1, 2 and 3 on the first three
        /// calls and back to 0 on the fourth; nothing here resends a command.
        /// </summary>
        public void OnError(string commandName)
        {
            IsCurrentAngleBeingFetched = false;
            if (RetryCount < 3)
            {
                RetryCount++;
                return;
            }

            RetryCount = 0;
        }

        /// <summary>
        /// Shifts every point one step left, drops any point below 0, appends the new one and trims
        /// the oldest once 61 points exist. Sorting does not change the result, since every point
        /// moves by the same amount. From the 61st update on, the oldest point sits at X 0 after
        /// the shift. The count check removes it because Where keeps insertion order, so the list
        /// holds 60 points at X 1 to 60.
        /// </summary>
        public static void AddNewChartData(LineChartData chartitem)
        {
            try
            {
                foreach (var item in GraphPoints.OrderByDescending(a => a.XValue).ToList())
                {
                    item.XValue -= 1;
                }
                GraphPoints = GraphPoints.Where(a => a.XValue >= 0).ToList();
                GraphPoints.Add(chartitem);
                if (GraphPoints.Count >= 61)
                    GraphPoints.RemoveAt(0);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Layout: a 100 px left margin for degree labels, a 50 px top margin and room at the
        /// bottom for the seconds labels. Nothing is drawn, not even a clear, until GraphPoints has
        /// a point.
        /// </summary>
        private void SKCanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            if ((GraphPoints?.Count ?? 0) > 0)
            {
                var info = args.Info;
                var canvas = args.Surface.Canvas;
                Widthofbar = info.Width - 150;
                HeightofBar = info.Height - 50;
                // Integer division: a 1000 px wide canvas gives Widthofbar 850 and 850 / 60 = 14
                // px per second, so the plot is 840 px wide.
                widthForEachValue = Widthofbar / 60;
                heightForEachValue = (HeightofBar - 50) / 360;
                if (_sKTypeface == null) _sKTypeface = SKTypeface.FromFamilyName(RobotoText);
                var yAxisThikness = 0.5f;
                canvas.Clear();
                // Below 210 px of width, Widthofbar / 60 is 0, so the canvas is left cleared; this
                // return comes before any paint is created.
                if (widthForEachValue <= 0) return;
                var paint = new SKPaint
                {
                    Color = Util.GetColor("GraphAxisColor").ToSKColor().WithAlpha(76),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 5
                };

                // The canvas width minus the plot width, so info.Width - borderWidth below equals
                // 60 * widthForEachValue (160 in the 1000 px example).
                var borderWidth = info.Width - (60 * widthForEachValue);

                var squareRectPaint = new SKPaint();
                squareRectPaint.Style = SKPaintStyle.Fill;
                // The sections are drawn as bands first, so the grid and the line paint over them.
                // The section that holds the current value gets its full color; the others get the
                // alpha variant.
                if (PieDataPlottingLogic.pieDatas != null && randomValue != null)
                {
                    foreach (var item in PieDataPlottingLogic.pieDatas)
                    {
                        if (PieDataPlottingLogic.CheckCurrentSSCSection(item, PDList))
                        {
                            squareRectPaint.Color = Color.FromHex(Util.GetColorFromCode(item.ColorCode)).ToSKColor();
                        }
                        else
                        {
                            squareRectPaint.Color = Color.FromHex(Util.GetAlphaColorFromCode(item.ColorCode)).ToSKColor();
                        }
                        // A section that crosses 180 is split in two. With start 170 and sweep 30,
                        // 10 degrees are drawn from the top row (GetCordinateForAngle(180) is 0),
                        // and 20 degrees are drawn from row 360 - 20 = 340 down to the bottom.
                        if (item.StartAngle < 180 && (item.StartAngle + item.SweepAngle) > 180)
                        {
                            //handle miclicus border values
                            float firstValue;
                            firstValue = 180 - item.StartAngle;
                            float secondValue = item.SweepAngle - firstValue;
                            canvas.DrawRect(100, GetCordinateForAngle(180) * heightForEachValue + 50, info.Width - borderWidth, firstValue * heightForEachValue, squareRectPaint);
                            canvas.DrawRect(100, GetCordinateForAngle(-180 + secondValue) * heightForEachValue + 50, info.Width - borderWidth, secondValue * heightForEachValue, squareRectPaint);
                        }
                        else
                        {
                            // With start 200 and sweep 20, the band starts at row 540 - 220 = 320
                            // and covers rows 320 to 340, which is the -140 to -160 range.
                            canvas.DrawRect(100, GetCordinateForAngle(item.StartAngle + item.SweepAngle) * heightForEachValue + 50, info.Width - borderWidth, item.SweepAngle * heightForEachValue, squareRectPaint);
                        }
                    }
                }
                //Draw grid lines
                squareRectPaint.Style = SKPaintStyle.Stroke;
                squareRectPaint.StrokeWidth = 1;
                squareRectPaint.Color = Util.GetColor("GraphAxisColor").ToSKColor().WithAlpha(25);
                SKPaint textPaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = ((Color)Application.Current.Resources["GraphScaleValuesTextColor"]).ToSKColor(),
                    TextSize = 20,
                    Typeface = _sKTypeface,
                    StrokeWidth = 1
                };
                var index = 0;
                // The loop runs to the full canvas width, but the index check limits the lines to
                // the 61 plot steps; labels go from 60 on the left down to 0 every ten steps.
                for (float x = 100; x < info.Width; x += widthForEachValue)
                {
                    if (index <= 60)
                    {
                        if (index % 10 == 0)
                        {
                            canvas.DrawLine(x, 50, x, HeightofBar, squareRectPaint);
                            canvas.DrawText((60 - index).ToString(), x, info.Height - 30, textPaint);
                        }
                    }
                    index = index + 1;
                }
                index = 0;
                // The 0.5 margin on the bound lets a row that lands on HeightofBar after float
                // stepping still be drawn. A line labelled from 180 down to -180 is drawn every 30
                // rows.
                for (float y = 50; y < (HeightofBar + yAxisThikness); y += heightForEachValue)
                {
                    if (index <= 360)
                    {
                        if (index % 30 == 0)
                        {
                            // The end x is 100 + 60 * widthForEachValue, the right edge of the
                            // plot.
                            canvas.DrawLine(100, y, info.Width - (borderWidth - 100), y, squareRectPaint);
                            canvas.DrawText((180 - index).ToString(), 30, y, textPaint);
                        }
                    }
                    index = index + 1;
                }
                //labels
                var labelPaint = new SKPaint
                {
                    Style = SKPaintStyle.Fill,
                    Color = Util.GetColor("DefaultTextColor").ToSKColor(),
                    TextSize = 25,
                    Typeface = _sKTypeface,
                    StrokeWidth =8
                };
                canvas.DrawText("Sec", info.Width - 50, info.Height - 40, labelPaint);
                canvas.DrawText("º", 80, 30, labelPaint);

                //Draw X Y Axis
                SKPoint startPOint = new SKPoint(100, HeightofBar);
                var yPath = new SKPath();
                yPath.MoveTo(startPOint);
                yPath.LineTo(100, 50);
                canvas.DrawPath(yPath, paint);
                var xPath = new SKPath();
                xPath.MoveTo(startPOint);
                xPath.LineTo(info.Width - (borderWidth - 100), HeightofBar);
                canvas.DrawPath(xPath, paint);
                IsFirstEntry = true;
                var newXPath = new SKPath();
                // Indexing 0 relies on the count check at the top; it is the oldest point, so the
                // path starts at the left of the data.
                var startPoint = GraphPoints[0];
                newXPath.MoveTo(startPoint.XValue * widthForEachValue + 100, (180 - startPoint.YValue) * heightForEachValue + 50);


                // ToList gives the loop its own copy of the points. The path is stroked after
                // every appended point, so the last pass draws the whole line, with y mapped by
                // the same 180 - value rule as the bands.
                foreach (var item in GraphPoints.ToList()) // this has to be the point we draw in graph, its always changing
                {
                    if (item != null)
                    {
                        squareRectPaint.Color = Util.GetColor("DefaultTextColor").ToSKColor(); //line on graph
                        squareRectPaint.StrokeWidth = 2;
                        squareRectPaint.Style = SKPaintStyle.Stroke;
                        squareRectPaint.StrokeJoin = SKStrokeJoin.Round;
                        squareRectPaint.IsAntialias = true;
                        // here map  these value to graph view size
                        float newY = 0;
                        newY = 180 - item.YValue;
                        newXPath.LineTo(item.XValue * widthForEachValue + 100, newY * heightForEachValue + 50);
                        canvas.DrawPath(newXPath, squareRectPaint);
                    }
                }
                // Releases the native Skia objects created for this paint.
                paint.Dispose();
                squareRectPaint.Dispose();
                textPaint.Dispose();
                labelPaint.Dispose();
                yPath.Dispose();
                xPath.Dispose();
                newXPath.Dispose();


            }
        }

        /// <summary>
        /// Maps an angle to its row offset from the top of the plot: 0 for 180 and 360 for -180.
        /// Angles above 180 wrap to angle - 360, so 200 gives row 340, the same row as -160.
        /// </summary>
        private float GetCordinateForAngle(float angle)
        {
            if (angle > 180)
            {
                return 540 - angle;
            }
            else
            {
                return 180 - angle;
            }
        }

        private void InvalidateGraph()
        {
            sKCanvasViewGraph.InvalidateSurface();
        }
    }
    public partial class CockpitProcessValuePage
    {
        /// <summary>
        /// Data holder for one parameter on the cockpit page: display text and colors, the command
        /// used to read it, the section index, visibility flags, and optional high and low limits
        /// in both number and string form.
        /// </summary>
        public class ProcessParameterModel
        {
            public string ParameterName { set; get; }

            public string ParameterStatus { get; set; }
            public string ParameterValue { get; set; }
            public Color ParameterColor { get; set; }

            public Color StackBackgroundColor { get; set; }

            public ConfigurationCommand<SingleValueCommandType<int>> Command { set; get; }
            public int IndexForSSC { get; set; }
            public int CommandId { set; get; }

            public bool IsVisible { get; set; }

            public bool GetFromSensor { get; set; }

            public bool HasDashedLine { get; set; }

            public bool ShowInOutputConfig { set; get; }
            public string ParameterId { get; set; }
            public string SecondParameterValue { get; set; }
            public bool IsSecondValue { get; set; }

            /// <summary>
            /// Nullable, so a limit that is not set stays distinct from 0.
            /// </summary>
            public double? HighValue { get; set; }
            public double? LowValue { get; set; }
            public string HighValueString { get; set; }
            public string LowValueString { get; set; }

            public string LowValueParameterId { get; set; }
            public string SPFHValue { get; set; }

            public string RPFLValue { get; set; }
            public string OutValue { get; set; }
            public bool IsOut2Value { get; set; }
        }
    }
}

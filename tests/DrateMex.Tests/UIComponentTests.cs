using System;
using System.Globalization;
using System.Linq;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using UIComponent;
using UIComponent.Shared;
using UIComponent.Shared.Common;
using UIComponent.Shared.MVQ;
using UIComponent.Shared.TCC;
using UIComponent.Shared.TN;
using Xamarin.Forms;
using Xunit;
using Headless = Xamarin.Forms.Platform.Headless;

namespace DrateMex.Tests
{
  // 010: graphs drawn through the SkiaSharp.Views.Forms stand-in, controls and their popups.
  public class UIComponentTests
  {
    public UIComponentTests()
    {
      Headless.Forms.Init();
      var app = new Application();
      app.Resources["DefaultTextColor"] = Color.Red;
      app.Resources["GraphAxisColor"] = Color.Blue;
      app.Resources["GraphScaleValuesTextColor"] = Color.Lime;
      app.Resources["ButtonTextColor"] = Color.Lime;
      PopupNavigation.Instance.PopAllAsync();
    }

    static void Tap(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(view);

    [Fact]
    public void TNWindowOutputGraphFillsTheBandBetweenSwitchAndResetPoint()
    {
      // Limits 0..100 on a 600x450 pixel surface: 3.5 px per unit below a 50 px top margin.
      var graph = new zennetraTNOutputGraph { XAxisHighLimit = 100, XAxisLowLimit = 0, OU2Value = 5, SetPointValue = 80, ResetPointValue = 60 };
      graph.Layout(new Rectangle(0, 0, 600 / Device.Info.ScalingFactor, 450 / Device.Info.ScalingFactor));

      using (var bitmap = SKBitmap.FromImage(graph.Snapshot()))
      {
        var fill = SKColor.Parse("#A343CA");
        var bandRows = Enumerable.Range(0, 450).Where(y => bitmap.GetPixel(130, y) == fill).ToList();
        Assert.InRange(bandRows.First(), 119, 123);   // switch point 80: (100 - 80) * 3.5 + 50 = 120
        Assert.InRange(bandRows.Last(), 187, 191);    // reset point 60: (100 - 60) * 3.5 + 50 = 190
        var handle = SKColor.Parse("#9B9B9B");
        Assert.Equal(handle, bitmap.GetPixel(567, 120));
        Assert.Equal(handle, bitmap.GetPixel(567, 190));
        Assert.NotEqual(handle, bitmap.GetPixel(567, 155));
      }
    }

    [Fact]
    public void TNOutputGraphMultipliesTheAEPAndASPLimitsOnceWhenItPaints()
    {
      // AEP 20 and ASP 5 with a multiplier of 10: the graph's limits are 200 and 50 after a paint.
      var graph = new zennetraTNOutputGraph { AEPXAxisHighLimit = 20, ASPXAxisLowLimit = 5, Multiplier = 10 };
      graph.Layout(new Rectangle(0, 0, 600 / Device.Info.ScalingFactor, 450 / Device.Info.ScalingFactor));

      graph.Snapshot();

      Assert.Equal(200, graph.XAxisHighLimit);
      Assert.Equal(50, graph.XAxisLowLimit);
    }

    [Fact]
    public void TCCProcessValueGraphTakesOut2AsTheCurrentOutputNotAsAPoint()
    {
      // Current unit 0: OUT 2 "0A" is the current on, "10" off. AEP 80 of 100 on a 600x450 pixel surface: its dashed line in row 120.
      zennetraGraphBase.GraphPoints.Clear();
      var graph = new zennetraTCCProcessValueGraph { AEPHighLimit = 100, AEPValue = 80, ASPValue = 20 };
      graph.Layout(new Rectangle(0, 0, 600 / Device.Info.ScalingFactor, 450 / Device.Info.ScalingFactor));
      Func<int> aepLinePixels = () =>
      {
        using (var bitmap = SKBitmap.FromImage(graph.Snapshot()))
          return Enumerable.Range(100, 450).Count(x => bitmap.GetPixel(x, 120) == Color.Red.ToSKColor());
      };

      graph.Ou2Value = "0A";
      Assert.NotEqual(0, aepLinePixels());
      graph.Ou2Value = "10";

      Assert.Equal(0, aepLinePixels());
      Assert.Empty(zennetraGraphBase.GraphPoints);
    }

    [Fact]
    public void GenericTextParameterOpensEntryPopupThatRejectsTooLongTextWithTheResourceError()
    {
      zennetraResourcesManager.zennetraResourceId = "DrateMex.Tests.UIComponentStrings";
      var control = new zennetraGenericParameterControl { zennetraControlType = ControlType.Entry, zennetraMinText = "1", zennetraMaxText = "8", zennetraEntryText = "pump" };

      Tap((View)control.Content);

      var popup = Assert.IsType<zennetraEntryPopUp>(PopupNavigation.Instance.PopupStack.Last());
      var input = popup.FindByName<zennetraEntryParameterControl>("InputValue");
      Assert.Equal("pump", input.FindByName<Entry>("InputValue").Text);
      input.FindByName<Entry>("InputValue").Text = "pump station 7";
      Tap((View)popup.FindByName<Label>("PosLabelControl").Parent);

      var validation = input.FindByName<Label>("ValidationLabel");
      Assert.True(validation.IsVisible);
      Assert.Equal("The value is out of range.", validation.Text);
      Assert.Same(popup, PopupNavigation.Instance.PopupStack.Last());
      Assert.Equal("pump", control.zennetraEntryText);
    }

    [Fact]
    public void PickerParameterControlRecordsTheItemPickedInItsDialogOnDone()
    {
      Application.Current.Resources["SelectedButtonBackgroundColor"] = Color.Gray;
      var items = new[] { new ModelForPicker { Key = "1", Value = "Red" }, new ModelForPicker { Key = "2", Value = "Blue" } };
      var control = new zennetraPickerParameterControl { zennetraItemSource = items.Cast<object>().ToList() };

      Tap((View)control.Content);
      var dialog = Assert.IsType<zennetraDialogPopUp>(PopupNavigation.Instance.PopupStack.Last());
      dialog.FindByName<CollectionView>("BindableCollectionList").SelectedItem = dialog.CustomListItemSource[1];
      Tap((View)dialog.FindByName<Label>("PosLabelControl").Parent);

      Assert.Equal("2", control.zennetraSelectedActualItem);
      Assert.DoesNotContain(dialog, PopupNavigation.Instance.PopupStack);
    }

    class SSCParameter
    {
      public string NewValue { get; set; }
    }

    // A pixel of the dial: degrees clockwise from 12 o'clock, pixels from the centre of the surface.
    static SKPoint Dial(SKCanvasView chart, double degrees, double distance)
    {
      var centre = (int)Math.Round(chart.Width * Device.Info.ScalingFactor) / 2;
      return new SKPoint((float)(centre + distance * Math.Sin(degrees * Math.PI / 180)), (float)(centre - distance * Math.Cos(degrees * Math.PI / 180)));
    }

    static SKColor DialPixel(zennetraPieChartView chart, double degrees)
    {
      using (var bitmap = SKBitmap.FromImage(chart.Snapshot()))
      {
        var p = Dial(chart, degrees, 400);
        return bitmap.GetPixel((int)p.X, (int)p.Y);
      }
    }

    [Fact]
    public void MVQPieChartDrawsItsArcsAndItsDraggedPointerReachesTheBoundValue()
    {
      var open = new SSCParameter { NewValue = "90" };
      var chart = new zennetraPieChartView { BindingContext = open, OpenTolerance = 10, OpenColor = "1", CloseAngle = 180, CloseTolerance = 10, CloseColor = "2", SeatAngle = -90, SeatTolerance = 5, SeatColor = "4" };
      chart.SetBinding(zennetraSimplePieChartView.OpenAngleProperty, nameof(SSCParameter.NewValue));
      chart.CurrentSelectedArc = "V_SSC1-Param";
      chart.Layout(new Rectangle(0, 0, chart.WidthRequest, chart.HeightRequest));

      var selectedOpen = SKColor.Parse("#468CC7");
      Assert.Equal(selectedOpen, DialPixel(chart, 95));
      Assert.Equal(SKColor.Parse("#97FF66"), DialPixel(chart, 185));
      Assert.Equal(SKColor.Parse("#DF2A29"), DialPixel(chart, 272));
      Assert.NotEqual(selectedOpen, DialPixel(chart, 125));

      chart.SendTouch(new SKTouchEventArgs(SKTouchAction.Pressed, Dial(chart, 90, 588)));
      chart.SendTouch(new SKTouchEventArgs(SKTouchAction.Moved, Dial(chart, 120, 588)));
      chart.SendTouch(new SKTouchEventArgs(SKTouchAction.Released, Dial(chart, 120, 588)));

      Assert.Equal(120, double.Parse(open.NewValue, CultureInfo.InvariantCulture), 1);
      Assert.Equal(selectedOpen, DialPixel(chart, 125));
    }
  }
}

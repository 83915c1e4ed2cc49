using System.Linq;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using UIComponent;
using UIComponent.Shared;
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
      // Limits 0..100 on a 600x450 surface: 3.5 px per unit below a 50 px top margin.
      var graph = new zennetraTNOutputGraph { XAxisHighLimit = 100, XAxisLowLimit = 0, OU2Value = 5, SetPointValue = 80, ResetPointValue = 60 };
      graph.Layout(new Rectangle(0, 0, 600, 450));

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
  }
}

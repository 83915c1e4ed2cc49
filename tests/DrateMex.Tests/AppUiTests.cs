using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Converters;
using DrateMex.Extensions;
using DrateMex.Models;
using Xamarin.Forms;
using Xunit;

namespace DrateMex.Tests
{
  // 005: the converters the event lists and the parameter pages bind through.
  public class ConverterTests
  {
    static object Convert(IValueConverter converter, object value, object parameter = null) =>
      converter.Convert(value, typeof(object), parameter, CultureInfo.InvariantCulture);

    [Fact]
    public void EventStateGivesItsIconAndTextAndReservedGivesNone()
    {
      Assert.Equal("error.png", ((FileImageSource)Convert(new EventStateToIconConverter(), EventState.Error)).File);
      Assert.Equal("warning.png", ((FileImageSource)Convert(new EventStateToIconConverter(), EventState.Warning)).File);
      Assert.Null(Convert(new EventStateToIconConverter(), EventState.Reserved));
      Assert.Equal("Notification", Convert(new EventStateConverter(), EventState.Notification));
      Assert.Equal(string.Empty, Convert(new EventStateConverter(), EventState.Reserved));
    }

    [Fact]
    public void EventCodeFromTheLedgerOrTheIoddIsShownAsFourHexDigits()
    {
      Assert.Equal("0x8CA0", Convert(new EventCodeConverter(), "0x8ca0"));
      Assert.Equal("0x8CA0", Convert(new EventCodeConverter(), 36000u));
      Assert.Equal("0x0600", Convert(new EventCodeConverter(), "0x600"));
    }

    [Fact]
    public void InvertedBoolAndRadioImageFollowTheFlag()
    {
      Assert.Equal(false, Convert(new InvertedBooleanConverter(), true));
      Assert.Equal(true, Convert(new InvertedBooleanConverter(), false));
      Assert.Equal(BoolToRadioImageConverter.SelectedImage, ((FileImageSource)Convert(new BoolToRadioImageConverter(), true)).File);
      Assert.Equal(BoolToRadioImageConverter.UnselectedImage, ((FileImageSource)Convert(new BoolToRadioImageConverter(), false)).File);
    }
  }

  // 005: texts of the markup extension and taps of the slide menu.
  public class AppUiTests
  {
    [Fact]
    public void TranslateGivesTheTextOfItsKeyInTheUiCultureAndTheKeyWhenThereIsNone()
    {
      var culture = CultureInfo.CurrentUICulture;
      try
      {
        CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
        Assert.Equal("Cancel", new TranslateExtension { CurrentCulture = "CmnDlgCancel" }.ProvideValue(null));
        Assert.Equal("NoSuchKey", new TranslateExtension { CurrentCulture = "NoSuchKey" }.ProvideValue(null));
      }
      finally
      {
        CultureInfo.CurrentUICulture = culture;
      }
    }

    internal static void Tap(View root, string automationId)
    {
      var view = Descendants(root).First(x => x.AutomationId == automationId);
      var tap = (TapGestureRecognizer)view.GestureRecognizers.Single();
      tap.Command.Execute(tap.CommandParameter);
    }

    static IEnumerable<View> Descendants(View view)
    {
      yield return view;
      var children = view is Layout<View> layout ? layout.Children : view is ContentView content && content.Content != null ? new[] { content.Content } : view is ScrollView scroll && scroll.Content != null ? new[] { scroll.Content } : Enumerable.Empty<View>();
      foreach (var child in children.SelectMany(Descendants))
      {
        yield return child;
      }
    }

    [Fact]
    public void TappedMenuAndSubMenuAreReportedWithTheirKeyAndPage()
    {
      var menu = new HamburgerSlideMenu();
      menu.InflateMenu(menu.GetMenuSource("other", 7), 7);
      var tapped = new List<EventArgs>();
      menu.MenuTapped += (sender, e) => tapped.Add(e);
      menu.SubMenuTapped += (sender, e) => tapped.Add(e);

      Tap(menu, HamburgerSlideMenu.DeviceInfo);
      Tap(menu, HamburgerSlideMenu.Cockpit + "/1");

      Assert.Equal(HamburgerSlideMenu.DeviceInfo, ((HamburgerEventArgs<string>)tapped[0]).EventValue);
      Assert.Equal(1, ((HamburgerEventArgs<KeyValuePair<string, int>>)tapped[1]).EventValue.Value);
    }
  }
}

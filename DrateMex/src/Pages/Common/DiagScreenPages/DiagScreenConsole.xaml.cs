/*
 * Shows Bluetooth traffic as a scrolling list of labels on a diagnostics console page. The
 * constructor makes this page the target of the static request-logging hook, calls any earlier
 * page's unsubscribe callback before putting its own in that slot, and subscribes to incoming
 * data. Received bytes are decoded one character per byte and checked as JSON, then shown in green
 * if they parse or orange-red if not. Outgoing requests are serialized and shown in yellow-green.
 * Once the list passes 1500 entries it is swapped for an empty one, and a button toggles
 * auto-scroll.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.CrossBluetooth;
using Plugin.CrossBluetooth.Shared.Classes.Models;
using PlugCommandApi.Classes.Models.IoTCore;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Classes.Models.IoTCore.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages.Common.DiagScreenPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiagScreenConsole : BaseContentPage
    {
        private StackLayout mainstack;
        private bool shouldStopScroll = false;
        /// <summary>
        /// ISO-8859-1 maps every byte value 0–255 to exactly one character, so any payload can be
        /// decoded.
        /// </summary>
        Encoding _extendedAsciiEncoding = Encoding.GetEncoding("iso-8859-1");
        public DiagScreenConsole()
        {
            InitializeComponent();
            BaseContentPage.LogRequestToConsole = LogSendRequestToConsole;
            // Invoking the stored callback first detaches an earlier console's handler, so only
            // this page stays subscribed to DataReceived.
            BaseContentPage.ClearBluetoothEvent?.Invoke();
            BaseContentPage.ClearBluetoothEvent = ClearBluetoothEventSub;
            CrossBluetooth.DataReceived += CrossBluetooth_DataReceived;
            mainstack = null;
            this.mainstack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };
            scrollviewer.Content = this.mainstack;
        }

        /// <summary>
        /// Stored in ClearBluetoothEvent; the next console page calls it to remove this page's
        /// subscription.
        /// </summary>
        void ClearBluetoothEventSub()
        {
            CrossBluetooth.DataReceived -= CrossBluetooth_DataReceived;
        }
        private void CrossBluetooth_DataReceived(object sender, ApiResponse<byte[]> e)
        {
            // A null event or payload gives an empty string, which fails the JSON parse below and
            // lands in the orange-red branch.
            string responseString = DecodeJson(e?.Data != null ? new List<byte>(e.Data) : null);
            try
            {
                // The old list is discarded rather than trimmed. Once it holds 1501 labels, the
                // next message becomes the first child of a new, empty stack.
                if (mainstack != null && this.mainstack.Children.Count > 1500)
                {
                    mainstack = null;
                    this.mainstack = new StackLayout
                    {
                        Orientation = StackOrientation.Vertical,
                        HorizontalOptions = LayoutOptions.CenterAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                    };
                    // Captured in a local so the main-thread assignment uses this exact instance,
                    // even if mainstack is replaced again before the lambda runs.
                    var freshStack = this.mainstack;
                    Device.BeginInvokeOnMainThread(() => scrollviewer.Content = freshStack);
                }
                // The parsed object is not used; the parse only decides the color, because a
                // failure jumps to the catch block.
                JObject o1 = JObject.Parse(responseString);
                var lbl = new Label
                {
                    Text = responseString,
                    TextColor = Color.Green,
                    FontSize = 20,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 0, 0, 15)
                };
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (mainstack != null)
                    {
                        this.mainstack.Children.Add(lbl);
                    }
                    if (!shouldStopScroll)
                    {
                        // Runs only while auto-scroll is enabled; it scrolls to the label just
                        // added.
                        this.scrollviewer.ScrollToAsync(0, lbl.Y, true);
                    }
                });

            }
            catch (Exception ex)
            {
                var lbl = new Label
                {
                    Text = responseString,
                    TextColor = Color.OrangeRed,
                    FontSize = 20,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(0, 0, 0, 15)
                };
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (mainstack != null)
                    {
                        this.mainstack.Children.Add(lbl);
                    }
                    if (!shouldStopScroll)
                    {
                        this.scrollviewer.ScrollToAsync(0, lbl.Y, true);
                    }
                });
            }
        }
        /// <summary>
        /// Reached through BaseContentPage.LogRequestToConsole. Unlike the receive handler, it
        /// changes the layout on the calling thread without marshalling to the main thread.
        /// </summary>
        private void LogSendRequestToConsole(IoTCoreRequest request)
        {
            string responseString = JsonConvert.SerializeObject(request);
            var lbl = new Label
            {
                Text = responseString,
                TextColor = Color.YellowGreen,
                FontSize = 20,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 0, 15)
            };
            if (mainstack != null)
            {
                this.mainstack.Children.Add(lbl);
            }
            if (!shouldStopScroll)
            {
                this.scrollviewer.ScrollToAsync(0, lbl.Y, true);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        /// <summary>
        /// Appends one decoded character per byte. For example, bytes 0x7B 0x7D give "{}". Null or
        /// empty input, or any exception, returns string.Empty.
        /// </summary>
        internal string DecodeJson(List<byte> responseBytes)
        {
            try
            {
                if (responseBytes != null && responseBytes.Any())
                {
                    int i = 0;
                    string byteString = "";
                    foreach (var b in responseBytes)
                    {
                        i++;
                        byteString += _extendedAsciiEncoding.GetString(new[] { b }, 0, 1);
                    }
                    return byteString;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return string.Empty;
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Each click flips the flag, and the button text names what the next click will do.
            shouldStopScroll = !shouldStopScroll;
            if (shouldStopScroll)
            {
                this.scrollButton.Text = "Start auto scroll";
            }
            else
            {
                this.scrollButton.Text = "Stop auto scroll";
            }
        }
    }
}

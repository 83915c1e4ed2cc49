/*
 * Builds a diagnostic page in code and sends IoT Core requests to an IO-Link master when its
 * buttons are pressed. OnAppearing creates a fresh vertical stack. Each Add...UI method appends
 * one section to it and wires that section's button to a handler, and only then is the stack shown
 * in the scrollviewer. Pickers and entries send nothing themselves: their change handlers copy the
 * current text into the Selected... fields, and the click handlers read those fields later to
 * build a request URL and payload. Each handler sends its IoTCoreRequest and then passes it to
 * LogRequestToConsole, with port ranges taken from SelectedPorts and SelectedMultiPort.
 */
using System;
using System.Collections.Generic;
using DrateMex.Controls;
using PlugCommandApi.Classes;
using PlugCommandApi.Classes.Models.IoTCore;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using System.Linq;

namespace DrateMex.Pages.Common.DiagScreenPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiagScreenRequests : BaseContentPage
    {
        /// <summary>
        /// Root container for every section. It is replaced on each OnAppearing, so the Add...UI
        /// methods must run only after it has been assigned there.
        /// </summary>
        private StackLayout mainStack;
        /// <summary>
        /// Port for the acyclic write, kept as text because it is spliced straight into the request
        /// URL. It starts at "1", the picker's first item, so a write works before the picker is
        /// touched.
        /// </summary>
        private string SelectedPortForWrite = "1";
        /// <summary>
        /// Index, subindex and data for the write stay null until their entries are typed into.
        /// WriteAcyclicData treats a null index or subindex as 0.
        /// </summary>
        private string SelectedIndexForWrite;
        private string SelectedSubIndexForWrite;
        private string SelectedDataForWrite;
        /// <summary>
        /// The read starts at index 1, subindex 0 on port 1, so pressing Read without typing
        /// anything still sends a request that parses.
        /// </summary>
        private string SelectedIndexForRead = "1";
        private string SelectedSubIndexForRead = "0";
        private string SelectedPortForRead = "1";


        /// <summary>
        /// Ports for the single-port PD_out and PD_in subscriptions, held as picker text and
        /// compared with SelectedMultiPort as strings.
        /// </summary>
        private string selectedPortPdout = "1";
        private string selectedPortPdin = "1";


        public DiagScreenRequests()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each appearance builds a new stack, so earlier controls and their handlers go away
            // with the old content. The Selected... fields are not reset here and keep whatever
            // was last chosen.
            mainStack = new StackLayout { Orientation = StackOrientation.Vertical };


            // The call order below is the top-to-bottom order of the sections on screen, because
            // each method appends to mainStack.
            AddMasterIdentificationRequestUI();
            AddPortsDetailsRequestsUI();

            AddSubscriptionToPdinEventUI();
            AddSubscriptionToPdoutEventUI();

            AddSubscriptionToPdinEventUIForPort();
            AddSubscriptionToPdoutEventUIForPort();

            AddUnSubscribeFromPDINEventUI();
            AddUnSubscribeFromPDOutEventUI();


            AddIolReadAscyclicDataUI();
            AddIolWriteAscyclicDataUI();


            // The new stack replaces the scrollviewer content only after every section has been
            // added to it.
            scrollviewer.Content = mainStack;
        }

        /// <summary>
        /// Builds the acyclic write section as a vertical stack: title, port picker row, index and
        /// subindex row, a separate data entry, the button and a separator, in that order.
        /// </summary>
        void AddIolWriteAscyclicDataUI()
        {
            StackLayout Fetchstack = new StackLayout { Orientation = StackOrientation.Vertical };
            Fetchstack.Margin = new Thickness(0, 20, 0, 20);
            Label PortTagLabel = new Label
            {
                Text = "Write data to Index and SubIndex :",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };


            Picker PortPicker = new Picker
            {
                ItemsSource = new List<int>
                {
                   1, 2,3,4,5,6,7,8
                },

                HeightRequest = 50,
                WidthRequest = 100,
            };
            // The picker's items are ints, so SelectedItem.ToString() yields plain text such as
            // "5", which goes into the URL unchanged.
            PortPicker.SelectedIndexChanged += (sender, args) =>
            {
                Picker p = (Picker)sender;
                SelectedPortForWrite = p.SelectedItem.ToString();
            };

            StackLayout Writestack = new StackLayout { Orientation = StackOrientation.Horizontal };

            Label PortPickerLabel = new Label
            {
                Text = "Select Port",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };

            Writestack.Children.Add(PortPickerLabel);
            Writestack.Children.Add(PortPicker);

            StackLayout ListStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            // MaxLength 3 caps the typed index at three characters. The text is stored raw and
            // parsed only when the button is pressed.
            BorderlessEntry SeletedWriteIndexEntry = new BorderlessEntry
            {
                Placeholder = "Select Index",
                TextColor = (Color)Application.Current.Resources["DefaultTextColor"],
                WidthRequest = 140,
                HeightRequest = 50,
                MaxLength=3
            };
            // TextChanged fires on each edit, so the field always holds the entry's current text
            // rather than a committed value.
            SeletedWriteIndexEntry.TextChanged += (sender, args) =>
            {
                BorderlessEntry entry = (BorderlessEntry)sender;
                SelectedIndexForWrite = entry.Text;
            };

            BorderlessEntry SeletedWriteSubIndexEntry = new BorderlessEntry
            {
                Placeholder = "Select SubIndex",
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = (Color)Application.Current.Resources["DefaultTextColor"],
                WidthRequest = 200,
                HeightRequest = 50,
                MaxLength = 3
            };
            SeletedWriteSubIndexEntry.TextChanged += (sender, args) =>
            {
                BorderlessEntry entry = (BorderlessEntry)sender;
                SelectedSubIndexForWrite = entry.Text;
            };

            var WriteDataEntry = new BorderlessEntry
            {
                Placeholder = "Data",
                Margin = new Thickness(10,0,0,0),
                TextColor = (Color)Application.Current.Resources["DefaultTextColor"],
                WidthRequest = 100,
                HeightRequest = 50
            };
            // The data text is sent exactly as typed, with no parsing or conversion, so it must
            // already be in the form the device accepts.
            WriteDataEntry.TextChanged += (sender, args) =>
            {
                BorderlessEntry entry = (BorderlessEntry)sender;
                SelectedDataForWrite = entry.Text;
            };

            // Only index and subindex share this horizontal row; WriteDataEntry is added to
            // Fetchstack on its own line below it.
            ListStack.Children.Add(SeletedWriteIndexEntry);
            ListStack.Children.Add(SeletedWriteSubIndexEntry);


            GradientButton gradb = new GradientButton { Text = "Write Acyclic Data" };

            BoxView separator = new BoxView
            {
                Style = (Style)Application.Current.Resources["zennetraSeparator"],
                IsVisible = true
            };

            Fetchstack.Children.Add(PortTagLabel);
            Fetchstack.Children.Add(Writestack);
            Fetchstack.Children.Add(ListStack);
            Fetchstack.Children.Add(WriteDataEntry);
            Fetchstack.Children.Add(gradb);
            Fetchstack.Children.Add(separator);

            gradb.Clicked += WriteAcyclicData;

            mainStack.Children.Add(Fetchstack);
        }

        /// <summary>
        /// Validates index and subindex before anything is sent. A null value, from an entry never
        /// touched, becomes "0", but empty or non-numeric text fails TryParse, shows an alert and
        /// returns. Example: port "3", index "16", subindex "0" and data "0A" give
        /// /iolinkmaster/port[3]/iolinkdevice/iolwriteacyclic with payload index 16, subindex 0,
        /// data "0A".
        /// </summary>
        void WriteAcyclicData(object sender, EventArgs e)
        {
            // With ||, the subindex is parsed only if the index parsed, so a single alert covers
            // either failure and both ints are assigned on the success path.
            if (!int.TryParse(SelectedIndexForWrite ?? "0", out int writeIndex) || !int.TryParse(SelectedSubIndexForWrite ?? "0", out int writeSubIndex))
            {
                DisplayAlert("Invalid Input", "Index and SubIndex must be numbers", "OK");
                return;
            }
            // Code 10 is the same value the read request uses. The two requests differ only in the
            // last URL segment and in the extra data field of the payload.
            var iotdataToSend = new IoTCoreRequest
            {
                Code = 10,
                Url = $"/iolinkmaster/port[{SelectedPortForWrite}]/iolinkdevice/iolwriteacyclic",
                CommandId = Util.GetCommandId(),
                Data = new
                {
                    index = writeIndex,
                    subindex = writeSubIndex,
                    data = SelectedDataForWrite
                }
            };
            // The request is logged only after SendCommand has been called for it.
            iotdataToSend.SendCommand(true);
            LogRequestToConsole(iotdataToSend);
        }

        /// <summary>
        /// Builds the acyclic read section with the same layout as the write section, minus the
        /// data entry, and with narrower 70-wide index and subindex entries.
        /// </summary>
        void AddIolReadAscyclicDataUI()
        {
            StackLayout Fetchstack = new StackLayout { Orientation = StackOrientation.Vertical };
            Fetchstack.Margin = new Thickness(0, 20, 0, 20);
           Label PortTagLabel = new Label
            {
                Text = "Fetch data from Index and SubIndex :",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };


            Picker PortPicker = new Picker
            {
                ItemsSource = new List<int>
                {
                   1, 2,3,4,5,6,7,8
                },

                HeightRequest = 50,
                WidthRequest = 100,
            };
            PortPicker.SelectedIndexChanged += (sender, args) =>
            {
                Picker p = (Picker)sender;
                // Only the read port is updated here, so the read and write pickers choose their
                // ports independently.
                SelectedPortForRead = p.SelectedItem.ToString();
            };

            StackLayout ReadStack = new StackLayout { Orientation = StackOrientation.Horizontal };

            Label PortPickerLabel = new Label
            {
                Text = "Select Port",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };

            ReadStack.Children.Add(PortPickerLabel);
            ReadStack.Children.Add(PortPicker);

            StackLayout ListStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            BorderlessEntry SeletedIndexEntry = new BorderlessEntry
            {
                Placeholder = "Select Index",
                TextColor = (Color)Application.Current.Resources["DefaultTextColor"],
                WidthRequest = 70,
                HeightRequest = 50,
                MaxLength = 3
            };
            SeletedIndexEntry.TextChanged += (sender, args) =>
            {
                BorderlessEntry entry = (BorderlessEntry)sender;
                SelectedIndexForRead = entry.Text;
            };

            BorderlessEntry SeletedSubIndexEntry = new BorderlessEntry
            {
                Placeholder = "Select SubIndex",
                Margin = new Thickness(10, 0, 0, 0),
                TextColor = (Color)Application.Current.Resources["DefaultTextColor"],
                WidthRequest = 70,
                HeightRequest = 50,
                MaxLength = 3
            };
            SeletedSubIndexEntry.TextChanged += (sender, args) =>
            {
                BorderlessEntry entry = (BorderlessEntry)sender;
                SelectedSubIndexForRead = entry.Text;
            };


            ListStack.Children.Add(SeletedIndexEntry);
            ListStack.Children.Add(SeletedSubIndexEntry);


            GradientButton gradb = new GradientButton { Text = "Read Acyclic Data" };

            BoxView separator = new BoxView
            {
                Style = (Style)Application.Current.Resources["zennetraSeparator"],
                IsVisible = true
            };

            Fetchstack.Children.Add(PortTagLabel);
            Fetchstack.Children.Add(ReadStack);
            Fetchstack.Children.Add(ListStack);
            Fetchstack.Children.Add(gradb);
            Fetchstack.Children.Add(separator);

            gradb.Clicked += ReadAcyclicData;

            mainStack.Children.Add(Fetchstack);
        }

        /// <summary>
        /// Unlike the write, this has no null fallback, because the fields start as "1" and "0".
        /// Text that is empty or not a number fails to parse and shows the alert instead of
        /// sending. Example: port 2, index 1, subindex 0 give
        /// /iolinkmaster/port[2]/iolinkdevice/iolreadacyclic with payload index 1, subindex 0.
        /// </summary>
        void ReadAcyclicData(object sender, EventArgs e)
        {
            if (!int.TryParse(SelectedIndexForRead, out int readIndex) || !int.TryParse(SelectedSubIndexForRead, out int readSubIndex))
            {
                DisplayAlert("Invalid Input", "Index and SubIndex must be numbers", "OK");
                return;
            }
            var iotdataToSend = new IoTCoreRequest
            {
                Code = 10,
                Url =$"/iolinkmaster/port[{SelectedPortForRead}]/iolinkdevice/iolreadacyclic",
                CommandId = Util.GetCommandId(),
                Data=new
                {
                    index=readIndex,
                    subindex=readSubIndex
                }
            };
            iotdataToSend.SendCommand(true);
            LogRequestToConsole(iotdataToSend);
        }

        /// <summary>
        /// Builds the single-port PD_out subscription section: title, port picker row, button and
        /// separator, all in one horizontal stack.
        /// </summary>
        void AddSubscriptionToPdoutEventUIForPort()
        {
            Label label;
            Button button;
            BoxView boxview;

            Picker PortPicker;


            StackLayout stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            // Each section gets 20 units of space above and below to set it apart from its
            // neighbours.
            stack.Margin = new Thickness(0, 20, 0, 20);

            label = new Label
            {
                Text = "Subscribe PD_out Event For Port :",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };


            PortPicker = new Picker
            {
                ItemsSource = new List<int>
                {
                   1, 2,3,4,5,6,7,8
                },

                HeightRequest = 50,
                WidthRequest = 100,
            };
            PortPicker.SelectedIndexChanged += (sender, args) =>
            {
                Picker p = (Picker)sender;
                selectedPortPdout = p.SelectedItem.ToString();
            };

            StackLayout PStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            Label PortLabel = new Label
            {
                Text = "Select Port",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };

            PStack.Children.Add(PortLabel);
            PStack.Children.Add(PortPicker);

            button = new GradientButton { Text = "Subscribe PD_out Event" };

            boxview = new BoxView
            {
                Style = (Style)Application.Current.Resources["zennetraSeparator"],
                IsVisible = true
            };



            stack.Children.Add(label);
            stack.Children.Add(PStack);
            stack.Children.Add(button);
            stack.Children.Add(boxview);

            button.Clicked += SubscribePDOutPortForPort;

            mainStack.Children.Add(stack);
        }

        /// <summary>
        /// Subscribes to data-changed events for the PD_out of one chosen port. The
        /// SelectedMultiPort check runs before the tag is built, so choosing that port shows an
        /// alert and sends nothing. Example: selectedPortPdout "4" with SelectedMultiPort 2 sends
        /// the list ["/iolinkmaster/port[4]/iolinkdevice/pdout"] under meta "/portspdout".
        /// </summary>
        void SubscribePDOutPortForPort(object sender, EventArgs e)
        {

            IoTCoreRequest iotdataToSend = new IoTCoreRequest();
            iotdataToSend.Url = "/iolinkmaster/iolinklbevent/datachanged/subscribe";
            iotdataToSend.CommandName = "sub_pdout";
            List<string> allpdouttags = new List<string>();
            // This compares strings, so it matches only when SelectedMultiPort's text equals the
            // picker text exactly, such as "2" against "2".
            if (selectedPortPdout == SelectedMultiPort.ToString())
            {
                DisplayAlert("Incorrect Port", "Multi is connected to this port", "Cancle");
                return;
            }
            string stagpdout = $"/iolinkmaster/port[{selectedPortPdout}]/iolinkdevice/pdout";
            allpdouttags.Add(stagpdout);
            // The meta value is the same as in the all-ports PD_out subscription and in
            // UnsubscribeFromPdoutEvent.
            iotdataToSend.Data = new
            {
                meta = "/portspdout",
                list = allpdouttags.ToArray()
            };



            iotdataToSend.SendCommand(true);
            LogRequestToConsole(iotdataToSend);
        }

        /// <summary>
        /// Builds the single-port PD_in subscription section with the same layout as the PD_out
        /// one, bound to selectedPortPdin.
        /// </summary>
        void AddSubscriptionToPdinEventUIForPort()
        {
            Label label;
            Button button;
            BoxView boxview;

            Picker PortPicker;


            StackLayout stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            stack.Margin = new Thickness(0, 20, 0, 20);

            label = new Label
            {
                Text = "Subscribe PD_in Event For Port :",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };


            PortPicker = new Picker
            {
                ItemsSource = new List<int>
                {
                   1, 2,3,4,5,6,7,8
                },

                HeightRequest = 50,
                WidthRequest = 100,
            };
            PortPicker.SelectedIndexChanged += (sender, args) =>
            {
                Picker p = (Picker)sender;
                selectedPortPdin = p.SelectedItem.ToString();
            };

            StackLayout PStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };

            Label PortLabel = new Label
            {
                Text = "Select Port",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };

            PStack.Children.Add(PortLabel);
            PStack.Children.Add(PortPicker);

            button = new GradientButton { Text = "Subscribe PD_in Event" };

            boxview = new BoxView
            {
                Style = (Style)Application.Current.Resources["zennetraSeparator"],
                IsVisible = true
            };

            stack.Children.Add(label);
            stack.Children.Add(PStack);
            stack.Children.Add(button);
            stack.Children.Add(boxview);

            button.Clicked += SubscribePDinPortForPort;

            mainStack.Children.Add(stack);
        }

        /// <summary>
        /// Same flow as the single-port PD_out handler but with the pdin tag, and the payload
        /// carries only the list, with no meta entry. Example: port "1" with SelectedMultiPort 3
        /// sends ["/iolinkmaster/port[1]/iolinkdevice/pdin"].
        /// </summary>
        void SubscribePDinPortForPort(object sender , EventArgs e)
        {
            IoTCoreRequest iotdataToSend = new IoTCoreRequest();
            iotdataToSend.Url = "/iolinkmaster/iolinklbevent/datachanged/subscribe";
            iotdataToSend.CommandName = "sub_pdin";
            List<string> allpdintags = new List<string>();
            if (selectedPortPdin == SelectedMultiPort.ToString())
            {
                DisplayAlert("Incorrect Port", "Multi is connected to this port", "Cancle");
                return;
            }
            string stagpdin = $"/iolinkmaster/port[{selectedPortPdin}]/iolinkdevice/pdin";

            allpdintags.Add(stagpdin);

            iotdataToSend.Data = new
            {

                list = allpdintags.ToArray()
            };



            iotdataToSend.SendCommand(true);
            LogRequestToConsole(iotdataToSend);
        }

        /// <summary>
        /// Builds the PD_out unsubscribe section, which has no input controls, only the title,
        /// button and separator.
        /// </summary>
        void AddUnSubscribeFromPDOutEventUI()
        {
            Label label;
            Button button;
            BoxView boxview;

            StackLayout stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            stack.Margin = new Thickness(0, 20, 0, 20);


            label = new Label
            {
                Text = "Unsubscribe PD_out Event :",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };

            button = new GradientButton { Text = "UnSubscribe PD_out Event" };

            boxview = new BoxView
            {
                Style = (Style)Application.Current.Resources["zennetraSeparator"],
                IsVisible = true
            };

            stack.Children.Add(label);
            stack.Children.Add(button);
            stack.Children.Add(boxview);

            button.Clicked += UnsubscribeFromPdoutEvent;

            mainStack.Children.Add(stack);
        }

        /// <summary>
        /// Sends an unsubscribe to the data-changed URL carrying meta "/portspdout", the same value
        /// the PD_out subscriptions send. No port list is included.
        /// </summary>
        void UnsubscribeFromPdoutEvent(object sender, EventArgs e)
        {
            var iotdataToSend = new IoTCoreRequest()
            {
                Url = "/iolinkmaster/iolinklbevent/datachanged/unsubscribe",
                Data = new
                {
                    meta = "/portspdout"
                }
            };

            iotdataToSend.SendCommand(true);
            LogRequestToConsole(iotdataToSend);
        }

        /// <summary>
        /// Builds the PD_in unsubscribe section, with the same button-only layout as the PD_out
        /// one.
        /// </summary>
        void AddUnSubscribeFromPDINEventUI()
        {
            Label label;
            Button button;
            BoxView boxview;

            StackLayout stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            stack.Margin = new Thickness(0, 20, 0, 20);


            label = new Label
            {
                Text = "Unsubscribe PD_in Event :",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };

            button = new GradientButton { Text = "UnSubscribe PD_in Event" };

            boxview = new BoxView
            {
                Style = (Style)Application.Current.Resources["zennetraSeparator"],
                IsVisible = true
            };

            stack.Children.Add(label);
            stack.Children.Add(button);
            stack.Children.Add(boxview);

            button.Clicked += UnsubscribeFromPdinEvent;

            mainStack.Children.Add(stack);
        }

        /// <summary>
        /// Sends an unsubscribe to the same data-changed URL but sets no Data, unlike the PD_out
        /// unsubscribe.
        /// </summary>
        void UnsubscribeFromPdinEvent(object sender, EventArgs e)
        {
            var iotdataToSend = new IoTCoreRequest()
            {
                Url = "/iolinkmaster/iolinklbevent/datachanged/unsubscribe",
            };

            iotdataToSend.SendCommand(true);
            LogRequestToConsole(iotdataToSend);
        }

        /// <summary>
        /// Builds the all-ports PD_out subscription section; it takes no port input because the
        /// handler derives the ports itself.
        /// </summary>
        void AddSubscriptionToPdoutEventUI()
        {
            Label label;
            Button button;
            BoxView boxview;

            StackLayout stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            stack.Margin = new Thickness(0, 20, 0, 20);


            label = new Label
            {
                Text = "Subscribe To PD_Out Event All Ports :",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };

            button = new GradientButton { Text = "Subscribe PD_Out_Event" };

            boxview = new BoxView
            {
                Style = (Style)Application.Current.Resources["zennetraSeparator"],
                IsVisible = true
            };

            stack.Children.Add(label);
            stack.Children.Add(button);
            stack.Children.Add(boxview);

            button.Clicked += SendPDOutEventRequestForAllPorts;

            mainStack.Children.Add(stack);
        }

        /// <summary>
        /// Builds one pdout tag per port from 1 through SelectedPorts, skips SelectedMultiPort, and
        /// sends them all in a single subscribe request. With SelectedPorts 4 and SelectedMultiPort
        /// 2, the list is port[1], port[3] and port[4]. With SelectedPorts 0 the loop never runs
        /// and an empty list is sent.
        /// </summary>
        void SendPDOutEventRequestForAllPorts(object sender, EventArgs e)
        {
            var iotdataToSend = new IoTCoreRequest();
            iotdataToSend.Url = "/iolinkmaster/iolinklbevent/datachanged/subscribe";
            iotdataToSend.CommandName = "sub_pdout";
            List<string> allpdouttags = new List<string>();
            // All port numbers should be read and stored
            for (int i = 1; i <= SelectedPorts; i++)
            {
                // This compares ints, unlike the string comparison in the single-port handlers.
                if (i != SelectedMultiPort)
                {
                    string stagpdout = $"/iolinkmaster/port[{i}]/iolinkdevice/pdout";
                    allpdouttags.Add(stagpdout);
                }
            }
            iotdataToSend.Data = new
            {
                meta = "/portspdout",
                list = allpdouttags.ToArray()
            };



            iotdataToSend.SendCommand(true);
            LogRequestToConsole(iotdataToSend);
        }

        /// <summary>
        /// Same loop and skip rule as the PD_out version, but with pdin tags and no meta in the
        /// payload. Example: SelectedPorts 8 with SelectedMultiPort 0 never matches, because the
        /// loop starts at 1, so all eight ports are included.
        /// </summary>
        void SendPDINEventRequestForAllPorts(object sender, EventArgs e)
        {
            var iotdataToSend = new IoTCoreRequest();
            iotdataToSend.Url = "/iolinkmaster/iolinklbevent/datachanged/subscribe";
            iotdataToSend.CommandName = "sub_pdin";
            List<string> allpdintags = new List<string>();
            // All port numbers should be read and stored
            for (int i = 1; i <= SelectedPorts; i++)
            {
                if (i != SelectedMultiPort)
                {
                    string stagpdin = $"/iolinkmaster/port[{i}]/iolinkdevice/pdin";

                    allpdintags.Add(stagpdin);
                }
            }

            iotdataToSend.Data = new
            {

                list = allpdintags.ToArray()
            };



            iotdataToSend.SendCommand(true);
            LogRequestToConsole(iotdataToSend);
        }
        /// <summary>
        /// Builds the all-ports PD_in subscription section, whose button runs
        /// SendPDINEventRequestForAllPorts.
        /// </summary>
        void AddSubscriptionToPdinEventUI()
        {
            Label label;
            Button button;
            BoxView boxview;

            StackLayout stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            stack.Margin = new Thickness(0, 20, 0, 20);

            label = new Label
            {
                Text = "Subscribe To PD_IN Event :",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };

            button = new GradientButton { Text = "Subscribe PD_IN_Event" };

            boxview = new BoxView
            {
                Style = (Style)Application.Current.Resources["zennetraSeparator"],
                IsVisible = true
            };

            stack.Children.Add(label);
            stack.Children.Add(button);
            stack.Children.Add(boxview);

            button.Clicked += SendPDINEventRequestForAllPorts;

            mainStack.Children.Add(stack);
        }

        /// <summary>
        /// Builds the port details section, a single button that triggers four multi-get requests.
        /// </summary>
        void AddPortsDetailsRequestsUI()
        {
            Label label;
            Button button;
            BoxView boxview;

            StackLayout stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            stack.Margin = new Thickness(0, 20, 0, 20);

            label = new Label
            {
                Text = "Fetch Port Details :",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };

            button = new GradientButton { Text = "Send Port Detail Requests" };

            boxview = new BoxView
            {
                Style = (Style)Application.Current.Resources["zennetraSeparator"],
                IsVisible = true
            };

            stack.Children.Add(label);
            stack.Children.Add(button);
            stack.Children.Add(boxview);

            button.Clicked += SendPortDetailsRequests;

            mainStack.Children.Add(stack);
        }

        /// <summary>
        /// The click handler only delegates, ignoring its sender and args, so
        /// AddPortsDetailsRequests can also be called without a button event.
        /// </summary>
        void SendPortDetailsRequests(object sender, EventArgs e)
        {
            AddPortsDetailsRequests();
        }

        /// <summary>
        /// Builds four path lists, one entry per port from 1 through SelectedPorts, and sends each
        /// list as its own multi-get request. Unlike the event subscriptions, SelectedMultiPort is
        /// not skipped here. With SelectedPorts 2, vendorids holds the port[1] and port[2] vendorid
        /// paths, and likewise for deviceid, applicationspecifictag and productname.
        /// </summary>
        private void AddPortsDetailsRequests()
        {
            List<string> deviceids = new List<string>();


            List<string> appspecifictag = new List<string>();

            List<string> vendorids = new List<string>();
            List<string> productname = new List<string>();

            // All four paths for a port are added in the same pass, so position k in every list
            // refers to port k+1.
            for (int i = 1; i <= SelectedPorts; i++)
            {
                string deviceidstag = $"/iolinkmaster/port[{i}]/iolinkdevice/deviceid";

                deviceids.Add(deviceidstag);

                string vendoridstag = $"/iolinkmaster/port[{i}]/iolinkdevice/vendorid";

                vendorids.Add(vendoridstag);

                string appspecifictagtag = $"/iolinkmaster/port[{i}]/iolinkdevice/applicationspecifictag";

                appspecifictag.Add(appspecifictagtag);

                string portproductname = $"/iolinkmaster/port[{i}]/iolinkdevice/productname";
                productname.Add(portproductname);
            }


            // Each request gets a fresh CommandId before CreateGetDataMultiRequest is chained.
            // They are sent in order: vendor id, device id, application tag, product name.
            var iotdataToSend1 = new IoTCoreRequest();
            iotdataToSend1.CommandId = Util.GetCommandId();
            iotdataToSend1.CreateGetDataMultiRequest(vendorids)
            .SendCommand(true);


            LogRequestToConsole(iotdataToSend1);

            var iotdataToSend2 = new IoTCoreRequest();
            iotdataToSend2.CommandId = Util.GetCommandId();
            iotdataToSend2.CreateGetDataMultiRequest(deviceids)
            .SendCommand(true);

            LogRequestToConsole(iotdataToSend2);

            var iotdataToSend3 = new IoTCoreRequest();
            iotdataToSend3.CommandId = Util.GetCommandId();
            iotdataToSend3.CreateGetDataMultiRequest(appspecifictag)
            .SendCommand(true);

            LogRequestToConsole(iotdataToSend3);

            var iotdataToSend4 = new IoTCoreRequest();
            iotdataToSend4.CommandId = Util.GetCommandId();
            iotdataToSend4.CreateGetDataMultiRequest(productname)
            .SendCommand(true);

            LogRequestToConsole(iotdataToSend4);
        }

        /// <summary>
        /// Builds the master identification section. Its handler is attached after the stack is
        /// added, which still happens before the page shows it.
        /// </summary>
        void AddMasterIdentificationRequestUI()
        {
            Label label;
            Button button;
            BoxView boxview;

            StackLayout stack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            stack.Margin = new Thickness(0, 20, 0, 20);

            label = new Label
            {
                Text = "Fetch Master AppTag, IpAddress, ProductName :",
                FontSize = 24,
                FontAttributes = FontAttributes.Bold,
                Style = (Style)Application.Current.Resources["zennetraDlgDescLabel"]
            };

            button = new GradientButton { Text = "Send Master Detail Request" };

            boxview = new BoxView
            {
                Style = (Style)Application.Current.Resources["zennetraSeparator"],
                IsVisible = true
            };

            stack.Children.Add(label);
            stack.Children.Add(button);
            stack.Children.Add(boxview);

            mainStack.Children.Add(stack);

            button.Clicked += masterDetailButtonHandler;
        }

        /// <summary>
        /// Sends one multi-get request for three master-level paths. These paths do not depend on
        /// any picker or entry, so nothing is validated before sending.
        /// </summary>
        private void masterDetailButtonHandler(object sender, EventArgs e)
        {
            var iotdataToSend = new IoTCoreRequest();
            iotdataToSend.CommandId = Util.GetCommandId();
            iotdataToSend.CreateGetDataMultiRequest(
                new List<string>
                {
                    "/devicetag/applicationtag",
                    "/deviceinfo/productcode",
                    "/iotsetup/network/ipaddress"
                }
            )
            .SendCommand(true);

            LogRequestToConsole(iotdataToSend);
        }
    }

}

/*
 * Shows identification details for the IO-Link device on the selected port and tracks edits to its
 * tag and date fields. The constructor queues four device reads through QueueProcessor and fills
 * the other labels at once from the IODD parser library. A reactive subscription keeps only
 * responses whose ids are still pending, moves them to the main thread and writes them into
 * labels. When no ids are left pending, the revision text is shown and the subscription is
 * disposed. Text-change handlers compare each entry with the configuration step's current value to
 * color changed fields and to cap input length.
 */
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using DrateMex.Controls;
using DrateMex.Pages;
using DrateMex.Resources.Localization;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Queuing;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static DrateMex.LRDEnums;

namespace DrateMex.POC_Area.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IdentificationPage : ContentView
    {
        /// <summary>
        /// Disposed in HandleObserverResponse once CommandIdsToListen becomes empty.
        /// </summary>
        IDisposable CommandSubscription;
        /// <summary>
        /// Ids of queued commands still awaiting a response; the subscription filter reads it and
        /// the response handler removes ids from it.
        /// </summary>
        List<int> CommandIdsToListen = new List<int>();
        /// <summary>
        /// Built from the product code text and then the firmware code text, giving "P / F" when
        /// they arrive in that order.
        /// </summary>
        string _revisonLabel = "";
        POC_Area.PageModels.ConfigureParameterisationBasePageModel CurrentBindingModel;
        public IdentificationPage(POC_Area.PageModels.ConfigureParameterisationBasePageModel pvrConfigureSSCPageModel)
        {
            InitializeComponent();
            CurrentBindingModel = pvrConfigureSSCPageModel;
            // Sends the device reads and fills code-set labels before the binding model is
            // attached.
            GetValuesFromIODDParser();
            BindingContext = CurrentBindingModel;
            // A null or empty installation date hides the whole date row instead of showing an
            // empty entry.
            if (CurrentBindingModel.InstallationDate == null || CurrentBindingModel.InstallationDate == string.Empty)
            {
                DateGrid.IsVisible = false;
            }
            else
            {
                DateEntry.Text = CurrentBindingModel.InstallationDate;
            }
        }
        /// <summary>
        /// get product name from ioddparserlibaray
        /// </summary>
        private void GetValuesFromIODDParser()
        {
            // The subscription is attached before any command is sent, so the handler is already
            // listening when responses come back.
            AddQueueSubscription();
            CommandIdsToListen.Add(QueueCommand((int)CommandIds.DeviceSerialId, nameof(lblSerialNumber),
                    $"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/serial/getdata"));
            CommandIdsToListen.Add(QueueCommand((int)CommandIds.DeviceVendorNameId, nameof(lblProductName),
                $"/iolinkmaster/port[{App.SelectedPortNumber}]/iolinkdevice/productname/getdata"));
            // An empty url makes QueueCommand build an IO-Link read of index 22 here and index 23
            // next; both results feed the single revision label.
            CommandIdsToListen.Add(QueueCommand((int)CommandIds.ProductCodeDecimalId, nameof(lblRevision), "", 22));
            CommandIdsToListen.Add(QueueCommand((int)CommandIds.FirmwareCodeDecimalId, nameof(lblRevision), "", 23));
            // Initial text from the parsed ids, for example device 1234 and vendor 310 give "1234
            // d (310 d)".
            lblDeviceId.Text = ProcessValueParser.DeviceIDInDecimal + " d (" + ProcessValueParser.VendorIDInDecimal.ToString() + " d)";
            // The IODD lookup uses the current UI culture; a DeviceVendorNameId response arriving
            // later overwrites this text.
            lblProductName.Text = Zalrovia.Linerecorder.IoddParserLibrary.IoddServiceFactory.GetInstance().GetIoddServiceInfo().GetProductName(ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(),"", cmnLocalization.pvrResource.Culture.Name);
            lblProductFamily.Text = Zalrovia.Linerecorder.IoddParserLibrary.IoddServiceFactory.GetInstance().GetIoddServiceInfo().GetDeviceFamily(ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(), cmnLocalization.pvrResource.Culture.Name);
            // Passes the product name set just above, so this call must stay after it.
            lblDeviceDescription.Text = Zalrovia.Linerecorder.IoddParserLibrary.IoddServiceFactory.GetInstance().GetIoddServiceInfo().GetDeviceDescription(ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(), lblProductName.Text, cmnLocalization.pvrResource.Culture.Name);
        }
        private void AddQueueSubscription()
        {
            // Errors and completion are ignored; only successful responses reach the handler.
            var observer = Observer.Create<IoTCommandResponseEventArgs>(result =>
            {
                HandleObserverResponse(result);
            },
            onError: onerror =>
            {
            },
            onCompleted: () =>
            {
            });
            // Responses are filtered against the pending ids when each event fires, then observed
            // on a new thread before being sent to the main thread.
            CommandSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(
                handler => QueueProcessor.Instance.CommandResponseReceived += handler,
                handler => QueueProcessor.Instance.CommandResponseReceived -= handler)
                    .Where(x => CommandIdsToListen.Contains(x.EventArgs.CommandId))
                    .Select(x => x.EventArgs)
                    .ObserveOn(NewThreadScheduler.Default)
                    .Subscribe(observer);
        }
        private void HandleObserverResponse(IoTCommandResponseEventArgs result)
        {
            // Running on the UI thread keeps label writes legal and makes the removal and the
            // count check below happen one response at a time.
            Device.BeginInvokeOnMainThread(() =>
            {
                CommandIdsToListen.Remove(result.CommandId);
                // commandOutput is null when Content is not a JObject or has no "value" entry.
                string commandOutput = (result.Content as JObject)?.Value<string>("value");
                switch ((CommandIds)result.CommandId)
                {
                    case CommandIds.DeviceIdId:
                        lblDeviceId.Text = commandOutput + " d (" + ProcessValueParser.VendorIDInDecimal.ToString() + " d)";
                        break;
                    case CommandIds.DeviceNameId:
                        lblProductName.Text = commandOutput;
                        break;
                    case CommandIds.DeviceSerialId:
                        lblSerialNumber.Text = commandOutput;
                        break;
                    case CommandIds.ProductCodeDecimalId:
                        // The device returns hex text, which is converted to ASCII before it is
                        // appended.
                        _revisonLabel += commandOutput.ConvertHexStringToAsciiString();
                        break;
                    case CommandIds.FirmwareCodeDecimalId:
                        _revisonLabel = _revisonLabel + " / " + commandOutput.ConvertHexStringToAsciiString();
                        break;
                    case CommandIds.DeviceVendorNameId:
                        lblProductName.Text = commandOutput;
                        break;
                    default:
                        break;
                }
                // Runs only once the last pending id has answered: the revision label is
                // published, the event handler is detached and the buffer is cleared for any later
                // run.
                if (CommandIdsToListen.Count == 0)
                {
                    lblRevision.Text = _revisonLabel.ToString();
                    CommandSubscription?.Dispose();
                    _revisonLabel = string.Empty;
                }
            });
        }
        /// <summary>
        /// A non-empty url sends a URL request; otherwise an IO-Link read for the selected port at
        /// index and subIndex is built. Returns the id so the caller can add it to the pending
        /// list.
        /// </summary>
        private int QueueCommand(int commandId, string commandName, string url = "", int index = 0, int subIndex = 0)
        {
            IoTCoreRequest request = new IoTCoreRequest();
            if (!String.IsNullOrEmpty(url))
            {
                request.Url = url;
            }
            else
            {
                // Replaces the request created above, which is not used on this path.
                request = new IoTCoreRequest().CreateIoLinkReadCommand((int)App.SelectedPortNumber, index, subIndex);
            }
            request.CommandId = commandId;
            request.CommandName = commandName;
            request.SendCommand(true);
            return request.CommandId;
        }
        public void OnValueChangeListener(object sender, TextChangedEventArgs eventArgs)
        {
            BorderlessEntry txtEntry = (sender as BorderlessEntry);
            // ClassId picks the parameter; the date entry is only recolored and gets no length
            // check.
            switch (txtEntry.ClassId)
            {
                case "AppSecificTagEntry":
                    AppSecificTagEntryBoxView.BackgroundColor = ReturnCurrentColor(CurrentBindingModel.baseParamClass.ApplicationTag, eventArgs.NewTextValue);
                    ValidateAndShowError(eventArgs, txtEntry, CurrentBindingModel.baseParamClass.ApplicationTag);
                    break;
                case "LocationTagEntry":
                    LocationTagEntryBoxView.BackgroundColor = ReturnCurrentColor(CurrentBindingModel.baseParamClass.LocationTag, eventArgs.NewTextValue);
                    ValidateAndShowError(eventArgs, txtEntry, CurrentBindingModel.baseParamClass.LocationTag);
                    break;
                case "FunctionTagEntry":
                    FunctionTagEntryBoxView.BackgroundColor = ReturnCurrentColor(CurrentBindingModel.baseParamClass.FunctionalTag, eventArgs.NewTextValue);
                    ValidateAndShowError(eventArgs, txtEntry, CurrentBindingModel.baseParamClass.FunctionalTag);
                    break;
                case "DateValueEntry":
                    DateEntryBoxView.BackgroundColor = ReturnCurrentColor(CurrentBindingModel.baseParamClass.InstallationDate, eventArgs.NewTextValue);
                    break;
            }
        }
        private void ValidateAndShowError(TextChangedEventArgs eventArgs, BorderlessEntry currentControl, string uniqueId)
        {
            // The limit comes from Util.GetUpperRange for the parameter; longer text is reverted
            // to the old value, which raises TextChanged again with the shorter text.
            if(currentControl.Text.Length > Util.GetUpperRange(CurrentBindingModel, uniqueId))
            {
                currentControl.Text = eventArgs.OldTextValue;
            }
        }

        private Color ReturnCurrentColor(string uniqueId, string currentValue)
        {
            // The changed color is used only when the step holds a current value and the typed
            // text differs from it; a null current value always gives the default color.
            if (ReturnCommandType(uniqueId).CommandType.CurrentValue != null && ReturnCommandType(uniqueId).CommandType.CurrentValue != currentValue)
            {
                return (Color)Application.Current.Resources["ChangedTextColor"];
            }
            return (Color)Application.Current.Resources["DefaultTextColor"];
        }

        private DrateMex.Classes.ParameterizationConfiguration.ConfigurationCommand<SingleValueCommandType<object>> ReturnCommandType(string uniqueId)
        {
            // Returns the first command in the current configuration step whose device parameter
            // name equals uniqueId, cast to the single-value command type, or null if none
            // matches.
            var convigurationData = (CurrentBindingModel.CurrentConfigurationStep.ConfigurationCommands.Find(x =>
                ((DrateMex.Classes.ParameterizationConfiguration.ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId))
                    as DrateMex.Classes.ParameterizationConfiguration.ConfigurationCommand<SingleValueCommandType<object>>;
            
            return convigurationData;
        }

        private async void ShowError(string text)
        {
            await Navigation.PushPopupAsync(new zennetraPopupPage(new zennetraDialogObject(text)), true);
        }

        private void DateEntry_Focused(object sender, FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Only in the identification wizard does focusing the text entry open the date
                // picker; in other menus focus is dropped, so the date cannot be edited there.
                if (DrateMex.Controls.HamburgerSlideMenu.HamburgerSlideMenu.ParameterizationSelectedMenu == (int)ParameterSelectedMenuForListWizard.IdentificationWizard)
                {
                    InstallationDate.Focus();
                }
                else
                {
                    DateEntry.Unfocus();
                }
            });
        }

        private void InstallationDate_DateSelected(object sender, EventArgs e)
        {
            var eventArgs = e as DateChangedEventArgs;
            // Formats the picked date as zero-padded year-month-day text; setting Text also raises
            // TextChanged, which recolors the date field.
            DateEntry.Text = eventArgs.NewDate.ToString("yyyy-MM-dd");
            // Writes the same text back to the model so the date picked is what gets saved.
            CurrentBindingModel.InstallationDate = DateEntry.Text;
        }
    }
}

/*
 * Builds a list of diagnosis entries from one step of the shared parameter configuration and lets
 * the user reset a device counter. The constructor fills Diagnoses through SetDiagnosisSource. A
 * reset starts from a confirmation popup. ResetCounter shows a wait cursor, subscribes to command
 * responses and then queues a write request. Responses are filtered by the ids in
 * CommandIdsToListen, which is shared under a lock between the sending code and the observer
 * thread. When the last awaited id arrives, the subscription is disposed and the wait popup is
 * hidden.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.POC_Area.Pages;
using Xamarin.Forms;
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;

namespace DrateMex.POC_Area.PageModels
{
    public class CockpitDiagnosisPageModel : DiagnosisBasePageModel
    {
        private bool _showResetButton;

        /// <summary>
        /// Position of the diagnosis step within ConfigurationSteps, read by SetDiagnosisSource.
        /// </summary>
        private const int DIAGNOSIS_STEP_INDEX = 7;

        public bool ShowResetButton
        {
            get => _showResetButton;
            set
            {
                // Skips the notification when the value is unchanged, so bindings refresh only on
                // a real change.
                if (_showResetButton == value)
                    return;

                _showResetButton = value;
                RaisePropertyChanged("ShowResetButton");
            }
        }

        /// <summary>
        /// Id given to the reset request. A response with this id and code 200 clears the chart
        /// data.
        /// </summary>
        private const int RESET_COUNTER_COMMAND = 12;

        /// <summary>
        /// Ids of queued commands whose responses are still awaited. The list is also the lock
        /// object, because the event filter, the sending code and the observer thread all touch it.
        /// </summary>
        private List<int> CommandIdsToListen = new List<int>();
        private System.IDisposable RestoreCommandSubscription;

        public CockpitDiagnosisPageModel(bool showResetCounter) : base()
        {
            GenerateDiagnosesValues();
            ShowResetButton = showResetCounter;
        }

        public void SetDiagnosisSource()
        {
            // A new collection replaces the old one on each call, so a missing or empty
            // configuration leaves an empty list rather than stale entries.
            Diagnoses = new ObservableCollection<Diagnosis>();
            if (ParameterConfigurationSingleton.GetInstance().ConfigurationSteps == null
                || ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Count == 0)
            {
                return;
            }

            List<BaseConfigurationCommand> lrdCommands = ParameterConfigurationSingleton.GetInstance().ConfigurationSteps[DIAGNOSIS_STEP_INDEX].ConfigurationCommands;

            if (lrdCommands != null)
            {
                // The foreach casts each element to this type, so an element of any other type
                // throws InvalidCastException.
                foreach (ConfigurationCommand<SingleValueCommandType<object>> command in lrdCommands)
                {
                    string mdtValue = GetDiagnosisParameterValue(command);
                    string mdtName = GetDiagnosisParameterName(command);
                    int commandId = GetCommandIDForDiagnosisParameter(command, lrdCommands);

                    Diagnoses.Add(GetDiagnosisElement(commandId, mdtName, mdtValue));
                }

                // Raised once after the loop, since the collection instance itself was replaced.
                RaisePropertyChanged(nameof(Diagnoses));
            }
        }

        protected override void GenerateDiagnosesValues() => SetDiagnosisSource();

        protected override string GetDiagnosisParameterName(ConfigurationCommand<SingleValueCommandType<object>> configurationCommand)
        {
            return configurationCommand.CommandType.DeviceParameterDto.Name;
        }

        public Command OnResetCounterClickedCommand => new Command(OnResetCounterClicked);

        private async void OnResetCounterClicked()
        {
            DrateMex.Pages.zennetraDialogObject popupDialog = new DrateMex.Pages.zennetraDialogObject()
            {
                Caption = Resources.Localization.cmnLocalization.pvrResource.DlgResetDiagnosisValue,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = Resources.Localization.cmnLocalization.pvrResource.CmnDlgOK,
                NegButtonText = Resources.Localization.cmnLocalization.pvrResource.CmnDlgCancel
            };
            // The handler runs whenever the popup closes, so ResetCounter itself checks which
            // button was pressed.
            popupDialog.PopupPageClosed += ResetCounter;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new POC_Area.Pages.DialogPopupPage(popupDialog)).ConfigureAwait(true);
        }

        private void ResetCounter(object sender, System.EventArgs e)
        {
            (sender as DrateMex.Pages.zennetraDialogObject).PopupPageClosed -= ResetCounter;

            // Only a positive result starts the reset. Cancelling just detaches the handler.
            if ((sender as DrateMex.Pages.zennetraDialogObject).PosResult == true)
            {
                // The wait cursor is posted to the main thread without being awaited, so
                // subscribing and queuing below go on at once.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ShowWaitCursor();
                });

                // The subscriber must exist before the command is sent, or an early response could
                // be lost.
                AddResetSubscriber();
                QueueResetCommand();
            }
        }

        private void AddResetSubscriber()
        {
            var observer = System.Reactive.Observer.Create<PlugCommandApi.Classes.BTPlug.IoTCommandResponseEventArgs>(
               result =>
               {
                   HandleRestoreCommandResponse(result);
               },
               onerror =>
               {
               },
               () =>
               {
               });

            // Turns the queue's CommandResponseReceived event into a stream, keeps only responses
            // whose id is awaited, and handles them on a new thread. Errors and completion are
            // ignored by the observer.
            RestoreCommandSubscription = System.Reactive.Linq.Observable
                            .FromEventPattern<PlugCommandApi.Classes.BTPlug.IoTCommandResponseEventArgs>(PlugCommandApi.Queuing.QueueProcessor.Instance, "CommandResponseReceived")
                            .Where(x => { lock (CommandIdsToListen) { return CommandIdsToListen.Contains(x.EventArgs.CommandId); } })
                            .Select(x => x.EventArgs)
                            .ObserveOn(System.Reactive.Concurrency.NewThreadScheduler.Default)
                            .Subscribe(observer);
        }

        private void QueueResetCommand()
        {
            string resetCommand = "E4";

            PlugCommandApi.Classes.Models.IoTCore.Request.IoTCoreRequest resetCommandRequest = new PlugCommandApi.Classes.Models.IoTCore.Request.IoTCoreRequest().CreateIoLinkWriteCommand(App.SelectedPortNumber.Value, 2, 0, resetCommand);
            resetCommandRequest.CommandId = RESET_COUNTER_COMMAND;

            // The id is registered before sending, so the filter already accepts a response that
            // arrives immediately.
            lock (CommandIdsToListen)
            {
                CommandIdsToListen.Add(resetCommandRequest.CommandId);
            }

            PlugCommandApi.Classes.Models.IoTCore.GenericExtensions.IoTCoreRequestExtensions.SendCommand(resetCommandRequest, true);
        }

        private void HandleRestoreCommandResponse(PlugCommandApi.Classes.BTPlug.IoTCommandResponseEventArgs result)
        {
            bool allReceived;
            // Removal and the empty check happen under one lock, so only one response can see the
            // list become empty. With the single reset id queued, its first response ends the
            // wait.
            lock (CommandIdsToListen)
            {
                CommandIdsToListen.Remove(result.CommandId);
                allReceived = CommandIdsToListen.Count == 0;
            }

            // Only a successful reset clears the data. Other codes still end the wait below but
            // leave the data unchanged.
            if (result.CommandId == RESET_COUNTER_COMMAND && result.ResponseCode == 200)
            {
                ConfigureSSCPage._ChartData.Clear();
                ParameterizationCarouselPage.OnResetCounterButtonClickedDelegate.Invoke();
            }

            if (allReceived)
            {
                // Disposing stops further responses from reaching this model before the wait popup
                // is hidden on the main thread.
                RestoreCommandSubscription?.Dispose();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await HideWaitPopup();
                });
            }
        }
    }
}

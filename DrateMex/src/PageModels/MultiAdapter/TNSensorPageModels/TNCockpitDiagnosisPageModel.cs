/*
 * Builds the diagnosis list from the commands of the configuration step at index 6 and offers a
 * reset-counter action. Reset asks for confirmation, subscribes to command responses, and only
 * then sends one IO-Link write command tagged with RESET_COUNTER_COMMAND. CommandIdsToListen holds
 * the ids still waiting for a response. It is shared under a lock between the sending thread, the
 * response filter and the handler thread. Once no ids remain, the subscription is disposed and the
 * wait popup is hidden.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using PlugCommandApi.Classes.BTPlug;
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using DrateMex.Classes.ParameterizationConfiguration;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Queuing;
using DrateMex.POC_Area.PageModels;
using DrateMex.POC_Area.Pages;
using DrateMex.PageModels;
using DrateMex.PageModels.MultiAdapter.Common;
using DrateMex.Pages;
using Plugin.CrossLogger;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using DrateMex.Resources.Localization;
using DrateMex.Pages.MultiAdapter.TNSensorPages;

namespace DrateMex.PageModels.MultiAdapter.TNSensorPageModels
{
    public class TNCockpitDiagnosisPageModel : DiagnosisBasePageModel
    {
        private bool _showResetButton;
        /// <summary>
        /// Ids of sent commands still waiting for a response; the response filter passes only
        /// these.
        /// </summary>
        private readonly List<int> CommandIdsToListen = new List<int>();
        /// <summary>
        /// Command id given to the reset request so its response can be told apart from other queue
        /// traffic.
        /// </summary>
        const int RESET_COUNTER_COMMAND = 12;
        /// <summary>
        /// Response subscription from AddResetSubscriber; it is disposed once every awaited id has
        /// answered.
        /// </summary>
        private IDisposable RestoreCommandSubscription;
        public bool ShowResetButton
        {
            get
            {
                return _showResetButton;
            }
            set
            {
                if (_showResetButton == value)
                {
                    return;
                }

                _showResetButton = value;
                base.RaisePropertyChanged("ShowResetButton");
            }
        }

        public TNCockpitDiagnosisPageModel(bool showResetCounter)
        {
            // Failures while building the diagnosis list are logged, so construction still
            // completes.
            try
            {
                GenerateDiagnosesValues();
                this.ShowResetButton = showResetCounter;
            }
            catch (Exception e)
            {
                CrossLogger.Current.Log(e);
            }
        }
        public void SetDiagnosisSource()
        {
            // Starts from an empty collection, so missing configuration steps or commands leave an
            // empty list rather than old entries.
            this.Diagnoses = new ObservableCollection<Diagnosis>();
            if (ParameterConfigurationSingleton.GetInstance().ConfigurationSteps == null ||
                ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Count == 0) return;

            // Diagnosis entries come from the step at index 6 of the configuration steps.
            var configurationCommandsOfDiagnosisStep = ParameterConfigurationSingleton.GetInstance()
                .ConfigurationSteps[6].ConfigurationCommands;
            if (configurationCommandsOfDiagnosisStep == null)
            {
                return;
            }

            foreach (ConfigurationCommand<SingleValueCommandType<object>> configurationCommand in configurationCommandsOfDiagnosisStep)
            {
                var value = GetDiagnosisParameterValue(configurationCommand);
                var name = GetDiagnosisParameterName(configurationCommand);
                // The whole step's command list is passed in together with the current command to
                // find the id.
                var commandID = GetCommandIDForDiagnosisParameter(configurationCommand, configurationCommandsOfDiagnosisStep);
                Diagnoses.Add(GetDiagnosisElement(commandID, name, value));
            }
            // Tells bindings that Diagnoses now refers to a new collection.
            this.RaisePropertyChanged(nameof(Diagnoses));
        }

        protected override void GenerateDiagnosesValues()
        {
            this.SetDiagnosisSource();
        }
        protected override string GetDiagnosisParameterName(ConfigurationCommand<SingleValueCommandType<object>> configurationCommand)
        {
            return configurationCommand.CommandType.DeviceParameterDto.Name;
        }

        public Command OnResetCounterClickedCommand => new Command(OnResetCounterClicked);
        private async void OnResetCounterClicked()
        {
            var obj = new zennetraDialogObject()
            {
                Caption = cmnLocalization.pvrResource.DlgResetDiagnosisValue,
                IsCancelAvailable = true,
                IsEntryAffordable = false,
                PosButtonText = cmnLocalization.pvrResource.CmnDlgOK,
                NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel
            };
            obj.PopupPageClosed += ResetCounter;
            await PopupNavigation.Instance.PushAsync(new DialogPopupPage(obj)).ConfigureAwait(true);
        }
        private void ResetCounter(object sender, EventArgs e)
        {
            (sender as zennetraDialogObject).PopupPageClosed -= ResetCounter;
            // Cancel leaves the counter as it is.
            if (!(sender as zennetraDialogObject).PosResult)
                return;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ShowWaitCursor();
            });
            // The subscription is made before the command is queued, so a fast response cannot
            // arrive while nothing is listening.
            AddResetSubscriber();
            QueueResetCommand();
        }
        private void AddResetSubscriber()
        {
            var observer = Observer.Create<IoTCommandResponseEventArgs>(
                 result => HandleRestoreCommandResponse(result),
                 onerror => { },
                 () => { });
            // Responses are filtered against CommandIdsToListen under its lock and handled on a
            // new thread from NewThreadScheduler; errors and completion are ignored.
            RestoreCommandSubscription =
                    Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                   .Where(x => { lock (CommandIdsToListen) { return CommandIdsToListen.Contains(x.EventArgs.CommandId); } })
                   .Select(x => x.EventArgs).ObserveOn(NewThreadScheduler.Default)
                   .Subscribe(observer);
        }
        private void QueueResetCommand()
        {
            string value = "E4";
            // The write goes to the selected port with the fixed arguments shown. Its id is
            // registered before SendCommand so the filter accepts the reply.
            var request = new IoTCoreRequest().CreateIoLinkWriteCommand(App.SelectedPortNumber.Value, 2, 0, value);
            request.CommandId = RESET_COUNTER_COMMAND;
            lock (CommandIdsToListen)
            {
                CommandIdsToListen.Add(request.CommandId);
            }
            request.SendCommand(true);
        }

        private void HandleRestoreCommandResponse(IoTCommandResponseEventArgs result)
        {
            // Removal and the emptiness check happen under one lock, so no id can be added between
            // them.
            bool allReceived;
            lock (CommandIdsToListen)
            {
                CommandIdsToListen.Remove(result.CommandId);
                allReceived = CommandIdsToListen.Count == 0;
            }
            // Only a 200 response to the reset command triggers the carousel's reset delegate;
            // other codes still count as received. For example, with only id 12 pending, a reply
            // for 12 with code 500 empties the list, skips the delegate and still hides the wait
            // popup.
            if (result.CommandId == RESET_COUNTER_COMMAND && result.ResponseCode == 200)
            {
                ParameterizationCarouselPage.OnResetCounterButtonClickedDelegate.Invoke();
            }

            if (allReceived)
            {
                RestoreCommandSubscription?.Dispose();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await HideWaitPopup();
                });
            }
        }
    }
}

/*
 * Lists diagnosis entries built from the fourth configuration step of the shared parameter
 * configuration and lets the user reset two of them on the device. A reset click shows a wait
 * cursor and subscribes once to the queue processor's response event. It then queues a write and a
 * read request whose IDs go into a locked pending list. Each read response writes the returned
 * value back into the matching configuration command and diagnosis entry. When no IDs remain
 * pending, the page is notified, the subscription is dropped and the wait popup is hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using DrateMex.Resources.Localization;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Queuing;
using Plugin.CrossLogger;
using Xamarin.Forms;

namespace DrateMex.POC_Area.PageModels
{
    public class TCCCockpitDiagnosisPageModel : DiagnosisBasePageModel
    {
        /// <summary>
        /// These IDs let responses be told apart in the filtered stream; the write IDs have no case
        /// in the switch, so their responses only clear themselves from the pending list.
        /// </summary>
        private const int LO_COMMAND_ID = 123;
        private const int HI_COMMAND_ID = 134;
        private const int LO_READ_COMMAND_ID = 142;
        private const int HI_READ_COMMAND_ID = 153;


        /// <summary>
        /// Non-null while a reset waits for responses, so repeated clicks share one subscription;
        /// it is cleared once every pending ID has been answered.
        /// </summary>
        private IDisposable RestoreCommandSubscription;
        /// <summary>
        /// Locked on every access because the UI thread adds IDs while responses are handled on a
        /// new-thread scheduler.
        /// </summary>
        private readonly List<int> CommandIdsToListen = new List<int>();

        public TCCCockpitDiagnosisPageModel()
        {
            // Errors while building the list are logged instead of thrown, so the page model is
            // still created with an empty or partial list.
            try
            {
                GenerateDiagnosesValues();
            }
            catch (Exception e)
            {

                CrossLogger.Current.Log(e);
            }
        }

        public void SetDiagnosisSource()
        {
            // A fresh collection replaces the old one, so a missing configuration leaves the list
            // empty rather than stale.
            Diagnoses = new System.Collections.ObjectModel.ObservableCollection<Diagnosis>();

            if (ParameterConfigurationSingleton.GetInstance().ConfigurationSteps == null ||
                ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Count == 0)
            {
                return;
            }
            //Proceed with resource parameters
            List<BaseConfigurationCommand> configCommands = ParameterConfigurationSingleton.GetInstance().ConfigurationSteps[3]
                                                            .ConfigurationCommands;


            if (configCommands != null)
            {
                // The typed foreach casts every element, so an element of any other type throws
                // InvalidCastException.
                foreach (ConfigurationCommand<SingleValueCommandType<Object>> configCommand in configCommands)
                {

                    string diagnosisValue = GetDiagnosisParameterValue(configCommand);
                    string diagnosisName = GetDiagnosisParameterName(configCommand);
                    int commandId = GetCommandIDForDiagnosisParameter(configCommand, configCommands);
                    // Entries are added in command order, so Diagnoses indices match
                    // configCommands indices; HandleRestoreCommandResponse relies on this for
                    // indices 1 and 2.
                    Diagnoses.Add(GetDiagnosisElement(commandId, diagnosisName, diagnosisValue));
                }
                RaisePropertyChanged(nameof(Diagnoses));
            }
        }

        protected override void GenerateDiagnosesValues()
        {
            SetDiagnosisSource();
        }

        protected override string GetDiagnosisParameterName(ConfigurationCommand<SingleValueCommandType<Object>> configurationCommand)
        {
            var paramName = configurationCommand.CommandType.DeviceParameterDto.Name;
            // Only English and German cultures have a prefix stripped, and only with its trailing
            // space: "Operating hours histogram. X" becomes "X", while a name ending in the bare
            // prefix stays unchanged.
            if (cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName.Equals("en"))
            {
                if (!string.IsNullOrEmpty(paramName))
                {
                    if (paramName.Contains("Operating hours histogram."))
                    {
                        paramName = paramName.Replace("Operating hours histogram. ", "");
                    }
                }
            }
            else if (cmnLocalization.pvrResource.Culture.TwoLetterISOLanguageName.Equals("de"))
            {
                if (!string.IsNullOrEmpty(paramName))
                {
                    if (paramName.Contains("Betriebsstunde Historienspeicher."))
                    {
                        paramName = paramName.Replace("Betriebsstunde Historienspeicher. ", "");
                    }
                }
            }

            return paramName;
        }

        /// <summary>
        /// A new Command is created each time the property is read.
        /// </summary>
        public Command<Diagnosis> OnResetButtonClickedCommand => new Command<Diagnosis>(FireResetCommand);

        private void FireResetCommand(Diagnosis diagnosis)
        {
            // The wait cursor is queued on the main thread and not awaited, so queuing continues
            // at once.
            Device.BeginInvokeOnMainThread(async () => await ShowWaitCursor());

            // Subscribing before any request is sent means an early response cannot arrive
            // unobserved.
            if(RestoreCommandSubscription == null)
            {
                AddResetSubscriber();
            }

            // Entry ID 1 selects the Lo reset and ID 2 the Hi reset; any other ID queues nothing.
            if(diagnosis.CommandId == 1)
            {
                QueueLoCommands();
                return;
            }
            if (diagnosis.CommandId == 2)
            {
                QueueHiCommands();
                return;
            }
        }

        private void AddResetSubscriber()
        {
            // Errors and completion are ignored; only responses are handled.
            IObserver<IoTCommandResponseEventArgs> commandObserver = Observer.Create<IoTCommandResponseEventArgs>(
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


            // The event is bound by its name string; the filter passes only pending IDs, and
            // ObserveOn moves handling to a new thread, which is why UI work inside is marshalled
            // back.
            RestoreCommandSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived").Where(x => { lock (CommandIdsToListen) return CommandIdsToListen.Contains(x.EventArgs.CommandId); })
                                                                                .Select(x => x.EventArgs)
                                                                                .ObserveOn(NewThreadScheduler.Default)
                                                                                .Subscribe(commandObserver);
        }

        private void QueueLoCommands()
        {
            IoTCoreRequest resetLoCommand = new IoTCoreRequest().CreateIoLinkWriteCommand(App.SelectedPortNumber.Value, 2, 0, "A2");
            resetLoCommand.CommandId = LO_COMMAND_ID;
            // Each ID is added before its request is sent, so even a fast response passes the
            // filter.
            lock (CommandIdsToListen) CommandIdsToListen.Add(resetLoCommand.CommandId);

            IoTCoreRequest readDiagValueCommand = new IoTCoreRequest().CreateIoLinkReadCommand(App.SelectedPortNumber.Value, 561, 0);
            readDiagValueCommand.CommandId = LO_READ_COMMAND_ID;
            lock (CommandIdsToListen) CommandIdsToListen.Add(readDiagValueCommand.CommandId);
            // The write is sent before the read.
            resetLoCommand.SendCommand(true);
            readDiagValueCommand.SendCommand(true);
        }

        private void QueueHiCommands()
        {
            // Mirrors the Lo sequence with its own value, read index and IDs; its read result
            // updates entry 2.
            IoTCoreRequest resetH1Command = new IoTCoreRequest().CreateIoLinkWriteCommand(App.SelectedPortNumber.Value, 2, 0, "A3");
            resetH1Command.CommandId = HI_COMMAND_ID;
            lock (CommandIdsToListen) CommandIdsToListen.Add(resetH1Command.CommandId);


            IoTCoreRequest readDiagValueCommand = new IoTCoreRequest().CreateIoLinkReadCommand(App.SelectedPortNumber.Value, 560, 0);
            readDiagValueCommand.CommandId = HI_READ_COMMAND_ID;
            lock (CommandIdsToListen) CommandIdsToListen.Add(readDiagValueCommand.CommandId);
            resetH1Command.SendCommand(true);
            readDiagValueCommand.SendCommand(true);
        }

        private void HandleRestoreCommandResponse(IoTCommandResponseEventArgs result)
        {
            // Removing the ID first lets the count check below include this response.
            lock (CommandIdsToListen) CommandIdsToListen.Remove(result.CommandId);
            // Null when the content is not a JObject or has no "value" entry.
            string diagnosticsValue = (result.Content as JObject)?.Value<string>("value");

            List<BaseConfigurationCommand> configCommands = ParameterConfigurationSingleton.GetInstance().ConfigurationSteps[3]
                                                .ConfigurationCommands;
            switch (result.CommandId)
            {
                case LO_READ_COMMAND_ID:
                    ConfigurationCommand<SingleValueCommandType<Object>> loConfigCommand = (ConfigurationCommand<SingleValueCommandType<Object>>)(object)configCommands[1];
                    // The read text passes through ConvertHexStringToInt, and its ToString result
                    // becomes the device value.
                    loConfigCommand.CommandType.DeviceParameterDto.DeviceParameter.Value = (ExtensionMethodHelper.ConvertHexStringToInt(diagnosticsValue).ToString());
                    // NewValue is aligned with CurrentValue after the device value changes, so the
                    // two agree.
                    loConfigCommand.CommandType.NewValue = loConfigCommand.CommandType.CurrentValue;
                    var loValue = GetDiagnosisParameterValue(loConfigCommand);
                    // Index 1 is valid only because SetDiagnosisSource built Diagnoses in the same
                    // order as configCommands.
                    Diagnoses[1].DiagnosisValue = loValue;
                    break;
                case HI_READ_COMMAND_ID:
                    ConfigurationCommand<SingleValueCommandType<Object>> hiConfigCommand = (ConfigurationCommand<SingleValueCommandType<Object>>)(object)configCommands[2];
                    hiConfigCommand.CommandType.DeviceParameterDto.DeviceParameter.Value = (ExtensionMethodHelper.ConvertHexStringToInt(diagnosticsValue).ToString());
                    hiConfigCommand.CommandType.NewValue = hiConfigCommand.CommandType.CurrentValue;
                    var hiValue = GetDiagnosisParameterValue(hiConfigCommand);
                    Diagnoses[2].DiagnosisValue = hiValue;
                    break;
            }

            bool allReceived;
            // The count is read under the lock because other responses may be removing IDs at the
            // same time.
            lock (CommandIdsToListen) allReceived = CommandIdsToListen.Count == 0;
            if (allReceived)
            {
                RaisePropertyChanged(nameof(Diagnoses));
                // Disposing and nulling lets the next reset click subscribe afresh.
                RestoreCommandSubscription?.Dispose();
                RestoreCommandSubscription = null;
                // The popup is hidden on the main thread because this handler runs on a new-thread
                // scheduler.
                Device.BeginInvokeOnMainThread(async () => await HideWaitPopup());
            }
        }
    }
}

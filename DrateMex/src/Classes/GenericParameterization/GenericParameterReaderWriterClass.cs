/*
 * Reads or writes a batch of device parameters through IoT Core requests. When the device lists
 * the block-parametrization capability, the batch is wrapped in a start and end handshake. A read
 * or write call stores the callback and the DTO list, then either sends a start command and waits
 * for its response, or goes straight to queuing one request per DTO. Responses from
 * QueueProcessor's CommandResponseReceived event are matched by command id, recorded and reported
 * as progress. When no ids remain pending, an end command is sent or completion is reported
 * directly. All state lives in instance fields shared by reads and writes, so one operation is
 * expected to finish or be cancelled before the next starts.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime;
using System.Runtime.CompilerServices;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using Newtonsoft.Json.Linq;
using Plugin.CrossLogger;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Interfaces;
using DrateMex.Models;
using PlugCommandApi.Classes;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Queuing;
using static DrateMex.Classes.GenericParameterization.BlockParameterizationUtil;

namespace DrateMex.Classes.GenericParameterization
{
    public class GenericParameterReaderWriterClass : IGenericParameterReaderWriterClass
    {
        /// <summary>
        /// Counts the requests queued for either a read or a write, and is the denominator in
        /// GetProgress. Start and end commands are not counted.
        /// </summary>
        private int _totalCommandsToWrite;
        private int _completedCommandsCounter;
        /// <summary>
        /// Set by OnError whenever any command fails, whether it is a read, a write or an end
        /// command. The name notwithstanding, it is also set during reads.
        /// </summary>
        private bool _isErrorInWriting;
        /// <summary>
        /// Read responses write HexValue back into these same objects, and the list is then handed
        /// to FinishedReadingParameterValues.
        /// </summary>
        private List<DeviceParameterExchangeDto> _parameterExchangeDtos;
        private const string SUCCESS_RESPONSE_CODE = "200";
        /// <summary>
        /// Set when an end command fails. Completion then reports IsBlockParameterizationError, and
        /// while it is set ParseWriteRequestResponse stops recording per-parameter failures.
        /// </summary>
        private bool _isBlockTransferError;
        private bool _isBlockParameterizationSupported;
        /// <summary>
        /// Only WriteParameterValues sets this. Cleanup resets it to false after every operation.
        /// </summary>
        private bool _ignoreBlockParameterization;
        /// <summary>
        /// Comma-separated names of failed commands, passed to the callback as ErroMessage.
        /// </summary>
        string _errorParameters = string.Empty;

        public IGenericParameterReaderWriter GenericParameterReaderWriter { get; set; }
        /// <summary>
        /// Ids of read or write requests still awaiting a response. Adds and removes lock on the
        /// list itself. Once it is empty, every response has arrived.
        /// </summary>
        private List<int> _commandIdsToListen = new List<int>();
        /// <summary>
        /// Kept apart from _commandIdsToListen so that start and end responses reach
        /// ParseBlockParameterizationCommandResponse and not the read or write parser.
        /// </summary>
        private List<int> _blockParameterizationCommandIds = new List<int>();
        /// <summary>
        /// Holds every Rx subscription from either phase. DisposeObservers disposes and clears them
        /// together.
        /// </summary>
        private List<IDisposable> _subscriptionList = new List<IDisposable>();
        private List<string> _failedCommandIds = new List<string>();

        /// <summary>
        /// Filters responses by the ids in _blockParameterizationCommandIds at the moment each
        /// event fires. Handling moves to a new thread, and stream errors and completion are
        /// ignored. Callers subscribe before sending so that the response cannot arrive unobserved.
        /// </summary>
        private void SubcribeToBlockParametrizationCommands()
        {
            var observer = Observer.Create<IoTCommandResponseEventArgs>(
                (IoTCommandResponseEventArgs result) => { ParseBlockParameterizationCommandResponse(result); },
                (Exception onerror) => { },
                () => { });

            var subscription = Observable
                .FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                .Where(x => _blockParameterizationCommandIds.Contains(x.EventArgs.CommandId)).Select(x => x.EventArgs)
                .ObserveOn(NewThreadScheduler.Default).Subscribe(observer);
            _subscriptionList.Add(subscription);
        }

        private void SendBlockParametrizationCommand(object hexValue, string commandName)
        {
            // Passed as the index argument of GetIotCoreRequest; the port itself comes from
            // App.SelectedPortNumber.
            var portNumber = 2;
            (IoTCoreRequest ioTCoreRequest, int commandId) result =
                GetIotCoreRequest(portNumber, commandName, true, hexValue);
            // The id is registered before SendCommand so that the filter already accepts the
            // response when it comes back.
            _blockParameterizationCommandIds.Add(result.commandId);
            result.ioTCoreRequest.SendCommand(true);
        }

        /// <summary>
        /// Dispatches by the name of the answered command. Start responses begin the per-parameter
        /// phase without looking at their error state. End responses finish the operation.
        /// </summary>
        private void ParseBlockParameterizationCommandResponse(IoTCommandResponseEventArgs responseData)
        {
            _blockParameterizationCommandIds.Remove(responseData.CommandId);
            string strResponseCode = responseData.ResponseCode.ToString();

            switch (responseData.Command.CommandName)
            {
                case READ_START:
                    StartReadingParameters();
                    break;

                case READ_END:
                {
                    // An end command counts as failed only when HasError is set and the code is
                    // not "200". It is then flagged as a block transfer error, so completion
                    // reports IsBlockParameterizationError.
                    if (responseData.HasError)
                    {
                        if (!strResponseCode.Equals(SUCCESS_RESPONSE_CODE))
                        {
                            _isBlockTransferError = true;
                            OnError(responseData.Command.CommandName);
                        }
                    }

                    OnCompletionOfReadingParameters(_isBlockTransferError);
                    break;
                }

                case WRITE_START:
                    StartWritingParameters();
                    break;

                case WRITE_END:
                {
                    if (responseData.HasError)
                    {
                        if (!strResponseCode.Equals(SUCCESS_RESPONSE_CODE))
                        {
                            _isBlockTransferError = true;
                            OnError(responseData.Command.CommandName);
                        }
                    }

                    OnCompletionOfWritingParameters(_isBlockTransferError);
                    break;
                }

                // Sent by CancelRead. Errors are recorded, but all state is then reset without
                // notifying the callback.
                case READ_END_WO_CALLBACK:
                {
                    if (responseData.HasError)
                    {
                        if (!strResponseCode.Equals(SUCCESS_RESPONSE_CODE))
                        {
                            _isBlockTransferError = true;
                            OnError(responseData.Command.CommandName);
                        }
                    }

                    _totalCommandsToWrite = 0;
                    _completedCommandsCounter = 0;
                    DisposeObservers();
                    _isErrorInWriting = false;
                    _isBlockTransferError = false;
                    _errorParameters = string.Empty;
                    _failedCommandIds.Clear();
                    break;
                }
            }
        }
        
        /// <summary>
        /// Same pattern as the block subscription, but filtered by the pending read ids and routed
        /// to ParseReadRequestResponse.
        /// </summary>
        private void SubscribeToReadCommandQueue()
        {
            var observer = Observer.Create<IoTCommandResponseEventArgs>(
                (IoTCommandResponseEventArgs result) => { ParseReadRequestResponse(result); },
                (Exception onerror) => { },
                () => { });
            
            var subscription = Observable
                .FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                .Where(x => _commandIdsToListen.Contains(x.EventArgs.CommandId)).Select(x => x.EventArgs)
                .ObserveOn(NewThreadScheduler.Default).Subscribe(observer);
            _subscriptionList.Add(subscription);
        }

        /// <summary>
        /// This method will read using IOTCore method and marshals data
        /// </summary>
        public void ReadParameterValues(List<DeviceParameterExchangeDto> parameterExchangeDtos,List<string> deviceCapabilities,
            IGenericParameterReaderWriter callback)
        {
            // The callback is stored before the empty check so that the ErrorCode 1 error reaches
            // it. A null or empty list sends nothing.
            GenericParameterReaderWriter = callback;
            _parameterExchangeDtos = parameterExchangeDtos;
            _isBlockParameterizationSupported = DoesDeviceSupportRequestedCapability(deviceCapabilities, BLOCK_PARAMETERIAZATION_KEY);
            if (parameterExchangeDtos != null && parameterExchangeDtos.Count > 0)
            {
                if (_isBlockParameterizationSupported)
                {
                    SubcribeToBlockParametrizationCommands();
                    SendBlockParametrizationCommand(READ_START_HEX_VALUE, READ_START);
                }
                else
                {
                    StartReadingParameters();
                }
            }
            else
            {
                GenericParameterReaderWriter.OnErrorOcurred(new ErrorCodes() { ErrorCode = 1 });
            }
        }

        /// <summary>
        /// Every request is built and its id registered before any is sent. Otherwise an early
        /// response could find _commandIdsToListen empty and complete the read too soon. With 3
        /// DTOs, 3 ids are registered and the total becomes 3, and only then are the sends made.
        /// </summary>
        private void StartReadingParameters()
        {
            SubscribeToReadCommandQueue();
            // Process-value updates are unsubscribed for the duration of the exchange.
            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
            GenericParameterReaderWriter.StartedReadingParameterValues();

            var requests = new List<IoTCoreRequest>();
            foreach (var parameterDto in _parameterExchangeDtos)
            {
                _totalCommandsToWrite++;
                (IoTCoreRequest ioTCoreRequest, int commandId) result = GetIotCoreRequest(parameterDto.ParamIndex, parameterDto.ParamIndex.ToString());
                lock (_commandIdsToListen)
                {
                    _commandIdsToListen.Add(result.commandId);
                }
                Console.WriteLine("=================Total added" + _commandIdsToListen.Count.ToString());
                requests.Add(result.ioTCoreRequest);
            }

            foreach (var request in requests)
            {
                request.SendCommand(true);
            }
        }

        /// <summary>
        /// Clearing the pending ids makes the read filter drop any late responses. With block
        /// framing, an end command under READ_END_WO_CALLBACK resets state when it returns. Without
        /// it, everything is disposed at once. In neither case is the callback informed.
        /// </summary>
        public void CancelRead()
        {
            _commandIdsToListen.Clear();
            QueueProcessor.Instance.ClearCommandQueue();
            if (_isBlockParameterizationSupported)
            {
                SendBlockParametrizationCommand(READ_END_HEX_VALUE, READ_END_WO_CALLBACK);
            }
            else
            {
                DisposeObservers();
            }
        }

        /// <summary>
        /// Removes the answered id first, so the emptiness check below reflects this response. An
        /// exception, such as content that is not JSON, is logged, and the progress update and
        /// completion check for that response are skipped.
        /// </summary>
        private void ParseReadRequestResponse(IoTCommandResponseEventArgs responseData)
        {
            try
            {
                lock (_commandIdsToListen)
                {
                    _commandIdsToListen.Remove(responseData.CommandId);
                }
                // A response with HasError but code "200" is treated as neither a failure nor a
                // value.
                if (responseData.HasError && !responseData.ResponseCode.ToString().Equals(SUCCESS_RESPONSE_CODE))
                {
                    OnError(responseData.Command.CommandName);
                }
                else if (!responseData.HasError && responseData.Content != null)
                {
                    // The value is taken as a string from the "value" key, or is empty if the key
                    // is absent. The DTO is found by converting CommandName back to the ParamIndex
                    // it came from.
                    JObject jsonObject = JObject.Parse(responseData.Content?.ToString());

                    var value = jsonObject["value"] != null ? jsonObject["value"].ToString() : string.Empty;
                    DeviceParameterExchangeDto deviceParameterExchangeDto = _parameterExchangeDtos?.Find(x => x.ParamIndex == int.Parse(responseData.Command.CommandName));
                    if (deviceParameterExchangeDto != null)
                    {
                        deviceParameterExchangeDto.HexValue = value;
                    }
                }

                GenericParameterReaderWriter.OnProgressUpdated(GetProgress());

                // An empty pending list means this was the last response. With block framing the
                // READ_END response then drives completion; otherwise completion happens here.
                if (_commandIdsToListen.Count == 0)
                {
                    if (_isBlockParameterizationSupported)
                    {
                        SendBlockParametrizationCommand(READ_END_HEX_VALUE, READ_END);
                    }
                    else
                    {
                        OnCompletionOfReadingParameters();
                    }
                }
                else
                {
                    CrossLogger.Current.Info($"[GenericParameterReaderWriterClass] {_commandIdsToListen.Count}");
                }
            }
            catch (Exception e)
            {
                CrossLogger.Current.Log(e);
            }
        }

        /// <summary>
        /// Reports in priority order. A block transfer error is reported first, and it carries any
        /// per-parameter failures collected. Next come per-parameter failures, and only then the
        /// results.
        /// </summary>
        private void OnCompletionOfReadingParameters(bool hasBlockParameterizationError = false)
        {
            _totalCommandsToWrite = 0;
            _completedCommandsCounter = 0;
            // Also runs Cleanup, which clears the pending ids and _ignoreBlockParameterization.
            DisposeObservers();

            if (hasBlockParameterizationError)
            {
                GenericParameterReaderWriter.OnErrorOcurred(new ErrorCodes()
                    {ErroMessage = _errorParameters, FailedCommandIds = _failedCommandIds, IsBlockParameterizationError = true});
                _isErrorInWriting = false;
                _isBlockTransferError = false;
                _errorParameters = string.Empty;
                _failedCommandIds.Clear();
            }
            else if(_isErrorInWriting)
            {
                GenericParameterReaderWriter.OnErrorOcurred(new ErrorCodes() 
                    {ErroMessage = _errorParameters, FailedCommandIds = _failedCommandIds });
                _isErrorInWriting = false;
                _errorParameters = string.Empty;
                _failedCommandIds.Clear();
            }
            else
            {
                GenericParameterReaderWriter.FinishedReadingParameterValues(_parameterExchangeDtos);
            }
        }

        /// <summary>
        /// Same filter over the pending ids, but routed to ParseWriteRequestResponse.
        /// </summary>
        private void SubscribeToWriteCommandQueue()
        {
            var observer = Observer.Create<IoTCommandResponseEventArgs>(
                (IoTCommandResponseEventArgs result) => { ParseWriteRequestResponse(result); },
                (Exception onerror) => { },
                () => { });

            var subscription = Observable
                .FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                .Where(x => _commandIdsToListen.Contains(x.EventArgs.CommandId)).Select(x => x.EventArgs)
                .ObserveOn(NewThreadScheduler.Default).Subscribe(observer);
            _subscriptionList.Add(subscription);
        }

        /// <summary>
        /// This method will write using IOTCore method and marshals data
        /// </summary>
        public void WriteParameterValues(List<DeviceParameterExchangeDto> parameterExchangeDtos, List<string> deviceCapabilities, 
            IGenericParameterReaderWriter callback, bool ignoreBlockParameterization = false)
        {
            // With ignoreBlockParameterization true, the start and end commands are skipped even
            // when the device supports them. The flag is stored only when the list is non-empty.
            GenericParameterReaderWriter = callback;
            _parameterExchangeDtos = parameterExchangeDtos;
            _isBlockParameterizationSupported = DoesDeviceSupportRequestedCapability(deviceCapabilities, BLOCK_PARAMETERIAZATION_KEY);
            if (parameterExchangeDtos != null && parameterExchangeDtos.Count > 0)
            {
                _ignoreBlockParameterization = ignoreBlockParameterization;
                if (_isBlockParameterizationSupported && !_ignoreBlockParameterization)
                {
                    SubcribeToBlockParametrizationCommands();
                    SendBlockParametrizationCommand(WRITE_START_HEX_VALUE, WRITE_START);
                }
                else
                {
                    StartWritingParameters();
                }
            }
            else
            {
                GenericParameterReaderWriter.OnErrorOcurred(new ErrorCodes() { ErrorCode = 1 });
            }
        }

        /// <summary>
        /// Each DTO's HexValue is sent as the write data, under a command named by its ParamIndex.
        /// As with reads, all ids are registered before the first send.
        /// </summary>
        private void StartWritingParameters()
        {
            ProcessValueSingleton.Instance.UnsubscribeFromIoTCoreEvents();
            SubscribeToWriteCommandQueue();
            GenericParameterReaderWriter.StartedWritingParameterValues();

            var requests = new List<IoTCoreRequest>();
            foreach (var parameterDto in _parameterExchangeDtos)
            {
                _totalCommandsToWrite++;
                (IoTCoreRequest ioTCoreRequest, int commandId) result = GetIotCoreRequest(parameterDto.ParamIndex,
                    parameterDto.ParamIndex.ToString(), true, parameterDto.HexValue);
                lock (_commandIdsToListen)
                {
                    _commandIdsToListen.Add(result.commandId);
                }
                requests.Add(result.ioTCoreRequest);
            }

            foreach (var request in requests)
            {
                request.SendCommand(true);
            }
        }
       

        /// <summary>
        /// Completion is handled as for reads: the WRITE_END response or
        /// OnCompletionOfWritingParameters finishes the operation once the last id is removed.
        /// Unlike reads, no exception handling wraps this path.
        /// </summary>
        private void ParseWriteRequestResponse(IoTCommandResponseEventArgs responseData)
        {
            lock (_commandIdsToListen)
            {
                _commandIdsToListen.Remove(responseData.CommandId);
            }
            string strResponseCode = responseData.ResponseCode.ToString();

            if (responseData.HasError &&
                (!strResponseCode.Equals(SUCCESS_RESPONSE_CODE)))
            {
                // Per-parameter failures are recorded only while no block transfer error is
                // flagged.
                if (!_isBlockTransferError)
                {
                    OnError(responseData.Command.CommandName);
                }
            }

            GenericParameterReaderWriter.OnProgressUpdated(GetProgress());

            if (_commandIdsToListen.Count == 0)
            {
                if (_isBlockParameterizationSupported && !_ignoreBlockParameterization)
                {
                    SendBlockParametrizationCommand(WRITE_END_HEX_VALUE, WRITE_END);
                }
                else
                {
                    OnCompletionOfWritingParameters();    
                }
            }
        }

        /// <summary>
        /// Mirrors OnCompletionOfReadingParameters. On success the callback is told the write
        /// finished and receives no data.
        /// </summary>
        private void OnCompletionOfWritingParameters(bool hasBlockParameterizationError = false)
        {
            _totalCommandsToWrite = 0;
            _completedCommandsCounter = 0;
            DisposeObservers();

            if (hasBlockParameterizationError)
            {
                GenericParameterReaderWriter.OnErrorOcurred(new ErrorCodes()
                    { ErroMessage = _errorParameters, FailedCommandIds = _failedCommandIds, IsBlockParameterizationError = true });
                _isErrorInWriting = false;
                _isBlockTransferError = false;
                _errorParameters = string.Empty;
                _failedCommandIds.Clear();
            }
            else if (_isErrorInWriting)
            {
                GenericParameterReaderWriter.OnErrorOcurred(new ErrorCodes()
                    { ErroMessage = _errorParameters, FailedCommandIds = _failedCommandIds });
                _isErrorInWriting = false;
                _errorParameters = string.Empty;
                _failedCommandIds.Clear();
            }
            else
            {
                GenericParameterReaderWriter.FinsihedWritingParameterValues();
            }
        }

        /// <summary>
        /// Failures after "5" and then "7" leave _errorParameters as "5, 7" and _failedCommandIds
        /// as ["5", "7"].
        /// </summary>
        public void OnError(string commandName)
        {
            _isErrorInWriting = true;
            _failedCommandIds.Add(commandName);
            _errorParameters = _errorParameters == string.Empty ? commandName : _errorParameters + ", " + commandName;
        }

        /// <summary>
        /// Disposes the block, read and write subscriptions alike, and then resets the counters and
        /// pending ids through Cleanup.
        /// </summary>
        public void DisposeObservers()
        {
            foreach (var subscription in _subscriptionList)
            {
                subscription.Dispose();
            }
            _subscriptionList.Clear();

            Cleanup();
        }

        private void Cleanup()
        {
            _totalCommandsToWrite = 0;
            _completedCommandsCounter = 0;
            _ignoreBlockParameterization = false;
            _commandIdsToListen.Clear();
        }

        /// <summary>
        /// Integer percentage of responses handled. With 3 requests it yields 33, 66 and 100. It
        /// relies on the start methods having set _totalCommandsToWrite first.
        /// </summary>
        private int GetProgress()
        {
            _completedCommandsCounter++;
            return ((100 * _completedCommandsCounter) / _totalCommandsToWrite);
        }

        /// <summary>
        /// Builds an IO-Link read, or a write carrying data, on App.SelectedPortNumber for the
        /// given index. A fresh id comes from Util.GetCommandId, and it is returned so the caller
        /// can register it before sending.
        /// </summary>
        private (IoTCoreRequest ioTCoreRequest, int commandId) GetIotCoreRequest(int index, string commandName,
            bool writeRequest = false, object data = null)
        {
            var ioTCoreRequest = new IoTCoreRequest();
            if (writeRequest)
            {
                ioTCoreRequest = ioTCoreRequest.CreateIoLinkWriteCommand(App.SelectedPortNumber.Value, index, 0, data);
            }
            else
            {
                ioTCoreRequest = ioTCoreRequest.CreateIoLinkReadCommand(App.SelectedPortNumber.Value, index, 0);
            }

            ioTCoreRequest.CommandName = commandName;
            ioTCoreRequest.CommandId = Util.GetCommandId();
            ioTCoreRequest.IsIOLinkMasterRequest = false;
            return (ioTCoreRequest, ioTCoreRequest.CommandId);
        }

        public ConfigurationStep GetConfigurationStep(string id, string name)
        {
            return new ConfigurationStep() {ID = id, MenuName = name};
        }

        /// <summary>
        /// Wraps a parameter DTO together with the index of the configuration step it belongs to.
        /// </summary>
        public CustomDeviceParameterEditEntryDto GetParameterEditEntryDto(DeviceParameterEditEntryDto deviceParameter,
            int indexOfStep)
        {
            return new CustomDeviceParameterEditEntryDto()
                {ConfigurationStepId = indexOfStep, DeviceParameterDto = deviceParameter};
        }
    }
}

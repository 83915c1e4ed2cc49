/*
 * Backs a cockpit page that shows a device's input process values and writes a chosen function
 * code, with an optional hex payload, to its process data out. Picking an entry sets
 * SelectedActualItem, whose setter runs ChangeEvents; that calls WriteFunction for every key but
 * "2". The ASCII and hex OK commands convert between the two text forms, rebuild the four-byte
 * block view and also call WriteFunction. WriteFunction fills the device's output items from the
 * picker key, HexValue and PDOutList, which holds the last values passed to UpdatePVList, then
 * queues a write with id 301. Responses to listened ids arrive on a new thread and are only
 * printed to the console.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Text;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Models;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Services.GenericParameters;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Queuing;
using Xamarin.Essentials;
using Xamarin.Forms;
using Point = System.Drawing.Point;

namespace DrateMex.PageModels.MultiAdapter.DTISensorPageModels
{
    public partial class DTICockpitProcessValuePageModel : BasePageModel
    {
        private bool _IsReadCompleted;

        /// <summary>
        /// Public flag the page binds to. UpdatePVList sets it to true once a read has been taken
        /// in. A change notification is raised only when the value actually changes.
        /// </summary>
        public bool _readCompleted
        {
            get { return _IsReadCompleted; }
            set
            {
                if (_IsReadCompleted == value)
                    return;
                _IsReadCompleted = value;
                RaisePropertyChanged(nameof(_readCompleted));
            }
        }

        /// <summary>
        /// Output subindexes used for key "0" and for any key not matched in
        /// GetIndexAsFunctionCommand. WriteFunction reads only the first and last entries, so the
        /// middle entry has no effect on writes.
        /// </summary>
        private int[] _readUIDParameterIndex = { 2, 5 ,7};
        /// <summary>
        /// Subindexes used for keys "1" and "2". Like the other array, it starts with 2 and ends
        /// with 7, so WriteFunction targets the same two items whichever array is chosen.
        /// </summary>
        private int[] _autoReadParameterIndex = { 2, 3 ,7};
        /// <summary>
        /// Command ids whose responses pass the Reactive filter. WriteFunction adds 301 on every
        /// write, so the id can appear many times; Contains gives the same result either way.
        /// </summary>
        private List<int> _commandIdsToListen = new List<int>();


        

        public DTICockpitProcessValuePageModel(List<ProcessParameterModel> processParameterModels)
        {
            
            // The picker list must be set before SelectedActualItem, because that assignment
            // already triggers a write.
            ListItemSource = GetPickerItemSource();
            // "10" is not a picker key. ChangeEvents still runs: it calls WriteFunction with the
            // default subindexes, finds no PDOutList yet, and parses 10, which leaves
            // IsPendingFunctionality false.
            SelectedActualItem = "10";
            // The response subscription is created after the first write in the constructor has
            // been queued.
            SubscribeToWriteCommandQueue();
        }

        /// <summary>
        /// Maps the picker key to a subindex array. "0" and unmatched keys give {2,5,7}; "1" and
        /// "2" give {2,3,7}. Comparison is ordinal string equality, so a null SelectedActualItem
        /// would throw here.
        /// </summary>
        private int[] GetIndexAsFunctionCommand()
        {
            if (SelectedActualItem.Equals("0"))
            {
                return _readUIDParameterIndex;
            }
            else if (SelectedActualItem.Equals("1"))
            {
                return _autoReadParameterIndex;
            }
            else if (SelectedActualItem.Equals("2"))
            {
                return _autoReadParameterIndex;
            }
            return _readUIDParameterIndex;
        }

        private ObservableCollection<ProcessParameterModel> _processParameterModels;

        public ObservableCollection<ProcessParameterModel> ProcessParameterModels
        {
            get { return _processParameterModels; }
            set
            {
                if (Equals(ProcessParameterModels, value))
                    return;
                _processParameterModels = value;
                RaisePropertyChanged("ProcessParameterModels");
            }
        }



        private List<UIComponent.ModelForPicker> _ListItemSource;

        public List<UIComponent.ModelForPicker> ListItemSource
        {
            get { return _ListItemSource; }
            set
            {
                if (Equals(ListItemSource, value))
                    return;
                _ListItemSource = value;
                RaisePropertyChanged(nameof(ListItemSource));
            }
        }

        /// <summary>
        /// Keys are the function codes. WriteFunction writes the key text itself into subindex 2,
        /// and ChangeEvents parses it with int.Parse.
        /// </summary>
        private List<UIComponent.ModelForPicker> GetPickerItemSource()
        {
            return new List<UIComponent.ModelForPicker>
            {
                new UIComponent.ModelForPicker { Key = "0", Value = "Read_UID" },
                new UIComponent.ModelForPicker { Key = "1", Value = "Auto_Read_Data" },
                new UIComponent.ModelForPicker { Key = "2", Value = "Auto_Write_Data" },
                new UIComponent.ModelForPicker { Key = "3", Value = "Read_Data" },
                new UIComponent.ModelForPicker { Key = "4", Value = "Write_Data" },
                new UIComponent.ModelForPicker { Key = "5", Value = "Deactivate Antenna" },
            };
        }

        private ObservableCollection<BlockViewModel> _blockViewData;

        public ObservableCollection<BlockViewModel> BlockViewData
        {
            get { return _blockViewData; }
            set
            {
                if (Equals(BlockViewData, value))
                    return;
                _blockViewData = value;
                RaisePropertyChanged("BlockViewData");
            }
        }

        private string _selectedActualItem;

        public string SelectedActualItem
        {
            get { return _selectedActualItem; }
            set
            {
                if (string.Equals(_selectedActualItem, value, StringComparison.Ordinal))
                    return;
                _selectedActualItem = value;
                // These properties return a new Command on every get. Raising their names makes
                // bindings fetch fresh instances after the selection changes.
                RaisePropertyChanged("OnAsciiOkButtonClicked");
                RaisePropertyChanged("OnHexOkButtonClicked");
                RaisePropertyChanged("SelectedActualItem");
                ChangeEvents();
            }
        }

        private ImageSource _changeTypeIcon;

        /// <summary>
        /// Runs after each selection change. Key "2" is the only one that skips the immediate
        /// write. Because the write comes before the ASCII and hex fields are cleared, it still
        /// carries any hex text entered for the previous function.
        /// </summary>
        private void ChangeEvents()
        {
            if (!SelectedActualItem.Equals("2"))
            {
                WriteFunction();
            }
            AsciiValue = string.Empty;
            HexValue = string.Empty;
            // int.Parse throws for a key that is not numeric. All picker keys are digits, and so
            // is the constructor's "10".
            var parsedValue = int.Parse(SelectedActualItem);
            // Only keys 3 and 4 (Read_Data and Write_Data) fall in this range. For example, 3
            // gives true, while 5 and 10 give false.
            if (parsedValue > 2 && parsedValue < 5)
            {
                IsPendingFunctionality = true;
            }
            else
            {
                IsPendingFunctionality = false;
            }
        }


        /// <summary>
        /// Last output process values from UpdatePVList. It stays null until the first call, and
        /// WriteFunction copies from it with a null-conditional lookup.
        /// </summary>
        List<DeviceProcessValueDto> PDOutList;


        /// <summary>
        /// Attaches to the queue processor's "CommandResponseReceived" event by name through Rx. It
        /// keeps only ids in _commandIdsToListen and hands each response to
        /// ParseWriteRequestResponse on a new thread. Errors and completion are ignored.
        /// </summary>
        private void SubscribeToWriteCommandQueue()
        {
            var observer = Observer.Create<IoTCommandResponseEventArgs>(
                 result =>
                 {
                     ParseWriteRequestResponse(result);
                 },
                 onerror =>
                 {

                 },
                 () =>
                 {
                 });
            Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                .Where(x => _commandIdsToListen.Contains(x.EventArgs.CommandId))
                    .Select(x => x.EventArgs).ObserveOn(NewThreadScheduler.Default).Subscribe(observer);
        }

        private const int WRITE_PDOUT_COMMAND_ID = 301;

        /// <summary>
        /// Takes the process data just read: the input values into the list the page shows, the output values for the
        /// next write.
        /// </summary>
        public void UpdatePVList(List<DeviceProcessValueDto> inputProcessValues, List<DeviceProcessValueDto> outputProcessValues)
        {
            // The list is kept as given, not copied, so later changes made by the caller are seen
            // by WriteFunction.
            PDOutList = outputProcessValues;
            // Each value's display text is StringValue if present, otherwise Value.ToString(),
            // otherwise null.
            ProcessParameterModels = new ObservableCollection<ProcessParameterModel>(inputProcessValues.Select(x =>
                new ProcessParameterModel { ParameterName = x.Name, ParameterValue = x.StringValue ?? x.Value?.ToString(), IsVisible = true }));
            _readCompleted = true;
        }

        /// <summary>
        /// Writes the chosen function to the head's process data out: the item at the function's first subindex
        /// (GetIndexAsFunctionCommand) takes the picker key, the one at its last the entered hex data; the others keep
        /// the values last read from the device.
        /// </summary>
        public void WriteFunction()
        {
            try
            {
                var vendorId = ProcessValueParser.VendorIDInDecimal.ToString();
                var deviceId = ProcessValueParser.DeviceIDInDecimal.ToString();
                var locale = DrateMex.Resources.Localization.cmnLocalization.pvrResource.Culture?.Name;
                // Fresh output item definitions come from the IODD service for the connected
                // vendor and device, in the current UI culture.
                var items = ProcessValueParser.ServiceIoddProcessItems.GetProcessDataOutByDevice(vendorId, deviceId, "", locale);
                var indexes = GetIndexAsFunctionCommand();
                foreach (var item in items)
                {
                    var current = PDOutList?.FirstOrDefault(x => x.SubIndex == item.Subindex);
                    // Order of precedence: subindex 2 always takes the picker key. Subindex 7
                    // takes the hex text without spaces, for example "41 42 " becomes "4142", but
                    // only when HexValue is non-empty. Otherwise, any item matched in PDOutList
                    // gets the last read value. Unmatched items keep the value the service
                    // supplied.
                    if (item.Subindex == indexes[0])
                        item.Value = SelectedActualItem;
                    else if (item.Subindex == indexes[indexes.Length - 1] && !string.IsNullOrEmpty(HexValue))
                        item.Value = HexValue.Replace(" ", "");
                    else if (current != null)
                        item.Value = current.StringValue ?? current.Value?.ToString();
                }

                // App.SelectedPortNumber is read with .Value, which throws when no port is set.
                // The catch below then logs the error and nothing is sent.
                var request = new IoTCoreRequest().CreateIoLinkWritePDOutCommand(App.SelectedPortNumber.Value,
                    ProcessValueParser.ServiceIoddProcessItems.GetHexForProcessValues(vendorId, deviceId, locale, items));
                request.CommandId = WRITE_PDOUT_COMMAND_ID;
                request.CommandName = "WritePDOut";
                // The id is registered before sending, so the subscription can already accept the
                // response.
                _commandIdsToListen.Add(request.CommandId);
                request.SendCommand();
            }
            catch (Exception ex)
            {
                // Any failure while building or sending the write is only logged; the caller is
                // not told.
                ex.WriteExceptionToConsole(false, nameof(WriteFunction));
            }
        }

        private void ParseWriteRequestResponse(IoTCommandResponseEventArgs responseData)
        {
            // Runs on the new-thread scheduler, so nothing here may touch bound UI state without
            // marshalling it to the main thread.
            Console.WriteLine(responseData);
        }

        public ImageSource ChangeTypeIcon
        {
            get { return _changeTypeIcon; }
            set
            {
                if (Equals(_changeTypeIcon, value))
                    return;
                _changeTypeIcon = value;
                RaisePropertyChanged(nameof(ChangeTypeIcon));
            }
        }
        private bool _isBlockVisible= true;
        public bool IsBlockVisible
        {
            
            get { return _isBlockVisible; }
            set
            {
                if (_isBlockVisible == value)
                    return;
                _isBlockVisible = value;
                // ChangeView also returns a new Command on each get, so it is announced together
                // with the visibility change.
                RaisePropertyChanged(nameof(ChangeView));
                RaisePropertyChanged(nameof(IsBlockVisible));
            }
        }

        private string _asciiValue;

        public string AsciiValue
        {
            get { return _asciiValue; }
            set
            {
                if (string.Equals(_asciiValue, value, StringComparison.Ordinal))
                    return;
                _asciiValue = value;
                RaisePropertyChanged("OnAsciiOkButtonClicked");
                RaisePropertyChanged("OnHexOkButtonClicked");
                RaisePropertyChanged(nameof(AsciiValue));
            }
        }

        private string _hexValue;

        public string HexValue
        {
            get { return _hexValue; }
            set
            {
                if (string.Equals(_hexValue, value, StringComparison.Ordinal))
                    return;
                _hexValue = value;
                RaisePropertyChanged("OnAsciiOkButtonClicked");
                RaisePropertyChanged("OnHexOkButtonClicked");
                RaisePropertyChanged(nameof(HexValue));
            }
        }

        private bool _isPendingFunctionality;

        public bool IsPendingFunctionality
        {
            get { return _isPendingFunctionality; }
            set
            {
                if (_isPendingFunctionality == value)
                    return;
                _isPendingFunctionality = value;
                RaisePropertyChanged(nameof(IsPendingFunctionality));
            }
        }

        private bool _isValueChanged;

        public bool IsValueChanged
        {
            get { return _isValueChanged; }
            set
            {
                if (_isValueChanged == value)
                    return;
                _isValueChanged = value;
                RaisePropertyChanged(nameof(IsValueChanged));
            }
        }

        public Command ChangeView
        {
            // Each read builds a new Command that toggles between the block view and the other
            // view.
            get { return new Command(() => SwitchView()); }
        }
        private void SwitchView()
        {
            IsBlockVisible = !IsBlockVisible;
        }




        public Command OnAsciiOkButtonClicked
        {
            get { return new Command(() => OnAsciiOkButtonClickedEvent()); }
        }

        /// <summary>
        /// THis operation will convert the Ascii string to Hexadecimal string. It will also convert to Block format for the display
        /// </summary>
        private void OnAsciiOkButtonClickedEvent()
        {
            //Checking AsciiValue empty
            if (string.IsNullOrEmpty(AsciiValue))
            {
                // IsValueChanged tracks only whether ASCII text was entered. The conversion and
                // the write below run in both cases.
                IsValueChanged = false;

            }
            else
            {
                IsValueChanged = true;
            }
            // The ASCII text becomes spaced hex, for example "AB" gives "41 42 " with a trailing
            // space. The block view and the write then use that HexValue.
            HexValue = AddSpaceInHex(AsciiValue.ConvertStringToHexString());
            ConvertToBlockViewData(HexValue);
            WriteFunction();
        }

        public Command OnHexOkButtonClicked
        {
            get { return new Command(() => OnHexOkButtonClickedEvent()); }
        }



        /// <summary>
        /// This will convert the hexadecimal string to Ascii string. It will also convert to Block format for the display
        /// </summary>
        private void OnHexOkButtonClickedEvent()
        {

            // Spaces are stripped and the pairs rebuilt, so "4142 43" becomes "41 42 43 " before
            // it is turned back into ASCII and split into blocks.
            AsciiValue = AddSpaceInHex(HexValue.Replace(" ", string.Empty)).ConvertHexStringToAsciiString();
            ConvertToBlockViewData(AddSpaceInHex(HexValue.Replace(" ", string.Empty)));

            WriteFunction();

        }

        public void ShowLoader()
        {
            // Posts to the UI thread and returns at once. The wait popup may appear after the
            // caller has moved on.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await ShowWaitCursor();
            });
        }

        public void HideLoader()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await HideWaitPopup();
            });
        }

        /// <summary>
        /// Adds a space after every second character, including at the end. For example, "414243"
        /// gives "41 42 43 ", an odd length such as "414" gives "41 4", and an empty string gives
        /// "".
        /// </summary>
        private string AddSpaceInHex(string hexval)
        {
            string result = string.Empty;
            for (int i = 0; i < hexval.Length; i++)
            {
                if (i % 2 != 0)
                {
                    result += hexval[i] + " ";
                }
                else
                {
                    result += hexval[i];
                }
            }
            return result;
        }

        /// <summary>
        /// Splits on commas and returns false only when every trimmed piece equals "0x00". So
        /// "0x00, 0x00" gives false and "0x00,0x41" gives true. An empty string gives one empty
        /// piece and so returns true.
        /// </summary>
        private bool DoesHaveData(string octaldata)
        {
            var split_data = octaldata.Split(",");
            var emptyCount = 0;
            foreach (var dataBlock in split_data)
            {
                if (dataBlock.Trim() == "0x00")
                {
                    emptyCount++;
                }
            }
            if (split_data.Length == emptyCount)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// This operation will convert the hecxadecimal string to list of block view models
        /// </summary>
        /// <param name="hexstring"></param>
        private void ConvertToBlockViewData(string hexstring)
        {
            List<BlockViewModel> blockViewModels = new List<BlockViewModel>();
            // Input from AddSpaceInHex ends with a space, so the split yields a final empty token.
            string[] array_buffer = hexstring.Split(" ");
            string splitBuffer = string.Empty;
            int blockIndex = 1;
            // Takes tokens four at a time into 1-based blocks, and BlockViewData is replaced after
            // each full block. Example "41 42 43 44 45 " gives tokens 41..45 plus "". Block 1 is
            // "41 42 43 44", and the rest builds up as "45 ".
            for (int i = 1; i <= array_buffer.Length; i++)
            {
                if (i % 4 == 0)
                {
                    splitBuffer = string.IsNullOrEmpty(splitBuffer) ? array_buffer[i - 1] : splitBuffer + " " + array_buffer[i - 1];
                    var blockViewModel = new BlockViewModel();
                    blockViewModel.BlockIndex = blockIndex;
                    blockViewModel.BlockHex = splitBuffer;
                    blockViewModel.BlockASCII = splitBuffer.ConvertHexStringToAsciiString();
                    splitBuffer = string.Empty;
                    blockIndex = blockIndex + 1;
                    blockViewModels.Add(blockViewModel);
                    BlockViewData = new ObservableCollection<BlockViewModel>(blockViewModels);
                }
                else
                {
                    splitBuffer = string.IsNullOrEmpty(splitBuffer) ? array_buffer[i - 1] : splitBuffer + " " + array_buffer[i - 1];
                }
            }
            // Leftover tokens form a final short block, trimmed so "45 " becomes block 2 "45".
            // When only the empty token is left, as after exactly eight bytes, no block is added.
            // An empty input adds none, so BlockViewData keeps its earlier contents.
            if (!string.IsNullOrWhiteSpace(splitBuffer))
            {
                var lastBlock = new BlockViewModel();
                lastBlock.BlockIndex = blockIndex;
                lastBlock.BlockHex = splitBuffer.Trim();
                lastBlock.BlockASCII = lastBlock.BlockHex.ConvertHexStringToAsciiString();
                blockViewModels.Add(lastBlock);
                BlockViewData = new ObservableCollection<BlockViewModel>(blockViewModels);
            }
        }

    }
}

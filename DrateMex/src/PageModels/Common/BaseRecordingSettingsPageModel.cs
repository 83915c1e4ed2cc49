/*
 * Holds the shared view-model state for a page that sets up a recording: a sample rate and a
 * duration typed as text, each with a unit picked by index, plus error flags, messages and
 * bindable commands. Assigning SampleRateValue or SampleTimeValue validates it at once. Validation
 * converts the value to milliseconds (rate) or minutes (duration), checks its range, and then
 * estimates the storage need with CheckBTPlugStorageSpace, which uses _pdBytes. The error flags
 * feed the HasError getters, which build the message shown to the user. GetPDBytesSizeFromIODD
 * should be awaited first so the estimate uses the device's data size instead of zero.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using DrateMex.Classes;
using DrateMex.Models;
using DrateMex.Resources.Localization;
using Xamarin.Forms;

namespace DrateMex.PageModels.Common
{
    /// <summary>
    /// Every setter in this class returns early when the new value equals the stored one, so
    /// PropertyChanged fires only on real changes.
    /// </summary>
    public class BaseRecordingSettingsPageModel : BasePageModel
    {
		private double fullMemoryOptionsListHeight;
		public double FullMemoryOptionsListHeight
		{
			get => fullMemoryOptionsListHeight;
			set
			{
				if (fullMemoryOptionsListHeight == value)
					return;

				fullMemoryOptionsListHeight = value;
				RaisePropertyChanged(nameof(FullMemoryOptionsListHeight));
			}
		}

		private DrateMex.Models.MenuItem _selectedMenuItem;
		public DrateMex.Models.MenuItem SelectedMenuItem
		{
			get { return _selectedMenuItem; }
			set
			{
				if (Equals(_selectedMenuItem, value))
					return;

				_selectedMenuItem = value;
				RaisePropertyChanged(nameof(SelectedMenuItem));
			}
		}

		private Command _loadDataLoggingScreenCommand;
		public Command LoadDataLoggingScreenCommand
		{
			get { return _loadDataLoggingScreenCommand; }
			set
			{
				if (Equals(_loadDataLoggingScreenCommand, value))
					return;

				_loadDataLoggingScreenCommand = value;
				RaisePropertyChanged(nameof(LoadDataLoggingScreenCommand));
			}
		}

		private Command _selectItem;
		public Command SelectItem
		{
			get { return _selectItem; }
			set
			{
				if (Equals(_selectItem, value))
					return;

				_selectItem = value;
				RaisePropertyChanged(nameof(SelectItem));
			}
		}

		private Command _stopPlugRecordingCommand;
		public Command StopPlugRecordingCommand
		{
			get => _stopPlugRecordingCommand;
			set
			{
				if (Equals(_stopPlugRecordingCommand, value))
					return;

				_stopPlugRecordingCommand = value;
				RaisePropertyChanged(nameof(StopPlugRecordingCommand));
			}
		}

		private Command _startPlugRecordingCommand;
		public Command StartPlugRecordingCommand
		{
			get => _startPlugRecordingCommand;
			set
			{
				if (Equals(_startPlugRecordingCommand, value))
					return;
				
				_startPlugRecordingCommand = value;
				RaisePropertyChanged(nameof(StartPlugRecordingCommand));
			}
		}

		private Command _remaningTimeAndSpaceCommand;
		public Command RemaningTimeAndSpaceCommand
		{
			get => _remaningTimeAndSpaceCommand;
			set
			{
				if (Equals(_remaningTimeAndSpaceCommand, value))
					return;

				_remaningTimeAndSpaceCommand = value;
				RaisePropertyChanged(nameof(RemaningTimeAndSpaceCommand));
			}
		}

		private Command _validateRateValueCommand;
		public Command ValidateRateValueCommand
        {
			get => _validateRateValueCommand;
			set
			{
				if (Equals(_validateRateValueCommand, value))
					return;

				_validateRateValueCommand = value;
				RaisePropertyChanged(nameof(ValidateRateValueCommand));
			}
		}

		private Command _validateTimeValueCommand;
		public Command ValidateTimeValueCommand
		{
			get => _validateTimeValueCommand;
			set
			{
				if (Equals(_validateTimeValueCommand, value))
					return;

				_validateTimeValueCommand = value;
				RaisePropertyChanged(nameof(ValidateTimeValueCommand));
			}
		}
		
		private BluetoothConnection _selectedConnection;
		public BluetoothConnection SelectedConnection
		{
			get { return _selectedConnection; }
			set
			{
				if (Equals(_selectedConnection, value))
					return;

				_selectedConnection = value;
				RaisePropertyChanged(nameof(SelectedConnection));
			}
		}

		/// <summary>
		/// Two full-memory choices with localized labels, both unselected at start;
		/// SaveFullMemoryPreference keeps at most one of them marked.
		/// </summary>
		private ObservableCollection<SelectableMenuItem> fullMemoryOptionsList = new ObservableCollection<SelectableMenuItem>()
		{
			new SelectableMenuItem(cmnLocalization.pvrResource.DlgOverwriteOldData, false),
			new SelectableMenuItem(cmnLocalization.pvrResource.DlgStopRecording, false)
		};
		public ObservableCollection<SelectableMenuItem> FullMemoryOptionsList
		{
			get => fullMemoryOptionsList;
			set
			{
				if (Equals(FullMemoryOptionsList, value))
					return;

				fullMemoryOptionsList = value;
					RaisePropertyChanged(nameof(FullMemoryOptionsList));
			}
		}

		private List<string> ratePickerOptions;
		public List<string> RatePickerOptions
		{
			get => ratePickerOptions;
			set
			{
				if (Equals(RatePickerOptions, value))
					return;

				ratePickerOptions = value;
				RaisePropertyChanged(nameof(RatePickerOptions));
			}
		}

		private int choosenRateIndex;
		public int ChoosenRateIndex
		{
			get
			{
				return choosenRateIndex;
			}
			set
			{
				if (choosenRateIndex == value)
					return;

				choosenRateIndex = value;
				RaisePropertyChanged(nameof(ChoosenRateIndex));
			}
		}

		private int choosenTimeIndex;
		public int ChoosenTimeIndex
		{
			get
			{
				return choosenTimeIndex;
			}
			set
			{
				if (choosenTimeIndex == value)
					return;

				choosenTimeIndex = value;
				RaisePropertyChanged(nameof(ChoosenTimeIndex));
			}
		}

		private string _sampleRateErrorMessage;
		public string SampleRateErrorMessage
		{
			get => _sampleRateErrorMessage;
			set
			{
				if (string.Equals(_sampleRateErrorMessage, value, System.StringComparison.Ordinal))
					return;

				_sampleRateErrorMessage = value;
				RaisePropertyChanged(nameof(SampleRateErrorMessage));
			}
		}

		/// <summary>
		/// Reading this getter also rewrites SampleRateErrorMessage. When both flags are set, the
		/// two localized texts are joined with a newline, so the message is refreshed whenever a
		/// binding re-reads this property after a change notification.
		/// </summary>
		public bool SampleRateHasError
		{
			get
			{
				if(RateValueError && WarningLowStorageError)
				{
					SampleRateErrorMessage = $"{cmnLocalization.pvrResource.DlgEnterValidRateValue}\n{cmnLocalization.pvrResource.DlgWarningLowStorage}";
					return true;
				}
				if (RateValueError)
				{
					SampleRateErrorMessage = cmnLocalization.pvrResource.DlgEnterValidRateValue;
					return true;
				}
				if (WarningLowStorageError)
				{
					SampleRateErrorMessage = cmnLocalization.pvrResource.DlgWarningLowStorage;
					return true;
				}
				return false;
			}
		}

		private string _sampleRateValue;
		public string SampleRateValue
		{
			get => _sampleRateValue;
			set
			{
				if (string.Equals(_sampleRateValue, value, System.StringComparison.Ordinal))
					return;

				// The numeric and dirty views are derived from this text, so they are announced
				// along with it.
				_sampleRateValue = value;
				RaisePropertyChanged(nameof(SampleRateValueAsNumeric));
				RaisePropertyChanged(nameof(SampleRateValue));
				RaisePropertyChanged(nameof(IsSampleRateDirty));
				
				// Validation runs only after the new text is stored, because ValidateRateValue
				// reads SampleRateValue back from the instance.
				ValidateRateValue(this);
				// Raised again after validation so the message is rebuilt even when no error flag
				// changed value and therefore raised nothing itself.
				RaisePropertyChanged(nameof(SampleRateHasError));
			}
		}

		public bool IsSampleRateDirty
		{
			// Empty input never counts as dirty; otherwise the text is compared with the baseline
			// kept in _oldSampleRateValue.
			get => !string.IsNullOrEmpty(SampleRateValue) && !SampleRateValue.Equals(_oldSampleRateValue);
		}

		public bool IsSampleTimeDirty
		{
			get => !string.IsNullOrEmpty(SampleTimeValue) && !SampleTimeValue.Equals(_oldSampleTimeValue);
		}

		private string _sampleTimeErrorMessage;
		public string SampleTimeErrorMessage
		{
			get => _sampleTimeErrorMessage;
			set
			{
				if (string.Equals(_sampleTimeErrorMessage, value, System.StringComparison.Ordinal))
					return;

				_sampleTimeErrorMessage = value;
				RaisePropertyChanged(nameof(SampleTimeErrorMessage));
			}
		}

		/// <summary>
		/// Same logic as SampleRateHasError, using the time flag and SampleTimeErrorMessage; the
		/// low-storage warning is shared by both.
		/// </summary>
		public bool SampleTimeHasError
		{ 
			get
			{
				if (TimeValueError && WarningLowStorageError)
				{
					SampleTimeErrorMessage = $"{cmnLocalization.pvrResource.DlgEnterValidTimeValue}\n{cmnLocalization.pvrResource.DlgWarningLowStorage}";
					return true;
				}
				if (TimeValueError)
				{
					SampleTimeErrorMessage = cmnLocalization.pvrResource.DlgEnterValidTimeValue;
					return true;
				}
				if (WarningLowStorageError)
				{
					SampleTimeErrorMessage = cmnLocalization.pvrResource.DlgWarningLowStorage;
					return true;
				}
				return false;
			}
		}


		private string _sampleTimeValue;
		public string SampleTimeValue
		{
			get => _sampleTimeValue;
			set
			{
				if (string.Equals(_sampleTimeValue, value, System.StringComparison.Ordinal))
					return;

				_sampleTimeValue = value;
				RaisePropertyChanged(nameof(SampleTimeValueAsNumeric));
				RaisePropertyChanged(nameof(SampleTimeValue));
				RaisePropertyChanged(nameof(IsSampleTimeDirty));
				
				// As with the rate, validation must follow the store, since ValidateTimeValue
				// reads SampleTimeValue from the instance.
				ValidateTimeValue(this);
				RaisePropertyChanged(nameof(SampleTimeHasError));
			}
		}

		private bool isStopRecordingEnabled = false;
		public bool IsStopRecordingEnabled
		{
			get => isStopRecordingEnabled;
			set
			{
				if (isStopRecordingEnabled == value)
					return;

				isStopRecordingEnabled = value;
				RaisePropertyChanged(nameof(IsStopRecordingEnabled));
			}
		}

		private bool isStartRecordingEnabled = false;
		public bool IsStartRecordingEnabled
		{
			get => isStartRecordingEnabled;
			set
			{
				if (isStartRecordingEnabled == value)
					return;

				isStartRecordingEnabled = value;
				RaisePropertyChanged(nameof(IsStartRecordingEnabled));
			}
		}

		/// <summary>
		/// Text that does not parse as an unsigned number, including null, empty or negative input,
		/// reads as 0 here.
		/// </summary>
		protected uint SampleRateValueAsNumeric
		{
			get => ConvertToUInt32(SampleRateValue);
		}

		protected uint SampleTimeValueAsNumeric
		{
			get => ConvertToUInt32(SampleTimeValue);
		}

		private string _remainingTime;
		public string RemainingTime
		{
			get => _remainingTime;
			set
			{
				if (string.Equals(_remainingTime, value, System.StringComparison.Ordinal))
					return;

				_remainingTime = value;
				RaisePropertyChanged(nameof(RemainingTime));
			}
		}

		private string _remainingSpace;
		public string RemainingSpace
		{
			get => _remainingSpace;
			set
			{
				if (string.Equals(_remainingSpace, value, System.StringComparison.Ordinal))
					return;

				_remainingSpace = value;
				RaisePropertyChanged(nameof(RemainingSpace));
			}
		}

		private bool isRateValueEnabled;
		public bool IsRateValueEnabled
		{
			get
			{
				return isRateValueEnabled;
			}
			set
			{
				if (isRateValueEnabled == value)
					return;

				isRateValueEnabled = value;
				RaisePropertyChanged(nameof(IsRateValueEnabled));
			}
		}

		private bool isTimeValueEnabled = false;
		public bool IsTimeValueEnabled
		{
			get
			{
				return isTimeValueEnabled;
			}
			set
			{
				if (isTimeValueEnabled == value)
					return;

				isTimeValueEnabled = value;
				RaisePropertyChanged(nameof(IsTimeValueEnabled));
			}
		}

		private SelectableMenuItem _selectedItem;
		public SelectableMenuItem SelectedItem
		{
			get => _selectedItem;
			set
			{
				if (Equals(_selectedItem, value))
					return;

				_selectedItem = value;
				RaisePropertyChanged(nameof(SelectedItem));
			}
		}

		private List<SelectableMenuItem> dataLogginOptionList = new List<SelectableMenuItem>()
		{
			new SelectableMenuItem(cmnLocalization.pvrResource.DlgByRate, false),
			new SelectableMenuItem(cmnLocalization.pvrResource.DlgByTime, false)
		};
		public List<SelectableMenuItem> DataLogginOptionList
		{
			get => dataLogginOptionList;
			set
			{
				if (Equals(DataLogginOptionList, value))
					return;

				dataLogginOptionList = value;
				RaisePropertyChanged(nameof(DataLogginOptionList));
			}
		}

		/// <summary>
		/// Set by ValidateRateValue; changing it re-announces SampleRateHasError so the message
		/// text is rebuilt.
		/// </summary>
		private bool rateValueError;
		public bool RateValueError
		{ 
			get
			{
				return rateValueError;
			}
			set
			{
				if (rateValueError == value)
					return;

				rateValueError = value;
				RaisePropertyChanged(nameof(SampleRateHasError));
				RaisePropertyChanged(nameof(RateValueError));
			}
		}

		private bool timeValueError;
		public bool TimeValueError
		{
			get
			{
				return timeValueError;
			}
			set
			{
				if (timeValueError == value)
					return;

				timeValueError = value;
				RaisePropertyChanged(nameof(SampleTimeHasError));
				RaisePropertyChanged(nameof(TimeValueError));
			}
		}

		/// <summary>
		/// Both HasError getters depend on this flag, so both are re-announced when it changes.
		/// </summary>
		private bool warningLowStorageError;
		public bool WarningLowStorageError
		{
			get
			{
				return warningLowStorageError;
			}
			set
			{
				if (warningLowStorageError == value)
					return;

				warningLowStorageError = value;
				RaisePropertyChanged(nameof(SampleRateHasError));
				RaisePropertyChanged(nameof(SampleTimeHasError));
				RaisePropertyChanged(nameof(WarningLowStorageError));
			}
		}

		private string selectedDataLoggingMethod;
		public string SelectedDataLoggingMethod
		{
			get => selectedDataLoggingMethod;
			set
			{
				if (string.Equals(selectedDataLoggingMethod, value, System.StringComparison.Ordinal))
					return;

				selectedDataLoggingMethod = value;
				RaisePropertyChanged(nameof(SelectedDataLoggingMethod));
			}
		}

		private bool isFromMultiAdaptor = false;
		public virtual bool IsFromMultiAdaptor
		{
			get => isFromMultiAdaptor;
			set
			{
				if (isFromMultiAdaptor == value)
					return;

				isFromMultiAdaptor = value;
				RaisePropertyChanged(nameof(IsFromMultiAdaptor));
			}
		}

		/// <summary>
		/// Baselines for the dirty checks; they start empty, so any non-empty value counts as dirty
		/// until they are set.
		/// </summary>
		protected string _oldSampleRateValue = "";
		protected string _oldSampleTimeValue = "";
		/// <summary>
		/// Bytes of process data per sample; stays 0 until GetPDBytesSizeFromIODD completes.
		/// </summary>
		protected int _pdBytes;

		/// <summary>
		/// Lower bound for the sampling interval, in the same milliseconds that GetSamplesTime
		/// returns for the rate.
		/// </summary>
		protected int master_cycle_time = 3;

		/// <summary>
		/// uint.TryParse leaves the output at 0 on failure, so bad text gives 0; for example "12a"
		/// or "-5" both return 0.
		/// </summary>
		protected uint ConvertToUInt32(string inputString)
		{
			try
			{
				uint uInt32Value = 0;
				uint.TryParse(inputString, out uInt32Value);
				return uInt32Value;
			}
			catch (System.Exception e)
			{
				ExtensionMethodHelper.WriteExceptionToConsole(e, false, nameof(ConvertToUInt32));
			}

			return 0;
		}

		/// <summary>
		/// Returns true when the estimated recording size exceeds the fixed threshold. Estimated
		/// bytes are (_pdBytes + 3) per sample times the number of samples, that is duration in ms
		/// divided by the sampling interval.
		/// </summary>
		protected bool CheckBTPlugStorageSpace()
		{
			string btplugMinExtraSpace = "33554432";

			// With useDefaults true, a rate that is zero or above 300000 ms is replaced by 300000
			// and ChoosenRateIndex is moved to "ms" as a side effect; the duration call below does
			// the same with 525600 minutes and "min".
			string sampleRateExpanded = GetSamplesTime(choosenUnitIndex: ChoosenRateIndex, sampleValue: SampleRateValueAsNumeric, isMinRequired: false, useDefaults: true, isRateValue: true);
			string sampleTimeExpanded = GetSamplesTime(choosenUnitIndex: ChoosenTimeIndex, sampleValue: SampleTimeValueAsNumeric, isMinRequired: true);

			// Intervals shorter than master_cycle_time are treated as master_cycle_time, so the
			// sample count is capped.
			if (ConvertToUInt32(sampleRateExpanded) >= master_cycle_time)
			{
				// The int and uint operands promote to long, so the product is not limited to 32
				// bits. Example: _pdBytes 5, 60 minutes, 1000 ms gives 8 * 60 * 60000 / 1000 =
				// 28800, below the threshold, so the result is false.
				if ((_pdBytes+3) * ConvertToUInt32(sampleTimeExpanded) * 60 * 1000 / ConvertToUInt32(sampleRateExpanded) > ConvertToUInt32(btplugMinExtraSpace))
				{
					return true;
				}
			}
			else
			{
				// Same estimate with the interval clamped to master_cycle_time; for example a 1 ms
				// rate is divided as 3 ms.
				if ((_pdBytes+3) * ConvertToUInt32(sampleTimeExpanded) * 60 * 1000 / master_cycle_time > ConvertToUInt32(btplugMinExtraSpace))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the value as text, in milliseconds for a rate or in minutes when isMinRequired
		/// is set. The unit name comes from the matching unit array at the given index.
		/// </summary>
		protected string GetSamplesTime(int choosenUnitIndex, uint sampleValue, bool isMinRequired, bool useDefaults = true, bool isRateValue = false)
		{
			string choosenUnit = isRateValue ? Util.SampleRateUnits[choosenUnitIndex] : Util.SampleTimeUnits[choosenUnitIndex];
			uint time = 0;
			// Only the rate branch keeps this millisecond value; the minutes branch below replaces
			// it.
			time = GetValInMs(sampleValue, choosenUnit);

			if (isMinRequired)
			{
				time = GetTimeValInMins(choosenUnit, sampleValue);
				// 525600 minutes is 365 days. With useDefaults false, a zero or oversized value is
				// returned unchanged, so the caller can reject it.
				if (time == 0 || time > 525600)
				{
					if (useDefaults)
					{
						time = 525600;
						// Changing the index raises ChoosenTimeIndex, so the picker moves to "min"
						// to match the default value.
						ChoosenTimeIndex = System.Array.IndexOf(Util.SampleTimeUnits, "min");
					}
				}
			}
			else
			{
				// Rate limit is 300000 ms, which is 5 minutes; for example 6 min becomes 360000
				// and is out of range.
				if (time == 0 || time > 300000)
				{
					if (useDefaults)
					{
						time = 300000;
						ChoosenRateIndex = System.Array.IndexOf(Util.SampleRateUnits, "ms");
					}
				}
			}
			return time.ToString();
		}

		/// <summary>
		/// Units other than "ms", "sec" and "min" give 0. Multiplication is done in ulong and
		/// capped at uint.MaxValue, so 5000 min gives 300000000 ms without wrapping.
		/// </summary>
		protected uint GetValInMs(uint sampleValue, string choosenUnit)
		{
			uint sampleTime = 0;
			if (choosenUnit == "ms")
			{
				sampleTime = sampleValue;
			}
			if (choosenUnit == "sec")
			{
				sampleTime = (uint)System.Math.Min((ulong)sampleValue * 1000, uint.MaxValue);
			}
			if (choosenUnit == "min")
			{
				sampleTime = (uint)System.Math.Min((ulong)sampleValue * 1000 * 60, uint.MaxValue);
			}
			return sampleTime;
		}

		/// <summary>
		/// Integer division truncates: 90 sec gives 1 minute and 30000 ms gives 0. "hrs" and "days"
		/// are widened to ulong and capped at uint.MaxValue, so 2 days gives 2880.
		/// </summary>
		protected uint GetTimeValInMins(string choosenUnit, uint sampleValue)
		{
			uint time = 0;
			if (choosenUnit == "ms")
			{
				time = sampleValue / 60000;
			}
			if (choosenUnit == "sec")
			{
				time = sampleValue / 60;
			}
			if (choosenUnit == "min")
			{
				time = sampleValue;
			}
			if (choosenUnit == "hrs")
			{
				time = (uint)System.Math.Min((ulong)sampleValue * 60, uint.MaxValue);
			}
			if (choosenUnit == "days")
			{
				time = (uint)System.Math.Min((ulong)sampleValue * 24 * 60, uint.MaxValue);
			}
			return time;
		}

		/// <summary>
		/// Accepts either tap event arguments or a SelectableMenuItem directly.
		/// </summary>
		protected void SaveFullMemoryPreference(object obj)
		{
			try
			{
				// When obj is not ItemTappedEventArgs, the as cast yields null and reading Item
				// throws, which sends control to the fallback below.
				SelectedItem = (obj as Xamarin.Forms.ItemTappedEventArgs).Item as SelectableMenuItem;
			}
			catch (System.Exception)
			{
				SelectedItem = obj as SelectableMenuItem;
			}

			// All options are cleared first so exactly one item ends up marked when a match is
			// found.
			foreach (SelectableMenuItem item in FullMemoryOptionsList)
			{
				item.IsSelected = false;
			}

			// Matched by Name rather than by reference, so a tapped item that is a different
			// instance with the same label still selects the list entry.
			var selectedDataLoggingItem = FullMemoryOptionsList.FirstOrDefault(x => x.Name == SelectedItem.Name);
			if (selectedDataLoggingItem != null)
			{
				selectedDataLoggingItem.IsSelected = true;
			}
		}

		/// <summary>
		/// Inverse of GetSamplesTime: turns a stored value back into the chosen display unit, with
		/// truncation, so 90000 ms shown in "min" becomes 1.
		/// </summary>
		protected uint GetSamplesTimeReversed(int choosenUnitIndex, string sampleValue, bool isRateValue)
		{
			uint displayTime = 0;

			if(isRateValue)
			{
				displayTime = GetSampleRateValueInUnitForm(choosenUnitIndex, sampleValue);
			}
            else
            {
				displayTime = GetSampleTimeValueInUnitForm(choosenUnitIndex, sampleValue);
			}

			return displayTime;
		}

		#region SUBMETHODS
		/// <summary>
		/// Input is in minutes; only "min", "hrs" and "days" are handled and any other unit gives
		/// 0. Example: 2880 in "days" gives 2.
		/// </summary>
		private uint GetSampleTimeValueInUnitForm(int choosenUnitIndex, string sampleValue)
		{
			string choosenUnit = Util.SampleTimeUnits[choosenUnitIndex];
			uint displayTime = 0;
			uint sampleTime = ConvertToUInt32(sampleValue);
			if (choosenUnit == "min")
			{
				displayTime = sampleTime;
			}
			if (choosenUnit == "hrs")
			{
				displayTime = sampleTime / 60;
			}
			if (choosenUnit == "days")
			{
				displayTime = sampleTime / (24 * 60);
			}
			return displayTime;
		}

		/// <summary>
		/// Input is in milliseconds; "ms", "sec" and "min" are handled and any other unit gives 0.
		/// Example: 5000 in "sec" gives 5.
		/// </summary>
		private uint GetSampleRateValueInUnitForm(int choosenUnitIndex, string sampleValue)
		{
			uint displayTime = 0;
			string choosenUnit = Util.SampleRateUnits[choosenUnitIndex];
			uint sampleRate = ConvertToUInt32(sampleValue);
			if (choosenUnit == "ms")
			{
				displayTime = sampleRate;
			}
			if (choosenUnit == "sec")
			{
				displayTime = sampleRate / 1000;
			}
			if (choosenUnit == "min")
			{
				displayTime = sampleRate / 60000;
			}
			return displayTime;
		}
		#endregion SUBMETHODS

		/// <summary>
		/// Reads the per-sample data size from device parameters and logs it; later storage checks
		/// use whatever _pdBytes holds at that moment.
		/// </summary>
		protected async Task GetPDBytesSizeFromIODD()
		{
			var deviceParameters = new GetDeviceParametersHelper();
			_pdBytes = await deviceParameters.GetPDBytesSize();
			ExtensionMethodHelper.WriteCustomLogsToConsole($"pdBytes {_pdBytes}", nameof(GetPDBytesSizeFromIODD));
		}

		/// <summary>
		/// Receives the page model itself as obj. It sets TimeValueError and, when the duration is
		/// valid, the low-storage warning; exceptions are only logged.
		/// </summary>
		protected void ValidateTimeValue(object obj)
		{
			try
			{
				// Cleared first, so every early return below leaves no storage warning.
				WarningLowStorageError = false;
				uint x = 0;
				if (!uint.TryParse((obj as BaseRecordingSettingsPageModel).SampleTimeValue.ToString(), out x))
				{
					TimeValueError = true;
					return;
				}
				else
                {
					if(x == 0)
                    {
						// Writing "0" re-enters this method through the setter once when the text
						// differs, for example "00". The nested call finds "0" already stored, so
						// the setter returns and recursion ends there.
						SampleTimeValue = "0";
						TimeValueError = true;
						return;
                    }
					// useDefaults is false, so out-of-range values are not replaced and the unit
					// index is left alone during validation.
					string samplesTimeExpanded = GetSamplesTime(choosenUnitIndex: ChoosenTimeIndex, sampleValue: ConvertToUInt32((obj as BaseRecordingSettingsPageModel).SampleTimeValue), isMinRequired: true, useDefaults: false);
					// Example: 400 days is 576000 minutes, above 525600, so it is rejected; 365
					// days is exactly 525600 and passes.
					if(ConvertToUInt32(samplesTimeExpanded) > ConvertToUInt32("525600"))
                    {
						TimeValueError = true;
						return;
                    }

					TimeValueError = false;
					// The storage check uses the current rate too, and may reset the rate's unit
					// index if that rate is zero or out of range.
					WarningLowStorageError = CheckBTPlugStorageSpace();
				}

			}
			catch (System.Exception e)
			{
				ExtensionMethodHelper.WriteCustomLogsToConsole(e.Message, nameof(ValidateTimeValue));
			}
		}

		/// <summary>
		/// Mirror of ValidateTimeValue for the rate: the value must parse, be non-zero and fit
		/// within 300000 ms.
		/// </summary>
		protected void ValidateRateValue(object obj)
		{
			try
			{
				WarningLowStorageError = false;
				uint x = 0;
				if (!uint.TryParse((obj as BaseRecordingSettingsPageModel).SampleRateValue.ToString(), out x))
				{
					RateValueError = true;
					return;
				}
				else
				{
					// Zero is normalized to "0" and flagged; the re-entrant setter call ends the
					// same way as for the time value.
					if (x == 0)
					{
						SampleRateValue = "0";
						RateValueError = true;
						return;
					}
					string sampleRateExpanded = GetSamplesTime(choosenUnitIndex: ChoosenRateIndex, sampleValue: ConvertToUInt32((obj as BaseRecordingSettingsPageModel).SampleRateValue), isMinRequired: false, useDefaults: false, isRateValue: true);

					if (ConvertToUInt32(sampleRateExpanded) > ConvertToUInt32("300000"))
					{
						RateValueError = true;
						return;
					}
					// With IsFromMultiAdaptor set, intervals below 500 ms are rejected too; for
					// example 0.3 sec cannot be typed, but 300 ms fails here.
					if (IsFromMultiAdaptor && ConvertToUInt32(sampleRateExpanded) < 500)
					{
						RateValueError = true;
						return;
					}
					else
					{
						RateValueError = false;
						// The storage warning is computed only after the rate passes every range
						// check.
						WarningLowStorageError = CheckBTPlugStorageSpace();
					}
				}
			}
			catch (System.Exception e)
			{
				ExtensionMethodHelper.WriteCustomLogsToConsole(e.Message, nameof(ValidateRateValue));
			}
		}
	}
}

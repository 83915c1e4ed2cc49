/*
 * Backs a parameter-configuration page whose four tag properties read from and write to the
 * current configuration step. Each tag finds its command by the parameter id held in
 * baseParamClass. A read takes the command's NewValue if one is set, otherwise its CurrentValue,
 * and applies the parameter's gradient and offset. A write reverses that conversion through Util
 * and stores the result as NewValue. Min and max bounds are cached per id the first time a value
 * is read. A separate restore flow asks for confirmation, queues a write command with a fixed id,
 * and listens through Rx for that id's response so it can show a toast and reset the matching
 * carousel page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using DrateMex.Classes;
using DrateMex.Classes.ParameterClasses;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using DrateMex.Pages;
using DrateMex.POC_Area.Pages;
using DrateMex.POC_Area.Pages.TCCSensorPages;
using DrateMex.Resources.Localization;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Queuing;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;

namespace DrateMex.POC_Area.PageModels
{
	public partial class ConfigureParameterisationBasePageModel : BasePageModel
	{
		#region Properties

		/// <summary>
		/// Cached bounds keyed by parameter id, filled by CheckMinMaxAvailable. GetValue calls
		/// ContainsKey on the upper dictionary, so both dictionaries must be assigned before any
		/// tag property is read.
		/// </summary>
		Dictionary<string, double> _validationUpperRange;
		Dictionary<string, double> _validationLowerRange;
		public ParameterBaseClass baseParamClass;
		private ConfigurationStep currentConfigurationStep;

		public ConfigureParameterisationBasePageModel()
		{
			baseParamClass = new ParameterBaseClass();
		}

		/// <summary>
		/// A new step changes the command every tag reads from, so all four tag properties raise
		/// change notifications along with the step itself.
		/// </summary>
		public ConfigurationStep CurrentConfigurationStep
		{
			get
			{
				return this.currentConfigurationStep;
			}
			set
			{
				if (Equals(this.currentConfigurationStep, value))
				{
					return;
				}
				this.currentConfigurationStep = value;
				this.RaisePropertyChanged("ApplicationTag");
				this.RaisePropertyChanged("FunctionalTag");
				this.RaisePropertyChanged("LocationTag");
				this.RaisePropertyChanged("InstallationDate");
				RaisePropertyChanged(nameof(CurrentConfigurationStep));
			}
		}

		#region ViewModel Binding Properties

		/// <summary>
		/// The setter compares the new text with the converted value shown by the getter. Writing
		/// the same displayed text therefore leaves NewValue unchanged.
		/// </summary>
		public string ApplicationTag
		{
			get
			{
				return GetValue(baseParamClass.ApplicationTag);
			}
			set
			{
				if (string.Equals(this.ApplicationTag, value, StringComparison.Ordinal))
				{
					return;
				}
				SetValue(baseParamClass.ApplicationTag, value);
				RaisePropertyChanged(nameof(ApplicationTag));

			}
		}


		public string FunctionalTag
		{
			get
			{
				return GetValue(baseParamClass.FunctionalTag);
			}
			set
			{
				if (string.Equals(this.FunctionalTag, value, StringComparison.Ordinal))
				{
					return;
				}
				SetValue(baseParamClass.FunctionalTag, value);
				RaisePropertyChanged(nameof(FunctionalTag));

			}
		}


		public string LocationTag
		{
			get
			{
				return GetValue(baseParamClass.LocationTag);
			}
			set
			{
				if (string.Equals(this.LocationTag, value, StringComparison.Ordinal))
				{
					return;
				}
				SetValue(baseParamClass.LocationTag, value);
				RaisePropertyChanged(nameof(LocationTag));
			}
		}

		public string InstallationDate
		{
			get
			{
				return GetValue(baseParamClass.InstallationDate);
			}
			set
			{
				if (string.Equals(this.InstallationDate, value, StringComparison.Ordinal))
				{
					return;
				}
				SetValue(baseParamClass.InstallationDate, value);
				RaisePropertyChanged(nameof(InstallationDate));
			}
		}

		public Dictionary<string, double> ValidationUpperRange
		{
			get
			{
				return _validationUpperRange;
			}

			// Replacing the bounds also raises notifications for the four tags, so bound views
			// read them again.
			set
			{
				if (Equals(this.ValidationUpperRange, value))
				{
					return;
				}
				this._validationUpperRange = value;
				this.RaisePropertyChanged("ApplicationTag");
				this.RaisePropertyChanged("FunctionalTag");
				this.RaisePropertyChanged("LocationTag");
				this.RaisePropertyChanged("InstallationDate");
				RaisePropertyChanged(nameof(ValidationUpperRange));

			}
		}


		public Dictionary<string, double> ValidationLowerRange
		{
			get
			{
				return _validationLowerRange;
			}

			set
			{
				if (Equals(this.ValidationLowerRange, value))
				{
					return;
				}
				this._validationLowerRange = value;
				this.RaisePropertyChanged("ApplicationTag");
				this.RaisePropertyChanged("FunctionalTag");
				this.RaisePropertyChanged("LocationTag");
				this.RaisePropertyChanged("InstallationDate");
				RaisePropertyChanged(nameof(ValidationLowerRange));
			}
		}


		/// <summary>
		/// Returns "" for a null id or when the step has no command for that id. Find casts every
		/// command in the step to ConfigurationCommand&lt;SingleValueCommandType&lt;object&gt;&gt;,
		/// so the step's commands are expected to be of that type.
		/// </summary>
		public string GetValue(string uniqueId)
		{
			if (uniqueId != null)
			{
				if (!ValidationUpperRange.ContainsKey(uniqueId))
				{
					// This runs on every read of an id that has no cached upper bound, including
					// ids whose max is null, which are never cached.
					this.CheckMinMaxAvailable(uniqueId);
				}
				if (this.CurrentConfigurationStep.ConfigurationCommands.Find(x => (((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId)) is ConfigurationCommand<SingleValueCommandType<object>>)
				{
					return ApplyConvertionRuleIfAny(uniqueId);
				}
				else
				{
					return "";
				}
			}
			else
			{
				return "";
			}

		}

		/// <summary>
		/// The shown value is converted back to device form first. If no command matches the id,
		/// the write is silently dropped.
		/// </summary>
		public void SetValue(string uniqueId, string newvalue)
		{
			newvalue = SetInvertConversionRule(uniqueId, newvalue);

			ConfigurationCommand<SingleValueCommandType<object>> step1Command =
				this.CurrentConfigurationStep.ConfigurationCommands.Find(x => (((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId)) as ConfigurationCommand<SingleValueCommandType<object>>;
			if (step1Command != null)
			{
				step1Command.CommandType.NewValue = newvalue;
			}
		}

		/// <summary>
		/// This expects a matching command whose MaxValue has a value; otherwise the dereference or
		/// .Value throws.
		/// </summary>
		public double GetReadOnlyMaxValue(string uniqueId)
		{
			return  (this.CurrentConfigurationStep.ConfigurationCommands.Find(x => (((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId)) as ConfigurationCommand<SingleValueCommandType<object>>).CommandType.DeviceParameterDto.MaxValue.Value;
		}

		public double GetReadOnlyMinValue(string uniqueId)
		{
			return (this.CurrentConfigurationStep.ConfigurationCommands.Find(x => (((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId)) as ConfigurationCommand<SingleValueCommandType<object>>).CommandType.DeviceParameterDto.MinValue.Value;
		}

		/// <summary>
		/// Both bounds are cached only when MaxValue is set, and MinValue is read at the same time,
		/// so it must have a value as well.
		/// </summary>
		public void CheckMinMaxAvailable(string uniqueId)
		{
			if (this.CurrentConfigurationStep.ConfigurationCommands.Find(x => (((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId)) is ConfigurationCommand<SingleValueCommandType<object>>)
			{
				if ((this.CurrentConfigurationStep.ConfigurationCommands.Find(x => (((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId)) as ConfigurationCommand<SingleValueCommandType<object>>).CommandType.DeviceParameterDto.MaxValue != null)
				{
					this.ValidationUpperRange.Add(uniqueId, GetReadOnlyMaxValue(uniqueId));
					this.ValidationLowerRange.Add(uniqueId, GetReadOnlyMinValue(uniqueId));
				}
			}

		}

		public string GetDescriptionText(string uniqueId)
		{
			return (this.CurrentConfigurationStep.ConfigurationCommands.Find(x => (((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId)) as ConfigurationCommand<SingleValueCommandType<object>>).CommandType.DeviceParameterDto.Description;
		}

		/// <summary>
		/// A pending edit in NewValue takes precedence over CurrentValue, so the page shows what
		/// will be written. Any exception, such as no matching command, is logged and turned into
		/// "".
		/// </summary>
		public string ApplyConvertionRuleIfAny(string uniqueId)
		{
			try
			{
				string BaseValue = string.Empty;
				if ((this.CurrentConfigurationStep.ConfigurationCommands.Find(x => (((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId)) as ConfigurationCommand<SingleValueCommandType<object>>).CommandType.NewValue == null)
				{
					BaseValue = (this.CurrentConfigurationStep.ConfigurationCommands.Find(x => (((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId)) as ConfigurationCommand<SingleValueCommandType<object>>).CommandType.CurrentValue;
				}
				else
				{
					BaseValue = (this.CurrentConfigurationStep.ConfigurationCommands.Find(x => (((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId)) as ConfigurationCommand<SingleValueCommandType<object>>).CommandType.NewValue;
				}
				BaseValue = SetConverSionRule(uniqueId, BaseValue);
				return BaseValue;

			}
			catch (Exception err)
			{
				Console.WriteLine(err.Message);
				return "";
			}

		}

		/// <summary>
		/// A device value of the parameter in the form shown: raw × gradient + offset when its IODD conversion rule has them.
		/// </summary>
		public string SetConverSionRule(string uniqueId, string value)
		{
			DeviceParameterEditEntryDto editEntry = (this.CurrentConfigurationStep?.ConfigurationCommands.Find(x => (((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId)) as ConfigurationCommand<SingleValueCommandType<object>>)?.CommandType.DeviceParameterDto;
			double? gradient = editEntry?.ConversationRule?.Gradient;
			// A comma is replaced with a dot so "2,5" parses as 2.5, but "1,000.5" becomes
			// "1.000.5", fails to parse and is returned unchanged. Example: gradient 0.1, offset
			// -40 and value "250" give 250 × 0.1 − 40 = −15, formatted in the current culture. A
			// missing or zero gradient, or an unparsable value, returns the input as it is.
			if (gradient.HasValue && gradient.Value != 0 && double.TryParse(value?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double raw))
			{
				return (raw * gradient.Value + (editEntry.ConversationRule.Offset ?? 0)).ToString(CultureInfo.CurrentCulture);
			}
			return value;
		}

		/// <summary>
		/// A shown value of the parameter back in the device's form (the reverse of SetConverSionRule).
		/// </summary>
		public string SetInvertConversionRule(string uniqueId, string value)
		{
			DeviceParameterEditEntryDto editEntry = (this.CurrentConfigurationStep?.ConfigurationCommands.Find(x => (((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId)) as ConfigurationCommand<SingleValueCommandType<object>>)?.CommandType.DeviceParameterDto;
			return Util.GetNormalizedParameterValue(editEntry, value);
		}
		#endregion
		#endregion
		#region Restore factory settings
		/// <summary>
		/// Ids of queued restore commands still waiting for a response. The Rx filter reads this
		/// list, and the subscription is disposed once it is empty.
		/// </summary>
		private readonly List<int> CommandIdsToListen = new List<int>();

		public Command<string> OnRestoreFactorySettingsClickedCommand
		{
			get
			{
				return new Command<string>(FireRestoreCommandEvent);
			}
		}
		private async void FireRestoreCommandEvent(string currentSensor)
		{
			// The command parameter must be an integer string, because int.Parse throws otherwise.
			// Its value decides which page is reset after a successful restore.
			ISMVQ = int.Parse(currentSensor);
			zennetraDialogObject restoreFactoryDialog = new zennetraDialogObject
			{
				Title = cmnLocalization.pvrResource.DlgFactoryRestoreTitle,
				Caption = cmnLocalization.pvrResource.DlgFactoryResetMessage,
				IsCancelAvailable = true,
				IsEntryAffordable = false,
				PosButtonText = cmnLocalization.pvrResource.DlgFactoryResetRestoreButtonText,
				NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel,
			};
			// The handler is attached before the popup is pushed and detached inside the handler,
			// so each dialog triggers at most one restore.
			restoreFactoryDialog.PopupPageClosed += ResetFactorySettingsPageClosed;
			await Application.Current.MainPage.Navigation.PushPopupAsync(new POC_Area.Pages.DialogPopupPage(restoreFactoryDialog)).ConfigureAwait(true);
		}

		async void ResetFactorySettingsPageClosed(object sender, EventArgs e)
		{
			zennetraDialogObject restoreFactoryDialog = sender as zennetraDialogObject;
			restoreFactoryDialog.PopupPageClosed -= this.ResetFactorySettingsPageClosed;
			if (!restoreFactoryDialog.PosResult)
				return;

			await ShowWaitCursor().ConfigureAwait(true);
			// When ISMVQ is 1, the current unit is reset to DefaultUnit and the passed unit is
			// cleared before the command is sent.
			if (ISMVQ == 1)
			{
				ParameterConfigurationSingleton.TCCCurrentUnit = DefaultUnit;
				ParameterConfigurationSingleton.TCCPassedUnit = string.Empty;
			}
			// The subscriber is attached before the command is queued so that an early response is
			// not missed.
			AddRestoreSubscriber();
			QueueRestoreCommand();
		}

		#region Queue Restore Factory Settings Command
		void AddRestoreSubscriber()
		{
			// Errors from the stream are swallowed. Each response is passed back to the main
			// thread because its handler drives popups and pages.
			var observer = Observer.Create<IoTCommandResponseEventArgs>(

				result =>
				{
					Device.BeginInvokeOnMainThread(() => HandleRestoreCommandResponse(result));
				},
				onerror =>
				{
					// ignore the error and let other execute.
				},
				() =>
				{
				}
			);
			// Listens to QueueProcessor.Instance's CommandResponseReceived event and keeps only
			// responses whose CommandId is in CommandIdsToListen. It observes them on a new thread
			// before the observer dispatches to the main thread.
			RestoreCommandSubscription = Observable
			   .FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
			   .Where(x => CommandIdsToListen.Contains(x.EventArgs.CommandId))
			   .Select(x => x.EventArgs)
			   .ObserveOn(NewThreadScheduler.Default)
			   .Subscribe(observer);
		}

		private void QueueRestoreCommand()
		{
			string value = "82";
			 // App.SelectedPortNumber must have a value, since .Value is read directly.
			 var commandItem = new IoTCoreRequest().CreateIoLinkWriteCommand(App.SelectedPortNumber.Value, 2,0x0000,value);
			commandItem.CommandId = RESTORE_SETTINGS_COMMAND;
			// The id is registered before SendCommand so that the response passes the filter even
			// if it arrives immediately.
			CommandIdsToListen.Add(commandItem.CommandId);
			commandItem.SendCommand(true);

		}

		private const int RESTORE_SETTINGS_COMMAND = 873;
		private IDisposable RestoreCommandSubscription;

		/// <summary>
		/// The wait popup is hidden for every response. Only response codes 200 and 80 count as
		/// success; any other code shows nothing further.
		/// </summary>
		async void HandleRestoreCommandResponse(IoTCommandResponseEventArgs result)
		{
			await HideWaitPopup();

			CommandIdsToListen.Remove(result.CommandId);

			if (result.CommandId == RESTORE_SETTINGS_COMMAND)
			{
				if (result.ResponseCode == 200 || result.ResponseCode == 80)
				{
					// The toast stays up for 1.5 s and is then popped. If ISMVQ is 0, chart data
					// is cleared and the parameter carousel is reset; if it is 1, the TCC carousel
					// is reset; any other value resets nothing.
					await PopupNavigation.Instance.PushAsync(new zennetraPopupToastPage(cmnLocalization.pvrResource.TxtRestoreSuccess, ToastPopupIcon.Ok), true);
					if (PopupNavigation.Instance.PopupStack.Count > 0)
					{
						await Task.Delay(1500);
						await PopupNavigation.Instance.PopAsync(true);
					}
					if (ISMVQ == 0)
					{
						ConfigureSSCPage._ChartData.Clear();
						ParameterizationCarouselPage.OnResetCounterButtonClickedDelegate.Invoke();

					}
					else if (ISMVQ == 1)
					{
						TCCParameterizationCarouselPage.OnResetCounterButtonClickedDelegate.Invoke();
					}
				}
			}

			// Once no restore ids are pending, the subscription is disposed; the next restore
			// creates a new one in AddRestoreSubscriber.
			if (CommandIdsToListen.Count == 0)
			{
				RestoreCommandSubscription?.Dispose();
			}


		}
		#endregion
		#endregion

		/// <summary>
		/// Set from the restore command's parameter. The value 1 resets the TCC unit, and 0 or 1
		/// select which page is reset after success.
		/// </summary>
		int ISMVQ;

		/// <summary>
		/// Includes a leading space before the unit symbol.
		/// </summary>
		string DefaultUnit = " °C";
	}
}

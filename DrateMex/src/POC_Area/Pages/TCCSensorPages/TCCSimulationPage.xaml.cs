/*
 * Runs a sensor simulation screen, with three groups of selectable buttons, two sliders and a
 * picker. Each control reads and writes a value in configuration step 4 of the shared
 * ParameterConfigurationSingleton, at command index 0 (start/stop), 1 (picker), 2 (temperature) or
 * 3 (reference temperature). The constructor builds the button groups from the stored values, and
 * OnAppearing binds the page model and menu and then fills the sliders. Picking a state button or
 * moving a slider writes back to the same index, so index 2 or 3 holds either a number or a state
 * code. Start and stop queue a write command and listen for its response by command id, then store
 * the confirmed state at index 0.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.Controls.RightSideMasterDetailPage;
using DrateMex.Controls.SelectableButtons;
using DrateMex.POC_Area.PageModels;
using Newtonsoft.Json.Linq;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Queuing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DrateMex.Classes.ParameterizationConfiguration;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.Classes;
using DrateMex.POC_Area.PageModels.TCCSensorPageModels;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using SelectableButton = DrateMex.Controls.SelectableButtons.SelectableButtons.SelectableButton;

namespace DrateMex.POC_Area.Pages.TCCSensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TCCSimulationPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        /// <summary>
        /// Backing field for ViewModel. It stays null until OnAppearing reads BindingContext, so
        /// any work done in the constructor runs without a page model.
        /// </summary>
        TCCSimulationPageModel vm;
        /// <summary>
        /// Static hook set to the most recently constructed page's UpdateUI, which lets other code
        /// rebuild the button groups and sliders; a newer page replaces it.
        /// </summary>
        public static UpdateUIDelegate UpdateUIDelegateCallback;

        private List<SelectableButton> selectableButtonsSimulationType;

        private List<SelectableButton> selectableButtonsRefTempSimulation;

        private List<SelectableButton> selectableButtonsStartStop;

        /// <summary>
        /// Command id given to the start request and matched in HandleRestoreCommandResponse to
        /// store "1" at index 0.
        /// </summary>
        private const int START_SIMULATION = 123;

        /// <summary>
        /// Command id given to the stop request and matched in HandleRestoreCommandResponse to
        /// store "0" at index 0.
        /// </summary>
        private const int STOP_SIMULATION = 134;

        /// <summary>
        /// Live subscription to queue responses. AddResetSubscriber sets it, and
        /// HandleRestoreCommandResponse disposes it once no command ids are pending.
        /// </summary>
        private IDisposable RestoreCommandSubscription = null;

        /// <summary>
        /// Temp_Index and Ref_Temp_Index are indexes into the commands of configuration step 4,
        /// used by GetParameterValue to decide when to refresh the slider ranges.
        /// </summary>
        public int Temp_Index = 2;
        public int Ref_Temp_Index = 3;

        /// <summary>
        /// Ids of queued commands whose responses are still awaited; the response filter passes
        /// only events whose CommandId is in this list.
        /// </summary>
        List<int> CommandIdsToListen = new List<int>();
        public TCCSimulationPage()
        {
            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false);
            // Builds the button groups before the view model exists. InitializeViewModelProperties
            // therefore does nothing here, and OnAppearing calls it again.
            UpdateUI();

            UpdateUIDelegateCallback = UpdateUI;
        }

        /// <summary>
        /// Rebuilds all three button groups from the stored parameter values, then refreshes the
        /// view model and sliders; the constructor runs it and also exposes it through
        /// UpdateUIDelegateCallback.
        /// </summary>
        private void UpdateUI()
        {
            AddSimulationsType();
            AddRefTempSimulationsType();
            AddStartStopSimulationsType();
            InitializeViewModelProperties();
        }

        TCCSimulationPageModel ViewModel
        {
            get => vm;
            set
            {
                if (Equals(vm, value))
                    return;
                vm = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public List<SelectableButton> SelectableButtonsForSimulationType
        {
            get { return selectableButtonsSimulationType; }
            set
            {
                if (Equals(SelectableButtonsForSimulationType, value))
                    return;
                selectableButtonsSimulationType = value;
                OnPropertyChanged(nameof(SelectableButtonsForSimulationType));
            }
        }

        public List<SelectableButton> SelectableButtonsForRefTempSimulationType
        {
            get { return selectableButtonsRefTempSimulation; }
            set
            {
                if (Equals(SelectableButtonsForRefTempSimulationType, value))
                    return;
                selectableButtonsRefTempSimulation = value;
                OnPropertyChanged(nameof(SelectableButtonsForRefTempSimulationType));
            }
        }

        public List<SelectableButton> SelectableButtonsForStartStop
        {
            get { return selectableButtonsStartStop; }
            set
            {
                if (Equals(SelectableButtonsForStartStop, value))
                    return;
                selectableButtonsStartStop = value;
                OnPropertyChanged(nameof(SelectableButtonsForStartStop));
            }
        }

        /// <summary>
        /// Each of these command properties creates a new Command on every read, and each wraps one
        /// of the selection handlers below.
        /// </summary>
        public Command<SelectableButton> OnButtonSelectedCommand => new Command<SelectableButton>(OnButtonSelected);

        public Command<SelectableButton> OnRefTempButtonSelectedCommand => new Command<SelectableButton>(OnRefTempButtonSelected);

        public Command<SelectableButton> OnStartStopButtonSelectedCommand => new Command<SelectableButton>(OnStartStopButtonSelected);

        /// <summary>
        /// Stores the chosen button's State as the text of parameter 2 (for example "32760" for the
        /// OL button), replacing any temperature the slider wrote, then greys out the slider for
        /// non-Time states.
        /// </summary>
        private void OnButtonSelected(SelectableButton obj)
        {
            SetParameterValue(2, obj.State.ToString());
            DisableTempSliders(obj.State);
           
        }

        /// <summary>
        /// Same as OnButtonSelected but for parameter 3 and the reference temperature slider.
        /// </summary>
        private void OnRefTempButtonSelected(SelectableButton obj)
        {
            SetParameterValue(3, obj.State.ToString());
            DisableRefTempSliders(obj.State);
        }



        /// <summary>
        /// Subscribes to responses first, then queues stop for State 0 or start for State 1; any
        /// other state only adds the subscription.
        /// </summary>
        private void OnStartStopButtonSelected(SelectableButton obj)
        {
            AddResetSubscriber();
            if (obj.State == 0)
            {
                QueueStopSimulationCommand();
            }
            else if (obj.State == 1)
            {
                QueueStartSimulationCommand();
            }
        }


        /// <summary>
        /// Disables and dims the temperature slider for the five non-Time states offered by
        /// AddSimulationsType and enables it for any other value. For example, state 1 (Time) or a
        /// stored temperature such as 21 leaves it enabled. The change is posted to the main thread
        /// because callers may not be on it.
        /// </summary>
        private void DisableTempSliders(int state)
        {

            Device.BeginInvokeOnMainThread( () =>
            {
                switch (state)
                {
                    case -32762:
                    case -32760:
                    case 32760:
                    case 32762:
                    case 32764:
                        TempSlider.IsEnabled = false;
                        TempStackLayout.Opacity = 0.5;
                        TempValue.Opacity = 0.5;
                        break;
                    default:
                        TempSlider.IsEnabled = true;
                        TempStackLayout.Opacity = 1;
                        TempValue.Opacity = 1;
                        break;
                }


            });


        }

        /// <summary>
        /// Like DisableTempSliders, but only for the three non-Time states in the reference button
        /// group; -32762 and 32762 leave this slider enabled.
        /// </summary>
        private void DisableRefTempSliders(int state)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                switch (state)
                {
                    case -32760:
                    case 32760:
                    case 32764:
                        RefTempSlider.IsEnabled = false;
                        RefTempStack.Opacity = 0.5;
                        RefTempLabel.Opacity = 0.5;
                        break;
                    default:
                        RefTempSlider.IsEnabled = true;
                        RefTempStack.Opacity = 1;
                        RefTempLabel.Opacity = 1;
                        break;
                }
            });

        }

        #region IOT CORE

        /// <summary>
        /// Turns the QueueProcessor.Instance event named "CommandResponseReceived" into an
        /// observable. Only responses whose CommandId is pending are kept, and they are handled on
        /// a new thread. Each call stores its subscription in RestoreCommandSubscription; the error
        /// and completion callbacks are empty.
        /// </summary>
        private void AddResetSubscriber()
        {
            IObserver<IoTCommandResponseEventArgs> observer = Observer.Create<IoTCommandResponseEventArgs>(
                (IoTCommandResponseEventArgs result) =>
                {
                    HandleRestoreCommandResponse(result);
                }, (Exception onerror) =>
                {
                }, () =>
                {
                });

            RestoreCommandSubscription = Observable.FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived").
           Where((x) =>
           {
               return CommandIdsToListen.Contains(x.EventArgs.CommandId);
           })
           .Select((x) =>
           {
               return x.EventArgs;
           })
           .ObserveOn(NewThreadScheduler.Default)
           .Subscribe(observer);
        }

        /// <summary>
        /// Builds a write command for the selected port, tags it with START_SIMULATION and sends
        /// it, then adds the id to the pending list so its response passes the filter.
        /// </summary>
        private void QueueStartSimulationCommand()
        {
            IoTCoreRequest _command = new IoTCoreRequest().CreateIoLinkWriteCommand(App.SelectedPortNumber.Value, 2, 0, "B0");
            _command.CommandId = START_SIMULATION;
            _command.SendCommand(true);
            CommandIdsToListen.Add(_command.CommandId);
        }

        /// <summary>
        /// Same as QueueStartSimulationCommand but with the "B1" payload and the STOP_SIMULATION
        /// id.
        /// </summary>
        private void QueueStopSimulationCommand()
        {
            IoTCoreRequest _command = new IoTCoreRequest().CreateIoLinkWriteCommand(App.SelectedPortNumber.Value, 2, 0, "B1");
            _command.CommandId = STOP_SIMULATION;
            _command.SendCommand(true);
            CommandIdsToListen.Add(_command.CommandId);
        }

        /// <summary>
        /// Runs on the scheduler thread. It removes the id from the pending list and stores the
        /// confirmed state at index 0, in both the new value and the device parameter. When the
        /// pending list becomes empty, it ends the subscription.
        /// </summary>
        private void HandleRestoreCommandResponse(IoTCommandResponseEventArgs result)
        {
            CommandIdsToListen.Remove(result.CommandId);
            var contentVal = (result.Content as JObject)?.Value<string>("value");

            switch (result.CommandId)
            {
                case START_SIMULATION:
                    SetParameterValue(0, "1", true);
                    break;
                case STOP_SIMULATION:
                    SetParameterValue(0, "0", true);
                    break;
                default:
                    break;
            }

            if (CommandIdsToListen.Count == 0)
            {
                RestoreCommandSubscription?.Dispose();
                RestoreCommandSubscription = null;
            }
        }

        #endregion

        /// <summary>
        /// Binds the page model from BindingContext and registers this page with it. It then loads
        /// menu "tcc_231" at position 4, hooks the menu close icon and announces "DataLoaded".
        /// Sliders are filled last because only now is ViewModel set.
        /// </summary>
        protected override void OnAppearing()
        {
            ViewModel = BindingContext as TCCSimulationPageModel;

            ViewModel.IRightSideMasterDetailPage = this;
            SlideMenu = ViewModel.GetMenu("tcc_231", 4);

            ViewModel.HamburgerSlideMenu.CloseIconTapped += CloseDrawer;

            try
            {
                MessagingCenter.Send<ContentPage>(this, "DataLoaded");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            InitializeViewModelProperties();


        }

        /// <summary>
        /// Handler for the menu's close icon; hides the slide menu only when it is shown.
        /// </summary>
        private void CloseDrawer(object sender, EventArgs e)
        {
            if (SlideMenu.IsShown)
            {
                HideMenu();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public async void CustomBackButtonPressed(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Toggles the slide menu between shown and hidden.
        /// </summary>
        public void OnHamBurgerButtonClicked(object sender, EventArgs eventArgs)
        {
            if (!SlideMenu.IsShown)
            {
                ShowMenu();
            }
            else
            {
                HideMenu();
            }
        }

        public void CloseDrawerMenu()
        {
            HideMenu();
        }
        public void OnPageSelected(int selectedPageIndex)
        {

        }

        public void OnParameterizationScreenSelected()
        {

        }

        public void OnMasterOverviewScreenSelected()
        {

        }

        /// <summary>
        /// Removes OnResposeDataReceived from the process value change event; the handler itself
        /// has an empty body.
        /// </summary>
        public void OnCockpitScreenSelected()
        {
            DrateMex.Classes.ProcessValueProvider.ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
        }

        public void OnResposeDataReceived(object sender, EventArgs eventArgs)
        {
        }

        public void NavigateToHelpScreen()
        {

        }

        public void NavigateAdapterList()
        {
        }

        public void OnReadFromDeviceClicked()
        {

        }

        /// <summary>
        /// Writes a value, as text, into the command at the given index of configuration step 4;
        /// nothing happens when no steps are loaded. With inDeviceParameter set, as in start/stop
        /// responses, the device parameter's Value is also overwritten.
        /// </summary>
        private void SetParameterValue(int index, string value, bool inDeviceParameter = false)
        {

            if (ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Count > 0)
            {
                var configurtionCommand = ParameterConfigurationSingleton.GetInstance().ConfigurationSteps[4].ConfigurationCommands[index] as ConfigurationCommand<DrateMex.Classes.ParameterizationConfiguration.CommandTypes.SingleValueCommandType<object>>;
                configurtionCommand.CommandType.NewValue = value;
                if (inDeviceParameter)
                {
                    configurtionCommand.CommandType.DeviceParameterDto.DeviceParameter.Value = value;
                }
            }
        }

        public void OnSimulationScreenSelected()
        {
        }

        public void OnDeviceInfoClicked()
        {
        }

        public void NavigateToRecordingSettings()
        {
        }

        public void NavigateToRecordedData()
        {
        }

        public void FinishedWritingParameterValuesOnDevice(int delayDuration)
        {

        }

        /// <summary>
        /// Shows the value with two decimals plus the current unit and stores it at index 2. For
        /// example, 21.456 becomes "21.46" on the label and in the parameter.
        /// </summary>
        private void TempSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            TempValue.Text = e.NewValue.ToString("0.00") + ParameterConfigurationSingleton.TCCCurrentUnit;
            SetParameterValue(2, e.NewValue.ToString("0.00"));
        }

        /// <summary>
        /// Same as TempSlider_ValueChanged for the reference temperature label and index 3.
        /// </summary>
        private void RefTempSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            RefTempLabel.Text = e.NewValue.ToString("0.00") + ParameterConfigurationSingleton.TCCCurrentUnit;
            SetParameterValue(3, e.NewValue.ToString("0.00"));
        }

        /// <summary>
        /// Stores the picker's selected position, for example "2", at index 1;
        /// InitializeViewModelProperties reads it back to restore the selection.
        /// </summary>
        private void TimePicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetParameterValue(1, TimePicker.SelectedIndex.ToString());
        }

        #region helper methods 
        /// <summary>
        /// Copies stored temperatures into the view model and sliders. A value found in
        /// ExtensionMethodHelper.ErroneousValues is shown as 0 instead, and the slider is not
        /// moved. Slider errors are caught and logged, so the picker still gets set. Without a view
        /// model, nothing is done.
        /// </summary>
        private void InitializeViewModelProperties()
        {
            if (ViewModel != null)
            {


                var value = double.Parse(GetParameterValue(2));
                if ((!ExtensionMethodHelper.ErroneousValues().Contains(value)))
                {
                    ViewModel.Temprature = double.Parse(GetParameterValue(Temp_Index));
                    try
                    {

                        TempSlider.Value = ViewModel.Temprature;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
                else
                {
                    ViewModel.Temprature = 0;
                }

                var erroneous_value = double.Parse(GetParameterValue(3));

                if ((!ExtensionMethodHelper.ErroneousValues().Contains(erroneous_value)))
                {
                    ViewModel.ReferenceTemprature = double.Parse(GetParameterValue(Ref_Temp_Index));
                    try
                    {
                        RefTempSlider.Value = ViewModel.ReferenceTemprature;
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }


                }
                else
                {
                    ViewModel.ReferenceTemprature = 0;
                }


                TimePicker.SelectedIndex = (int)double.Parse(GetParameterValue(1));
            }
        }

        /// <summary>
        /// Reads CurrentValue of the command at the given index in step 4 and normalises it through
        /// a double with the "0.##" format. For example, "21.50" becomes "21.5" and "3.14159"
        /// becomes "3.14".
        /// </summary>
        private string GetParameterValue(int index)
        {
            string value = string.Empty;
            if (ParameterConfigurationSingleton.GetInstance().ConfigurationSteps.Count > 0)
            {
                var configurtionCommand = ParameterConfigurationSingleton.GetInstance().ConfigurationSteps[4].ConfigurationCommands[index] as ConfigurationCommand<DrateMex.Classes.ParameterizationConfiguration.CommandTypes.SingleValueCommandType<object>>;
                if (configurtionCommand.CommandType.CurrentValue != null)
                    value = configurtionCommand.CommandType.CurrentValue;
                // Side effect: reading index 2 or 3 also copies that parameter's min/max and their
                // formatted text into the view model's temperature range, but only once a view
                // model exists.
                if (index == Temp_Index || index == Ref_Temp_Index)
                {
                    if (ViewModel != null)
                    {
                        ViewModel.TempratureHighRange = (float)(configurtionCommand.CommandType.DeviceParameterDto?.MaxValue);
                        ViewModel.TempratureLowRange = (float)(configurtionCommand.CommandType.DeviceParameterDto?.MinValue);
                        ViewModel.TempratureHighRangeText = configurtionCommand.CommandType.DeviceParameterDto?.MaxValueFormat;
                        ViewModel.TempratureLowRangeText = configurtionCommand.CommandType.DeviceParameterDto?.MinValueFormat;
                    }
                }
            }
            double patternCounter = Convert.ToDouble(value);
            return patternCounter.ToString("0.##");
        }

        #endregion

        /// <summary>
        /// Builds the temperature state buttons, each pairing a State code with its title. It
        /// preselects the button matching the stored value at index 2 and sets the slider's enabled
        /// state from the same value.
        /// </summary>
        private void AddSimulationsType()
        {
            SelectableButtonsForSimulationType = new List<SelectableButton>
            {
               new SelectableButton()
                {
                   State = 1,
                   Title = "Time",
                   IsSelected = true,
                },

                new SelectableButton()
                {
                    State = 32762,
                    Title = "cr.OL",
                    IsSelected = false,
                },
                new SelectableButton()
                {
                    State = 32760,
                    Title = "OL",
                    IsSelected = false,
                },
                new SelectableButton()
                {
                    State = -32760,
                    Title = "UL",
                    IsSelected = false,
                },
              
                new SelectableButton()
                {
                    State = -32762,
                    Title = "cr.UL",
                    IsSelected = false,
                },

                 new SelectableButton()
                 {
                     State = 32764,
                     Title = "Err",
                     IsSelected = false,
                 },
            };

            SelectableButtonsForSimulation.ButtonList = SelectableButtonsForSimulationType;
            SelectableButtonsForSimulation.OnButtonSelectCommand = OnButtonSelectedCommand;
            SelectableButtonsForSimulation.ButtonValue = GetFreeInputButtonState((int)double.Parse(GetParameterValue(2))).ToString();
            DisableTempSliders((int)double.Parse(GetParameterValue(2)));

            SelectableButtonsForSimulation.DisableDirtyLogic = true;

        }

        /// <summary>
        /// Maps a stored value to the button that should be selected. A value in the error list is
        /// its own state, and anything else selects Time (1). For example, 32760 returns 32760 and
        /// 25 returns 1.
        /// </summary>
        public int GetFreeInputButtonState(int value)
        {
            List<int> errValue = new List<int> { 32762, 32760, -32760, -32762, 32764 };
            if (errValue.Contains(value))
                return value;
            else
                return 1; //For time state
        }

        /// <summary>
        /// Reference temperature version of AddSimulationsType, offering only Time, OL, UL and Err
        /// and reading index 3.
        /// </summary>
        private void AddRefTempSimulationsType()
        {
            SelectableButtonsForRefTempSimulationType = new List<SelectableButton>
            {
                new SelectableButton()
                {
                    State = 1,
                    Title = "Time",
                    IsSelected = true,
                },

                new SelectableButton()
                {
                    State = 32760,
                    Title = "OL",
                    IsSelected = false,
                },
                new SelectableButton()
                {
                    State = -32760,
                    Title = "UL",
                    IsSelected = false,
                },
              

                 new SelectableButton()
                 {
                     State = 32764,
                     Title = "Err",
                     IsSelected = false,
                 },
            };
            SelectableButtonsForSimulationRef.ButtonList = SelectableButtonsForRefTempSimulationType;
            SelectableButtonsForSimulationRef.OnButtonSelectCommand = OnRefTempButtonSelectedCommand;
            SelectableButtonsForSimulationRef.ButtonValue = GetFreeInputButtonState((int)double.Parse(GetParameterValue(3))).ToString();
            DisableRefTempSliders((int)double.Parse(GetParameterValue(3)));
            SelectableButtonsForSimulationRef.DisableDirtyLogic = true;


        }

        /// <summary>
        /// Builds the Start (State 1) and Stop (State 0) buttons and selects the one matching the
        /// value stored at index 0. For example, a stored "1" selects Start.
        /// </summary>
        private void AddStartStopSimulationsType()
        {
          
            SelectableButtonsForStartStop = new List<SelectableButton>
            {
               new SelectableButton()
                {
                   State = 1,
                   Title = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnStart,
                   IsSelected = false,
                },

                new SelectableButton()
                {
                    State = 0,
                    Title =DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnStop,
                    IsSelected = true,
                },

            };

            SelectableButtonsForSimulationStartStop.ButtonList = SelectableButtonsForStartStop;
            SelectableButtonsForSimulationStartStop.OnButtonSelectCommand = OnStartStopButtonSelectedCommand;
            SelectableButtonsForSimulationStartStop.ButtonValue = ((int)double.Parse(GetParameterValue(0))).ToString();

            SelectableButtonsForSimulationStartStop.DisableDirtyLogic = true;
        }

    }
}

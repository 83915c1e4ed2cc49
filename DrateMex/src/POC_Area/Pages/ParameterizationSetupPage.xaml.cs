/*
 * Binds the view to a ConfigureSSCPageModel. It builds a four-entry button list for the Pin5
 * parameter, and picking a button writes that button's state, as a string, back to Pin5Value.
 * Three background elements are tinted when the configuration command for their parameter holds a
 * new value that differs from its current one. The tints are set once at construction and
 * recomputed in each switch's Toggled handler.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.POC_Area.PageModels;
using static DrateMex.Controls.SelectableButtons.SelectableButtons;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using DrateMex.Resources.Localization.cmnLocalization;

namespace DrateMex.POC_Area.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterizationSetupPage : ContentView
    {
        #region Properties
        private List<SelectableButton> _SelectableButtons;
        public List<SelectableButton> SelectableButtons
        {
            get => _SelectableButtons;
            set
            {
                // Raises PropertyChanged only when the new list differs from the stored one, so
                // assigning the same list again notifies nobody.
                if(object.Equals(SelectableButtons,value))
                {
                    return;
                }

                _SelectableButtons = value;
                OnPropertyChanged(nameof(SelectableButtons));
            }
        }
        #endregion

        #region Constructor
        public ParameterizationSetupPage(ConfigureSSCPageModel pvrConfigureSSCPageModel)
        {
            try
            {
                InitializeComponent();
                // BindingContext must be assigned before SetDefaultColors, which reads it back as
                // the page model.
                BindingContext = pvrConfigureSSCPageModel;
                SetupSelectableButtonsView();
                SelectableButtonsView.ParamName = pvrConfigureSSCPageModel.sscParamClass.Pin5;
                SelectableButtonsView.ButtonValue = pvrConfigureSSCPageModel.Pin5Value;
                SetDefaultColors();
            }
            catch(Exception ex)
            {
                // Any failure during setup is only written to the console, so the view can stay
                // partly initialized.
                Console.WriteLine(ex.Message);
            }
        }

        private void SetupSelectableButtonsView()
        {
            // Only the ERROR entry starts selected, so that button is highlighted until the user
            // picks another.
            SelectableButtons = new List<SelectableButton>
            {
                new SelectableButton(){State = 0, Title = "OPEN", IsSelected = false},
                new SelectableButton(){State = 1, Title = "CLOSE", IsSelected = false},
                new SelectableButton(){State = 2, Title = "SEAT", IsSelected = false},
                new SelectableButton(){State = -32768, Title = "ERROR", IsSelected = true},
            };

            SelectableButtonsView.ButtonList = SelectableButtons;  
            // The buttons view calls this command on a selection, which routes the chosen button
            // to OnButtonSelected.
            SelectableButtonsView.OnButtonSelectCommand = OnButtonSelectedCommand;
        }

        private void SetDefaultColors()
        {
            var viewModel = BindingContext as ConfigureSSCPageModel;
            LocalParameterSwitchBackground.BackgroundColor = ReturnCurrentColor(viewModel.sscParamClass.DeviceAccessLocksLocalParameterization);
            LocStatusBackground.BackgroundColor = ReturnCurrentColor(viewModel.sscParamClass.Loc);
            DataStorageSwitchBackground.BackgroundColor = ReturnCurrentColor(viewModel.sscParamClass.DeviceAccessLocksDataStorage);
        }

        /// <summary>
        /// Each read of this property creates a new Command around OnButtonSelected.
        /// </summary>
        public Command<SelectableButton> OnButtonSelectedCommand => new Command<SelectableButton>(OnButtonSelected);

        /// <summary>
        /// Stores the state's text form, so OPEN writes "0" and ERROR writes "-32768".
        /// </summary>
        void OnButtonSelected(SelectableButton selectableButton)
        {
            (BindingContext as ConfigureSSCPageModel).Pin5Value = selectableButton.State.ToString();
        }

        /// <summary>
        /// Each toggle handler recomputes its tint from the configuration command rather than from
        /// e.Value.
        /// </summary>
        private void LocalParameterSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            var viewModel = BindingContext as ConfigureSSCPageModel;
            LocalParameterSwitchBackground.BackgroundColor = ReturnCurrentColor(viewModel.sscParamClass.DeviceAccessLocksLocalParameterization);
        }
        private void LocSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            var viewModel = BindingContext as ConfigureSSCPageModel;
            LocStatusBackground.BackgroundColor = ReturnCurrentColor(viewModel.sscParamClass.Loc);
        }

        private void DataStorageSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            var viewModel = BindingContext as ConfigureSSCPageModel;
            DataStorageSwitchBackground.BackgroundColor = ReturnCurrentColor(viewModel.sscParamClass.DeviceAccessLocksDataStorage);
        }

        /// <summary>
        /// Returns the SwitchOnColor resource only when the command has a non-null NewValue that
        /// differs from CurrentValue; an unset NewValue, or one equal to CurrentValue, gives
        /// Transparent.
        /// </summary>
        private Color ReturnCurrentColor(string uniqueId)
        {
            var currentValue = ReturnCommandType(uniqueId);
            if (currentValue.CommandType.NewValue != null && currentValue.CommandType.NewValue != currentValue.CommandType.CurrentValue)
            {
                return (Color)Xamarin.Forms.Application.Current.Resources["SwitchOnColor"];
            }
            else
            {
                return Color.Transparent;
            }
        }

        /// <summary>
        /// Returns the first command in the current step whose device parameter name equals
        /// uniqueId. Commands without a DeviceParameterDto never match, and the result is null if
        /// nothing matches or the match is of another type.
        /// </summary>
        private ConfigurationCommand<SingleValueCommandType<object>> ReturnCommandType(string uniqueId)
        {
            return (BindingContext as ConfigureSSCPageModel).CurrentConfigurationStep.ConfigurationCommands.Find(x =>
               ((ConfigurationCommand<SingleValueCommandType<object>>)(object)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId) as ConfigurationCommand<SingleValueCommandType<object>>;
        }
        #endregion

        #region Events

        public delegate void OnResetCounterButtonClicked();
        #endregion
    }

    
}

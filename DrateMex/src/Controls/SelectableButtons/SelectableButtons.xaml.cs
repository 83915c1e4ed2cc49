using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using DrateMex.Classes.ParameterizationConfiguration;
using CommandTypes = DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using Xamarin.Forms;

namespace DrateMex.Controls.SelectableButtons
{
    public partial class SelectableButtons : ContentView
    {
        public SelectableButtons()
        {
            InitializeComponent();
            BindingContext = this;
        }

        /// <summary>
        /// The buttons list property
        /// </summary>
        public static readonly BindableProperty ButtonsListProperty =
            BindableProperty.Create(
                "ButtonList",
                typeof(IList<SelectableButton>),
                typeof(SelectableButtons), null, BindingMode.Default,
                null,
                ButtonsListPropertyChanged);

        /// <summary>
        /// INternal method propagating changed values into component
        /// </summary>
        /// <param name="bindable"> Instance of the component</param>
        /// <param name="oldValue">Previous value of the buttons list property</param>
        /// <param name="newValue">New value of the buttons list property</param>
        private static void ButtonsListPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var button = (SelectableButtons)bindable;
            button.ButtonList= (List<SelectableButton>) newValue;
            
        }

        /// <summary>
        /// Buttons list itself
        /// </summary>
        public List<SelectableButton> ButtonList
        {
            get => (List<SelectableButton>) GetValue(ButtonsListProperty);
            set
            {
                if (Equals(ButtonList, value))
                {
                    return;
                }

                SetValue(ButtonsListProperty, value);
                
                OnPropertyChanged(nameof(OnButtonSelectedCommand));
                OnPropertyChanged(nameof(ButtonList));
            }
        }
        
       
        /// <summary>
        /// The button value property
        /// </summary>
        public static readonly BindableProperty ButtonValueProperty =
            BindableProperty.Create(nameof(ButtonValue), typeof(string),typeof(SelectableButtons),default(string),BindingMode.TwoWay);

        /// <summary>
        /// Buttons value
        /// </summary>
        public string ButtonValue
        {
            get => (string)GetValue(ButtonValueProperty);
            set
            {
                if (string.Equals(ButtonValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(ButtonValueProperty, value);
                if (!string.IsNullOrEmpty(value))
                {
                    OnButtonSelected(ButtonList?.Find(x=>x.State == int.Parse(value)));

                   
                }
                OnPropertyChanged(nameof(ButtonValue));
            }
        }
        
        
        /// <summary>
        /// The dirty changed property
        /// </summary>
        public static readonly BindableProperty IsDirtyChangedProperty =
            BindableProperty.Create(nameof(IsDirtyChanged), typeof(bool),typeof(SelectableButtons),null,BindingMode.TwoWay);
        
        /// <summary>
        /// Indicated that value was changed by the user and it's different from received from device
        /// </summary>
        public bool IsDirtyChanged
        {
            get => (bool)GetValue(IsDirtyChangedProperty);
            set
            {
                if (IsDirtyChanged == value)
                {
                    return;
                }
                
                SetValue(IsDirtyChangedProperty, value);

                OnPropertyChanged(nameof(IsDirtyChanged));
            }
        }
        
        /// <summary>
        /// The is disabled property
        /// </summary>
        public static readonly BindableProperty IsNotDisabledProperty = BindableProperty.Create("IsEnabled", typeof(bool),
            typeof(SelectableButtons),null);

        /// <summary>
        /// Monitors enabled state of the component
        /// </summary>
        public bool IsNotDisabled
        {
            get => (bool)GetValue(IsNotDisabledProperty);
            set
            {
                if (IsNotDisabled == value)
                {
                    return;
                }

                SetValue(IsNotDisabledProperty, value);

                OnPropertyChanged(nameof(IsNotDisabled));
            }
        }

        /// <summary>
        /// Name of the parameter component represents in Parameter Configuration steps
        /// </summary>
        private string paramName;

        /// <summary>
        /// Name of the parameter, component represents in Parameter Configuration steps
        /// </summary>
        public string ParamName
        {
            get => paramName;
            set
            {
                if (string.Equals(paramName, value, StringComparison.Ordinal))
                {
                    return;
                }

                paramName = value;
                
                OnPropertyChanged(nameof(ParamName));
            }
        }

        /// <summary>
        /// Disables logic for pre- selected button based on value if device
        /// </summary>
        private bool disableDirtyLogic;

        /// <summary>
        /// Disables logic for pre- selected button based on value if device
        /// </summary>
        public bool DisableDirtyLogic
        {
            get => disableDirtyLogic;
            set
            {
                if (disableDirtyLogic == value)
                {
                    return;
                }

                disableDirtyLogic = value;
                
                OnPropertyChanged(nameof(OnButtonSelectedCommand));
                OnPropertyChanged(nameof(DisableDirtyLogic));
            }
        }

        /// <summary>
        /// Holds the selected state of the component
        /// </summary>
        private int selectedState;

        /// <summary>
        /// Indicates the currently selected state
        /// </summary>
        public int SelectedState
        {
            get => selectedState;
            set
            {
                if (selectedState == value)
                {
                    return;
                }

                selectedState = value;
                
                OnPropertyChanged(nameof(SelectedState));
            }
        }

        /// <summary>
        /// Command used to signal that user switched state
        /// </summary>
        public ICommand OnButtonSelectedCommand => new Command<SelectableButton>(OnButtonSelectedDirtly);

        /// <summary>
        /// Holds the command used to propagate the change in value to the deeper  layers of the 
        /// </summary>
        private Command<SelectableButton> onButtonSelectCommand = null;

        /// <summary>
        /// Stores the command for propagated action
        /// </summary>
        public Command<SelectableButton> OnButtonSelectCommand
        {
            get => onButtonSelectCommand;
            set
            {
                if (Equals(OnButtonSelectCommand, value))
                {
                    return;
                }

                onButtonSelectCommand = value;
                
                OnPropertyChanged(nameof(OnButtonSelectedCommand));
                OnPropertyChanged(nameof(OnButtonSelectCommand));
            }
        }

        /// <summary>
        /// Internal method that deal with selected button state update
        /// </summary>
        /// <param name="selectedButton">Button that user select</param>
        private void OnButtonSelected(SelectableButton selectedButton)
        {
            if (selectedButton != null)
            {
                this.IsNotDisabled = true;
                this.SelectedState = selectedButton.State;
                OnButtonSelectCommand.Execute(selectedButton);
                foreach (SelectableButton button in ButtonList)
                {
                    button.IsSelected = false;
                }

                selectedButton.IsSelected = true;

                // Based on configuration logic check if value match device configuration
                if (IsParameterValueDirty())
                {
                    selectedButton.IsDirty = true;
                }
            }
            else
            {
                IsNotDisabled = false;
            }
        }
        
        /// <summary>
        /// Method that handle user selection while component used standalone
        /// </summary>
        /// <param name="selectableButton"></param>
        private void OnButtonSelectedDirtly(SelectableButton selectableButton)
        {
            if (selectableButton != null)
            {
                this.IsNotDisabled = true;
                OnButtonSelectCommand.Execute(selectableButton);
                this.SelectedState = selectableButton.State;
                
                //Reset the rest of the buttons and set the clicked one as selected and dirty
                foreach (SelectableButton button in ButtonList)
                {
                    button.IsSelected = false;
                    button.IsDirty = false;
                }
               
                selectableButton.IsSelected = true;

                // Logic used when BT UI is used without being part of configuration process
                // Let's the component behave as dirty element 
                if (!DisableDirtyLogic)
                {
                    selectableButton.IsDirty = true;
                }
            }
            else
            {
                IsNotDisabled = false;
            }
        }
        
        /// <summary>
        /// Class that encapsulate logic for each button
        /// </summary>
        public class SelectableButton : INotifyPropertyChanged
        {
            // Indicates if component is selected or not
            private bool _isSelected;
 
            /// <summary>
            /// Receive indication about state selection 
            /// </summary>
            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    if (_isSelected == value)
                    {
                        return;
                    }
                    _isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
            //Indicates if the value was changed by te user to a new value
            //that is different from a feedback received from device
            private bool _isDirty;

            /// <summary>
            /// Receiver for new dirty state of the special element
            /// </summary>
            public bool IsDirty
            {
                get => _isDirty;
                set
                {
                    if (_isDirty == value)
                    {
                        return;
                    }
 
                    _isDirty = value;
                    OnPropertyChanged(nameof(IsDirty));
                    OnPropertyChanged(nameof(_isDirty));
                }
            }

            /// <summary>
            /// Contain text that will be displayed inside the button
            /// </summary>
            private string title;

            /// <summary>
            /// Holds state number related to the button.
            /// </summary>
            private int state;

            /// <summary>
            /// Contain tex that will displayed inside the button
            /// </summary>
            public string Title
            {
                get => title;
                set
                {
                    if (string.Equals(title, value, StringComparison.Ordinal))
                    {
                        return;
                    }

                    title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
            
            /// <summary>
            /// Holds state number related to the button.
            /// </summary>
            public int State
            {
                get => state;
                set
                {
                    if (state == value)
                    {
                        return;
                    }

                    state = value;
                    OnPropertyChanged(nameof(State));
                }
            }

            /// <summary>
            /// Notifier for state update for inner content
            /// </summary>
            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            ///  Internal helper method to signal that property updated
            /// </summary>
            /// <param name="name">Name of the property</param>
            public void OnPropertyChanged(string name)
            {
                PropertyChanged?.Invoke(this,
                    new PropertyChangedEventArgs(name));
            }
        }
        
        /// <summary>
        /// Method for detection if feedback received from device is matching the value earlier selected
        /// </summary>
        /// <returns>True if a value was changed to new one</returns>
        private bool IsParameterValueDirty()
        {
            var steps= ParameterConfigurationSingleton.GetInstance().ConfigurationSteps;
            bool isDirty = false;
            var shouldStopSearch = false;
            foreach (var step in steps)
            {
                if (shouldStopSearch)
                {
                    break;
                }
                    
                foreach (var command in step.ConfigurationCommands)
                {
                    if (command is ConfigurationCommand<CommandTypes.SingleValueCommandType<object>> singleValueCommand)
                    {
                        if (singleValueCommand.CommandType.DeviceParameterDto != null && singleValueCommand.CommandType.DeviceParameterDto.Name.Equals(ParamName))
                        {
                            isDirty = singleValueCommand.CommandType.IsDirty;
                            shouldStopSearch = true;
                            break;
                        }
                    }
                }
            }
                

            return isDirty;
        }
    }
}

/*
 * Lets the user edit timing parameters with one timeout slider and two range sliders, one for
 * opening time and one for closing time, all bound to a shared page model. Each slider change
 * recolors its value label. The change type picks a parameter id, that id finds a configuration
 * command in the model's current step, and the label shows the changed color when that command
 * holds a differing new value. Changing the timeout also limits both range sliders.
 */
using DrateMex.Classes;
using DrateMex.Controls;
using DrateMex.Converters;
using DrateMex.POC_Area.PageModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimeDefinitionPage : ContentView
    {
        /// <summary>
        /// The model set as BindingContext here is the one the color lookups later cast back and
        /// read.
        /// </summary>
        public TimeDefinitionPage(ConfigureSSCPageModel pvrConfigureSSCPageModel)
        {
            InitializeComponent();
            this.BindingContext = pvrConfigureSSCPageModel;
        }
        private void TimeOurSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            TimeOutValue.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.TimoutVlaue);
            TimeOutValueUnit.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.TimoutVlaue);
            // The new timeout becomes the upper bound of both range sliders before their upper
            // handles are clamped.
            OpeningTimeSlider.MaximumValue = (float)e.NewValue;
            ClosingTimeSlider.MaximumValue = (float)e.NewValue;
            // The clamp uses the smaller of the old and new timeout. Lowering from 60 to 40 gives
            // 40, so an opening upper value of 50 drops to 40. Raising from 40 to 60 also gives
            // 40, which changes nothing.
            double slidervalue = e.NewValue >= e.OldValue ? e.OldValue : e.NewValue;
            if (OpeningTimeSlider.UpperValue >= slidervalue)
            {
                OpeningTimeSlider.UpperValue = (float)slidervalue;
            }
            if (ClosingTimeSlider.UpperValue >= slidervalue)
            {
                ClosingTimeSlider.UpperValue = (float)slidervalue;
            }
        }

        private void OpeningTimeSlider_UpperValueChanged(object sender, EventArgs e)
        {
            OpeningTimeUpperValue.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.OpeningTimeUpperValue);
        }

        private void OpeningTimeSlider_LowerValueChanged(object sender, EventArgs e)
        {
            OpeningTimeLowerValue.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.OpeningTimeLowerValue);
        }

        private void ClosingTimeSlider_UpperValueChanged(object sender, EventArgs e)
        {
            ClosingTimeUpperValue.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.ClosingTimeUpperValue);
        }

        private void ClosingTimeSlider_LowerValueChanged(object sender, EventArgs e)
        {
            ClosingTimeLowerValue.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.ClosingTimeLowerValue);
        }
        /// <summary>
        /// Maps each change type to its parameter id in the model's parameter class. An unmatched
        /// type, or a BindingContext that is not this page model, falls back to the default text
        /// color.
        /// </summary>
        private Color CheckAndAssignColorToDirtyChange(DirtyChangeType dirtyChangeType)
        {
            if (BindingContext is ConfigureSSCPageModel configureSSCPageModel)
            {
                if (dirtyChangeType == DirtyChangeType.TimoutVlaue)
                {
                    return ReturnCurrentColor(configureSSCPageModel.sscParamClass.Timeout);
                }
                else if (dirtyChangeType == DirtyChangeType.OpeningTimeUpperValue)
                {
                    return ReturnCurrentColor(configureSSCPageModel.sscParamClass.MaximumOpeningTimeLimit);
                }
                else if (dirtyChangeType == DirtyChangeType.OpeningTimeLowerValue)
                {
                    return ReturnCurrentColor(configureSSCPageModel.sscParamClass.MinimumOpeningTimeLimit);
                }
                else if (dirtyChangeType == DirtyChangeType.ClosingTimeUpperValue)
                {
                    return ReturnCurrentColor(configureSSCPageModel.sscParamClass.MaximumClosingTimeLimit);
                }
                else if (dirtyChangeType == DirtyChangeType.ClosingTimeLowerValue)
                {
                    return ReturnCurrentColor(configureSSCPageModel.sscParamClass.MinimumClosingTimeLimit);
                }
            }
            return (Color)Application.Current.Resources["DefaultTextColor"];
        }
        private Color ReturnCurrentColor(string uniqueId)
        {
            // A null NewValue keeps the default color. Otherwise the changed color applies only
            // when NewValue differs from CurrentValue.
            if (ReturnCommandType(uniqueId).CommandType.NewValue != null && ReturnCommandType(uniqueId).CommandType.NewValue != ReturnCommandType(uniqueId).CommandType.CurrentValue)
            {
                return (Color)Application.Current.Resources["ChangedTextColor"];
            }

            return (Color)Application.Current.Resources["DefaultTextColor"];
        }
        /// <summary>
        /// Returns the first command in the current step whose device parameter name equals the id.
        /// Each element is cast to the single-value command type inside the predicate, and the
        /// result is null when nothing matches.
        /// </summary>
        private DrateMex.Classes.ParameterizationConfiguration.ConfigurationCommand<DrateMex.Classes.ParameterizationConfiguration.CommandTypes.SingleValueCommandType<object>> ReturnCommandType(string uniqueId)
        {
            return (this.BindingContext as ConfigureSSCPageModel).CurrentConfigurationStep.ConfigurationCommands.Find(x => ((DrateMex.Classes.ParameterizationConfiguration.ConfigurationCommand<DrateMex.Classes.ParameterizationConfiguration.CommandTypes.SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId) as DrateMex.Classes.ParameterizationConfiguration.ConfigurationCommand<DrateMex.Classes.ParameterizationConfiguration.CommandTypes.SingleValueCommandType<object>>;
        }
    }
}

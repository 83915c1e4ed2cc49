/*
 * Handles edits to one switch point's angle, tolerance, hysteresis, seal and offset on a pie-chart
 * page, and keeps the chart slices, labels and pending device commands in step. Each dialog
 * callback reads the typed text from the shared `_zennetraDialogObject.Caption` and range-checks
 * it. A valid value is applied after a 300 ms wait to the slice at
 * `sKCanvasViewPie._ChartData[CurrentPageInex]`, which is then redrawn. Slider callbacks go
 * through the same Update*UI methods, except on pages with index 3 or more. Label colours come
 * from comparing a command's NewValue with its CurrentValue, and `UpdateSSCOnTeach` writes those
 * NewValues.
 */
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ParameterizationConfiguration.CommandTypes;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Controls;
using DrateMex.Models;
using DrateMex.POC_Area.PageModels;
using DrateMex.Resources.Localization;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages
{
    public partial class ConfigureSSCPage : ContentView
    {
        /// <summary>
        /// An empty Caption does nothing. Anything that fails to parse, or lies outside -180 to
        /// 179.9, is rejected: "180" fails, "-180" passes. `NeedToShowAlert` is set first so that
        /// `ValidateOpenClose` may show one overlap alert for this edit.
        /// </summary>
        private async void SSCValueUpdated(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_zennetraDialogObject.Caption))
            {
                TouchProgressPieView.NeedToShowAlert = true;
                if (!float.TryParse(_zennetraDialogObject.Caption, out float newAngle) || newAngle > 179.9f || newAngle < -180)
                {
                    ShowError(cmnLocalization.pvrResource.dlgAngleError);
                    return;
                }
                // When the angle overlaps the other slice, the handler stops without a second
                // error, because `ValidateOpenClose` may already have shown its own alert.
                bool res = ValidateOpenClose(newAngle);
                if (!res)
                {
                    return;
                }
                await Task.Delay(300);
                // The label keeps one decimal plus a degree sign, so 12.34 shows as "12.3º".
                NameValue.Text = newAngle.ToString("0.0") + "º";
                // The start angle is derived from the new angle and the slice's current tolerance
                // and seal. Tolerance and seal must already be set before this line runs.
                sKCanvasViewPie._ChartData[CurrentPageInex].StartAngle = PieDataPlottingLogic.GetStartAngle(newAngle, sKCanvasViewPie._ChartData[CurrentPageInex].Tolerance, (sKCanvasViewPie._ChartData[CurrentPageInex].Seal));
                NameValue.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.Angle);
                sKCanvasViewPie.SetTheTouchPoint(newAngle);

            }
        }
        /// <summary>
        /// The TryParse result is ignored, so unparseable text leaves 0. That value falls below 0.1
        /// and is rejected like any value outside 0.1 to 15 inclusive: "20" errors, "15" passes.
        /// </summary>
        private async void ToleranceValueUpdated(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_zennetraDialogObject.Caption))
            {
                float.TryParse(_zennetraDialogObject.Caption, out float toleranceAngle);
                if (toleranceAngle > 15 || toleranceAngle < 0.1)
                {
                    ShowError(cmnLocalization.pvrResource.dlgToleranceError);
                    return;
                }
                else
                {
                    await Task.Delay(300);
                    // Changing the slider value raises `ValueChanged`, which on pages below index
                    // 3 also runs `UpdateToleranceUI`. The explicit call below still applies the
                    // value when the slider already held it.
                    ToleranceSlider.Value = toleranceAngle;
                    // Rounding to one decimal is done by formatting and parsing back, so 2.46
                    // becomes "2.5" and then 2.5.
                    UpdateToleranceUI(float.Parse(toleranceAngle.ToString("0.0")));
                    sKCanvasViewPie._ChartData[CurrentPageInex].Tolerance = float.Parse(toleranceAngle.ToString("0.0"));
                }
            }
        }
        /// <summary>
        /// The start angle is shifted by the difference between the new tolerance and the stored
        /// one, with no seal change. The sweep is then recomputed from the seal and the new
        /// tolerance. The stored tolerance is overwritten only afterwards. For example, stored 2
        /// and new 3 pass a difference of 1. Moving the assignment above the first line would make
        /// that difference 0 and leave the start angle unshifted.
        /// </summary>
        void UpdateToleranceUI(float toleranceAngle)
        {
            sKCanvasViewPie._ChartData[CurrentPageInex].StartAngle = PieDataPlottingLogic.GetStartAngle(sKCanvasViewPie._ChartData[CurrentPageInex].StartAngle, (toleranceAngle - sKCanvasViewPie._ChartData[CurrentPageInex].Tolerance), 0);
            sKCanvasViewPie._ChartData[CurrentPageInex].SweepAngle = PieDataPlottingLogic.GetSwipeAngle(sKCanvasViewPie._ChartData[CurrentPageInex].Seal, toleranceAngle, true);
            sKCanvasViewPie._ChartData[CurrentPageInex].Tolerance = toleranceAngle;
            ToleranceValue.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.Tolerance);
            ToleranceSliderTopValue.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.Tolerance);
            sKCanvasViewPie.InvalidateSurface();
        }
        /// <summary>
        /// Unparseable text leaves 0, which is rejected. The accepted range is 0.1 to 5 inclusive.
        /// </summary>
        private async void HysteresisValueUpdated(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_zennetraDialogObject.Caption))
            {
                float.TryParse(_zennetraDialogObject.Caption, out float hysteresisAngle);
                if (hysteresisAngle > 5 || hysteresisAngle < 0.1)
                {
                    ShowError(cmnLocalization.pvrResource.dlgHysteresisError);
                    return;
                }
                else
                {
                    await Task.Delay(300);
                    HysteresisSlider.Value = hysteresisAngle;
                    UpdateHysteresisUI(hysteresisAngle);
                }
            }
        }

        /// <summary>
        /// Hysteresis does not change the slice's start or sweep. It is only stored, coloured and
        /// redrawn.
        /// </summary>
        private void UpdateHysteresisUI(float hysteresisAngle)
        {
            sKCanvasViewPie._ChartData[CurrentPageInex].Hysteresis = hysteresisAngle;
            HysteresisValue.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.Hysteresis);
            HysteresisSliderTopValue.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.Hysteresis);
            sKCanvasViewPie.InvalidateSurface();
        }

        /// <summary>
        /// The range is 0 to 15 inclusive, so a seal of 0 is allowed, unlike a tolerance of 0.
        /// Unparseable text is rejected explicitly here.
        /// </summary>
        private async void SealValueUpdated(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_zennetraDialogObject.Caption))
            {
                if (!float.TryParse(_zennetraDialogObject.Caption, out float sealAngle) || sealAngle > 15 || sealAngle < 0)
                {
                    ShowError(cmnLocalization.pvrResource.dlgSealError);
                    return;
                }
                else
                {
                    await Task.Delay(300);
                    SealSlider.Value = sealAngle;
                    UpdateSealUI(sealAngle);
                }
            }
        }
        /// <summary>
        /// The popup starts with the current offset label minus its degree sign.
        /// `OffsetValueUpdated` receives the result.
        /// </summary>
        private async void OffsetUpdated(object sender, EventArgs e)
        {
            await CreateAndPushPopUp("Offset", OffsetValue.Text.Replace("º", ""), OffsetValueUpdated);
        }
        /// <summary>
        /// The offset uses the same -180 to 179.9 range as the angle but skips the overlap check.
        /// It is written to the page model as a one-decimal string and also moves the touch point.
        /// </summary>
        private async void OffsetValueUpdated(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_zennetraDialogObject.Caption))
            {
                if (!float.TryParse(_zennetraDialogObject.Caption, out float newAngle) || newAngle > 179.9f || newAngle < -180)
                {
                    ShowError(cmnLocalization.pvrResource.dlgAngleError);
                    return;
                }
                else
                {
                    await Task.Delay(300);
                    OffsetValue.Text = newAngle.ToString("0.0") + "º";
                    OffsetValue.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.OffsetValue);
                    (BindingContext as ConfigureSSCPageModel).ValveOffset = newAngle.ToString("0.0");
                    sKCanvasViewPie.SetTheTouchPoint(newAngle);
                }
            }
        }
        /// <summary>
        /// As with tolerance, the start angle is shifted by the new seal minus the stored seal
        /// before `Seal` is overwritten. For example, stored 2 and new 5 shift by 3. The sweep is
        /// then recomputed from the new seal and the current tolerance.
        /// </summary>
        private void UpdateSealUI(float sealAngle)
        {
            sKCanvasViewPie._ChartData[CurrentPageInex].StartAngle = PieDataPlottingLogic.GetStartAngle(sKCanvasViewPie._ChartData[CurrentPageInex].StartAngle, 0, sealAngle - sKCanvasViewPie._ChartData[CurrentPageInex].Seal);
            sKCanvasViewPie._ChartData[CurrentPageInex].Seal = sealAngle;
            sKCanvasViewPie._ChartData[CurrentPageInex].SweepAngle = PieDataPlottingLogic.GetSwipeAngle(sealAngle, sKCanvasViewPie._ChartData[CurrentPageInex].Tolerance, true);
            SealValue.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.SealValue);
            SealSliderTopValue.TextColor = CheckAndAssignColorToDirtyChange(DirtyChangeType.SealValue);
            sKCanvasViewPie.InvalidateSurface();
        }

        /// <summary>
        /// These label taps only show read-only descriptions taken from the page model.
        /// </summary>
        private async void ToleranceLableTap(object sender, EventArgs e)
        {
            await CreateAndPushInfoPopUp(cmnLocalization.pvrResource.dlgToleranceDescriptonHeader, (BindingContext as ConfigureSSCPageModel).ToleranceDescription);
        }

        private async void HysteresisLableTap(object sender, EventArgs e)
        {
            await CreateAndPushInfoPopUp(cmnLocalization.pvrResource.dlgHysteresisDescriptionHeader, (BindingContext as ConfigureSSCPageModel).HysteresisDescription);
        }
        private async void SealLableTap(object sender, EventArgs e)
        {
            await CreateAndPushInfoPopUp(cmnLocalization.pvrResource.dlgSealDescriptionHeader, (BindingContext as ConfigureSSCPageModel).SealDescription);
        }

        private async void SCCConfigLogicTap(object sender, EventArgs e)
        {
            await CreateAndPushInfoPopUp(cmnLocalization.pvrResource.dlgConfiDescriptionHeader, (BindingContext as ConfigureSSCPageModel).ConfigDescription);
        }

        /// <summary>
        /// This replaces the shared `_zennetraDialogObject`, the same field whose Caption the value
        /// handlers read. After this call, Caption holds the description text. Only an OK button is
        /// offered.
        /// </summary>
        private async Task CreateAndPushInfoPopUp(string title, string value)
        {
            _zennetraDialogObject = new DrateMex.Pages.zennetraDialogObject
            {
                Title = title,
                Caption = value,
                IsCancelAvailable = false,
                PosButtonText = cmnLocalization.pvrResource.CmnDlgOK
            };
            await Navigation.PushPopupAsync(new DialogPopupPage(_zennetraDialogObject));
        }

        /// <summary>
        /// Pages with index 3 or more are ignored. Tolerance is rounded to one decimal here, while
        /// the hysteresis and seal sliders pass the raw value on.
        /// </summary>
        private void ToleranceSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (CurrentPageInex >= 3)
            {
                return;
            }
            UpdateToleranceUI(float.Parse(e.NewValue.ToString("0.0")));
        }

        private void HysteresisSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (CurrentPageInex >= 3)
            {
                return;
            }
            UpdateHysteresisUI((float)e.NewValue);
        }

        private void SealSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (CurrentPageInex >= 3)
            {
                return;
            }
            UpdateSealUI((float)e.NewValue);
        }

        /// <summary>
        /// The colour code is stored as the picker index in text form, so it is "-1" when nothing
        /// is selected.
        /// </summary>
        private void ColorPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CurrentPageInex >= 3)
            {
                return;
            }
            sKCanvasViewPie._ChartData[CurrentPageInex].ColorCode = (sender as Picker).SelectedIndex.ToString();
            sKCanvasViewPie.InvalidateSurface();
        }

        /// <summary>
        /// This runs fire-and-forget: callers return right after calling it, without waiting for
        /// the popup. The continuation stays on the captured context.
        /// </summary>
        private async void ShowError(string text)
        {
            await Navigation.PushPopupAsync(new DrateMex.Pages.zennetraPopupPage(
                new DrateMex.Pages.zennetraDialogObject(text)
                {
                    IsBackgroundClickable = true
                }
                ), true).ConfigureAwait(true);
        }

        /// <summary>
        /// The list is built once and reused while it is non-empty. It takes
        /// `PVRConfigureSSCPageModels` entries 1 to 3 and skips entry 0, so it holds three slices.
        /// An empty SealValue gives a null seal. HysteresisValue is parsed with `float.Parse`,
        /// which throws on empty or non-numeric text.
        /// </summary>
        private List<PieDataModel> ConvertModelToBindable()
        {
            if (_ChartData != null && _ChartData.Count > 0)
                return _ChartData;

            _ChartData = new List<PieDataModel>();
            for (int i = 1; i < 4; i++)
            {
                float? seal = null;
                if (!string.IsNullOrEmpty(PVRConfigureSSCPageModels[i].SealValue))
                {
                    seal = float.Parse((PVRConfigureSSCPageModels[i].SealValue));
                }

                var pieDataModel = new PieDataModel(Util.GetStartAngle(PVRConfigureSSCPageModels[i]), Util.GetSweepAngle(PVRConfigureSSCPageModels[i]), float.Parse(PVRConfigureSSCPageModels[i].HysteresisValue), PVRConfigureSSCPageModels[i].SSCColor, string.Empty, seal);

                _ChartData.Add(pieDataModel);
            }
            return _ChartData;
        }

        /// <summary>
        /// Angles above 180 are mapped to negative values, so 270 becomes -90. Only slices 0 and 1
        /// are checked against each other, and any other selection passes. The check rejects the
        /// angle when it, widened by the selected slice's tolerance, reaches into the other slice's
        /// span. For example, another slice starting at 10 with sweep 20 ends at 30. A new angle of
        /// 35 with tolerance 6 gives 10 &lt;= 41 and 29 &lt; 30, so it is rejected.
        /// </summary>
        bool ValidateOpenClose(float angle)
        {
            float newAngle = angle > 180 ? angle - 360 : angle;
            if (sKCanvasViewPie._ChartData.IndexOf(sKCanvasViewPie.CurrentSelectArc) == 0)
            {
                float startAngle = sKCanvasViewPie._ChartData[1].StartAngle;
                float endAngle = sKCanvasViewPie._ChartData[1].StartAngle + sKCanvasViewPie._ChartData[1].SweepAngle;
                // The start bound uses <= for slice 0, while the slice-1 branch uses a strict <.
                // Touching the start exactly therefore counts as overlap only here.
                bool value = (startAngle <= (newAngle + sKCanvasViewPie.CurrentSelectArc.Tolerance));
                bool value2 = (newAngle - sKCanvasViewPie.CurrentSelectArc.Tolerance) < endAngle;
                if (value && value2)
                {
                    if (TouchProgressPieView.NeedToShowAlert)
                    {
                        ShowError(cmnLocalization.pvrResource.dlgOpenCloseSameError);
                        // Clearing the flag keeps further checks from opening more popups until a
                        // caller sets it true again.
                        TouchProgressPieView.NeedToShowAlert = false;
                    }
                    return false;
                }
                return true;
            }
            else if (1 == sKCanvasViewPie._ChartData.IndexOf(sKCanvasViewPie.CurrentSelectArc))
            {

                float startAngle = sKCanvasViewPie._ChartData[0].StartAngle;
                float endAngle = sKCanvasViewPie._ChartData[0].StartAngle + sKCanvasViewPie._ChartData[0].SweepAngle;
                bool value = startAngle < (newAngle + sKCanvasViewPie.CurrentSelectArc.Tolerance);
                bool value2 = (newAngle - sKCanvasViewPie.CurrentSelectArc.Tolerance) < endAngle;
                if (value && value2)
                {
                    if (TouchProgressPieView.NeedToShowAlert)
                    {
                        ShowError(cmnLocalization.pvrResource.dlgOpenCloseSameError);
                        TouchProgressPieView.NeedToShowAlert = false;
                    }
                    return false;
                }
                return true;
            }
            return true;
        }
        /// <summary>
        /// This looks up the command whose parameter equals `SSCID` and stores the normalized value
        /// in the DTO, its DeviceParameter and NewValue. `ReturnCurrentColor` then shows it as
        /// changed while it differs from CurrentValue.
        /// </summary>
        private void UpdateSSCOnTeach(string NewValue)
        {
            var command = (base.BindingContext as ConfigureSSCPageModel).CurrentConfigurationStep.ConfigurationCommands.Find(x => ((ConfigurationCommand<SingleValueCommandType<object>>)x).CommandType.DeviceParameterDto.DeviceParameter.Parameter == (this.BindingContext as ConfigureSSCPageModel).sscParamClass.SSCID) as ConfigurationCommand<SingleValueCommandType<object>>;
            var param = command.CommandType.DeviceParameterDto;
            string newValue = Util.GetNormalizedParameterValue(param, NewValue);
            command.CommandType.DeviceParameterDto.Value = newValue;
            command.CommandType.DeviceParameterDto.DeviceParameter.Value = newValue;
            command.CommandType.NewValue = newValue;
            // The current start angle is recorded as the slice's OldStartAngle.
            _ChartData[CurrentPageInex].OldStartAngle = _ChartData[CurrentPageInex].StartAngle;
            // Any pending edit for the same parameter in `DeviceParameterEdits` is updated too,
            // before the MVQ process-value list is rebuilt.
            var deviceParameterDto = ProcessValuesReaderWriter.Instance.DeviceParameterEdits?.Find(x => x?.DeviceParameter.Parameter.Equals(command.CommandType.DeviceParameterDto.DeviceParameter.Parameter) == true);
            if (deviceParameterDto != null) deviceParameterDto.DeviceParameter.Value = newValue;
            ProcessValuesReaderWriter.Instance.PrepareMVQProcessValuesList();
        }
        /// <summary>
        /// Each handler is removed before it is added, so repeated calls keep handlers from being
        /// attached twice and firing more than once.
        /// </summary>
        void SubscribeUnsubscribe()
        {
            MessagingCenter.Unsubscribe<TouchProgressPieView>(this, "ANGLECALCULATED");
            MessagingCenter.Unsubscribe<TouchProgressPieView>(this, "ANGLECALCULATING");
            MessagingCenter.Unsubscribe<string>(this, "PAGEINDEXCHANGE");
            MessagingCenter.Subscribe<TouchProgressPieView>(this, "ANGLECALCULATED", AngleChanged);
            MessagingCenter.Subscribe<TouchProgressPieView>(this, "ANGLECALCULATING", AngleChangeing);
            MessagingCenter.Subscribe<string>(this, "PAGEINDEXCHANGE", PageIndexChanging);
            ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
            ProcessValueSingleton.Instance.OnProcessValueChange += OnResposeDataReceived;
        }

        /// <summary>
        /// Selects the offset button the angle stands for: 0°, the middle of SSC 1 or of SSC 2, else Free.
        /// </summary>
        private void SelectButtonForOffset(float angle)
        {
            // The angle is normalized to -180..180 and rounded to one decimal, and each target is
            // rounded the same way before comparing. For example, SSC 1 starting at 20 with sweep
            // 40 has midpoint 40.0, so an offset of 40 gives state 2. The SSC 2 midpoint adds its
            // seal, or 0 when there is none, while SSC 1's does not. Zero is tested first, and a
            // match with neither target leaves state 0.
            float offset = float.Parse((angle > 180f ? angle - 360f : angle).ToString("0.0"));
            PieDataModel ssc1 = sKCanvasViewPie._ChartData[0];
            PieDataModel ssc2 = sKCanvasViewPie._ChartData[1];
            int state = 0;
            if (offset == 0f)
            {
                state = 1;
            }
            else if (offset == float.Parse((ssc1.StartAngle + ssc1.SweepAngle / 2f).ToString("0.0")))
            {
                state = 2;
            }
            else if (offset == float.Parse((ssc2.StartAngle + ssc2.SweepAngle / 2f + (ssc2.Seal ?? 0f)).ToString("0.0")))
            {
                state = 3;
            }
            SelectableButtonsViewOffset.ButtonValue = state.ToString();
        }

        /// <summary>
        /// Colour of a value of this switch point: changed (not yet written) or as on the device.
        /// </summary>
        private Color CheckAndAssignColorToDirtyChange(DirtyChangeType dirtyChangeType)
        {
            // Each change type maps to one parameter id. Any other type, or a binding context that
            // is not this page model, gives the default colour.
            if (BindingContext is ConfigureSSCPageModel configureSSCPageModel)
            {
                switch (dirtyChangeType)
                {
                    case DirtyChangeType.Angle:
                        return ReturnCurrentColor(configureSSCPageModel.sscParamClass.SSCID);
                    case DirtyChangeType.Tolerance:
                        return ReturnCurrentColor(configureSSCPageModel.sscParamClass.SSCTol);
                    case DirtyChangeType.Hysteresis:
                        return ReturnCurrentColor(configureSSCPageModel.sscParamClass.SSCConfiHysteresis);
                    case DirtyChangeType.SealValue:
                        return ReturnCurrentColor(configureSSCPageModel.sscParamClass.SSCSealWarningRange);
                    case DirtyChangeType.OffsetValue:
                        return ReturnCurrentColor(configureSSCPageModel.sscParamClass.ValveOffset);
                }
            }
            return (Color)Application.Current.Resources["DefaultTextColor"];
        }

        /// <summary>
        /// When there is no current step or no matching command, this returns the default colour. A
        /// command counts as changed only when NewValue is set and differs from CurrentValue.
        /// </summary>
        private Color ReturnCurrentColor(string uniqueId)
        {
            var command = (BindingContext as ConfigureSSCPageModel).CurrentConfigurationStep?.ConfigurationCommands.Find(x => (x as ConfigurationCommand<SingleValueCommandType<object>>)?.CommandType.DeviceParameterDto?.DeviceParameter.Parameter == uniqueId) as ConfigurationCommand<SingleValueCommandType<object>>;
            if (command?.CommandType.NewValue != null && command.CommandType.NewValue != command.CommandType.CurrentValue)
            {
                return (Color)Application.Current.Resources["ChangedTextColor"];
            }
            return (Color)Application.Current.Resources["DefaultTextColor"];
        }
    }
}

/*
 * Shows live process values for a VVB sensor cockpit and passes two selected values to a graph
 * control. The constructor builds the page model and publishes three static delegates, which the
 * carousel holder uses to start or stop updates and to switch the graph view. While the view is
 * visible it listens to the process value singleton's change event. Each response is parsed into
 * process value entries and given to the page model, and the first and second selected parameters
 * are then copied into the graph control.
 */
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.PageModels.MultiAdapter.VVBSensorPageModels;
using DrateMex.Resources.Localization;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static DrateMex.Pages.MultiAdapter.VVBSensorPages.VVBCockpitCarouselHolderPage;

namespace DrateMex.Pages.MultiAdapter.VVBSensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VVBCockpitProcessValuePage : Pages.MultiAdapter.Common.BaseContentView
    {
        public List<POC_Area.PageModels.CockpitProcessValuePage.ProcessParameterModel> _ProcessParameterModels;
        VVBCockpitProcessValuePageModel ViewModel;
        /// <summary>
        /// These flags are static, so every instance shares them; GetProcessValues sets
        /// IsCurrentAngleBeingFetched only while IsProcessValueBeingFetched is true, and
        /// StopProcessValueUpdate clears it.
        /// </summary>
        public static bool IsProcessValueBeingFetched { get; set; } = true;
        public static bool IsCurrentAngleBeingFetched { get; set; } = false;
        bool _shouldStopProcessValueUpdate;

        /// <summary>
        /// These static delegates are reassigned by each constructor call, so they always target
        /// the most recently constructed page.
        /// </summary>
        public static VVBCockpitCarouselHolderPageModel.StopProcessValueUpdate StopProcessValueUpdateDelegate;

        public static VVBCockpitCarouselHolderPageModel.StartProcessValueUpdateDelegate StartProcessValueDelegate;
        public static IsGraphViewSwitched GraphViewSwitchedDelegate;
        public VVBCockpitProcessValuePage(List<POC_Area.PageModels.CockpitProcessValuePage.ProcessParameterModel> processParameterModels)
        {
            _ProcessParameterModels = processParameterModels;
            ViewModel = new VVBCockpitProcessValuePageModel(processParameterModels);
            InitializeComponent();

            StopProcessValueUpdateDelegate = new VVBCockpitCarouselHolderPageModel.StopProcessValueUpdate(StopProcessValueUpdate);

            StartProcessValueDelegate = new VVBCockpitCarouselHolderPageModel.StartProcessValueUpdateDelegate(StartProcessValueUpdate);

            GraphViewSwitchedDelegate = new IsGraphViewSwitched(ViewSwitched);
            BindingContext = ViewModel;
        }

        /// <summary>
        /// Replaced with a freshly parsed list on every response.
        /// </summary>
        List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceProcessValueDto> PDList = new List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceProcessValueDto>();
        internal override void ViewIsAppearing()
        {
            // Paired with the unsubscribe in ViewIsDisappearing, so responses are handled only
            // while the view is shown.
            ProcessValueSingleton.Instance.OnProcessValueChange += OnResposeDataReceived;
        }

        internal override void ViewIsDisappearing()
        {
            ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
        }

        private void StopProcessValueUpdate()
        {
            _shouldStopProcessValueUpdate = true;
            IsCurrentAngleBeingFetched = false;
        }

        private void StartProcessValueUpdate()
        {
            ViewModel.ShowLoader();
            _shouldStopProcessValueUpdate = false;
            StartGettingProcessValue();
            // StopLoader returns false, so this timer fires once and hides the loader after ten
            // seconds even if no response arrives.
            Device.StartTimer(TimeSpan.FromSeconds(10), StopLoader);
        }
        private void ViewSwitched(bool isgraphview)
        {
            ViewModel.IsGraphViewActive = isgraphview;
        }

        private bool StopLoader()
        {
            ViewModel.HideLoader();
            return false;
        }

        private void StartGettingProcessValue()
        {
            // Device.StartTimer calls GetProcessValues every two seconds for as long as it returns
            // true.
            Device.StartTimer(TimeSpan.FromSeconds(2), GetProcessValues);
        }

        /// <summary>
        /// Returns false only after StopProcessValueUpdate has set the stop flag, which ends the
        /// polling timer. Otherwise it keeps polling, and it sets IsCurrentAngleBeingFetched only
        /// when that flag is clear and IsProcessValueBeingFetched is true.
        /// </summary>
        private bool GetProcessValues()
        {
            if (_shouldStopProcessValueUpdate)
            {
                return false;
            }
            if (IsCurrentAngleBeingFetched)
            {
                return true;
            }
            if (!IsProcessValueBeingFetched)
            {
                return true;
            }

            IsCurrentAngleBeingFetched = true;
            return true;
        }

        public void OnResposeDataReceived(object sender, EventArgs eventArgs)
        {
            var processRXEventArgs = eventArgs as ProcessValueEventArgs;
            // Parses the raw hex response using the parser's vendor and device IDs, the
            // localization culture name, and any template device parameters that resolve.
            PDList = Classes.BTPlug.ProcessValueParser.ProcessValueParser.ServiceIoddProcessItems.GetProcessValuesFromProcessDataInHexValue(processRXEventArgs.ResponseData, Classes.BTPlug.ProcessValueParser.ProcessValueParser.VendorIDInDecimal.ToString(), Classes.BTPlug.ProcessValueParser.ProcessValueParser.DeviceIDInDecimal.ToString(), "", cmnLocalization.pvrResource.Culture.Name, Services.ServiceProvider.Resolve<Services.TemplateParameters.ITemplateParametersProvider>()?.GetDeviceParametersDtos());
            try
            {
                ViewModel.HideLoader();
                // A null list, or one with zero or one entries, leaves the UI unchanged, but the
                // loader is still hidden.
                if (PDList != null && PDList.Count > 1)
                {
                    UpdateTempratureInUi(PDList);
                }
            }
            catch (Exception e)
            {
                ViewModel.HideLoader();
                Console.WriteLine(e?.Message);
            }
        }

        private void UpdateTempratureInUi(List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceProcessValueDto> deviceProcessValueDtos)
        {
            ViewModel.UpdateBindingModel(deviceProcessValueDtos);
            // The graph is updated only after UpdateBindingModel has filled ListProcessDataOut1.
            if (ViewModel.ListProcessDataOut1 != null)
            {
                SetControlPV();
            }
        }
        private void SetControlPV()
        {
            try
            {
                // float.Parse uses the current culture. If a value does not parse or an index is
                // out of range, the exception is logged, and no assignments after the failing line
                // are made.
                GraphControl.zennetraFirstProcessValue = float.Parse(ViewModel.ProcessParameterModels[ViewModel.FirstItemIndex].SecondParameterValue);
                GraphControl.zennetraSecondProcessValue = float.Parse(ViewModel.ProcessParameterModels[ViewModel.SecondItemIndex].SecondParameterValue);
                GraphControl.LeftGraphYAxisUnit = ViewModel.ProcessParameterModels[ViewModel.FirstItemIndex].ParameterStatus;
                GraphControl.RightGraphYAxisUnit = ViewModel.ProcessParameterModels[ViewModel.SecondItemIndex].ParameterStatus;
            }
            catch (Exception e)
            {

                Plugin.CrossLogger.CrossLogger.Current.Log(e);
            }
        }
    }
}

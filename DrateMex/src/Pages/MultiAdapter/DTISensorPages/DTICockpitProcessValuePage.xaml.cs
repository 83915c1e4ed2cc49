/*
 * Shows live process values for a DTI sensor. The constructor builds a page model from the given
 * parameter models, makes it the binding context, loads the XAML and fills the function picker and
 * labels with localized text. While the view is shown, it subscribes to the process value
 * singleton's change event. Each event's response data is parsed into input and output value
 * lists, which go to the page model while the loader is hidden.
 */
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.ProcessValueProvider;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.PageModels.MultiAdapter.DTISensorPageModels;
using DrateMex.Pages.MultiAdapter.Common;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using FreshMvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;

namespace DrateMex.Pages.MultiAdapter.DTISensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DTICockpitProcessValuePage : BaseContentView
    {
        /// <summary>
        /// All Process Value Data Received from LineRecorder
        /// </summary>
        public List<ProcessParameterModel> _ProcessParameterModels;

        /// <summary>
        /// Getting ViewModel
        /// </summary>
        private DTICockpitProcessValuePageModel _viewModel;

        /// <summary>
        /// Set at the end of the constructor and cleared on disappearing, so only the first
        /// appearance after construction shows the loader.
        /// </summary>
        private bool _isContructorCalled = false;

        public DTICockpitProcessValuePage(List<ProcessParameterModel> processParameterModels)
        {
            _ProcessParameterModels = processParameterModels;
            // The page model gets the same list instance that is stored in the field above.
            _viewModel = new DTICockpitProcessValuePageModel(_ProcessParameterModels);
            BindingContext = _viewModel;
            // The binding context is assigned before InitializeComponent, so bindings declared in
            // the XAML resolve against the page model as they are created.
            InitializeComponent();
            // Must come after InitializeComponent, because it writes to functionPicker and labels
            // that are created by the XAML.
            SetPickerProperty();
            _isContructorCalled = true;
        }

        private void SetPickerProperty()
        {
            functionPicker.zennetraOKButtonText = DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgConfirmText;
            functionPicker.zennetraCancelButtonText = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgCancel;
            functionPicker.zennetraTitle = DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtFunction;
            // ToList builds a new list, so later changes to ListItemSource do not reach the
            // picker.
            functionPicker.zennetraItemSource = _viewModel.ListItemSource.Cast<object>().ToList();
            DeactivateAntennaLabel.Text = DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtDeactivateAntenna;
            WorkInProgress.Text = DrateMex.Resources.Localization.cmnLocalization.pvrResource.TxtWIP;
        }

        internal override void ViewIsAppearing()
        {
            // Resets the page model's read flag on every appearance.
            _viewModel._readCompleted = false;
            // Paired with the unsubscribe in ViewIsDisappearing, so the handler only receives
            // values while the view is shown.
            ProcessValueSingleton.Instance.OnProcessValueChange += OnResposeDataReceived;
            if (_isContructorCalled)
            {
                _viewModel.ShowLoader();
            }
        }

        internal override void ViewIsDisappearing()
        {
            ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
            _isContructorCalled = false;
        }

        /// <summary>
        /// Called when request response process value data received from above.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        public void OnResposeDataReceived(object sender, EventArgs eventArgs)
        {
            var args = eventArgs as ProcessValueEventArgs;

            // The parser receives the vendor and device IDs as decimal strings, the current
            // resource culture name and the template device parameters. The parameters are null
            // when no provider resolves.
            List<DeviceProcessValueDto> inputProcessValues = ProcessValueParser.ServiceIoddProcessItems.GetProcessValuesFromProcessDataInHexValue(args.ResponseData, ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(),
                "", DrateMex.Resources.Localization.cmnLocalization.pvrResource.Culture.Name, ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetDeviceParametersDtos());
            // The same response data is parsed a second time, here as output process data.
            List<DeviceProcessValueDto> outputProcessValues = ProcessValueParser.ServiceIoddProcessItems.GetProcessValuesFromProcessDataOutHexValue(args.ResponseData, ProcessValueParser.VendorIDInDecimal.ToString(), ProcessValueParser.DeviceIDInDecimal.ToString(),
                "", DrateMex.Resources.Localization.cmnLocalization.pvrResource.Culture.Name, ServiceProvider.Resolve<ITemplateParametersProvider>()?.GetDeviceParametersDtos());
            
            // The loader is hidden whether or not the update succeeds, so an update error does not
            // leave it visible. The exception itself is only written to the console.
            try
            {
                _viewModel.HideLoader();
                _viewModel.UpdatePVList(inputProcessValues, outputProcessValues);
            }
            catch (Exception e) 
            {
                _viewModel.HideLoader();
                Console.WriteLine(e?.Message);
            }
        }
    }
}

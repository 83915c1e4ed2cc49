/*
 * Shows live process values of a sensor in a cockpit page and keeps them current while it is
 * visible. A timer started through a static delegate ticks every 200 ms and raises a shared fetch
 * flag. Process-value and event notifications from the process-value singleton are parsed and
 * pushed into the graph and the parameter list. An incoming event clears the flag so the next tick
 * can raise it again. The events are subscribed on appearing and unsubscribed on disappearing, so
 * the handlers run only while the page is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.PageModels.MultiAdapter.TNSensorPageModels;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Resources.Localization.cmnLocalization;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages.MultiAdapter.TNSensorPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TNCockpitProcessValuePage
    {
        /// <summary>
        /// Static, so every instance of this page shares it; while false, timer ticks keep running
        /// but never raise the fetch flag.
        /// </summary>
        public static bool IsProcessValueBeingFetched { get; set; } = true;
        /// <summary>
        /// Static fetch-in-progress flag: set by a timer tick, cleared by an incoming event or by
        /// stopping updates.
        /// </summary>
        public static bool IsCurrentAngleBeingFetched { get; set; } = false;
        public List<ProcessParameterModel> _ProcessParameterModels;
        private List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceProcessValueDto> PDList =
            new List<Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor.DeviceProcessValueDto>();
        TNCockpitProcessValuePageModel ViewModel;
        /// <summary>
        /// Read on each timer tick; once true, the next tick returns false and ends the timer.
        /// </summary>
        bool shouldStopProcessValueUpdate = false;
        /// <summary>
        /// Static delegate slots that the constructor fills, so they point at the most recently
        /// constructed page.
        /// </summary>
        public static TNCockpitCarouselHolderPageModel.StopProcessValueUpdate StopProcessValueUpdateDelegate;

        public static TNCockpitCarouselHolderPageModel.StartProcessValueUpdateDelegate StartProcessValueDelegate;

        public TNCockpitProcessValuePage(List<ProcessParameterModel> processParameterModels)
        {
            _ProcessParameterModels = processParameterModels;
            ViewModel = new TNCockpitProcessValuePageModel(processParameterModels);
            InitializeComponent();
            // Hands this instance's start and stop methods to outside callers through the static
            // delegates.
            StopProcessValueUpdateDelegate = new TNCockpitCarouselHolderPageModel.StopProcessValueUpdate(StopProcessValueUpdate);
            StartProcessValueDelegate = new TNCockpitCarouselHolderPageModel.StartProcessValueUpdateDelegate(StartProcessValueUpdate);
            BindingContext = ViewModel;
        }

        void StopProcessValueUpdate()
        {
            shouldStopProcessValueUpdate = true;
            IsCurrentAngleBeingFetched = false;
        }

        internal override void ViewIsAppearing()
        {
            // Paired with the removals in ViewIsDisappearing so repeated appear/disappear cycles
            // don't stack duplicate handlers.
            ProcessValueSingleton.Instance.OnProcessValueChange += OnResposeDataReceived;
            ProcessValueSingleton.Instance.OnEventReceived += OnEventReceived;
        }

        internal override void ViewIsDisappearing()
        {
            ProcessValueSingleton.Instance.OnProcessValueChange -= OnResposeDataReceived;
            ProcessValueSingleton.Instance.OnEventReceived -= OnEventReceived;
        }

        void StartProcessValueUpdate()
        {
            // The loader stays visible until the first process-value response hides it.
            ViewModel.ShowLoader();
            shouldStopProcessValueUpdate = false;
            StartGettingProcessValue();
        }

        void StartGettingProcessValue()
        {
            // Device.StartTimer keeps calling GetProcessValues every 200 ms until it returns
            // false.
            Device.StartTimer(TimeSpan.FromMilliseconds(200), GetProcessValues);
        }

        private bool GetProcessValues()
        {
            // Returning false is the only way this timer ends.
            if (shouldStopProcessValueUpdate)
            {
                return false;
            }

            // A fetch is still pending, so keep ticking without starting another.
            if (IsCurrentAngleBeingFetched)
            {
                return true;
            }

            if (!IsProcessValueBeingFetched)
            {
                return true;
            }

            // Marks a fetch as pending; OnEventReceived or StopProcessValueUpdate clears it.
            IsCurrentAngleBeingFetched = true;

            return true;
        }


        public void OnResposeDataReceived(object sender, EventArgs eventArgs)
        {
            var eventargs = eventArgs as ProcessValueEventArgs;
            // Parsing runs before the try block, so only failures after it are caught and logged;
            // the template-parameter argument is null when the provider resolves to null.
            PDList = ProcessValueParser.ServiceIoddProcessItems.GetProcessValuesFromProcessDataInHexValue(eventargs.ResponseData,
                              ProcessValueParser.VendorIDInDecimal.ToString(),
                              ProcessValueParser.DeviceIDInDecimal.ToString(), "",
                              cmnLocalization.pvrResource.Culture.Name,
                              ServiceProvider.Resolve<ITemplateParametersProvider>()
                                  ?.GetDeviceParametersDtos());

            try
            {
                ViewModel.HideLoader();
                // At least two entries are needed: index 0 is the main value with its unit and
                // drives the graph, and index 1 feeds OUT 2.
                if (PDList != null && PDList.Count > 1)
                {
                    ViewModel.CurrentUnit = PDList[0].Unit;
                    ParameterConfigurationSingleton.TCCCurrentUnit = ViewModel.CurrentUnit;
                    sKCanvasViewGraph.CurrentProcessValue =
                        (float)BasePageModel.ConvertValueAsPerUnit(PDList[0].Value.Value);

                    // OUT 1 comes from index 2 only when it exists and has a value. With exactly
                    // two entries, OUT 1 becomes "" and OUT 2 shows PDList[1]'s value.
                    UpdateTempratureInUi(PDList[0].StringValue, PDList.Count > 2 && PDList[2].Value.HasValue ? PDList[2].Value.Value.ToString() : "", PDList[1].Value.HasValue ? PDList[1].Value.Value.ToString() : "");
                }
            }
            catch (Exception e)
            {
                ViewModel.HideLoader();
                Console.WriteLine(e?.Message);
            }
        }


        /// <summary>
        /// Looks up the rows named TEMP, OUT 1 and OUT 2 by exact name. A missing row makes
        /// FirstOrDefault return null and the assignment throws, which the caller's catch logs. The
        /// property is then reassigned with a new ObservableCollection of the same items in the
        /// same order.
        /// </summary>
        private void UpdateTempratureInUi(string ActualTemprature, string Out1, string Out2)
        {
            (BindingContext as TNCockpitProcessValuePageModel).ProcessParameterModels.Where(a => a.ParameterName.Equals("TEMP")).FirstOrDefault().ParameterValue = ActualTemprature;
            (BindingContext as TNCockpitProcessValuePageModel).ProcessParameterModels.Where(a => a.ParameterName.Equals("OUT 1")).FirstOrDefault().ParameterValue = Out1;
            (BindingContext as TNCockpitProcessValuePageModel).ProcessParameterModels.Where(a => a.ParameterName.Equals("OUT 2")).FirstOrDefault().ParameterValue = Out2;
            (BindingContext as TNCockpitProcessValuePageModel).ProcessParameterModels =
                new System.Collections.ObjectModel.ObservableCollection<ProcessParameterModel>
                ((BindingContext as TNCockpitProcessValuePageModel).ProcessParameterModels.ToList());
        }

        public void OnEventReceived(object sender, EventArgs args)
        {
            var eventargs = args as IOLinkEventArgs;
            var data = (eventargs.Data).ToString();
            // The event data is turned into a string and then into bytes before the parser records
            // it.
            ProcessValueParser.Instance.ParseAndAddEventFromIoTCore(Util.ToByteArray(data),
                                      ProcessValueParser.VendorIDInDecimal.ToString(),
                                      ProcessValueParser.DeviceIDInDecimal.ToString(), "",
                                      cmnLocalization.pvrResource.Culture.Name);
            // Broadcasts the active and past event lists under these message keys; subscribers
            // must use the same keys and list types.
            MessagingCenter.Send(ProcessValueParser.Instance.GetAvailableEvents(), "active_event_list");
            MessagingCenter.Send(ProcessValueParser.Instance.GetPastEvents(), "past_event_list");
            // Clearing the flag lets the next timer tick mark a new fetch.
            IsCurrentAngleBeingFetched = false;
        }
    }
}

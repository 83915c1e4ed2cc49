/*
 * View model for a cockpit page that shows live process values and splits them into two output
 * lists. The constructor keeps the full parameter list as the default set and exposes only its
 * visible entries. Each UpdateBindingModel call writes the first five device values into matching
 * parameter models, found by name, then rebuilds the visible collection. The two output lists are
 * filled once on the first update and then kept. The loader methods queue the wait popup onto the
 * main thread, and SetPopupValues turns on the error popup with a number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FreshMvvm;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntriesSensor;
using DrateMex.Classes;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;

namespace DrateMex.PageModels.MultiAdapter.VVBSensorPageModels
{
    public class VVBCockpitProcessValuePageModel : BasePageModel
    {
        /// <summary>
        /// Keeps a reference to the caller's list, not a copy. The filtered collection holds the
        /// same model objects, so values written later by AssignValues show up through both.
        /// </summary>
        public VVBCockpitProcessValuePageModel(List<ProcessParameterModel> processParameterModels)
        {
            DefaultProcessParameterModels = processParameterModels;
            ProcessParameterModels = new ObservableCollection<ProcessParameterModel>(processParameterModels
                .Where(a => a.IsVisible).ToList());
            IsGraphViewActive = true;
            FirstItemIndex = 0;
            SecondItemIndex = 1;
        }

        #region ObservableCollection

        private ObservableCollection<ProcessParameterModel> _processParameterModels;

        public ObservableCollection<ProcessParameterModel> ProcessParameterModels
        {
            get => _processParameterModels;
            set
            {
                // Compares references, so assigning the same instance raises no change.
                // UpdateBindingModel always builds a new collection, so each update notifies the
                // binding.
                if (Equals(ProcessParameterModels, value)) return;
                _processParameterModels = value;
                RaisePropertyChanged();
            }
        }

        #endregion

        #region List

        private List<ProcessParameterModel> _defaultProcessParameterModels;

        public List<ProcessParameterModel> DefaultProcessParameterModels
        {
            get => _defaultProcessParameterModels;
            set
            {
                if (Equals(DefaultProcessParameterModels, value)) return;
                _defaultProcessParameterModels = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Stays null until the first UpdateBindingModel call fills it.
        /// </summary>
        private List<object> _listProcessDataOut1;

        public List<object> ListProcessDataOut1
        {
            get { return _listProcessDataOut1; }
            set { 
                if (Equals(ListProcessDataOut1, value)) return;
                _listProcessDataOut1 = value;
                RaisePropertyChanged("ListProcessDataOut1"); }
        }


        private List<object> _listProcessDataOut2;

        public List<object> ListProcessDataOut2
        {
            get { return _listProcessDataOut2; }
            set
            {
                if (Equals(ListProcessDataOut2, value)) return;
                _listProcessDataOut2 = value; 
                RaisePropertyChanged("ListProcessDataOut2");
            }
        }
        #endregion

        #region Loader

        public void ShowLoader()
        {
            // BeginInvokeOnMainThread queues the work and returns at once, so the caller does not
            // wait for the popup to show.
            Device.BeginInvokeOnMainThread(
                async () =>
                {
                    await ShowWaitCursor();
                });
        }

        public void HideLoader()
        {
            Device.BeginInvokeOnMainThread(
                async () =>
                {
                    await HideWaitPopup();
                });
        }

        #endregion

        #region Properties

        private string _popupText;

        public string PopupText
        {
            get => _popupText;
            set
            {
                // Uses an ordinal comparison, and two nulls count as equal, so setting null again
                // raises nothing.
                if (string.Equals(_popupText, value, StringComparison.Ordinal)) return;
                _popupText = value;
                RaisePropertyChanged("PopupText");
            }
        }

        private bool _isErrorActive;

        public bool IsErrorActive
        {
            get => _isErrorActive;
            set
            {
                if (_isErrorActive == value) return;
                _isErrorActive = value;
                RaisePropertyChanged("IsErrorActive");
            }
        }

        private bool _isGraphViewActive;

        public bool IsGraphViewActive
        {
            get => _isGraphViewActive;
            set
            {
                if (_isGraphViewActive == value) return;
                _isGraphViewActive = value;
                RaisePropertyChanged("IsGraphViewActive");
            }
        }
        private int _firstItemIndex;

        public int FirstItemIndex
        {
            get => _firstItemIndex;
            set
            {
                if (_firstItemIndex == value) return;
                _firstItemIndex = value;
                RaisePropertyChanged("FirstItemIndex");
            }
        }
        private int _secondItemIndex;

        public int SecondItemIndex
        {
            get => _secondItemIndex;
            set
            {
                if (_secondItemIndex == value) return;
                _secondItemIndex = value;
                RaisePropertyChanged("SecondItemIndex");
            }
        }
        #endregion Properties



        /// <summary>
        /// float.ToString follows the current culture, so 2.5f becomes "2.5" or "2,5". Nothing in
        /// this class sets IsErrorActive back to false.
        /// </summary>
        public void SetPopupValues(float errorval)
        {
            PopupText = errorval.ToString();
            IsErrorActive = true;
        }

        public void UpdateBindingModel(List<DeviceProcessValueDto> deviceProcessValueDtos)
        {
            // Needs at least five entries, and fewer throw ArgumentOutOfRangeException. Entries
            // after the fifth are ignored.
            AssignValues(deviceProcessValueDtos[0]);
            AssignValues(deviceProcessValueDtos[1]);
            AssignValues(deviceProcessValueDtos[2]);
            AssignValues(deviceProcessValueDtos[3]);
            AssignValues(deviceProcessValueDtos[4]);

            // Parameters flagged ShowInOutputConfig stay in the default list and get values, but
            // they are left out of this view.
            ProcessParameterModels = new ObservableCollection<ProcessParameterModel>(DefaultProcessParameterModels
                .Where(a => a.IsVisible && a.ShowInOutputConfig == false).ToList());

            // Filled only while null, so later updates never rebuild these lists. They still show
            // new values because they hold the same model objects that AssignValues changes.
            if (ListProcessDataOut1 == null)
                ListProcessDataOut1 = DefaultProcessParameterModels.Where(a => a.IsOut2Value == false).Cast<object>().ToList();
            if (ListProcessDataOut2 == null)
                ListProcessDataOut2 = DefaultProcessParameterModels.Where(a => a.IsOut2Value == true).Cast<object>().ToList();
        }

      

        private void AssignValues(DeviceProcessValueDto deviceProcessValueDto)
        {
            // Writes each device value name to the console as a trace.
            Console.WriteLine("=====================" + deviceProcessValueDto.Name + "============");

            ProcessParameterModel processParameterModelSecond = null;
            // Matches when the device value's name contains the parameter name, ignoring case. A
            // name "TempOut" would match both "temp" and "out". A null Name throws here.
            var list = DefaultProcessParameterModels
                .Where(a => deviceProcessValueDto.Name.ToLower().Contains(a.ParameterName.ToLower())).ToList();
            // Throws if no parameter name matches. Only the first two matches get values, and any
            // others are skipped.
            var processParameterModelFirst = list[0];
            if (list.Count > 1)
                processParameterModelSecond = list[1];
            // Joins value and unit with a leading space and no gap between them: StringValue
            // "12.5" with Unit "bar" gives " 12.5bar". ParameterStatus gets the unit alone.
            processParameterModelFirst.ParameterValue = " " + deviceProcessValueDto.StringValue +
                                                        deviceProcessValueDto.Unit;
            processParameterModelFirst.SecondParameterValue = deviceProcessValueDto.StringValue;
            processParameterModelFirst.ParameterStatus = deviceProcessValueDto.Unit;
            // A second match, when there is one, gets exactly the same three values as the first.
            if (processParameterModelSecond != null)
            {
                processParameterModelSecond.ParameterValue = " " + deviceProcessValueDto.StringValue +
                                                             deviceProcessValueDto.Unit;
                processParameterModelSecond.SecondParameterValue = deviceProcessValueDto.StringValue;
                processParameterModelSecond.ParameterStatus = deviceProcessValueDto.Unit;
            }
        }
    }
}

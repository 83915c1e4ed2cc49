/*
 * Holds the bindable state shared by cockpit pages that show a device's process values and its
 * latest event: a port number, the value list, the last event, flags for received values and
 * active events, and a list height. Each setter stores the new value and raises a property change
 * only when it differs, so bindings refresh once per real change. Subclasses fill these properties
 * and must supply FetchProcessValue and FetchEvents.
 */
using System;
using System.Collections.ObjectModel;
using System.Timers;
using DrateMex.Models;
using DrateMex.Classes;
using DrateMex.Services;
using DrateMex.Resources.Localization;

namespace DrateMex.POC_Area.PageModels.GenericProcessValuePageModels
{
    public abstract class CockpitProcessValueAbstractPageModel : BasePageModel
    {
        #region Property

        private int portNo;

        /// <summary>
        /// Protected, so only subclasses can read or change the port; a notification is raised only
        /// when the number actually changes.
        /// </summary>
        protected int PortNo
        {
            get { return portNo; }
            set
            {
                if (portNo == value) { return; }
                portNo = value;
                RaisePropertyChanged(nameof(PortNo));
            }
        }




        #endregion

        #region Public Properties


        /// <summary>
        /// ObservableCollection does not override Equals, so the check compares references:
        /// assigning the same instance raises nothing, while a new instance raises one notification
        /// so the view rebinds to it.
        /// </summary>
        public ObservableCollection<ProcessValueModel> ProcessValueList
        {
            get { return _processValueList; }
            set
            {
                if (object.Equals(ProcessValueList, value))
                    return;

                _processValueList = value;
                base.RaisePropertyChanged(nameof(ProcessValueList));
            }
        }

        private DeviceEventsModel lastEvent;
        public DeviceEventsModel LastEvent
        {
            get
            {
                return lastEvent;
            }
            set
            {
                if (object.Equals(lastEvent, value)) { return; }
                lastEvent = value;
                RaisePropertyChanged(nameof(LastEvent));
            }
        }

        private bool _isProcessValueReceived;
        public bool IsProcessValueReceived
        {
            get { return _isProcessValueReceived; }
            set
            {
                if (_isProcessValueReceived == value) { return; }
                _isProcessValueReceived = value;
                RaisePropertyChanged(nameof(IsProcessValueReceived));
            }
        }

        private double _listHeight;
        public double ListHeight
        {
            get { return _listHeight; }
            set
            {
                // Exact double comparison: any difference, however small, raises a notification.
                if(_listHeight == value) { return; }
                _listHeight = value;
                RaisePropertyChanged(nameof(ListHeight));
            }
        }

        private bool _activeEventsPresent;
        public bool ActiveEventsPresent
        {
            get { return _activeEventsPresent; }
            set
            {
                if (_activeEventsPresent == value) { return; }
                _activeEventsPresent = value;
                base.RaisePropertyChanged(nameof(ActiveEventsPresent));
            }
        }


        #endregion


        #region Private Members

        /// <summary>
        /// Protected backing field of ProcessValueList; a subclass that assigns it directly skips
        /// the setter's notification.
        /// </summary>
        protected ObservableCollection<ProcessValueModel> _processValueList = new ObservableCollection<ProcessValueModel>();
        protected Timer _timer;

        /// <summary>
        /// Subclasses must implement both fetch methods; this class never calls them itself.
        /// </summary>
        protected abstract void FetchProcessValue();

        protected abstract void FetchEvents();

        #endregion
    }
}

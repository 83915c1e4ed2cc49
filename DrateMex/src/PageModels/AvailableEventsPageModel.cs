using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DrateMex.Classes;
using DrateMex.Classes.BTPlug.ProcessValueParser;
using DrateMex.Classes.Messages;
using DrateMex.Helpers;
using DrateMex.Models;
using DrateMex.Pages;
using Xamarin.Forms;

namespace DrateMex.PageModels
{
    /// <summary>
    /// This class will help to initialize the available/device events from and action is performed on that events.
    /// </summary>
    public class AvailableEventsPageModel : BasePageModel, INotifyPropertyChanged
    {
        #region Class Variables
        /// <summary>
        /// This flag using to check of the pop should be shown or not.
        /// </summary>
        private bool _bluetoothDisconnectionPopupShown;
        /// <summary>
        /// This variable using to denotes the connectivity of the device. If it is true then the event list collection will initialize otherwise it will hide the events UI
        /// </summary>
        private bool _hasEvents;
        private bool _hasPastEvents;
        private ProcessValueParser _processValueParser;
        private ObservableCollection<DeviceEventsModel> _availableEventList;
        private ObservableCollection<DeviceEventsModel> _pastEventList;
        private Command _listItemTapCommand;
        private GridLength _activeEventsRow1Height;
        private DeviceEventsModel prevTappedEvent;
        private DeviceEventsModel prevTappedLogEvent;
        private double _activeEventsListHeight;
        private double _eventsLogListHeight;
        private string _ioLinkDeviceName;
        #endregion

        #region Implementation of Properties

        /// <summary>
        /// Gets or sets the value of the HasEvents and other objects based on the value and initialize the values.
        /// </summary>
        public bool HasEvents
        {
            get => _hasEvents;
            set
            {
                if (_hasEvents == value)
                    return;

                _hasEvents = value;
                RaisePropertyChanged(nameof(HasEvents));
            }
        }

        public bool HasPastEvents
        {
            get => _hasPastEvents;
            set
            {
                if (_hasPastEvents == value)
                    return;

                _hasPastEvents = value;
                RaisePropertyChanged(nameof(HasPastEvents));
            }
        }

        /// <summary>
        /// Gets or sets the list of the currently available events of the device.
        /// </summary>
        public ObservableCollection<DeviceEventsModel> AvailableEventList
        {
            get => this._availableEventList;
            set
            {
                if (Equals(AvailableEventList, value))
                    return;

                _availableEventList = value;
                RaisePropertyChanged(nameof(AvailableEventList));
            }
        }

        public ObservableCollection<DeviceEventsModel> PastEventList
        {
            get => this._pastEventList;
            set
            {
                if (Equals(PastEventList, value))
                    return;

                _pastEventList = value;
                RaisePropertyChanged(nameof(PastEventList));
            }
        }

        public Command ListItemTapCommand
        {
            get => _listItemTapCommand;
            set
            {
                if (Equals(_listItemTapCommand, value)) return;
                _listItemTapCommand = value;
                RaisePropertyChanged(nameof(ListItemTapCommand));
            }
        }

        public GridLength ActiveEventsRow1Height
        {
            get => _activeEventsRow1Height;
            set
            {
                if (EqualityComparer<GridLength>.Default.Equals(_activeEventsRow1Height, value))
                    return;

                _activeEventsRow1Height = value;
                RaisePropertyChanged(nameof(ActiveEventsRow1Height));
            }
        }

        public double ActiveEventsListHeight
        {
            get => _activeEventsListHeight;
            set
            {
                if (_activeEventsListHeight == value)
                    return;

                _activeEventsListHeight = value;
                RaisePropertyChanged(nameof(ActiveEventsListHeight));
            }
        }

        public double EventsLogListHeight {
            get => _eventsLogListHeight; 
            set
            {
                if (_eventsLogListHeight == value)
                    return;

                _eventsLogListHeight = value;
                RaisePropertyChanged(nameof(EventsLogListHeight));
            }
        }


        public string IOLinkDeviceName {
            get => _ioLinkDeviceName;
            set
            {
                if (string.Equals(_ioLinkDeviceName, value, StringComparison.Ordinal))
                    return;

                _ioLinkDeviceName = value;
                RaisePropertyChanged(nameof(IOLinkDeviceName));
            }
        }
        #endregion


        #region Constructor Section
        public AvailableEventsPageModel()
        {
            if (AvailableEventList != null)
            {
                ActiveEventsListHeight = AvailableEventList.Count == 0 
                    ? CommonHelpers.ListItemHeight(2) 
                    : AvailableEventList.Count * CommonHelpers.ListItemHeight(2);
            }

            if (PastEventList != null)
            {
                EventsLogListHeight = PastEventList.Count == 0
                    ? CommonHelpers.ListItemHeight(2)
                    : AvailableEventList.Count * CommonHelpers.ListItemHeight(2);
            }

            UpdateIOLinkDeviceName();

            ListItemTapCommand = new Command(ListItemTappedHandler);
            ActiveEventsRow1Height = new GridLength(0);

            // The inline cockpit shows this page as a view of its carousel, which no Init or appearing
            // reaches: it follows the events of the plug's process value parser from the start.
            _processValueParser = ProcessValueParser.Instance;
            MessagingCenter.Subscribe<EventsProcessedMessage>(this, "EventProcessed", EventsProcessedMessageReceived);
        }
        #endregion


        public override void Init(object initData)
        {
            base.Init(initData);

            NavigationPage.SetBackButtonTitle(CurrentPage, "");

            // Process value parser instance use to fetch the data from the device based on the request packet
            _processValueParser = initData as ProcessValueParser;

            UpdateEvents();
        }


        #region Override methods

        /// <summary>
        /// This method triggered when the view is appearing in the device.
        /// </summary>
        /// <param name="sender">The object which called the event.</param>
        /// <param name="e">The argument of the EventArgs</param>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            MessagingCenter.Subscribe<EventsProcessedMessage>(this, "EventProcessed", EventsProcessedMessageReceived);
            MessagingCenter.Subscribe<BluetoothDisconnectionMessage>(this, "BluetoothDisconnected", BluetoothDisconnectionMessageReceived);
        }

        /// <summary>
        /// This method triggered when the view is disappearing in the device.
        /// </summary>
        /// <param name="sender">The object which called the event.</param>
        /// <param name="e">The argument of the EventArgs</param>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            MessagingCenter.Unsubscribe<EventsProcessedMessage>(this, "EventProcessed");
            MessagingCenter.Unsubscribe<BluetoothDisconnectionMessage>(this, "BluetoothDisconnected");
            base.ViewIsDisappearing(sender, e);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Update IO-Link Device Name
        /// </summary>
        private void UpdateIOLinkDeviceName()
        {
            IOLinkDeviceName = App.CommonStates.SelectedConnectionIOLinkDeviceName;
        }

        /// <summary>
        /// This helper method will help to fetch the event from the message and display it on the UI thread
        /// </summary>
        /// <param name="sender">Instance of the EventProcessedMessage</param>
        private void EventsProcessedMessageReceived(EventsProcessedMessage sender)
        {
            UpdateEvents();
        }

        /// <summary>
        /// This method will triggered during bluetooth disconnection scenario and shows the popup to the connected device
        /// </summary>
        /// <param name="obj"></param>
        private async void BluetoothDisconnectionMessageReceived(BluetoothDisconnectionMessage obj)
        {
            // Avoids an exception while navigating if the sensor is unplugged
            StopFetchingProcessValues();

            if (_bluetoothDisconnectionPopupShown)
                return;
            _bluetoothDisconnectionPopupShown = true;

            // Keeps the popup stack from growing when the sensor is plugged in and out
            await this.PopAllPopupAsync(true);
            var dialogObject = new zennetraDialogObject
            {
                Caption = DrateMex.Resources.Localization.cmnLocalization.pvrResource.DlgBluetoothDisconnected,
                PosButtonText = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgOK
            };
            dialogObject.PopupPageClosed += BluetoothDisconnectionPopupPopupPageClosed;
            await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(CurrentPage.Navigation,
                new zennetraPopupPage(dialogObject));
        }

        /// <summary>
        /// Click event handler of the Item View at the cockpit page
        /// </summary>
        public void ListItemTappedHandler()
        {
        }

        private async void BluetoothDisconnectionPopupPopupPageClosed(object sender, EventArgs e)
        {
            _bluetoothDisconnectionPopupShown = false;
            StaticMembersHelper.IsBluetoothDisconnectionMessageInitiated = false;
            if (!(sender is zennetraDialogObject dialogObject))
                return;
            dialogObject.PopupPageClosed -= BluetoothDisconnectionPopupPopupPageClosed;
            await CurrentPage.Navigation.PopToRootAsync();
        }

        private void StopFetchingProcessValues()
        {
            try
            {
                if (_processValueParser != null)
                {
                    _processValueParser.IsTimerActive = false;
                    _processValueParser.CleanUpResources();
                    _processValueParser = null;
                }
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, nameof(StopFetchingProcessValues));
            }
        }

        public void UpdateEvents()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    List<DeviceEventsModel> availableEventlist = _processValueParser?.GetAvailableEvents();
                    List<DeviceEventsModel> pastEventList = _processValueParser?.GetPastEvents();
                    if (AvailableEventList == null)
                        AvailableEventList = new ObservableCollection<DeviceEventsModel>();
                    else AvailableEventList.Clear();

                    if (availableEventlist != null)
                    {
                        ActiveEventsListHeight = Math.Min(availableEventlist.Count, 30) * CommonHelpers.ListItemHeight(2) + 60;
                        for (int index = 0; index < availableEventlist.Count && index < 30; index++)
                        {
                            AvailableEventList.Add(availableEventlist[index]);
                        }
                    }


                    HasEvents = AvailableEventList.Count > 0 ? true : false;


                    if (PastEventList == null)
                        PastEventList = new ObservableCollection<DeviceEventsModel>();
                    else PastEventList.Clear();

                    if (pastEventList != null)
                    {
                        EventsLogListHeight = Math.Min(pastEventList.Count, 30) * CommonHelpers.ListItemHeight(2) + 60;
                        for (int index = 0; index < pastEventList.Count && index < 30; index++)
                        {
                            PastEventList.Add(pastEventList[index]);
                        }
                    }

                    HasPastEvents = PastEventList.Count > 0 ? true : false;
                });
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, nameof(UpdateEvents));
            }
        }

        public void ShowOrHideActiveEventDescription(DeviceEventsModel eventTapped)
        {
            if (ReferenceEquals(prevTappedEvent, eventTapped))
            {
                eventTapped.IsDescriptionVisible = !eventTapped.IsDescriptionVisible;
                UpdateEventScreen(eventTapped);
            }
            else
            {
                if (prevTappedEvent != null)
                {
                    prevTappedEvent.IsDescriptionVisible = false;
                    UpdateEventScreen(prevTappedEvent);
                }

                eventTapped.IsDescriptionVisible = true;
                UpdateEventScreen(eventTapped);
            }

            prevTappedEvent = eventTapped;
            ActiveEventsRow1Height = new GridLength(0);
        }

        public void ShowOrHidePastEventDescription(DeviceEventsModel eventTapped)
        {
            if (ReferenceEquals(prevTappedLogEvent, eventTapped))
            {
                eventTapped.IsDescriptionVisible = !eventTapped.IsDescriptionVisible;
                UpdateEventsLogScreen(eventTapped);
            }
            else
            {
                if (prevTappedLogEvent != null)
                {
                    prevTappedLogEvent.IsDescriptionVisible = false;
                    UpdateEventsLogScreen(prevTappedLogEvent);
                }

                eventTapped.IsDescriptionVisible = true;
                UpdateEventsLogScreen(eventTapped);
            }

            prevTappedLogEvent = eventTapped;
            ActiveEventsRow1Height = new GridLength(0);
        }

        private void UpdateEventScreen(DeviceEventsModel eventTapped)
        {
            try
            {
                ActiveEventsListHeight = AvailableEventList.Count * CommonHelpers.ListItemHeight(2) + 60;
                int index = AvailableEventList.IndexOf(eventTapped);
                AvailableEventList.Remove(eventTapped);
                AvailableEventList.Insert(index, eventTapped);
            }
            catch (Exception e)
            {
                e.Message.WriteCustomLogsToConsole(nameof(UpdateEventScreen));
            }
        }

        private void UpdateEventsLogScreen(DeviceEventsModel eventTapped)
        {
            try
            {
                EventsLogListHeight = PastEventList.Count * CommonHelpers.ListItemHeight(2) + 60;
                int index = PastEventList.IndexOf(eventTapped);
                PastEventList.Remove(eventTapped);
                PastEventList.Insert(index, eventTapped);
            }
            catch (Exception e)
            {
                e.Message.WriteCustomLogsToConsole(nameof(UpdateEventsLogScreen));
            }
        }
        #endregion
    }
}

/*
 * Sends a blink-LED command to the master device every 2.1 seconds and fills a progress bar until
 * 30 commands have gone out, then closes the popups. Each timer tick runs on the main thread: it
 * renews the response subscription, queues the command and records the returned id in
 * _commandIdsToListen. Responses are filtered to those recorded ids and handled on a new thread,
 * which removes each answered id and disposes the subscription once none remain. The id list is
 * shared between these threads, and every access to it takes a lock on the list itself. Cancel
 * stops the timer and pops only the top popup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using DrateMex.Extensions;
using PlugCommandApi.Classes.BTPlug;
using PlugCommandApi.Classes.Models.IoTCore.GenericExtensions;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using PlugCommandApi.Queuing;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class zennetraPopupBlinkFunction : PopupPage
    {
        #region
        System.Timers.Timer _startStopBlinkTimer;
        /// <summary>
        /// Stays at -1 until StartBlinkingMaster sets it to 0, then counts commands sent in the
        /// current run.
        /// </summary>
        private int _blinkCount = -1;
        /// <summary>
        /// Ids of queued commands that have not been answered yet; also serves as the lock object.
        /// </summary>
        private List<int> _commandIdsToListen = new List<int>();
        private readonly Color _dialogColor;
        private readonly Color _defaultTextColor;
        private readonly Color _defaultFadedTextColor;
        private readonly Color _focusedTextColor;
        private IDisposable _commandSubscription;

        #endregion
        public zennetraPopupBlinkFunction(string ALMasterAndIPAddress)
        {
            InitializeComponent();
            _dialogColor = (Color)Application.Current.Resources["PopupDialogBackgroundColor"];
            _defaultTextColor = (Color)Application.Current.Resources["PopupDialogTextColor"];
            _defaultFadedTextColor = (Color)Application.Current.Resources["PopupDialogFadedTextColor"];
            _focusedTextColor = (Color)Application.Current.Resources["PopupDialogFocusedTextColor"];
            AlMasterAndIPaddressLabel.Text = ALMasterAndIPAddress;
            Init();
            StartBlinkingMaster();
        }

        private void Init()
        {
            TitleLabel.TextColor = _defaultTextColor;
            AlMasterAndIPaddressLabel.TextColor = _defaultTextColor;
            DialogStack.MinimumWidthRequest = 250;
            if (Device.Idiom.Equals(TargetIdiom.Phone))
            {
                DialogStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            }
            else
            {
                DialogStack.HorizontalOptions = LayoutOptions.Center;

                // On tablets and desktops the dialog takes half the main page width, e.g. 1000
                // gives 500.
                double actualWidth = Application.Current.MainPage.Width;
                DialogStack.WidthRequest = actualWidth * 0.5;
            }
        }
        private void StartBlinkingMaster()
        {
            // The interval is 2100 ms, so ticks 1 to 30 send commands and tick 31 (about 65
            // seconds in) stops the timer and closes the popups.
            _startStopBlinkTimer = new System.Timers.Timer(2100);
            _startStopBlinkTimer.Elapsed += StartStopBlinkTimer_Elapsed;
            _startStopBlinkTimer.Enabled = true;
            _startStopBlinkTimer.Start();
            _blinkCount = 0;

            // Start the progress as per the timer count
            BlinkFuntionalityProgressBar.Progress = 0.015f;
        }
        private void StartStopBlinkTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Counts 0 to 29 pass this check, which gives exactly 30 sends.
                if (_blinkCount <= 29)
                {

                    AddQueueSubscription();
                    int commandId = QueueCommand(102, "BlinkLEDOnMaster", "/firmware/signal");
                    lock (_commandIdsToListen)
                        _commandIdsToListen.Add(commandId);
                    // The progress below uses integer division before scaling, so it moves in
                    // whole percent: count 7 gives 700/30 = 23, which becomes 0.23, and count 30
                    // gives 1.0.
                    _blinkCount++;

                    // Keep the progress as per the timer count
                    BlinkFuntionalityProgressBar.Progress = ((_blinkCount * 100) / 30) / 100f;
                    return;
                }
                // Resets the count so a later run would start from zero.
                _blinkCount = 0;

                _startStopBlinkTimer.Enabled = false;
                _startStopBlinkTimer.Stop();

                // Skips the pop when the popup stack is already empty, for example after Cancel
                // closed this popup.
                if (!PopupNavigation.Instance.PopupStack.Any())
                    return;

                // Closes every popup on the stack, not only this one; the task is not awaited.
                PopupNavigation.Instance.PopAllAsync();
            });
        }

        private void CancelButton_Clicked(object sender, System.EventArgs e)
        {
            _startStopBlinkTimer.Enabled = false;
            _startStopBlinkTimer.Stop();
            PopupNavigation.Instance.PopAsync();
        }

        #region COMMAND API HELPERS
        private void AddQueueSubscription()
        {
            // Only one subscription is live at a time; each tick replaces the previous one.
            _commandSubscription?.Dispose();
            // Errors and completion from the stream are ignored.
            var observer = Observer.Create<IoTCommandResponseEventArgs>((result) =>
            {
                HandleObserverResponse(result);
            },
                (onerror) =>
            {
            },
            () =>
            {
            }
            );

            // Hooks the queue's event by name, lets through only responses whose CommandId is
            // still recorded, and moves handling off the main thread.
            _commandSubscription = Observable
                .FromEventPattern<IoTCommandResponseEventArgs>(QueueProcessor.Instance, "CommandResponseReceived")
                .Where(x => { lock (_commandIdsToListen) return _commandIdsToListen.Contains(x.EventArgs.CommandId); })
                .Select(x => x.EventArgs)
                .ObserveOn(NewThreadScheduler.Default)
                .Subscribe(observer);
        }

        private void HandleObserverResponse(IoTCommandResponseEventArgs result)
        {
            lock (_commandIdsToListen)
            if ((result != null) && (_commandIdsToListen.Count >= 1))
            {
                // List.Remove drops only the first matching entry, so an id recorded twice needs
                // two responses.
                _commandIdsToListen.Remove(result.CommandId);

                int responseCode = result.ResponseCode;

                // The empty check is repeated on the main thread under the lock because more ids
                // may have been added by a tick in the meantime.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    lock (_commandIdsToListen)
                    if (_commandIdsToListen.Count == 0)
                    {
                        _commandSubscription?.Dispose();
                    }
                });
            }

        }

        private int QueueCommand(int commandId, string commandName, string url = "",
                                 object MultiNewName = null, int index = 0, int subIndex = 0)
        {
            IoTCoreRequest request = new IoTCoreRequest();

            // With a url, a plain request targets it; without one, an IO-Link read is built for
            // the selected port using index and subIndex.
            if (!string.IsNullOrEmpty(url))
                request.Url = url;
            else
            {
                request = new IoTCoreRequest().CreateIoLinkReadCommand(App.SelectedPortNumber.Value, index, subIndex);
            }

            // The caller's id and name overwrite whatever the request held.
            request.CommandId = commandId;
            request.CommandName = commandName;
            if (MultiNewName != null)
            {
                request.Data = MultiNewName;
            }

            // Returns the request's CommandId as it stands after sending, which is the value the
            // response filter matches.
            request.SendCommand(true);
            return request.CommandId;
        }
        #endregion
    }
}

/*
 * Handles port change events from the IoT command service by showing one port change popup at a
 * time and collecting later events into it. The first event sets a shared flag under a lock and
 * schedules the UI work on the main thread, while events arriving during that work are only
 * appended to the same popup. After the user answers, removing the selected port while away from
 * the master overview stops process value updates and command processing and pops pages back to
 * that overview behind a wait popup.
 */
using System;
using System.Threading.Tasks;
using DrateMex.Controls.Popup.Models;
using DrateMex.Pages;
using PlugCommandApi;
using PlugCommandApi.Constants;
using PlugCommandApi.IoTCommandServices;
using PlugCommandApi.IoTCommandServices.Models.Responses;
using PlugCommandApi.Queuing;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using System.Linq;
namespace DrateMex.PageModels.Common
{
    public static class PortChangeListener
    {
        /// <summary>
        /// Tracks whether ShowWaitCursor has pushed its wait popup, so repeated calls push only one
        /// and HideWaitPopup does nothing when none was shown.
        /// </summary>
        private static bool _isPopupShown;
        private static readonly object _portChangeLock = new object();
        public static bool IsPortChangePopUpShowed { get; set; }

        public static void PortChangeEventCallback(IoTEventResponse<PortChangeEventData> portChangeEventResponse)
        {
            // Events without data or without a product name are dropped before any shared state
            // changes.
            if (portChangeEventResponse.Data == null) return;
            if (string.IsNullOrEmpty(portChangeEventResponse.Data.ProductName)) return;
            bool showPopup;
            // Reading and setting the flag together under the lock keeps two events on different
            // threads from both seeing false and both opening the popup.
            lock (_portChangeLock)
            {
                showPopup = !IsPortChangePopUpShowed;
                IsPortChangePopUpShowed = true;
            }
            if (showPopup)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    IsPortChangePopUpShowed = true;

                    // GetInstance returns the shared popup, so events added by the else branch
                    // below appear in this same popup.
                    PortChangeEventPopup popup = PortChangeEventPopup.GetInstance();
                    PortChangeModelPopup portChange = new PortChangeModelPopup()
                    {
                        PortEventType = portChangeEventResponse.Data.PortEventType,
                        ProductName = portChangeEventResponse.Data.ProductName,
                        PortEventTime = portChangeEventResponse.Data.EventOccuranceTime,
                        PortNo = portChangeEventResponse.Data.PortNo.ToString()
                    };
                    PortChangeEventPopup.GetInstance().AddPortEvent(portChange);
                    // Every open popup is popped first so the port change popup is the only one on
                    // the popup stack.
                    if (PopupNavigation.Instance.PopupStack.Any())
                    {
                        while (PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAsync();
                        }
                    }

                    await PopupNavigation.Instance.PushAsync(popup);
                    // The last argument false tells listeners handling has started; the matching
                    // call near the end passes true once it is finished.
                    IoTPortEventService.Instance.NotifyPortChangeEvent?.Invoke(portChange.PortEventType, Convert.ToInt16(portChange.PortNo), false);

                    // To get the last page in navigation stack
                    var lastPage = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
                    if (lastPage == null) return;
                    // Navigation is decided only after the user has dismissed or answered the
                    // popup.
                    await popup.WaitForUserInput();

                    // Example: removing port 2 while App.SelectedPortNumber is 2 and a detail page
                    // is on top triggers the return to the master overview; removing another port
                    // does not.
                    if (lastPage.GetType() != typeof(MasterOverviewPage)
                        && portChangeEventResponse.Data.PortEventType == PortEventType.Removed
                        && portChangeEventResponse.Data.PortNo == App.SelectedPortNumber)
                    {
                        // Process value events and the command queue are stopped before pages are
                        // popped, so pages being torn down get no new data or commands.
                        IoTProcessDataService.Instance.UnsubscribeFromIoTCoreProcessValueEvents();
                        QueueProcessor.Instance.ShouldProcessCommands = false;

                        await ShowWaitCursor();
                        Page page;
                        // Each pass re-reads the top of the stack and pops one page, stopping at
                        // an empty stack or the master overview.
                        while (true)
                        {
                            page = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack
                                    .LastOrDefault();
                            // We dont have any page present in navigation stack other than master overview
                            // so break the while loop
                            if (page == null || page.GetType() == typeof(MasterOverviewPage))
                                break;

                            // A failed pop is only logged, and the loop retries against whatever
                            // is now on top.
                            try
                            {
                                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAsync();

                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                                Console.WriteLine("PortChangeListener :: Page is already popped or not found");
                            }
                        }

                        await HideWaitPopup();
                    }

                    IoTPortEventService.Instance.NotifyPortChangeEvent?.Invoke(portChange.PortEventType, Convert.ToInt16(portChange.PortNo), true);
                    // Command processing resumes and the flag is cleared so the next event opens a
                    // new popup.
                    QueueProcessor.Instance.ShouldProcessCommands = true;
                    IsPortChangePopUpShowed = false;
                });
            }
            else
            {
                // A popup is already being handled, so this event is only appended to its list.
                PortChangeModelPopup portChange = new PortChangeModelPopup()
                {
                    PortEventType = portChangeEventResponse.Data.PortEventType,
                    ProductName = portChangeEventResponse.Data.ProductName,
                    PortEventTime = portChangeEventResponse.Data.EventOccuranceTime,
                    PortNo = portChangeEventResponse.Data.PortNo.ToString()
                };
                PortChangeEventPopup.GetInstance().AddPortEvent(portChange);
            }

            Console.WriteLine($"PlugCommandApi :: PORT CHANGE RECEIVED :: Port No ::{portChangeEventResponse.Data.PortNo} Event Type :: {portChangeEventResponse.Data.PortEventType}");
        }

        /// <summary>
        /// Any exception while pushing the wait popup is swallowed.
        /// </summary>
        public static async Task ShowWaitCursor()
        {
            try
            {
                if (_isPopupShown) return;

                _isPopupShown = true;
                zennetraPopupWaitPage page = new zennetraPopupWaitPage();
                await PopupNavigation.Instance.PushAsync(page);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Pops every popup on the stack, not just the wait popup, and only when ShowWaitCursor had
        /// shown one; exceptions are swallowed.
        /// </summary>
        public static async Task HideWaitPopup()
        {
            try
            {
                if (!_isPopupShown) return;

                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    while (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync();
                    }
                }

                _isPopupShown = false;
            }
            catch (Exception)
            {
            }
        }
    }
}

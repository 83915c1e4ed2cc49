/*
 * When the binding context becomes a DynamicViewModel, wires the quit button to a command that
 * broadcasts a CockpitEventActivated message carrying a zero point through MessagingCenter, then
 * logs the send.
 */
using DrateMex.ViewModels;
using Newtonsoft.Json.Linq;
using PlugCommandApi;
using Rg.Plugins.Popup.Services;
using System;
using System.Diagnostics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    public partial class CockpitEventsPage : ContentView
    {
        private void CockpitEventsPage_BindingContextChanged(object sender, EventArgs e)
        {
            var root = this;
            // Any other context type leaves the button's command unchanged.
            if (this.BindingContext != null && this.BindingContext is DynamicViewModel)
            {
                var clickCommand = new Command(() => {
                    // Subscribers must use the same message string and the string/Point type pair
                    // to receive this.
                    MessagingCenter.Send<string, Point>("CockpitEventActivated", "CockpitEventActivated", new Point(0, 0));
                    Debug.WriteLine("Send CockpitEventActivated-message");
                });

                root.quitCockpitPageButton.SetValue(Button.CommandProperty, clickCommand);
                // The command takes no argument, so the parameter is simply cleared.
                root.quitCockpitPageButton.SetValue(Button.CommandParameterProperty, null);
            }
        }
    }
}

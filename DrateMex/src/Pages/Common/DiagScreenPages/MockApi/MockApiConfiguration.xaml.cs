/*
 * Lets the user switch Bluetooth between mock and real mode, pick a port count, edit a vendor ID
 * and a device ID for each port, and send the resulting master configuration to the mock API
 * client. Choosing a port count replaces both the device list and the master configuration from
 * one GetDefaultConfiguration call, so the two always describe the same number of ports. The list
 * is shown through a row template built in code, and clicking provision copies each row's IDs into
 * the matching per-port provisioning entry before calling ProvisionMaster.
 */
using IoLinkSimulator.Models.ClientMasterConfig;
using DrateMex.Controls;
using MockApiClientLib;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages.Common.DiagScreenPages.MockApi
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MockApiConfiguration : ContentPage
    {
        /// <summary>
        /// Port count read from the picker's selected item.
        /// </summary>
        int _portsSelected;

        /// <summary>
        /// Rows shown in the list; a device's position here is its port number minus one.
        /// </summary>
        List<MasterConfiguration.Device> _portDevices;

        /// <summary>
        /// Configuration that provisioning fills in and sends; replaced together with the device
        /// list on every port-count change.
        /// </summary>
        MasterConfiguration _masterConfiguration;

        private List<MasterConfiguration.Device> PortDevices
        {
            get
            {
                return _portDevices;
            }
            set
            {
                // List equality is by reference, so this only skips assigning the same instance
                // again.
                if (Equals(PortDevices, value))
                {
                    return;
                }
                _portDevices = value;
                OnPropertyChanged(nameof(PortDevices));
            }
        }

        public MockApiConfiguration()
        {
            InitializeComponent();

            _masterConfiguration = new MasterConfiguration();

            PortDevices = new List<MasterConfiguration.Device>();

            //Switch between mock and production.
            useMockSwitch.IsToggled = Plugin.CrossBluetooth.CrossBluetooth.UseMock;
            // Subscribed after the switch is set from the current flag, so that initial sync does
            // not run the handler and start initialization.
            useMockSwitch.Toggled += UseMockSwitch_Toggled;
            portPicker.SelectedIndex = 0;
        }

        private void UseMockSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            // Sets the static mock flag, so every user of CrossBluetooth sees the change.
            Plugin.CrossBluetooth.CrossBluetooth.UseMock = ((Switch)sender).IsToggled;

            //We need to invoke Initialise method if useMock switch is called on.
            if (Plugin.CrossBluetooth.CrossBluetooth.UseMock)
            {
                // Initialization runs on a background task that nobody awaits, so its errors are
                // caught inside the task.
                System.Threading.Tasks.Task.Run(async () =>
                {
                    try
                    {
                        // Skips initialization when the client is already set up, so turning the
                        // switch off and on again does not repeat it.
                        if (!MockApiClient.Instance.IsClientInitialized)
                        {
                            await MockApiClient.Instance.Initialize();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The catch runs off the UI thread, so the alert is marshalled to the main
                        // thread.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => await DisplayAlert("moneo|blue", ex.Message, "Ok"));
                    }
                });
            }
        }

        private void Picker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Turns the provision button back on after a provisioning click has disabled it.
            provisionDevices.IsEnabled = true;

            var picker = (Picker)sender;
            var pickerSelectedvalue = picker.SelectedItem;
            // For example, a selected item of "4" gives 4 ports; Convert.ToInt32 turns a null item
            // into 0.
            _portsSelected = Convert.ToInt32(pickerSelectedvalue);

            var (masterConfiguration, deviceList) = MasterConfiguration.GetDefaultConfiguration(_portsSelected);

            PortDevices = deviceList;
            _masterConfiguration = masterConfiguration;
            AddGrid();
        }

        /// <summary>
        /// Entry.Text binds two-way by default, so edits in each row are written back to the bound
        /// device's VendorId and DeviceId.
        /// </summary>
        private void AddGrid()
        {
            int index = 1;
            deviceGrid.ItemTemplate = new DataTemplate(() =>
            {

                var stackLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HeightRequest = 60,
                    VerticalOptions = LayoutOptions.Center,
                };

                Label portNo = new Label { TextColor = Color.White, Margin = new Thickness(20, 0, 0, 5), VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
                portNo.BindingContextChanged += (s, args) =>
                {
                    if (portNo.BindingContext is MasterConfiguration.Device device && PortDevices != null)
                    {
                        // Cells can be reused, so the label is recomputed whenever its bound
                        // device changes; the third device shows "Port 3: ", and a device not
                        // found in the list shows "Port 0: ".
                        portNo.Text = $"Port {PortDevices.FindIndex(x => ReferenceEquals(x, device)) + 1}: ";
                    }
                };
                Label vendorIdLable = new Label { Text = $"Vendor ID:", TextColor = Color.White, HeightRequest = 50, Margin = new Thickness(0, 0, 0, 5), VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center };
                CustomEntry vendorId = new CustomEntry { TextColor = Color.White, WidthRequest = 60, HeightRequest = 50, Margin = new Thickness(5, 0, 0, 5), VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, MaxLength=5,Keyboard=Keyboard.Numeric};
                vendorId.SetBinding(Entry.TextProperty, "VendorId");

                Label deviceIdLabel = new Label { Text = $"Device ID:", TextColor = Color.White, HeightRequest = 50, Margin = new Thickness(10, 0, 0, 5), VerticalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center };
                CustomEntry deviceId = new CustomEntry { TextColor = Color.White, WidthRequest = 60, HeightRequest = 50, Margin = new Thickness(5, 0, 0, 5), VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center, MaxLength=6, Keyboard=Keyboard.Numeric };
                deviceId.SetBinding(Entry.TextProperty, "DeviceId");

                stackLayout.Children.Add(portNo);
                stackLayout.Children.Add(vendorIdLable);
                stackLayout.Children.Add(vendorId);
                stackLayout.Children.Add(deviceIdLabel);
                stackLayout.Children.Add(deviceId);
                return new ViewCell { View = stackLayout };
            });

            // The template is set before the items, so every row is built with it.
            deviceGrid.ItemsSource = PortDevices;
        }

        private async void provisionDevices_Clicked(object sender, EventArgs e)
        {
            // Stays disabled until another port count is picked, which blocks repeated
            // submissions.
            provisionDevices.IsEnabled = false;            

            int index = 1;
            foreach (var device in PortDevices)
            {
                // Pairs the list in order with entries numbered from 1; First throws if the
                // configuration has no entry with that port number.
                var provisionConfig = _masterConfiguration.DeviceProvisioningConfigurations.First(x => x.PortNo == index);
                provisionConfig.DeviceId = device.DeviceId.ToString();
                provisionConfig.VendorId = device.VendorId.ToString();
                index++;         
            }

            // Called without awaiting, so the success alert appears as soon as this call returns.
            MockApiClient.Instance.ProvisionMaster(_masterConfiguration);

            await DisplayAlert("moneo|blue", "Provision of Master done successfully.", "Ok");
        }
    }
}

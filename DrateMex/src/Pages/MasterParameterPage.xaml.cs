/*
 * A settings page whose custom back handling protects unsaved network edits. When the back handler
 * runs, it checks the view model's change flags for IP address, subnet mask and default gateway.
 * If any flag is set, it shows a Yes/No popup asking whether to discard the changes, and calls
 * NavigateToSpecificPage(this, 2) only after the user picks Yes. Otherwise it navigates right
 * away. The view model is read from BindingContext in OnAppearing, so the page must have appeared
 * before the back handler runs.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using DrateMex.Classes;
using DrateMex.PageModels;
using DrateMex.POC_Area.Pages;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.PlatformConfiguration;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;
using EventHandler = System.EventHandler;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterParameterPage : ContentPage
    {
        MasterParameterPageModel viewModel;

        private MasterParameterPageModel ViewModel
        {
            get { return viewModel; }
            set
            {
                // Reassigning the same view model on each appearance skips OnPropertyChanged.
                if (Equals(viewModel, value))
                {
                    return;
                }

                viewModel = value;
                OnPropertyChanged();
            }
        }

        public MasterParameterPage()
        {
	        
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            On<iOS>().SetUseSafeArea(true);
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();

            // If BindingContext is not a MasterParameterPageModel, ViewModel becomes null and
            // CheckForDirtyChanges throws on its first flag access.
            ViewModel = BindingContext as MasterParameterPageModel;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();


        }

        public void CustomBackButtonPressed(object sender, EventArgs e)
        {
            CheckForDirtyChanges();
        }

        public async void CheckForDirtyChanges()
        {
            // Any one of the three flags is enough to prompt; changes not tracked by these flags
            // navigate away without a prompt.
            if (ViewModel.IsIPAddressValueChanged || ViewModel.IsSubnetMaskValueChanged ||
                ViewModel.IsDefaultGatewayValueChanged)
            {
                var dialogObject = new zennetraDialogObject
                {
                    Title = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnAppName,
                    Caption = DrateMex.Resources.Localization.cmnLocalization.pvrResource
                        .TxtConfirmChangesToDiscardMessage,
                    IsCancelAvailable = true,
                    IsEntryAffordable = false,
                    PosButtonText = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgYes,
                    NegButtonText = DrateMex.Resources.Localization.cmnLocalization.pvrResource.CmnDlgNo
                };


                // The handler is attached before the popup is pushed so its result is seen, and it
                // detaches itself when the popup closes.
                dialogObject.PopupPageClosed += DisconnectPopupPageClosed;
                await PopupNavigation.Instance
                    .PushAsync(new DialogPopupPage(dialogObject), true)
                    .ConfigureAwait(true);
            }
            else
            {
                ViewModel.NavigateToSpecificPage(this, 2);
            }
        }

        private void DisconnectPopupPageClosed(object sender, EventArgs e)
        {
            try
            {
                (sender as zennetraDialogObject).PopupPageClosed -= DisconnectPopupPageClosed;
                // A false PosResult leaves the user on the page with the edits kept.
                if (!(sender as zennetraDialogObject).PosResult)
                {
                    return;
                }

                ViewModel.NavigateToSpecificPage(this,2);
            }
            catch (Exception ex)
            {
            // A failure here, such as a null view model, is only written to the console, and no
            // navigation happens.
            ex.WriteExceptionToConsole(false, GetType().Name + " - " + MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}

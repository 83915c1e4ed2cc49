/*
 * Page model of the contact page: opens the mail and web addresses the page names; a tap on the
 * company name switches the diagnostics on (and with them the mock configuration behind the scan
 * page's three-dot icon) and opens the diagnostic screens.
 */
using System;
using DrateMex.Pages.Common.DiagScreenPages;
using FreshMvvm;
using Xamarin.Forms;

namespace DrateMex.PageModels.cmnPageModels.cmnInfoPageModels
{
    public class ContactPageModel : FreshBasePageModel
    {
        public Command OpenInfoURI => new Command<string>(uri => Device.OpenUri(new Uri(uri)));

        public Command OpenZennetraURI => new Command<string>(uri => Device.OpenUri(new Uri(uri)));

        public Command EnableDianostics => new Command(async () =>
        {
            App.EnableDianostics = true;
            App.ShowMockApiSettings = true;
            await CurrentPage.Navigation.PushAsync(new DiagScreenTabbedPage());
        });
    }
}

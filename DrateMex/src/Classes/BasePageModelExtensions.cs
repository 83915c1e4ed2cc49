/*
 * Adds popup navigation helpers to FreshMvvm page models; each one goes through the current page's
 * Navigation and reports success as a bool rather than throwing. The three removal helpers first
 * check the global popup stack, so when no popup is shown they do nothing and still return true.
 */
using FreshMvvm;
using DrateMex.Models;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DrateMex.Classes
{
    public static class BasePageModelExtensions
    {
        public static async Task<bool> PopAllPopupAsync(this BasePageModel basePageModel, bool animate = true)
        {
            try
            {
                // An empty popup stack skips the pop entirely, so true here means either a popup
                // was closed or there was none to close.
                if (PopupNavigation.Instance.PopupStack.Any())
                    await basePageModel.CurrentPage.Navigation.PopAllPopupAsync(animate);
                return true;
            }
            catch (Exception ex)
            {
                // Only the message is logged, so the stack trace is lost; callers learn of the
                // failure only through the false result.
                ex.Message.WriteCustomLogsToConsole("PopAllPopupAsync");
                return false;
            }
        }
        public static async Task<bool> PopPopupAsync(this BasePageModel basePageModel, bool animate = true)
        {
            try
            {
                if (PopupNavigation.Instance.PopupStack.Any())
                    await basePageModel.CurrentPage.Navigation.PopPopupAsync(animate);
                return true;
            }
            catch (Exception ex)
            {
                ex.Message.WriteCustomLogsToConsole("PopPopupAsync");
                return false;
            }
        }
        /// <summary>
        /// Unlike the two pop helpers, a failure here is not logged, so false is the only sign of
        /// it.
        /// </summary>
        public static async Task<bool> RemovePopupPageAsync(this BasePageModel basePageModel, PopupPage page, bool animate = true)
        {
            try
            {
                if (PopupNavigation.Instance.PopupStack.Any())
                    await basePageModel.CurrentPage.Navigation.RemovePopupPageAsync(page, animate);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// There is no stack check before pushing, and any exception from the push is swallowed and
        /// reported as false.
        /// </summary>
        public static async Task<bool> PushPopupAsync(this BasePageModel basePageModel, PopupPage page, bool animate = true)
        {
            try
            {
                await basePageModel.CurrentPage.Navigation.PushPopupAsync(page, animate);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}

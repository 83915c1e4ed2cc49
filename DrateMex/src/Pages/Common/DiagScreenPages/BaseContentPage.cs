/*
 * Gives diagnostic pages a shared base whose static delegates and port selections are common to
 * every derived page instance.
 */
using DrateMex.Models;
using PlugCommandApi.Classes;
using PlugCommandApi.Classes.Models.IoTCore.Request;
using Xamarin.Forms;

namespace DrateMex.Pages.Common.DiagScreenPages
{
public class BaseContentPage : ContentPage
    {
        #region Delegates

        public delegate void ClearEvent();
        
        protected delegate void LogRequest (IoTCoreRequest request);

        #endregion

        #region DataMembers

        /// <summary>
        /// Static and null until assigned, so one handler set anywhere serves all pages.
        /// </summary>
        protected static LogRequest LogRequestToConsole;
        public static ClearEvent ClearBluetoothEvent;
        /// <summary>
        /// A value set on one page is seen by every other page.
        /// </summary>
        protected static int SelectedPorts;
        protected static int SelectedMultiPort;

        #endregion
    }
}

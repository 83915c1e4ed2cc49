/*
 * Holds shared app state as plain read-write properties with no validation. The only exceptions
 * are the two subtitle strings, whose getters turn null into an empty string.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DrateMex.Pages;
using System.Runtime.CompilerServices;

namespace DrateMex.Classes
{
    public class CommonStates
    {
        public const string TargetCmdId = "AppConn";

        public Image TestImage;

        /// <summary>
        /// This is the backing field for SubtitleDeviceComParamString, not for the property
        /// declared directly below it.
        /// </summary>
        private string _subtitleNodeId;
        public string SubtitleDeviceArtNoString
        {
            get
            {
                // Both null and empty values come back as "", so callers can display or
                // concatenate the value without a null check.
                if (string.IsNullOrEmpty(this._subtitleArtNo))
                {
                    return "";
                }
                return this._subtitleArtNo;
            }
            set
            {
                this._subtitleArtNo = value;
            }
        }

        /// <summary>
        /// This is the backing field for SubtitleDeviceArtNoString above. Setting it to null is
        /// allowed, and it reads back as empty.
        /// </summary>
        string _subtitleArtNo;
        public string SubtitleDeviceComParamString
        {
            get
            {
                if (string.IsNullOrEmpty(this._subtitleNodeId))
                {
                    return "";
                }
                return this._subtitleNodeId;
            }
            set
            {
                this._subtitleNodeId = value;
            }
        }

        public bool IsChannelOpened { get; set; }

        public bool IsWifiConnected { get; set; }

        public bool IsLoggedIn { get; set; }

        public string LastWifiConnectionName { get; set; }

        public bool IsInitialized
        {
            get;
            set;
        }

        // Applciation is in resume phase
        public bool IsResumed { get; set; }

        // Plugin file picker is open
        public bool IsFilePickerOpen { get; set; }

        // Language like Japanese, German, French, Italian, US-English, Default
        public string UILanguage { get; set; }
    }
}

/*
 * Holds the state behind a confirmation popup. When built from an Alert, it sizes the popup to
 * half the main page width and gives the focused text color to the alert's default button. The
 * negative and positive commands store false or true in the alert's Result and set Finish before
 * popping the popup.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using DrateMex.Popup.Models;

namespace DrateMex.Popup.PopupPageModels
{
    public class AlertPopupPageModel : BasePopupPageModel<Alert>
    {
        private Color _NegButtonTextColor;
        public Color NegButtonTextColor
        {
            get => _NegButtonTextColor;
            set
            {
                // Skips the change notification when the color is unchanged.
                if (_NegButtonTextColor == value)
                    return;
                _NegButtonTextColor = value;
                OnPropertyChanged(nameof(NegButtonTextColor));
            }
        }

        private Color _PosButtonTextColor;
        public Color PosButtonTextColor
        {
            get => _PosButtonTextColor;
            set
            {
                if (_PosButtonTextColor == value)
                    return;
                _PosButtonTextColor = value;
                OnPropertyChanged(nameof(PosButtonTextColor));
            }
        }

        /// <summary>
        /// Leaves both colors at their defaults and does not set the width.
        /// </summary>
        public AlertPopupPageModel()
        {

        }

        public AlertPopupPageModel(Alert alert) : base(alert)
        {
            // For example, a main page 720 wide gives the popup a width request of 360.
            PopupModel.WidthRequest = Application.Current.MainPage.Width * 0.5;

            if (PopupModel.IsNegButtonDefault)
            {
                // Both resource keys must exist in the application resources, or the lookup
                // throws.
                NegButtonTextColor = (Color)Application.Current.Resources["PopupDialogFocusedTextColor"];
                PosButtonTextColor = (Color)Application.Current.Resources["PopupDialogTextColor"];
            }
            else
            {
                NegButtonTextColor = (Color)Application.Current.Resources["PopupDialogTextColor"];
                PosButtonTextColor = (Color)Application.Current.Resources["PopupDialogFocusedTextColor"];
            }
        }

        /// <summary>
        /// Each read of this property builds a new Command.
        /// </summary>
        public ICommand NegCommand => new Command(() =>
        {
            PopupModel.Result = false;
            Finish = true;
            Navigation.PopPopupAsync();
        });

        public ICommand PosCommand => new Command(() =>
        {
            PopupModel.Result = true;
            Finish = true;
            Navigation.PopPopupAsync();
        });
    }
}

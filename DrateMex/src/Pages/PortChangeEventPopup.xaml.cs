/*
 * A single shared popup page lists port-change events and lets a caller await the user's
 * dismissal. GetInstance builds the page once, reuses it on later calls and resets the cancel flag
 * each time. AddPortEvent moves each event onto the main thread and places it at the top of the
 * bound list. WaitForUserInput polls that flag until Close, reached by a tap or the back button,
 * pops every popup, clears the list and sets the flag.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using DrateMex.Classes;
using DrateMex.Controls.Popup.Models;
using DrateMex.Resources.Localization;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PortChangeEventPopup : PopupPage, INotifyPropertyChanged
    {
        private readonly Color _dialogColor;
        private readonly Color _defaultTextColor;
        private readonly Color _defaultFadedTextColor;
        private readonly Color _focusedTextColor;
        private bool internalIsCancelled;
        /// <summary>
        /// Raises PropertyChanged only when the value actually changes; WaitForUserInput polls this
        /// flag.
        /// </summary>
        private bool isCancelled
        {
            get => internalIsCancelled;
            set

            {
                if (internalIsCancelled == value)
                    return;

                internalIsCancelled = value;
                OnPropertyChanged(nameof(isCancelled));
            }
        }

        /// <summary>
        /// Never set back to null, so the same page and its collection persist across showings.
        /// </summary>
        private static PortChangeEventPopup instance;

        private ObservableCollectionFast<PortChangeModelPopup> portChangeEvents;

        public ObservableCollectionFast<PortChangeModelPopup> PortChanges
        {
            get => portChangeEvents;
            set
            {
                if (Equals(PortChanges, value))
                    return;

                portChangeEvents = value;
                OnPropertyChanged(nameof(PortChanges));
            }
        }

        public PortChangeEventPopup()
        {
            PortChanges = new ObservableCollectionFast<PortChangeModelPopup>();
            
            InitializeComponent();
            // Each cast requires the key to exist in the application resources and hold a Color.
            _dialogColor = (Color) Application.Current.Resources["PopupDialogBackgroundColor"];
            _defaultTextColor = (Color) Application.Current.Resources["PopupDialogTextColor"];
            _defaultFadedTextColor = (Color) Application.Current.Resources["PopupDialogFadedTextColor"];
            _focusedTextColor = (Color) Application.Current.Resources["PopupDialogFocusedTextColor"];
            BindingContext = this;
            // Init runs after InitializeComponent because it sets properties on the named XAML
            // elements.
            Init();
        }

        public static PortChangeEventPopup GetInstance()
        {
            if (instance == null)
            {
                instance = new PortChangeEventPopup();
            }

            // Reset here so a flag left true by an earlier Close does not make WaitForUserInput
            // return at once.
            instance.isCancelled = false;
            return instance;
        }

        public void AddPortEvent(PortChangeModelPopup portEvent)
        {
            Device.BeginInvokeOnMainThread(()=>
            {
                // Index 0 keeps the newest event first.
                PortChanges?.Insert(0, portEvent);
                listView?.ScrollTo(portEvent, ScrollToPosition.End, true);
            });
        }

        public async Task<bool> WaitForUserInput()
        {
            // Checks every 100 ms and can only return true; it keeps waiting for as long as Close
            // never reaches its last step.
            while(!isCancelled)
                await Task.Delay(TimeSpan.FromMilliseconds(100));
            return true;
        }

        private void Init()
        {
            DialogStack.BackgroundColor = _dialogColor;
            DlgTitle.FontSize = 16;
            DlgTitle.TextColor = _defaultTextColor;
            DlgTitle.Text = cmnLocalization.pvrResource.DlgPortChangeTitle;
            
            LblAction.Text = cmnLocalization.pvrResource.CmnDlgOK;

            if (Device.Idiom.Equals(TargetIdiom.Phone))
                DialogStack.HorizontalOptions = LayoutOptions.FillAndExpand;
            else
            {
                DialogStack.HorizontalOptions = LayoutOptions.Center;
                var width = Application.Current.MainPage.Width;
                // On tablets and desktops the dialog takes half the main page width, so an
                // 800-wide page gives a 400 request.
                DialogStack.WidthRequest = width * 0.5;
            }
        }

        public async void Close()
        {
            try
            {
                var popupCount = PopupNavigation.Instance.PopupStack.Count;
                ExtensionMethodHelper.WriteCustomLogsToConsole($"PopupCount {popupCount}", nameof(Close));
                // PopAllAsync is skipped when no popup is open.
                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    ExtensionMethodHelper.WriteCustomLogsToConsole( "Popup close handled", nameof(Close));
                    await PopupNavigation.Instance.PopAllAsync();
                }

                PortChanges?.Clear();
                
                // Set last, so a waiting caller resumes only after the popups are gone and the
                // list is cleared; if an earlier step throws, the flag stays false.
                isCancelled = true;
            }
            catch (Exception e)
            {
                e.WriteExceptionToConsole(false, nameof(Close));
            }
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Close();
        }

        protected override bool OnBackButtonPressed()
        {
            Close();
            // Returning true consumes the back press, leaving dismissal to Close.
            return true;
        }
    }
}

/*
 * Base of the popup page models: holds the model the popup shows, reports changes to bindings,
 * and sets Finish when the user closed the popup with an answer.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace DrateMex.Popup.PopupPageModels
{
    public class BasePopupPageModel<T> : INotifyPropertyChanged
    {
        private bool _finish;

        public event PropertyChangedEventHandler PropertyChanged;

        public BasePopupPageModel()
        {
        }

        public BasePopupPageModel(T popupModel)
        {
            PopupModel = popupModel;
        }

        public T PopupModel { get; }

        public bool Finish
        {
            get => _finish;
            set
            {
                if (_finish == value)
                {
                    return;
                }

                _finish = value;
                OnPropertyChanged(nameof(Finish));
            }
        }

        protected INavigation Navigation => Application.Current.MainPage.Navigation;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

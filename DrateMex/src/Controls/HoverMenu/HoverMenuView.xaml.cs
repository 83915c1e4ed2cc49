/*
 * Shows a pop-up that lists menu entries and hands the tapped entry to a command the caller
 * supplies. The caller sets HoverMenuItemList and OnItemClickedCommand, then calls Show to push
 * the page. The page is its own binding context, so each row's tap binds to
 * OnMenuItemClickedCommand with that row's item as its parameter. That handler closes the pop-up
 * and then forwards the item.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Controls.HoverMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HoverMenuView : PopupPage
    {
        #region Private Members
        Command _onItemClickedCommand;
        Color _textColor;
        Color _backgroundColor;
        List<HoverMenuItem> _hoverMenuItemList;
        #endregion

        #region public Members
        public Command OnItemClickedCommand
        {
            get { return _onItemClickedCommand; }
            set
            {
                if (object.Equals(_onItemClickedCommand, value))
                    return;

                _onItemClickedCommand = value;
                // Raising this name too makes the row tap bindings read the property again.
                OnPropertyChanged(nameof(OnMenuItemClickedCommand));
                OnPropertyChanged(nameof(OnItemClickedCommand));
            }
        }
        public Color TextColor
        {
            get { return _textColor; }
            set
            {
                if (_textColor == value)
                    return;

                _textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }
        public Color CustomBackgroundColor
        {
            get { return _backgroundColor; }
            set
            {
                if (_backgroundColor == value)
                    return;

                _backgroundColor = value;
                OnPropertyChanged(nameof(CustomBackgroundColor));
            }
        }
        public List<HoverMenuItem> HoverMenuItemList
        {
            get { return _hoverMenuItemList; }
            set
            {
                // Only a new list reference raises a change. Adding to the same list in place
                // raises nothing, so the rows are not rebuilt.
                if (object.Equals(HoverMenuItemList, value))
                    return;

                _hoverMenuItemList = value;
                OnPropertyChanged(nameof(HoverMenuItemList));
            }
        }
        public Command OnMenuItemClickedCommand
        {
            // Each read builds a new Command<HoverMenuItem>, which matches the row item the XAML
            // passes.
            get { return new Command<HoverMenuItem>(OnMenuItemClicked); }
        }

        #endregion

        #region private methods
        void OnMenuItemClicked(HoverMenuItem menuItem)
        {   // on menu item click close popup and then call command
            // The close is not awaited, so the caller's command runs during the fade-out.
            // OnItemClickedCommand must be set before any tap.
            Navigation.PopPopupAsync(true);
            OnItemClickedCommand.Execute(menuItem);
        }
        #endregion

        #region publuc methods
        public HoverMenuView()
        {
            InitializeComponent();
            // This makes the XAML bindings resolve against this page's own properties.
            BindingContext = this;
        }
        public void Show()
        {
            Navigation.PushPopupAsync(this, true);// Opening popup page with navigation service can easily implemented.
        }
        #endregion
    }
}

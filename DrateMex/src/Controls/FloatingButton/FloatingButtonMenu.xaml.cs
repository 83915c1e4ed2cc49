/*
 * Shows a popup list of device actions whose entries depend on the current screen type and
 * forwards taps to subscribers. Assigning MenuType triggers the property-changed override, which
 * rebuilds the item list and hands it to the XAML stack's item template. Each item shows an icon
 * style and its Id text. A tap on an item raises MenuItemClicked, and a tap on the surrounding
 * layout raises OutsideClicked. Until MenuType is first set to a new value, no items are built.
 */
using DrateMex.Controls.HamburgerSlideMenu.Models;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Controls.FloatingButton
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FloatingButtonMenu : PopupPage
    {
        /// <summary>
        /// These strings are shown as each item's label through the Id binding, and they also tell
        /// subscribers which action was tapped.
        /// </summary>
        public static class IconTypeId
        {
            public const string READ_FROM_DEVICE = "Read from Device";
            public const string WRITE_TO_DEVICE = "Write to Device";
            public const string EXPORT_LRP_FILES = "Export Parameter file";
        }


        /// <summary>
        /// Numbering starts at 1, so the property's default of 0 matches no named member.
        /// </summary>
        public enum MenuTypeEnum
        {
            COCKPIT = 1,
            PARAMETERIZATION,
            DEVICEINFO,
            SIMULATION,
            GENERICDEVICEINFO,
            INLINEMENU,
            INLINECOCKPIT,
            GENERICPARAMETERIZATION,
            MULTIADAPTER,
            MULTIADAPTERSETTINGS,
            MULTIADAPTERUPDATE,
            MOS
        }

        /// <summary>
        /// The default value is 0, and a value that never changes raises no change, so the list
        /// stays empty until a real menu type is assigned.
        /// </summary>
        public static readonly BindableProperty MenuTypeProperty = BindableProperty.Create(nameof(MenuType), typeof(MenuTypeEnum), typeof(FloatingButtonMenu), default(MenuTypeEnum), BindingMode.TwoWay);

        public MenuTypeEnum MenuType
        {
            get { return (MenuTypeEnum)GetValue(MenuTypeProperty); }
            set
            {
                // Assigning the current value again returns here and does not rebuild the items.
                if (MenuType == value) return;

                SetValue(MenuTypeProperty, value);

                // CallerMemberName supplies "MenuType", which equals
                // MenuTypeProperty.PropertyName, so the override below rebuilds the list.
                OnPropertyChanged();
            }
        }

        public event EventHandler MenuItemClicked;
        public event EventHandler OutsideClicked;

        public FloatingButtonMenu()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Values set through bindings also reach this check, because SetValue raises the
            // change notification itself.
            if (propertyName == MenuTypeProperty.PropertyName)
            {
                // A new list replaces the old one each time, and the DataTemplate regenerates one
                // Grid per entry.
                BindableLayout.SetItemsSource(MenuListStack, GetIconHolderSource());
            }
        }

        /// <summary>
        /// Mapping: COCKPIT and MULTIADAPTERSETTINGS give Read. PARAMETERIZATION gives Read, Export
        /// and Write in that order. SIMULATION gives Read and Write. Every other value, including
        /// 0, gives Read. The style keys must exist in Application.Current.Resources.
        /// </summary>
        private List<IconHolder> GetIconHolderSource()
        {
            List<IconHolder> iconHolderList = new List<IconHolder>();

            if (MenuType == MenuTypeEnum.COCKPIT || MenuType == MenuTypeEnum.MULTIADAPTERSETTINGS)
            {
                iconHolderList = new List<IconHolder>()
                {
                   new IconHolder()
                   {
                       StyleForIcon = (Style)Application.Current.Resources["ReadImage"],
                       Id = IconTypeId.READ_FROM_DEVICE
                   }
                };
            }

            else if (MenuType == MenuTypeEnum.PARAMETERIZATION)
            {
                iconHolderList = new List<IconHolder>()
                {
                   new IconHolder()
                   {
                       StyleForIcon = (Style)Application.Current.Resources["ReadImage"],
                       Id = IconTypeId.READ_FROM_DEVICE
                   },

                   new IconHolder()
                   {
                       StyleForIcon = (Style)Application.Current.Resources["ExportLRPImage"],
                       Id = IconTypeId.EXPORT_LRP_FILES,
                       HeightRequest  = 32,
                       WidthRequest = 32
                   },

                   new IconHolder()
                   {
                       StyleForIcon = (Style)Application.Current.Resources["WriteImage"],
                       Id = IconTypeId.WRITE_TO_DEVICE,
                       HeightRequest  = 32,
                       WidthRequest = 32
                   }
                };
            }

            else if (MenuType == MenuTypeEnum.SIMULATION)
            {
                iconHolderList = new List<IconHolder>()
                {
                   new IconHolder()
                   {
                       StyleForIcon = (Style)Application.Current.Resources["ReadImage"],
                       Id = IconTypeId.READ_FROM_DEVICE
                   },

                   new IconHolder()
                   {
                       StyleForIcon = (Style)Application.Current.Resources["WriteImage"],
                       Id = IconTypeId.WRITE_TO_DEVICE,
                       HeightRequest  = 32,
                       WidthRequest = 32
                   }
                };
            }

            else
            {
                iconHolderList = new List<IconHolder>()
                {
                   new IconHolder()
                   {
                       StyleForIcon = (Style)Application.Current.Resources["ReadImage"],
                       Id = IconTypeId.READ_FROM_DEVICE
                   }
                };
            }

            return iconHolderList;
        }

        /// <summary>
        /// The item's CommandParameter is bound to its IconHolder, so e is a TappedEventArgs whose
        /// Parameter carries the tapped entry; subscribers must read it from e, because the sender
        /// passed on is this page.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            MenuItemClicked?.Invoke(this, e);
        }

        /// <summary>
        /// Fires for taps on the outer layout, including its padded area around the item list.
        /// </summary>
        private void OutsideTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            OutsideClicked?.Invoke(this, e);
        }
    }
}

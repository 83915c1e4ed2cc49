/*
 * An icon in a menu's icon row (read, write, export, help): Id is the key its tap reports.
 */
using Xamarin.Forms;

namespace DrateMex.Controls.HamburgerSlideMenu.Models
{
    public class IconHolder
    {
        public string Id { get; set; }
        public Style StyleForIcon { get; set; }
        public double HeightRequest { get; set; } = 40;
        public double WidthRequest { get; set; } = 40;
    }
}

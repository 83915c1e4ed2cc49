/*
 * List cell that the platform renderer shows without the system's selection colour.
 */
using Xamarin.Forms;

namespace DrateMex.Controls
{
    public class CustomListViewCell : ViewCell
    {
    }
}

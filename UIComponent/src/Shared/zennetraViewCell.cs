/*
 * A ViewCell with no added behaviour; its Android renderer adjusts the hosting list.
 */
using Xamarin.Forms;

namespace UIComponent.Shared
{
    public class zennetraViewCell : ViewCell
    {
        public zennetraViewCell()
        {

        }
    }
}

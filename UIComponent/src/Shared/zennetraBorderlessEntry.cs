/*
 * An Entry with no added behaviour; its Android renderer removes the border.
 */
using Xamarin.Forms;

namespace UIComponent.Shared
{
    public class zennetraBorderlessEntry : Entry
    {
        public zennetraBorderlessEntry()
        {

        }
    }
}

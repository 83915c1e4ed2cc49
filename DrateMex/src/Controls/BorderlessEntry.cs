/*
 * Entry subclass whose only member is an empty constructor.
 */
using Xamarin.Forms;

namespace DrateMex.Controls
{
    public class BorderlessEntry : Entry
    {
        public BorderlessEntry()
        {
        }
    }
}

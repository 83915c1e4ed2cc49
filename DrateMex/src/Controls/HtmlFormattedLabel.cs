/*
 * A Label subclass that adds nothing beyond the base Label.
 */
using Xamarin.Forms;

namespace DrateMex.Controls
{
    public class HtmlFormattedLabel : Label
    {
        #region constructors
        public HtmlFormattedLabel() : base()
        {

        }

        #endregion
    }
}

/*
 * The button row as the TCC simulation page's second constructor fills it: models by title and
 * value, and the title of the selected one.
 */
using System.Collections.Generic;

namespace DrateMex.Controls.SelectableButtons
{
    public partial class SelectableButtons
    {
        public List<SelectableButtonsModel> SelectableButtonsList { get; } = new List<SelectableButtonsModel>();

        public string SelectedButton { get; set; }
    }
}

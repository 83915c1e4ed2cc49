/*
 * One button of a SelectableButtons row given by its title and the value it stands for.
 */
namespace DrateMex.Controls.SelectableButtons
{
    public class SelectableButtonsModel
    {
        public SelectableButtonsModel(string title, string value)
        {
            Title = title;
            Value = value;
        }

        public string Title { get; }

        public string Value { get; }
    }
}

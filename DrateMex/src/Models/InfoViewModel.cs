/*
 * Holds a title text paired with a value of any type.
 */
namespace DrateMex.Models
{
    public class InfoViewModel
    {
        public string TitleText { get; set; }
        public object ValueForTitle { get; set; }

        public InfoViewModel()
        {
        }
    }
}

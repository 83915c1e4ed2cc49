/*
 * Declares a page model whose only own member is an empty constructor, so everything else comes
 * from its base class.
 */
using FreshMvvm;

namespace DrateMex.PageModels
{
    public class HelpPageModel : Classes.BasePageModel
    {
        public HelpPageModel()
        {
        }
    }
}

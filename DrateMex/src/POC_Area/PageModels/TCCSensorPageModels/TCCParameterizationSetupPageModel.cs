/*
 * Empty page model for the TCC parameterization setup view; it adds nothing to BasePageModel.
 */
using DrateMex.Classes;

namespace DrateMex.POC_Area.PageModels.TCCSensorPageModels
{
    public class TCCParameterizationSetupPageModel : BasePageModel
    {
        public TCCParameterizationSetupPageModel() :
            base()
        {
        }
    }
}

/*
 * Declares a page model that derives from BasePageModel and adds nothing, with an empty
 * constructor body.
 */
namespace DrateMex.POC_Area.PageModels
{
    using System.Runtime.CompilerServices;


    using DrateMex.Classes;

    using Xamarin.Forms;

    public class IdentificationPageModel : BasePageModel
    {
        #region Constructors and Destructors
        public IdentificationPageModel()
        {
          
        }
        #endregion
    }
}

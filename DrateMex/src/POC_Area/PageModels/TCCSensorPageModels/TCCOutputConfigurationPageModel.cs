/*
 * Page model for the output configuration view; it stores its own copy of the process parameter
 * list passed in as init data.
 */
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.Classes;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.PageModels;
using DrateMex.Pages;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DrateMex.POC_Area.PageModels.TCCSensorPageModels
{
    public class TCCOutputConfigurationPageModel : BasePageModel
    {
        private List<ProcessParameterModel> ProcessParameterModels;

        public TCCOutputConfigurationPageModel()
        {
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            if (initData != null)
            {
                // Copying keeps later changes to the caller's list out of this one; init data of
                // another type casts to null, and the List constructor then throws.
                ProcessParameterModels = new List<ProcessParameterModel>(initData as List<ProcessParameterModel>);
            }
        }
    }
}

/*
 * Holds the settings for one control: a title, an info-view flag, donut parameters, a list of
 * info-view entries and a dirty-change flag.
 */
using System.Collections.Generic;
using DrateMex.Models;

namespace DrateMex.POC_Area.PageModels
{
    public class ParamMockDataModel
    {
        public string MainTitleForControl { get; set; }
        public bool IsInfoView { get; set; }
        public DonutViewParameterModel DonutViewParameters { get; set; }
        public List<InfoViewModel> InfoViewDataList { get; set; }
        public bool IsDirtyChange { get; set; }

        public ParamMockDataModel()
        {
        }
    }
}

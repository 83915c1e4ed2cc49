/*
 * Contract for building the custom Xamarin.Forms controls a template can request, each from a
 * single CustomControlDto: output, offset and physical-needs graphs, overview graphs, a pie chart,
 * TCC graphs, a donut view, and button-style and blink parameter controls.
 */
using DrateMex.Classes.GenericParameterization.Models;
using UIComponent;
using UIComponent.Shared.TCC;
using UIComponent.Shared.TN;
using UIComponent.Shared.MVQ;
using UIComponent.Shared.LR;
using Xamarin.Forms;

namespace DrateMex.Services.TemplateParameters.UIComponentProvider.CustomComponentProvider
{
    public interface ICustomComponentProvider
    {
        zennetraTNOutputGraph GetOutputGraph(CustomControlDto customControlDto);
        zennetraTNOffsetGraph GetOffsetGraph(CustomControlDto customControlDto);
        zennetraPhysicalNeedsGraph GetPhysicalNeedsGraph(CustomControlDto customControlDto);
        zennetraParameterOverviewOutputGraph GetOverviewOutputGraph(CustomControlDto customControlDto);
        zennetraParameterOverviewOffsetGraph GetOverviewOffsetGraph(CustomControlDto customControlDto);
        zennetraPieChartView GetPieChartView(CustomControlDto customControlDto);
        /// <summary>
        /// The two TCC getters return different types, one for the overview and one for output
        /// configuration.
        /// </summary>
        zennetraTCCOverviewGraph GetTCCOverviewOutputGraph(CustomControlDto customControlDto);
        zennetraTCCOutputConfigurationGraph GetTCCOutputGraph(CustomControlDto customControlDto);
        zennetraTwoButtons GetControlWithTwoButtons(CustomControlDto customControlDto);
        zennetraDonutView GetMVQDonutView(CustomControlDto customControlDto);
        /// <summary>
        /// Each method returns its own concrete control type, so callers can use type-specific
        /// members without casting.
        /// </summary>
        zennetraComboButtonControl GetLabelButtonControl(CustomControlDto customControlDto);
        zennetraBlinkParameterControl GetBlinkParameterControl(CustomControlDto customControlDto);
    }
}

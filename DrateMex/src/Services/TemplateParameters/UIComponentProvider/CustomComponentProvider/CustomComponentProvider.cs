/*
 * Builds Xamarin.Forms graph, chart and button controls from a template's CustomControlDto and
 * binds each control's bindable properties to values held inside that same DTO. Every public Get
 * method follows one pattern: create the control, reject a DTO whose ControlType is not the one
 * string that method accepts, then walk each ParameterDto's BindingProperties names. Each name
 * must match a public property of the control, and known names are mapped by a switch to a
 * SetBinding call whose path indexes ParameterDtos by the parameter's position. The DTO is then
 * set as BindingContext so those indexed paths resolve against it, and the control is returned. A
 * null DTO skips validation and binding and yields a default control. The pie chart alone also
 * hooks touch events that broadcast scroll stop and start messages through MessagingCenter.
 */
using System;
using System.Reflection;
using DrateMex.Classes.GenericParameterization.Models;
using Xamarin.Forms;
using UIComponent;
using DrateMex.Classes.ParameterizationConfiguration;
using System.IO;
using DrateMex.Classes;
using DrateMex.Services;

namespace DrateMex.Services.TemplateParameters.UIComponentProvider.CustomComponentProvider
{
    /// <summary>
    /// Custom component provider.
    /// </summary>
    public class CustomComponentProvider : ICustomComponentProvider
    {
        /// <summary>
        /// Gets the offset graph.
        /// </summary>
        /// <returns>The offset graph.</returns>
        /// <param name="customControlDto">Custom control dto.</param>
        public UIComponent.Shared.TN.zennetraTNOffsetGraph GetOffsetGraph(CustomControlDto customControlDto)// binds the offset graph to the parameters listed in the template
        {
            // The control is created before any checks, so a null DTO still returns a fresh,
            // unbound graph; with a non-null DTO the instance is returned only when ControlType
            // passes validation, otherwise the exception leaves it behind.
            UIComponent.Shared.TN.zennetraTNOffsetGraph offsetControl = new UIComponent.Shared.TN.zennetraTNOffsetGraph();
            // A null DTO skips validation and every binding, but the BindingContext assignment at
            // the end of the method sits outside this block, so the returned graph gets a null
            // context.
            if (customControlDto != null)
            {
                // ControlType is compared with string.Equals, which is ordinal and case sensitive,
                // so "OffsetGraph" or "offsetGraph " with a trailing space is rejected exactly
                // like a null or empty value.
                if (string.IsNullOrEmpty(customControlDto.ControlType) || !customControlDto.ControlType.Equals("offsetGraph"))
                {
                    // String concatenation treats a null ControlType as empty, so a null type
                    // produces the message "The control type  is not supported for this method"
                    // with two spaces in a row.
                    throw new InvalidDataException("The control type " + customControlDto.ControlType + " is not supported for this method");

                }
                // A null parameter list is accepted and gives a graph with no bindings, yet the
                // DTO is still set as its binding context.
                if (customControlDto.ParameterDtos != null)
                {
                    // Entries are dereferenced directly, so a null entry in ParameterDtos throws
                    // NullReferenceException when its BindingProperties is read, aborting the
                    // whole build.
                    foreach (ParameterDto parameterDto in customControlDto.ParameterDtos)
                    {
                        // Parameters without a BindingProperties list add no bindings; the index
                        // used for the others is still their position in the full list, not their
                        // position among bound parameters.
                        if (parameterDto.BindingProperties != null)
                        {
                            // Names are handled in list order across all parameters; if two
                            // parameters name the same property, the later SetBinding call
                            // replaces the earlier binding on that bindable property, so the last
                            // parameter that lists it wins.
                            foreach (string bindingProperty in parameterDto.BindingProperties)// List will have property like OffsetValue,ChartType,PointStyle etc so we are going to create a binding with the field using this
                            {
                                // The public properties of the runtime type are fetched again for
                                // each name; the array is the same every time and serves only as
                                // the whitelist the inner loop searches.
                                PropertyInfo[] properties = offsetControl.GetType().GetProperties();

                                // Every property whose Name equals the requested name lets the
                                // switch run for it; a name that matches no property is dropped
                                // without any error or log.
                                foreach (PropertyInfo info in properties)
                                {
                                    // The comparison is ordinal, so the template name must match
                                    // the C# property name including case, and a null name never
                                    // matches because Equals with null returns false.
                                    if (info.Name.Equals(bindingProperty))// Checked that this is the actual supported property
                                    {
                                        // Only names listed as cases produce a binding; a name
                                        // that is a real property of this graph but has no case
                                        // passes the reflection check and then does nothing.
                                        switch (bindingProperty)
                                        {
                                        case "OffsetcoFValue":
                                            // IndexOf supplies the index in the path: with three
                                            // parameters where the second lists OffsetcoFValue,
                                            // the path becomes
                                            // ParameterDtos[1].ReferencedDataModel.NewValue.
                                            // IndexOf returns the first match, so an object
                                            // present twice in the list binds at its first
                                            // position.
                                            offsetControl.SetBinding(UIComponent.Shared.TN.zennetraTNOffsetGraph.OffsetcoFValueProperty,
                                                                     string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                            break;
                                        case "zennetraDisplayFormat":
                                            // The display format property is declared on
                                            // zennetraParameterOverviewGraph rather than on the
                                            // offset graph class, and is fed from the parameter's
                                            // ConversationRule.DisplayFormat.
                                            offsetControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraDisplayFormatProperty,
                                                                     string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.DisplayFormat", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                            break;
                                        case "zennetraGradient":
                                            // Gradient reads ConversationRule.Gradient from the
                                            // device parameter definition of the same indexed
                                            // parameter, following the same path shape as the
                                            // display format.
                                            offsetControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraGradientProperty,
                                                                     string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Gradient", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                            break;
                                        case "zennetraOffset":
                                            // This offset is the conversion rule's Offset from the
                                            // device parameter definition, separate from the live
                                            // value that OffsetcoFValue takes from NewValue.
                                            offsetControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraOffsetProperty,
                                                                     string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Offset", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                            break;
                                        
                                        case "YAxisUnit":
                                            // The Y axis unit reads DeviceParameterDto.Unit; a
                                            // later change to Unit reaches the graph through this
                                            // binding only when the source raises property change
                                            // notification.
                                            offsetControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.YAxisUnitProperty,
                                                                     string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.Unit", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                            break;
                                        case "XAxisHighLimit":
                                            // Axis limits come from the device definition: with
                                            // MinValue 0 and MaxValue 100 the X axis low and high
                                            // limits become 0 and 100 through these two bindings.
                                            offsetControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.XAxisHighLimitProperty,
                                                                     string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MaxValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                            break;
                                        case "XAxisLowLimit":
                                            // The low limit binds MinValue of whichever parameter
                                            // lists XAxisLowLimit, which need not be the same
                                            // parameter that supplies the high limit.
                                            offsetControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.XAxisLowLimitProperty,
                                                                     string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MinValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                            break;
                                        }
                                    }
                                }


                            }// its given that Offset graph will have only one selected parameter so using the required binding lists and creating the binding
                        }
                    }
                }
            }
            // Assigned after all SetBinding calls; the stored paths are evaluated against this
            // object once it is set, and the line runs even for a null DTO because it is outside
            // the null check.
            offsetControl.BindingContext = customControlDto;// Setting the CustomControlDto as binding context hence when the paramter list chages we can detect the actual change
            // The graph is returned even when no name matched anything, so an empty or misspelled
            // binding list still renders a default control.
            return offsetControl;
        }// At this staget this graph display only one value accroding to the selected parameter which can be load/acceleration/temperature/magneticfuild etc and hence plotting is done accordingly
         // The output graph having graphtype field so it will have to create two output graphs( saturation graph and the volatage graph) this is handled seperately because the output graph will have seperate 
         // Plotting type so to differentiate those two controls "IsOut2Graph"  field is added in the output graph component which actually uses to differential the controls propery during plotting
        public UIComponent.Shared.TN.zennetraTNOutputGraph GetOutputGraph(CustomControlDto customControlDto)
        {
            // Touch events are enabled in the initializer, unlike the offset graph, so this graph
            // accepts touch input whether or not the DTO is null.
            UIComponent.Shared.TN.zennetraTNOutputGraph outputControl = new UIComponent.Shared.TN.zennetraTNOutputGraph { EnableTouchEvents = true };

            // Here the BindingContext assignment lives inside this block, so a null DTO returns a
            // control whose context is not set by this method at all.
            if (customControlDto != null)
            {
                // Only the exact string outputGraph is accepted; outputGraphOverview is rejected
                // here and is handled by GetOverviewOutputGraph.
                if (string.IsNullOrEmpty(customControlDto.ControlType) || !customControlDto.ControlType.Equals("outputGraph"))
                {
                    throw new InvalidDataException("The control type " + customControlDto.ControlType + " is not supported for this method");

                }
                // With a null parameter list the DTO is still assigned as context below, giving a
                // touch-enabled graph with no bindings.
                if (customControlDto.ParameterDtos != null)
                {
                    // All parameters are bound in one pass, so one DTO can feed the set point from
                    // one entry and the reset point from another.
                    foreach (ParameterDto parameterDto in customControlDto.ParameterDtos)
                    {
                        if (parameterDto.BindingProperties != null)
                        {
                            foreach (string bindingProperty in parameterDto.BindingProperties)// List will have property like OffsetValue,ChartType,PointStyle etc so we are going to create a binding with the field using this
                            {
                                // As in every builder here, the property whitelist is rebuilt for
                                // each name; the switch below is reached only for names that exist
                                // as public properties.
                                PropertyInfo[] properties = outputControl.GetType().GetProperties();

                                foreach (PropertyInfo info in properties)
                                {
                                    // The ordinal match means a template name such as "ou2value"
                                    // is ignored even though OU2Value has a case below.
                                    if (info.Name.Equals(bindingProperty))// Checked that this is the actual supported property
                                    {
                                        switch (bindingProperty)// it will set all the binding for all controls including Q1 and Q2(saturation and voltage property)
                                        {
                                           
                                            // OU2Value, SetPointValue, ResetPointValue, ASPValue
                                            // and AEPValue all bind to the same source member
                                            // NewValue; which graph property a parameter drives
                                            // depends only on which of these names its
                                            // BindingProperties contains.
                                            case "OU2Value":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraTNOutputGraph.OU2ValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "SetPointValue":

                                                // A parameter at index 0 listing SetPointValue and
                                                // one at index 1 listing ResetPointValue give paths
                                                // ParameterDtos[0].ReferencedDataModel.NewValue and
                                                // ParameterDtos[1].ReferencedDataModel.NewValue.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraTNOutputGraph.SetPointValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "ResetPointValue":  

                                                // If one parameter lists both SetPointValue and
                                                // ResetPointValue, both graph properties follow that
                                                // single NewValue.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraTNOutputGraph.ResetPointValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));


                                                break;
                                            case "zennetraDisplayFormat":
                                                // The shared formatting properties are the
                                                // zennetraParameterOverviewGraph ones, the same
                                                // bindable properties the other graphs in this class
                                                // use.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraDisplayFormatProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.DisplayFormat", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraGradient":
                                                // Gradient comes from the conversion rule of
                                                // whichever parameter lists the plain name; the
                                                // AEP-prefixed names below read the same member from
                                                // their own parameter.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraGradientProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Gradient", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraOffset":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraOffsetProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Offset", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "ASPValue":
                                                // ASPValue binds NewValue through the output graph's
                                                // own bindable property; its formatting is bound
                                                // through the non-prefixed names.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraTNOutputGraph.ASPValueProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "AEPValue":
                                                // AEPValue binds NewValue as well; its display
                                                // format, gradient and offset come through the
                                                // AEP-prefixed cases that follow.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraTNOutputGraph.AEPValueProperty,
                                                                        string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraAEPDisplayFormat":
                                                // The AEP format, gradient and offset read the same
                                                // ConversationRule members as the plain names but
                                                // from whichever parameter lists the AEP names, so
                                                // the two values can use different conversion rules.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraAEPDisplayFormatProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.DisplayFormat", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraAEPGradient":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraAEPGradientProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Gradient", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraAEPOffset":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraAEPOffsetProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Offset", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            
                                            case "YAxisUnit":
                                                // The unit comes from the device parameter
                                                // definition of the listing parameter and is shared
                                                // by the whole graph.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.YAxisUnitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.Unit", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "XAxisHighLimit":
                                                // XAxisHighLimit and AEPXAxisHighLimit both read
                                                // MaxValue; listing them on different parameters
                                                // gives each axis the range of its own device
                                                // parameter.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.XAxisHighLimitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MaxValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "XAxisLowLimit":
                                                // The plain X axis low limit reads MinValue of its
                                                // listing parameter.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.XAxisLowLimitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MinValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "AEPXAxisHighLimit":
                                                // For the AEP axis only a high limit has a case,
                                                // taken from MaxValue.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.AEPXAxisHighLimitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MaxValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "ASPXAxisLowLimit":
                                                // For the ASP axis only a low limit has a case,
                                                // taken from MinValue; any other prefixed limit name
                                                // falls through the switch without a binding.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.ASPXAxisLowLimitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MinValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraIsUpperHandlerUpdatingValue":
                                                // The upper and lower handler flags both bind
                                                // IsHandlerUpdatingValue, each from the parameter
                                                // that lists its name, so the two flags can follow
                                                // different parameters.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraIsUpperHandlerUpdatingValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.IsHandlerUpdatingValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraIsLowerHandlerUpdatingValue":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraIsLowerHandlerUpdatingValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.IsHandlerUpdatingValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "IsOut2Graph":// for Q2 the Ou2 value will be used to plot hence when the load tj function is selected the corresponding q2 control will replace the q1 control in onbinding time
                                                // Assigned as a constant true rather than bound; it
                                                // is set when any parameter lists the name, and
                                                // nothing in this method sets it back to false.
                                                outputControl.IsOut2Graph = true;
                                                break;
                                        }
                                    }
                                }


                            }// its given that Offset graph will have only one selected parameter so using the required binding lists and creating the binding
                        }
                    }
                }
                // Assigned only for a non-null DTO; every indexed path set above resolves against
                // this object.
                outputControl.BindingContext = customControlDto;// Setting the CustomControlDto as binding context hence when the paramter list chages we can detect the actual change
            }
            // A null DTO reaches here without validation and yields a touch-enabled graph with no
            // bindings and no context set here.
            return outputControl;
        }
       // The overview and the control will have Common set of property until now the extended list is the complet set hence
        public UIComponent.Shared.TN.zennetraParameterOverviewOffsetGraph GetOverviewOffsetGraph(CustomControlDto customControlDto)
       // the Overview will have reduced set of property and only one parameter will be supported as opposed to the Control that will have all the property and the multiple parameter support however since
      //  until now have the complete list it has been shown like this 
        {
            // Builds the overview offset graph: it accepts only offsetGraphOverview and binds a
            // smaller set of names than GetOffsetGraph, with the live value, formatting and X axis
            // limits but no unit.
            UIComponent.Shared.TN.zennetraParameterOverviewOffsetGraph offsetControl = new UIComponent.Shared.TN.zennetraParameterOverviewOffsetGraph();
            // As in GetOffsetGraph, the context assignment sits outside this check, so a null DTO
            // produces a graph whose BindingContext is set to null.
            if (customControlDto != null)
            {
                // An offsetGraph DTO throws here, so callers must choose the builder by the
                // template's control type string.
                if (string.IsNullOrEmpty(customControlDto.ControlType) || !customControlDto.ControlType.Equals("offsetGraphOverview"))
                {
                    throw new InvalidDataException("The control type " + customControlDto.ControlType + " is not supported for this method");

                }
                if (customControlDto.ParameterDtos != null)
                {
                    // A null entry in the list throws NullReferenceException when its
                    // BindingProperties is read.
                    foreach (ParameterDto parameterDto in customControlDto.ParameterDtos)
                    {
                        if (parameterDto.BindingProperties != null)
                        {
                            // Each name is checked against the overview graph's own public
                            // properties, which may differ from those of the full offset graph.
                            foreach (string bindingProperty in parameterDto.BindingProperties)// List will have property like OffsetValue,ChartType,PointStyle etc so we are going to create a binding with the field using this
                            {
                                PropertyInfo[] properties = offsetControl.GetType().GetProperties();

                                foreach (PropertyInfo info in properties)
                                {
                                    // Only an exact, case-sensitive property name passes to the
                                    // switch.
                                    if (info.Name.Equals(bindingProperty))// Checked that this is the actual supported property
                                    {
                                        switch (bindingProperty)
                                        {
                                            
                                            case "OffsetcoFValue":
                                                // The live value comes from NewValue at the
                                                // parameter's index, through OffsetcoFValueProperty
                                                // declared on the overview class itself.
                                                offsetControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewOffsetGraph.OffsetcoFValueProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraDisplayFormat":
                                                // Formatting uses the shared
                                                // zennetraParameterOverviewGraph properties with the
                                                // conversion rule of the listing parameter.
                                                offsetControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraDisplayFormatProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.DisplayFormat", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraGradient":
                                                offsetControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraGradientProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Gradient", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraOffset":
                                                offsetControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraOffsetProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Offset", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            
                                            case "XAxisHighLimit":
                                                // Only the X axis limits are handled; a YAxisUnit
                                                // name, if listed, reaches the switch and falls
                                                // through with no binding.
                                                offsetControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.XAxisHighLimitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MaxValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "XAxisLowLimit":
                                                // MinValue of the listing parameter becomes the X
                                                // axis low limit.
                                                offsetControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.XAxisLowLimitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MinValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;

                                        }
                                    }
                                }


                            }
                        }
                    }
                }
            }
            // Runs whether or not the DTO was null, as in GetOffsetGraph.
            offsetControl.BindingContext = customControlDto;
            return offsetControl;
        }
        /// <summary>
        /// Builds the overview output graph for outputGraphOverview. Its cases mirror
        /// GetOutputGraph except that the upper and lower handler updating flags have no case, and
        /// the control is not made touch enabled here.
        /// </summary>
        public UIComponent.Shared.TN.zennetraParameterOverviewOutputGraph GetOverviewOutputGraph(CustomControlDto customControlDto)
        {
            // Created without setting EnableTouchEvents, so it keeps whatever touch setting the
            // control has by default.
            UIComponent.Shared.TN.zennetraParameterOverviewOutputGraph outputControl = new UIComponent.Shared.TN.zennetraParameterOverviewOutputGraph();

            if (customControlDto != null)
            {
                // Only outputGraphOverview passes; outputGraph DTOs must go to GetOutputGraph.
                if (string.IsNullOrEmpty(customControlDto.ControlType) || !customControlDto.ControlType.Equals("outputGraphOverview"))
                {
                    throw new InvalidDataException("The control type " + customControlDto.ControlType + " is not supported for this method");

                }
                if (customControlDto.ParameterDtos != null)
                {
                    // Entries are read in order, and each keeps its index in the full list for the
                    // binding path.
                    foreach (ParameterDto parameterDto in customControlDto.ParameterDtos)
                    {
                        if (parameterDto.BindingProperties != null)
                        {
                            foreach (string bindingProperty in parameterDto.BindingProperties)// List will have property like OffsetValue,ChartType,PointStyle etc so we are going to create a binding with the field using this
                            {
                                PropertyInfo[] properties = outputControl.GetType().GetProperties();

                                foreach (PropertyInfo info in properties)
                                {
                                    if (info.Name.Equals(bindingProperty))// Checked that this is the actual supported property
                                    {
                                        // Cases here target the overview output graph's own
                                        // bindable properties for the values and the shared
                                        // overview graph properties for formatting and limits.
                                        switch (bindingProperty)// it will set all the binding for all controls including Q1 and Q2(saturation and voltage property)
                                        {

                                            case "OU2Value":
                                                // OU2Value binds NewValue through
                                                // zennetraParameterOverviewOutputGraph, so this
                                                // overview shares source paths with the full output
                                                // graph but targets its own properties.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewOutputGraph.OU2ValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "SetPointValue":

                                                // Set and reset points again both read NewValue; the
                                                // parameter that lists each name decides its source.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewOutputGraph.SetPointValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "ResetPointValue":

                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewOutputGraph.ResetPointValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));


                                                break;
                                            case "zennetraDisplayFormat":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraDisplayFormatProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.DisplayFormat", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraGradient":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraGradientProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Gradient", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraOffset":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraOffsetProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Offset", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "ASPValue":
                                                // ASPValue and AEPValue read NewValue through the
                                                // overview output graph's properties.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewOutputGraph.ASPValueProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "AEPValue":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewOutputGraph.AEPValueProperty,
                                                                        string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraAEPDisplayFormat":
                                                // The AEP formatting names read the same
                                                // ConversationRule members as the plain ones, from
                                                // their own listing parameter.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraAEPDisplayFormatProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.DisplayFormat", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraAEPGradient":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraAEPGradientProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Gradient", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraAEPOffset":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraAEPOffsetProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Offset", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            
                                            case "YAxisUnit":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.YAxisUnitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.Unit", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "XAxisHighLimit":
                                                // X axis limits follow MaxValue and MinValue of
                                                // their listing parameters.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.XAxisHighLimitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MaxValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "XAxisLowLimit":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.XAxisLowLimitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MinValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "AEPXAxisHighLimit":
                                                // Only the AEP high and ASP low limits have cases,
                                                // matching GetOutputGraph.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.AEPXAxisHighLimitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MaxValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "ASPXAxisLowLimit":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.ASPXAxisLowLimitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MinValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "IsOut2Graph":// for Q2 the Ou2 value will be used to plot hence when the load tj function is selected the corresponding q2 control will replace the q1 control in onbinding time
                                                // A constant true that stays set for this instance
                                                // once any parameter lists the name; it does not
                                                // follow any parameter value.
                                                outputControl.IsOut2Graph = true;
                                                break;
                                        }
                                    }
                                }


                            }// its given that Offset graph will have only one selected parameter so using the required binding lists and creating the binding
                        }
                    }
                }
                // Assigned only when the DTO is non-null, as in GetOutputGraph.
                outputControl.BindingContext = customControlDto;// Setting the CustomControlDto as binding context hence when the paramter list chages we can detect the actual change
            }
            // With a null DTO the graph is returned with no bindings and no context set here.
            return outputControl;
        }
        /// <summary>
        /// Builds the pie chart view for the cakeView type. Unlike the other builders it seeds
        /// CurrentProcessValue from a static configuration value and subscribes to the control's
        /// touch events before any validation, then binds angles, tolerances, colors and flags with
        /// the same reflection and switch pattern.
        /// </summary>
        public UIComponent.Shared.MVQ.zennetraPieChartView GetPieChartView(CustomControlDto customControlDto)// the template's cakeView control is shown as a pie chart view
        {
            // Touch events are enabled so that the TouchFocused and TouchUnFocused handlers
            // attached next can fire.
            UIComponent.Shared.MVQ.zennetraPieChartView pieChartView = new UIComponent.Shared.MVQ.zennetraPieChartView {EnableTouchEvents = true };
            // The starting value is read once from
            // ParameterConfigurationSingleton.CurrentProcessValue; if a parameter later lists
            // CurrentProcessValue, the binding to ProcessValue replaces this value when the
            // context is applied.
            pieChartView.CurrentProcessValue = ParameterConfigurationSingleton.CurrentProcessValue;
            // The lambdas capture customControlDto and forward to TouchStarted; they are attached
            // before the null and type checks, so they are present even on a chart built from a
            // null DTO.
            pieChartView.TouchFocused += (sender, e) => TouchStarted(sender, e, customControlDto); // implemented the touch event to disable and enable the scroll. until now the chartview was implemented has UIComponent
            // Releasing touch forwards to TouchEnded, so every focus is paired with a message that
            // lets scrolling resume.
            pieChartView.TouchUnFocused += (sender, e) => TouchEnded(sender, e, customControlDto);// in order to keep consistence the UIComponent.MVQ.ifmpieview migt will be used in the later.
            if (customControlDto != null)
            {
                // Only cakeView is accepted; the donut view has its own type string and builder.
                if (string.IsNullOrEmpty(customControlDto.ControlType) || !customControlDto.ControlType.Equals("cakeView"))
                {
                    throw new InvalidDataException("The control type " + customControlDto.ControlType + " is not supported for this method");

                }
                // A null parameter list leaves the chart with just the seeded process value, touch
                // handlers and the DTO as context.
                if (customControlDto.ParameterDtos != null)
                {
                    foreach (ParameterDto parameterDto in customControlDto.ParameterDtos)
                    {
                        if (parameterDto.BindingProperties != null)
                        {
                            // Names are processed in list order; a later parameter naming the same
                            // property replaces the earlier binding.
                            foreach (string bindingProperty in parameterDto.BindingProperties)// List will have property like OffsetValue,ChartType,PointStyle etc so we are going to create a binding with the field using this
                            {
                                PropertyInfo[] properties = pieChartView.GetType().GetProperties();

                                foreach (PropertyInfo info in properties)
                                {
                                    // The reflection check uses the pie chart's runtime type, so
                                    // names declared on its base classes also pass if they are
                                    // public properties.
                                    if (info.Name.Equals(bindingProperty))// Checked that this is the actual supported property
                                    {
                                        switch (bindingProperty)// it will set all the binding for all controls including Q1 
                                        {

                                            case "OpenAngle":
                                                // Open, close and seat angles, tolerances and colors
                                                // all bind NewValue of the listing parameter through
                                                // properties declared on zennetraSimplePieChartView,
                                                // so each value needs its own parameter, for example
                                                // OpenAngle on index 0 and OpenTolerance on index 1.
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraSimplePieChartView.OpenAngleProperty,
                                                   string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "CurrentSelectedArc":
                                                // CurrentSelectedArc reads
                                                // DeviceParameterDto.DeviceParameter.DataId rather
                                                // than a value, so the selected arc follows which
                                                // data item the parameter refers to.
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraPieChartView.CurrentSelectedArcProperty,
                                                   string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.DeviceParameter.DataId", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "OpenTolerance":
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraSimplePieChartView.OpenToleranceProperty,
                                                   string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "OpenColor":
                                                // Colors read the same NewValue member as the
                                                // angles, and SetBinding is called with no
                                                // converter.
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraSimplePieChartView.OpenColorProperty,
                                                   string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "CloseAngle":
                                                // The close angle binds NewValue of its own listing
                                                // parameter, separate from the open angle's source.
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraSimplePieChartView.CloseAngleProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "CloseTolerance":
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraSimplePieChartView.CloseToleranceProperty,
                                                   string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "CloseColor":
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraSimplePieChartView.CloseColorProperty,
                                                   string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "SeatAngle":
                                                // The seat angle, tolerance and color follow the
                                                // same one-name-per-parameter rule as the open and
                                                // close groups.
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraSimplePieChartView.SeatAngleProperty,
                                                   string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "SeatTolerance":
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraSimplePieChartView.SeatToleranceProperty,
                                                   string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "SeatColor":
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraSimplePieChartView.SeatColorProperty,
                                                   string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "IsOffset":
                                                // A constant flag, not a binding: any parameter that
                                                // lists IsOffset turns offset mode on for this view,
                                                // and it stays on.
                                                pieChartView.IsOffset = true;
                                                break;
                                            case "OffsetAngle":
                                                // OffsetAngle binds NewValue through
                                                // zennetraPieChartView's own bindable property.
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraPieChartView.OffsetAngleProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "DecimalPoints":
                                                // DecimalPoints and zennetraDisplayFormat both read
                                                // ConversationRule.DisplayFormat, so a parameter
                                                // listing both feeds one format value into two
                                                // properties.
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraPieChartView.DecimalPointsProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.DisplayFormat", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                             case "zennetraDisplayFormat":
                                                // Display format, gradient and offset use bindable
                                                // properties declared on
                                                // zennetraParameterOverviewGraph even though the
                                                // target is the pie chart view.
                                                pieChartView.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraDisplayFormatProperty,
                                                   string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.DisplayFormat", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraGradient":
                                                pieChartView.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraGradientProperty,
                                                   string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Gradient", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraOffset":
                                                pieChartView.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraOffsetProperty,
                                                   string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Offset", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "CurrentProcessValue":

                                                // Binding to ProcessValue replaces the value seeded
                                                // from the configuration singleton once the context
                                                // is applied.
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraSimplePieChartView.CurrentProcessValueProperty,
                                                   string.Format("ParameterDtos[{0}].ReferencedDataModel.ProcessValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraIsSSC1UpdatingValue":
                                                // Each of the three SSC flags binds
                                                // IsHandlerUpdatingValue of the parameter that lists
                                                // it, so each flag follows its own parameter.
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraPieChartView.zennetraIsSSC1UpdatingValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.IsHandlerUpdatingValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraIsSSC2UpdatingValue":
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraPieChartView.zennetraIsSSC2UpdatingValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.IsHandlerUpdatingValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraIsSSC3UpdatingValue":
                                                pieChartView.SetBinding(UIComponent.Shared.MVQ.zennetraPieChartView.zennetraIsSSC3UpdatingValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.IsHandlerUpdatingValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                        }
                                    }
                                }


                            }// its given that Offset graph will have only one selected parameter so using the required binding lists and creating the binding
                        }
                    }
                }
            }
            // Assigned even for a null DTO, in which case only the seeded process value and the
            // touch handlers are configured.
            pieChartView.BindingContext = customControlDto;// Setting the CustomControlDto as binding context hence when the paramter list chages we can detect the actual change
            // The returned chart keeps its touch subscriptions for as long as the chart lives.
            return pieChartView;
        }
        /// <summary>
        /// Runs when the pie chart reports touch focus. It broadcasts through MessagingCenter with
        /// the string "Stop" as sender and "Stop Scroll" as message, so only subscribers registered
        /// for a string sender and that exact message name receive it.
        /// </summary>
        private void TouchStarted(object sender, EventArgs e, CustomControlDto customControlDto)// These two method will disable and enable the page scroll respectively
        {
            // The message name must match the subscriber's name exactly; a subscriber registered
            // with another sender type is not reached.
            MessagingCenter.Send("Stop", "Stop Scroll");

        }
        /// <summary>
        /// Counterpart run on touch release; it sends "Start Scroll" with a "Start" string sender,
        /// so a listener can turn back on the scrolling that the stop message turned off.
        /// </summary>
        private void TouchEnded(object sender, EventArgs e, CustomControlDto customControlDto)
        {
            // Subscribers must listen for "Start Scroll" with a string sender type, matching the
            // stop message's sender type.
            MessagingCenter.Send("Start", "Start Scroll");

        }
        /// <summary>
        /// Builds the physical needs graph for the lowercase physicalneedsgraph type, binding the
        /// leg length value, shared formatting, unit, the LR axis limits and the lower handler
        /// flag.
        /// </summary>
        public UIComponent.Shared.LR.zennetraPhysicalNeedsGraph GetPhysicalNeedsGraph(CustomControlDto customControlDto)
        {

            // Touch is enabled up front, so even a graph built from a null DTO accepts touch.
            UIComponent.Shared.LR.zennetraPhysicalNeedsGraph physicalGraph = new UIComponent.Shared.LR.zennetraPhysicalNeedsGraph { EnableTouchEvents = true };
            if (customControlDto != null)
            {
                // The type string is all lowercase, so physicalNeedsGraph would be rejected by the
                // ordinal comparison.
                if (string.IsNullOrEmpty(customControlDto.ControlType) || !customControlDto.ControlType.Equals("physicalneedsgraph"))
                {
                    throw new InvalidDataException("The control type " + customControlDto.ControlType + " is not supported for this method");

                }
                if (customControlDto.ParameterDtos != null)
                {
                    // A null entry throws NullReferenceException when its BindingProperties is
                    // read.
                    foreach (ParameterDto parameterDto in customControlDto.ParameterDtos)
                    {
                        if (parameterDto.BindingProperties != null)
                        {
                            foreach (string bindingProperty in parameterDto.BindingProperties)// List will have property like OffsetValue,ChartType, etc so we are going to create a binding with the field using this
                            {
                                PropertyInfo[] properties = physicalGraph.GetType().GetProperties();

                                foreach (PropertyInfo info in properties)
                                {
                                    // Only exact, case-sensitive property names reach the switch.
                                    if (info.Name.Equals(bindingProperty))// Checked that this is the actual supported property
                                    {
                                        switch (bindingProperty)// it will set all the binding for all controls  
                                        {
                                            case "LegLengthValue":
                                                // LegLengthValue uses NewValue of its parameter; a
                                                // parameter at index 2 yields
                                                // ParameterDtos[2].ReferencedDataModel.NewValue.
                                                physicalGraph.SetBinding(UIComponent.Shared.LR.zennetraPhysicalNeedsGraph.LegLengthValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraDisplayFormat":
                                                // Formatting uses the shared
                                                // zennetraParameterOverviewGraph properties with the
                                                // conversion rule of the listing parameter.
                                                physicalGraph.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraDisplayFormatProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.DisplayFormat", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraGradient":
                                                physicalGraph.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraGradientProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Gradient", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraOffset":
                                                physicalGraph.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraOffsetProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Offset", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;

                                            case "YAxisUnit":
                                                // The unit reads DeviceParameterDto.Unit of the
                                                // listing parameter.
                                                physicalGraph.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.YAxisUnitProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.Unit", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "LRXAxisHighLimit":
                                                // The LR axis limits read MaxValue and MinValue
                                                // through properties declared on
                                                // zennetraPhysicalNeedsGraph, not through the shared
                                                // X axis limit properties.
                                                physicalGraph.SetBinding(UIComponent.Shared.LR.zennetraPhysicalNeedsGraph.LRXAxisHighLimitProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MaxValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "LRXAxisLowLimit":
                                                physicalGraph.SetBinding(UIComponent.Shared.LR.zennetraPhysicalNeedsGraph.LRXAxisLowLimitProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MinValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraIsLowerHandlerUpdatingValue":
                                                // Only the lower handler flag has a case for this
                                                // graph; an upper flag name would fall through
                                                // without a binding.
                                                physicalGraph.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraIsLowerHandlerUpdatingValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.IsHandlerUpdatingValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;


                                        }
                                    }
                                }


                            }// its given that Phyisical graph will have only one selected parameter so using the required binding lists and creating the binding
                        }
                    }
                }
            }
            // Set even for a null DTO, which leaves the context null.
            physicalGraph.BindingContext = customControlDto;// Setting the CustomControlDto as binding context hence when the paramter list chages we can detect the actual change
            return physicalGraph;
        }

        /// <summary>
        /// Builds the TCC output configuration graph for tccOutputGraph. Its value and limit
        /// bindings target bindable properties declared on zennetraTCCGraphBase, while formatting,
        /// unit and the handler flags use the zennetraParameterOverviewGraph ones.
        /// </summary>
        public UIComponent.Shared.TCC.zennetraTCCOutputConfigurationGraph GetTCCOutputGraph(CustomControlDto customControlDto)
        {
            UIComponent.Shared.TCC.zennetraTCCOutputConfigurationGraph outputControl = new UIComponent.Shared.TCC.zennetraTCCOutputConfigurationGraph();
            // Touch is enabled after construction instead of in an initializer; the result is the
            // same as in the other touch-enabled builders.
            outputControl.EnableTouchEvents = true;
            if (customControlDto != null)
            {
                // Only tccOutputGraph passes; the overview type tccOverviewOutputGraph has its own
                // builder.
                if (string.IsNullOrEmpty(customControlDto.ControlType) || !customControlDto.ControlType.Equals("tccOutputGraph"))
                {
                    throw new InvalidDataException("The control type " + customControlDto.ControlType + " is not supported for this method");

                }
                if (customControlDto.ParameterDtos != null)
                {
                    // Each entry keeps its full-list index for the binding path.
                    foreach (ParameterDto parameterDto in customControlDto.ParameterDtos)
                    {
                        if (parameterDto.BindingProperties != null)
                        {
                            foreach (string bindingProperty in parameterDto.BindingProperties)// List will have property like OffsetValue,ChartType,PointStyle etc so we are going to create a binding with the field using this
                            {
                                PropertyInfo[] properties = outputControl.GetType().GetProperties();

                                foreach (PropertyInfo info in properties)
                                {
                                    // Only exact property names of the TCC graph pass to the
                                    // switch.
                                    if (info.Name.Equals(bindingProperty))// Checked that this is the actual supported property
                                    {
                                        switch (bindingProperty)// it will set all the binding for all controls including Q1 and Q2(saturation and voltage property)
                                        {
                                            case "OU2Value":
                                                // OU2Value, CCLValue, ASPValue and AEPValue all bind
                                                // NewValue; the template decides which parameter
                                                // feeds which value.
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.OU2ValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "CCLValue":

                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.CCLValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraDisplayFormat":
                                                // Formatting reads the conversion rule of the
                                                // listing parameter through the shared overview
                                                // graph properties.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraDisplayFormatProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.DisplayFormat", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraGradient":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraGradientProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Gradient", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraOffset":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraOffsetProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Offset", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "ASPValue":
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.ASPValueProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "AEPValue":
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.AEPValueProperty,
                                                                        string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;

                                            case "YAxisUnit":
                                                // The unit comes from DeviceParameterDto.Unit of the
                                                // listing parameter.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.YAxisUnitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.Unit", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;

                                            case "AEPHighValue":
                                                // High and low values come from MaxValue and
                                                // MinValue: a parameter listing both AEPHighValue
                                                // and AEPLowValue with MinValue 4 and MaxValue 20
                                                // gives the AEP range 4 to 20.
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.AEPHighValueProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MaxValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "AEPLowValue":
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.AEPLowValueProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MinValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "ASPHighValue":
                                                // The ASP range follows the same MaxValue and
                                                // MinValue rule from its own listing parameter.
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.ASPHighValueProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MaxValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "ASPLowValue":
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.ASPLowValueProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MinValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "CCLLowValue":
                                                // CCL has only a low value case, taken from
                                                // MinValue.
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.CCLLowValueProperty,
                                                                          string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MinValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraIsUpperHandlerUpdatingValue":
                                                // Both handler flags read IsHandlerUpdatingValue of
                                                // their own listing parameter.
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraIsUpperHandlerUpdatingValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.IsHandlerUpdatingValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraIsLowerHandlerUpdatingValue":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraIsLowerHandlerUpdatingValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.IsHandlerUpdatingValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;




                                        }
                                    }
                                }


                            }// its given that Offset graph will have only one selected parameter so using the required binding lists and creating the binding
                        }
                    }
                }
                // Assigned only when the DTO is present.
                outputControl.BindingContext = customControlDto;// Setting the CustomControlDto as binding context hence when the paramter list chages we can detect the actual change
            }
            // A null DTO yields a touch-enabled graph with no bindings and no context set here.
            return outputControl;
        }

        /// <summary>
        /// Builds the TCC overview graph for tccOverviewOutputGraph with the same cases as
        /// GetTCCOutputGraph except the two handler updating flags.
        /// </summary>
        public UIComponent.Shared.TCC.zennetraTCCOverviewGraph GetTCCOverviewOutputGraph(CustomControlDto customControlDto)
        {
            UIComponent.Shared.TCC.zennetraTCCOverviewGraph outputControl = new UIComponent.Shared.TCC.zennetraTCCOverviewGraph();
            // Touch is enabled here too, unlike the other overview builders in this class.
            outputControl.EnableTouchEvents = true;
            if (customControlDto != null)
            {
                // Only the exact string tccOverviewOutputGraph is accepted.
                if (string.IsNullOrEmpty(customControlDto.ControlType) || !customControlDto.ControlType.Equals("tccOverviewOutputGraph"))
                {
                    throw new InvalidDataException("The control type " + customControlDto.ControlType + " is not supported for this method");

                }
                if (customControlDto.ParameterDtos != null)
                {
                    // A null entry throws NullReferenceException when its BindingProperties is
                    // read.
                    foreach (ParameterDto parameterDto in customControlDto.ParameterDtos)
                    {
                        if (parameterDto.BindingProperties != null)
                        {
                            foreach (string bindingProperty in parameterDto.BindingProperties)// List will have property like OffsetValue,ChartType,PointStyle etc so we are going to create a binding with the field using this
                            {
                                PropertyInfo[] properties = outputControl.GetType().GetProperties();

                                foreach (PropertyInfo info in properties)
                                {
                                    if (info.Name.Equals(bindingProperty))// Checked that this is the actual supported property
                                    {
                                        switch (bindingProperty)// it will set all the binding for all controls including Q1 and Q2(saturation and voltage property)
                                        {
                                            case "OU2Value":
                                                // Value bindings target zennetraTCCGraphBase
                                                // properties, the same ones used by the full TCC
                                                // graph.
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.OU2ValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "CCLValue":

                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.CCLValueProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraDisplayFormat":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraDisplayFormatProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.DisplayFormat", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraGradient":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraGradientProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Gradient", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraOffset":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraOffsetProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Offset", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "ASPValue":
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.ASPValueProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "AEPValue":
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.AEPValueProperty,
                                                                        string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;

                                            case "YAxisUnit":
                                                outputControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.YAxisUnitProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.Unit", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;

                                            case "AEPHighValue":
                                                // Ranges come from MaxValue and MinValue of the
                                                // listing parameter, as in GetTCCOutputGraph.
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.AEPHighValueProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MaxValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "AEPLowValue":
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.AEPLowValueProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MinValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "ASPHighValue":
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.ASPHighValueProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MaxValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "ASPLowValue":
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.ASPLowValueProperty,
                                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MinValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "CCLLowValue":
                                                // The CCL low value reads MinValue; there is no CCL
                                                // high case.
                                                outputControl.SetBinding(UIComponent.Shared.TCC.zennetraTCCGraphBase.CCLLowValueProperty,
                                                                          string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.MinValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;

                                        }
                                    }
                                }


                            }// its given that Offset graph will have only one selected parameter so using the required binding lists and creating the binding
                        }
                    }
                }
                // Assigned only for a non-null DTO.
                outputControl.BindingContext = customControlDto;// Setting the CustomControlDto as binding context hence when the paramter list chages we can detect the actual change
            }
            // The returned graph is touch enabled whether or not a DTO was given.
            return outputControl;
        }
        /// <summary>
        /// Builds a two button control for twoButtons: each side's text, command and command
        /// parameter bind to the listing parameter's DeviceParameterDto.Value, SystemCommand and
        /// Instance, and the active button follows NewValue.
        /// </summary>
        public UIComponent.zennetraTwoButtons GetControlWithTwoButtons(CustomControlDto customControlDto)
        {
            // No touch flag is set; the control is used as constructed.
            UIComponent.zennetraTwoButtons buttonsControl = new UIComponent.zennetraTwoButtons();
            if (customControlDto != null)
            {
                // Only twoButtons passes validation.
                if (string.IsNullOrEmpty(customControlDto.ControlType) || !customControlDto.ControlType.Equals("twoButtons"))
                {
                    throw new InvalidDataException("The control type " + customControlDto.ControlType + " is not supported for this method");

                }
                if (customControlDto.ParameterDtos != null)
                {
                    // A null entry throws NullReferenceException when its BindingProperties is
                    // read.
                    foreach (ParameterDto parameterDto in customControlDto.ParameterDtos)
                    {
                        if (parameterDto.BindingProperties != null)
                        {
                            foreach (string bindingProperty in parameterDto.BindingProperties)// List will have property so we are going to create a binding with the field using this
                            {
                                PropertyInfo[] properties = buttonsControl.GetType().GetProperties();

                                foreach (PropertyInfo info in properties)
                                {
                                    // Only exact, case-sensitive property names reach the switch.
                                    if (info.Name.Equals(bindingProperty))// Checked that this is the actual supported property
                                    {
                                        switch (bindingProperty)// it will set all the binding for all controls   
                                        {
                                            case "zennetraLeftButtonText":
                                                // Left and right texts read the same member,
                                                // DeviceParameterDto.Value, so two different labels
                                                // need two parameters.
                                                buttonsControl.SetBinding(UIComponent.zennetraTwoButtons.zennetraLeftButtonTextProperty,
                                                                          string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.Value", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraLeftButtonCommand":
                                                // The command comes from the parameter's
                                                // ReferencedDataModel.SystemCommand.
                                                buttonsControl.SetBinding(UIComponent.zennetraTwoButtons.zennetraLeftButtonCommandProperty,
                                                           string.Format("ParameterDtos[{0}].ReferencedDataModel.SystemCommand", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraLeftButtonCommandParameter":
                                                // The command parameter binds
                                                // ReferencedDataModel.Instance of the same parameter
                                                // index as the command.
                                                buttonsControl.SetBinding(UIComponent.zennetraTwoButtons.zennetraLeftButtonCommandParameterProperty,
                                                           string.Format("ParameterDtos[{0}].ReferencedDataModel.Instance", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraRightButtonText":
                                                // The right side uses the same three source members
                                                // as the left; only the listing parameter differs.
                                                buttonsControl.SetBinding(UIComponent.zennetraTwoButtons.zennetraRightButtonTextProperty,
                                                          string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.Value", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraRightButtonCommand":
                                                buttonsControl.SetBinding(UIComponent.zennetraTwoButtons.zennetraRightButtonCommandProperty,
                                                          string.Format("ParameterDtos[{0}].ReferencedDataModel.SystemCommand", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraRightButtonCommandParameter":
                                                buttonsControl.SetBinding(UIComponent.zennetraTwoButtons.zennetraRightButtonCommandParameterProperty,
                                                           string.Format("ParameterDtos[{0}].ReferencedDataModel.Instance", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraActiveButton":
                                                // The active button indicator binds NewValue, the
                                                // member the other controls use for the parameter's
                                                // current value.
                                                buttonsControl.SetBinding(UIComponent.zennetraTwoButtons.zennetraActiveButtonProperty,
                                                         string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                           

                                        }
                                    }
                                }


                            }
                        }
                    }
                }
                // Assigned only for a non-null DTO.
                buttonsControl.BindingContext = customControlDto;
            }
            return buttonsControl;
        }
        /// <summary>
        /// Builds the donut view for mvqDonutView, binding start angle, tolerance, color,
        /// formatting and offset angle, and turning on offset mode when a parameter lists IsOffset.
        /// </summary>
        public UIComponent.Shared.MVQ.zennetraDonutView GetMVQDonutView(CustomControlDto customControlDto)
        {
            // No touch events or scroll messages are wired here, unlike the pie chart.
            UIComponent.Shared.MVQ.zennetraDonutView mvqCakeControl = new UIComponent.Shared.MVQ.zennetraDonutView();
            if (customControlDto != null)
            {
                // Only mvqDonutView passes; cakeView belongs to GetPieChartView.
                if (string.IsNullOrEmpty(customControlDto.ControlType) || !customControlDto.ControlType.Equals("mvqDonutView"))
                {
                    throw new InvalidDataException("The control type " + customControlDto.ControlType + " is not supported for this method");

                }
                if (customControlDto.ParameterDtos != null)
                {
                    // Each entry keeps its full-list index for the binding path.
                    foreach (ParameterDto parameterDto in customControlDto.ParameterDtos)
                    {
                        if (parameterDto.BindingProperties != null)
                        {
                            foreach (string bindingProperty in parameterDto.BindingProperties)// List will have property like OffsetValue,ChartType,PointStyle etc so we are going to create a binding with the field using this
                            {
                                PropertyInfo[] properties = mvqCakeControl.GetType().GetProperties();

                                foreach (PropertyInfo info in properties)
                                {
                                    if (info.Name.Equals(bindingProperty))// Checked that this is the actual supported property
                                    {
                                        switch (bindingProperty)// it will set all the binding for all controls   
                                        {
                                            case "StartAngle":
                                                // StartAngle, Tolerance and ArcColor all read
                                                // NewValue; a parameter listing more than one of
                                                // them drives all of those properties with one
                                                // value.
                                                mvqCakeControl.SetBinding(UIComponent.Shared.MVQ.zennetraDonutView.StartAngleProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "Tolerance":
                                                mvqCakeControl.SetBinding(UIComponent.Shared.MVQ.zennetraDonutView.ToleranceProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "ArcColor":
                                                mvqCakeControl.SetBinding(UIComponent.Shared.MVQ.zennetraDonutView.ArcColorProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraDisplayFormat":
                                                // Formatting targets the shared
                                                // zennetraParameterOverviewGraph properties with the
                                                // listing parameter's conversion rule.
                                                mvqCakeControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraDisplayFormatProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.DisplayFormat", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraGradient":
                                                mvqCakeControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraGradientProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Gradient", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "zennetraOffset":
                                                mvqCakeControl.SetBinding(UIComponent.Shared.TN.zennetraParameterOverviewGraph.zennetraOffsetProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.ConversationRule.Offset", customControlDto.ParameterDtos.IndexOf(parameterDto)));

                                                break;
                                            case "IsOffset":
                                                // Constant true, not a binding; it stays on once any
                                                // parameter lists it.
                                                mvqCakeControl.IsOffset = true;
                                                break;                                           
                                            case "OffsetAngle":
                                                // OffsetAngle binds NewValue through the donut
                                                // view's own bindable property.
                                                mvqCakeControl.SetBinding(UIComponent.Shared.MVQ.zennetraDonutView.OffsetAngleProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.NewValue", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;

                                        }
                                    }
                                }


                            }
                        }
                    }
                }
                // Assigned only for a non-null DTO.
                mvqCakeControl.BindingContext = customControlDto;
            }
            return mvqCakeControl;
        }
        /// <summary>
        /// Builds the label-with-button combo control for labelWithButton: the entry text, title
        /// and unit come from the parameter's device definition, and the action command and its
        /// parameter from the referenced model.
        /// </summary>
        public UIComponent.zennetraComboButtonControl GetLabelButtonControl(CustomControlDto customControlDto)
        {
            UIComponent.zennetraComboButtonControl comboControl = new UIComponent.zennetraComboButtonControl();
            if (customControlDto != null)// the command will be bind to this control
            {
                // Only labelWithButton passes validation.
                if (string.IsNullOrEmpty(customControlDto.ControlType) || !customControlDto.ControlType.Equals("labelWithButton"))
                {
                    throw new InvalidDataException("The control type " + customControlDto.ControlType + " is not supported for this method");

                }
                if (customControlDto.ParameterDtos != null)
                {
                    // A null entry throws NullReferenceException when its BindingProperties is
                    // read.
                    foreach (ParameterDto parameterDto in customControlDto.ParameterDtos)
                    {
                        if (parameterDto.BindingProperties != null)
                        {
                            foreach (string bindingProperty in parameterDto.BindingProperties)// List will have property like OffsetValue,ChartType,PointStyle etc so we are going to create a binding with the field using this
                            {
                                PropertyInfo[] properties = comboControl.GetType().GetProperties();

                                foreach (PropertyInfo info in properties)
                                {
                                    if (info.Name.Equals(bindingProperty))// Checked that this is the actual supported property
                                    {
                                        switch (bindingProperty)// it will set all the binding for all controls   for this area including Q1 and Q2(saturation and voltage property)
                                        {
                                            case "zennetraEntryText":
                                                // The entry text binds DeviceParameterDto.Value, the
                                                // same member the two-button labels use.
                                                comboControl.SetBinding(UIComponent.zennetraComboButtonControl.zennetraEntryTextProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.Value", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "ActionCommand":
                                                // The action command comes from
                                                // ReferencedDataModel.SystemCommand, and its
                                                // parameter from Instance of the same index.
                                                comboControl.SetBinding(UIComponent.zennetraComboButtonControl.ActionCommandProperty,
                                                               string.Format("ParameterDtos[{0}].ReferencedDataModel.SystemCommand", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraButtonCommandParameter":
                                                comboControl.SetBinding(UIComponent.zennetraComboButtonControl.zennetraButtonCommandParameterProperty,
                                                               string.Format("ParameterDtos[{0}].ReferencedDataModel.Instance", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraTitle":
                                                // Title and unit read the device parameter's Name
                                                // and Unit, so the label follows the parameter
                                                // definition rather than its edited value.
                                                comboControl.SetBinding(UIComponent.zennetraComboButtonControl.zennetraTitleProperty,
                                                               string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.Name", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraUnit":
                                                comboControl.SetBinding(UIComponent.zennetraComboButtonControl.zennetraUnitProperty,
                                                               string.Format("ParameterDtos[{0}].ReferencedDataModel.DeviceParameterDto.Unit", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            
                                        }
                                    }
                                }


                            }
                        }
                    }
                }
                // Assigned only for a non-null DTO.
                comboControl.BindingContext = customControlDto;
            }
            return comboControl;
        }

        /// <summary>
        /// Builds the blink control for multipleCommandButton, binding separate start and stop
        /// commands and their parameters; its title is fixed text.
        /// </summary>
        public UIComponent.zennetraBlinkParameterControl GetBlinkParameterControl(CustomControlDto customControlDto)// the button group and its title in one control
        {
            UIComponent.zennetraBlinkParameterControl blinkControl = new UIComponent.zennetraBlinkParameterControl();
            if (customControlDto != null)
            {
                // Only multipleCommandButton passes validation.
                if (string.IsNullOrEmpty(customControlDto.ControlType) || !customControlDto.ControlType.Equals("multipleCommandButton"))
                {
                    throw new InvalidDataException("The control type " + customControlDto.ControlType + " is not supported for this method");

                }
                if (customControlDto.ParameterDtos != null)
                {
                    // A null entry throws NullReferenceException when its BindingProperties is
                    // read.
                    foreach (ParameterDto parameterDto in customControlDto.ParameterDtos)
                    {
                        if (parameterDto.BindingProperties != null)
                        {
                            foreach (string bindingProperty in parameterDto.BindingProperties)// List will have property like OffsetValue,ChartType,PointStyle etc so we are going to create a binding with the field using this
                            {
                                PropertyInfo[] properties = blinkControl.GetType().GetProperties();

                                foreach (PropertyInfo info in properties)
                                {
                                    if (info.Name.Equals(bindingProperty))// Checked that this is the actual supported property
                                    {
                                        switch (bindingProperty)// it will set all the binding for all controls   for this area including Q1 and Q2(saturation and voltage property)
                                        {
                                            case "BlinkStartCommand":
                                                // Start and stop commands both read SystemCommand
                                                // and differ only by which parameter lists them, so
                                                // listing both names on one parameter gives both
                                                // actions the same command.
                                                blinkControl.SetBinding(UIComponent.zennetraBlinkParameterControl.BlinkStartCommandProperty,
                                                    string.Format("ParameterDtos[{0}].ReferencedDataModel.SystemCommand", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "BlinkStartCommandParameter":
                                                // Command parameters read the model's Instance at
                                                // the same index as their command.
                                                blinkControl.SetBinding(UIComponent.zennetraBlinkParameterControl.BlinkStartCommandParameterProperty,
                                                               string.Format("ParameterDtos[{0}].ReferencedDataModel.Instance", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "zennetraTitle":
                                                // The title is assigned the literal "Blink function"
                                                // rather than bound, so it is set only when a
                                                // parameter lists zennetraTitle and never follows
                                                // parameter data.
                                                blinkControl.zennetraTitle = "Blink function";
                                                break;
                                            case "BlinkStopCommand":
                                                blinkControl.SetBinding(UIComponent.zennetraBlinkParameterControl.BlinkStopCommandProperty,
                                                             string.Format("ParameterDtos[{0}].ReferencedDataModel.SystemCommand", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;
                                            case "BlinkStopCommandParameter":
                                                blinkControl.SetBinding(UIComponent.zennetraBlinkParameterControl.BlinkStopCommandParameterProperty,
                                                              string.Format("ParameterDtos[{0}].ReferencedDataModel.Instance", customControlDto.ParameterDtos.IndexOf(parameterDto)));
                                                break;

                                        }
                                    }
                                }


                            }
                        }
                    }
                }
                // Assigned only for a non-null DTO.
                blinkControl.BindingContext = customControlDto;
            }
            // A null DTO returns the blink control with no bindings and no title set.
            return blinkControl;
        }
    }
}

/*
 * Resolves a reference to an IODD 1.0.1 standard variable into DeviceParameterExtendedDto entries.
 * getDefaultVariables looks the referenced id up in the supplied standard definitions, builds a
 * root from the matching definition, and expands it with the inherited processItem. References
 * with the system-command id go to getSystemCommand instead, which builds entries from the
 * reference's own Items.
 */
using System;
using System.Collections.Generic;

using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_0_1;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    internal class StdRefVariableDto_1_0_1 : AbstractVariableDto_1_0_1
    {
        private StdVariableRefT mStdVariable;

        /// <summary>
        /// Rejects a null reference, which every other method dereferences; the device DTO is
        /// stored unchecked.
        /// </summary>
        public StdRefVariableDto_1_0_1(IoddDeviceDto_1_0_1 pIoddDeviceDto, StdVariableRefT pStdVariable)
        {
            if (pStdVariable == null)
            {
                throw new Exception("null Value not allowed.");
            }

            mStdVariable = pStdVariable;
            mIoddDeviceDto = pIoddDeviceDto;
            loadDeviceParameter();
        }

        public void loadDeviceParameter()
        {
            String variableId = mStdVariable.id;
        }

        /// <summary>
        /// The search stops at the first definition with an equal id and returns that root followed
        /// by its sub-entries; an empty list results when no id matches.
        /// </summary>
        public List<DeviceParameterExtendedDto> getDefaultVariables(IODDStandardDefinitionsT pStandardDefinition)
        {
            // Process System-Command
            if (mStdVariable.id.Equals(PARAMETER_ID_SYSTEMCOMMAND))
            {
                return getSystemCommand();
            }
            List<DeviceParameterExtendedDto> lResult = new List<DeviceParameterExtendedDto>();
            foreach (IODDStandardVariableT variable in pStandardDefinition.VariableCollection.Variable)
            {
                if (variable.id.Equals(mStdVariable.id))
                {
                    // This local stays null, so the reference's defaultValue, passed as the last
                    // argument, is the only default supplied.
                    String lDefaultValue = null;
                    DeviceParameterExtendedDto rootParameter = new DeviceParameterExtendedDto(
                    new DeviceParameterDto(variable.id, variable.Name.textId, lDefaultValue, "UIntegerT",
                        null, null, variable.index, null, variable.accessRights.ToString(), "0", mStdVariable.defaultValue),
                         variable.Item);
                    List<DeviceParameterExtendedDto> subParamList = new List<DeviceParameterExtendedDto>();
                    processItem(subParamList, rootParameter, null);

                    lResult.Add(rootParameter);
                    lResult.AddRange(subParamList);
                    break;
                }
            }

            return lResult;
        }

        /// <summary>
        /// The root is only a shared template here: each Items entry is wrapped with it and
        /// expanded, and only the expanded entries are returned, so an empty Items array gives an
        /// empty list and a null one throws in the foreach.
        /// </summary>
        public List<DeviceParameterExtendedDto> getSystemCommand()
        {
            List<DeviceParameterExtendedDto> lResult = new List<DeviceParameterExtendedDto>();
            String lDefaultValue = null;
            // Uses the system-command constant as the name id and index 0, as there is no standard
            // definition to read them from.
            DeviceParameterDto rootParameter = new DeviceParameterDto(mStdVariable.id, PARAMETER_ID_SYSTEMCOMMAND, lDefaultValue, "UIntegerT",
                    null, null, 0, null, null, "0", lDefaultValue);
            List<DeviceParameterExtendedDto> subParamList = new List<DeviceParameterExtendedDto>();
            foreach (object obj in mStdVariable.Items)
            {
                DeviceParameterExtendedDto newParameter = new DeviceParameterExtendedDto(rootParameter, obj);
                processItem(subParamList, newParameter, null);
            }

            lResult.AddRange(subParamList);
            return lResult;
        }

        public StdVariableRefT getObject()
        {
            return mStdVariable;
        }
    }
}

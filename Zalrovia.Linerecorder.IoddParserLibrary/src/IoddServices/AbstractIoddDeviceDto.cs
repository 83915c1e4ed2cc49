/*
 * Base for device DTOs that holds the primary language and gives subclasses two checks: whether a
 * variable id lies outside a fixed set of identity, command and process-data ids, and whether a
 * parameter list holds a given value at a given variable id and subindex.
 */
using System;
using System.Collections.Generic;
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddCore;
using Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices

{
    [Serializable]
    internal abstract class AbstractIoddDeviceDto
    {
        protected string mPrimaryLanguage;

        protected bool isValidVariable(string dataId, bool pProcessDataIncluded)
        {
            return isValidVariable(dataId);
        }


        protected bool isValidVariable(string dataId)
        {
            // The listed ids give false, and every other id gives true; "V_VendorName" gives false
            // and "V_Custom" gives true. A null id matches no case, so it also gives true.
            switch (dataId)
            {
                case "V_SystemCommand":
                case "V_VendorName":
                case "V_VendorText":
                case "V_ProductName":
                case "V_ProductID":
                case "V_ProductText":
                case "V_SerialNumber":
                case "V_HardwareRevision":
                case "V_FirmwareRevision":
                case "V_ProcessDataIn":
                case "V_ProcessDataInput":
                case "V_ProcessDataOut":
                case "V_ProcessDataOutput":
                    return false;
            }
            return true;
        }

        protected bool IsConditionMet(List<DeviceParameterDto> parameters, string variableIdCondition, int? subindexCondition, string valueCondition)
        {
            // Scans in list order and decides on the first parameter whose DataId and subindex
            // both match, so later duplicates are never read. The nullable comparison lets a null
            // subindexCondition match only a null ParamSubIndex. Example: condition ("V_Mode", 2,
            // "1") against V_Mode/2 holding "1" gives true, and holding "0" gives false.
            foreach (DeviceParameterDto bean in parameters)
            {
                if (bean.DataId.Equals(variableIdCondition))
                {
                    int? subindex = bean.ParamSubIndex;
                    if (subindex == subindexCondition)
                    {
                        return valueCondition.Equals(bean.Value);
                    }                    
                }
                
            }
            // An empty list, or no parameter with both the id and the subindex, gives false.
            return false;
        }

    }

}

/*
 * Builds the rows of a device's cockpit page. It picks a fixed row layout by device id, then fills
 * each row from the device's editable parameter entries or from the latest process values kept in
 * ParameterConfigurationSingleton. GetCockpitParameterModels calls one Prepare method. That method
 * clears the shared _cockpitParameters list, appends rows in display order through
 * SetDefaultValueForParameter or SetDefaultValueForMVQParameter, and then walks the rows to set
 * values, limits and colors. For TCC devices, ConvertProcessValues first brings the stored graph
 * points into the passed unit. Every call returns the same list instance, so each call replaces
 * what an earlier caller received.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.DataEntries;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using static DrateMex.POC_Area.PageModels.CockpitProcessValuePage;
using DrateMex.POC_Area.Pages.TCCSensorPages;
using DrateMex.Resources.Localization;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DrateMex.Services.CockpitParameters
{
    /// <summary>
    /// Keeps one list of rows that every call reuses. Each Prepare method starts with Clear, so
    /// rows never pile up across calls. The order of the Set calls fixes the display order and also
    /// decides which row a second-value row writes into.
    /// </summary>
    public class CockpitParametersProvider : ICockpitParametersProvider
    {
        /// <summary>
        /// These are positions in ParameterConfigurationSingleton.TCCCurrentProcessValue read by
        /// GetProcessValueForTCC: temperature at 0, reference temperature at 1 and output 2 at 3.
        /// Position 2 is not read here.
        /// </summary>
        public const int TEMP_INDEX_TCC_PDIN_VALUE = 0;
        public const int REF_TEMP_INDEX_TCC_PDIN_VALUE = 1;
        public const int OUT_2_INDEX_TCC_PDIN_VALUE = 3;
        /// <summary>
        /// Public and shared by all Prepare methods and both Set helpers; it is the same list
        /// GetCockpitParameterModels hands back.
        /// </summary>
        public List<ProcessParameterModel> _cockpitParameters = new List<ProcessParameterModel>();

        /// <summary>
        /// Dispatches by comparing deviceId with the text form of each device constant, so the id
        /// must match that text exactly. Both LR ids share one layout, and the two VVB ids share
        /// one method with a flag. A null or unknown id changes nothing, so the caller gets
        /// whatever the previous call built, or an empty list on the first call.
        /// </summary>
        public List<ProcessParameterModel> GetCockpitParameterModels(string deviceId,string vendorId, string locale, List<DeviceParameterEditEntryDto> editEntryDtos)
        {
            if (deviceId != null)
            {
                if (deviceId.Equals(Constants.TN_DEVICE_ID.ToString()))
                {
                    PrepareTNProcessValuesList(editEntryDtos);
                }
                else if (deviceId.Equals(Constants.LR_2050_DEVICE_ID.ToString()))
                {
                    PrepareLRProcessValuesList(editEntryDtos);
                }
                else if (deviceId.Equals(Constants.LR_2750_DEVICE_ID.ToString()))
                {
                    PrepareLRProcessValuesList(editEntryDtos);
                }
                else if (deviceId.Equals(Constants.TCC_DEVICE_ID.ToString()))
                {
                    // Must run before PrepareTCCProcessValuesList. It compares the passed unit
                    // with the unit stored by the previous build and converts the graph points,
                    // and the build that follows may then overwrite TCCCurrentUnit with the unit
                    // read from the device.
                    ConvertProcessValues();
                    PrepareTCCProcessValuesList(editEntryDtos);
                }
                else if (deviceId.Equals(Constants.MVQ_DEVICE_ID.ToString()))
                {
                    PrepareMVQProcessValuesList(editEntryDtos);
                }
                else if (deviceId.Equals(Constants.VVB_DEVICE_ID.ToString()))
                {
                    // The plain VVB id gets the status B layout (flag true); the status A id gets
                    // other parameter ids for the temperature and crest rows.
                    PrepareVVBProcessValuesList(editEntryDtos, true);
                }
                else if (deviceId.Equals(Constants.VVB_STATUSA_DEVICE_ID.ToString()))
                {
                    PrepareVVBProcessValuesList(editEntryDtos, false);
                }
            }
            return _cockpitParameters;
        }

        //Prepare TN cockpit parameter values
        public void PrepareTNProcessValuesList(List<DeviceParameterEditEntryDto> editEntryDtos)
        {
            // Builds seven TN rows. The live temperature (command 1) and the two output states
            // (commands 2 and 3) come from process values. The four switch and reset point rows
            // come from device entries, and each reset point row (IsSecondValue) sits right after
            // its switch point row.
            _cockpitParameters.Clear();
            SetDefaultValueForParameter("TEMP", " ", GetColor("ButtonTextColor"), 1, 0, false, true, false, false, true);
            SetDefaultValueForParameter("HNO_SP", " ", Color.FromHex("#A343CA"), 5, 0, false, true, true, true, true, "V_SP_FH1");
            SetDefaultValueForParameter("HNO_RP", " ", Color.FromHex("#A343CA"), 6, 0, true, false, true, true, false, "V_rP_FL1");
            SetDefaultValueForParameter("OUT 1", " ", Color.FromHex("#00000000"), 2, 0, false, true, false, true, false);
            SetDefaultValueForParameter("FNO_SP", " ", Color.FromHex("#7CA8E1"), 4, 0, false, true, true, true, true, "V_SP_FH2");
            SetDefaultValueForParameter("FNO_RP", " ", Color.FromHex("#7CA8E1"), 8, 0, true, false, true, true, false, "V_rP_FL2");
            SetDefaultValueForParameter("OUT 2", " ", Color.FromHex("#00000000"), 3, 0, false, true, false, true, false);

            // Rows are matched by ParameterId against DeviceParameter.DataId; when editEntryDtos
            // is null or nothing matches, the row keeps its blank default value and limits.
            foreach (var tnParameter in _cockpitParameters)
            {
                if (tnParameter.GetFromSensor)
                {
                    DeviceParameterEditEntryDto editEntry = editEntryDtos?.Find(x => x.DeviceParameter.DataId.Equals(tnParameter.ParameterId));

                    if (editEntry != null)
                    {
                        // A second-value row puts its reading into the row just before it, e.g.
                        // HNO_RP fills HNO_SP.SecondParameterValue. For this to work, a
                        // second-value row can never be first and must stay right after its
                        // partner.
                        if (tnParameter.IsSecondValue)
                        {
                            _cockpitParameters[_cockpitParameters.IndexOf(tnParameter) - 1].SecondParameterValue = GetParameterValue(editEntry);
                        }
                        else
                        {
                            tnParameter.ParameterValue = GetParameterValue(editEntry);
                        }

                        // Limits go on the row that matched, even when it is a second-value row.
                        // The reset point row therefore keeps its own range while its value shows
                        // on the partner.
                        tnParameter.HighValue = editEntry.MaxValue;
                        tnParameter.LowValue = editEntry.MinValue;
                    }
                }
                else
                {
                    // Rows not read from the device take the live value for their command id; for
                    // TN these are TEMP, OUT 1 and OUT 2.
                    tnParameter.ParameterValue = GetProcessValueForTN(tnParameter.CommandId);
                }
            }
        }

        //Replace parameter value with device's current process value
        public static string GetProcessValueForTN(int commandId)
        {
            string deviceParameterValue = "";

            // A null or empty process value list, or any command id other than 1, 2 or 3, yields
            // an empty string.
            if (ParameterConfigurationSingleton.TNCurrentProcessValue == null || ParameterConfigurationSingleton.TNCurrentProcessValue.Count == 0)
            {
                return deviceParameterValue;
            }
            else
            {
                // TN maps command ids to list positions as 1→0, 2→2 and 3→1, so OUT 1 (command 2)
                // reads the third entry and OUT 2 (command 3) the second.
                switch (commandId)
                {
                    case 1:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[0].StringValue;
                        break;
                    case 2:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[2].StringValue;
                        break;
                    case 3:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[1].StringValue;
                        break;
                }
            }
            return deviceParameterValue;
        }

        //Prepare LR cockpit parameter values
        private void PrepareLRProcessValuesList(List<DeviceParameterEditEntryDto> editEntryDtos)
        {
            // Uses the same layout and fill rules as the TN list, with LEVEL in place of TEMP and
            // an extra hidden LEGLN row (command 31) read from the V_LEnG entry. Both LR device
            // ids use this method.
            _cockpitParameters.Clear();
            SetDefaultValueForParameter("LEVEL", " ", GetColor("ButtonTextColor"), 1, 0, false, true, false, false, true);
            SetDefaultValueForParameter("HNO_SP", " ", Color.FromHex("#A343CA"), 5, 0, false, true, true, true, true, "V_SP_FH1");
            SetDefaultValueForParameter("HNO_RP", " ", Color.FromHex("#A343CA"), 6, 0, true, false, true, true, false, "V_rP_FL1");
            SetDefaultValueForParameter("OUT 1", " ", Color.FromHex("#00000000"), 2, 0, false, true, false, true, false);
            SetDefaultValueForParameter("FNO_SP", " ", Color.FromHex("#7CA8E1"), 4, 0, false, true, true, true, true, "V_SP_FH2");
            SetDefaultValueForParameter("FNO_RP", " ", Color.FromHex("#7CA8E1"), 8, 0, true, false, true, true, false, "V_rP_FL2");
            SetDefaultValueForParameter("OUT 2", " ", Color.FromHex("#00000000"), 3, 0, false, true, false, true, false);
            // LEGLN is last and has no second-value row after it, so it gets only its own value
            // and limits.
            SetDefaultValueForParameter("LEGLN", " ", Color.FromHex("#00000000"), 31, 0, false, false, true, false, false, "V_LEnG");

            foreach (var lrParameter in _cockpitParameters)
            {
                if (lrParameter.GetFromSensor)
                {
                    DeviceParameterEditEntryDto editEntry = editEntryDtos?.Find(x => x.DeviceParameter.DataId.Equals(lrParameter.ParameterId));
                    if (editEntry != null)
                    {
                        if (lrParameter.IsSecondValue)
                        {
                            _cockpitParameters[_cockpitParameters.IndexOf(lrParameter) - 1].SecondParameterValue = GetParameterValue(editEntry);
                        }
                        else
                        {
                            lrParameter.ParameterValue = GetParameterValue(editEntry);
                        }

                        lrParameter.HighValue = editEntry.MaxValue;
                        lrParameter.LowValue = editEntry.MinValue;
                    }
                }
                else
                {
                    // Sets the live LEVEL, OUT 1 and OUT 2 values, read by GetProcessValueForLR in
                    // a different index order than TN.
                    lrParameter.ParameterValue = GetProcessValueForLR(lrParameter.CommandId);
                }
            }
        }

        //Replace LR parameter value with device's current process value
        private static string GetProcessValueForLR(int commandId)
        {
            string deviceParameterValue = "";
            // Reads the same TNCurrentProcessValue list as the TN and VVB helpers; a null or empty
            // list gives an empty string.
            if (ParameterConfigurationSingleton.TNCurrentProcessValue == null || ParameterConfigurationSingleton.TNCurrentProcessValue.Count == 0)
            {
                return deviceParameterValue;
            }
            else
            {
                // Positions are one less than the command id: 1→0, 2→1, 3→2. So unlike TN, OUT 1
                // (command 2) reads entry 1 and OUT 2 (command 3) reads entry 2; other ids give an
                // empty string.
                switch (commandId)
                {
                    case 1:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[0].StringValue;
                        break;
                    case 2:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[1].StringValue;
                        break;
                    case 3:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[2].StringValue;
                        break;
                }
            }
            return deviceParameterValue;
        }

        //Prepare TCC cockpit parameter values
        private void PrepareTCCProcessValuesList(List<DeviceParameterEditEntryDto> editEntryDtos)
        {
            // Builds eight TCC rows. UNIT, AEP, ASP, CCL and OU2 come from device entries matched
            // on DeviceParameter.Parameter rather than DataId. TEMP, REF. TEMP and OUT 2 come from
            // TCCCurrentProcessValue.
            _cockpitParameters.Clear();
            SetDefaultValueForParameter("UNIT", " ", Color.FromHex("#00000000"), 7, 0, false, false, true, true, false, "TI_uni_Name");
            SetDefaultValueForParameter("TEMP", " ", GetColor("ButtonTextColor"), 1, 0, false, true, false, false, false);
            SetDefaultValueForParameter("REF. TEMP", " ", Color.FromHex("#FFFFFF"), 2, 0, false, true, false, false, true);
            SetDefaultValueForParameter("OUT 2", " ", Color.FromHex("#00000000"), 3, 0, false, true, false, true, false);
            SetDefaultValueForParameter("AEP", " ", Color.FromHex("#00000000"), 5, 0, false, false, true, true, false, "TI_AEP2_TEMP_Name");
            SetDefaultValueForParameter("ASP", " ", Color.FromHex("#00000000"), 6, 0, false, false, true, true, false, "TI_ASP2_TEMP_Name");
            SetDefaultValueForParameter("CCL", " ", Color.FromHex("#7CA8E1"), 4, 0, false, true, true, true, false, "TI_CCL_Name");
            SetDefaultValueForParameter("OU2", " ", Color.FromHex("#00000000"), 8, 0, false, false, true, true, false, "TI_ou2_Name");

            foreach (var tccParameter in _cockpitParameters)
            {
                if (tccParameter.GetFromSensor)
                {
                    DeviceParameterEditEntryDto editEntry = editEntryDtos?.Find(x => x.DeviceParameter.Parameter.Equals(tccParameter.ParameterId));
                    if (editEntry != null)
                    {
                        // Command 7 is the UNIT row. A device value of "0" stores " °C" as the
                        // current unit and any other value stores " ºF", overwriting the unit
                        // ConvertProcessValues just set.
                        if (tccParameter.CommandId == 7)
                        {
                            ParameterConfigurationSingleton.TCCCurrentUnit = editEntry.DeviceParameter.Value.Equals("0") ? " °C" : " ºF";
                        }
                        tccParameter.ParameterValue = Util.GetParameterValue(editEntry);
                    }
                }
                else
                {
                    // TEMP (1), REF. TEMP (2) and OUT 2 (3) take the live values that
                    // GetProcessValueForTCC selects by command id.
                    tccParameter.ParameterValue = GetProcessValueForTCC(tccParameter.CommandId);
                }
            }
        }

        //Convert TCC process values according to unit type
        private void ConvertProcessValues()
        {           
            // Graph points are converted only when a passed and a current unit both exist and
            // still differ after trimming, so " °C" and "°C" count as equal. For example, a
            // current " °C" from the last build and a passed " ºF" send every point through
            // BasePageModel.ConvertValueAsPerRespectiveUnit once.
            if (ParameterConfigurationSingleton.TCCPassedUnit != null && ParameterConfigurationSingleton.TCCCurrentUnit !=null)
            if (!ParameterConfigurationSingleton.TCCPassedUnit.Trim().Equals(ParameterConfigurationSingleton.TCCCurrentUnit.Trim()))
            {
               
                if (TCCCockpitProcessValuePage.GraphPoints != null)
                {
                    foreach (var graphPoint in TCCCockpitProcessValuePage.GraphPoints)
                    {
                        // Both the measured and the reference value of each point are converted
                        // and cast back to float, so the two curves stay in the same unit.
                        graphPoint.YValue = (float)BasePageModel.ConvertValueAsPerRespectiveUnit(graphPoint.YValue);
                        graphPoint.RefYValue = (float)BasePageModel.ConvertValueAsPerRespectiveUnit(graphPoint.RefYValue);
                    }
                }
            }
            // Runs whether or not a conversion happened. Once the passed unit is made current, a
            // second call with the same passed unit finds them equal and does not convert the
            // points again. A null or empty passed unit leaves the current unit unchanged.
            if (!String.IsNullOrEmpty(ParameterConfigurationSingleton.TCCPassedUnit))
            {
                ParameterConfigurationSingleton.TCCCurrentUnit = ParameterConfigurationSingleton.TCCPassedUnit;
            }
          
        }

        //Replace TCC parameter value with device's current process value
        private string GetProcessValueForTCC(int commandId)
        {
            string deviceParameterValue = "";
            // A null or empty process value list, or a command id outside 1, 2, 3 and 7, gives an
            // empty string.
            if (ParameterConfigurationSingleton.TCCCurrentProcessValue == null || ParameterConfigurationSingleton.TCCCurrentProcessValue.Count == 0)
            {
                return deviceParameterValue;
            }
            else
            {
                // Commands 1, 2 and 3 read the Value at the index constants 0, 1 and 3; command 7
                // reads the Unit of the reference temperature entry. In
                // PrepareTCCProcessValuesList the command 7 row is read from the device, so that
                // row does not reach this switch.
                switch (commandId)
                {
                    case 1:
                        deviceParameterValue = ParameterConfigurationSingleton.TCCCurrentProcessValue[TEMP_INDEX_TCC_PDIN_VALUE].Value.ToString();
                        break;
                    case 2:
                        deviceParameterValue = ParameterConfigurationSingleton.TCCCurrentProcessValue[REF_TEMP_INDEX_TCC_PDIN_VALUE].Value.ToString();
                        break;
                    case 3:
                        deviceParameterValue = ParameterConfigurationSingleton.TCCCurrentProcessValue[OUT_2_INDEX_TCC_PDIN_VALUE].Value.ToString();
                        break;
                    case 7:
                        deviceParameterValue = ParameterConfigurationSingleton.TCCCurrentProcessValue[REF_TEMP_INDEX_TCC_PDIN_VALUE].Unit.ToString();
                        break;
                }

            }
            return deviceParameterValue;
        }

        //Prepare MVQ cockpit parameter values
        public void PrepareMVQProcessValuesList(List<DeviceParameterEditEntryDto> editEntryDtos)
        {
            // Builds fourteen MVQ rows: an Angle row filled at creation, then three switch-point
            // groups tied together by IndexForSSC 1, 2 and 3. Only Angle and the first row of each
            // group are visible. Every row except Angle is read from a device entry matched on
            // DeviceParameter.Parameter.
            _cockpitParameters.Clear();
            SetDefaultValueForMVQParameter("Angle", " ", Color.FromHex("#00000000"), 1, 0, true);
            SetDefaultValueForMVQParameter("SSC 1", "(OPEN)", Color.FromHex("#F8DE59"), 2, 1, true, "TI_SSC1-Param_Name.TI_SSC1-ParamSP1_Name", true);
            SetDefaultValueForMVQParameter("SSC 1", "TOLERANCE", Color.FromHex("#F8DE59"), 3, 1, false, "TI_Tolerance1_Name", true);
            SetDefaultValueForMVQParameter("SSC 1", "HYSTERESIS", Color.FromHex("#F8DE59"), 4, 1, false, "TI_SSC1-Config_Name.TI_SSC1-ConfigHyst_Name", true);
            SetDefaultValueForMVQParameter("SSC 1", "COLOR", Color.FromHex("#F8DE59"), 11, 1, false, "TI_LED-Colour_Name.TI_LED-ColourOpen_Name", true);
            SetDefaultValueForMVQParameter("SSC 2", "(CLOSE)", Color.FromHex("#425F7A"), 5, 2, true, "TI_SSC2-Param_Name.TI_SSC2-ParamSP1_Name", true);
            SetDefaultValueForMVQParameter("SSC 2", "TOLERANCE", Color.FromHex("#425F7A"), 6, 2, false, "TI_Tolerance2_Name", true);
            SetDefaultValueForMVQParameter("SSC 2", "HYSTERESIS", Color.FromHex("#425F7A"), 7, 2, false, "TI_SSC2-Config_Name.TI_SSC2-ConfigHyst_Name", true);
            SetDefaultValueForMVQParameter("SSC 2", "COLOR", Color.FromHex("#F8DE59"), 12, 2, false, "TI_LED-Colour_Name.TI_LED-ColourClose_Name", true);
            // SEAL (command 14) exists only in group 2; groups 1 and 3 have no seal row.
            SetDefaultValueForMVQParameter("SSC 2", "SEAL", Color.FromHex("#F8DE59"), 14, 2, false, "TI_SealWarnRange_Name", true);
            SetDefaultValueForMVQParameter("SSC 3", "(SEAT)", Color.FromHex("#617D5B"), 8, 3, true, "TI_SSC3-Param_Name.TI_SSC3-ParamSP1_Name", true);
            SetDefaultValueForMVQParameter("SSC 3", "TOLERANCE", Color.FromHex("#617D5B"), 9, 3, false, "TI_Tolerance3_Name", true);
            SetDefaultValueForMVQParameter("SSC 3", "HYSTERESIS", Color.FromHex("#617D5B"), 10, 3, false, "TI_SSC3-Config_Name.TI_SSC3-ConfigHyst_Name", true);
            SetDefaultValueForMVQParameter("SSC 3", "COLOR", Color.FromHex("#F8DE59"), 13, 3, false, "TI_LED-Colour_Name.TI_LED-ColourSeat_Name", true);

            // Angle is the only row without the sensor flag, so it keeps the value it was given
            // when created.
            foreach (ProcessParameterModel mvqParameter in _cockpitParameters)
            {
                if (mvqParameter.GetFromSensor)
                {
                    DeviceParameterEditEntryDto editEntry = editEntryDtos?.Find(x => x.DeviceParameter.Parameter.Equals(mvqParameter.ParameterId));
                    if (editEntry != null)
                    {
                        mvqParameter.ParameterValue = Util.GetParameterValue(editEntry);
                        // The COLOR rows (commands 11, 12, 13) turn the device value into a hex
                        // color with Util.GetColorFromCode and replace the placeholder color, so
                        // the shown color follows the device setting.
                        if (mvqParameter.CommandId == 11 || mvqParameter.CommandId == 12 || mvqParameter.CommandId == 13)
                        {
                            mvqParameter.ParameterColor = Color.FromHex(Util.GetColorFromCode(mvqParameter.ParameterValue));
                        }
                    }
                }
            }
        }

        //Prepare VVB cockpit parameter values
        private void PrepareVVBProcessValuesList(List<DeviceParameterEditEntryDto> editEntryDtos, bool isStatusB)
        {
            // Builds VVB rows in pairs that share a command id. The first row of a pair is visible
            // and uses the FH1/FL1 parameter ids; the second is hidden, flagged IsOut2Value, and
            // uses the FH2/FL2 ids. isStatusB only changes the ids of the temperature and crest
            // pairs, and in the status A layout the crest rows draw a dashed line.
            _cockpitParameters.Clear();
            SetDefaultValueForParameter("v-RMS", " ", GetColor("ButtonTextColor"), 1, 0, false, true, true, false, false, "V_SP_FH1_amv01", "V_rP_FL1_amv01");
            SetDefaultValueForParameter("v-RMS", " ", GetColor("ButtonTextColor"), 1, 0, false, false, true, false, false, "V_SP_FH2_amv01", "V_rP_FL2_amv01", true);
            SetDefaultValueForParameter("a-Peak", " ", Color.FromHex("#00000000"), 2, 0, false, true, true, false, false, "V_SP_FH1_amv02", "V_rP_FL1_amv02");
            SetDefaultValueForParameter("a-Peak", " ", Color.FromHex("#00000000"), 2, 0, false, false, true, false, false, "V_SP_FH2_amv02", "V_rP_FL2_amv02", true);
            SetDefaultValueForParameter("a-RMS", " ", Color.FromHex("#00000000"), 3, 0, false, true, true, false, false, "V_SP_FH1_amv03", "V_rP_FL1_amv03");
            SetDefaultValueForParameter("a-RMS", " ", Color.FromHex("#00000000"), 3, 0, false, false, true, false, false, "V_SP_FH2_amv03", "V_rP_FL2_amv03", true);
            if (isStatusB)
            {
                SetDefaultValueForParameter(cmnLocalization.pvrResource.TxtTempratureId, " ", Color.FromHex("#00000000"), 4, 0, false, true, true, false, false, "V_SP_FH1_TEMP", "V_rP_FL1_TEMP");
                SetDefaultValueForParameter(cmnLocalization.pvrResource.TxtTempratureId, " ", Color.FromHex("#00000000"), 4, 0, false, false, true, false, false, "V_SP_FH2_TEMP", "V_rP_FL2_TEMP", true);
                SetDefaultValueForParameter("Crest", " ", Color.FromHex("#00000000"), 5, 0, false, true, true, false, false, "V_SP_FH1_amv04", "V_rP_FL1_amv04");
                SetDefaultValueForParameter("Crest", " ", Color.FromHex("#00000000"), 5, 0, false, false, true, false, false, "V_SP_FH2_amv04", "V_rP_FL2_amv04", true);
            }
            else
            {
                SetDefaultValueForParameter(cmnLocalization.pvrResource.TxtTempratureId, " ", Color.FromHex("#00000000"), 4, 0, false, true, true, false, false, "V_Hi-T", "V_Lo-T");
                SetDefaultValueForParameter(cmnLocalization.pvrResource.TxtTempratureId, " ", Color.FromHex("#00000000"), 4, 0, false, false, true, false, false, "V_Hi-T", "V_Lo-T", true);
                SetDefaultValueForParameter("Crest", " ", Color.FromHex("#00000000"), 5, 0, false, true, true, false, true, "V_Hi-amv04", "V_Lo-amv04");
                SetDefaultValueForParameter("Crest", " ", Color.FromHex("#00000000"), 5, 0, false, false, true, false, true, "V_Hi-amv04", "V_Lo-amv04", true);
            }
            // The output rows close the list. OUTOne and OUTTwo (command 3) are read from V_ou1
            // and V_ou2, while OUT 1 and OUT 2 (commands 7 and 8) are filled from process values.
            // They must stay after the measurement rows, because the loop reads those rows'
            // ParameterValue once it reaches the output rows.
            SetDefaultValueForParameter("OUTOne", " ", Color.FromHex("#00000000"), 3, 0, false, true, true, true, false, "V_ou1", "");
            SetDefaultValueForParameter("OUTTwo", " ", Color.FromHex("#00000000"), 3, 0, false, false, true, true, false, "V_ou2", "V_ou2", true);
            SetDefaultValueForParameter("OUT 1", " ", Color.FromHex("#00000000"), 7, 0, true, false, false, true, false, "V_SEL1", "");
            SetDefaultValueForParameter("OUT 2", " ", Color.FromHex("#00000000"), 8, 0, true, false, false, true, false, "V_SEL2", "V_SEL2", true);

            foreach (var vvbParameter in _cockpitParameters)
            {
                if (vvbParameter.GetFromSensor)
                {
                    // Each sensor row looks up two entries: its own ParameterId for the value and
                    // limits, and LowValueParameterId for the lower limit.
                    DeviceParameterEditEntryDto editEntry = editEntryDtos?.Find(x => x.DeviceParameter.DataId.Equals(vvbParameter.ParameterId));
                    DeviceParameterEditEntryDto editEntryLowValue = editEntryDtos?.Find(x => x.DeviceParameter.DataId.Equals(vvbParameter.LowValueParameterId));

                    if (editEntry != null)
                    {
                        if (vvbParameter.IsSecondValue)
                        {
                            _cockpitParameters[_cockpitParameters.IndexOf(vvbParameter) - 1].SecondParameterValue = Util.GetParameterValue(editEntry);
                        }
                        else
                        {
                            vvbParameter.ParameterValue = Util.GetParameterValue(editEntry);
                            // The value and both limits come from the high entry first. SPFHValue
                            // keeps that entry's raw Value unless the row draws a dashed line.
                            vvbParameter.HighValueString = editEntry.MaxValueFormat;
                            vvbParameter.LowValueString = editEntry.MinValueFormat;
                            vvbParameter.HighValue = editEntry.MaxValue;
                            vvbParameter.LowValue = editEntry.MinValue;

                            if (!vvbParameter.HasDashedLine)
                            {
                                vvbParameter.SPFHValue = editEntry.Value;
                            }
                        }
                    }

                    if (editEntryLowValue != null)
                    {
                        // A matching low entry then overrides the lower limit with its own minimum
                        // and stores its raw Value as RPFLValue. For example, for the first v-RMS
                        // row, V_SP_FH1_amv01 sets the value and upper limit, and V_rP_FL1_amv01
                        // sets the lower limit.
                        vvbParameter.LowValueString = editEntryLowValue.MinValueFormat;
                        vvbParameter.LowValue = editEntryLowValue.MinValue;
                        vvbParameter.RPFLValue = editEntryLowValue.Value;
                    }
                }
                else
                {
                    // OUT 1 and OUT 2 (commands 7 and 8) take their live output state from entries
                    // 6 and 7 of the process value list.
                    vvbParameter.ParameterValue = GetProcessValueForVVB(vvbParameter.CommandId);
                    if (vvbParameter.IsSecondValue)
                    {
                        // The selection entry (V_SEL1 or V_SEL2) is looked up even though the row
                        // is not sensor-read; its Value holds the command id of the measurement
                        // the output follows.
                        DeviceParameterEditEntryDto editEntry = editEntryDtos?.Find(x => x.DeviceParameter.DataId.Equals(vvbParameter.ParameterId));
                        if (editEntry == null)
                        {
                            // Without a selection entry, the output row keeps only its live value
                            // and no measurement row gets an OutValue.
                            continue;
                        }

                        // The first row with the selected command id gets OutValue "False" when
                        // its ParameterValue is exactly "0", and "True" otherwise. For example,
                        // V_SEL1 = "2" picks the first, visible a-Peak row.
                        ProcessParameterModel correspondingOutType = _cockpitParameters.Find(x => x.CommandId.Equals(Convert.ToInt32(editEntry.DeviceParameter.Value)));
                        correspondingOutType.OutValue = correspondingOutType.ParameterValue.Equals("0") ? "False" : "True";
                        if (vvbParameter.CommandId == 8)
                        {
                            // OUT 2 also marks the hidden IsOut2Value row of the same pair. For
                            // example, V_SEL2 = "3" sets OutValue on both a-RMS rows, because Find
                            // returns them before the OUTOne and OUTTwo rows that also use command
                            // 3.
                            ProcessParameterModel correspondingOut2Type = _cockpitParameters.Find(x => x.CommandId.Equals(Convert.ToInt32(editEntry.DeviceParameter.Value)) && x.IsOut2Value);
                            correspondingOut2Type.OutValue = correspondingOut2Type.ParameterValue.Equals("0") ? "False" : "True";
                        }
                    }
                }
            }
        }

        //Replace VVB parameter value with device's current process value
        private static string GetProcessValueForVVB(int commandId)
        {
            string deviceParameterValue = "";
            // Reads the TN process value list. A null or empty list, or any command id outside 1
            // to 8, gives an empty string.
            if (ParameterConfigurationSingleton.TNCurrentProcessValue == null || ParameterConfigurationSingleton.TNCurrentProcessValue.Count == 0)
            {
                return deviceParameterValue;
            }
            else
            {
                // Each command id reads the entry one position lower, e.g. command 8 reads entry
                // 7.
                switch (commandId)
                {
                    case 1:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[0].StringValue;
                        break;
                    case 2:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[1].StringValue;
                        break;
                    case 3:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[2].StringValue;
                        break;
                    case 4:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[3].StringValue;
                        break;
                    case 5:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[4].StringValue;
                        break;
                    case 6:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[5].StringValue;
                        break;
                    case 7:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[6].StringValue;
                        break;
                    case 8:
                        deviceParameterValue = ParameterConfigurationSingleton.TNCurrentProcessValue[7].StringValue;
                        break;
                }
            }
            return deviceParameterValue;
        }

        //Set Parameter Value Attributes
        public virtual void SetDefaultValueForParameter(string name, string paramStatus, Color paramColor, int commandId, int indexforSSC, bool issecondvalue, bool isvisible, bool getFromSensor, bool showInOutputConfig, bool hasDashedLine = false, string parameterId = "", string lowparameterId = "", bool isOut2Value = false)
        {
            // Creates one row and appends it, so call order becomes list order. ParameterValue is
            // not set here; the Prepare loops fill it afterwards.
            ProcessParameterModel cockpitParameter = new ProcessParameterModel();

            cockpitParameter.ParameterName = name;
            cockpitParameter.ParameterStatus = paramStatus;
            cockpitParameter.ParameterColor = paramColor;
            // Every row gets the same background from the ProcessValueFlexlayoutBgColor resource;
            // paramColor sets only the row's own color.
            cockpitParameter.StackBackgroundColor = GetColor("ProcessValueFlexlayoutBgColor");
            cockpitParameter.IndexForSSC = indexforSSC;
            cockpitParameter.CommandId = commandId;
            cockpitParameter.ParameterId = parameterId;
            cockpitParameter.IsVisible = isvisible;
            cockpitParameter.IsSecondValue = issecondvalue;
            cockpitParameter.GetFromSensor = getFromSensor;
            cockpitParameter.HasDashedLine = hasDashedLine;
            cockpitParameter.ShowInOutputConfig = showInOutputConfig;
          
            // Only the VVB layout passes lowparameterId and isOut2Value; the other layouts keep
            // the defaults.
            cockpitParameter.LowValueParameterId = lowparameterId;
            cockpitParameter.IsOut2Value = isOut2Value;
            _cockpitParameters.Add(cockpitParameter);
        }
        /// <summary>
        /// Virtual, so a subclass can supply colors itself; every row creation calls it for the
        /// background color.
        /// </summary>
        public virtual Color GetColor(string parameterName)
        {
            return Util.GetColor(parameterName);
        }
        /// <summary>
        /// Virtual wrapper used only by the TN and LR loops. TCC, MVQ and VVB call
        /// Util.GetParameterValue directly, so overriding this changes TN and LR rows only.
        /// </summary>
        public virtual string GetParameterValue(DeviceParameterEditEntryDto editEntry)
        {
            return Util.GetParameterValue(editEntry); 
        }
        /// <summary>
        /// Works like SetDefaultValueForParameter but has no second-value, dashed-line,
        /// output-config, low-value or out2 settings.
        /// </summary>
        public virtual void SetDefaultValueForMVQParameter(string Name, string paramStatus, Color paramColor, int commandId,
            int indexforSSC, bool isvisible = false, string parameterId = "", bool getFromSensor = false)
        {
            ProcessParameterModel mvqParameter = new ProcessParameterModel();
            mvqParameter.ParameterName = Name;
            mvqParameter.ParameterStatus = paramStatus;
            mvqParameter.ParameterColor = paramColor;
            mvqParameter.StackBackgroundColor = GetColor("ProcessValueFlexlayoutBgColor");
            mvqParameter.CommandId = commandId;
            mvqParameter.ParameterId = parameterId;
            mvqParameter.GetFromSensor = getFromSensor;
            mvqParameter.IndexForSSC = indexforSSC;
            mvqParameter.IsVisible = isvisible;

            if (commandId == 1)
            {
                // Command 1 is the Angle row, and the MVQ loop never updates it, so this
                // "0.0"-formatted CurrentProcessValue is its only value; a numeric 12.34 becomes
                // 12.3.
                mvqParameter.ParameterValue = ParameterConfigurationSingleton.CurrentProcessValue.ToString("0.0");
            }
            _cockpitParameters.Add(mvqParameter);
        }
    }
}

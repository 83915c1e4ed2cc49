/*
 * Exposes one TCC sensor configuration step as string and double properties for data binding. The
 * constructor builds a TCCParamClass for the given index and picks the matching entry from
 * ParameterConfigurationSingleton's ConfigurationSteps as CurrentConfigurationStep. Each property
 * reads and writes through the inherited GetValue and SetValue with a key taken from
 * tccParamClass, and a setter that stores raises a change notification for itself. The ASP, AEP
 * and CCL settings are shown with two decimals, fall back to a default when nothing is stored, and
 * have high and low limits read from the inherited validation range dictionaries and passed
 * through SetConverSionRule.
 */
using DrateMex.Classes;
using DrateMex.Classes.ParameterClasses.TCCParameterClasses;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.ProcessValueProvider;
using DrateMex.Controls.HamburgerSlideMenu;
using DrateMex.Pages;
using DrateMex.POC_Area.Pages;
using DrateMex.Services;
using DrateMex.Services.TemplateParameters;
using SkiaSharp;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace DrateMex.POC_Area.PageModels.TCCSensorPageModels
{
    public class ConfigureTCCPageModel : ConfigureParameterisationBasePageModel, IResponseDataListener
    {
        /// <summary>
        /// Index into ConfigurationSteps; it is assigned in the constructor before
        /// GetValueAndCreateBindAbleProperty reads it.
        /// </summary>
        public int CurrentIndex;
        /// <summary>
        /// Supplies the keys that the properties below pass to GetValue and SetValue; it is built
        /// from the same index as CurrentIndex.
        /// </summary>
        public TCCParamClass tccParamClass;

        public ConfigureTCCPageModel(int currentIndex)
        {
            tccParamClass = new TCCParamClass(currentIndex);

            CurrentIndex = currentIndex;
            // Both dictionaries start empty, and a limit property whose key has no entry starts
            // from 0.
            ValidationUpperRange = new Dictionary<string, double>();
            ValidationLowerRange = new Dictionary<string, double>();
            // Runs last because it indexes ConfigurationSteps with CurrentIndex, which must be a
            // valid index for that collection.
            GetValueAndCreateBindAbleProperty();
        }

        private void GetValueAndCreateBindAbleProperty()
        {
            CurrentConfigurationStep =
                ParameterConfigurationSingleton.GetInstance().ConfigurationSteps[CurrentIndex];
        }

        public string ASPTemprature
        {
            get
            {
                // Null or empty stored text falls back to "-25". The parsed number is then
                // formatted with two decimals, so a stored "7" is shown as "7.00".
                return float.Parse(string.IsNullOrEmpty(GetValue(tccParamClass.ASPTemperature)) ? "-25" : GetValue(tccParamClass.ASPTemperature)).ToString("0.00");
            }
            set
            {
                // Incoming text is compared with the formatted getter result, not with the raw
                // stored text. Typing "7.00" over a shown "7.00" does nothing, while "7" is
                // parsed, stored again as "7.00" and still raises a change. Text that
                // float.TryParse rejects is dropped with no store and no notification.
                if (string.Equals(ASPTemprature, value) || !float.TryParse(value, out float aspValue)) return;
                SetValue(tccParamClass.ASPTemperature, aspValue.ToString("0.00"));
                RaisePropertyChanged(nameof(ASPTemprature));
            }
        }
        public string AEPTemprature
        {
            get
            {
                // Same scheme as ASPTemprature but with "150" as the fallback, so an empty entry
                // reads as "150.00".
                return float.Parse(string.IsNullOrEmpty(GetValue(tccParamClass.AEPTemperature)) ? "150" : GetValue(tccParamClass.AEPTemperature)).ToString("0.00");
            }
            set
            {
                if (string.Equals(AEPTemprature, value) || !float.TryParse(value, out float aepValue)) return;
                SetValue(tccParamClass.AEPTemperature, aepValue.ToString("0.00"));
                RaisePropertyChanged(nameof(AEPTemprature));
            }
        }
        public string Ou2Value
        {
            // This and the other plain string properties pass the stored text through unparsed and
            // unformatted, and their setters compare against that raw text.
            get { return GetValue(tccParamClass.OUTValue); }
            set
            {
                if (string.Equals(Ou2Value, value)) return;
                SetValue(tccParamClass.OUTValue, value);
                RaisePropertyChanged(nameof(Ou2Value));
            }
        }
        public string UnitTypeValue
        {
            get { return GetValue(tccParamClass.UnitTypeValue); }
            set
            {
                if (string.Equals(UnitTypeValue, value)) return;
                SetValue(tccParamClass.UnitTypeValue, value);
                RaisePropertyChanged(nameof(UnitTypeValue));
            }
        }
        public string CCLValue
        {
            get
            {
                // Here only an empty string falls back to "0". The value is then shown with two
                // decimals, so a stored "3.5" reads "3.50".
                return float.Parse(GetValue(tccParamClass.CCLValue) != "" ? GetValue(tccParamClass.CCLValue) : "0").ToString("0.00");

            }
            set
            {
                // Same guard as the temperature setters: equal or unparseable input is ignored,
                // and parsed input is stored with two decimals.
                if (string.Equals(CCLValue, value) || !float.TryParse(value, out float cclValue)) return;
                SetValue(tccParamClass.CCLValue, cclValue.ToString("0.00"));
                RaisePropertyChanged(nameof(CCLValue));
            }
        }
        public string Fou2Value
        {
            get { return GetValue(tccParamClass.FOU2Value); }
            set
            {
                if (string.Equals(Fou2Value, value)) return;
                SetValue(tccParamClass.FOU2Value, value);
                RaisePropertyChanged(nameof(Fou2Value));
            }
        }
        public string LEDMode
        {
            get
            {
                return GetValue(tccParamClass.LedMode);
            }
            set
            {
                if (string.Equals(LEDMode, value)) return;
                SetValue(tccParamClass.LedMode, value);
                RaisePropertyChanged(nameof(LEDMode));
            }
        }
        public string PnValue
        {
            get { return GetValue(tccParamClass.PNValue); }
            set
            {
                if (string.Equals(PnValue, value)) return;
                SetValue(tccParamClass.PNValue, value);
                RaisePropertyChanged(nameof(PnValue));
            }
        }
        public string DeviceStatus
        {
            get { return GetValue(tccParamClass.DeviceStatus); }
            set
            {
                if (string.Equals(DeviceStatus, value)) return;
                SetValue(tccParamClass.DeviceStatus, value);
                RaisePropertyChanged(nameof(DeviceStatus));
            }
        }
        public string OperatingHours
        {
            get { return GetValue(tccParamClass.OperatingHours); }
            set
            {
                if (string.Equals(OperatingHours, value)) return;
                SetValue(tccParamClass.OperatingHours, value);
                RaisePropertyChanged(nameof(OperatingHours));
            }
        }
        public string LoValue
        {
            get { return GetValue(tccParamClass.LoValue); }
            set
            {
                if (string.Equals(LoValue, value)) return;
                SetValue(tccParamClass.LoValue, value);
                RaisePropertyChanged(nameof(LoValue));
            }
        }
        public string HiValue
        {
            get { return GetValue(tccParamClass.HiValue); }
            set
            {
                if (string.Equals(HiValue, value)) return;
                SetValue(tccParamClass.HiValue, value);
                RaisePropertyChanged(nameof(HiValue));
            }
        }

        public string DisplayUnit
        {
            // Read from the static singleton on every get. This class raises no change
            // notification for it, so a bound view sees a new unit only when it reads the property
            // again.
            get { return ParameterConfigurationSingleton.TCCCurrentUnit; }
        }

        public double CCLHighValue
        {
            get
            {
                // When the key is missing, TryGetValue leaves the out variable at 0, so the
                // conversion receives "0". The raw limit is turned into text, passed through
                // SetConverSionRule under the same key, and the returned text is converted back to
                // a double.
                ValidationUpperRange.TryGetValue(tccParamClass.CCLValue, out double CCLHighValue);
                CCLHighValue = Convert.ToDouble(SetConverSionRule(tccParamClass.CCLValue, CCLHighValue.ToString()));
                return CCLHighValue;
            }
        }
        public double CCLLowValue
        {
            get
            {
                // Same lookup and conversion as CCLHighValue, but against the lower range
                // dictionary.
                ValidationLowerRange.TryGetValue(tccParamClass.CCLValue, out double CCLLowValue);
                CCLLowValue = Convert.ToDouble(SetConverSionRule(tccParamClass.CCLValue, CCLLowValue.ToString()));
                return CCLLowValue;
            }
        }

        public double ASPHighValue
        {
            get
            {
                // The ASP and AEP limits follow the CCL pattern, each keyed by its own
                // tccParamClass entry in the upper or lower dictionary.
                ValidationUpperRange.TryGetValue(tccParamClass.ASPTemperature, out double ASPHighValue);
                ASPHighValue = Convert.ToDouble(SetConverSionRule(tccParamClass.ASPTemperature, ASPHighValue.ToString()));
                return ASPHighValue;
            }
        }
        public double ASPLowValue
        {
            get
            {
                ValidationLowerRange.TryGetValue(tccParamClass.ASPTemperature, out double ASPLowValue);
                ASPLowValue = Convert.ToDouble(SetConverSionRule(tccParamClass.ASPTemperature, ASPLowValue.ToString()));
                return ASPLowValue;
            }
        }

        public double AEPHighValue
        {
            get
            {
                ValidationUpperRange.TryGetValue(tccParamClass.AEPTemperature, out double AEPHighValue);
                AEPHighValue = Convert.ToDouble(SetConverSionRule(tccParamClass.AEPTemperature, AEPHighValue.ToString()));
                return AEPHighValue;
            }
        }
        public double AEPLowValue
        {
            get
            {
                ValidationLowerRange.TryGetValue(tccParamClass.AEPTemperature, out double AEPLowValue);
                AEPLowValue = Convert.ToDouble(SetConverSionRule(tccParamClass.AEPTemperature, AEPLowValue.ToString()));
                return AEPLowValue;
            }
        }

        // To check if variable is empty or null...Then assign 0 value initial 
        public string CheckBlankAndNullBeforeAssignValue(string uniqueId)
        {
            return !string.IsNullOrEmpty(GetValue(uniqueId)) ? GetValue(uniqueId) : "0";
          

        }


        public void OnError(string commandName)
        {
        }

        public void OnResponseDataReceived(ResponseModel response)
        {

        }
    }
}

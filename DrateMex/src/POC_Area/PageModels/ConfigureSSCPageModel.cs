/*
 * Exposes the parameters of one SSC configuration step as bindable string properties. The
 * constructor builds an SSCParamClass for the given index, gives the inherited validation range
 * dictionaries fresh empty instances, and then takes the matching step from
 * ParameterConfigurationSingleton. Most properties keep no state of their own. They read and write
 * the base class's store through GetValue and SetValue, using a key from sscParamClass, and raise
 * a change notification only when the text actually changes. Timeout converts units and pulls both
 * maximum time limits down to it, while the device identity properties keep their values in
 * private fields.
 */
using System;
using System.Collections.Generic;
using DrateMex.Classes;
using DrateMex.Classes.ParameterizationConfiguration;
using DrateMex.Classes.SSCParameterClasses;

namespace DrateMex.POC_Area.PageModels
{
    using System.Runtime.CompilerServices;
    using Xamarin.Forms;

    public class ConfigureSSCPageModel : ConfigureParameterisationBasePageModel,
                                         IResponseDataListener
    {
        #region Fields
        /// <summary>
        /// Position of this page's step in ParameterConfigurationSingleton's ConfigurationSteps;
        /// the constructor passes the same number to SSCParamClass.
        /// </summary>
        public int CurrentIndex;

        /// <summary>
        /// Supplies the key every bound property passes to GetValue, SetValue or
        /// GetDescriptionText, so replacing it changes which stored entries all those properties
        /// read and write.
        /// </summary>
        public SSCParamClass sscParamClass;

        #endregion

        #region Constructors and Destructors

        public ConfigureSSCPageModel(int currentIndex)
        {
            this.sscParamClass = new SSCParamClass(currentIndex);
            this.CurrentIndex = currentIndex;
            // Each instance starts with its own empty upper and lower validation ranges, so limits
            // added for one page model are not seen by another.
            this.ValidationUpperRange = new Dictionary<string, double>();
            this.ValidationLowerRange = new Dictionary<string, double>();

            // Must stay after the CurrentIndex assignment because the lookup reads CurrentIndex;
            // called earlier, it would fetch the step at index 0, the field's default.
            GetValueAndCreateBindAbleProperty();
        }

        private void GetValueAndCreateBindAbleProperty()
        {
            // Runs once at construction, so assigning CurrentIndex later does not reselect the
            // step.
            this.CurrentConfigurationStep =
                ParameterConfigurationSingleton.GetInstance().ConfigurationSteps[this.CurrentIndex];
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Every value property below follows the same pattern. The getter reads the store by key.
        /// The setter returns early when the new text is ordinally equal to the current one, so no
        /// redundant notification fires. Otherwise it writes the text and raises a notification
        /// whose name must match the property name exactly, or bindings will not refresh.
        /// </summary>
        public string SSCValue
        {
            get
            {
                return GetValue(this.sscParamClass.SSCID);
            }

            set
            {
                if (string.Equals(this.SSCValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(this.sscParamClass.SSCID, value);

                RaisePropertyChanged("SSCValue");
            }
        }

        public string ToleranceValue
        {
            get
            {
                return GetValue(this.sscParamClass.SSCTol);
            }

            set
            {
                if (string.Equals(this.ToleranceValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(this.sscParamClass.SSCTol, value);
                RaisePropertyChanged("ToleranceValue");
            }
        }

        public string HysteresisValue
        {
            get
            {
                return GetValue(this.sscParamClass.SSCConfiHysteresis);
            }

            set
            {
                if (string.Equals(this.HysteresisValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(this.sscParamClass.SSCConfiHysteresis, value);
                RaisePropertyChanged("HysteresisValue");
            }
        }

        public string ConfigLogic
        {
            get
            {
                return GetValue(this.sscParamClass.SSCConfiLogic);
            }

            set
            {
                if (string.Equals(this.ConfigLogic, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(this.sscParamClass.SSCConfiLogic, value);
                RaisePropertyChanged("ConfigLogic");
            }
        }

        public string SSCColor
        {
            get
            {
                return GetValue(this.sscParamClass.SSCColor);
            }

            set
            {
                if (string.Equals(this.SSCColor, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(this.sscParamClass.SSCColor, value);
                RaisePropertyChanged("SSCColor");
            }
        }

        public string SealValue
        {
            get
            {
                return GetValue(this.sscParamClass.SSCSealWarningRange);
            }

            set
            {
                if (string.Equals(this.SealValue, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(this.sscParamClass.SSCSealWarningRange, value);
                RaisePropertyChanged("SealValue");
            }
        }

        public string ValveOffset
        {
            get
            {
                return GetValue(this.sscParamClass.ValveOffset);
            }

            set
            {
                if (string.Equals(this.ValveOffset, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(sscParamClass.ValveOffset, value);
                RaisePropertyChanged("ValveOffset");
            }
        }

        public string Timeout
        {
            get
            {
                // Reads the stored value as seconds and shows it multiplied by 1000 with no
                // decimals, treating an empty stored value as 0. For example, stored "3" is shown
                // as "3000", and stored "" is shown as "0".
                return (float.Parse(GetValue(sscParamClass.Timeout) != "" ? GetValue(sscParamClass.Timeout): "0")* 1000).ToString("0");
            }

            set
            {
                // Compares against the converted display text, so assigning "3000" while "3" is
                // stored writes nothing and raises no notification.
                if (string.Equals(this.Timeout, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Caps the maximum opening limit at the new timeout by comparing it directly with
                // the display-unit value. For example, a limit of "5000" with value "3000" becomes
                // "3000", while a limit of "2000" is kept. Either side being empty skips the
                // check.
                if (!string.IsNullOrEmpty(MaximumOpeningTimeLimit) && !string.IsNullOrEmpty(value) && float.Parse(MaximumOpeningTimeLimit) > float.Parse(value))
                {
                    MaximumOpeningTimeLimit = value;
                }

                // Applies the same cap to the maximum closing limit. Both caps run before the
                // timeout is stored, so their notifications fire ahead of Timeout's.
                if (!string.IsNullOrEmpty(MaximumClosingTimeLimit) && !string.IsNullOrEmpty(value) && float.Parse(MaximumClosingTimeLimit) > float.Parse(value))
                {
                    MaximumClosingTimeLimit = value;
                }

               
                // Stores the value divided by 1000 and formatted as a whole number, for example
                // "3000" becomes "3". An empty or null value is stored as "", which the getter
                // then shows as "0".
                SetValue(sscParamClass.Timeout, string.IsNullOrEmpty(value) ? "" : (float.Parse(value)/1000).ToString("0"));
                RaisePropertyChanged("Timeout");
            }
        }

        /// <summary>
        /// Timeout does not adjust the minimum limits; only the two maximums are capped.
        /// </summary>
        public string MinimumOpeningTimeLimit
        {
            get
            {
                return GetValue(sscParamClass.MinimumOpeningTimeLimit);
            }

            set
            {
                if (string.Equals(this.MinimumOpeningTimeLimit, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(sscParamClass.MinimumOpeningTimeLimit, value);
                RaisePropertyChanged("MinimumOpeningTimeLimit");
            }
        }

        /// <summary>
        /// Timeout's setter can lower this value through this setter, which then raises its own
        /// notification.
        /// </summary>
        public string MaximumOpeningTimeLimit
        {
            get
            {
                return GetValue(sscParamClass.MaximumOpeningTimeLimit);
            }

            set
            {
                if (string.Equals(this.MaximumOpeningTimeLimit, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(sscParamClass.MaximumOpeningTimeLimit, value);
                RaisePropertyChanged("MaximumOpeningTimeLimit");
            }
        }

        public string MinimumClosingTimeLimit
        {
            get
            {
                return GetValue(sscParamClass.MinimumClosingTimeLimit);
            }

            set
            {
                if (string.Equals(this.MinimumClosingTimeLimit, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(sscParamClass.MinimumClosingTimeLimit, value);
                RaisePropertyChanged("MinimumClosingTimeLimit");
            }
        }

        /// <summary>
        /// Also lowered by Timeout's setter when it exceeds the new timeout.
        /// </summary>
        public string MaximumClosingTimeLimit
        {
            get
            {
                return GetValue(sscParamClass.MaximumClosingTimeLimit);
            }

            set
            {
                if (string.Equals(this.MaximumClosingTimeLimit, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(sscParamClass.MaximumClosingTimeLimit, value);
                RaisePropertyChanged("MaximumClosingTimeLimit");
            }
        }

        public string Pin5Value
        {
            get
            {
                return GetValue(sscParamClass.Pin5);
            }

            set
            {
                if (string.Equals(this.Pin5Value, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(sscParamClass.Pin5, value);
                RaisePropertyChanged("Pin5Value");
            }
        }

        public string DeviceAccessLocksDataStorage
        {
            get
            {
                return GetValue(sscParamClass.DeviceAccessLocksDataStorage);
            }

            set
            {
                if (string.Equals(this.DeviceAccessLocksDataStorage, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(sscParamClass.DeviceAccessLocksDataStorage, value);
                RaisePropertyChanged("DeviceAccessLocksDataStorage");
            }
        }

        public string LocStatus
        {
            get
            {
                return GetValue(sscParamClass.Loc);
            }

            set
            {
                if (string.Equals(this.LocStatus, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(sscParamClass.Loc, value);
                RaisePropertyChanged("LocStatus");
            }
        }

        public string DeviceAccessLocksLocalParameterization
        {
            get
            {
                return GetValue(sscParamClass.DeviceAccessLocksLocalParameterization);
            }

            set
            {
                if (string.Equals(this.DeviceAccessLocksLocalParameterization, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(sscParamClass.DeviceAccessLocksLocalParameterization, value);
                RaisePropertyChanged("DeviceAccessLocksLocalParameterization");
            }
        }

        /// <summary>
        /// The four description properties are read-only and use the same keys as the matching
        /// value properties, but they take their text from GetDescriptionText. No setter here
        /// raises notifications for them.
        /// </summary>
        public string ToleranceDescription
        {
            get
            {
                return GetDescriptionText(sscParamClass.SSCTol);
            }
        }

        public string HysteresisDescription
        {
            get
            {
                return GetDescriptionText(sscParamClass.SSCConfiHysteresis);
            }
        }

        public string SealDescription
        {
            get
            {
                return GetDescriptionText(sscParamClass.SSCSealWarningRange);
            }
        }

        public string ConfigDescription
        {
            get
            {
                return GetDescriptionText(sscParamClass.SSCConfiLogic);
            }
        }

        /// <summary>
        /// DeviceStatus, OperatingHours and PowerCycles have no setters, so nothing in this class
        /// raises change notifications for them.
        /// </summary>
        public string DeviceStatus
        {
            get
            {
                return GetValue(sscParamClass.DeviceStatus);
            }
        }

        public string OperatingHours
        {
            get
            {
                return GetValue(this.sscParamClass.OperatingHours);
            }
        }

        public string PowerCycles
        {
            get
            {
                return GetValue(this.sscParamClass.PowerCycles);
            }
        }

        #endregion

        #region Public Methods and Operators

        public void OnResponseDataReceived(ResponseModel response)
        {
        }

        #endregion

        #region Explicit Interface Methods

        public void OnError(string commandName)
        {
        }

        #endregion

        /// <summary>
        /// The device identity values below are held only in these fields, not in the parameter
        /// store, and start as null.
        /// </summary>
        private string _deviceDescription;

        private string _productFamily;

        private string _deviceID;

        private string _serialNumber;

        private string _revision;

        private string _productName;

        /// <summary>
        /// The identity setters compare and assign the backing field directly. Because
        /// string.Equals treats two nulls as equal, assigning null before any value is set raises
        /// nothing.
        /// </summary>
        public string DeviceDescription
        {
            get
            {
                return this._deviceDescription;
            }

            set
            {
                if (string.Equals(this._deviceDescription, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._deviceDescription = value;

                RaisePropertyChanged("DeviceDescription");
            }
        }

        public string ProductFamily
        {
            get
            {
                return this._productFamily;
            }

            set
            {
                if (string.Equals(this._productFamily, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._productFamily = value;

                RaisePropertyChanged("ProductFamily");
            }
        }

        public string DeviceId
        {
            get
            {
                return this._deviceID;
            }

            set
            {
                if (string.Equals(this._deviceID, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._deviceID = value;

                RaisePropertyChanged("DeviceId");
            }
        }

        public string SerialNumber
        {
            get
            {
                return this._serialNumber;
            }

            set
            {
                if (string.Equals(this._serialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._serialNumber = value;

                RaisePropertyChanged("SerialNumber");
            }
        }

        public string Revision
        {
            get
            {
                return this._revision;
            }

            set
            {
                if (string.Equals(this._revision, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._revision = value;
                RaisePropertyChanged("Revision");
            }
        }

        public string ProductName
        {
            get
            {
                return this._productName;
            }

            set
            {
                if (string.Equals(this._productName, value, StringComparison.Ordinal))
                {
                    return;
                }

                this._productName = value;
                RaisePropertyChanged("ProductName");
            }
        }
    }
}

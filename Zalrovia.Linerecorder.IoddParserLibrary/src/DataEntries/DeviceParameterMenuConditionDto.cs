using Zalrovia.Linerecorder.IoddParserLibrary.IoddServices;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries {
    public class DeviceParameterMenuConditionDto {

        public string DataId { get; set; }

        public int? SubIndex { get; set; }

        public string Value { get; set; }

        public string MenuId { get; set; }

        /// <summary>
        /// Helper constructor for easy parameter supplying and int parsing 
        /// </summary>
        /// <param name="dataId"></param>
        /// <param name="value"></param>
        /// <param name="subIndex"></param>
        /// <param name="menuId"></param>
        public DeviceParameterMenuConditionDto(string dataId, string value, string subIndex, string menuId) {
            this.DataId = dataId;
            this.Value = value;
            this.MenuId = menuId;
            if (!string.IsNullOrEmpty(subIndex)) {
                try {
                    this.SubIndex = int.Parse(subIndex);
                }
                catch {
                }
            }
        }

        /// <summary>
        /// default constructor
        /// </summary>
        public DeviceParameterMenuConditionDto() {
        }

        /// <summary>
        /// returns true if the supplied parameter is condition appropriate.
        /// 
        /// Meaning: the parameter fits to the access to this menu condition if the 
        /// resulting value is true.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool isAppropiate(DeviceParameterDto parameter) {
            if (parameter.isEqual(this.DataId, this.SubIndex) && this.Value.Equals(parameter.Value)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// returns true if the supplied conditions is equals to this object, 
        /// ignoring the value property
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public bool equalsBaseOf(DeviceParameterMenuConditionDto condition) {
            if (this.DataId.Equals(condition.DataId) &&
                (this.SubIndex == condition.SubIndex)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// returns true if the supplied condition is equals
        /// to this object, ignoring value property
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool equalsBaseOf(DeviceParameterDto parameter) {
            if (this.DataId.Equals(parameter.DataId) && (this.SubIndex == parameter.ParamSubIndex)) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares object with another of same class
        /// </summary>
        /// <param name="pObjectCompareDto"></param>
        /// <param name="pCompareDto"></param>
        internal void CompareObject(ObjectCompareDto pObjectCompareDto,
            DeviceParameterMenuConditionDto pCompareDto) {
            pObjectCompareDto.compareEqual = true;

            if (pCompareDto == null) {
                pObjectCompareDto.checkElement(
                    "DataId",
                    DataId,
                    null
                );
                pObjectCompareDto.checkElement(
                    "SubIndex",
                    SubIndex,
                    null
                );
                pObjectCompareDto.checkElement(
                    "Value",
                    Value,
                    null
                );
                pObjectCompareDto.checkElement(
                    "MenuId",
                    MenuId,
                    null
                );
                return;
            }

            pObjectCompareDto.checkElement(
                "DataId",
                DataId,
                pCompareDto.DataId
            );
            pObjectCompareDto.checkElement(
                "SubIndex",
                SubIndex,
                pCompareDto.SubIndex
            );
            pObjectCompareDto.checkElement(
                "Value",
                Value,
                pCompareDto.Value
            );
            pObjectCompareDto.checkElement(
                "MenuId",
                MenuId,
                pCompareDto.MenuId
            );
        }


    }

}

/*
 * Holds one named value, or a lower and upper bound when valueType is ValueRange, all kept as
 * strings.
 */
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddServices
{
    internal class SingleValueDto
    {
        public enum ValueType { Value, ValueRange };
        public String name { get; set; }
        public ValueType valueType { get; set; }
        public String value { get; set; }
        public String valueLower { get; set; }
        public String valueUpper { get; set; }
        /// <summary>
        /// Can only be set through the constructor and may be null.
        /// </summary>
        public int? subIndex { get; private set; }

        public SingleValueDto(int? subIndex)
        {
            this.subIndex = subIndex;
        }
    }
}

/*
 * Holds one process data item: its data type, bit position, scaling by gradient and offset, unit,
 * display format, value ranges and transmission direction. Each value range decides for itself
 * whether it fits this item, and that decision sorts the ranges into a valid list and an invalid
 * list. convertValueRangeToOutputFormat rescales a range into output units by multiplying by
 * Gradient and then adding Offset. getDefaultValueRange builds a range from the data type name and
 * BitLength using the data type helper classes, and SetValueToDefault fills Value from the first
 * stored range. Clone is shallow, so a clone shares the ValueRanges list with its source.
 */
using Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{

    /// <summary>
    /// Sind diese Werte im ProcessDataOut/In enthalten, so können diese verändert werden.
    /// Eine Prüfung der Ausgabe anhands eines gültigen Wertebereiches ist vorhanden
    /// </summary>
    public class DeviceProcessItemDto : ICloneable
    {
        public enum TransmissionType { outgoing, incoming };

        public string DataType { get; set; }

        public int? Subindex { get; set; }

        public int? BitOffset { get; set; }

        /// <summary>
        /// Not nullable, unlike BitOffset; getDefaultValueRange passes it to the IntegerT and
        /// UIntegerT helpers to size their ranges.
        /// </summary>
        public int BitLength { get; set; }

        public string Name { get; set; }

        public string TranslatedName { get; set; }

        public string Description { get; set; }

        public string TranslatedDescription { get; set; }

        public string DataId { get; set; }

        /// <summary>
        /// Kept as text; SetValueToDefault writes "false", an integer string, an invariant-culture
        /// double or "0" into it.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// used for output calculation of process data
        /// </summary>
        public double? Gradient { get; set; }

        /// <summary>
        /// used for output calculation of process data
        /// </summary>
        public double? Offset { get; set; }

        public string Unit { get; set; }

        public string UnitCode { get; set; }

        public string DisplayFormat { get; set; }

        /// <summary>
        /// Every constructor starts this as an empty list; getValidValueRanges and
        /// getInvalidValueRanges also accept null here and then return an empty list.
        /// </summary>
        public List<DeviceProcessItemsValueRangeDto> ValueRanges { get; set; }

        public TransmissionType ProcessTransmissionType { get; set; }

        public DeviceProcessItemDto() 
        {
            ValueRanges = new List<DeviceProcessItemsValueRangeDto>();
        }

        /// <summary>
        /// Leaves TranslatedName and TranslatedDescription null because it has no parameters for
        /// them.
        /// </summary>
        [Obsolete]
        public DeviceProcessItemDto ( string dataType, int? subindex, int? bitOffset, int bitLength, string name, string description, String dataId, double? gradient, double? offset, String unit, String displayFormat, string unitCode )
        {
            DataType = dataType;
            Subindex = subindex;
            BitOffset = bitOffset;
            BitLength = bitLength;
            Name = name;
            Description = description;
            DataId = dataId;
            this.Gradient = gradient;
            this.Offset = offset;
            this.Unit = unit;
            this.UnitCode = unitCode;
            this.DisplayFormat = displayFormat;

            this.ValueRanges = new List<DeviceProcessItemsValueRangeDto> ();
        }

        public DeviceProcessItemDto ( string dataType, int? subindex, int? bitOffset, int bitLength, string name, string translatedName, string description, string translatedDescription, String dataId, double? gradient, double? offset, String unit, String displayFormat, string unitCode )
        {
            DataType = dataType;
            Subindex = subindex;
            BitOffset = bitOffset;
            BitLength = bitLength;
            Name = name;
            TranslatedName = translatedName;
            Description = description;
            TranslatedDescription = translatedDescription;
            DataId = dataId;
            this.Gradient = gradient;
            this.Offset = offset;
            this.Unit = unit;
            this.UnitCode = unitCode;
            this.DisplayFormat = displayFormat;

            this.ValueRanges = new List<DeviceProcessItemsValueRangeDto> ();
        }

        /// <summary>
        /// Matches only if Gradient, Offset, UnitCode and DisplayFormat each agree: both null, or
        /// both set and equal. For example, an item with Gradient 0.1 and a rule without a gradient
        /// fails. Two null gradients pass on to the Offset check. Doubles are compared exactly, so
        /// 0.1 against 0.1000001 fails.
        /// </summary>
        public bool isAppropiateToConversationRule ( DeviceParameterConversationRuleDto conversationRule )
        {
            if (this.Gradient != null)
            {
                if (conversationRule.Gradient != null)
                {
                    if (this.Gradient != conversationRule.Gradient)
                    {
                        return false;
                    }
                }
            }

            // Catches the case the nested checks above let through, where only one side has a
            // gradient; && binds tighter than ||, so each pair is one-sided null.
            if (this.Gradient != null && conversationRule.Gradient == null || this.Gradient == null && conversationRule.Gradient != null)
            {
                return false;
            }

            if (this.Offset != null)
            {
                if (conversationRule.Offset != null)
                {
                    if (this.Offset != conversationRule.Offset)
                    {
                        return false;
                    }
                }
            }

            if (this.Offset != null && conversationRule.Offset == null || this.Offset == null && conversationRule.Offset != null)
            {
                return false;
            }

            // Ordinal, case-sensitive comparison, so "mm" and "MM" do not match.
            if (this.UnitCode != null && conversationRule.UnitCode != null)
            {
                if (!this.UnitCode.Equals ( conversationRule.UnitCode ))
                {
                    return false;
                }
            }

            if (this.UnitCode != null && conversationRule.UnitCode == null || this.UnitCode == null && conversationRule.UnitCode != null)
            {
                return false;
            }

            if (this.DisplayFormat != null && conversationRule.DisplayFormat != null)
            {
                if (!this.DisplayFormat.Equals ( conversationRule.DisplayFormat ))
                {
                    return false;
                }
            }

            if (this.DisplayFormat != null && conversationRule.DisplayFormat == null || this.DisplayFormat == null && conversationRule.DisplayFormat != null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps the original order; getInvalidValueRanges applies the negated test to the same
        /// list, so the two results together always hold every range exactly once.
        /// </summary>
        public List<DeviceProcessItemsValueRangeDto> getValidValueRanges ()
        {
            List<DeviceProcessItemsValueRangeDto> result = new List<DeviceProcessItemsValueRangeDto> ();

            if (this.ValueRanges == null)
            {
                return result;
            }

            foreach (DeviceProcessItemsValueRangeDto item in this.ValueRanges)
            {
                if (item.isValidValueRange ( this ))
                {
                    result.Add ( item );
                }
            }

            return result;
        }

        /// <summary>
        /// gibt alle unzulässigen Element einer Auswahlliste zurück. Anhand dieser Liste kann im UI eine Fehleranzeige der Auswahlliste dargestellt werden
        /// </summary>
        /// <returns></returns>
        public List<DeviceProcessItemsValueRangeDto> getInvalidValueRanges ()
        {
            List<DeviceProcessItemsValueRangeDto> result = new List<DeviceProcessItemsValueRangeDto> ();

            if (this.ValueRanges == null)
            {
                return result;
            }

            foreach (DeviceProcessItemsValueRangeDto item in this.ValueRanges)
            {
                if (!item.isValidValueRange ( this ))
                {
                    result.Add ( item );
                }
            }

            return result;
        }

        /// <summary>
        /// Rechnet den Gültigkeitsbereichwert vor des Parameters durch den Gradient und Offset des Parameters in die Ausgabe um
        /// </summary>
        /// <param name="valueRangeUnformatted"></param>
        public DeviceProcessItemsValueRangeDto convertValueRangeToOutputFormat ( DeviceProcessItemsValueRangeDto valueRangeUnformatted )
        {
            // Works on a shallow copy so the caller's range keeps its Min and Max. The item's
            // Gradient is applied first and its Offset second. Example: Min 0, Max 1000, Gradient
            // 0.1, Offset -40 gives Min -40 and Max 60. A null Gradient acts like 1 and a null
            // Offset like 0.
            DeviceProcessItemsValueRangeDto valueRange = valueRangeUnformatted.ShallowCopy ();
            if (this.Gradient != null)
            {
                valueRange.Min = valueRange.Min * (double)Gradient;
                valueRange.Max = valueRange.Max * (double)Gradient;
            }

            if (this.Offset != null)
            {
                valueRange.Min = valueRange.Min + (double)this.Offset;
                valueRange.Max = valueRange.Max + (double)this.Offset;
            }

            return valueRange;
        }

        public bool isDataTypeBoolean ()
        {
            if (string.IsNullOrEmpty ( this.DataType ))
            {
                return false;
            }

            // Exact, case-sensitive match; a null or empty DataType is never boolean.
            return this.DataType.Equals ( "BooleanT" );
        }

        public static bool isDataTypeString ( string dataType )
        {
            if (string.IsNullOrEmpty ( dataType ))
            {
                return false;
            }

            // Both plain strings and octet strings count as string types.
            return dataType.Equals ( "StringT" ) || dataType.Equals ( "OctetStringT" );
        }

        public bool isDataTypeString ()
        {
            return isDataTypeString ( this.DataType );
        }

        /// <summary>
        /// An overload rather than an override of object.Equals, so only callers typed as
        /// DeviceProcessItemDto reach it. TranslatedName, Description, TranslatedDescription, Unit,
        /// Value and ProcessTransmissionType are not compared. Nullable fields are equal when both
        /// are null. Any exception, such as one from a null argument, yields false.
        /// </summary>
        public bool Equals ( DeviceProcessItemDto obj )
        {
            try
            {
                bool isEqual = (String.Equals ( this.DataType, obj.DataType ) && this.Subindex == obj.Subindex &&
                                    this.BitOffset == obj.BitOffset && this.BitLength == obj.BitLength && String.Equals ( this.Name, obj.Name ) &&
                                    String.Equals ( this.DataId, obj.DataId ) && this.Gradient == obj.Gradient && this.Offset == obj.Offset &&
                                    String.Equals ( this.UnitCode, obj.UnitCode ) && String.Equals ( this.DisplayFormat, obj.DisplayFormat ));

                if (!isEqual)
                {
                    return isEqual;
                }

                // Ranges are compared pairwise by position, so the same ranges in a different
                // order make the items unequal.
                if (this.ValueRanges.Count != obj.ValueRanges.Count)
                {
                    return false;
                }

                int i = 0;
                foreach (DeviceProcessItemsValueRangeDto item in this.ValueRanges)
                {
                    try
                    {
                        if (!item.Equals ( obj.ValueRanges[i] ))
                        {
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                    i++;
                }

                return isEqual;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Value range for tables / porcess item logging
        /// </summary>
        /// <returns></returns>
        public DeviceProcessItemsValueRangeDto getDefaultValueRange ()
        {
            // Null is returned for a missing type, for BooleanT and for any type not listed below,
            // such as the string types. For those types the caller gets no range.
            if (String.IsNullOrEmpty ( this.DataType ))
            {
                return null;
            }

            if (this.DataType.Equals ( "BooleanT" ))
            {
                return null;
            }

            if (this.DataType.Equals ( "Float32T" ))
            {
                return new DeviceProcessItemsValueRangeDto ()
                {
                    Max = (double)new DataTypeFloat32T ().GetMaxValidValue ().Value, 
                    Min = (double)new DataTypeFloat32T ().GetMinValidValue ().Value
                };
            }

            if (this.DataType.Equals ( "IntegerT" ))
            {
                // Integer limits depend on the bit width, so BitLength is passed to the helper;
                // Float32T, TimeT and TimeSpanT helpers take no width.
                return new DeviceProcessItemsValueRangeDto ()
                {
                    Max = (double)new DataTypeIntegerT ( this.BitLength ).GetMaxValidValue ().Value,
                    Min = (double)new DataTypeIntegerT ( this.BitLength ).GetMinValidValue ().Value
                };
            }

            if (this.DataType.Equals ( "UIntegerT" ))
            {
                return new DeviceProcessItemsValueRangeDto ()
                {
                    Max = (double)new DataTypeUIntegerT ( this.BitLength ).GetMaxValidValue ().Value,
                    Min = (double)new DataTypeUIntegerT ( this.BitLength ).GetMinValidValue ().Value
                };
            }

            if (this.DataType.Equals ( "TimeT" ))
            {
                return new DeviceProcessItemsValueRangeDto ()
                {
                    Max = (double)new DataTypeTimeT ().GetMaxValidValue ().Value,
                    Min = (double)new DataTypeTimeT ().GetMinValidValue ().Value
                };
            }

            if (this.DataType.Equals ( "TimeSpanT" ))
            {
                return new DeviceProcessItemsValueRangeDto ()
                {
                    Max = (double)new DataTypeTimeSpanT ().GetMaxValidValue ().Value,
                    Min = (double)new DataTypeTimeSpanT ().GetMinValidValue ().Value
                };
            }

            return null;
        }

        /// <summary>
        /// Benötigt hauptsächlich für Hilfecontainer und dynamischer Oberflächenerzeugung
        /// </summary>
        public void SetValueToDefault ()
        {
            // With no ranges the value becomes "0". A BooleanT item with more than one range
            // becomes "false". Every other case, including a boolean with a single range, takes
            // the first range's Min.
            if (ValueRanges.Count > 0)
            {
                if (DataType.Equals ( "BooleanT" ) && ValueRanges.Count > 1)
                {
                    this.Value = "false";
                }
                else
                {
                    // Only the first range is used, so the default follows the list order.
                    double minValue = ValueRanges[0].Min;
                    try
                    {
                        // Convert.ToInt32 rounds half to even and throws OverflowException outside
                        // the int range. Min 5.0 gives "5". Min 2.5 rounds to 2, which differs
                        // from 2.5, so the text is "2.5". Min 3e10 overflows, and the catch writes
                        // "30000000000".
                        int intValue = Convert.ToInt32 ( minValue );

                        if (intValue == minValue)
                        {
                            this.Value = intValue.ToString ();
                        }
                        else
                        {
                            // The invariant culture keeps a dot as the decimal separator whatever
                            // the machine's locale is.
                            this.Value = minValue.ToString ( CultureInfo.InvariantCulture );
                        }
                    }
                    catch
                    {
                        this.Value = minValue.ToString ( CultureInfo.InvariantCulture );
                    }
                }
            }
            else
            {
                this.Value = "0";
            }
        }

        public object Clone ()
        {
            // The clone shares the same ValueRanges list, so adding or removing a range through
            // one instance is visible through the other.
            return MemberwiseClone ();
        }
    }

}

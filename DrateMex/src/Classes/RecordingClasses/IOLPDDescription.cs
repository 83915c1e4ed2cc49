
/*
 * Describes one process data field by its data type, bit length, bit offset, name, unit and
 * exponent.
 */
namespace DrateMex.Classes.RecordingClasses
{
    public class IOLPDDescription
    {
        public IOL_Datatype DataType = IOL_Datatype.IntegerT;
        public byte BitLength = 32;
        public byte BitOffset = 0;
        public string Name = "";
        public string Unit = "";
        public sbyte Exponent = 0;

        public IOLPDDescription(IOL_Datatype _DataType, byte _Length, byte _Offset, string _Name, string _Unit, sbyte _Exponent)
        {
            this.DataType = _DataType;
            this.BitLength = _Length;
            this.BitOffset = _Offset;
            this.Name = _Name;
            this.Unit = _Unit;
            this.Exponent = _Exponent;
        }

        /// <summary>
        /// Keeps the field defaults: a 32-bit integer at offset 0 with empty name and unit and
        /// exponent 0.
        /// </summary>
        public IOLPDDescription()
        {

        }
    }
}

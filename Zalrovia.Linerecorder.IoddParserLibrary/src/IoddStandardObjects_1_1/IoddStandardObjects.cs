using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

// IODD object model of the schema namespace http://www.io-link.com/IODD/2010/10, written for XmlSerializer: the element and
// attribute names of the published IODD schema, only the types and members this library reads.
namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1
{
    // Common IODD schema types (datatypes, values, texts) of this schema namespace: only the members the library reads.

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class TextRefT {
        [XmlAttribute] public string textId { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class DocumentInfoT {
        [XmlAttribute] public string version { get; set; }
        [XmlAttribute(DataType = "date")] public DateTime releaseDate { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class TextDefinitionT {
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public string value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class DatatypeRefT {
        [XmlAttribute] public string datatypeId { get; set; }
    }

    [XmlInclude(typeof(BooleanValueT)), XmlInclude(typeof(UIntegerValueT)), XmlInclude(typeof(IntegerValueT)), XmlInclude(typeof(Float32ValueT))]
    [XmlInclude(typeof(UIntegerValueRangeT)), XmlInclude(typeof(IntegerValueRangeT)), XmlInclude(typeof(Float32ValueRangeT))]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public abstract class AbstractValueT {
        public TextRefT Name { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class BooleanValueT : AbstractValueT {
        [XmlAttribute] public bool value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class UIntegerValueT : AbstractValueT {
        [XmlAttribute] public ulong value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class IntegerValueT : AbstractValueT {
        [XmlAttribute] public long value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class Float32ValueT : AbstractValueT {
        [XmlAttribute] public float value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class UIntegerValueRangeT : AbstractValueT {
        [XmlAttribute] public ulong lowerValue { get; set; }
        [XmlAttribute] public ulong upperValue { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class IntegerValueRangeT : AbstractValueT {
        [XmlAttribute] public long lowerValue { get; set; }
        [XmlAttribute] public long upperValue { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class Float32ValueRangeT : AbstractValueT {
        [XmlAttribute] public float lowerValue { get; set; }
        [XmlAttribute] public float upperValue { get; set; }
    }

    [XmlInclude(typeof(BooleanT)), XmlInclude(typeof(UIntegerT)), XmlInclude(typeof(IntegerT)), XmlInclude(typeof(Float32T))]
    [XmlInclude(typeof(StringT)), XmlInclude(typeof(OctetStringT)), XmlInclude(typeof(TimeT)), XmlInclude(typeof(TimeSpanT))]
    [XmlInclude(typeof(RecordT)), XmlInclude(typeof(ArrayT)), XmlInclude(typeof(ProcessDataInUnionT)), XmlInclude(typeof(ProcessDataOutUnionT))]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public abstract class DatatypeT {
        [XmlAttribute] public string id { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class BooleanT : DatatypeT {
        [XmlElement("SingleValue")] public BooleanValueT[] SingleValue { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class UIntegerT : DatatypeT {
        [XmlElement("SingleValue", typeof(UIntegerValueT)), XmlElement("ValueRange", typeof(UIntegerValueRangeT))]
        public AbstractValueT[] Items { get; set; }
        [XmlAttribute] public byte bitLength { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class IntegerT : DatatypeT {
        [XmlElement("SingleValue", typeof(IntegerValueT)), XmlElement("ValueRange", typeof(IntegerValueRangeT))]
        public AbstractValueT[] Items { get; set; }
        [XmlAttribute] public byte bitLength { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class Float32T : DatatypeT {
        [XmlElement("SingleValue", typeof(Float32ValueT)), XmlElement("ValueRange", typeof(Float32ValueRangeT))]
        public AbstractValueT[] Items { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class StringT : DatatypeT {
        [XmlAttribute] public byte fixedLength { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class OctetStringT : DatatypeT {
        [XmlAttribute] public byte fixedLength { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class TimeT : DatatypeT {
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class TimeSpanT : DatatypeT {
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class ProcessDataInUnionT : DatatypeT {
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class ProcessDataOutUnionT : DatatypeT {
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class RecordT : DatatypeT {
        [XmlElement("RecordItem")] public RecordItemT[] RecordItem { get; set; }
        [XmlAttribute] public ushort bitLength { get; set; }
        [XmlAttribute] public bool subindexAccessSupported { get; set; } = true;
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class RecordItemT {
        [XmlElement("SimpleDatatype", typeof(DatatypeT)), XmlElement("DatatypeRef", typeof(DatatypeRefT))]
        public object Item { get; set; }
        public TextRefT Name { get; set; }
        public TextRefT Description { get; set; }
        [XmlAttribute] public byte subindex { get; set; }
        [XmlAttribute] public ushort bitOffset { get; set; }
        [XmlAttribute] public AccessRightsT accessRightRestriction { get; set; }
        [XmlIgnore] public bool accessRightRestrictionSpecified { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class ArrayT : DatatypeT {
        [XmlElement("SimpleDatatype", typeof(DatatypeT)), XmlElement("DatatypeRef", typeof(DatatypeRefT))]
        public object Item { get; set; }
        [XmlAttribute] public byte count { get; set; }
        [XmlAttribute] public bool subindexAccessSupported { get; set; } = true;
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class RecordItemInfoT {
        [XmlAttribute] public byte subindex { get; set; }
        [XmlAttribute] public string defaultValue { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class StdSingleValueRefT {
        [XmlAttribute] public string value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class ErrorTypeT {
        public TextRefT Name { get; set; }
        public TextRefT Description { get; set; }
        [XmlAttribute] public byte code { get; set; }
        [XmlAttribute] public byte additionalCode { get; set; }
    }



    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class LanguageT {
        [XmlElement("Text", typeof(TextDefinitionT)), XmlElement("TextRedefine", typeof(TextDefinitionT))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public TextDefinitionT[] Items { get; set; }
        [XmlElement("ItemsElementName"), XmlIgnore] public ItemsChoiceType[] ItemsElementName { get; set; }
        [XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/XML/1998/namespace")] public string lang { get; set; }
    }

    [XmlRoot("IODDStandardDefinitions", Namespace = "http://www.io-link.com/IODD/2010/10", IsNullable = false)]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class IODDStandardDefinitionsT {
        public DocumentInfoT DocumentInfo { get; set; }
        public DatatypeCollectionT DatatypeCollection { get; set; }
        public VariableCollectionT VariableCollection { get; set; }
        public ErrorTypeCollectionT ErrorTypeCollection { get; set; }
        public EventCollectionT EventCollection { get; set; }
        public ExternalTextCollectionT ExternalTextCollection { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class DatatypeCollectionT {
        [XmlElement("Datatype")] public DatatypeT[] Datatype { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class VariableCollectionT {
        [XmlElement("Variable")] public IODDStandardVariableT[] Variable { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class IODDStandardVariableT {
        [XmlElement("Datatype", typeof(DatatypeT)), XmlElement("DatatypeRef", typeof(DatatypeRefT))]
        public object Item { get; set; }
        [XmlElement("RecordItemInfo")] public RecordItemInfoT[] RecordItemInfo { get; set; }
        public TextRefT Name { get; set; }
        public TextRefT Description { get; set; }
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public AccessRightsT accessRights { get; set; }
        [XmlAttribute] public string defaultValue { get; set; }
        [XmlAttribute] public ushort index { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class ErrorTypeCollectionT {
        [XmlElement("ErrorType")] public ErrorType128T[] ErrorType { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class ErrorType128T : ErrorTypeT {
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class EventCollectionT {
        [XmlElement("Event")] public EventDescT[] Event { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class EventDescT {
        public TextRefT Name { get; set; }
        public TextRefT Description { get; set; }
        [XmlAttribute] public ushort code { get; set; }
        [XmlAttribute] public EventDescTType type { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class ExternalTextCollectionT {
        public LanguageT PrimaryLanguage { get; set; }
        [XmlElement("Language")] public List<LanguageT> Language { get; set; }
    }

    [XmlRoot("ExternalTextDocument", Namespace = "http://www.io-link.com/IODD/2010/10", IsNullable = false)]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class ExternalTextDocumentT {
        public DocumentInfoT DocumentInfo { get; set; }
        public LanguageT Language { get; set; }
    }

    [XmlRoot("IODDStandardUnitDefinitions", Namespace = "http://www.io-link.com/IODD/2010/10", IsNullable = false)]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class IODDStandardUnitDefinitionsT {
        public DocumentInfoT DocumentInfo { get; set; }
        public UnitCollectionT UnitCollection { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class UnitCollectionT {
        [XmlElement("Unit")] public List<UnitCollectionTUnit> Unit { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class UnitCollectionTUnit {
        [XmlAttribute] public string code { get; set; }
        [XmlAttribute] public string abbr { get; set; }
        [XmlAttribute] public string textId { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public class StdDataItemRefTSingleValue {
        public TextRefT Name { get; set; }
        [XmlAttribute] public string value { get; set; }
    }
}

using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

// IODD object model of the schema namespace http://www.io-link.com/IODD/2009/11, written for XmlSerializer: the element and
// attribute names of the published IODD schema, only the types and members this library reads.
namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1
{
    // Common IODD schema types (datatypes, values, texts) of this schema namespace: only the members the library reads.

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class TextRefT {
        [XmlAttribute] public string textId { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class DocumentInfoT {
        [XmlAttribute] public string version { get; set; }
        [XmlAttribute(DataType = "date")] public DateTime releaseDate { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class TextDefinitionT {
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public string value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class DatatypeRefT {
        [XmlAttribute] public string datatypeId { get; set; }
    }

    [XmlInclude(typeof(BooleanValueT)), XmlInclude(typeof(UIntegerValueT)), XmlInclude(typeof(IntegerValueT)), XmlInclude(typeof(Float32ValueT))]
    [XmlInclude(typeof(UIntegerValueRangeT)), XmlInclude(typeof(IntegerValueRangeT)), XmlInclude(typeof(Float32ValueRangeT))]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public abstract class AbstractValueT {
        public TextRefT Name { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class BooleanValueT : AbstractValueT {
        [XmlAttribute] public bool value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class UIntegerValueT : AbstractValueT {
        [XmlAttribute] public ulong value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class IntegerValueT : AbstractValueT {
        [XmlAttribute] public long value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class Float32ValueT : AbstractValueT {
        [XmlAttribute] public float value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class UIntegerValueRangeT : AbstractValueT {
        [XmlAttribute] public ulong lowerValue { get; set; }
        [XmlAttribute] public ulong upperValue { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class IntegerValueRangeT : AbstractValueT {
        [XmlAttribute] public long lowerValue { get; set; }
        [XmlAttribute] public long upperValue { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class Float32ValueRangeT : AbstractValueT {
        [XmlAttribute] public float lowerValue { get; set; }
        [XmlAttribute] public float upperValue { get; set; }
    }

    [XmlInclude(typeof(BooleanT)), XmlInclude(typeof(UIntegerT)), XmlInclude(typeof(IntegerT)), XmlInclude(typeof(Float32T))]
    [XmlInclude(typeof(StringT)), XmlInclude(typeof(OctetStringT)), XmlInclude(typeof(TimeT)), XmlInclude(typeof(TimeSpanT))]
    [XmlInclude(typeof(RecordT)), XmlInclude(typeof(ArrayT)), XmlInclude(typeof(ProcessDataInUnionT)), XmlInclude(typeof(ProcessDataOutUnionT))]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public abstract class DatatypeT {
        [XmlAttribute] public string id { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class BooleanT : DatatypeT {
        [XmlElement("SingleValue")] public BooleanValueT[] SingleValue { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class UIntegerT : DatatypeT {
        [XmlElement("SingleValue", typeof(UIntegerValueT)), XmlElement("ValueRange", typeof(UIntegerValueRangeT))]
        public AbstractValueT[] Items { get; set; }
        [XmlAttribute] public byte bitLength { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class IntegerT : DatatypeT {
        [XmlElement("SingleValue", typeof(IntegerValueT)), XmlElement("ValueRange", typeof(IntegerValueRangeT))]
        public AbstractValueT[] Items { get; set; }
        [XmlAttribute] public byte bitLength { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class Float32T : DatatypeT {
        [XmlElement("SingleValue", typeof(Float32ValueT)), XmlElement("ValueRange", typeof(Float32ValueRangeT))]
        public AbstractValueT[] Items { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class StringT : DatatypeT {
        [XmlAttribute] public byte fixedLength { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class OctetStringT : DatatypeT {
        [XmlAttribute] public byte fixedLength { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class TimeT : DatatypeT {
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class TimeSpanT : DatatypeT {
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ProcessDataInUnionT : DatatypeT {
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ProcessDataOutUnionT : DatatypeT {
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class RecordT : DatatypeT {
        [XmlElement("RecordItem")] public RecordItemT[] RecordItem { get; set; }
        [XmlAttribute] public ushort bitLength { get; set; }
        [XmlAttribute] public bool subindexAccessSupported { get; set; } = true;
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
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

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ArrayT : DatatypeT {
        [XmlElement("SimpleDatatype", typeof(DatatypeT)), XmlElement("DatatypeRef", typeof(DatatypeRefT))]
        public object Item { get; set; }
        [XmlAttribute] public byte count { get; set; }
        [XmlAttribute] public bool subindexAccessSupported { get; set; } = true;
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class RecordItemInfoT {
        [XmlAttribute] public byte subindex { get; set; }
        [XmlAttribute] public string defaultValue { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class StdSingleValueRefT {
        [XmlAttribute] public string value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ErrorTypeT {
        public TextRefT Name { get; set; }
        public TextRefT Description { get; set; }
        [XmlAttribute] public byte code { get; set; }
        [XmlAttribute] public byte additionalCode { get; set; }
    }



    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class LanguageT {
        [XmlElement("Text")] public TextDefinitionT[] Text { get; set; }
        [XmlAttribute(Form = XmlSchemaForm.Qualified, Namespace = "http://www.w3.org/XML/1998/namespace")] public string lang { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public abstract class AbstractVariableT {
        [XmlElement("Datatype", typeof(DatatypeT)), XmlElement("DatatypeRef", typeof(DatatypeRefT))]
        public object Item { get; set; }
        [XmlElement("RecordItemInfo")] public RecordItemInfoT[] RecordItemInfo { get; set; }
        public TextRefT Name { get; set; }
        public TextRefT Description { get; set; }
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public AccessRightsT accessRights { get; set; }
        [XmlAttribute] public string defaultValue { get; set; }
    }

    [XmlRoot("IODevice", Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = false)]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class IODevice {
        public DocumentInfoT DocumentInfo { get; set; }
        public ProfileHeaderT ProfileHeader { get; set; }
        public ProfileBodyT ProfileBody { get; set; }
        public ExternalTextCollectionT ExternalTextCollection { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ProfileHeaderT {
        public string ProfileRevision { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ProfileBodyT {
        public DeviceIdentityT DeviceIdentity { get; set; }
        public DeviceFunctionT DeviceFunction { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class DeviceIdentityT {
        public TextRefT VendorUrl { get; set; }
        public TextRefT DeviceFamily { get; set; }
        public DeviceVariantCollectionT DeviceVariantCollection { get; set; }
        [XmlAttribute] public ushort vendorId { get; set; }
        [XmlAttribute] public string vendorName { get; set; }
        [XmlAttribute] public uint deviceId { get; set; }
        [XmlAttribute] public uint[] additionalDeviceIds { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class DeviceVariantCollectionT {
        [XmlElement("DeviceVariant")] public DeviceVariantT[] DeviceVariant { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class DeviceVariantT {
        public TextRefT ProductName { get; set; }
        public TextRefT ProductText { get; set; }
        [XmlAttribute] public string productId { get; set; }
        [XmlAttribute] public string deviceSymbol { get; set; }
        [XmlAttribute] public string deviceIcon { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class DeviceFunctionT {
        public FeaturesT Features { get; set; }
        public DatatypeCollectionT DatatypeCollection { get; set; }
        public VariableCollectionT VariableCollection { get; set; }
        public ProcessDataCollectionT ProcessDataCollection { get; set; }
        public ErrorTypeCollectionT ErrorTypeCollection { get; set; }
        public EventCollectionT EventCollection { get; set; }
        public UserInterfaceT UserInterface { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class FeaturesT {
        [XmlAttribute] public bool blockParameter { get; set; }
        [XmlAttribute] public bool dataStorage { get; set; }
        [XmlAttribute] public ushort[] profileCharacteristic { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class DatatypeCollectionT {
        [XmlElement("Datatype")] public DatatypeT[] Datatype { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class VariableCollectionT {
        [XmlElement("StdVariableRef")] public StdVariableRefT[] StdVariableRef { get; set; }
        public StdDirectParameterRefT StdDirectParameterRef { get; set; }
        [XmlElement("Variable")] public VariableT[] Variable { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class StdDirectParameterRefT : AbstractVariableT {
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class VariableT : AbstractVariableT {
        [XmlAttribute] public ushort index { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class StdVariableRefT {
        [XmlElement("SingleValue", typeof(StdDataItemRefTSingleValue)), XmlElement("StdSingleValueRef", typeof(StdSingleValueRefT)), XmlElement("StdValueRangeRef", typeof(StdValueRangeRefT))]
        public object[] Items { get; set; }
        [XmlElement("StdRecordItemRef")] public StdVariableRefTStdRecordItemRef[] StdRecordItemRef { get; set; }
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public string defaultValue { get; set; }
        [XmlAttribute] public byte fixedLengthRestriction { get; set; }
        [XmlIgnore] public bool fixedLengthRestrictionSpecified { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class StdDataItemRefTSingleValue {
        public TextRefT Name { get; set; }
        [XmlAttribute] public string value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class StdValueRangeRefT {
        [XmlAttribute] public string lowerValue { get; set; }
        [XmlAttribute] public string upperValue { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class StdVariableRefTStdRecordItemRef {
        [XmlElement("SingleValue", typeof(StdDataItemRefTSingleValue)), XmlElement("StdSingleValueRef", typeof(StdSingleValueRefT)), XmlElement("StdValueRangeRef", typeof(StdValueRangeRefT))]
        public object[] Items { get; set; }
        [XmlAttribute] public byte subindex { get; set; }
        [XmlAttribute] public string defaultValue { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ProcessDataCollectionT {
        [XmlElement("ProcessData")] public ProcessDataT[] ProcessData { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ProcessDataT {
        public ConditionT Condition { get; set; }
        public ProcessDataItemT ProcessDataIn { get; set; }
        public ProcessDataItemT ProcessDataOut { get; set; }
        [XmlAttribute] public string id { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ConditionT {
        [XmlAttribute] public string variableId { get; set; }
        [XmlAttribute] public byte subindex { get; set; }
        [XmlIgnore] public bool subindexSpecified { get; set; }
        [XmlAttribute] public byte value { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ProcessDataItemT {
        [XmlElement("Datatype", typeof(DatatypeT)), XmlElement("DatatypeRef", typeof(DatatypeRefT))]
        public object Item { get; set; }
        public TextRefT Name { get; set; }
        [XmlAttribute] public string id { get; set; }
        [XmlAttribute] public ushort bitLength { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ErrorTypeCollectionT {
        [XmlElement("ErrorType")] public ErrorType129T[] ErrorType { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ErrorType129T : ErrorTypeT {
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class EventCollectionT {
        [XmlElement("Event")] public EventT[] Event { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class EventT {
        public TextRefT Name { get; set; }
        public TextRefT Description { get; set; }
        [XmlAttribute] public ushort code { get; set; }
        [XmlAttribute] public EventTType type { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class UserInterfaceT {
        [XmlArrayItem("ProcessDataRef", IsNullable = false)] public ProcessDataRefT[] ProcessDataRefCollection { get; set; }
        public MenuCollectionT MenuCollection { get; set; }
        public MenuSetT ObserverRoleMenuSet { get; set; }
        public MenuSetT MaintenanceRoleMenuSet { get; set; }
        public MenuSetT SpecialistRoleMenuSet { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ProcessDataRefT {
        [XmlElement("ProcessDataItemInfo", typeof(ProcessDataInfoT)), XmlElement("ProcessDataRecordItemInfo", typeof(ProcessDataRecordItemInfoT))]
        public ProcessDataInfoT[] Items { get; set; }
        [XmlAttribute] public string processDataId { get; set; }
    }

    [XmlInclude(typeof(ProcessDataRecordItemInfoT))]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ProcessDataInfoT {
        [XmlAttribute] public decimal gradient { get; set; }
        [XmlIgnore] public bool gradientSpecified { get; set; }
        [XmlAttribute] public decimal offset { get; set; }
        [XmlIgnore] public bool offsetSpecified { get; set; }
        [XmlAttribute] public string unitCode { get; set; }
        [XmlAttribute] public UIDataItemRefTDisplayFormat displayFormat { get; set; }
        [XmlIgnore] public bool displayFormatSpecified { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ProcessDataRecordItemInfoT : ProcessDataInfoT {
        [XmlAttribute] public byte subindex { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class MenuCollectionT {
        [XmlElement("Menu")] public MenuT[] Menu { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class MenuT {
        public TextRefT Name { get; set; }
        [XmlElement("VariableRef", typeof(UIVariableRefT)), XmlElement("RecordItemRef", typeof(UIRecordItemRefT)), XmlElement("MenuRef", typeof(UIMenuRefT))]
        public object[] Items { get; set; }
        [XmlAttribute] public string id { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class MenuSetT {
        public UIMenuRefSimpleT IdentificationMenu { get; set; }
        public UIMenuRefSimpleT ParameterMenu { get; set; }
        public UIMenuRefSimpleT ObservationMenu { get; set; }
        public UIMenuRefSimpleT DiagnosisMenu { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class UIMenuRefSimpleT {
        [XmlAttribute] public string menuId { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class UIMenuRefT : UIMenuRefSimpleT {
        public ConditionT Condition { get; set; }
    }

    [XmlInclude(typeof(UIVariableRefT)), XmlInclude(typeof(UIRecordItemRefT))]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class UIDataItemRefT {
        [XmlAttribute] public decimal gradient { get; set; }
        [XmlIgnore] public bool gradientSpecified { get; set; }
        [XmlAttribute] public decimal offset { get; set; }
        [XmlIgnore] public bool offsetSpecified { get; set; }
        [XmlAttribute] public string unitCode { get; set; }
        [XmlAttribute] public UIDataItemRefTDisplayFormat displayFormat { get; set; }
        [XmlIgnore] public bool displayFormatSpecified { get; set; }
        [XmlAttribute] public AccessRightsT accessRightRestriction { get; set; }
        [XmlIgnore] public bool accessRightRestrictionSpecified { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class UIVariableRefT : UIDataItemRefT {
        [XmlAttribute] public string variableId { get; set; }
        [XmlAttribute] public string buttonValue { get; set; }
    }

    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class UIRecordItemRefT : UIDataItemRefT {
        [XmlAttribute] public string variableId { get; set; }
        [XmlAttribute] public string buttonValue { get; set; }
        [XmlAttribute] public byte subindex { get; set; }
    }


    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ExternalTextCollectionT {
        public LanguageT PrimaryLanguage { get; set; }
        [XmlElement("Language")] public LanguageT[] Language { get; set; }
    }

    [XmlRoot("ExternalTextDocument", Namespace = "http://www.io-link.com/IODD/2009/11", IsNullable = false)]
    [XmlType(Namespace = "http://www.io-link.com/IODD/2009/11")]
    public class ExternalTextDocumentT {
        public DocumentInfoT DocumentInfo { get; set; }
        public LanguageT Language { get; set; }
    }
}

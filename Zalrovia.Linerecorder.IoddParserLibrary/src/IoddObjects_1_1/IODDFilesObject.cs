using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public enum AccessRightsT
    {

        /// <remarks/>
        ro,

        /// <remarks/>
        rw,

        /// <remarks/>
        wo,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2010/10")]
    public enum EventDescTType
    {

        /// <remarks/>
        Notification,

        /// <remarks/>
        Warning,

        /// <remarks/>
        Error,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2010/10")]
    public enum IOLinkCommNetworkProfileTCompatibleWith
    {

        /// <remarks/>
        [XmlEnumAttribute("V1.0")]
        V10,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2010/10")]
    public enum IOLinkPhysicalLayerTBitrate
    {

        /// <remarks/>
        COM1,

        /// <remarks/>
        COM2,

        /// <remarks/>
        COM3,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", IncludeInSchema = false)]
    public enum ItemsChoiceType
    {

        /// <remarks/>
        Text,

        /// <remarks/>
        TextRedefine,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2010/10")]
    public enum ProfileHeaderTProfileClassID
    {

        /// <remarks/>
        Device,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2010/10")]
    public enum ProfileHeaderTProfileIdentification
    {

        /// <remarks/>
        [XmlEnumAttribute("IO Device Profile")]
        IODeviceProfile,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2010/10")]
    public enum ProfileHeaderTProfileName
    {

        /// <remarks/>
        [XmlEnumAttribute("Device Profile for IO Devices")]
        DeviceProfileforIODevices,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2010/10")]
    public enum ProfileHeaderTProfileRevision
    {

        /// <remarks/>
        [XmlEnumAttribute("1.1")]
        Item11,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2010/10")]
    public enum ProfileHeaderTProfileSource
    {

        /// <remarks/>
        [XmlEnumAttribute("IO-Link Consortium")]
        IOLinkConsortium,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public enum WireColorT
    {

        /// <remarks/>
        BK,

        /// <remarks/>
        BN,

        /// <remarks/>
        RD,

        /// <remarks/>
        OG,

        /// <remarks/>
        YE,

        /// <remarks/>
        GN,

        /// <remarks/>
        BU,

        /// <remarks/>
        VT,

        /// <remarks/>
        GY,

        /// <remarks/>
        WH,

        /// <remarks/>
        PK,

        /// <remarks/>
        GD,

        /// <remarks/>
        TQ,

        /// <remarks/>
        SR,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public enum WireFunctionT
    {

        /// <remarks/>
        NC,

        /// <remarks/>
        [XmlEnumAttribute("L+")]
        L,

        /// <remarks/>
        [XmlEnumAttribute("L-")]
        L1,

        /// <remarks/>
        P24,

        /// <remarks/>
        N24,

        /// <remarks/>
        Other,

        /// <remarks/>
        [XmlEnumAttribute("C/Q")]
        CQ,
    }
}

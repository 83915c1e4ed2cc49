using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2009/11")]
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
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2009/11")]
    public enum EventTMode
    {

        /// <remarks/>
        SingleShot,

        /// <remarks/>
        AppearDisappear,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2009/11")]
    public enum EventTType
    {

        /// <remarks/>
        Error,

        /// <remarks/>
        Message,

        /// <remarks/>
        Warning,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2009/11")]
    public enum IOLinkInterfaceTBaudrate
    {

        /// <remarks/>
        COM1,

        /// <remarks/>
        COM2,

        /// <remarks/>
        COM3,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2009/11")]
    public enum ProfileHeaderTProfileClassID
    {

        /// <remarks/>
        Device,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2009/11")]
    public enum ProfileHeaderTProfileIdentification
    {

        /// <remarks/>
        [XmlEnumAttribute("IO-Link Device Profile")]
        IOLinkDeviceProfile,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2009/11")]
    public enum ProfileHeaderTProfileName
    {

        /// <remarks/>
        [XmlEnumAttribute("Device Profile for IO-Link Devices")]
        DeviceProfileforIOLinkDevices,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2009/11")]
    public enum ProfileHeaderTProfileSource
    {

        /// <remarks/>
        [XmlEnumAttribute("IO-Link Consortium")]
        IOLinkConsortium,
    }

    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://www.io-link.com/IODD/2009/11")]
    public enum UIDataItemRefTDisplayFormat
    {

        /// <remarks/>
        Bin,

        /// <remarks/>
        Dec,

        /// <remarks/>
        Hex,

        /// <remarks/>
        Button,

        /// <remarks/>
        Event,

        /// <remarks/>
        MasterCycleTime,

        /// <remarks/>
        MinCycleTime,
    }
}

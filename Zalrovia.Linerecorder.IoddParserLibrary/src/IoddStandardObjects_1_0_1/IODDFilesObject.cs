using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_0_1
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

using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddStandardObjects_1_1
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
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
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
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
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10", IncludeInSchema = false)]
    public enum ItemsChoiceType
    {

        /// <remarks/>
        Text,

        /// <remarks/>
        TextRedefine,
    }
}

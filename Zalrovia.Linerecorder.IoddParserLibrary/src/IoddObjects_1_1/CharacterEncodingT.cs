using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2010/10")]
    public enum CharacterEncodingT
    {

        /// <remarks/>
        [XmlEnumAttribute("UTF-8")]
        UTF8,

        /// <remarks/>
        [XmlEnumAttribute("US-ASCII")]
        USASCII,
    }
}

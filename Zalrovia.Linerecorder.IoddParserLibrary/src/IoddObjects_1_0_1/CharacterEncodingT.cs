using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_0_1
{
    /// <remarks/>
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [XmlTypeAttribute(Namespace = "http://www.io-link.com/IODD/2009/11")]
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

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddObjects_1_1 {
    #pragma warning disable 1591
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.18020")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.io-link.com/IODD/2010/10")]
    [System.Xml.Serialization.XmlRootAttribute("ExternalTextDocument", Namespace="http://www.io-link.com/IODD/2010/10", IsNullable=false)]
    public class ExternalTextDocumentT {
        
        private DocumentInfoT documentInfoField;
        
        private LanguageT languageField;
        
        private StampT stampField;
        
        public DocumentInfoT DocumentInfo {
            get {
                return this.documentInfoField;
            }
            set {
                this.documentInfoField = value;
            }
        }
        
        public LanguageT Language {
            get {
                return this.languageField;
            }
            set {
                this.languageField = value;
            }
        }
        
        public StampT Stamp {
            get {
                return this.stampField;
            }
            set {
                this.stampField = value;
            }
        }
    }
    #pragma warning restore 1591
}

/*
 * Holds the file names of the standard IODD definition files and decides what kind a file is by
 * running XPath queries on it through XpathParsing.
 */
using System;
using System.IO;

namespace Zalrovia.Linerecorder.IoddParserLibrary.IoddParserComponents {

    class IoddStandardDefinition {

        public const String FILENAME_STANDARD_UNIT_1_0 = "IODD-StandardUnitDefinitions1.0.1.xml";
        public const String FILENAME_STANDARD_UNIT_1_1 = "IODD-StandardUnitDefinitions1.1.xml";
        public const String FILENAME_STANDARD_IODD_1_0 = "IODD-StandardDefinitions1.0.1.xml";
        public const String FILENAME_STANDARD_IODD_1_1 = "IODD-StandardDefinitions1.1.xml";

        private IoddStandardDefinition() {
        }

        /// <summary>
        /// True when at least one Unit exists under the unit collection root. The file is loaded
        /// and parsed again on each call.
        /// </summary>
        public static bool isUnitFile(FileInfo file) {
            return XpathParsing.getFirstElement(file, "/none:IODDStandardUnitDefinitions/none:UnitCollection/none:Unit") != null ? true : false;
        }

        /// <summary>
        /// True when the document's root element is IODDStandardDefinitions in the namespace bound
        /// to the "none" prefix.
        /// </summary>
        public static bool isStandardDefinitionFile(FileInfo file) {
            return XpathParsing.getFirstElement(file, "/none:IODDStandardDefinitions") != null ? true : false;
        }

    }
    
}

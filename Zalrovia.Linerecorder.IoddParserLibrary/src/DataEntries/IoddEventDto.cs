/*
 * Describes one device event by its numeric code and type, with a name and a description each held
 * as a text id plus translated text. It is marked Serializable, so its public fields carry the
 * data.
 */
using System;

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    [Serializable()]
    public class IoddEventDto
    {
        public int EventCode;

        public string Type;

        public string NameTextId;

        public string NameTranslated;

        public string DescriptionTextId;

        public string DescriptionTranslated;


        public IoddEventDto()
        {
            
        }

        public IoddEventDto(int eventCode, string type, string nameTextId, string nameTranslated, string descriptionTextId, string descriptionTranslated)
        {
            this.EventCode = eventCode;
            this.Type = type;
            
            this.NameTextId = nameTextId;
            this.NameTranslated = nameTranslated;
            
            this.DescriptionTextId = descriptionTextId;
            this.DescriptionTranslated = descriptionTranslated;
        }
    }
}

namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    public class IoddFileInfoDto
    {
        public string IoddFileName { get; set; }
    }
}

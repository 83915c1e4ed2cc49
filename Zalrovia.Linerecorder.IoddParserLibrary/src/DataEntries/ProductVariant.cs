namespace Zalrovia.Linerecorder.IoddParserLibrary.DataEntries
{
    public class ProductVariant
    {
        public string ProductId { get; set; }

        public string ProductName { get; set; }
    }
}

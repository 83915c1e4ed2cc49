/*
 * Holds one block's index together with its ASCII and hexadecimal text forms.
 */
namespace DrateMex.Models
{
    public class BlockViewModel
    {
        public int BlockIndex { get; set; }
        public string BlockASCII { get; set; }
        public string BlockHex { get; set; }
    }
}

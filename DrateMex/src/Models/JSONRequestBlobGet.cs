/*
 * Carries an unsigned length and a floating-point position as settable properties.
 */
namespace DrateMex.Models
{
    public class JSONRequestBlobGet
    {
        public uint length { get; set; }
        public double pos { get; set; }
    }
}

/*
 * Unit systems a sensor board shows its values in.
 */
namespace DrateMex.Base.MSADC
{
    public enum BoardSystemUnits
    {
        Metric,
        Imperial
    }
}

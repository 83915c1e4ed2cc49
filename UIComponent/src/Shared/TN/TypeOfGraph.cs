/*
 * Three graph kinds as an enum, numbered zero to two in order.
 */
namespace UIComponent.Shared.TN
{
    public enum TypeOfGraph
    {
        AEPASP,
        HNO,
        FNO
    }
}

namespace UIComponent.Shared
{
    /// <summary>
    /// The arc a "V_SSCn-Param" key selects (zennetraUtility.GetCurrentSelectedArc); Normal is none.
    /// </summary>
    public enum Circumference
    {
        Normal = 0,
        CsseId1 = 1,
        CsseId2 = 2,
        CsseId3 = 3
    }
}

namespace DrateMex.PageModels.MultiAdapter
{
    /// <summary>
    /// Places in the navigation stack that NavigateToSpecificPage goes back to.
    /// </summary>
    public enum Nodes
    {
        MasterOverViewNodeId = 2,
        CockpitNodeId = 3
    }
}

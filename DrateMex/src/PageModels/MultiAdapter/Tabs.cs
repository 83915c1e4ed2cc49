namespace DrateMex.PageModels.MultiAdapter
{
    /// <summary>
    /// The adapter list's place in the navigation stack (NavigateToSpecificPage).
    /// </summary>
    public enum Tabs
    {
        ADTab = 1
    }
}

namespace UIComponent.Shared
{
    /// <summary>
    /// The valve arcs of the pie chart, stored as PieDataModel.AngleId; SSC1..3 select them (Circumference).
    /// </summary>
    public enum PieChartType
    {
        Open = 1,
        Close = 2,
        Seat = 3
    }
}

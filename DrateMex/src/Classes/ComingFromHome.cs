namespace DrateMex.Classes
{
	/// <summary>
	/// When plug updated from BT page, Flyout page opens with Cockpit Page as Detail page.
	///	We have to get back button over here.
	/// So that this class would help to achieve that.
	/// </summary>
	public class ComingFromHome
	{
		public bool Flag { get; set; }
		public ComingFromHome()
		{
		}
	}
}

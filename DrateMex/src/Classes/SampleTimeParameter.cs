
namespace DrateMex.Classes
{
	/// <summary>
	/// Class for Sample Time values.
	/// </summary>
	internal class SampleTimeParameter
	{
		public int SampleTimeValue { get; private set; }
		public SampleTimeEnum SampleTimeUnit { get; private set; }

		/// <summary>
		/// Constructor 
		/// </summary>
		internal SampleTimeParameter(int sampleTimeValue, SampleTimeEnum sampleTimeEnum)
		{
			this.SampleTimeValue = sampleTimeValue;
			this.SampleTimeUnit = sampleTimeEnum;
		}
	}
}

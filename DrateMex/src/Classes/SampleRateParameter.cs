namespace DrateMex.Classes
{
	/// <summary>
	/// Class for Sample Rate values. For example, Value: 1, Unit: Hz
	/// </summary>
	internal class SampleRateParameter
	{
		public int SampleRateValue { get; private set; }
		public SampleRateEnum SampleRateUnit { get; private set; }

		/// <summary>
		/// Constructor 
		/// </summary>
		internal SampleRateParameter(int sampleRateValue, SampleRateEnum sampleRateEnum)
		{
			this.SampleRateValue = sampleRateValue;
			this.SampleRateUnit = sampleRateEnum;
		}
	}
}

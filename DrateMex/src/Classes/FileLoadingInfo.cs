/*
 * Carries a progress percentage and a message; a null percentage leaves ProgressPercentage at its
 * default of 0.
 */
namespace DrateMex.Classes
{
	internal class FileLoadingInfo
	{
		internal int ProgressPercentage { get; }
		internal string ProgressMessage { get; }

		internal FileLoadingInfo(int? progressPercentage, string progressMessage)
		{
			if (progressPercentage.HasValue)
			{
				ProgressPercentage = progressPercentage.Value;
			}
			ProgressMessage = progressMessage;
		}
	}
}

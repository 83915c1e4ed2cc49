/*
 * A platform hook that returns the folder path for SQLite storage.
 */
namespace DrateMex.Interfaces
{
	public interface ISqlite
	{
		string GetFolderPath();
	}
}

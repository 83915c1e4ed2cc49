/*
 * Exposes the app's package name and version name as read-only strings.
 */
namespace DrateMex.Interfaces
{
    public interface IPackageName
    {
        string PackageName { get; }

        string VersionName { get; }
    }
}

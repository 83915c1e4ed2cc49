/*
 * A debug logging hook that writes a message under a tag.
 */
namespace DrateMex.Interfaces
{
    public interface ILogger
    {
        void LogDebug(string tag, string message);
    }
}

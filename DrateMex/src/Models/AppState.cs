/*
 * Same members and values as Classes.AppState, but a distinct type, so converting needs a cast.
 */
namespace DrateMex.Models
{
    public enum AppState
    {
        Unknown = 0,
        NotAvailable = 1,
        Running = 2,
        NotRunning = 3
    }
}

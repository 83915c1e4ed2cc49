/*
 * Asks the platform to turn on GPS location and returns the outcome as a bool.
 */
using System.Threading.Tasks;

namespace DrateMex.Interfaces
{
    public interface ILocationService
    {
        Task<bool> EnableGPSLocation();
    }
}

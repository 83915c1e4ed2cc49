using System.Threading.Tasks;
using DrateMex.Interfaces;

namespace DrateMex.Platform
{
    /// <summary>
    /// Location on this machine needs no switching on: the request always succeeds.
    /// </summary>
    public class LocationService : ILocationService
    {
        public Task<bool> EnableGPSLocation()
        {
            return Task.FromResult(true);
        }
    }
}

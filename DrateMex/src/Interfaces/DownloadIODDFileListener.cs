/*
 * An asynchronous callback asked to fetch a missing IODD file, which answers with a bool.
 */
using System.Threading.Tasks;

namespace DrateMex.Interfaces
{
    public interface DownloadIODDFileListener
    {
        Task<bool> DownloadMissingIODDFile();
    }
}

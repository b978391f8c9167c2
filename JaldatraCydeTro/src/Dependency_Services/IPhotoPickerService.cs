/*
 * Contract for a platform service that returns a picked image as a stream.
 */
using System.Threading.Tasks;

namespace Jaldatra.CydeTro.Dependency_Services
{
    public interface IPhotoPickerService
    {
        Task<System.IO.Stream> GetImageStreamAsync();
    }
}

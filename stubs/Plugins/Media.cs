// Stand-in for Plugin.Media: the camera. Taking a photo asks on the console for the file of the
// picture; an empty answer is a cancelled capture (null).
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
    }

    public class MediaFile
    {
        readonly string path;

        public MediaFile(string path) { this.path = path; }

        public Stream GetStream() => File.OpenRead(path);
    }

    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Camera();

        class Camera : IMedia
        {
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                string path = DevicePrompt.AskPicture("camera");
                return Task.FromResult(path == null ? null : new MediaFile(path));
            }
        }
    }
}

// Stand-in for the Xam.Plugin.Media package: the device's camera and gallery. Both hand back the
// picture file named by the SELRIVIO_PHOTO environment variable; without one the user cancelled.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class MediaFile
    {
        readonly string path;

        public MediaFile(string path)
        {
            this.path = path;
        }

        public Stream GetStream()
        {
            return File.OpenRead(path);
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }
        Task<MediaFile> PickPhotoAsync();
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new DeviceMedia();

        class DeviceMedia : IMedia
        {
            public bool IsCameraAvailable => true;
            public bool IsTakePhotoSupported => true;
            public bool IsPickPhotoSupported => true;

            public Task<MediaFile> PickPhotoAsync()
            {
                var path = Environment.GetEnvironmentVariable("SELRIVIO_PHOTO");
                return Task.FromResult(string.IsNullOrEmpty(path) ? null : new MediaFile(path));
            }

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                // The options are ignored and no camera opens, so this returns the picked file,
                // while the plugin saves a new photo under the given directory and name.
                return PickPhotoAsync();
            }
        }
    }
}

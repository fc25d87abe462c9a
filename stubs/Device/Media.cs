// Stands in for Plugin.Media (Xam.Plugin.Media): the photo picker picks the first file of the stand-in
// phone's gallery (DeviceState.Gallery), or nothing (null) when the gallery is empty.
using System.IO;
using System.Threading.Tasks;
using GroupDiscount.Stubs;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        public MediaFile(string path) => Path = path;
        public string Path { get; }
        /// <summary>A new read stream over the picked file on each call.</summary>
        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        Task<MediaFile> PickPhotoAsync();
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Implementation();

        sealed class Implementation : IMedia
        {
            public Task<bool> Initialize() => Task.FromResult(true);

            public Task<MediaFile> PickPhotoAsync()
            {
                lock (DeviceState.Gallery)
                    return Task.FromResult(DeviceState.Gallery.Count == 0 ? null : new MediaFile(DeviceState.Gallery[0]));
            }
        }
    }
}

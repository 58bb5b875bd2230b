// Stand-in for Plugin.Media.Abstractions: the camera's interface (IMedia), the options of a photo
// (StoreCameraMediaOptions, PhotoSize) and the photo taken (MediaFile).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        /// <summary>Takes a photo and stores it; null when no photo was taken.</summary>
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }

    public enum PhotoSize
    {
        Full,
        MaxWidthHeight,
    }

    public class StoreCameraMediaOptions
    {
        /// <summary>Folder under the app's Pictures folder; must be relative.</summary>
        public string Directory { get; set; }

        /// <summary>File name; when it is taken, _1, _2... is added before the extension.</summary>
        public string Name { get; set; }

        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;

        /// <summary>With PhotoSize.MaxWidthHeight, the longest side of the stored photo.</summary>
        public int? MaxWidthHeight { get; set; }

        /// <summary>JPEG quality, 0 to 100.</summary>
        public int CompressionQuality { get; set; } = 100;

        public bool SaveToAlbum { get; set; }
    }

    /// <summary>A stored photo; the caller disposes it.</summary>
    public sealed class MediaFile : IDisposable
    {
        bool disposed;

        internal MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        /// <summary>A new read stream on the photo, which stays usable after Dispose.</summary>
        public Stream GetStream()
        {
            if (disposed)
                throw new ObjectDisposedException(nameof(MediaFile));
            return new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}

// Stand-in for Plugin.Media's CrossMedia and its Android camera. The phone has no camera
// picture to give, so a photo is the blank placeholder shipped in this assembly (blank.jpg, a
// 64x64 white JPEG), stored where the real plugin stores it: <external files>/Pictures/
// <Directory>/<Name>. The placeholder is smaller than any MaxWidthHeight, so it needs no resizing.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        static readonly Lazy<IMedia> current = new Lazy<IMedia>(() => new MediaImplementation());

        public static IMedia Current => current.Value;
    }

    internal sealed class MediaImplementation : IMedia
    {
        const string CameraPermission = "android.permission.CAMERA";

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (options == null)
                throw new ArgumentNullException(nameof(options));
            if (!string.IsNullOrEmpty(options.Directory) && Path.IsPathRooted(options.Directory))
                throw new ArgumentException("options.Directory must be a relative path", nameof(options));
            if (options.CompressionQuality < 0 || options.CompressionQuality > 100)
                throw new ArgumentOutOfRangeException(nameof(options), "options.CompressionQuality must be between 0 and 100");

            // Without the camera permission the camera does not open and no photo is taken.
            if (!Android.Phone.GrantedPermissions.Contains(CameraPermission))
            {
                Android.Phone.Log("camera", "no permission " + CameraPermission);
                return Task.FromResult<MediaFile>(null);
            }

            var pictures = Android.App.Application.Context.GetExternalFilesDir("Pictures").AbsolutePath;
            var folder = string.IsNullOrEmpty(options.Directory) ? pictures : Path.Combine(pictures, options.Directory);
            Directory.CreateDirectory(folder);
            var path = FreePath(folder, options.Name);

            using (var photo = typeof(MediaImplementation).Assembly.GetManifestResourceStream("Plugin.Media.blank.jpg"))
            using (var file = new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                photo.CopyTo(file);

            Android.Phone.Log("camera", path);
            return Task.FromResult(new MediaFile(path));
        }

        /// <summary>folder/name, or folder/name_1.ext, name_2.ext... when it exists already.</summary>
        static string FreePath(string folder, string name)
        {
            if (string.IsNullOrEmpty(name))
                name = "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg";
            var stem = Path.GetFileNameWithoutExtension(name);
            var extension = Path.GetExtension(name);
            var path = Path.Combine(folder, name);
            for (var n = 1; File.Exists(path); n++)
                path = Path.Combine(folder, stem + "_" + n + extension);
            return path;
        }
    }
}

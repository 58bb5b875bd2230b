// Stand-in for java.io.File (Java.IO.File): a path on the phone's file system, which here is the
// machine's file system (the app's folders lie under the phone's data folder).
using System.IO;

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = Path.GetFullPath(path);

        public string AbsolutePath { get; }

        public bool Exists() => System.IO.File.Exists(AbsolutePath) || Directory.Exists(AbsolutePath);

        /// <summary>Deletes the file, or the folder if it is empty; false when nothing was deleted.</summary>
        public bool Delete()
        {
            try
            {
                if (System.IO.File.Exists(AbsolutePath))
                {
                    System.IO.File.Delete(AbsolutePath);
                    return true;
                }
                if (Directory.Exists(AbsolutePath) && Directory.GetFileSystemEntries(AbsolutePath).Length == 0)
                {
                    Directory.Delete(AbsolutePath);
                    return true;
                }
            }
            catch (System.IO.IOException)
            {
            }
            catch (System.UnauthorizedAccessException)
            {
            }
            return false;
        }

        public override string ToString() => AbsolutePath;
    }
}

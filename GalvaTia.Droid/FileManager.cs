/*
 * Android implementation of IFileManager, registered with the Forms DependencyService, working on
 * the app-specific external Pictures directory. Each media method first resolves its folder
 * through GetMediaFolderAbsolutePath, so a subfolder name is always relative to that root.
 * GetMediaFiles lists and filters files, DeleteMediaFiles deletes whatever that listing returns,
 * and RecreateMediaFolder and FileExistDelete act on a folder or a single file directly. Those
 * four report exceptions through App.TrackError and turn them into null, false or a failed
 * Outcome, while DeleteFile and HideKeyboard let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.IO;
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using Xamarin.Essentials;

[assembly: Dependency(typeof(GalvaTia.Droid.FileManager))]
namespace GalvaTia.Droid
{
    public class FileManager : IFileManager
    {
        /// <summary>
        /// These paths are resolved once, when the type is first used, from the .NET special
        /// folders; the media methods below resolve their root separately through the Android
        /// context.
        /// </summary>
        public static string DocumentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        public static string ResourcesPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
        public static string MediaPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
        
        /// <summary>
        /// Any path containing this name anywhere, not only as its file name, is dropped from
        /// listings.
        /// </summary>
        const string HIDDENFILE = ".DS_Store";
        #region IFileManager
        /// <summary>
        /// Delete file specificato
        /// </summary>
        /// <param name="path"></param>
        public void DeleteFile(string path)
        {
            // Takes a full path, not one relative to the media root; File.Delete treats a missing
            // file as no error, and other exceptions reach the caller.
            File.Delete(path);
        }

        /// <summary>
        /// Restituisce il full path della root media, con eventuale sottocartella
        /// </summary>
        /// <param name="subFolder"></param>
        /// <returns></returns>
        public string GetMediaFolderAbsolutePath(string subFolder)
        {
            // The root comes from the Android context's external files directory for pictures, not
            // from MediaPath above.
            string mediaRoot = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures).AbsolutePath;
            // Null, empty or whitespace means the root itself; a name such as "scans" gives the
            // root joined with "scans".
            if (String.IsNullOrWhiteSpace(subFolder))
            {
                return mediaRoot;
            }
            else
            {
                return Path.Combine(mediaRoot, subFolder);
            }
        }

        /// <summary>
        /// Restituisce tutti i file della cartella media passata in subFolder
        /// </summary>
        /// <param name="subFolder">Cartella di partenza</param>
        /// <param name="extensions">Elenco estensioni da ricercare</param>
        /// <returns></returns>
        public List<string> GetMediaFiles(string subFolder, string[] extensions = null, string pattern = null)
        {
            string path = "";
            try
            {
                path = GetMediaFolderAbsolutePath(subFolder);
                if (path != null)
                {
                    if (Directory.Exists(path))
                    {
                        List<string> files = null;
                        // pattern is a Directory.GetFiles search pattern such as "*.jpg"; only the
                        // top level of the folder is searched, never subfolders.
                        if (pattern != null)
                        {
                            files = Directory.GetFiles(path, pattern).ToList();
                        }
                        else
                        {
                            files = Directory.GetFiles(path).ToList();
                        }
                        // Path.GetExtension keeps the leading dot and the array match is
                        // case-sensitive, so entries must look like ".jpg": "a.jpg" passes,
                        // "a.JPG" does not.
                        if (extensions != null && extensions.Length > 0)
                        {
                            files = (from val in files where (!val.Contains(HIDDENFILE) && extensions.Contains(Path.GetExtension(val))) select val).ToList();
                        }
                        else
                        {
                            files = (from val in files where (!val.Contains(HIDDENFILE)) select val).ToList();
                        }
                        return files;
                    }
                    else
                    {
                        // A missing folder gives null rather than an empty list, so callers must
                        // handle both.
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                // Errors are reported and end in null, the same result as a missing folder.
                App.TrackError(ex, "GetMediaFiles");
                return null;
            }
        }


        /// <summary>
        /// Delete dei file della cartella media passata in parametro
        /// </summary>
        /// <param name="subFolder">Cartella di partenza</param>
        /// <param name="extensions">Elenco estensioni da eliminare. Facoltativo</param>
        /// <returns></returns>
        public Outcome<int, Exception> DeleteMediaFiles(string subFolder, string[] extensions = null, string pattern = null)
        {
            int rv = 0;
            try
            {
                // Null and empty listings both leave rv at 0 and still produce a successful
                // Outcome.
                var files = GetMediaFiles(subFolder, extensions, pattern);
                if (files != null && files.Count > 0)
                {
                    foreach (var file in files)
                    {
                        // A file that cannot be deleted is skipped silently and not counted, so rv
                        // is the number actually removed, possibly fewer than listed.
                        try
                        {
                            File.Delete(file);
                            rv++;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return new Outcome<int, Exception>(rv);
            }
            catch (Exception ex)
            {
                App.TrackError(ex, "DeleteMediaFiles");
                // Errors outside the per-file deletes are reported and returned inside the Outcome
                // in place of a count.
                return new Outcome<int, Exception>(ex);
            }
        }

        /// <summary>
        /// Cancella la cartella media e la ricrea se cumque
        /// </summary>
        /// <param name="subFolder"></param>
        /// <param name="clearDaysPass">Se maggiore di 0 cancella solo le cartelle più vecchie di clearDaysPAass giorni</param>
        /// <returns></returns>
        public bool RecreateMediaFolder(string subFolder, int clearDaysPass = 14)
        {
            try
            {
                var foldername = GetMediaFolderAbsolutePath(subFolder);
                if (String.IsNullOrWhiteSpace(foldername))
                {
                    return false;
                }
                else
                {
                    if (Directory.Exists(foldername))
                    {
                        DirectoryInfo di = new DirectoryInfo(foldername);
                        // Age is the whole number of days since the folder's creation time; any
                        // partial day is dropped.
                        var gg = (DateTime.Now - di.CreationTime).Days;
                        // 0 always clears; a positive value clears only when the age is strictly
                        // greater, so with the default 14 a folder 15 days old is cleared and one
                        // 14 days old is kept; a negative value never clears.
                        if (clearDaysPass == 0 || (clearDaysPass > 0 && gg > clearDaysPass))
                        {
                            //Cancello tutti i file
                            string[] files = Directory.GetFiles(foldername);
                            // Only top-level files are removed and Directory.Delete below is not
                            // recursive, so a remaining subfolder makes it throw and the method
                            // returns false.
                            foreach (string file in files)
                            {
                                // Resetting attributes such as read-only lets File.Delete remove
                                // the file.
                                File.SetAttributes(file, FileAttributes.Normal);
                                File.Delete(file);
                            }
                            Directory.Delete(foldername);
                            Directory.CreateDirectory(foldername);
                        }
                    }
                    else
                    {
                        Directory.CreateDirectory(foldername);
                    }
                    // True both when the folder was cleared and when it was kept or newly created.
                    return true;
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex, "RecreateMediaFolder");
                return false;
            }
        }

        /// <summary>
        /// Controlla se il filename specificato esiste nella directory specificata
        /// </summary>
        /// <param name="subFolder"></param>
        /// <param name="filename"></param>
        /// <param name="delete">Se true cancella il file se esiste</param>
        /// <returns></returns>
        public bool FileExistDelete(string subFolder, string filename, bool delete = false)
        {
            var ret=false;
            try
            {
                var foldername = GetMediaFolderAbsolutePath(subFolder);
                if (String.IsNullOrWhiteSpace(foldername))
                {
                    return false;
                }
                else
                {
                    // filename is joined to the resolved folder, so it is relative to that
                    // subfolder.
                    foldername = Path.Combine(foldername, filename);
                    ret = File.Exists(foldername);
                    // The return value says whether the file existed before the call, not whether
                    // it still exists.
                    if (ret && delete)
                    {
                        File.Delete(foldername);
                    }
                    return ret;
                }
            }
            catch (Exception ex)
            {
                App.TrackError(ex, "FileExistDelete");
                // ret already holds the existence result, so a failed delete of an existing file
                // still returns true.
                return ret;
            }
        }


        #endregion

        /// <summary>
        /// Hide il soft-keyboard
        /// </summary>
        public void HideKeyboard()
        {
            // The input method service comes from the application context, while the focused view
            // comes from the current activity tracked by Xamarin.Essentials.
            Context ctx = Android.App.Application.Context;
            var activity = Platform.CurrentActivity;
            Android.Views.View currentFocus = activity.CurrentFocus;
            // With no focused view there is no window token to hide from, so nothing is done.
            if (currentFocus != null)
            {
                InputMethodManager inputMethodManager = (InputMethodManager)ctx.GetSystemService(Context.InputMethodService);
                // NotAlways hides the keyboard unless it was shown explicitly forced.
                inputMethodManager.HideSoftInputFromWindow(currentFocus.WindowToken, HideSoftInputFlags.NotAlways);
            }
        }

    }
}

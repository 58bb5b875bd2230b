/*
 * File helpers for media subfolders: list or delete files by extension and pattern, recreate a
 * folder with a day count that defaults to 14, and check for or delete one file. It also declares
 * a method to hide the keyboard.
 */
using System;
using System.Collections.Generic;

namespace GalvaTia
{
    public interface IFileManager
    {
        void DeleteFile(string path);

        List<string> GetMediaFiles(string subFolder, string[] extensions = null, string pattern = null);

        Outcome<int, Exception> DeleteMediaFiles(string subFolder, string[] extensions = null, string pattern = null);

        bool RecreateMediaFolder(string subFolder, int clearDaysPass = 14);

        bool FileExistDelete(string subFolder, string filename, bool delete = false);

        void HideKeyboard();
    }
}

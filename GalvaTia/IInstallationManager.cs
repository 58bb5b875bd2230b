/*
 * Installs the app or an APK, optionally from a given URL, and downloads an APK.
 */
using System.Threading.Tasks;

namespace GalvaTia
{
    public interface IInstallationManager
    {
        Task InstallApp();
        Task InstallApk();
        Task InstallApk(string apkUrl);

        void DownloadApk();
    }
}

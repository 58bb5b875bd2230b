/*
 * Asks for runtime permissions through Xamarin.Essentials. Check goes through location, camera and
 * storage in that order and requests each one not yet granted. The other methods check camera or
 * location and answer with a bool. Location counts as granted when either the when-in-use or the
 * always permission is granted.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using static Xamarin.Essentials.Permissions;

namespace GalvaTia.Helpers
{
    public static class DevicePermissions
    {
        public static async System.Threading.Tasks.Task Check()
        {
            //
            // SE NON E' PRESENTE IL PERMESSO VERRA' AUTOMATICAMENTE CHIESTO E SE RIFIUTATO RITORNERANNO UNAUTHORIZED
            //
            var statusGps = await CheckStatusAsync<LocationWhenInUse>();
            // A when-in-use request is made only when neither location permission is granted yet.
            if (await CheckStatusAsync<LocationAlways>() != PermissionStatus.Granted && statusGps != PermissionStatus.Granted)
                statusGps = await RequestAsync<LocationWhenInUse>();

            if (await CheckStatusAsync<Camera>() != PermissionStatus.Granted)
                await RequestAsync<Camera>();

            // Write and read storage are checked and requested separately.
            var statusStgW = await CheckStatusAsync<StorageWrite>();
            var statusStgR = await CheckStatusAsync<StorageRead>();

            if (statusStgW != PermissionStatus.Granted)
                statusStgW = await RequestAsync<StorageWrite>();
            if (statusStgR != PermissionStatus.Granted)
                statusStgR = await RequestAsync<StorageRead>();
        }

        /// <summary>
        /// Asks for the camera once if it is missing. Returns true only if it is granted after
        /// that; any error gives false.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> CheckCamera()
        {
            try
            {
                var statusCam = await CheckStatusAsync<Camera>();
                if (statusCam != PermissionStatus.Granted)
                    statusCam = await RequestAsync<Camera>();

                return statusCam == PermissionStatus.Granted;
            }
            catch(System.Exception e)
            {
                App.TrackError(e);
                return false;
            }
        }

        public static async System.Threading.Tasks.Task<bool> CheckGpsPermissionsGranted()
        {
            try
            {
                // Because of the short-circuit, the request dialog appears only when neither
                // location permission is already granted.
                return await GpsPermissionsGranted() || await RequestAsync<LocationWhenInUse>() == PermissionStatus.Granted;
            }
            catch (PermissionException)
            {
                // A PermissionException gives false without being tracked, unlike other errors.
                return false;
            }
            catch (System.Exception e)
            {
                App.TrackError(e);
                return false;
            }
        }

        /// <summary>
        /// Only checks the current status and never prompts the user.
        /// </summary>
        public static async System.Threading.Tasks.Task<bool> GpsPermissionsGranted()
        {
            try
            {
                var statusGps = await CheckStatusAsync<LocationWhenInUse>();
                return await CheckStatusAsync<LocationAlways>() == PermissionStatus.Granted || statusGps == PermissionStatus.Granted;
            }
            catch (PermissionException)
            {
                return false;
            }
            catch (System.Exception e)
            {
                App.TrackError(e);
                return false;
            }
        }
    }
}

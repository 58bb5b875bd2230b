/*
 * Location access: checks GPS availability, opens settings and reads a Xamarin.Essentials
 * Location.
 */
using Xamarin.Essentials;

namespace GalvaTia
{
    public interface ILocService
    {
        bool IsGpsAvailable();

        void OpenSettings();

        Location GetLocation();
    }
}

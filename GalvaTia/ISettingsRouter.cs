/*
 * Routing contract whose single operation navigates back.
 */
namespace GalvaTia
{
    public interface ISettingsRouter
    {
        void GoBack();
    }
}

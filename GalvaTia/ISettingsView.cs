/*
 * Exposes the view's current SettingsPage and a call to refresh it.
 */
namespace GalvaTia
{
    public interface ISettingsView
    {
        SettingsPage CurrentPage { get; }
        void Refresh();
    }
}

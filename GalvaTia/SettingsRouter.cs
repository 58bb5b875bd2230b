/*
 * Routes navigation away from the settings view, where going back calls App.GoHome.
 */
namespace GalvaTia
{
public class SettingsRouter : ISettingsRouter
    {
    private ISettingsView _view;

    public SettingsRouter(ISettingsView view)
        {
        this._view = view;
        }

    public void GoBack()
        {
        App.GoHome();
        }
    }
}

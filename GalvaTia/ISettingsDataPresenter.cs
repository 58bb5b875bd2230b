namespace GalvaTia
{
    /// <summary>
    /// Data held by the settings presenter.
    /// </summary>
    public interface ISettingsDataPresenter
    {
    }
}

namespace GalvaTia
{
    /// <summary>
    /// Data held by the home presenter.
    /// </summary>
    public interface IHomeDataPresenter
    {
    }
}

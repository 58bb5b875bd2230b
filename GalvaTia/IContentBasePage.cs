namespace GalvaTia
{
    /// <summary>
    /// A page built on ContentBasePage.
    /// </summary>
    public interface IContentBasePage
    {
    }
}

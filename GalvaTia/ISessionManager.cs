namespace GalvaTia
{
    /// <summary>
    /// Keeps the logged-in user's session.
    /// </summary>
    public interface ISessionManager
    {
    }
}

namespace GalvaTia
{
    /// <summary>
    /// Remote utility calls.
    /// </summary>
    public interface IUtlDataService
    {
    }
}

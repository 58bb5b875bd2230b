/*
 * Login view contract: exposes the login page and enables the login control.
 */
namespace GalvaTia
{
    public interface ILoginView
    {
        LoginPage CurrentPage { get; }
        void EnableLogin();
    }
}

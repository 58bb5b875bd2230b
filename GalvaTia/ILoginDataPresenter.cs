/*
 * Holds the login form's user, password and PIN text.
 */
namespace GalvaTia
{
    public interface ILoginDataPresenter
    {
        string LoginUserText { get; set; }
        string LoginPasswordText { get; set; }
        string PinText { get; set; }
    }
}

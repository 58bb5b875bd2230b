/*
 * Callbacks for the login result: a UserModel on success or a LoginException on failure.
 */
using GalvaTia.Models;

namespace GalvaTia
{
    public interface ILoginOutputActionPresenter
    {
        void ActionLoginEndedWithSuccess(UserModel user);
        void ActionLoginEndedWithError(LoginException exception);
    }
}

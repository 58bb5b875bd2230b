/*
 * Links the login view, the router and the interactor. It owns a LoginViewModel that the view's
 * text fields fill through PinText, LoginUserText and LoginPasswordText, and it hands that model
 * to the interactor when login starts. It then receives the interactor's outcome callbacks. On
 * success it saves the credentials and routes home. On error it clears the busy state, enables
 * login again and shows a message chosen by the exception type. The constructor builds its own
 * router and interactor and passes itself to the interactor as the output presenter.
 */
using System;
using GalvaTia.Models;
using Xamarin.Essentials;

namespace GalvaTia
{
    public class LoginPresenter : ILoginDataPresenter, ILoginInputActionPresenter, ILoginOutputActionPresenter
    {

        ILoginView _view;
        ILoginRouter _router;

        LoginViewModel _viewModel;

        public ILoginInteractor Interactor;

        public LoginPresenter(ILoginView view)
        {
            _view = view;
            _router = new LoginRouter(_view);
            _viewModel = new LoginViewModel();

            Interactor = new LoginInteractor(this);
        }

        /// <summary>
        /// For a biometric login the stored values from SaveSecureData replace whatever was typed.
        /// IsBusy is set before the awaits so the page shows progress while they run.
        /// </summary>
        public async void ActionLoginStarted(bool biometric)
        {
            _view.CurrentPage.IsBusy = true;
            if (biometric)
            {
                _viewModel.Password = await SecureStorage.GetAsync("pswd");
                _viewModel.UserName = await SecureStorage.GetAsync("usrn");
                _viewModel.Pin = await SecureStorage.GetAsync("pin");
            }
            Interactor?.DoLogin(_viewModel);
        }

        /// <summary>
        /// Credentials are saved only after a successful login, so a failed attempt never
        /// overwrites the stored ones. If saving throws, the error is logged and shown and login is
        /// enabled again.
        /// </summary>
        public async void ActionLoginEndedWithSuccess(UserModel user)
        {
            _view.CurrentPage.IsBusy = false;

            try
            {
                _view.EnableLogin();
                await Interactor.SaveSecureData(_viewModel);

                _router.GoToHomePage();
            }
            catch (Exception e)
            {
                _view.CurrentPage.IsBusy = false;
                App.TrackError(e, nameof(ActionLoginEndedWithSuccess));
                await _router.LoginErrorMessage("Errore login");
                _view.EnableLogin();
            }
        }

        public void ActionLoginEndedWithError(LoginException exception)
        {
            _view.CurrentPage.IsBusy = false;
            _view.EnableLogin();

            // A serverError is logged and shown with a fixed message, nointernet uses the typed
            // overload with its own title, and every other type shows the exception's own message.
            if (exception.Type == LoginException.Types.serverError)
            {
                App.TrackError(new Exception(exception.Message), nameof(ActionLoginEndedWithError));
                _router.LoginErrorMessage("Errore imprevisto dal server");
            }
            else
                if (exception.Type == LoginException.Types.nointernet)
            {
                _router.LoginErrorMessage(exception);
            }
            else
            {
                _router.LoginErrorMessage(exception.Message);
            }
        }

        public void ActionGoBack()
        {
            _router.GoBack();
        }

        public void ActionGoToSettingsPage()
        {
            _router.GoToSettingsPage();
        }

        /// <summary>
        /// In all three setters empty text is stored as null, so SaveSecureData skips that field.
        /// </summary>
        public string PinText
        {
            get { return _viewModel.Pin; }
            set
            {
                _viewModel.Pin = !string.IsNullOrEmpty(value) ? value : null;
            }
        }

        public string LoginUserText
        {
            get { return _viewModel.UserName; }
            set
            {
                _viewModel.UserName = !string.IsNullOrEmpty(value) ? value : null;
            }
        }

        public string LoginPasswordText
        {
            get { return _viewModel.Password; }
            set
            {
                _viewModel.Password = !string.IsNullOrEmpty(value) ? value : null;
            }
        }


    }
}

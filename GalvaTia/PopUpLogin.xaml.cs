/*
 * Shows a modal login popup that binds to itself, sends the entered credentials to the remote
 * login service and reports the outcome through an awaitable task. A caller reads Result to get a
 * task, and the OK or cancel command later closes the popup and completes that task with true or
 * false. The OK command runs DoLogin, which checks connectivity, calls the login data service,
 * saves a session on success and writes status text for the view. A failed login leaves the popup
 * open so the user can retry.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using GalvaTia.Models;
using Rg.Plugins.Popup.Pages;

namespace GalvaTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpLogin : PopupPage
    {
        #region private var

        /// <summary>
        /// Completed by whichever command closes the popup and then set to null, so it is completed
        /// at most once. It stays null until Result is read.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        private string _Text;
        private string _Message;
        private string _LoginUser;
        private string _LoginPassword;
        private bool _IsEnabled;

        #endregion

        #region public var

        #endregion

        #region get/set

        #region Object
        /// <summary>
        /// Static, so it is shared by every instance. It is set true on construction and on
        /// appearing, and false when any instance disappears.
        /// </summary>
        public static bool IsOpen { get; private set; }

        /// <summary>
        /// Each read replaces the pending source, so a caller must read Result once and await that
        /// task. A task from an earlier read is never completed.
        /// </summary>
        public Task<bool> Result {
            get {
                _taskCompletionSource = new TaskCompletionSource<bool>();
                return _taskCompletionSource.Task;
            }
        }

        public ICommand OkCommand {
            get {
                return new Command
                (
                    async () =>
                    {
                        // Reads the bound user and password values at the moment the command runs.
                        bool ret = await DoLogin(new LoginViewModel() { UserName = LoginUser, Password = LoginPassword });
                        // On failure nothing is popped or completed, so the popup stays open and
                        // shows the text DoLogin set.
                        if (ret)
                        {
                            // Pops the popup before completing the task, so the awaiting caller
                            // resumes with the popup already gone.
                            await Navigation.PopPopupAsync();

                            if (_taskCompletionSource != null)
                            {
                                _taskCompletionSource.SetResult(ret);
                                _taskCompletionSource = null;
                            }
                        }
                    }
                );
            }
        }

        public ICommand CancelCommand {
            get {
                return new Command
                (
                    async () =>
                    {
                        // Cancel always closes the popup and, if a task is pending, completes it
                        // with false.
                        await Navigation.PopPopupAsync();

                        if (_taskCompletionSource != null)
                        {
                            _taskCompletionSource.SetResult(false);
                            _taskCompletionSource = null;
                        }
                    }
                );
            }
        }
        #endregion

        #region public property

        public string Text
        {
            get { return _Text; }
            set
            {
                _Text = value;
                // Passing null signals that every property changed, so all bindings on the page
                // refresh, not only this one.
                OnPropertyChanged(null);
            }
        }

        public string Message
        {
            get { return _Message; }
            set
            {
                _Message = value;
                OnPropertyChanged(null);
            }
        }

        public string LoginUser
        {
            get { return _LoginUser; }
            set
            {
                _LoginUser = value;
                OnPropertyChanged(null);
            }
        }

        public string LoginPassword
        {
            get { return _LoginPassword; }
            set
            {
                _LoginPassword = value;
                OnPropertyChanged(null);
            }
        }
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged(null);
            }
        }
        #endregion

        #endregion

        #region costruttori
        public PopUpLogin(string message, string user, bool isEnabled)
        {
            InitializeComponent();

            IsOpen = true;

            Message = message;
            LoginUser = user;
            IsEnabled = isEnabled;

            // The page is its own binding context, so the XAML binds straight to these properties
            // and commands.
            BindingContext = this;
        }
        #endregion

        #region private function

        private async Task<bool> DoLogin(LoginViewModel loginVM)
        {
            // This status text remains shown if the outcome event matches neither case below.
            Text = "Logging in ...";

            bool returnValue = false;

            // With no network, no service call is made and the result is false.
            if (Connectivity.NetworkAccess == NetworkAccess.None)
            {
                Text = "Nessuna connessione!";
                return false;
            }

            try
            {

                Outcome<LoginModelResponse, LoginException> outcome = await RemoteDataManager.Instance.LoginDataService.DoLogin(loginVM);

                switch (outcome.Event)
                {
                    case OutcomeEvents.success:

                        // A success event only counts when its element is non-null and its Success
                        // flag is true. Otherwise the user is reported as invalid.
                        if (outcome.Element != null)
                        {
                            if (outcome.Element.Success)
                            {
                                // Saves the username and access token together with the email,
                                // expiry, full name and timestamp from the response.
                                SessionManager.Instance.SaveSession(
                                    new Models.UserModel(outcome.Element.Username, outcome.Element.Access_token)
                                    {
                                        Email = outcome.Element.Email,
                                        ExpiresIn = outcome.Element.Expires_in,
                                        Fullname = outcome.Element.Fullname,
                                        TimeStamp = outcome.Element.Timestamp
                                    });
                                returnValue = true;
                                Text = "Ok";
                            }
                            else
                            {
                                Text = "Utente non valido!";
                                returnValue = false;
                            }
                        }
                        else
                        {
                            Text = "Utente non valido!";
                            returnValue = false;
                        }
                        break;
                    case OutcomeEvents.error:
                        Text = "Errore!";
                        returnValue = false;
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the service call or the session save is tracked and turned
                // into a false result, so it does not reach the command.
                Text = "Errore!";
                App.TrackError(ex);
                returnValue = false;
            }

            return returnValue;
        }
        #endregion

        #region protected function

        protected override void OnAppearing()
        {
            base.OnAppearing();

            IsOpen = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Cleared whenever the popup leaves the screen, whether it closes through a command or
            // some other way.
            IsOpen = false;
        }
        #endregion


    }
}

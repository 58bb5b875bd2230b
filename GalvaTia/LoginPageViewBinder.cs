/*
 * Connects a LoginPage to a LoginPresenter. The page's commands and bindable properties forward
 * into the presenter, which receives this object as its ILoginView. User, password and pin text
 * live in the presenter behind ILoginDataPresenter, so the properties here keep no copy of their
 * own and only raise change notifications. Each login action switches LoginEnabled off before it
 * hands off to the presenter, and Refresh or EnableLogin switch it back on.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace GalvaTia
{
public class LoginPageViewBinder : BaseViewModel, ILoginView
    {
    private LoginPage _currentPage;
    private ILoginDataPresenter _dataPresenter;
    private ILoginInputActionPresenter _presenter;
    public ICommand LoginCommand { get; private set; }
    public ICommand BackCommand { get; private set; }
    public ICommand SettingsCommand { get; private set; }

    public LoginPageViewBinder(LoginPage currentPage)
        {
        //Binding
        this._currentPage = currentPage;

        //Presenter
        LoginPresenter _lp = new LoginPresenter(this);
        // A single LoginPresenter fills both roles, so text written through the properties is the
        // same state that the input actions read when a login starts.
        this._presenter = _lp;
        this._dataPresenter = _lp;

        LoginCommand = new Command(ExecuteLogin);
        BackCommand = new Command(GoBack);
        SettingsCommand = new Command(ExecuteGoToSettingsPage);

        ExecuteLoadLastLoginData();
        }

    public LoginPage CurrentPage
        {
        get { return _currentPage; }
        }

    private bool _LoginEnabled;
    public bool LoginEnabled
        {
        get { return _LoginEnabled; }
        set
            {
            _LoginEnabled = value;
            OnPropertyChanged("LoginEnabled");
            }
        }

    public void Refresh()
        {
        LoginEnabled = true;
        }

    public string LoginUser
        {
        get { return this._dataPresenter.LoginUserText; }
        set
            {
            this._dataPresenter.LoginUserText = value;
            OnPropertyChanged("LoginUser");
            }
        }

    public string LoginPassword
        {
        get { return this._dataPresenter.LoginPasswordText; }
        set
            {
            this._dataPresenter.LoginPasswordText = value;
            OnPropertyChanged("LoginPassword");
            }
        }

    public string LoginPin
        {
        get { return this._dataPresenter.PinText; }
        set
            {
            this._dataPresenter.PinText = value;
            OnPropertyChanged("LoginPin");
            }
        }

    public void ExecuteLogin()
        {
        // LoginEnabled stays false until Refresh or EnableLogin is called, and nothing in this
        // class calls either of them after a login starts.
        LoginEnabled = false;
        _presenter.ActionLoginStarted(false);
        }

    /// <summary>
    /// Reads pin, user and password from SecureStorage under the keys "pin", "usrn" and "pswd". It
    /// assigns them through the property setters, so the presenter's text is updated and the page
    /// is notified. It then starts a login with true, where ExecuteLogin passes false. Because the
    /// method is async void, an exception from the storage reads cannot be observed by the caller.
    /// </summary>
    public async void ExecuteBiometricLogin()
        {
        LoginPin = await SecureStorage.GetAsync("pin");
        LoginUser = await SecureStorage.GetAsync("usrn");
        LoginPassword = await SecureStorage.GetAsync("pswd");

        LoginEnabled = false;
        _presenter.ActionLoginStarted(true);
        }

    public void EnableLogin()
        {
        LoginEnabled = true;
        CurrentPage.Focus();
        }
    
    public void GoBack()
        {
        _presenter.ActionGoBack();
        }

    public async void ExecuteLoadLastLoginData()
        {
        string _usrn, _pswd, _pin;

        _usrn = await SecureStorage.GetAsync("usrn");
        _pswd = await SecureStorage.GetAsync("pswd");
        _pin = await SecureStorage.GetAsync("pin");
        }

    public void ExecuteGoToSettingsPage()
        {
        _presenter.ActionGoToSettingsPage();
        }

    }
}

/*
 * Login page that wraps itself in a view binder used as its binding context, refreshing that
 * binder and focusing the username entry whenever the page appears.
 */
namespace GalvaTia;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class LoginPage : ContentPage
{
    LoginPageViewBinder _viewBinder;
    public bool FromLogout { get; private set; }

    public LoginPage()
    {
        InitializeComponent();

        _viewBinder = new LoginPageViewBinder(this);
        // XAML bindings on this page resolve against the binder, which also holds a reference back
        // to the page.
        this.BindingContext = _viewBinder;

        LoginUsernameEntry.Completed += (sender, e) =>
        {
        };

        Title = "Login";
        PageExtensions.SetUseSafeArea(this, true);
    }

    public void Focus()
    {
        LoginUsernameEntry.Focus();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Binder state is refreshed before focus moves to the username field.
        _viewBinder.Refresh();

        LoginUsernameEntry.Focus();
    }
}

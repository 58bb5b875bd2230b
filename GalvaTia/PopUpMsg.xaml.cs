/*
 * Shows a modal popup message that binds its own properties as the view's data, letting a caller
 * await the user's choice. The constructor fills the message, title and mode flags and picks a
 * border colour, then the caller reads Result to get a task. OkCommand completes that task with
 * true and CancelCommand with false, each after closing the popup. Result must be read before a
 * button is tapped, or the tap closes the popup without completing anything.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WPopup = Rg.Plugins.Popup.Pages.PopupPage;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;
using Rg.Plugins.Popup.Pages;

namespace GalvaTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpMsg : PopupPage
    {
        public PopUpMsg(string message, bool okCancel = false, bool warning = false, bool ok = false, string title= null)
        {
            InitializeComponent();
            Question = message;
            OkCancel = okCancel;

            Ok = ok;
            Warning = warning;
            // Warning wins over ok: with both true the border is red, and with both false it keeps
            // the black default.
            if(warning)
            {
                BorderColor = Color.Red;
            }
            else if(ok)
            {
                BorderColor = Color.Green;
            }
            Title = title;
            // Null, empty or whitespace titles hide the title, so a title of "  " is not shown.
            TitleVisible = (! string.IsNullOrWhiteSpace(title));
            // Bindings resolve against this page's own properties; every setter raises a change
            // with a null name, which refreshes all of them.
            BindingContext = this;            
        }
        private TaskCompletionSource<bool> _taskCompletionSource;
        public string _Question;
        public string Question {
        get { return this._Question; }
        set { this._Question = value; OnPropertyChanged(null);} }

        public string _OkText = "Si";
        public string OkText
        {
            get { return this._OkText; }
            set { this._OkText = value; OnPropertyChanged(null); }
        }

        public string _CancelText = "No";
        public string CancelText {
            get { return this._CancelText; }
            set { this._CancelText = value; OnPropertyChanged(null); } }
        public bool _OkCancel;
        public bool OkCancel { get { return this._OkCancel; }
            set {
                // Rewrites OkText on every set, so okCancel false turns the "Si" default into
                // "Ok".
                this._OkCancel = value; OnPropertyChanged(null);
                OkText = value ? "Si" : "Ok";
            }
        }

        public bool _Warning;
        public bool Warning
        {
            get { return this._Warning; }
            set { this._Warning = value; OnPropertyChanged(null); }
        }

        public bool _Ok;
        public bool Ok
        {
            get { return this._Ok; }
            set { this._Ok = value; OnPropertyChanged(null); }
        }

        public string _Title;
        public string Title
        {
            get { return this._Title; }
            set { this._Title = value; OnPropertyChanged(null); }
        }

        public bool _TitleVisible;
        public bool TitleVisible
        {
            get { return this._TitleVisible; }
            set { this._TitleVisible = value; OnPropertyChanged(null); }
        }
        public Color _BorderColor = Color.Black;
        public Color BorderColor
        {
            get { return this._BorderColor; }
            set { this._BorderColor = value; OnPropertyChanged(null); }
        }
        public Task<bool> Result
        {
            get
            {
                // Each read replaces the pending source, so a caller should read Result once and
                // keep that task; an earlier task would never complete.
                _taskCompletionSource = new TaskCompletionSource<bool>();
                return _taskCompletionSource.Task;
            }
        }

        public  ICommand OkCommand
        {
            get
            {
                return new Command(async () => {
                    // The popup closes before the result is set, so an awaiting caller resumes
                    // with the popup already gone.
                    await Navigation.PopPopupAsync();
                    if (_taskCompletionSource != null)
                    {
                        _taskCompletionSource.SetResult(true);
                        // Clearing the source makes a second tap only close, never complete the
                        // task twice.
                        _taskCompletionSource = null;
                    }
                });
            }
        }
        public ICommand CancelCommand
        {
            get
            {
                return new Command(async () => {
                    await Navigation.PopPopupAsync();
                    if (_taskCompletionSource != null)
                    {
                        _taskCompletionSource.SetResult(false);
                        _taskCompletionSource = null;
                    }
                });
            }
        }
    }
}

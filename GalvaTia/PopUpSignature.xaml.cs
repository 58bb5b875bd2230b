/*
 * Shows a popup where a user draws a signature and enters a name and surname, then hands the
 * outcome back to the caller through a task. The constructor stores an earlier signature and
 * copies its name fields, and OnAppearing puts that signature's strokes back into the drawing
 * view. A caller reads Result to get a task and then waits. OK closes the popup and completes that
 * task with a new signature, or with null if nothing was drawn, while Cancel completes it with the
 * earlier signature.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using GalvaTia.Models;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpSignature : PopupPage
    {
        #region Fields

        TaskCompletionSource<SignatureModel> _taskCompletionSource;
        SignatureModel oldSign = null;
        string _Name;

        string _Surname;

        bool _IsEnabled;

        #endregion

        #region Properties

        public Task<SignatureModel> Result
        {
            get
            {
                // Each read makes a new completion source, so only the task from the latest read
                // is ever completed; read it before OK or Cancel is pressed.
                _taskCompletionSource = new TaskCompletionSource<SignatureModel>();
                return _taskCompletionSource.Task;
            }
        }

        #endregion

        #region commands
        public ICommand OkCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The popup is closed before the result is set, so an awaiting caller resumes
                    // after the page is gone.
                    await this.Navigation.PopPopupAsync();
                    if (_taskCompletionSource != null)
                    {
                        // With no strokes drawn, the result is null rather than a model without
                        // strokes.
                        if(signatureView.Strokes.Count() == 0)
                        {
                            _taskCompletionSource.SetResult(null);
                            // Clearing the field stops a second tap from setting an already
                            // completed task, which would throw.
                            _taskCompletionSource = null;
                        }
                        else
                        {
                            var signature = new SignatureModel()
                            {
                                Name = Name,
                                Surname = Surname,
                                Stokes = signatureView.Strokes

                            };
                            _taskCompletionSource.SetResult(signature);
                            _taskCompletionSource = null;
                        }
                        
                    }
                });
            }
        }
        #endregion

        #region commands
        public ICommand CancelCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await this.Navigation.PopPopupAsync();
                    if (_taskCompletionSource != null)
                    {
                        // Cancel returns the signature given to the constructor unchanged, which
                        // may be null.
                        _taskCompletionSource.SetResult(oldSign);
                        _taskCompletionSource = null;
                    }
                });
            }
        }
        #endregion


        #region props
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
                // Passing null signals that every bound property changed, not only this one.
                OnPropertyChanged(null);
            }
        }

        public string Surname
        {
            get { return _Surname; }
            set
            {
                _Surname = value;
                OnPropertyChanged(null);
            }
        }

        public bool IsEnabled
        {
            get => _IsEnabled;
            set
            {
                _IsEnabled = value;
                OnPropertyChanged(null);
            }

        }
        #endregion

        #region methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (oldSign != null)
                signatureView.Strokes = oldSign.Stokes;
        }

        public PopUpSignature( SignatureModel sign, bool isEnabled)
        {
            InitializeComponent();
            this.oldSign = sign;
            if (sign != null)
            {
                this.Name = sign.Name;
                this.Surname = sign.Surname;
            }
            IsEnabled = isEnabled;
            // The page binds to itself, so its bindings resolve against these properties and
            // commands.
            BindingContext = this;

        }

        #endregion
    }
}

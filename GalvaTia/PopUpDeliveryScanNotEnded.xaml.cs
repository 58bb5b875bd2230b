/*
 * Shows a popup warning that a delivery's scan is incomplete and hands the user's choice back to
 * the caller as a Task<bool>. The caller reads Result, which creates a fresh completion source,
 * and awaits it. OkCommand and CancelCommand close the popup, then complete that shared source
 * with true or false and clear it. If Result is not read before a button is pressed, no choice is
 * reported.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaTia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopUpDeliveryScanNotEnded : Rg.Plugins.Popup.Pages.PopupPage
	{
        private TaskCompletionSource<bool> _taskCompletionSource;
        public string _Question;
        public string Question
        {
            get { return _Question; }
            set
            {
                _Question = value;
            OnPropertyChanged();
            }
        }
        public string _ConfirmButtonText = "CONFERMA CONSEGNA PARZIALE";
        public string ConfirmButtonText
        {
            get { return _ConfirmButtonText; }
            set
            {
                _ConfirmButtonText = value;
                OnPropertyChanged();
            }
        }
        public Color _BorderColor = Color.Black;
        public Color BorderColor
        {
            get { return _BorderColor; }
            set
            {
                _BorderColor = value;
                OnPropertyChanged();
            }
        }
        public Task<bool> Result
        {
            get
            {
                // Each read replaces the pending source, so a task taken from an earlier read can
                // no longer be completed by either command.
                _taskCompletionSource = new TaskCompletionSource<bool>();
                return _taskCompletionSource.Task;
            }
        }

        public PopUpDeliveryScanNotEnded(bool allToScan = false)
        {
            InitializeComponent();
            // When nothing at all was scanned, both texts change from the partial-delivery wording
            // to the not-delivered wording.
            if(allToScan)
            {
                Question = "ATTENZIONE! NESSUN COLLO SCANSIONATO.";
                ConfirmButtonText = "CONSEGNA NON EFFETTUATA";
            }
            else
            {
                Question = "ATTENZIONE! NON SONO STATI SCANSIONATI TUTTI I COLLI PRESENTI NELLA CONSEGNA.";
                ConfirmButtonText = "CONFERMA CONSEGNA PARZIALE";
            }
            // Binding to itself lets the XAML read Question, ConfirmButtonText and BorderColor,
            // whose setters raise OnPropertyChanged.
            this.BindingContext = this;
            MainFrame.Margin = new Thickness() { Left = 10, Right = 10 };
        }

		public ICommand OkCommand
        {
			get
            {
				return new Command(async () =>
				{
					await Navigation.PopPopupAsync(true);
                    // The popup is closed before the caller resumes. Clearing the field makes a
                    // repeated tap skip SetResult, which would throw on an already completed
                    // source.
                    if (_taskCompletionSource != null)
                    {
                        _taskCompletionSource.SetResult(true);
                        _taskCompletionSource = null;
                    }
                });
			}
        }

		public ICommand CancelCommand
        {
			get
            {
				return new Command(async () =>
				{					
					await Navigation.PopPopupAsync(true);
                    if (_taskCompletionSource != null)
                    {
                        // Same sequence as OkCommand, but it reports false.
                        _taskCompletionSource.SetResult(false);
                        _taskCompletionSource = null;
                    }
                });
			}
        }
	}
}

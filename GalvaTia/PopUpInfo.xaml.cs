/*
 * A popup page shows a title, info text and a telephone number, and OK and Cancel commands report
 * the user's choice to the caller. The caller reads Result and awaits it; each command first
 * closes the popup, then completes that task with true for OK or false for Cancel, and clears it.
 * Tapping the telephone opens the phone dialer when a number is set.
 */
using System;
using Rg.Plugins.Popup.Pages;
using System.Windows.Input;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaTia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopUpInfo : PopupPage
	{
		TaskCompletionSource<bool> _taskCompletionSource;
		public string _Info;
		public string _Telephone;
		public Color _BorderColor = Color.Black;
	
		public string Info
		{
			get => _Info;
			set
			{
				_Info = value;
				OnPropertyChanged();
			}
		}
		public string Telephone
		{
			get => _Telephone;
			set
			{
				_Telephone = value;
				OnPropertyChanged();
			}
		}
		public Color BorderColor
		{
			get => _BorderColor;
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
                // Each read replaces the completion source, so only the task from the latest read
                // is completed, and a read after a button tap returns a task that never finishes.
                _taskCompletionSource = new TaskCompletionSource<bool>();
                return _taskCompletionSource.Task;
            }
        }
		public ICommand OkCommand
		{
			get
			{
				return new Command(async () =>
				{
					await Navigation.PopPopupAsync(true);
					if (_taskCompletionSource != null)
                    {
                        // Indiquer  l'aborant le bouton OK a t actionn
                        _taskCompletionSource.SetResult(true);
                        // Clearing the source means a second tap sets no result, so SetResult is
                        // never called twice on the same task.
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
                        // Indiquer  l'aborant que le bouton Cancel a t actionn
                        _taskCompletionSource.SetResult(false);
                        _taskCompletionSource = null;
                    }
				});
			}
		}

		public PopUpInfo(string title, string info, string telephone)
		{
			InitializeComponent();
			Title = title;
			Info = info;
			Telephone = telephone;
			// Bindings in the page then resolve against this instance's properties and commands.
			BindingContext = this;
		}

		private void Telephone_Tapped(object sender, EventArgs e)
		{
			try
			{
				if (!String.IsNullOrEmpty(Telephone))
	            {
	                // Any exception from opening the dialer is caught and ignored, so a failed tap
	                // does nothing.
	                Xamarin.Essentials.PhoneDialer.Open(Telephone);
	            }
			}
			catch (Exception) { }
		}
	}
}

/*
 * A popup page where the user enters a phone number and message; it validates them, opens the
 * device SMS composer and reports the outcome through the task from Result. The page binds to
 * itself, and OkCommand and CancelCommand both close the popup, then complete the pending task
 * with the model or null.
 */
using GalvaTia.Models;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaTia
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopUpSMS : Rg.Plugins.Popup.Pages.PopupPage
	{
		TaskCompletionSource<SMSModel> _taskCompletionSource;
		
		/// <summary>
		/// Each read makes a new TaskCompletionSource, so only the task from the latest read is
		/// ever completed; read it once, before a command runs.
		/// </summary>
		public System.Threading.Tasks.Task<SMSModel> Result { get { _taskCompletionSource = new TaskCompletionSource<SMSModel>(); return _taskCompletionSource.Task; } }

		public ICommand OkCommand
		{
			get
			{
				return new Command(async () => 
				{
					// Failed validation returns early and leaves the popup open and the task
					// pending.
					if (String.IsNullOrWhiteSpace(Telephone) || String.IsNullOrWhiteSpace(Text))
					{
						await App.PopUpErrMsg("I campi telefono e messaggio devono essere valorizzati");
						return;
					}

					if (!Telephone.IsPhoneNumber())
					{
						await App.PopUpErrMsg("inserire un numero di telefono valido!");
						return;
					}

					SMSModel sms = new SMSModel 
					{ 
						Message = Text,
						Telephone = Telephone
					};
					bool ok = await SendSMS(sms);
					await Navigation.PopPopupAsync();
					// The field is cleared after SetResult, so the task is completed at most once.
					if (_taskCompletionSource != null)
					{
						// A null result means composing failed; the error popup was already shown
						// in SendSMS.
						_taskCompletionSource.SetResult(ok ? sms : null);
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
					await Navigation.PopPopupAsync();
					if (_taskCompletionSource != null)
					{
						_taskCompletionSource.SetResult(null);
						_taskCompletionSource = null;
					}
				});
			}
		}

		string _Telephone;
		public string Telephone
		{
			get { return _Telephone; }
			set
			{
				_Telephone = value;
				OnPropertyChanged();
			}
		}

		string _Text;
		public string Text
		{
			get { return _Text; }
			set
			{
				_Text = value;
				OnPropertyChanged();
			}
		}

		bool _IsEnabled;
		public bool IsEnabled
		{
			get { return _IsEnabled; }
			set
			{
				_IsEnabled = value;
				OnPropertyChanged();
			}
		}

		SMSModel _LastSMS;
		public SMSModel LastSMS
		{
			get { return _LastSMS; }
			set
			{
				_LastSMS = value;
				OnPropertyChanged();
			}
		}

		public PopUpSMS(string defaultText, string defaultTelephone, SMSModel lastSms)
		{
			InitializeComponent ();

			Text = defaultText;
			LastSMS = lastSms;

			// A previous SMS wins over both defaults, so defaultText is overwritten by its
			// message.
			if (lastSms != null)
			{
				Telephone = LastSMS.Telephone;
				Text = LastSMS.Message;
			}
			else
			{
				Telephone = defaultTelephone;
			}
			
			BindingContext = this;
		}

		/// <summary>
		/// True means ComposeAsync returned without throwing, not that the message was delivered;
		/// errors are shown and tracked here, never thrown.
		/// </summary>
		async System.Threading.Tasks.Task<bool> SendSMS(SMSModel mdl)
		{
			try
			{
				await Xamarin.Essentials.Sms.ComposeAsync(new SmsMessage(mdl.Message, mdl.Telephone));
				return true;
			}
			catch (FeatureNotSupportedException ex)
			{
				await App.PopUpErrMsg("Impossibile inviare sms");
				App.TrackError(ex);
				return false;
			}
			catch (Exception ex)
			{
				await App.PopUpErrMsg("Impossibile inviare");
				App.TrackError(ex);
				return false;
			}
		}

	}
}

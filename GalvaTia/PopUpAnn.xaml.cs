/*
 * Shows a popup where the user picks one delivery warning reason from six checkboxes, with free
 * text kept only for the AL reason, and returns the choice through an awaitable task. A caller
 * reads Result and awaits it. OkCommand or CancelCommand then closes the popup and completes that
 * task with Ret or with null. The checkbox handlers keep a single box checked at a time and record
 * its code in Ret.Causale, while the tap handlers toggle a box only when the page is enabled. The
 * constructor pre-checks a box from a code string and can lock the page into read-only mode.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Windows.Input;

namespace GalvaTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpAnn : PopupPage
    {
        /// <summary>
        /// Only the Result getter creates this source, and each command clears it after completing
        /// it. So if Result was never read, OK or Cancel just closes the popup, and a second
        /// command cannot call SetResult twice.
        /// </summary>
        private TaskCompletionSource<RetAnn> _taskCompletionSource;
        public Task<RetAnn> Result
        {
            get
            {
                // Each read replaces the source, so the task that a command completes is the one
                // from the latest read.
                _taskCompletionSource = new TaskCompletionSource<RetAnn>();
                return _taskCompletionSource.Task;
            }
        }

        public string _OtherText;
        public ICommand OkCommand
        {
            get { return new Command(async () =>
            {
                // The popup is removed before the result is set, so an awaiting caller resumes
                // after the page is gone.
                await Navigation.PopPopupAsync();

                if (_taskCompletionSource != null)
                {
                    // Note text is returned only for the AL reason. For any other reason Note is
                    // null, even if text was typed.
                    if (Ret.Causale == App.EN_DEL_WARCODE.AL)
                    {
                        Ret.Note = OtherText;
                    }
                    else
                    {
                        Ret.Note = null;
                    }

                    // Ret is the page's single instance, so this is the object the handlers
                    // updated.
                    _taskCompletionSource.SetResult(Ret);
                    _taskCompletionSource = null;
                }
            });
            }
        }

        public ICommand CancelCommand
        {
            get { return new Command(async () =>
            {
                await Navigation.PopPopupAsync();

                if (_taskCompletionSource != null)
                {
                    // Cancel completes with null rather than a RetAnn, which lets the caller tell
                    // it apart from a confirmed choice.
                    _taskCompletionSource.SetResult(null);
                    _taskCompletionSource = null;
                }
            });
            }
        }

        public string OtherText
        {
            get { return _OtherText; }
            set
            {
                _OtherText = value;
                // A null property name signals that every property changed, so all bindings on
                // this page re-read their values.
                OnPropertyChanged(null);
                OnPropertyChanged("TxtCounter");
            }
        }

        /// <summary>
        /// Characters left out of 100. With no text it is 100, and a 30-character text gives 70.
        /// </summary>
        public int TxtCounter
        {
            get
            {
                if (OtherText == null)
                {
                    return 100;
                }
                else
                {
                    return (100 - OtherText.Length);
                }
            }
        }

        /// <summary>
        /// Each reason's label text is read from App.DeliveryWarnings by its code whenever the
        /// binding evaluates.
        /// </summary>
        public string TCText
        {
            get { return App.DeliveryWarnings[App.EN_DEL_WARCODE.TC]; }
        }
        public string ISText
        {
            get { return App.DeliveryWarnings[App.EN_DEL_WARCODE.IS]; }
        }
        public string ALText
        {
            get { return App.DeliveryWarnings[App.EN_DEL_WARCODE.AL]; }
        }
        public string DRText
        {
            get { return App.DeliveryWarnings[App.EN_DEL_WARCODE.DR]; }
        }
        public string RFText
        {
            get { return App.DeliveryWarnings[App.EN_DEL_WARCODE.RF]; }
        }
        public string CAText
        {
            get { return App.DeliveryWarnings[App.EN_DEL_WARCODE.CA]; }
        }

        /// <summary>
        /// Holds the chosen code, which the checkbox handlers set. Note is filled in only when OK
        /// runs.
        /// </summary>
        RetAnn Ret = new RetAnn();
        /// <summary>
        /// Gates the tap handlers. The checkboxes themselves are blocked separately by disabling
        /// GrdMain.
        /// </summary>
        bool Enabled = true;
        public PopUpAnn(string curWarningCode, string otherText, bool enabled)
        {
            try
            {
                InitializeComponent();

                MainFrame.Margin = new Thickness
                {
                    Left = 10
                    ,
                    Right = 10
                };

                // The page is its own binding source, so the XAML reaches the commands, label
                // texts and counter from here.
                this.BindingContext = this;

                if (!string.IsNullOrEmpty(curWarningCode))
                {
                    // A code mapped to NONE, or to any value not listed below, falls to the
                    // default case and leaves every box unchecked.
                    App.EN_DEL_WARCODE warningCode = curWarningCode.ToEnum(App.EN_DEL_WARCODE.NONE);

                    switch (warningCode)
                    {
                        case App.EN_DEL_WARCODE.TC:
                            ChbClosed.IsChecked = true;
                            break;
                        case App.EN_DEL_WARCODE.RF:
                            ChbRefused.IsChecked = true;
                            break;
                        case App.EN_DEL_WARCODE.AL:
                            ChbOther.IsChecked = true;
                            // The stored text is restored only with the AL box. Going through the
                            // property also refreshes TxtCounter.
                            OtherText = otherText;
                            break;
                        case App.EN_DEL_WARCODE.DR:
                            ChbUnreachable.IsChecked = true;
                            break;
                        case App.EN_DEL_WARCODE.IS:
                            ChbWrongAddress.IsChecked = true;
                            break;
                        case App.EN_DEL_WARCODE.CA:
                            ChbNoClient.IsChecked = true;
                            break;
                        default:
                            break;
                    }
                }
                Enabled = enabled;
                // In read-only mode the grid is disabled, the OK/cancel pair is hidden and only
                // BtnCancel stays visible.
                if (!enabled)
                {
                    GrdMain.IsEnabled = false;
                    BtnOkCancel.IsVisible = false;
                    BtnCancel.IsVisible = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Static, so it is shared by every PopUpAnn instance. While it is set, the CheckedChanged
        /// events raised by a handler clearing the other boxes return at once. For example,
        /// checking RF while TC is checked sets Causale to RF and then unchecks TC. TC's handler
        /// sees the flag and returns, so Causale stays RF instead of being reset to NONE.
        /// </summary>
        static bool checking;
        private void ChbRefused_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (checking)
                return;
            checking = true;
            // Unchecking the selected box leaves no reason chosen, so Causale goes back to NONE.
            if (e.Value == true)
            {
                Ret.Causale = App.EN_DEL_WARCODE.RF;
                ChbOther.IsChecked = false;
                ChbClosed.IsChecked = false;
                ChbWrongAddress.IsChecked = false;
                ChbNoClient.IsChecked = false;
                ChbUnreachable.IsChecked = false;
            }
            else
            {
                // This branch also runs for boxes cleared by another handler only when the flag is
                // not set. That is why the flag must wrap the clearing calls above.
                Ret.Causale = App.EN_DEL_WARCODE.NONE;
            }
            checking = false;
        }

        private void ChbClosed_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (checking)
                return;
            checking = true;
            if (e.Value == true)
            {
                Ret.Causale = App.EN_DEL_WARCODE.TC;
                ChbOther.IsChecked = false;
                ChbNoClient.IsChecked = false;
                ChbWrongAddress.IsChecked = false;
                ChbRefused.IsChecked = false;
                ChbUnreachable.IsChecked = false;
            }
            else
            {
                Ret.Causale = App.EN_DEL_WARCODE.NONE;
            }
            checking = false;
        }
        private void ChbOther_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (checking)
                return;
            checking = true;
            if (e.Value == true)
            {
                Ret.Causale = App.EN_DEL_WARCODE.AL;
                ChbClosed.IsChecked = false;
                ChbNoClient.IsChecked = false;
                ChbWrongAddress.IsChecked = false;
                ChbRefused.IsChecked = false;
                ChbUnreachable.IsChecked = false;
                // Choosing AL moves focus to the editor so the note can be typed right away.
                EditorOther.Focus();
            }
            else
            {
                Ret.Causale = App.EN_DEL_WARCODE.NONE;
            }
            checking = false;
        }

        private void ChbUnreachable_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (checking)
                return;
            checking = true;
            if (e.Value == true)
            {
                Ret.Causale = App.EN_DEL_WARCODE.DR;
                ChbOther.IsChecked = false;
                ChbNoClient.IsChecked = false;
                ChbClosed.IsChecked = false;
                ChbWrongAddress.IsChecked = false;
                ChbRefused.IsChecked = false;
            }
            else
            {
                Ret.Causale = App.EN_DEL_WARCODE.NONE;
            }
            checking = false;
        }

        private void ChbWrongAddress_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (checking)
                return;
            checking = true;
            if (e.Value == true)
            {
                Ret.Causale = App.EN_DEL_WARCODE.IS;
                ChbOther.IsChecked = false;
                ChbNoClient.IsChecked = false;
                ChbClosed.IsChecked = false;
                ChbRefused.IsChecked = false;
                ChbUnreachable.IsChecked = false;
            }
            else
            {
                Ret.Causale = App.EN_DEL_WARCODE.NONE;
            }
            checking = false;
        }

        private void ChbNoClient_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if (checking)
                return;
            checking = true;
            if (e.Value == true)
            {
                Ret.Causale = App.EN_DEL_WARCODE.CA;
                ChbOther.IsChecked = false;
                ChbClosed.IsChecked = false;
                ChbWrongAddress.IsChecked = false;
                ChbRefused.IsChecked = false;
                ChbUnreachable.IsChecked = false;
            }
            else
            {
                Ret.Causale = App.EN_DEL_WARCODE.NONE;
            }
            checking = false;
        }

        /// <summary>
        /// Tapping a reason's row toggles its box. The IsChecked change then goes through the
        /// matching CheckedChanged handler, which applies the one-box rule and updates Causale.
        /// </summary>
        private void RFTapped(object sender, EventArgs e)
        {
            if(Enabled)
                ChbRefused.IsChecked = !ChbRefused.IsChecked;
        }
        private void CATapped(object sender, EventArgs e)
        {
            if (Enabled)
                ChbNoClient.IsChecked = !ChbNoClient.IsChecked;
        }
        private void TCTapped(object sender, EventArgs e)
        {
            if (Enabled)
                ChbClosed.IsChecked = !ChbClosed.IsChecked;
        }
        private void DRTapped(object sender, EventArgs e)
        {
            if (Enabled)
                ChbUnreachable.IsChecked = !ChbUnreachable.IsChecked;
        }
        private void ISTapped(object sender, EventArgs e)
        {
            if (Enabled)
                ChbWrongAddress.IsChecked = !ChbWrongAddress.IsChecked;
        }
        /// <summary>
        /// Same pattern as the other tap handlers. When Enabled is false, taps do nothing.
        /// </summary>
        private void ALTapped(object sender, EventArgs e)
        {
            if(Enabled)
                ChbOther.IsChecked = !ChbOther.IsChecked;
        }
    }
}

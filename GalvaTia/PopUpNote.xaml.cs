/*
 * Shows a popup for editing a note and hands the outcome back as a task. A caller reads Result and
 * awaits it; OK pops the popup and completes the task with the edited Text, while Cancel completes
 * it with the note passed to the constructor. The page is its own binding context.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace GalvaTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpNote : Rg.Plugins.Popup.Pages.PopupPage
    {
        TaskCompletionSource<string> _taskCompletionSource;
        /// <summary>
        /// Each read replaces the completion source, so only the task from the latest read
        /// completes; if nothing has read it before a command runs, the field is null and no result
        /// is set.
        /// </summary>
        public Task<string> Result
        {
            get
            {
                _taskCompletionSource =
                    new TaskCompletionSource<string>();
                return _taskCompletionSource.Task;
            }
        }

        string oldNote;

        public ICommand OkCommand
        {
            get
            {
                return new Command(async () =>
                {
                    await Navigation.PopPopupAsync();
                    // The result is set only after the popup is closed, and the field is cleared
                    // so a second tap cannot complete the task twice.
                    if (_taskCompletionSource != null)
                    {                        
                        _taskCompletionSource.SetResult(Text);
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
                        // Cancel returns the original note and discards the edits.
                        _taskCompletionSource.SetResult(oldNote);
                        _taskCompletionSource = null;
                    }
                });
            }
        }

        string _Text;
        public string Text
        {
            get => _Text;
            set
            {
                _Text = value;
                // Passing null as the property name tells listeners that every property changed,
                // so all bindings refresh.
                OnPropertyChanged(null);
            }
        }

        bool _IsEnabled;
        public bool IsEnabled
        {
            get => _IsEnabled;
            set
            {
                _IsEnabled = value;
                OnPropertyChanged(null);
            }
        }

        public PopUpNote(string note, bool isEnabled)
        {
            InitializeComponent();

            Text = note;
            oldNote = note;
            IsEnabled = isEnabled;

            BindingContext = this;
        }
    }
}    

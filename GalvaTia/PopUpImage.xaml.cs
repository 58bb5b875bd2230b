/*
 * A popup page that shows one image with an optional description, binds to itself, and tells an
 * awaiting caller whether the photo was deleted. A caller reads Result to get a task. The close
 * button pops the popup and completes that task with false. The delete button asks for
 * confirmation, deletes the stored photo for the packing item, and completes the task with true
 * before popping. The static zoomed flag is toggled by both the tap handler and the tap command.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using GalvaTia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace GalvaTia
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpImage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Static, so the zoom state is shared by all instances and carries over from one popup to
        /// the next.
        /// </summary>
        public static bool zoomed;
        TaskCompletionSource<bool> _taskCompletionSource;
        private string oldNote;
        private ImageSource _Source;
        private string _Description;
        private bool _IsEnabled;
        private PackingViewModel Pm;
        private View content;

        public Task<bool> Result
        {
            get
            {
                // Each read replaces the pending source, so only the task from the latest read is
                // ever completed; read it once per popup.
                _taskCompletionSource = new TaskCompletionSource<bool>();
                return _taskCompletionSource.Task;
            }
        }
        public ImageSource Source
        {
            get
            {
                return _Source;
            }
            set
            {
                // Passing null raises change notification for all properties, so every binding
                // refreshes.
                _Source = value; OnPropertyChanged(null);
            }
        }
        public String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value; OnPropertyChanged(null);
            }
        }
        public bool IsEnabled
        {
            get
            {
                return _IsEnabled;
            }
            set
            {
                _IsEnabled = value; OnPropertyChanged(null);
            }
        }
        public ICommand TapCommand => new Command(() =>
        {   
            if (zoomed) zoomed = false;
            else
            {
                zoomed = true;
            }
        });

        /// <summary>
        /// Loads the photo for pm through DataManager and keeps pm so that delete can use its code.
        /// </summary>
        public PopUpImage(PackingViewModel pm, bool isEnabled, String description = null)
        {
            InitializeComponent();
            Pm = pm;
            Source = DataManager.Instance.GetPhoto(pm);
            Description = description;
            IsEnabled = isEnabled;
            BindingContext = this;
        }
        public PopUpImage(ImageSource source, String description = null)
        {
            InitializeComponent();
            // Pm stays null here, and IsEnabled keeps its default of false.
            Source = source;
            Description = description;
            BindingContext = this;
        }
        private void Tap_Tapped(object sender, EventArgs e)
        {
            if (zoomed) zoomed = false;
            else
            {
                zoomed = true;
            }

        }
        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
            // The field is cleared after SetResult, so this check stops a second completion from
            // throwing; if Result was never read, nothing is signalled.
            if (_taskCompletionSource != null)
            {
                _taskCompletionSource.SetResult(false);
                _taskCompletionSource = null;
            }

        }
        private async void DeleteButton_Clicked(object sender, EventArgs e)
        {
            if (await App.PopUpOkCancelMsg("Eliminare la foto?", false))
            {
                // The null-conditional passes null when the page was built without a view model.
                DataManager.Instance.DeletePhoto(Pm?.CodiceCollo);
                Source = null;
                DelButton.IsVisible = false;
                if (_taskCompletionSource != null)
                {
                    // Completing with true tells the caller the photo was removed; unlike close,
                    // this happens before the popup is popped.
                    _taskCompletionSource.SetResult(true);
                    _taskCompletionSource = null;
                }
                await Navigation.PopPopupAsync();
            }

        }
    }
}

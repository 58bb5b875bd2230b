/*
 * Adds a clear button to Android Entry controls: a delete icon at the end of the field that
 * empties the field when tapped. Attaching the effect adds a text watcher and a focus handler, and
 * detaching removes both. Either one shows the icon when there is text (the focus handler also
 * needs focus) and installs the touch listener. The touch listener clears the text when a finger
 * lifts over the icon's width at the right edge.
 */
using Xamarin.Forms.Platform.Android;
using AndroidEntry = Android.Widget.EditText;
using AView = Android.Views.View;
using Android.Widget;
using Android.Views;
using System;
using Java.Lang;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;

[assembly: Xamarin.Forms.ResolutionGroupName("it.obteren")]
[assembly: Xamarin.Forms.ExportEffect(typeof(GalvaTia.Droid.ClearEntryEffect), nameof(GalvaTia.Droid.ClearEntryEffect))]
namespace GalvaTia.Droid
{
    public class ClearEntryEffect : PlatformEffect
    {
        bool _attached = false;
        /// <summary>
        /// Kept so that OnDetached removes the same watcher instance that was added.
        /// </summary>
        OnTextChangedListener _textChangedListener;

        public static void Initialize() { }

        public ClearEntryEffect()
        {

        }

        protected override void OnAttached()
        {
            ConfigureControl();
        }

        protected override void OnDetached()
        {
            ((TextView)Control).RemoveTextChangedListener(_textChangedListener);
            Control.FocusChange -= EditText_FocusChange;
        }

        void ConfigureControl()
        {
            var editText = (AndroidEntry)Control;
            _textChangedListener = new OnTextChangedListener(editText);
            editText.AddTextChangedListener(_textChangedListener);
            editText.FocusChange += EditText_FocusChange;
        }

        void EditText_FocusChange(object sender, AView.FocusChangeEventArgs e)
        {
            AndroidEntry entry = (AndroidEntry)sender;

            // Losing focus removes every compound drawable; gaining focus shows the icon only when
            // the field already has text.
            if (!e.HasFocus)
            {
                entry.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, 0, 0);
            }
            else
            {
                if (entry.Text.Length > 0)
                {
                    entry.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.ic_delete_gray_18dp, 0);
                    // SetOnTouchListener replaces any earlier listener, so repeated focus and text
                    // changes do not stack listeners.
                    entry.SetOnTouchListener(new OnDrawableTouchListener());
                }
            }
        }
    }

    public class OnTextChangedListener : Java.Lang.Object, ITextWatcher
    {
        AndroidEntry _editText;

        public OnTextChangedListener(AndroidEntry editText)  
        {
            _editText = editText;

            // The icon is shown at once when the field already has text and focus at attach time,
            // because no text change will fire for that text.
            if (editText.Text.Length > 0 && editText.HasFocus)
            {
                editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.ic_delete_gray_18dp, 0);
            }
        }

        public void AfterTextChanged(IEditable s)
        {
            
        }

        public void BeforeTextChanged(ICharSequence s, int start, int count, int after)
        {
            
        }

        public void OnTextChanged(ICharSequence s, int start, int before, int count)
        {
            // Clearing the text, including through the icon, hides the icon again.
            if (s.Length() == 0)
            {
                _editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, 0, 0);
                return;
            }

            _editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.ic_delete_gray_18dp, 0);
            _editText.SetOnTouchListener(new OnDrawableTouchListener());
        }
    }

    public class OnDrawableTouchListener : Java.Lang.Object, AView.IOnTouchListener
    {
        public bool OnTouch(AView v, MotionEvent e)
        {
            // Only the finger-up event is handled, so one tap clears the field once.
            if (v is AndroidEntry && e.Action == MotionEventActions.Up)
            {
                AndroidEntry editText = (AndroidEntry)v;
                if (!string.IsNullOrEmpty(editText.Text))
                    editText.SetCompoundDrawablesRelativeWithIntrinsicBounds(0, 0, Resource.Drawable.ic_delete_gray_18dp, 0);

                // Index 2 is the right-side drawable. Example: a 400 px wide field with a 48 px
                // icon clears on touches at x of 352 or more.
                if (editText.Text.Length > 0 && editText.GetCompoundDrawables()[2] != null)
                {
                    int xTouchCoordinates = editText.Width - editText.GetCompoundDrawables()[2].Bounds.Width();

                    if (e.GetX() >= xTouchCoordinates)
                    {
                        editText.Text = string.Empty;
                        // Returning true consumes the touch; touches elsewhere return false, so
                        // normal cursor handling still runs.
                        return true;
                    }
                }
            }
            return false;
        }
    }
}

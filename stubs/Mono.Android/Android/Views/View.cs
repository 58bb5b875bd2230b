// Stand-in for android.view.View and ViewGroup: a view of an activity's window. Nothing is drawn on
// this phone; a view keeps the state the app's renderers and effects set on it (background, focus,
// touch listener; nothing lays it out, so its position stays 0) and raises its events when that
// state changes.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        IOnTouchListener touchListener;
        bool hasFocus;

        public View(Context context) => Context = context;

        /// <summary>The view of the phone's window that holds the focus, if any.</summary>
        internal static View Focused { get; private set; }

        public Context Context { get; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Enabled { get; set; } = true;
        public Drawable Background { get; private set; }
        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
        public int Width => Right - Left;

        /// <summary>The token of the window the view is in: its activity.</summary>
        public Android.OS.IBinder WindowToken { get; } = new Android.OS.Binder();

        public bool HasFocus => hasFocus;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public void SetBackground(Drawable background) => Background = background;

        public void SetBackgroundColor(Color color)
        {
            var drawable = new ColorDrawable();
            drawable.SetColor(color);
            Background = drawable;
        }

        public float GetX() => Left;
        public float GetY() => Top;

        public bool RequestFocus()
        {
            if (!Focusable || !Enabled)
                return false;
            if (Focused == this)
                return true;
            var previous = Focused;
            Focused = this;
            previous?.SetFocus(false);
            SetFocus(true);
            return true;
        }

        public void ClearFocus()
        {
            if (Focused != this)
                return;
            Focused = null;
            SetFocus(false);
        }

        void SetFocus(bool focus)
        {
            hasFocus = focus;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(focus));
        }

        public void SetOnTouchListener(IOnTouchListener listener) => touchListener = listener;

        /// <summary>A touch on the view goes to its touch listener first.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e) => Enabled && touchListener != null && touchListener.OnTouch(this, e);

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;
            public bool HasFocus { get; }
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }
    }

    /// <summary>A view that holds other views (renderers are view groups).</summary>
    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
    }

    /// <summary>A touch: what it is and where, in the view's coordinates.</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float x, y;

        MotionEvent(MotionEventActions action, float x, float y)
        {
            Action = action;
            this.x = x;
            this.y = y;
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent(action, x, y);

        public MotionEventActions Action { get; }
        public float GetX() => x;
        public float GetY() => y;
    }

    public enum Keycode
    {
        Back = 4,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public sealed class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1,
        NotAlways = 2,
    }

    /// <summary>The phone's soft keyboard (Android.Phone.KeyboardShown).</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>Hides the keyboard; true if it was shown.</summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            if (windowToken == null || !Phone.KeyboardShown)
                return false;
            Phone.KeyboardShown = false;
            Phone.NotifyScreenChanged();
            return true;
        }
    }
}

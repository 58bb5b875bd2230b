// Stand-in for android.app.Dialog and AlertDialog(.Builder): a dialog window shown on the phone's
// screen as an Overlay (Kind "alert") whose buttons a finger taps; the back key cancels it.
using System;
using Android.Content;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        protected readonly Overlay Overlay = new Overlay { Kind = "alert" };
        readonly Activity owner;

        public Dialog(Context context) => owner = context as Activity;

        public bool IsShowing { get; private set; }

        public void SetCancelable(bool flag) => Overlay.Cancelable = flag;

        public void Show()
        {
            if (IsShowing)
                return;
            IsShowing = true;
            owner?.Dialogs.Add(this);
            Overlay.Cancelled = () => Closed();
            Phone.MainThread.Invoke(() => Phone.Show(Overlay));
        }

        public void Dismiss()
        {
            if (!IsShowing)
                return;
            Closed();
            Phone.MainThread.Invoke(() => Phone.Dismiss(Overlay));
        }

        protected void Closed()
        {
            IsShowing = false;
            owner?.Dialogs.Remove(this);
        }
    }

    public class AlertDialog : Dialog
    {
        public const int ButtonPositive = -1;
        public const int ButtonNegative = -2;

        /// <summary>
        /// The constructor is private, so only Builder.Create makes one. Android's AlertDialog
        /// constructors are protected and open to subclasses.
        /// </summary>
        AlertDialog(Context context) : base(context)
        {
        }

        void AddButton(string text, int which, EventHandler<DialogClickEventArgs> handler) =>
            Overlay.Buttons.Add(new System.Collections.Generic.KeyValuePair<string, Action>(text, () =>
            {
                // Closed runs before the handler, so IsShowing is already false inside the click
                // handler. On Android the listener runs first and the dismiss follows it.
                Closed();
                handler?.Invoke(this, new DialogClickEventArgs(which));
            }));

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            string title, message, positive, negative;
            EventHandler<DialogClickEventArgs> onPositive, onNegative;

            public Builder(Context context) => this.context = context;

            public Builder SetTitle(string title)
            {
                this.title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                this.message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                positive = text;
                onPositive = handler;
                return this;
            }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                negative = text;
                onNegative = handler;
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context);
                dialog.Overlay.Title = title;
                dialog.Overlay.Message = message;
                if (positive != null)
                    dialog.AddButton(positive, ButtonPositive, onPositive);
                if (negative != null)
                    dialog.AddButton(negative, ButtonNegative, onNegative);
                return dialog;
            }
        }
    }
}

// Stand-in for android.widget.Toast: a short message on the phone's screen (an Overlay of Kind
// "toast", also written to the phone's log) that goes away by itself after 2 s (Short) or 3.5 s (Long).
using System.Threading;
using Android.Content;

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        readonly ToastLength duration;

        Toast(string text, ToastLength duration)
        {
            this.text = text;
            this.duration = duration;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public void Show()
        {
            var overlay = new Overlay { Kind = "toast", Message = text, Cancelable = false };
            Phone.Log("toast", text);
            Phone.MainThread.Post(() => Phone.Show(overlay));
            Timer timer = null;
            timer = new Timer(_ =>
            {
                timer.Dispose();
                Phone.MainThread.Post(() => Phone.Dismiss(overlay));
            }, null, duration == ToastLength.Long ? 3500 : 2000, Timeout.Infinite);
        }
    }
}

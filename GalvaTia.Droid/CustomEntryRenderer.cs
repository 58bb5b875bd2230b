/*
 * Android renderer for CustomEntry that swaps the native EditText background for a transparent
 * GradientDrawable, so the field draws no default background of its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Widget;
using Android.Graphics.Drawables;
using Android.Graphics;

[assembly: ExportRenderer(typeof(GalvaTia.CustomEntry), typeof(GalvaTia.Droid.CustomEntryRenderer))]

namespace GalvaTia.Droid
{
    public class CustomEntryRenderer : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Styling runs only when a native control exists to receive the new background.
            if (Control != null)
            {
                GradientDrawable gd = new GradientDrawable();
                gd.SetColor(global::Android.Graphics.Color.Transparent);
                this.Control.SetBackground(gd);
            }
        }
        public CustomEntryRenderer(Context context) : base(context)
        {
        }
    }
}

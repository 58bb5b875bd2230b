/*
 * Android page renderer for ContentBasePage that makes the native page view focusable, both
 * normally and in touch mode, so the page itself can hold input focus.
 */
using Android.Content;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.App;
using Android.Runtime;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Views;
using Android.Graphics;

[assembly: ExportRenderer(typeof(GalvaTia.ContentBasePage), typeof(GalvaTia.Droid.ContentBasePageRenderer))]
namespace GalvaTia.Droid
{
    public class ContentBasePageRenderer : Xamarin.Forms.Platform.Android.PageRenderer
    {
        public ContentBasePageRenderer(Context context) : base(context)
        {

            Focusable = true;
            FocusableInTouchMode = true;
        }
    }
}

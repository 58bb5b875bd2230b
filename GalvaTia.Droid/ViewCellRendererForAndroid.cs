/*
 * Renderer for every ViewCell on Android that paints the native cell red while it counts as
 * selected and transparent otherwise. GetCellCore stores the native view it builds, and
 * OnCellPropertyChanged recolors that stored view.
 */
using System.ComponentModel;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using GalvaTia.Droid;

[assembly: ExportRenderer(typeof(ViewCell), typeof(ViewCellRendererForAndroid))]
namespace GalvaTia.Droid
{
    public class ViewCellRendererForAndroid : ViewCellRenderer
    {
        private Android.Views.View _cellCore;
        private bool _selected;
        protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
        {
            _cellCore = base.GetCellCore(item, convertView, parent, context);

            return _cellCore;
        }

        protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnCellPropertyChanged(sender, args);

            if (args.PropertyName == "IsSelected")
            {
                // The colour follows a flag flipped on every IsSelected notification: the first
                // gives red, the next transparent, and so on in turn.
                _selected = !_selected;
                if (_selected)
                {
                    _cellCore.SetBackgroundColor(Android.Graphics.Color.Red);
                }
                else
                {
                    _cellCore.SetBackgroundColor(Android.Graphics.Color.Transparent);
                }
            }

        }
    }
}

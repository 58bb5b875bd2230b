/*
 * Adds a bindable BorderVisible flag, defaulting to true, to the Xamarin.Forms text entry.
 */
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using FFImageLoading;
using Newtonsoft.Json;
using System.Dynamic;


namespace GalvaTia
{
    public class CustomEntry : Entry
    {
        /// <summary>
        /// Registered as attached on BindableObject, so other bindable objects can carry it too.
        /// </summary>
        public static BindableProperty BorderVisibleProperty =
                    BindableProperty.CreateAttached("BorderVisible", typeof(bool), typeof(BindableObject), true);

        public bool BorderVisible
        {
            get { return (bool)GetValue(BorderVisibleProperty); }
            set { SetValue(BorderVisibleProperty, value); }
        }

    }
}

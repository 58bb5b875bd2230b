/*
 * Maps a date to a background colour: null gives red, DateTime.MinValue gives a fixed hex colour,
 * and any other date gives transparent.
 */
using Xamarin.Forms;
using System;
using System.Globalization;

namespace GalvaTia
{
    public class DateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Color.Red;
            }
            else
            {
                // A non-null value that is not a DateTime throws InvalidCastException here.
                if ((DateTime)value == DateTime.MinValue)
                {
                    return Color.FromHex("#FFC69D");
                }
                else
                {
                    return Color.Transparent;
                }
            }
        }
        /// <summary>
        /// One-way only; a two-way binding cannot write a colour back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

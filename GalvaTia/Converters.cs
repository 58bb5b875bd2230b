using System;
using System.Globalization;
using GalvaTia.ViewModels;
using Xamarin.Forms;

namespace GalvaTia
{
    /// <summary>
    /// True becomes false and false becomes true.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    /// <summary>
    /// True when the value is null.
    /// </summary>
    public class ObjIsNullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value == null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// True when the value is set.
    /// </summary>
    public class ObjNotNullToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value != null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A filled text (such as the SMS number sent) gives the SMS colour, an empty one no colour.
    /// </summary>
    public class FullToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            string.IsNullOrWhiteSpace(value?.ToString()) ? Color.Transparent : Color.FromHex(ColorUtility.SMSColorHex);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A parcel's state to the colour of its card.
    /// </summary>
    public class PackStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            Color.FromHex(value is EN_PACK_STATE state && state == EN_PACK_STATE.DELIVERED ? ColorUtility.DeliveredColorHex : ColorUtility.ToDeliverColorHex);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A delivery's state to its colour.
    /// </summary>
    public class DeliveryStateToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value is EN_DELIVER_STATE state ? state : EN_DELIVER_STATE.TODELIVER)
            {
                case EN_DELIVER_STATE.DELIVERED:
                    return Color.FromHex(ColorUtility.DeliveredColorHex);
                case EN_DELIVER_STATE.NOTDELIVERED:
                    return Color.FromHex(ColorUtility.NotDeliveredColorHex);
                default:
                    return Color.FromHex(ColorUtility.ToDeliverColorHex);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A count greater than zero is true.
    /// </summary>
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is int count && count > 0;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// A date to its text; the empty date (DateTime.MinValue) gives no text.
    /// </summary>
    public class OutDateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTime date && date != DateTime.MinValue ? date.ToString(parameter as string ?? "dd/MM/yyyy HH:mm", culture) : string.Empty;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// An enabled element is opaque, a disabled one faded.
    /// </summary>
    public class EnabledToOpacityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool enabled && enabled ? 1d : 0.4d;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// An enabled element takes its space, a disabled one none.
    /// </summary>
    public class EnabledToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is bool enabled && enabled ? GridLength.Star : new GridLength(0);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}

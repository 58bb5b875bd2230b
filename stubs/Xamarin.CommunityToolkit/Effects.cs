// Stand-in for Xamarin.CommunityToolkit's effects used by the app, as attached properties on any
// view: IconTintColorEffect.TintColor (the colour an icon is drawn in), LongPressedEffect.Command
// and CommandParameter (what a long press runs: the phone's "hold" reads them and executes the
// command) and CornerRadiusEffect.CornerRadius (the rounding of a view's corners).
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
    public static class IconTintColorEffect
    {
        /// <summary>
        /// In this stub the property only stores the colour and has no change callback, so no icon
        /// is recoloured; the toolkit's TintColor attaches an effect to the view when set.
        /// </summary>
        public static readonly BindableProperty TintColorProperty = BindableProperty.CreateAttached(
            "TintColor", typeof(Color), typeof(IconTintColorEffect), Color.Default);

        public static Color GetTintColor(BindableObject element)
        {
            return (Color)element.GetValue(TintColorProperty);
        }

        public static void SetTintColor(BindableObject element, Color value)
        {
            element.SetValue(TintColorProperty, value);
        }
    }

    public static class LongPressedEffect
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached(
            "Command", typeof(ICommand), typeof(LongPressedEffect), null);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached(
            "CommandParameter", typeof(object), typeof(LongPressedEffect), null);

        public static ICommand GetCommand(BindableObject element)
        {
            return (ICommand)element.GetValue(CommandProperty);
        }

        public static void SetCommand(BindableObject element, ICommand value)
        {
            element.SetValue(CommandProperty, value);
        }

        public static object GetCommandParameter(BindableObject element)
        {
            return element.GetValue(CommandParameterProperty);
        }

        public static void SetCommandParameter(BindableObject element, object value)
        {
            element.SetValue(CommandParameterProperty, value);
        }
    }

    public static class CornerRadiusEffect
    {
        /// <summary>
        /// This stub only stores the radius, whereas the toolkit's CornerRadius adds an effect to
        /// the view that rounds its corners.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.CreateAttached(
            "CornerRadius", typeof(CornerRadius), typeof(CornerRadiusEffect), default(CornerRadius));

        public static CornerRadius GetCornerRadius(BindableObject element)
        {
            return (CornerRadius)element.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(BindableObject element, CornerRadius value)
        {
            element.SetValue(CornerRadiusProperty, value);
        }
    }
}

// Stand-in for Xamarin.Forms.Maps' Pin and PinType: a marker at a position, with a label and an
// address.
namespace Xamarin.Forms.Maps
{
    public enum PinType
    {
        Generic,
        Place,
    }

    public class Pin
    {
        public string Label { get; set; }

        public string Address { get; set; }

        public Position Position { get; set; }

        public PinType Type { get; set; }
    }
}

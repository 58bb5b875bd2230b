// Stand-in for android.net.Uri: an immutable URI reference (content://, file://, market://, https://).
namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) => this.text = text;

        /// <summary>
        /// Null throws IllegalArgumentException here, whereas Android throws NullPointerException.
        /// </summary>
        public static Uri Parse(string uriString) =>
            new Uri(uriString ?? throw new Java.Lang.IllegalArgumentException("uriString"));

        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);

        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

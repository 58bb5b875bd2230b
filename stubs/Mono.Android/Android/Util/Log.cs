// Stand-in for android.util.Log (logcat): each line goes into the phone's log, kind "logcat".
namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);

        static int Write(string level, string tag, string msg)
        {
            var line = level + "/" + tag + ": " + msg;
            Android.Phone.Log("logcat", line);
            return line.Length;
        }
    }
}

// Stand-in for Xamarin's Android.Util.LogPriority (the Android log levels), which the log calls
// name. Only the levels the program uses; values as on Android.
namespace Android.Util
{
    public enum LogPriority
    {
        Info = 4,
        Error = 6
    }
}

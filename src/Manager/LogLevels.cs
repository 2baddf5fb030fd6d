namespace DorreZo.Manager
{
    /// <summary>
    /// Names that log calls pass as the second argument of LogManager.Log(string, int). That
    /// argument is the stack-frame skip level, so each one is 1: the caller's own module and
    /// method are logged.
    /// </summary>
    public static class LOG_TYPE
    {
        public const int CONFIG = 1;
    }

    public static class LogFile
    {
        public const int ERROR_LOG = 1;
    }

    public static class Constant
    {
        public static class Severity
        {
            public const int Error = 1;
        }
    }
}

namespace DorreZo.Utils
{
    /// <summary>
    /// Skip level 1 of LogManager.Log(string, int): the caller's own frame.
    /// </summary>
    public static class LogLevel
    {
        public const int ERROR = 1;
    }
}

namespace DorreZo.Logging
{
    /// <summary>
    /// Skip level 1 of LogManager.Log(string, int): the caller's own frame.
    /// </summary>
    public static class Log
    {
        public const int INFO = 1;
    }
}

/*
 * Numeric log levels, from Trace at 0 up to Error at 5.
 */
namespace RemotelyOS7.Core
{
    public enum LogLevel
    {
        Trace=0,
        Fatal=1,
        Debug = 2,
        Info=3,
        Warning = 4,
        Error = 5,
    }
}

using System;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 默认日志记录器
    /// </summary>
    public class DefaultLogger : ILogger
    {
        private readonly string name;
        private readonly StringLogDelegate log;
        private readonly LogLevel level;

        /// <summary>
        /// 创建日志记录器
        /// </summary>
        /// <param name="name"></param>
        /// <param name="log"></param>
        /// <param name="level"></param>
        public DefaultLogger(string name, StringLogDelegate log, LogLevel level)
        {
            this.name = name;
            this.log = log;
            this.level = level;
        }

        public void Trace(string o) => Write(LogLevel.Trace, o);
        public void Fatal(string o) => Write(LogLevel.Fatal, o);
        public void Debug(string o) => Write(LogLevel.Debug, o);
        public void Info(string o) => Write(LogLevel.Info, o);
        public void Warn(string o) => Write(LogLevel.Warning, o);
        public void Error(string o) => Write(LogLevel.Error, o);

        private void Write(LogLevel logLevel, string o)
        {
            // Filtering depends on the numeric order of LogLevel. Messages at or above the
            // configured level are written and lower ones are dropped.
            if (logLevel >= level)
            {
                // Timestamps use local time with milliseconds.
                log($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{logLevel}] {name}: {o}");
            }
        }
    }
}

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 默认日志记录器工厂
    /// </summary>
    public class DefaultLoggerFactory : ILoggerFactory
    {
        private readonly StringLogDelegate? log;
        private readonly LogLevel level;

        /// <summary>
        /// 创建日志记录器工厂
        /// </summary>
        /// <param name="log">日志输出，默认输出到控制台</param>
        /// <param name="level">最低输出级别</param>
        public DefaultLoggerFactory(StringLogDelegate? log = null, LogLevel level = LogLevel.Info)
        {
            this.log = log;
            this.level = level;
        }

        public ILogger CreateLogger<T>()
        {
            // Only the simple type name is used, without namespace or generic arguments.
            return CreateLogger(typeof(T).Name);
        }

        public ILogger CreateLogger(string name)
        {
            // A null delegate falls back to Console.WriteLine, so every logger created here has an
            // output.
            return new DefaultLogger(name, log ?? System.Console.WriteLine, level);
        }
    }
}

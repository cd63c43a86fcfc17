namespace RemotelyOS7.Core
{
    /// <summary>
    /// 创建日志记录器
    /// </summary>
    public interface ILoggerFactory
    {
        /// <summary>
        /// 根据声明类创建
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        ILogger CreateLogger<T>();
        
        /// <summary>
        /// 根据名称创建
        /// </summary>
        /// <returns></returns>
        ILogger CreateLogger(string name);
    }

    /// <summary>
    /// 日志记录器
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// 追踪
        /// </summary>
        /// <param name="o"></param>
        void Trace(string o);
        /// <summary>
        /// 致命
        /// </summary>
        /// <param name="o"></param>
        void Fatal(string o);
        /// <summary>
        /// 调试
        /// </summary>
        /// <param name="o"></param>
        void Debug(string o);
        /// <summary>
        /// 消息
        /// </summary>
        /// <param name="o"></param>
        void Info(string o);
        /// <summary>
        /// 警告
        /// </summary>
        /// <param name="o"></param>
        void Warn(string o);
        /// <summary>
        /// 报错
        /// </summary>
        /// <param name="o"></param>
        void Error(string o);
    }
}

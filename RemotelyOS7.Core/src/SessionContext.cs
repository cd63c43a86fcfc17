namespace RemotelyOS7.Core
{
    /// <summary>
    /// 会话上下文
    /// </summary>
    public class SessionContext
    {
        /// <summary>
        /// 存储池
        /// </summary>
        public Store Store { get; }
        /// <summary>
        /// 通讯管理器
        /// </summary>
        public IController Controller { get; }
        /// <summary>
        /// 会话
        /// </summary>
        public IPacketReaderConnection NetworkConnection { get; }

        /// <summary>
        /// 创建上下文
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="networkConnection"></param>
        /// <param name="store"></param>
        public SessionContext(IController controller, IPacketReaderConnection networkConnection, Store store)
        {
            // Store is a reference type, so changes made through this context are seen by everyone
            // holding the same Store. No argument is checked for null.
            Store = store;
            Controller = controller;
            NetworkConnection = networkConnection;
        }
    }
}

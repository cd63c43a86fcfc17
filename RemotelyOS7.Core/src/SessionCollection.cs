/*
 * Thread-safe map from connection id to SessionContext. Join wires a controller to its connection,
 * a fresh Store and this map before registering it. Leave stops the connection, removes the entry
 * and stops the controller.
 */
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 会话容器
    /// </summary>
    public class SessionCollection:ConcurrentDictionary<long,SessionContext>,ISessionCollection
    {
        /// <summary>
        /// 把控制器绑定到连接，并加入会话
        /// </summary>
        internal void Join(IController controller, IPacketReaderConnection connection)
        {
            controller.Connection = connection;
            controller.Store = new Store();
            controller.AllSessions = this;
            // The indexer overwrites, so joining with a ConnectionId that is already present
            // replaces that session without stopping its controller.
            this[connection.ConnectionId] = new SessionContext(controller, connection, controller.Store);
        }

        /// <summary>
        /// 关闭连接，移出会话并停止其控制器
        /// </summary>
        internal async Task Leave(IPacketReaderConnection connection)
        {
            await connection.StopAsync();
            // The controller is stopped only if its entry was still present, so a repeated Leave
            // stops it at most once, though StopAsync is still called on the connection each time.
            if (TryRemove(connection.ConnectionId, out var session))
            {
                await session.Controller.OnStop();
            }
        }
    }
}

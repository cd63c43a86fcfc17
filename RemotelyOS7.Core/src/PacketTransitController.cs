using System;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 服务端控制器基类，可将信息包转发给目标连接
    /// </summary>
    public abstract class PacketTransitController : PacketControllerBase
    {
        /// <summary>
        /// 原创控制器：所有信息包都由自己处理，不转发
        /// </summary>
        public virtual bool IsOriginal => true;

        /// <summary>
        /// 是否允许会话的请求传递到当前控制器
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public abstract Task<bool> CanTransit(IPacketReader packet, SessionContext session);

        /// <summary>
        /// 目标为0或原创控制器时处理信息包，否则转发给目标连接并将响应交回发送者
        /// </summary>
        /// <param name="packet"></param>
        /// <returns></returns>
        internal async Task OnTransitHandle(IPacketReader packet)
        {
            var header = packet.Header.ToHeader<NormHeader>();
            // Target 0 addresses the server itself.
            if (IsOriginal || header.Target == 0)
            {
                await OnPacketHandle(packet);
                return;
            }
            var sessions = ((IController)this).AllSessions;
            // All four must hold: both sessions exist, the target's controller can transit, and it
            // accepts the sender. Otherwise the sender gets ServRejected.
            if (sessions.TryGetValue(header.Target, out var target) &&
                sessions.TryGetValue(Connection.ConnectionId, out var self) &&
                target.Controller is PacketTransitController next &&
                await next.CanTransit(packet, self))
            {
                // Forwarding runs off the read loop, so waiting on the target's reply never stalls
                // reading from this connection.
                _ = Task.Run(async () =>
                {
                    // Reusing the message id lets the target's reply match. With no timeout, this
                    // waits for the reply or for the target's disconnect, which gives null.
                    var reply = await target.NetworkConnection.RequestDataAsync(packet.MessageId, packet.Buffer, header.Target, header.Switchs, header.QoS);
                    if (reply == null)
                    {
                        await Connection.SendAsync(packet.MessageId, Array.Empty<byte>(), 0, Switch.ServRejected, header.QoS);
                        return;
                    }
                    var replyHeader = reply.Header.ToHeader<NormHeader>();
                    // The reply goes back to the sender with target 0, keeping the target's
                    // switches and QoS.
                    await Connection.SendAsync(packet.MessageId, reply.Buffer, 0, replyHeader.Switchs, replyHeader.QoS);
                });
                return;
            }
            await Connection.SendAsync(packet.MessageId, Array.Empty<byte>(), 0, Switch.ServRejected, header.QoS);
        }
    }
}

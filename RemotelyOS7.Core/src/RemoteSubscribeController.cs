/*
 * Subscriber-side base for the remote publish/subscribe scheme. OnStart requires a numeric
 * "PublishId" entry in the client context header and stores it, and the RequestAsync helpers
 * address their requests to that publisher id. Each incoming packet goes to the subclass's
 * OnDataHandle and is then always read to its end, even when the handler throws. No reply is sent
 * for incoming packets.
 */
using System.Threading;
using System.Threading.Tasks;
using RemotelyOS7.Core.Enums;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 用于对接 <see cref="RemotePublishController" />
    /// <br/>
    /// 订阅/发布方案
    /// <br/>
    /// 允许通过<see cref="RequestAsync(System.Byte[],System.Int32)"/>向发布方发送请求
    /// </summary>
    public abstract class RemoteSubscribeController:PacketCommonController
    {
        /// <summary>
        /// Written only by OnStart when it parses the "PublishId" header, and 0 until then.
        /// </summary>
        private long publishId;

        /// <inheritdoc />
        protected abstract Task OnDataHandle(IPacketReader reader);

        ///<inheritdoc />
        public sealed override ControlleRole Role
        {
            get { return ControlleRole.Subscribe; }
        }
        /// <summary>
        /// 发布端ID
        /// </summary>
        public long PublishId => publishId;
        /// <summary>
        /// 处理信息包
        /// </summary>
        /// <param name="dataPacket"></param>
        /// <returns></returns>
        public sealed override async Task OnPacketHandle(IPacketReader dataPacket)
        {
            try
            {
                // Whatever the handler leaves unread is drained in the finally block.
                await OnDataHandle(dataPacket);
            }
            finally
            {
                // Placed in finally so a throwing handler still drains the packet. The handler's
                // exception propagates after this wait completes.
                await dataPacket.WaitReadToEndAsync(CancellationToken.None);
            }
        }
        /// <summary>
        /// 启动
        /// </summary>
        /// <returns></returns>
        public sealed override async Task OnStart()
        {
            //绑定的发布端ID
            if (!Connection.ClientContext.Header.TryGetValue("PublishId",out var idstr) || !long.TryParse(idstr, out publishId))
                throw new NetworkConnectInternalException("publish id not vaild！");
            
            // Reached only after PublishId has parsed. A missing or non-numeric value throws
            // NetworkConnectInternalException before this point, so neither the hooks nor the base
            // start run.
            Connection.ClientContext.PacketReadOnlyHead = false;

            // The hook runs before the base start.
            await OnBegin();

            await base.OnStart();
        }
        /// <summary>
        /// 结束
        /// </summary>
        /// <returns></returns>
        public sealed override async Task OnStop()
        {
            // The hook runs before the base stop.
            await OnEnd();
            
            await base.OnStop();
        }
        /// <summary>
        /// 开始事件
        /// </summary>
        /// <returns></returns>
        protected virtual Task OnBegin()
        {
            return Task.CompletedTask;
        }
        /// <summary>
        /// 结束事件
        /// </summary>
        /// <returns></returns>
        protected virtual Task OnEnd()
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc cref="IPacketReaderConnection.RequestAsync(System.Int32,byte[],long,RemotelyOS7.Core.Switch,RemotelyOS7.Core.QoS,System.Int32)"/>
        protected Task<Response> RequestAsync(int messageId, byte[] data, int timeout = -1)
        {
            // The request is addressed to the stored publisher id with QoS1. For example, a header
            // PublishId of "42" sends it to 42.
            return Connection.RequestAsync(messageId, data, PublishId, Switch.None, QoS.QoS1, timeout: timeout);
        }
        
        /// <inheritdoc cref="IPacketReaderConnection.RequestAsync(System.Byte[],long,RemotelyOS7.Core.Switch,RemotelyOS7.Core.QoS,System.Int32)"/>
        protected Task<Response> RequestAsync(byte[] data, int timeout = -1)
        {
            // The same as above, without a caller-chosen message id.
            return Connection.RequestAsync(data, PublishId, Switch.None, QoS.QoS1, timeout: timeout);
        }
    }
}

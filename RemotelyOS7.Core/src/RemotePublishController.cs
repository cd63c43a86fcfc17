/*
 * Publisher-side base for the remote publish/subscribe scheme. Each packet's header is decoded as
 * a NormHeader. Packets flagged Nores go to OnNoresDataHandle with no reply. All others go to
 * OnDataHandle, and its Response is sent back under the request's MessageId once the packet has
 * been read to its end. Failures are logged and answered with Switch.Exception. The Publish
 * helpers send unsolicited packets to target 0. OnStart and OnStop run the subclass hooks before
 * the base logic.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RemotelyOS7.Core.Enums;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 用于对接 <see cref="RemoteSubscribeController" />
    /// <br />
    /// 订阅/发布方案
    /// </summary>
    public abstract class RemotePublishController : PacketCommonController
    {
        /// <summary>
        /// 发布ID
        /// </summary>
        public long Pulish_Id => Connection.ConnectionId;

        /// <inheritdoc />
        protected abstract Task<Response> OnDataHandle(IPacketReader reader);

        ///<inheritdoc />
        public sealed override ControlleRole Role
        {
            get { return ControlleRole.Publish; }
        }

        /// <summary>
        /// 处理信息包
        /// </summary>
        /// <param name="dataPacket"></param>
        /// <returns></returns>
        public sealed override async Task OnPacketHandle(IPacketReader dataPacket)
        {
            try
            {
                // The raw header bytes are parsed into a NormHeader only so that its switch flags
                // can be read.
                var header = dataPacket.Header.ToHeader<NormHeader>();
                // HasFlag is a bit test against 36 (bits 4 and 32). Nores|OK (37) therefore
                // matches, while Exception (68) shares only bit 4 and does not.
                if (header.Switchs.HasFlag(Switch.Nores))
                {
                    // Returning here skips both the reply and the WaitReadToEndAsync below, so
                    // reading the rest of the packet is left to this hook.
                    await OnNoresDataHandle(dataPacket);
                    return;
                }

                var response = await OnDataHandle(dataPacket);
                // A null response sends nothing. A reply goes out only after the packet body has
                // been fully read; if that wait reports false, no reply is sent.
                if (response != null && await dataPacket.WaitReadToEndAsync(CancellationToken.None))
                    await Connection.SendAsync(dataPacket.MessageId, response.Data, 0,
                        response ? Switch.OK : Switch.No, QoS.QoS1);
            }
            catch (Exception e)
            {
                // The error reply has an empty body and carries only the Exception switch,
                // addressed to target 0.
                Logger?.Error("RemotePublishController OnDataHandle Err:" + e.Message + e.StackTrace);
                await Connection.SendAsync(dataPacket.MessageId, Array.Empty<byte>(), 0, Switch.Exception,
                    QoS.QoS1);
            }
        }

        /// <summary>
        /// 处理无响应请求
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        protected virtual Task OnNoresDataHandle(IPacketReader reader)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// 协议启动
        /// </summary>
        /// <returns></returns>
        public sealed override async Task OnStart()
        {
            // Set before the hooks and the base start run.
            Connection.ClientContext.PacketReadOnlyHead = false;

            // The subclass hook runs first and the base start second, the opposite order to
            // RemoteCommandController.
            await OnBegin();

            await base.OnStart();
        }

        /// <summary>
        /// 结束
        /// </summary>
        /// <returns></returns>
        public sealed override async Task OnStop()
        {
            // The subclass hook runs before the base stop, and the base stop waits for it to
            // finish.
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

        /// <inheritdoc cref="IPacketReaderConnection.SendAsync(System.Int32,byte[],long,RemotelyOS7.Core.Switch,RemotelyOS7.Core.QoS)" />
        protected Task<int> Publish(int messageId, byte[] data, QoS qoS)
        {
            // Always sent to target 0 with Switch.None. Only the QoS is chosen by the caller.
            return Connection.SendAsync(messageId, data, 0, Switch.None, qoS);
        }
        /// <inheritdoc cref="IPacketReaderConnection.SendAsync(byte[],long,RemotelyOS7.Core.Switch,RemotelyOS7.Core.QoS)" />
        protected Task<int> Publish(byte[] data, QoS qoS)
        {
            // The same as above, without a caller-chosen message id.
            return Connection.SendAsync(data, 0, Switch.None, qoS);
        }
    }
}

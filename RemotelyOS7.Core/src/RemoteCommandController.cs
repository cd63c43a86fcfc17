/*
 * Base class for request/response command handlers. Each packet's data area goes to the subclass's
 * OnDataHandle, and the returned Response is sent back under the same MessageId with Switch.OK or
 * Switch.No, chosen by the Response's bool conversion. An exception is logged and answered with an
 * empty body and Switch.Exception. When DataHandleAsync is true, the work runs on the thread pool
 * and OnPacketHandle returns at once. Start and stop call the base logic, then the OnBegin/OnEnd
 * hooks.
 */
using System;
using System.Threading.Tasks;
using RemotelyOS7.Core.Enums;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 仅执行远程命令的控制器
    /// <br />
    /// 通讯控制器会调用 <see cref="OnPacketHandle" /> 方法处理流数据
    /// </summary>
    public abstract class RemoteCommandController : PacketCommonController
    {
        /// <summary>
        /// 处理收包
        /// </summary>
        /// <returns></returns>
        protected abstract Task<Response> OnDataHandle(byte[] data, int lenght);

        /// <summary>
        /// 标识当前控制器角色
        /// </summary>
        public override ControlleRole Role
        {
            get { return ControlleRole.Command; }
        }
        /// <summary>
        /// 是否异步处理数据
        /// </summary>
        public virtual bool DataHandleAsync => false;


        /// <summary>
        /// 接收数据
        /// <br />
        /// 可以不处理
        /// <br />
        /// 注意。如果不处理收到的数据，请使用 <see cref="IPacketReader" />.Dispose() 方法，清除残留的包内容。
        /// </summary>
        /// <param name="dataPacket"></param>
        /// <returns></returns>
        public sealed override async Task OnPacketHandle(IPacketReader dataPacket)
        {
            // A local function, so the inline path and the thread-pool path share the same reply
            // logic.
            async Task call()
            {
                try
                {
                    // Passes the whole Buffer and its full length, not the Offset/Length range.
                    var response = await OnDataHandle(dataPacket.Buffer, dataPacket.Buffer.Length);
                    // The reply goes to target 0 under the request's MessageId. The Response
                    // converts to bool, and that value selects OK or No.
                    await Connection.SendAsync(dataPacket.MessageId, response.Data, 0, response
                        ? Switch.OK
                        :Switch.No, QoS.QoS1);
                }
                catch (Exception e)
                {
                    // Logger is used null-conditionally. The error reply carries no data, only the
                    // Exception switch.
                    Logger?.Error("RemoteCommandController OnDataHandle Err:" + e.Message + e.StackTrace);
                    await Connection.SendAsync(dataPacket.MessageId, Array.Empty<byte>(), 0, Switch.Exception,
                        QoS.QoS1);
                }
            }

            // Task.Run is not awaited, so the next packet can be handled before this reply is
            // sent, and replies may go out in a different order than the requests came in.
            if(DataHandleAsync)
                Task.Run(call);
            else
                await call();
        }


        /// <summary>
        /// 协议开始事件
        /// </summary>
        /// <returns></returns>
        public sealed override Task OnStart()
        {
            // Set before the base start, and before OnBegin.
            Connection.ClientContext.PacketReadOnlyHead = false;
            // The base task is discarded, so OnBegin runs without waiting for the base start to
            // finish.
            base.OnStart();
            return OnBegin();
        }

        /// <summary>
        /// 协议关闭事件
        /// </summary>
        /// <returns></returns>
        public sealed override Task OnStop()
        {
            // As in OnStart, the base task is not awaited, so OnEnd may run while the base stop is
            // still in progress.
            base.OnStop();
            return OnEnd();
        }

        /// <summary>
        /// 开始事件
        /// </summary>
        /// <returns></returns>
        protected virtual Task OnBegin()
        {
            // No-op by default. Subclasses override it to act after the base start has been
            // called.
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
    }
}

/*
 * Base for request/response controllers: each incoming packet's body goes to OnDataHandle, and the
 * returned Response is sent back under the same message id with Switch.OK or Switch.No. If
 * handling throws, an empty Switch.Exception packet is sent instead. OnStart turns off head-only
 * reading so bodies arrive complete, then calls OnBegin; OnStop calls OnEnd after the base stop.
 */
using RemotelyOS7.Core.Enums;
using RemotelyOS7.Core.Utils;
using System;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{


    /// <summary>
    /// 请求响应模式，提供一个请求就响应一次的控制器服
    /// </summary>
    public abstract class CommandController : PacketTransitController
    {
        /// <summary>
        /// 原创控制器
        /// </summary>
        public override bool IsOriginal => false;
        /// <summary>
        /// 控制器作为命令控制器
        /// </summary>
        public sealed override ControlleRole Role => ControlleRole.Command;
        /// <summary>
        /// 异步处理请求
        /// </summary>
        public virtual bool DataHandleAsync => false;
        /// <summary>
        /// 是否验证当前的请求能被继续传递给下一个控制器
        /// </summary>
        /// <param name="packet"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public override Task<bool> CanTransit(IPacketReader packet, SessionContext session)
        {
            // Every packet is allowed through to the next controller.
            return Task.FromResult(true);
        }
        protected abstract Task<Response> OnDataHandle(byte[] data, int lenght);
        /// <summary>
        /// 处理一个请求
        /// </summary>
        /// <param name="dataPacket"></param>
        /// <returns></returns>
        public sealed async override Task OnPacketHandle(IPacketReader dataPacket)
        {
            // A null Response throws when Data is read; that lands in the catch and is answered
            // with Switch.Exception, so the requester still gets a reply.
            Func<Task> task = async () =>
                {
                    try
                    {
                        //调用业务处理订阅者
                        var response = await OnDataHandle(dataPacket.Buffer, dataPacket.Buffer.Length);
                        //发送响应
                        await Connection.SendAsync(dataPacket.MessageId, response.Data, 0, response ? Switch.OK : Switch.No, QoS.QoS1);
                    }
                    catch (Exception ex)
                    {
                        //发送异常取消交易
                        Logger?.Error("CommandController OnDataHandle Err:" + ex.Message + ex.StackTrace);
                        await Connection.SendAsync(dataPacket.MessageId, new byte[] { }, 0, Switch.Exception, QoS.QoS1);
                    }
                };
            // When DataHandleAsync is true, the handler runs on the thread pool and OnPacketHandle
            // returns at once without waiting for the reply; otherwise the send is awaited before
            // returning.
            if (this.DataHandleAsync)
            {
                _ = Task.Run(task);
            }
            else
            {
                await task();
            }
        }

        public sealed override Task OnStart()
        {
            // This must be set before packets reach OnDataHandle, because that method reads
            // dataPacket.Buffer directly and never waits for the body.
            Connection.ClientContext.PacketReadOnlyHead = false;
            base.OnStart();
            return this.OnBegin();
        }


        public sealed override Task OnStop()
        {
            base.OnStop();
            return this.OnEnd();
        }
        protected virtual Task OnBegin()
        {
            return Task.CompletedTask;
        }
        protected virtual Task OnEnd()
        {
            return Task.CompletedTask;
        }
    }
}

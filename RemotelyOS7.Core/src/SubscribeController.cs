/*
 * Subscriber side of the in-process relay. On start, it looks up the session named by the
 * connection's "PublishId" header and binds to that session's PublishController, registering its
 * own connection as a subscriber and listening for the publisher's stop event. Packets arriving
 * here are enqueued on the bound publisher once its queue is below MaxQueue, polling every 200 ms,
 * and are always read to their end. The bound state is a 0/1 flag changed with Interlocked, so a
 * bind and an unbind each take effect once. OnStop unbinds and, when asked to, stops the
 * publisher's connection.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using RemotelyOS7.Core.Enums;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 订阅端通讯协议
    /// </summary>
    public class SubscribeController:QosController
    {
        private const int BIND = 1;
        private const int UNBIND = 0;
        /// <summary>
        /// Starts unbound. Only the Interlocked calls in BindConnection and
        /// UnBindPulisherConnection change it.
        /// </summary>
        private int _bindStatus = UNBIND;
        /// <summary>
        /// Cancelled in OnStop, which ends the 200 ms polling and the read wait in OnPacketHandle.
        /// </summary>
        private CancellationTokenSource _doWorkTokenSource = new ();

        /// <inheritdoc />
        public override ControlleRole Role
        {
            get { return ControlleRole.Subscribe; }
        }
        /// <summary>
        /// 绑定的发布管道
        /// </summary>
        public PublishController? BindTarget { get; set; }
        /// <summary>
        /// 是否绑定发布管道
        /// </summary>
        public bool IsBind
        {
            get { return _bindStatus == BIND; }
        }
        /// <summary>
        /// 绑定发布管道
        /// </summary>
        /// <param name="publish"></param>
        /// <returns></returns>
        public virtual bool BindConnection(IPacketReaderConnection publish)
        {
            var sessionCollection = ((IController)this).AllSessions;
            
            // The flag moves from 0 to 1 only if it was unbound, so a second or concurrent bind
            // returns false without touching BindTarget.
            if(publish != null &&
               Interlocked.CompareExchange(ref _bindStatus, BIND, UNBIND) == UNBIND)
            {
                if (sessionCollection.TryGetValue(publish.ConnectionId,out var target))
                {
                    if (target.Controller is PublishController publishController)
                    {
                        Logger.Info($"订阅通道BindConnection {publishController.Connection.ConnectionId} ******************************************");
                        // Adds this subscriber's own connection to the publisher's fan-out list.
                        publishController.Subscribe(Connection);

                        // When the publisher stops, this subscriber's connection is stopped too.
                        publishController.OnStopEventHandler += Pulic_OnStopEventHandler;
                        
                        BindTarget = publishController;
                        return true;
                    }
                }
                // Reached when the id is unknown or its controller is not a PublishController. The
                // flag returns to unbound so that a later bind can try again.
                Interlocked.Exchange(ref _bindStatus, UNBIND);
            }

            return false;
        }

        /// <summary>
        /// 解绑
        /// </summary>
        /// <returns></returns>
        public virtual bool UnBindPulisherConnection()
        {
            var sessionCollection = ((IController)this).AllSessions;
            // Only the caller that flips the flag from 1 to 0 goes on. If BindTarget is null, the
            // flag is still cleared but false is returned.
            if (Interlocked.CompareExchange(ref _bindStatus, UNBIND, BIND) == BIND)
            {
                var target = BindTarget;
                if (target != null)
                {
                    Logger.Info($"订阅通道UnBindPulisherConnection {target.Connection.ConnectionId} ******************************************");
                    target.UnSubscribe(Connection);
                    target.OnStopEventHandler -= Pulic_OnStopEventHandler;
                    BindTarget = null;

                    return true;
                }
            }

            return false;
        }

        /// <inheritdoc />
        public override Task<bool> CanTransit(IPacketReader packet, SessionContext session)
        {
            // Accepts every session.
            return Task.FromResult(true);
        }

        /// <inheritdoc />
        public override async Task OnPacketHandle(IPacketReader dataPacket)
        {
            if (IsBind)
            {
                var target = BindTarget;
                if (target != null)
                {
                    while (true)
                    {
                        // Waits on the publisher's own queue. With MaxQueue 100 and 100 packets
                        // queued, it keeps polling until the count drops to 99.
                        if (target.QueueCount < target.MaxQueue)
                            break;
                        // Cancellation throws here, so the method leaves before the read-to-end
                        // below.
                        await Task.Delay(200, _doWorkTokenSource.Token);
                    }

                    // When CanSend returns false, the packet is dropped but still read to its end
                    // below.
                    if(CanSend())
                        target?.EnqueueAsync(dataPacket);
                }
            }
            // 无论是否绑定都读完信息包，读取流才不会错位
            await dataPacket.WaitReadToEndAsync(_doWorkTokenSource.Token);
        }

        /// <summary>
        /// 一个用于调整订阅通道可写的标像
        /// </summary>
        /// <returns>返回 false 会将 <see cref="RemotelyOS7.Core.IPacketReader"/> 丢弃</returns>
        public virtual bool CanSend()
        {
            // Sends everything by default. Overrides return false to drop packets.
            return true;
        }

        /// <inheritdoc />
        public override Task OnStart()
        {
            Logger.Info($"订阅通道创建");
            var sessionCollection = ((IController)this).AllSessions;

            // 先检查是否能建立单对单绑定
            if (Connection.Header.TryGetValue("PublishId", out var id) &&
                long.TryParse(id, out var publishid))
            {
                //绑定的发布端ID
                if (sessionCollection.TryGetValue(publishid, out var session))
                {
                    // Only a session with the Publish role is bound. BindConnection additionally
                    // requires a PublishController.
                    if (session.Controller.Role == ControlleRole.Publish)
                        BindConnection(session.NetworkConnection);
                }
            }

            // A missing header, an unknown id or a wrong role all end here, before base.OnStart
            // runs.
            if (!IsBind)
                throw new ApplicationException("目标通道不存在!");
            Logger.Info("已找到目标发布通道!");
            
            // Set only once binding has succeeded.
            Connection.ClientContext.PacketReadOnlyHead = true;

            return base.OnStart();
        }

        /// <inheritdoc />
        public override Task OnStop()
        {
            // Logs the bound publisher's connection id when bound.
            Logger.Info($"订阅通道StopAsync {IsBind} {(IsBind ? BindTarget?.Connection.ConnectionId : string.Empty)}");
            if (IsBind)
            {
                // If this connection's header has BreakBind and the publisher's header lacks
                // BreakProtect, the subscriber leaving also stops the publisher connection. That
                // StopAsync is not awaited.
                if (BindTarget != null &&
                    Connection.Header.ContainsKey("BreakBind") &&
                    !BindTarget.Connection.Header.ContainsKey("BreakProtect"))
                {
                    BindTarget?.Connection.StopAsync();
                }
                // Removes this connection from the publisher's list and detaches the stop handler.
                UnBindPulisherConnection();
            }
            // Releases any handler waiting on the publisher's queue or on a packet read.
            _doWorkTokenSource.Cancel();
            return base.OnStop();
        }
        
        /// <summary>
        /// async void because it is an event handler. It runs when the bound publisher's controller
        /// raises its stop event.
        /// </summary>
        private async void Pulic_OnStopEventHandler(object? sender, EventArgs e)
        {
            await Connection.StopAsync();
        }
    }
}

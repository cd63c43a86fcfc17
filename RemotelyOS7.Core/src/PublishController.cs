/*
 * Publishing side of an in-process relay. Subscriber connections register in a locked list, and
 * each incoming packet is enqueued on the QosController of every subscriber that still has a
 * session. Before this fan-out, the handler polls every 500 ms while even the least-loaded
 * subscriber queue is at or above MaxQueue. After enqueueing, it waits for the packet to be read
 * to its end and then raises OnDataPacketPulish. OnStop empties the list and cancels the token
 * that ends these waits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RemotelyOS7.Core.Enums;

namespace RemotelyOS7.Core
{
    public class PublishController:QosController
    {
        /// <summary>
        /// Cancelled in OnStop, so a handler blocked in the congestion delay or in
        /// WaitReadToEndAsync stops with a cancellation exception.
        /// </summary>
        private readonly CancellationTokenSource _doWorkTokenSource = new();
        /// <summary>
        /// Every access locks on the list itself. Duplicates are allowed.
        /// </summary>
        private readonly List<IPacketReaderConnection> _subscribers = new();

        /// <inheritdoc />
        public override ControlleRole Role
        {
            get { return ControlleRole.Publish; }
        }
        /// <summary>
        /// 订阅连接
        /// </summary>
        public IReadOnlyList<IPacketReaderConnection> Subscribers => _subscribers;
        /// <summary>
        /// 数据包事件
        /// </summary>
        public event EventHandler<IDataPacket>? OnDataPacketPulish;
        /// <summary>
        /// 订阅连接
        /// </summary>
        /// <param name="connection"></param>
        public bool Subscribe(IPacketReaderConnection connection)
        {
            // There is no membership check. A connection added twice receives every packet twice
            // and needs two UnSubscribe calls.
            lock (_subscribers)
                _subscribers.Add(connection);
            return true;
        }
        /// <summary>
        /// 取消订阅
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public bool UnSubscribe(IPacketReaderConnection connection)
        {
            // List.Remove drops only the first match and returns false if the connection is
            // absent.
            lock (_subscribers)
                return _subscribers.Remove(connection);
        }
        /// <summary>
        /// 取消订阅
        /// </summary>
        /// <param name="connectionId"></param>
        /// <returns></returns>
        public bool UnSubscribe(long connectionId)
        {
            lock (_subscribers)
            {
                // Matching is by ConnectionId, so callers that only hold the id can unsubscribe.
                // Only the first match is removed.
                var res = _subscribers.FirstOrDefault(c => c.ConnectionId == connectionId);
                if (res != null)
                    return _subscribers.Remove(res);
            }

            return false;
        }
        /// <inheritdoc />
        public override Task<bool> CanTransit(IPacketReader packet, SessionContext session)
        {
            // True only when the session's connection is this controller's own connection.
            return Task.FromResult(session.NetworkConnection.ConnectionId == Connection.ConnectionId);
        }
        /// <inheritdoc />
        public override async Task OnPacketHandle(IPacketReader packet)
        {
            // This is the map that SessionCollection.Join assigned to this controller, keyed by
            // connection id.
            var sessionCollection = ((IController)this).AllSessions;

            while (true)
            {
                //检查订阅通道是否有内容积压严重，如果有则挂起
                var limit = 0;
                lock (_subscribers)
                {
                    // With no subscribers, limit stays 0.
                    if (_subscribers.Count > 0)
                        limit = _subscribers.Min(c =>
                        {
                            // A subscriber whose session is gone, or whose controller is not a
                            // QosController, counts as 0, so it never holds publishing back.
                            if (sessionCollection.TryGetValue(c.ConnectionId, out var session))
                            {
                                if (session.Controller is QosController qos)
                                    return qos.QueueCount;
                            }

                            return 0;
                        });
                }

                // Because Min is used, publishing waits only while every subscriber is saturated.
                // With queue counts 120 and 30 and MaxQueue 100, limit is 30 and the packet goes
                // ahead.
                if (limit < MaxQueue)
                    break;
                
                Logger.Info($"发布通道拥塞控制{limit}-{MaxQueue}!");
                // Throws once OnStop cancels the token, which ends this handler.
                await Task.Delay(500, _doWorkTokenSource.Token);
            }

            //挨个发布
            lock (_subscribers)
            {
                foreach (var network in _subscribers)
                {
                    // The same lookup as above. Subscribers without a live QosController session
                    // are skipped silently.
                    if (sessionCollection.TryGetValue(network.ConnectionId, out var session))
                    {
                        // EnqueueAsync is not awaited, so the lock is never held across an await.
                        // Every subscriber receives the same packet object.
                        if (session.Controller is QosController qos)
                            qos.EnqueueAsync(packet);
                    }
                }
            }
            // The event is raised only when the read-to-end wait reports true.
            if (await packet.WaitReadToEndAsync(_doWorkTokenSource.Token))
                OnDataPacketPulish?.Invoke(this,packet);
        }
        /// <inheritdoc />
        public override Task OnStart()
        {
            // Both in-process relay controllers set this to true, while the Remote* controllers
            // set it to false. It is set before base.OnStart runs.
            Connection.ClientContext.PacketReadOnlyHead = true;
            return base.OnStart();
        }
        /// <inheritdoc />
        public override Task OnStop()
        {
            Logger.Info($"发布通道StopAsync");
            lock (_subscribers)
            {
                _subscribers.Clear();
            }
            
            // Cancelling after clearing the list releases any handler still waiting in the
            // congestion loop or in the read wait.
            _doWorkTokenSource.Cancel();
            return base.OnStop();
        }
    }
}

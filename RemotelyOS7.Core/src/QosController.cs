using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using RemotelyOS7.Core.Utils;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 带发送队列的控制器，按顺序把入队的信息包写到自己的连接
    /// </summary>
    public abstract class QosController : PacketTransitController
    {
        private readonly ConcurrentQueue<IPacketReader> _queue = new();
        private readonly SemaphoreSlim _signal = new(0);
        private readonly CancellationTokenSource _loopTokenSource = new();

        /// <summary>
        /// 队列中的信息包数量
        /// </summary>
        public int QueueCount => _queue.Count;
        /// <summary>
        /// 队列上限，达到后写入方等待
        /// </summary>
        public int MaxQueue { get; set; } = 100;

        /// <summary>
        /// 信息包入队
        /// </summary>
        /// <param name="packet"></param>
        /// <returns></returns>
        public Task EnqueueAsync(IPacketReader packet)
        {
            // One release per packet wakes the loop once per packet. MaxQueue is not enforced
            // here; the writers wait on it before enqueueing.
            _queue.Enqueue(packet);
            _signal.Release();
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public override Task OnStart()
        {
            // The loop runs on the thread pool until OnStop cancels it. Packets still queued at
            // that point are never sent.
            _ = Task.Run(TransitLoop);
            return base.OnStart();
        }

        /// <inheritdoc />
        public override Task OnStop()
        {
            _loopTokenSource.Cancel();
            return base.OnStop();
        }

        private async Task TransitLoop()
        {
            try
            {
                while (true)
                {
                    await _signal.WaitAsync(_loopTokenSource.Token);
                    // Peeking and then dequeuing only after the transit keeps the in-flight packet
                    // counted in QueueCount. A failed transit is logged and the packet is dropped
                    // without retry.
                    if (_queue.TryPeek(out var packet))
                    {
                        if (!await DataPacketTransit.Transit(packet, Connection))
                        {
                            Logger?.Error($"{nameof(QosController)} Transit failed m:{packet.MessageId}");
                        }
                        _queue.TryDequeue(out _);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}

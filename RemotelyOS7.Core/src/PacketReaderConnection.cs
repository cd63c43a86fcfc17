/*
 * Runs one connection. RunAsync loops reading packets through the configured PacketCreator and
 * either completes a request waiting on that message id or hands the packet to the data handler.
 * Sends go through a packet builder and a one-at-a-time lock, so each whole frame is written
 * without interleaving. The request methods register a waiter before sending and then await the
 * reply. StopAsync cancels the loop and closes the connection once; when the loop ends, waiters
 * are released through ReleaseSignal and the handler is told of the disconnect.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 管理连接数据包读取
    /// </summary>
    public class PacketReaderConnection : IPacketReaderConnection
    {
        public Header Header => options.Header;
        public NetworkClientContext ClientContext => options;
        public long ConnectionId { get; }
        public IConnection Source => connection;
        public bool IsConnected { get; private set; } = true;
        private readonly IConnection connection;
        private readonly IDataHandler dataHandler;
        private readonly NetworkClientContext options;
        private readonly CancellationTokenSource tokenSource = new();
        /// <summary>
        /// Maps message ids to pending waiters; it is shared by the read loop and the request
        /// methods.
        /// </summary>
        private readonly TaskContextUtils taskContextUtils = new TaskContextUtils();
        private const int WORK = 1;
        private const int STOP = 0;
        private readonly SemaphoreSlim _slimlock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Moves from WORK to STOP once, guarding StopAsync.
        /// </summary>
        private int _workStatus = WORK;

        public PacketReaderConnection(IConnection connection, long id, IDataHandler dataHandler, NetworkClientContext options)
        {
            this.options = options;
            this.connection = connection;
            this.ConnectionId = id;
            this.dataHandler = dataHandler;
        }

        /// <summary>
        /// Exceptions from the write are swallowed, so a failed send leaves SendAsync's len at 0.
        /// </summary>
        async Task IPacketReaderConnection.SendTryLock(Func<Task> task)
        {
            try
            {
                await _slimlock.WaitAsync();
                await task.Invoke();
            }
            catch (Exception)
            {

            }
            finally
            {
                _slimlock.Release();
            }
        }
        /// <summary>
        /// 等待某个消息ID的响应
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public Task<IPacketReader> WaitForDataPacket(int messageId, int timeout = -1)
        {
            return taskContextUtils.WaitForSignal<IPacketReader>(messageId, timeout);
        }
        public async Task RunAsync()
        {
            IsConnected = true;
            while (!tokenSource.IsCancellationRequested)
            {
                if (!connection.IsConnected)
                {
                    options.Logger?.Error($"{nameof(PacketReaderConnection)} Disconnected {connection.IsConnected}");
                    break;
                }
                try
                {
                    var token = tokenSource.Token;
                    // With PacketReadOnlyHead set, the returned packet has only its head read and
                    // the body is still on the connection.
                    var packet = await options.PacketCreator.AcquireNextPacket(connection, options.PacketReadOnlyHead, token);
                    if (packet != null)
                    {
                        // When only the head was read but a request is waiting for this id, the
                        // body is read now so the waiter gets a complete packet; if that read
                        // fails, the packet is dropped.
                        if (taskContextUtils.IsWaiting(packet.MessageId) && options.PacketReadOnlyHead)
                        {
                            if (!await packet.WaitReadToEndAsync(token))
                            {
                                continue;
                            }
                        }
                        // A false result from SetForSignal sends the packet to the data handler,
                        // which is still head-only if PacketReadOnlyHead is set.
                        if (!taskContextUtils.SetForSignal(packet.MessageId, packet))
                        {
                            //向数据处理器 传递数据
                            await dataHandler.OnPacketHandle(this, packet);
                        }
                    }
                }
                catch (NetworkConnectException ex)
                {
                    // NetworkConnectException, including NetworkPacketLimitException, ends the
                    // loop, while any other exception is logged and the loop continues with the
                    // next packet.
                    options.Logger?.Error($"PacketReaderConnection NetworkConnectException error:{ex.Message + ex.StackTrace}");
                    break;
                }
                catch (Exception ex)
                {
                    options.Logger?.Error($"PacketReaderConnection OnDataHandle while error:{ex.Message + ex.StackTrace}");
                }
            }
            // Runs however the loop ended: pending waiters are released before the handler hears
            // of the disconnect.
            this.IsConnected = false;
            taskContextUtils.ReleaseSignal<IPacketReader>();
            await dataHandler.OnDisconnected(this);
        }
        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public Task<int> SendAsync(byte[] data, long target, Switch switchs = Switch.None, QoS qoS = QoS.QoS1)
        {
            return SendAsync(CommonUtils.GenerateId(), data, target, switchs, qoS);
        }

        /// <summary>
        /// 发送交易数据
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="data"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public async Task<int> SendAsync(int messageId, byte[] data, long target, Switch switchs = Switch.None, QoS qoS = QoS.QoS1)
        {
            int len;
            var packetBuilder = options.PacketCreator.NewPacketBuilder(messageId, switchs, qoS, target, data);
            // With no builder, nothing is written and 0 is returned.
            if (packetBuilder != null)
            {
                len = 0;
                await ((IPacketReaderConnection)this).SendTryLock(async () =>
                {
                    var buffers = packetBuilder.ToBuffer();
                    len = await connection.WriteAsync(buffers, 0, buffers.Length);
                });
                return len;
            }
            return 0;
        }
        /// <summary>
        /// 请求交易数据
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="data"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public async Task<IPacketReader?> RequestDataAsync(int messageId, byte[] data, long target, Switch switchs = Switch.None, QoS qoS = QoS.QoS1, int timeout = -1)
        {
            // 创建一个链接数据的请求
            var task = taskContextUtils.WaitForSignal<IPacketReader>(messageId, timeout);
            // 发送链接，发送失败时不再等待响应
            if (await SendAsync(messageId, data, target, switchs, qoS) <= 0)
            {
                // This completes the waiter with null so the await below returns null instead of
                // waiting for a reply to a request that was never sent.
                taskContextUtils.SetForSignal<IPacketReader?>(messageId, null);
            }
            // The waiter was registered before sending, so a reply that arrives before this await
            // is not missed.
            return await task;
        }
        /// <summary>
        /// 请求交易数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public async Task<IPacketReader?> RequestDataAsync(byte[] data, long target, Switch switchs = Switch.None, QoS qoS = QoS.QoS1, int timeout = -1)
        {
            var messageId = CommonUtils.GenerateId();
            return await RequestDataAsync(messageId, data, target, switchs, qoS, timeout);
        }
        /// <summary>
        /// 请求交易数据
        /// </summary>
        /// <param name="messageId"></param>
        /// <param name="data"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public async Task<Response?> RequestAsync(int messageId, byte[] data, long target, Switch switchs = Switch.None, QoS qoS = QoS.QoS1, int timeout = -1)
        {
            var reader = await RequestDataAsync(messageId, data, target, switchs, qoS, timeout);
            if (reader != null)
            {
                // Only the NormHeader fields are read, which also works for AES headers because
                // they begin with the same fields.
                var header = HeaderUtils.ToHeader<NormHeader>(reader.Header);
                Response? res = null;
                // OK is tested before No, so a switch carrying both flags becomes Ok. Anything
                // else, such as the Exception switch CommandController sends, is logged and
                // returns null.
                if (header.Switchs.HasFlag(Switch.OK))
                {
                    res = Response.Ok(reader.Buffer);
                }
                else if (header.Switchs.HasFlag(Switch.No))
                {
                    res = Response.No(reader.Buffer);
                }
                else
                {
                    options.Logger?.Error($"{nameof(PacketReaderConnection)} NetworkConnectException else ex:{header.Switchs.HasFlag(Switch.Exception)} reject:{header.Switchs.HasFlag(Switch.ServRejected)}");
                }
                return res;
                
            }
            return null;
        }
        /// <summary>
        /// 请求交易数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public async Task<Response?> RequestAsync(byte[] data, long target, Switch switchs = Switch.None, QoS qoS = QoS.QoS1, int timeout = -1)
        {
            var messageId = CommonUtils.GenerateId();
            return await RequestAsync(messageId, data, target, switchs, qoS, timeout);
        }

        public async Task StopAsync()
        {
            // Only the first call moves WORK to STOP, so cancelling and closing happen once even
            // if StopAsync is called repeatedly.
            if (Interlocked.CompareExchange(ref _workStatus, STOP, WORK) == WORK)
            {
                // RunAsync checks this token at the top of each pass and also hands it to
                // AcquireNextPacket.
                this.tokenSource.Cancel();
                await this.connection.Close();
            }
        }


    }
}

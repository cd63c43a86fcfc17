using RemotelyOS7.Core;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace RemotelyOS7.TcpNetworkProvider
{
    public class TcpClientConnection : PropertyChangedBase, IConnection
    {
        private readonly TcpClient sock;
        private readonly NetworkStream stream;
        private bool isconnected = false;
        private int connectionId = 0;
        public TcpClientConnection(TcpClient socket)
        {
            IsConnected = true;
            sock = socket;
            stream = socket.GetStream();
            // Keeps the low 32 bits of the tick count, so the cast can give a negative id.
            connectionId = (int)(DateTime.Now.Ticks & 0xFFFF_FFFF);
        }
        public int ConnectionId => connectionId;

        public bool IsConnected
        {
            get => isconnected;
            set => RaiseAndSetIfChanged(ref isconnected, value);
        }

        /// <summary>
        /// Marks the connection closed before releasing the stream and socket, so listeners see the
        /// change even if closing throws; close errors are ignored.
        /// </summary>
        public Task Close()
        {
            try
            {
                IsConnected = false;
                stream.Close();
                sock.Close();
            }
            catch (Exception) { }
            return Task.CompletedTask;
        }

        public async Task<int> ReadAsync(byte[] data, int offset, int lenght)
        {
            try
            {
                var result = await stream.ReadAsync(data, offset, lenght);
                // A read of zero bytes means the peer closed the connection.
                if (result <= 0)
                {
                    IsConnected = false;
                }
                return result;
            }
            catch (Exception)
            {
                // Failures are reported like end of stream: zero bytes and disconnected.
                IsConnected = false;
                return 0;
            }
        }

        public Task SetOption(int key, int val)
        {
            return Task.CompletedTask;
        }

        public async Task<int> WriteAsync(byte[] data, int offset, int lenght)
        {
            try
            {
                await stream.WriteAsync(data, offset, lenght);
                // WriteAsync either sends everything or throws, so the full length is reported.
                return lenght;
            }
            catch (Exception)
            {
                IsConnected = false;
                return 0;
            }
        }
    }
}

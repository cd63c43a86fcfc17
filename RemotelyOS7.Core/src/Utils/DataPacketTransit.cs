/*
 * Forwards one packet to another connection while holding that connection's exclusive send lock.
 * The replayable head is written first, then the body is read and written chunk by chunk until
 * Length bytes are out. The result is true only when every write succeeded.
 */
using System.Threading;
using System.Threading.Tasks;

namespace RemotelyOS7.Core.Utils
{
    class DataPacketTransit
    {
        /// <summary>
        /// 传递信息
        /// </summary>
        /// <param name="dataPacket"></param>
        /// <param name="target"></param>
        /// <returns></returns>
        public static async Task<bool> Transit(IPacketReader dataPacket, IPacketReaderConnection target)
        {
            var res = false;
            await target.SendTryLock(async () =>
            {
                var source = target.Source;

                var head = dataPacket.GetPacketHeadData();
                // If the head write fails, res stays false and nothing more is sent.
                if (await source.WriteAsync(head, 0, head.Length) <= 0)
                    return;

                var offset = 0;
                while (offset < dataPacket.Length)
                {
                    var read = await dataPacket.ReadAsync(offset, dataPacket.Length - offset, CancellationToken.None);
                    // A read of 0 or less makes the code write the remaining bytes straight from
                    // Buffer. For example, at offset 40 of 100 it writes 60.
                    if (read <= 0)
                        read = dataPacket.Length - offset;
                    
                    // Buffer is indexed by absolute position within the body, so each chunk is
                    // written from offset.
                    var write = await source.WriteAsync(dataPacket.Buffer, offset, read);
                    if (write <= 0)
                    {
                        res = false;
                        return;
                    }
                    // The offset advances by the bytes written, not the bytes read, so a partial
                    // write makes the next pass resume from that point.
                    offset += write;
                }
                res = true;
            });

            // res is assigned inside the lambda and read only after SendTryLock's task completes.
            return res;
        }
    }
}

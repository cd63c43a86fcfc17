/*
 * Builds and checks the binary frames that carry enum commands: a 2-byte check value, the marker
 * bytes 0xf5 0xff, the command as a 4-byte Int32, then the payload. The CreateCommandData
 * overloads all end in the byte[] form. CommandParse recomputes the check value over the same
 * span, so a frame built here parses back to its command and payload.
 */
using RemotelyOS.Basic.Utils;
using RemotelyOS7.Core;
using RemotelyOS7.Core.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RemotelyOS.Basic
{
    public class CommandAnalyzer
    {
        public byte[] CreateCommandData<TCommand>(TCommand command) where TCommand : Enum
        {
            return CreateCommandData(command, Array.Empty<byte>());
        }

        public byte[] CreateCommandData<TCommand, TData>(TCommand command, TData data) where TCommand : Enum where TData : struct
        {
            var bytes = SerializerUtils.Serialize<TData>(data);
            return CreateCommandData(command, bytes);
        }

        public byte[] CreateCommandData<TCommand>(TCommand command, byte[] data) where TCommand : Enum
        {
            List<byte> dataBytes = new List<byte>();
            dataBytes.AddRange(new byte[] { 0xf5, 0xff });
            dataBytes.AddRange(BitConverter.GetBytes(Convert.ToInt32(command)));
            dataBytes.AddRange(data);
            ushort crc = 0;

            // Bodies of 100 bytes or more are checked only over their last 100 bytes; e.g. 200
            // payload bytes give a 206-byte body, checked over bytes 106 to 205.
            if (dataBytes.Count >= 100)
            {
                var size = 100;
                crc = CommonUtils.CheckDigit(dataBytes.Skip(Math.Max(0, dataBytes.Count - size)).ToArray(), 0, size);
            }
            else
            {
                crc = CommonUtils.CheckDigit(dataBytes.ToArray(), 0, dataBytes.Count);
            }
            // The check value is prepended only after it is computed, so it never covers itself.
            dataBytes.InsertRange(0, BitConverter.GetBytes(crc));
            return dataBytes.ToArray();
        }

        public bool CommandParse<TCommand>(byte[] src, out TCommand command, out byte[] data) where TCommand : Enum
        {
            command = default;
            data = Array.Empty<byte>();
            try
            {
                if (src.Length >= 6)
                {
                    int offset = 0;
                    var hcrc = System.BitConverter.ToUInt16(src, offset);
                    offset += 2;
                    offset += 2;
                    command = (TCommand)Enum.ToObject(typeof(TCommand), System.BitConverter.ToInt32(src, offset));
                    offset += 4;
                    data = new byte[src.Length - offset];
                    Array.Copy(src, offset, data, 0, data.Length);
                    ushort crc = 0;
                    // len equals the body length at creation and the check value sits at the
                    // front, so the same branch and the same bytes are checked as when the frame
                    // was built.
                    var len = src.Length - 2;
                    if (len >= 100)
                    {
                        var size = 100;
                        crc = CommonUtils.CheckDigit(src.Skip(Math.Max(0, src.Length - size)).ToArray(), 0, size);
                    }
                    else
                    {
                        crc = CommonUtils.CheckDigit(src, 2, len);
                    }
                    return hcrc == crc;
                }
                return false;
            }
            catch
            {
                // Any exception, such as a 6- or 7-byte frame too short for the Int32 read, gives
                // false instead of propagating.
                return false;
            }
        }
    }
}

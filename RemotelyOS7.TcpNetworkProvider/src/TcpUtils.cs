using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace RemotelyOS7.TcpNetworkProvider
{
    public static class TcpUtils
    {
        public static void SetKeepAlive(this Socket sock, byte op,int interval, int spantime)
        {
            // Other platforms leave the socket's keep-alive settings untouched.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                uint dummy = 0; //lenth = 4
                // Windows tcp_keepalive layout: on/off flag, idle time before the first probe,
                // then the gap between probes, each 32-bit in milliseconds.
                byte[] keepAliveValues = new byte[Marshal.SizeOf(dummy) * 3];   //size = lenth * 3 = 12
                BitConverter.GetBytes((uint)op).CopyTo(keepAliveValues, 0);
                BitConverter.GetBytes((uint)interval).CopyTo(keepAliveValues, Marshal.SizeOf(dummy)); //offset = lenth.
                BitConverter.GetBytes((uint)spantime).CopyTo(keepAliveValues, Marshal.SizeOf(dummy) * 2);//offset = lenth * 2.
                sock.IOControl(IOControlCode.KeepAliveValues, keepAliveValues, null);
            }
        }
    }
}

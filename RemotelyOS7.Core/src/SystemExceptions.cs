/*
 * Exception types that tell network failures apart by class, so callers can catch connection,
 * internal, authorization and size-limit errors separately.
 */
using System;

namespace RemotelyOS7.Core
{
    /// <summary>
    /// 网络通信异常
    /// </summary>
    public class NetworkConnectException : Exception
    {
        public NetworkConnectException(string msg) : base(msg) { }
    }
    /// <summary>
    /// 网络通信内部异常
    /// </summary>
    public class NetworkConnectInternalException : Exception
    {
        public NetworkConnectInternalException(string msg) : base(msg) { }
    }
    /// <summary>
    /// 网络连接授权异常
    /// </summary>
    public class NetworkConnetionAuthorizationException : Exception
    {
        public NetworkConnetionAuthorizationException(string msg) : base(msg) { }
    }
    /// <summary>
    /// 通信限制异常
    /// </summary>
    public class NetworkPacketLimitException : NetworkConnectException
    {
        /// <summary>
        /// Derives from NetworkConnectException, so a size-limit violation ends
        /// PacketReaderConnection.RunAsync's loop the same way a disconnect does.
        /// </summary>
        public NetworkPacketLimitException(string msg) : base(msg) { }
    }
}

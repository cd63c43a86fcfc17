/*
 * Declares a builder that asynchronously opens a command, subscribe or publish channel for a given
 * controller and returns a packet-reader connection for it.
 */
using RemotelyOS7.Core;
using System;
using System.Threading.Tasks;

namespace RemotelyOS.Basic
{
    public interface IRemotelyOSBuilder
    {
        Task<IPacketReaderConnection> CreateCommandChannel<T>(T app, PacketCreator creator = null, Action<Header> headerHandle = null)
            where T : RemotelyOSCommandController;

        /// <summary>
        /// Only the subscribe factory takes an extra id; in all three, creator and headerHandle are
        /// optional and default to null.
        /// </summary>
        Task<IPacketReaderConnection> CreateSubscribeChannel<T>(T app, long id, PacketCreator creator = null, Action<Header> headerHandle = null)
            where T : RemotelyOSSubscribeController;

        Task<IPacketReaderConnection> CreatePublishbeChannel<T>(T app, PacketCreator creator = null, Action<Header> headerHandle = null)
            where T : RemotelyOSPublishController;
    }
}

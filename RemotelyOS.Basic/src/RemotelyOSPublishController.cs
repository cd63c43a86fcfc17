/*
 * Adds enum-command publishing to a publish controller. The overloads either serialize a struct
 * payload or use an empty array. The byte[] form frames the payload with the class's own
 * CommandAnalyzer and passes it to the base Publish with a new id and the chosen QoS, which is
 * LeastOnce by default.
 */
using RemotelyOS.Basic;
using RemotelyOS.Basic.Utils;
using RemotelyOS7.Core;
using RemotelyOS7.Core.Utils;
using System;
using System.Threading.Tasks;

namespace RemotelyOS.Basic
{
    public abstract class RemotelyOSPublishController : RemotePublishController
    {
        public Task Publish<TCommand>(TCommand command, QoS qoS = QoS.LeastOnce, int timeout = -1) where TCommand : Enum
        {
            return Publish<TCommand>(command, Array.Empty<byte>(), qoS, timeout);
        }

        public Task Publish<TCommand, TData>(TCommand command, TData data, QoS qoS = QoS.LeastOnce, int timeout = -1) where TCommand : Enum where TData : struct
        {
            return Publish<TCommand>(command, SerializerUtils.Serialize<TData>(data), qoS, timeout);
        }

        public Task Publish<TCommand>(TCommand command, byte[] data, QoS qoS = QoS.LeastOnce, int timeout = -1) where TCommand : Enum
        {
            // When not connected, the returned task is already complete and nothing is framed or
            // sent.
            if (this.Connection == null) return Task.FromResult<int>(0);
            if (!this.Connection.IsConnected) return Task.FromResult<int>(0);
            var id = CommonUtils.GenerateId();
            var uploadData = this.CommandAnalyzer.CreateCommandData<TCommand>(command, data);
            var commandName = command.GetDescription();
            Logger?.Trace($"{id} {commandName} {this.GetType().FullName}->public");
            return base.Publish(id, uploadData, qoS);
        }

        public abstract string Name { get; }

        protected CommandAnalyzer CommandAnalyzer { get; } = new CommandAnalyzer();
    }
}

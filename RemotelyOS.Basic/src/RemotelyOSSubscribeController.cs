/*
 * Gives subscribe controllers typed helpers that turn an enum command plus an optional payload
 * into command data and push it over the inherited connection. Each convenience overload feeds
 * into one byte-array version of send or request: an omitted payload becomes an empty array, and a
 * struct payload is serialized first. Send yields the connection's SendAsync result, or 0 when
 * there is no live connection. Request yields a Response, or null in that case, and its typed form
 * deserializes the response data into a nullable struct. Every outgoing call gets a fresh id and a
 * trace log line.
 */
using RemotelyOS7.Core;
using RemotelyOS7.Core.Utils;
using RemotelyOS.Basic.Utils;
using System;
using System.Threading.Tasks;

namespace RemotelyOS.Basic
{
    public abstract class RemotelyOSSubscribeController : RemoteSubscribeController
    {
        /// <summary>
        /// Each instance owns one analyzer, created at construction, which builds the command bytes
        /// for every send and request.
        /// </summary>
        protected CommandAnalyzer CommandAnalyzer { get; } = new CommandAnalyzer();

        public abstract string Name { get; }

        public Task<int> SendCommandAsync<TCommand>(TCommand command)
            where TCommand : Enum
        {
            // An empty array rather than null is passed, so the analyzer always receives a payload
            // array.
            return this.SendCommandAsync(command, Array.Empty<byte>());
        }

        public Task<int> SendCommandAsync<TCommand, TData>(TCommand command, TData data)
            where TCommand : Enum
            where TData : struct
        {
            return this.SendCommandAsync(command, data.Serialize());
        }

        public Task<int> SendCommandAsync<TCommand>(TCommand command, byte[] data)
            where TCommand : Enum
        {
            // A missing or disconnected connection ends the call at once with a completed task
            // holding 0; nothing is logged or sent.
            if (this.Connection == null) return Task.FromResult(0);
            if (!this.Connection.IsConnected) return Task.FromResult(0);

            // The id appears in the trace line and is passed to SendAsync, so the log can be
            // matched to the packet.
            var requestId = CommonUtils.GenerateId();
            var commandData = this.CommandAnalyzer.CreateCommandData(command, data);

            // Falls back to the enum member name when no Description attribute is present.
            var commandDesc = command.GetDescription();
            this.Logger?.Trace($"{requestId} {commandDesc} {this.GetType().FullName}->send");

            // Only the id and command data vary per call; 0L, Switch.Default and QoS.Receive are
            // fixed for every send.
            return this.Connection.SendAsync(
                requestId,
                commandData,
                0L, Switch.Default, QoS.Receive);
        }

        public Task<TCommandData?> RequestCommandDataAsync<TCommand, TCommandData>(TCommand command, int timeout = -1)
            where TCommand : Enum
            where TCommandData : struct
        {
            return this.RequestCommandDataAsync<TCommand, TCommandData>(command, Array.Empty<byte>(), timeout);
        }

        public Task<TCommandData?> RequestCommandDataAsync<TCommand, TData, TCommandData>(TCommand command, TData data, int timeout = -1)
            where TCommand : Enum
            where TData : struct
            where TCommandData : struct
        {
            return this.RequestCommandDataAsync<TCommand, TCommandData>(command, data.Serialize(), timeout);
        }

        /// <summary>
        /// A null response, as returned when not connected, gives null; otherwise the response
        /// bytes are deserialized into TCommandData.
        /// </summary>
        public async Task<TCommandData?> RequestCommandDataAsync<TCommand, TCommandData>(TCommand command, byte[] data, int timeout = -1)
            where TCommand : Enum
            where TCommandData : struct
        {
            var response = await this.RequestAsync(command, data, timeout);
            if (response != null)
            {
                return response.Data.Deserialize<TCommandData>();
            }
            else
            {
                return null;
            }
        }

        public Task<Response> RequestAsync<TCommand>(TCommand command, int timeout = -1)
            where TCommand : Enum
        {
            return this.RequestAsync(command, Array.Empty<byte>(), timeout);
        }

        public Task<Response> RequestAsync<TCommand, TData>(TCommand command, TData data, int timeout = -1)
            where TCommand : Enum
            where TData : struct
        {
            return this.RequestAsync(command, data.Serialize(), timeout);
        }

        public Task<Response> RequestAsync<TCommand>(TCommand command, byte[] data, int timeout = -1)
            where TCommand : Enum
        {
            // Unlike send, which reports 0, a missing connection is signalled here by a null
            // Response.
            if (this.Connection == null) return Task.FromResult<Response>(null);
            if (!this.Connection.IsConnected) return Task.FromResult<Response>(null);

            var requestId = CommonUtils.GenerateId();
            var commandData = this.CommandAnalyzer.CreateCommandData(command, data);

            var commandDesc = command.GetDescription();
            this.Logger?.Trace($"{requestId} {commandDesc} {this.GetType().FullName}->request");

            // Calls the inherited id-based request directly rather than these enum overloads,
            // passing the timeout through unchanged (-1 by default).
            return base.RequestAsync(requestId, commandData, timeout);
        }
    }
}

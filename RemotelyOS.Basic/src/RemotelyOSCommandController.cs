/*
 * Provides the command-controller base types and the extension methods that send enum commands
 * over a controller's connection and await a reply. Each instance of either base class gets its
 * own CommandAnalyzer and must supply a Name that hides the inherited one. Each RequestAsync and
 * RequestCommandDataAsync overload either serializes a struct payload or uses an empty array. All
 * of them end in the byte[] RequestAsync, which frames the command and hands it to the connection
 * with a fresh id.
 */
using RemotelyOS.Basic;
using RemotelyOS.Basic.Utils;
using RemotelyOS7.Core;
using RemotelyOS7.Core.Utils;
using System;
using System.Threading.Tasks;

namespace RemotelyOS.Basic
{
    public abstract class RemotelyOSCommandController : RemoteCommandController, IRemotelyOSCommandController
    {
        public CommandAnalyzer CommandAnalyzer { get; } = new CommandAnalyzer();

        /// <summary>
        /// new abstract hides the base Name, so code typed as this class sees the subclass value,
        /// while code typed as the base class reads the base member.
        /// </summary>
        public new abstract string Name { get; }
    }

    public abstract class RemotelyOSServerCommandController : CommandController, IRemotelyOSCommandController
    {
        public CommandAnalyzer CommandAnalyzer { get; } = new CommandAnalyzer();

        public new abstract string Name { get; }
    }

    public static class CommandControllerExtension
    {
        public static Task<TCommandData?> RequestCommandDataAsync<TCommand, TCommandData>(this IRemotelyOSCommandController controller, TCommand command, long target = 0, int timeout = -1)
            where TCommand : Enum
            where TCommandData : struct
        {
            return RequestCommandDataAsync<TCommand, TCommandData>(controller, command, Array.Empty<byte>(), target, timeout);
        }

        public static Task<TCommandData?> RequestCommandDataAsync<TCommand, TData, TCommandData>(this IRemotelyOSCommandController controller, TCommand command, TData data, long target = 0, int timeout = -1)
          where TCommand : Enum
            where TData : struct
          where TCommandData : struct
        {
            return RequestCommandDataAsync<TCommand, TCommandData>(controller, command, SerializerUtils.Serialize<TData>(data), target, timeout);
        }

        public static async Task<TCommandData?> RequestCommandDataAsync<TCommand, TCommandData>(this IRemotelyOSCommandController controller, TCommand command, byte[] data, long target = 0, int timeout = -1)
           where TCommand : Enum
           where TCommandData : struct
        {
            var response = await controller.RequestAsync(command, data, target, timeout);
            // A null response, including the null returned when the controller is not connected,
            // gives a null result rather than a decoded struct.
            if (response != null) return response.GetData<TCommandData>();
            return null;
        }

        public static Task<Response> RequestAsync<TCommand>(this IRemotelyOSCommandController controller, TCommand command, long target = 0, int timeout = -1)
          where TCommand : Enum
        {
            return controller.RequestAsync(command, Array.Empty<byte>(), target, timeout);
        }

        public static Task<Response> RequestAsync<TCommand, TData>(this IRemotelyOSCommandController controller, TCommand command, TData data, long target = 0, int timeout = -1)
          where TCommand : Enum
          where TData : struct
        {
            return controller.RequestAsync(command, SerializerUtils.Serialize(data), target, timeout);
        }

        public static Task<Response> RequestAsync<TCommand>(this IRemotelyOSCommandController controller, TCommand command, byte[] data, long target = 0, int timeout = -1)
          where TCommand : Enum
        {
            // Without a live connection the call completes at once with a null Response, and
            // nothing is framed or traced.
            if (controller.Connection == null) return Task.FromResult<Response>(null);
            if (!controller.Connection.IsConnected) return Task.FromResult<Response>(null);
            // The same id is written in the trace line and passed to the connection with the
            // frame, so the log entry and the request share it.
            var id = CommonUtils.GenerateId();
            var uploadData = controller.CommandAnalyzer.CreateCommandData<TCommand>(command, data);
            var commandName = command.GetDescription();
            controller.Logger?.Trace($"{id} {commandName}->request>{target}");
            // target and timeout pass through unchanged; target defaults to 0 in every overload.
            return controller.Connection.RequestAsync(id, uploadData, target, timeout: timeout);
        }
    }
}

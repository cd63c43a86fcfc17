/*
 * Runs a local TCP server and a client in one process to show a round trip through the command,
 * publish and subscribe channels. The server answers each command by upper-casing its text in
 * UpperCaseController. The client opens all three channels through DefaultRemotelyOSBuilder with
 * the user and password from the command line. For each remaining argument, it sends a command
 * request, prints the reply, publishes the same text and waits for DemoSubscriber to hand it back
 * through Texts. The exit code is 0 on success, 1 when authorization is refused and 2 for bad
 * arguments.
 */
using System;
using System.Text;
using System.Threading.Channels;
using System.Threading.Tasks;
using RemotelyOS.Basic;
using RemotelyOS7.Core;
using RemotelyOS7.TcpNetworkProvider;

namespace RemotelyOS.Example
{
    /// <summary>
    /// 示例：启动服务端，再以给定的用户打开命令、发布、订阅通道
    /// <br/>
    /// dotnet run --project examples/RemotelyOS.Example -- &lt;port&gt; &lt;user&gt; &lt;password&gt; &lt;text&gt;...
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // Only port, user and password are required; with no text arguments, the loop below
            // does nothing. For example, "5000 demo demo hi" prints the reply "HI".
            if (args.Length < 3 || !int.TryParse(args[0], out var port))
            {
                Console.WriteLine("usage: <port> <user> <password> <text>...");
                return 2;
            }
            // The server accepts the fixed credentials demo/demo, so other command-line
            // credentials can lead to the refused path.
            var server = new TcpServerProvider(new NetworkServerContext
            {
                Host = "127.0.0.1",
                Port = port,
                PacketCreator = new DefaultCreator(),
                User = "demo",
                Password = "demo",
                CommandControllerFactory = _ => new UpperCaseController(),
            });
            server.Run();
            var builder = new DefaultRemotelyOSBuilder("127.0.0.1", port, args[1], args[2]);
            var command = new DemoCommandController();
            var publisher = new DemoPublisher();
            var subscriber = new DemoSubscriber();
            try
            {
                // The array elements are awaited in order, so publisher.Pulish_Id is read only
                // after the publish channel has been created.
                var connections = new[]
                {
                    await builder.CreateCommandChannel(command),
                    await builder.CreatePublishbeChannel(publisher),
                    await builder.CreateSubscribeChannel(subscriber, publisher.Pulish_Id),
                };
                foreach (var text in args[3..])
                {
                    // A null reply is printed as "(none)" rather than decoded.
                    var reply = await command.RequestAsync(DemoCommand.Text, Encoding.UTF8.GetBytes(text), timeout: 5000);
                    Console.WriteLine($"reply: {text} -> {(reply == null ? "(none)" : Encoding.UTF8.GetString(reply.Data))}");
                    await publisher.Publish(DemoCommand.Text, Encoding.UTF8.GetBytes(text));
                    // Each publish is paired with exactly one read, which waits until
                    // DemoSubscriber has written a text.
                    Console.WriteLine($"subscriber received: {await subscriber.Texts.Reader.ReadAsync()}");
                }
                foreach (var connection in connections)
                {
                    await connection.StopAsync();
                }
                return 0;
            }
            catch (NetworkConnetionAuthorizationException ex)
            {
                Console.WriteLine($"refused: {ex.Message}");
                return 1;
            }
            finally
            {
                // The server is stopped on every exit from the try block, including unexpected
                // exceptions.
                server.Stop();
            }
        }
    }

    public enum DemoCommand
    {
        Text = 1,
    }

    /// <summary>
    /// 服务端命令控制器：把文本转为大写返回
    /// </summary>
    public class UpperCaseController : RemotelyOSServerCommandController
    {
        public override string Name => nameof(UpperCaseController);

        protected override Task<Response> OnDataHandle(byte[] data, int lenght)
        {
            // Data that CommandParse rejects is answered with Response.No instead of an
            // upper-cased echo.
            return Task.FromResult(CommandAnalyzer.CommandParse<DemoCommand>(data, out _, out var text)
                ? Response.Ok(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(text).ToUpperInvariant()))
                : Response.No());
        }
    }

    /// <summary>
    /// 客户端命令控制器
    /// </summary>
    public class DemoCommandController : RemotelyOSCommandController
    {
        public override string Name => nameof(DemoCommandController);

        protected override Task<Response> OnDataHandle(byte[] data, int lenght)
        {
            // This controller is used only to send requests, so any data arriving from the server
            // is declined.
            return Task.FromResult(Response.No());
        }
    }

    /// <summary>
    /// 发布端
    /// </summary>
    public class DemoPublisher : RemotelyOSPublishController
    {
        public override string Name => nameof(DemoPublisher);

        protected override Task<Response> OnDataHandle(IPacketReader reader)
        {
            return Task.FromResult<Response>(null);
        }
    }

    /// <summary>
    /// 订阅端：收到的文本放入 Texts
    /// </summary>
    public class DemoSubscriber : RemotelyOSSubscribeController
    {
        public override string Name => nameof(DemoSubscriber);
        /// <summary>
        /// The channel is unbounded, so TryWrite is never rejected for lack of capacity.
        /// </summary>
        public Channel<string> Texts { get; } = Channel.CreateUnbounded<string>();

        protected override Task OnDataHandle(IPacketReader reader)
        {
            if (CommandAnalyzer.CommandParse<DemoCommand>(reader.Buffer, out _, out var text))
            {
                Texts.Writer.TryWrite(Encoding.UTF8.GetString(text));
            }
            return Task.CompletedTask;
        }
    }
}

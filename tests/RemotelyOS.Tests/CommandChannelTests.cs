using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RemotelyOS.Basic;
using RemotelyOS7.Core;
using Xunit;

namespace RemotelyOS.Tests
{
    public class CommandChannelTests
    {
        [Fact]
        public async Task ClientRequestsAreAnsweredByTheServerController()
        {
            using var host = new TestHost();
            var app = new ClientCommandController();
            host.Track(await host.Builder.CreateCommandChannel(app));

            var ok = await app.RequestAsync(Cmd.Upper, Encoding.UTF8.GetBytes("hello"));
            // UpperServerController has no case for Text, so the reply is No with the body
            // "unknown".
            var no = await app.RequestAsync(Cmd.Text, Encoding.UTF8.GetBytes("x"));
            var sum = await app.RequestCommandDataAsync<Cmd, Pair, Pair>(Cmd.Sum, new Pair { A = 2, B = 40 });
            // Fail throws inside the server controller, and the request then yields null instead
            // of a reply.
            var failed = await app.RequestAsync(Cmd.Fail, Array.Empty<byte>(), timeout: 5000);

            Assert.True(ok.IsOK);
            Assert.Equal("HELLO", Encoding.UTF8.GetString(ok.Data));
            Assert.False(no.IsOK);
            Assert.Equal("unknown", Encoding.UTF8.GetString(no.Data));
            Assert.Equal(42, sum?.A);
            Assert.Null(failed);
        }

        [Fact]
        public async Task ServerControllerRequestsReachTheClient()
        {
            var server = new UpperServerController();
            using var host = new TestHost(_ => server);
            var app = new ClientCommandController
            {
                Handler = (command, body) => Task.FromResult(Response.Ok(Encoding.UTF8.GetBytes($"{command}:{Encoding.UTF8.GetString(body)}")))
            };
            host.Track(await host.Builder.CreateCommandChannel(app));

            var reply = await server.RequestAsync(Cmd.Text, Encoding.UTF8.GetBytes("ping"), timeout: 5000);

            Assert.True(reply.IsOK);
            Assert.Equal("Text:ping", Encoding.UTF8.GetString(reply.Data));
        }

        [Fact]
        public async Task ClientToClientRequestsAreCarriedByTheServer()
        {
            using var host = new TestHost();
            var a = new ClientCommandController();
            var b = new ClientCommandController
            {
                Handler = async (command, body) =>
                {
                    if (command == Cmd.Hang)
                    {
                        await Task.Delay(-1);
                    }
                    return Response.Ok(Encoding.UTF8.GetBytes("B got " + Encoding.UTF8.GetString(body)));
                }
            };
            host.Track(await host.Builder.CreateCommandChannel(a));
            var bConnection = host.Track(await host.Builder.CreateCommandChannel(b));

            // Hang never answers. It is started first and awaited last, so its pending state shows
            // that it does not hold up other requests to the same client.
            var hanging = a.RequestAsync(Cmd.Hang, Array.Empty<byte>(), bConnection.ConnectionId, timeout: 1000);
            var reply = await a.RequestAsync(Cmd.Text, Encoding.UTF8.GetBytes("hi"), bConnection.ConnectionId, timeout: 900);
            var watch = Stopwatch.StartNew();
            // This id has no connection, so it must be refused in under 2 s rather than after its
            // 3000 ms timeout.
            var rejected = await a.RequestAsync(Cmd.Text, Array.Empty<byte>(), bConnection.ConnectionId + 1, timeout: 3000);
            var rejectedAfter = watch.ElapsedMilliseconds;

            Assert.Equal("B got hi", Encoding.UTF8.GetString(reply.Data));
            Assert.Null(rejected);
            Assert.True(rejectedAfter < 2000, $"rejected after {rejectedAfter} ms");
            // Still pending here, and it later ends with null on its own timeout.
            Assert.False(hanging.IsCompleted);
            Assert.Null(await hanging);
        }

        [Fact]
        public async Task RequestsEndWhenTheirConnectionIsGone()
        {
            using var host = new TestHost();
            // The handler never returns, so the server's Hang request can only end by the
            // connection going away.
            var app = new ClientCommandController { Handler = async (_, _) => { await Task.Delay(-1); return null; } };
            var connection = await host.Builder.CreateCommandChannel(app);
            var server = (UpperServerController)host.Server.AllSessions[connection.ConnectionId].Controller;
            var stopped = await host.Builder.CreateCommandChannel(new ClientCommandController());
            // Stopped before use, so RequestAsync on it must return null without waiting for a
            // reply.
            await stopped.StopAsync();

            var unanswered = server.RequestAsync(Cmd.Hang, Array.Empty<byte>());
            // Gives the Hang request time to go out before the connection is stopped.
            await Task.Delay(200);
            await connection.StopAsync();
            var unsent = stopped.RequestAsync(Encoding.UTF8.GetBytes("x"), 0);

            Assert.Same(unanswered, await Task.WhenAny(unanswered, Task.Delay(5000)));
            Assert.Null(await unanswered);
            Assert.Same(unsent, await Task.WhenAny(unsent, Task.Delay(5000)));
            Assert.Null(await unsent);
        }

        [Fact]
        public async Task WaitersEndWhenTimedOutBeforeAwaitedOrReleasedByType()
        {
            // Awaited only after a 100 ms delay. It must still end, with null.
            var late = new TaskContext<string>(new ConcurrentDictionary<int, object>(), 1, 1);
            await Task.Delay(100);
            var timedOut = Task.Run(async () => await late);
            var utils = new TaskContextUtils();
            var text = utils.WaitForSignal<string>(1);
            var number = utils.WaitForSignal<int>(2);

            // Releases only the string waiters: text ends with null, while the int waiter under
            // key 2 stays open and later takes 7.
            utils.ReleaseSignal<string>();

            Assert.Same(timedOut, await Task.WhenAny(timedOut, Task.Delay(5000)));
            Assert.Null(await timedOut);
            Assert.Null(await text);
            Assert.True(utils.SetForSignal(2, 7));
            Assert.Equal(7, await number);
        }

        /// <summary>
        /// With 300, (byte)i wraps past 255, so the body repeats values.
        /// </summary>
        [Theory]
        [InlineData(10)]
        [InlineData(300)]
        public void CommandDataRoundTripsAndDetectsAChangedByte(int size)
        {
            var analyzer = new CommandAnalyzer();
            var data = Enumerable.Range(0, size).Select(i => (byte)i).ToArray();

            var packet = analyzer.CreateCommandData(Cmd.Sum, data);

            Assert.True(analyzer.CommandParse<Cmd>(packet, out var command, out var parsed));
            Assert.Equal(Cmd.Sum, command);
            Assert.Equal(data, parsed);
            // Flipping one bit of the last byte must make CommandParse return false.
            packet[packet.Length - 1] ^= 0x01;
            Assert.False(analyzer.CommandParse<Cmd>(packet, out _, out _));
        }
    }
}

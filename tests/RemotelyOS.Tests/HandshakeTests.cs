using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using RemotelyOS7.Core;
using Xunit;

namespace RemotelyOS.Tests
{
    public class HandshakeTests
    {
        [Fact]
        public async Task CommandChannelIsAuthorizedAndJoinedToTheServerSession()
        {
            using var host = new TestHost();
            // Set by the server's accept event, which can fire after the client call returns;
            // hence the WaitUntil below.
            IPacketReaderConnection accepted = null;
            host.Server.OnAcceptConnection += (_, c) => accepted = c;
            var app = new ClientCommandController();

            var connection = host.Track(await host.Builder.CreateCommandChannel(app));

            Assert.True(connection.IsConnected);
            Assert.Same(connection, app.Connection);
            Assert.True(host.Server.AllSessions.TryGetValue(connection.ConnectionId, out var session));
            Assert.IsType<UpperServerController>(session.Controller);
            await TestHost.WaitUntil(() => accepted != null);
            Assert.Equal(connection.ConnectionId, accepted.ConnectionId);
        }

        [Fact]
        public async Task WrongPasswordIsRefusedAndLeavesNoSession()
        {
            // Only the builder gets "wrong". The server keeps TestHost.Password.
            using var host = new TestHost(password: "wrong");

            await Assert.ThrowsAsync<NetworkConnetionAuthorizationException>(
                () => host.Builder.CreateCommandChannel(new ClientCommandController()));

            // Gives the server time to drop the refused connection before sessions are checked.
            await Task.Delay(100);
            Assert.Empty(host.Server.AllSessions);
        }

        [Fact]
        public async Task StoppedClientLeavesTheServerAndStopsItsController()
        {
            var server = new UpperServerController();
            using var host = new TestHost(_ => server);
            IPacketReaderConnection disconnected = null;
            host.Server.OnDisconnectedConnection += (_, c) => disconnected = c;
            var connection = await host.Builder.CreateCommandChannel(new ClientCommandController());

            await connection.StopAsync();

            // Waits for both the disconnect event and OnEnd, which may come in either order.
            await TestHost.WaitUntil(() => disconnected != null && server.Ended);
            Assert.Equal(connection.ConnectionId, disconnected?.ConnectionId);
            Assert.True(server.Ended);
            Assert.False(host.Server.AllSessions.ContainsKey(connection.ConnectionId));
        }

        [Fact]
        public void HeaderParserRefusesWhatIsNoJsonObject()
        {
            // Both text that is not JSON and a JSON array are refused.
            Assert.False(HeaderParser.TryParse(new DataPacket(1, null, Encoding.UTF8.GetBytes("not json")), out _));
            Assert.False(HeaderParser.TryParse(new DataPacket(1, null, Encoding.UTF8.GetBytes("[1]")), out _));
        }

        [Fact]
        public void LoggerWritesThroughItsDelegateFromItsLevelUp()
        {
            var lines = new List<string>();
            // At level Warning, Info is dropped. Warn and Error reach the delegate in call order,
            // and each line carries the logger name.
            var logger = new DefaultLoggerFactory(lines.Add, LogLevel.Warning).CreateLogger("unit");

            logger.Info("dropped");
            logger.Warn("kept warning");
            logger.Error("kept error");

            Assert.Equal(2, lines.Count);
            Assert.Contains("kept warning", lines[0]);
            Assert.Contains("unit", lines[0]);
            Assert.Contains("kept error", lines[1]);
        }
    }
}

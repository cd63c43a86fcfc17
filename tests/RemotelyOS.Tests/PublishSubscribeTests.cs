using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using RemotelyOS.Basic;
using RemotelyOS7.Core;
using RemotelyOS7.Core.Utils;
using Xunit;

namespace RemotelyOS.Tests
{
    /// <summary>
    /// Records every command it is sent, waits Delay ms, then answers Upper and Sum. Other commands
    /// get null.
    /// </summary>
    public class TestPublisher : RemotelyOSPublishController
    {
        public override string Name => nameof(TestPublisher);
        public ConcurrentQueue<(Cmd Command, byte[] Data)> Received { get; } = new();
        public int Delay { get; set; }

        protected override async Task<Response> OnDataHandle(IPacketReader reader)
        {
            // The parse result is ignored, so even a failed parse is recorded.
            CommandAnalyzer.CommandParse<Cmd>(reader.Buffer, out var command, out var body);
            Received.Enqueue((command, body));
            await Task.Delay(Delay);
            var pair = command == Cmd.Sum ? body.Deserialize<Pair>() : default;
            return command switch
            {
                Cmd.Upper => Response.Ok(Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(body).ToUpperInvariant())),
                Cmd.Sum => Response.Ok(new Pair { A = pair.A + pair.B }),
                _ => null,
            };
        }
    }

    /// <summary>
    /// Records only commands that parse. Delay is applied either way.
    /// </summary>
    public class TestSubscriber : RemotelyOSSubscribeController
    {
        public override string Name => nameof(TestSubscriber);
        public ConcurrentQueue<(Cmd Command, byte[] Data)> Received { get; } = new();
        public int Delay { get; set; }

        protected override async Task OnDataHandle(IPacketReader reader)
        {
            if (CommandAnalyzer.CommandParse<Cmd>(reader.Buffer, out var command, out var body))
            {
                Received.Enqueue((command, body));
            }
            await Task.Delay(Delay);
        }
    }

    public class PublishSubscribeTests
    {
        private const int Count = 8;
        /// <summary>
        /// Byte j is (j * 7 + index) mod 256, so bodies of equal size still differ; for example,
        /// Body(1, 3) is 1, 8, 15.
        /// </summary>
        private static byte[] Body(int index, int size) => Enumerable.Range(0, size).Select(i => (byte)(i * 7 + index)).ToArray();

        [Fact]
        public async Task EverySubscriberReceivesEveryPublishedCommandInOrder()
        {
            using var host = new TestHost();
            var publisher = new TestPublisher();
            var first = new TestSubscriber();
            var second = new TestSubscriber();
            host.Track(await host.Builder.CreatePublishbeChannel(publisher));
            host.Track(await host.Builder.CreateSubscribeChannel(first, publisher.Pulish_Id));
            host.Track(await host.Builder.CreateSubscribeChannel(second, publisher.Pulish_Id));
            // The sizes include an empty body and a 400 000 byte body.
            var sizes = new[] { 3, 0, 400_000, 50 };

            for (var i = 0; i < sizes.Length; i++)
            {
                // Each publish is awaited in turn, so the received order can be compared with the
                // sent order.
                await publisher.Publish(Cmd.Text, Body(i, sizes[i]));
            }

            foreach (var subscriber in new[] { first, second })
            {
                await TestHost.WaitUntil(() => subscriber.Received.Count == sizes.Length);
                Assert.Equal(sizes.Select((size, i) => Body(i, size)), subscriber.Received.Select(r => r.Data));
                Assert.All(subscriber.Received, r => Assert.Equal(Cmd.Text, r.Command));
            }
        }

        [Fact]
        public async Task SubscriberRequestsAndCommandsReachThePublisher()
        {
            using var host = new TestHost();
            var publisher = new TestPublisher();
            var subscriber = new TestSubscriber();
            host.Track(await host.Builder.CreatePublishbeChannel(publisher));
            host.Track(await host.Builder.CreateSubscribeChannel(subscriber, publisher.Pulish_Id));

            var reply = await subscriber.RequestAsync(Cmd.Upper, Encoding.UTF8.GetBytes("abc"), 5000);
            var sum = await subscriber.RequestCommandDataAsync<Cmd, Pair, Pair>(Cmd.Sum, new Pair { A = 1, B = 2 }, 5000);
            await subscriber.SendCommandAsync(Cmd.Text, Encoding.UTF8.GetBytes("note"));

            Assert.Equal("ABC", Encoding.UTF8.GetString(reply.Data));
            Assert.Equal(3, sum?.A);
            // Three messages: Upper, Sum and the Text note, with the note arriving last.
            await TestHost.WaitUntil(() => publisher.Received.Count == 3);
            Assert.Equal("note", Encoding.UTF8.GetString(publisher.Received.Last().Data));
        }

        [Fact]
        public async Task SubscribersAreRefusedWithoutPublisherAndStoppedWithIt()
        {
            using var host = new TestHost();
            // 12345 is an id with no publisher behind it.
            var refused = await Assert.ThrowsAsync<NetworkConnetionAuthorizationException>(
                () => host.Builder.CreateSubscribeChannel(new TestSubscriber(), 12345));
            var publisher = new TestPublisher();
            var publisherConnection = await host.Builder.CreatePublishbeChannel(publisher);
            var subscriber = host.Track(await host.Builder.CreateSubscribeChannel(new TestSubscriber(), publisher.Pulish_Id));

            await publisherConnection.StopAsync();

            // The refusal carries the server's own message text.
            Assert.Equal("目标通道不存在!", refused.Message);
            await TestHost.WaitUntil(() => !subscriber.IsConnected);
            Assert.False(subscriber.IsConnected);
        }

        [Fact]
        public async Task AFailedBindLeavesTheSubscriberFreeToBind()
        {
            using var host = new TestHost();
            var publisher = new TestPublisher();
            var command = host.Track(await host.Builder.CreateCommandChannel(new ClientCommandController()));
            host.Track(await host.Builder.CreatePublishbeChannel(publisher));
            var connection = host.Track(await host.Builder.CreateSubscribeChannel(new TestSubscriber(), publisher.Pulish_Id));
            host.Server.AllSessions.TryGetValue(connection.ConnectionId, out var session);
            var subscribe = (SubscribeController)session.Controller;

            // Once unbound, both null and a command connection are rejected and leave it unbound.
            // Only the publisher's connection binds.
            Assert.True(subscribe.UnBindPulisherConnection());
            Assert.False(subscribe.BindConnection(null));
            Assert.False(subscribe.BindConnection(host.Server.AllSessions[command.ConnectionId].NetworkConnection));
            Assert.False(subscribe.IsBind);
            Assert.True(subscribe.BindConnection(host.Server.AllSessions[publisher.Pulish_Id].NetworkConnection));
        }

        [Fact]
        public async Task FullQueuesHoldTheSenderAndLoseNothing()
        {
            using var host = new TestHost();
            var publisher = new TestPublisher { Delay = 200 };
            var subscriber = new TestSubscriber { Delay = 200 };
            host.Track(await host.Builder.CreatePublishbeChannel(publisher));
            var connection = host.Track(await host.Builder.CreateSubscribeChannel(subscriber, publisher.Pulish_Id));
            host.Server.AllSessions.TryGetValue(publisher.Pulish_Id, out var publisherSession);
            host.Server.AllSessions.TryGetValue(connection.ConnectionId, out var subscriberSession);
            var publisherQueue = (QosController)publisherSession.Controller;
            var subscriberQueue = (QosController)subscriberSession.Controller;
            // PublishController measures its subscribers' queues against its own MaxQueue
            publisherQueue.MaxQueue = subscriberQueue.MaxQueue = 1;

            // Eight bodies of 3 000 000 bytes each, with 200 ms handler delays, keep the queue
            // full. All of them must arrive in order while the queue never holds more than 1.
            var toSubscriber = await MostQueued(subscriberQueue, subscriber.Received, i => publisher.Publish(Cmd.Text, Body(i, 3_000_000)));
            var toPublisher = await MostQueued(publisherQueue, publisher.Received, i => subscriber.SendCommandAsync(Cmd.Text, Body(i, 3_000_000)));

            var sent = Enumerable.Range(0, Count).Select(i => Body(i, 3_000_000));
            Assert.Equal(sent, subscriber.Received.Select(r => r.Data));
            Assert.Equal(sent, publisher.Received.Select(r => r.Data));
            Assert.True(toSubscriber <= 1, $"subscriber queue held {toSubscriber}");
            Assert.True(toPublisher <= 1, $"publisher queue held {toPublisher}");
        }

        /// <summary>
        /// Samples QueueCount every 2 ms until Count messages have arrived, and returns the highest
        /// count seen.
        /// </summary>
        private static async Task<int> MostQueued(QosController queue, ConcurrentQueue<(Cmd, byte[])> received, Func<int, Task> send)
        {
            var most = 0;
            var sampling = Task.Run(async () =>
            {
                while (received.Count < Count)
                {
                    most = Math.Max(most, queue.QueueCount);
                    await Task.Delay(2);
                }
            });
            for (var i = 0; i < Count; i++)
            {
                await send(i);
            }
            // Waits at most 20 s after the last send. If a message is missing, the data asserts
            // report it.
            await Task.WhenAny(sampling, Task.Delay(20000));
            return most;
        }
    }
}

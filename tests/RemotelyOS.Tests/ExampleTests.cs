using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace RemotelyOS.Tests
{
    /// <summary>
    /// Tests run one at a time because Run replaces the process-wide Console.Out.
    /// </summary>
    [CollectionDefinition(nameof(ExampleTests), DisableParallelization = true)]
    public class ExampleCollection
    {
    }

    [Collection(nameof(ExampleTests))]
    public class ExampleTests
    {
        private static async Task<(int Code, string Output)> Run(params string[] args)
        {
            // Port 0 lets the OS pick a free port. The listener is stopped at once so the example
            // can bind it, and another process could take it in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var output = new StringWriter();
            var console = Console.Out;
            // Synchronized so writes from several threads go into the buffer one at a time.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                // The port is put in front of the caller's arguments.
                var code = await Example.Program.Main(System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Prepend(args, port.ToString())));
                return (code, output.ToString());
            }
            finally
            {
                // Restored even when Main throws.
                Console.SetOut(console);
            }
        }

        [Fact]
        public async Task ExampleRepliesAndPublishesEachText()
        {
            var (code, output) = await Run("demo", "demo", "hello", "two words");

            Assert.Equal(0, code);
            Assert.Contains("reply: hello -> HELLO", output);
            Assert.Contains("subscriber received: hello", output);
            Assert.Contains("reply: two words -> TWO WORDS", output);
            Assert.Contains("subscriber received: two words", output);
        }

        [Fact]
        public async Task ExampleRefusedLoginExitsOne()
        {
            var (code, output) = await Run("demo", "wrong", "hello");

            Assert.Equal(1, code);
            Assert.Contains("refused: user or password is wrong", output);
        }
    }
}

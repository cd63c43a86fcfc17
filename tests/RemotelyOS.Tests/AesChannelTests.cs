using System;
using System.Text;
using System.Threading.Tasks;
using RemotelyOS.Basic;
using RemotelyOS7.Core;
using Xunit;

namespace RemotelyOS.Tests
{
    public class AesChannelTests
    {
        private const string Key = "server-key";
        private const int Size = 64;

        [Fact]
        public async Task AesChannelCarriesHandshakeAndRequestsEncrypted()
        {
            using var host = new TestHost(creator: new AESPacketCreator(Key, Size));
            var app = new ClientCommandController();
            host.Track(await host.Builder.CreateCommandChannel(app, new AESPacketCreator(Key, Size)));
            // 3 * 64 plus "tail" is 196 bytes, more than three times Size.
            var longText = new string('x', 3 * Size) + "tail";

            var shortReply = await app.RequestAsync(Cmd.Upper, Encoding.UTF8.GetBytes("secret"), timeout: 5000);
            var longReply = await app.RequestAsync(Cmd.Upper, Encoding.UTF8.GetBytes(longText), timeout: 5000);
            // Latin1 maps each byte to one char, so this searches the raw encoded bytes for the
            // plain text.
            var wire = new AESPacketCreator(Key, Size).NewPacketBuilder(1, Switch.None, QoS.QoS1, 0, Encoding.UTF8.GetBytes("secret")).ToBuffer();

            Assert.Equal("SECRET", Encoding.UTF8.GetString(shortReply.Data));
            Assert.Equal(longText.ToUpperInvariant(), Encoding.UTF8.GetString(longReply.Data));
            Assert.DoesNotContain("secret", Encoding.Latin1.GetString(wire));
        }

        [Fact]
        public async Task AesClientWithAnotherKeyFailsWithoutSession()
        {
            using var host = new TestHost(creator: new AESPacketCreator(Key, Size));

            var connecting = host.Builder.CreateCommandChannel(new ClientCommandController(), new AESPacketCreator("another-key", Size));

            // The connect must end within 5 s and must fault, so a key mismatch can neither hang
            // nor succeed.
            Assert.Same(connecting, await Task.WhenAny(connecting, Task.Delay(5000)));
            await Assert.ThrowsAnyAsync<Exception>(() => connecting);
            // A refused AES handshake leaves no session behind.
            Assert.Empty(host.Server.AllSessions);
        }
    }
}

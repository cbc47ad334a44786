using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WelreVan.VCC.Channels;
using WelreVan.VCC.Channels.Runtime;
using WelreVan.VCC.Service;
using WelreVan.VCC.Service.ChannelServiceTest;
using Xunit;

namespace SelsaLia.Tests.Leaf
{
    // TCPServer and TCPClient share one fixed loopback port, so these run one at a time.
    [CollectionDefinition("loopback 13001", DisableParallelization = true)]
    public class LoopbackCollection
    {
    }

    [Collection("loopback 13001")]
    public class ChannelTests
    {
        /// <summary>Opens both ends: the server accepts while the client connects.</summary>
        internal static void Connect(Action startServer, Action startClient)
        {
            // Accepting blocks until the client connects, so the server end runs on another task.
            Task server = Task.Run(startServer);
            // Tries the client up to 51 times, 100 ms apart (about 5 s), while the server may not
            // be listening yet. The last failure is rethrown.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    startClient();
                    break;
                }
                catch (Exception) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
            // The server end must also finish opening.
            Assert.True(server.Wait(TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void MessageLargerThanOnePacketArrivesWhole()
        {
            var server = new SendAndRecieveRuntime();
            var client = new SendAndRecieveRuntime();
            var received = new BlockingCollection<Tuple<int, byte[]>>();
            server.DataDispatch = (id, data) => received.Add(Tuple.Create(id, data));
            // 7000 bytes span several packets. The changing byte values make any misplaced chunk
            // fail the comparison.
            byte[] message = Enumerable.Range(0, 7000).Select(i => (byte)(i % 251)).ToArray();
            try
            {
                Connect(() => server.StartRuntime(new TCPServer()), () => client.StartRuntime(new TCPClient()));

                // The id given to SendRequest comes back with the dispatched data.
                int id = client.GetNextRequestId(true);
                client.SendRequest(message, id);

                Assert.True(received.TryTake(out var got, TimeSpan.FromSeconds(10)));
                Assert.Equal(id, got.Item1);
                Assert.Equal(message, got.Item2);

                // A message whose middle chunk is lost is not dispatched; the next one is.
                var broken = DataChunker.Chunk(message, 2044, client.GetNextRequestId(true));
                // Sends only the first and last chunks. The receiver must drop the incomplete
                // message, so the next take gets the following request.
                client.SendBytes(broken[0].ToByteArray());
                client.SendBytes(broken[^1].ToByteArray());
                int next = client.GetNextRequestId(true);
                client.SendRequest(new byte[] { 42 }, next);
                Assert.True(received.TryTake(out got, TimeSpan.FromSeconds(10)));
                Assert.Equal(next, got.Item1);
                Assert.Equal(new byte[] { 42 }, got.Item2);
            }
            finally
            {
                client.StopRuntime();
                server.StopRuntime();
            }
        }

        [Fact]
        public void DataChunkerSplitsIntoPacketsThatRebuildTheMessage()
        {
            byte[] message = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();

            var packets = DataChunker.Chunk(message, 2044, 7);

            // Each 2044-byte packet carries 2028 payload bytes, so 5000 = 2028 + 2028 + 944 needs
            // three packets.
            Assert.Equal(3, packets.Count);
            Assert.All(packets, p => Assert.Equal(3, p.TotalChunk));
            Assert.Equal(new[] { 2028, 2028, 944 }, packets.Select(p => p.PayloadLength));
            var rebuilt = packets.SelectMany(p =>
            {
                var copy = new DataPacket();
                copy.Initialize(p.ToByteArray());
                // Every packet keeps the message number passed to Chunk.
                Assert.Equal(7, copy.MsgNumber);
                return copy.PayLoad;
            });
            Assert.Equal(message, rebuilt);
        }

        [Fact]
        public void ProxyCallReachesServiceHostAndAnswersOrThrows()
        {
            var serverChannel = new ServiceChannel(new TCPServer(), 5000, 5000);
            var clientChannel = new ServiceChannel(new TCPClient(), 5000, 5000);
            var service = new ServiceTest();
            // The service answers GetContext through this handler.
            service.ContextNeededEvent += () => new Context("left", "right", "sel", "all");
            serverChannel.AddService(service);
            try
            {
                Connect(serverChannel.OpenChannel, clientChannel.OpenChannel);
                var proxy = clientChannel.CreateProxy<IServiceTest>();

                Assert.Equal(42, proxy.AddOne(41));
                // The reply echoes the input and then reverses it.
                Assert.Equal("You said: abc\\ I say: cba", proxy.Talk("abc"));
                Assert.Equal("right", proxy.GetContext().Right);
                Assert.True(proxy.ThrowOrReturn(false));
                var ex = Assert.Throws<ServiceTestException>(() => proxy.ThrowOrReturn(true));
                Assert.Equal("Foo!", ex.Message);
                // [DefaultValue] is served locally; [CacheValue] is fetched once from the service.
                Assert.Equal(42, proxy.TestDefaultValue);
                Assert.Equal(99, proxy.TestCacheValue);
                service.TestCacheValue = 5;
                // The proxy keeps 99 from its first read and does not see the change on the
                // service.
                Assert.Equal(99, proxy.TestCacheValue);
            }
            finally
            {
                // Both ends close in finally so the fixed port is free for the next test.
                clientChannel.CloseChannel();
                serverChannel.CloseChannel();
            }
        }
    }
}

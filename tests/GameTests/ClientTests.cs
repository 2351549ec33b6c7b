/*
 * Tests the network Client against a server run by the test itself. Connect opens a loopback
 * listener and subscribes to the client's events before connecting, so no early event is lost. It
 * then connects the client and accepts the one socket. The connected source completes on
 * ClientConnected and the ended source on the first other event. The first test feeds lines in
 * protocol order, reads the client's heartbeat and disconnects. The silence test writes nothing
 * and waits for the client to end the connection.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NetworkClasses;
using UserInterface;
using Xunit;

namespace GameTests
{
    /// <summary>
    /// The test plays the server: a listener on 127.0.0.1 with an ephemeral port, one JSON Packet a line.
    /// </summary>
    public class ClientTests
    {
        /// <summary>
        /// Bounds every wait, so a lost event or line fails the test after 5 s instead of hanging
        /// it.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Connects a Client to a fresh listener; connection events other than ClientConnected go to ended.
        /// </summary>
        internal static async Task<(Client client, TcpClient server, TaskCompletionSource connected, TaskCompletionSource<Client.ClientEvent> ended)> Connect()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint when
            // the client connects.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Asynchronous continuations keep the awaiting test code from running inline on the
            // thread that raises the client's event.
            var connected = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            var ended = new TaskCompletionSource<Client.ClientEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
            var client = new Client();
            client.ClientEventHandlers += (e, sender) =>
            {
                // TrySetResult keeps only the first result, so later events of either kind are
                // ignored rather than throwing.
                if (e == Client.ClientEvent.ClientConnected)
                    connected.TrySetResult();
                else
                    ended.TrySetResult(e);
            };
            // The accept is started before connecting and only awaited afterwards, bounded by
            // Timeout.
            var accepting = listener.AcceptTcpClientAsync();
            await client.ConnectAsync(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            var server = await accepting.WaitAsync(Timeout);
            // Only the listener stops; the accepted socket stays open until the test disposes it.
            listener.Stop();
            return (client, server, connected, ended);
        }

        [Fact]
        public async Task ClientConnectsReceivesSendsHeartbeatsAndDisconnects()
        {
            var (client, server, connected, ended) = await Connect();
            var received = new TaskCompletionSource<Packet>(TaskCreationOptions.RunContinuationsAsynchronously);
            client.RecievedPacketHandlers += (packet, sender) => received.TrySetResult(packet);
            using (server)
            {
                // AutoFlush sends each packet at once, and NewLine matches the protocol's line
                // separator.
                var writer = new StreamWriter(server.GetStream()) { NewLine = CommunicationInfo.NewLine, AutoFlush = true };
                var reader = new StreamReader(server.GetStream());

                await writer.WriteLineAsync(new Packet(Packet.ID.Connected).ToJson());
                await connected.Task.WaitAsync(Timeout);
                // A Connected packet raises ClientConnected and is not passed to the packet
                // handlers.
                Assert.False(received.Task.IsCompleted);

                await writer.WriteLineAsync(new Packet(Packet.ID.GameRoomsList, "rooms").ToJson());
                var packet = await received.Task.WaitAsync(Timeout);
                Assert.Equal((Packet.ID.GameRoomsList, "rooms"), (packet.PacketID, packet.Message));

                // The client sends this heartbeat on its own; the server has not asked for it.
                var heartbeat = (await reader.ReadLineAsync().WaitAsync(Timeout)).FromJson<Packet>();
                Assert.Equal(Packet.ID.Heartbeat, heartbeat.PacketID);

                client.DisconnectAsync();
                Assert.Equal(Client.ClientEvent.ClientDisconnected, await ended.Task.WaitAsync(Timeout));
            }
        }
    }

    /// <summary>
    /// A class of its own so that its long wait runs alongside the other tests.
    /// </summary>
    public class ClientSilenceTests
    {
        [Fact]
        public async Task ServerSilenceIsServerDisconnected()
        {
            // The accepted socket is kept open but never written to, so only the client's silence
            // limit can end the connection.
            var (_, server, _, ended) = await ClientTests.Connect();
            using (server)
            {
                // The Client gives up after 9 s without a line from the server.
                Assert.Equal(Client.ClientEvent.ServerDisconnected, await ended.Task.WaitAsync(TimeSpan.FromSeconds(15)));
            }
        }
    }
}

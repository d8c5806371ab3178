/*
 * Runs a PrirorioServer on a free loopback port for each test, with its accept loop on a
 * background task, and talks to it as scoreboards over real TCP clients using the same
 * length-prefixed protobuf framing. The tests check several things. A connection is greeted with a
 * PingPacket carrying its id, and packets reach only the client with that id. A closed socket
 * raises OnConnectionRemoved and leaves Connections. Close stops the loop and ends open streams.
 */
using System.Net;
using System.Net.Sockets;
using DradeRio.Server;
using GalvaRel;
using ProtoBuf;
using Xunit;

namespace DradeRio.Tests;

public sealed class PrirorioServerTests : IDisposable
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);
    private readonly PrirorioServer _server;
    private readonly Task _start;
    private readonly int _port;
    private readonly List<TcpClient> _clients = new();

    public PrirorioServerTests()
    {
        // Binding to port 0 lets the system choose a free port, which is read back and released
        // for the server to bind.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _server = new PrirorioServer(IPAddress.Loopback, _port);
        _server.Open();
        // Start blocks in its accept loop, so it runs on its own task, which the Close test awaits
        // to see that it ends.
        _start = Task.Run(() => _server.Start());
    }

    public void Dispose()
    {
        _server.Close();
        _clients.ForEach(c => c.Dispose());
    }

    /// <summary>Connects as a scoreboard and returns its stream and the id from the PingPacket.</summary>
    private (NetworkStream Stream, string Id) Connect()
    {
        var client = new TcpClient();
        _clients.Add(client);
        client.Connect(IPAddress.Loopback, _port);
        // Reads give up after five seconds instead of hanging a test when the server sends
        // nothing.
        client.ReceiveTimeout = (int)Timeout.TotalMilliseconds;
        var stream = client.GetStream();
        return (stream, Assert.IsType<PingPacket>(Read(stream)).GuidId);
    }

    private static object? Read(NetworkStream stream)
    {
        // Maps the field numbers 1 to 3 that the server sends; at end of stream nothing is read
        // and packet stays null, which the Close test relies on.
        Serializer.NonGeneric.TryDeserializeWithLengthPrefix(stream, PrefixStyle.Base128, field => field switch
        {
            1 => typeof(MessagePacket),
            2 => typeof(PingPacket),
            3 => typeof(SpelersLijstPacket),
            _ => null
        }, out object? packet);
        return packet;
    }

    [Fact]
    public async Task ScoreboardIsIdentifiedAndReceivesOnlyItsOwnList()
    {
        var received = new TaskCompletionSource<PacketEvents>();
        // TrySetResult keeps only the first packet received.
        _server.OnPackageReceived += (_, e) => received.TrySetResult(e);
        var (first, firstId) = Connect();
        var (second, secondId) = Connect();

        Serializer.NonGeneric.SerializeWithLengthPrefix(first, new UserConnectionPacket
        {
            Username = "Tafel 1", UserGuid = firstId, Message = ConnectionMessages.IotScorebord
        }, PrefixStyle.Base128, 4);
        // WaitAsync fails the test after five seconds if no packet arrives.
        var e = await received.Task.WaitAsync(Timeout);
        var ucp = Assert.IsType<UserConnectionPacket>(e.Packet);
        Assert.Equal(("Tafel 1", firstId, "Iot"), (ucp.Username, ucp.UserGuid, ucp.Message));
        Assert.Equal(firstId, e.Sender.ClientId.ToString());

        string[] lines = { "1-Jan Jansen-30-Libre-NL", "2-Piet Peters-25-Driebanden-BE" };
        _server.SendObjectToClient(new SpelersLijstPacket { Naam = "System", SpelersLijst = lines, Delen = 1, Deel = 1 }, firstId);
        // The second scoreboard gets a different packet, so reading each stream shows that each
        // send reached only the client with the given id.
        _server.SendObjectToClient(new MessagePacket { Message = Messages.SpelerslijstApp }, secondId);

        var list = Assert.IsType<SpelersLijstPacket>(Read(first));
        Assert.Equal(("System", 1, 1), (list.Naam, list.Delen, list.Deel));
        Assert.Equal(lines, list.SpelersLijst);
        Assert.Equal(Messages.SpelerslijstApp, Assert.IsType<MessagePacket>(Read(second)).Message);
    }

    [Fact]
    public async Task DisconnectedScoreboardIsRemoved()
    {
        var removed = new TaskCompletionSource<PacketEvents>();
        _server.OnConnectionRemoved += (_, e) => removed.TrySetResult(e);
        var (stream, id) = Connect();

        // Closing the client socket ends the server's read loop for it, and its removal from
        // Connections raises OnConnectionRemoved.
        stream.Socket.Close();

        Assert.Equal(id, (await removed.Task.WaitAsync(Timeout)).Sender.ClientId.ToString());
        // Connections is locked as the server does, since its serving tasks change the list.
        lock (_server.Connections) Assert.DoesNotContain(_server.Connections, c => c.ClientId.ToString() == id);
    }

    [Fact]
    public async Task CloseStopsTheServerAndEndsConnections()
    {
        var (stream, _) = Connect();

        _server.Close();

        // IsRunning is false at once, before the accept loop has returned.
        Assert.False(_server.IsRunning);
        await _start.WaitAsync(Timeout);
        // The server closed its side, so reading meets end of stream and yields no packet.
        Assert.Null(Read(stream));
    }
}

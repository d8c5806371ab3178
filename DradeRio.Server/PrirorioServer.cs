// Wire format between DradeRio and the scoreboards, both ways:
// each packet is written with protobuf-net's length prefix (PrefixStyle.Base128), and the field
// number of that prefix names the GalvaRel type of the packet:
//   1 MessagePacket, 2 PingPacket, 3 SpelersLijstPacket, 4 UserConnectionPacket.
// Never renumber: deployed scoreboards depend on these numbers.
// On connecting, a scoreboard first receives a PingPacket whose GuidId is its ClientId; it sends
// that id back as UserConnectionPacket.UserGuid.
using System.Collections.ObjectModel;
using System.Net;
using System.Net.Sockets;
using GalvaRel;
using ProtoBuf;

namespace DradeRio.Server;

public class PacketEvents : EventArgs
{
    public required Connection Sender { get; init; }
    public object? Packet { get; init; }
}

public class Connection
{
    internal Connection(TcpClient client) => Client = client;

    public Guid ClientId { get; } = Guid.NewGuid();
    internal TcpClient Client { get; }
}

public class PrirorioServer
{
    private static readonly Dictionary<int, Type> PacketTypes = new()
    {
        [1] = typeof(MessagePacket),
        [2] = typeof(PingPacket),
        [3] = typeof(SpelersLijstPacket),
        [4] = typeof(UserConnectionPacket)
    };

    private readonly TcpListener _listener;

    public PrirorioServer(IPAddress address, int port)
    {
        _listener = new TcpListener(address, port);
        // A connection that the program removes from the list is disconnected.
        Connections.CollectionChanged += (_, e) => e.OldItems?.Cast<Connection>().ToList().ForEach(c => c.Client.Close());
    }

    public event EventHandler<PacketEvents>? OnConnectionAccepted;
    public event EventHandler<PacketEvents>? OnConnectionRemoved;
    public event EventHandler<PacketEvents>? OnPackageReceived;

    public ObservableCollection<Connection> Connections { get; } = new();
    public bool IsRunning { get; private set; }

    public void Open()
    {
        _listener.Start();
        IsRunning = true;
    }

    /// <summary>
    /// Accepts scoreboards until Close, or until listening fails; either way IsRunning is false
    /// when it returns.
    /// </summary>
    public void Start()
    {
        try
        {
            while (IsRunning)
            {
                var connection = new Connection(_listener.AcceptTcpClient());
                lock (Connections) Connections.Add(connection);
                Task.Run(() => Serve(connection));
            }
        }
        catch (Exception e) when (e is SocketException or ObjectDisposedException or InvalidOperationException)
        {
        }
        IsRunning = false;
    }

    public void Close()
    {
        IsRunning = false;
        _listener.Stop();
        lock (Connections)
        {
            foreach (var connection in Connections) connection.Client.Close();
            Connections.Clear();
        }
    }

    public void SendObjectToClient(object packet, string clientId)
    {
        Connection? connection;
        lock (Connections) connection = Connections.FirstOrDefault(c => c.ClientId.ToString() == clientId);
        if (connection != null) Send(connection, packet);
    }

    private static void Send(Connection connection, object packet)
    {
        int fieldNumber = PacketTypes.Single(p => p.Value == packet.GetType()).Key;
        // Several tasks send at once; one packet is written whole before the next starts.
        lock (connection)
            Serializer.NonGeneric.SerializeWithLengthPrefix(connection.Client.GetStream(), packet, PrefixStyle.Base128, fieldNumber);
    }

    private void Serve(Connection connection)
    {
        try
        {
            Send(connection, new PingPacket { GuidId = connection.ClientId.ToString() });
            OnConnectionAccepted?.Invoke(this, new PacketEvents { Sender = connection });
            var stream = connection.Client.GetStream();
            while (Serializer.NonGeneric.TryDeserializeWithLengthPrefix(stream, PrefixStyle.Base128,
                       field => PacketTypes.GetValueOrDefault(field), out object packet))
                OnPackageReceived?.Invoke(this, new PacketEvents { Sender = connection, Packet = packet });
        }
        finally
        {
            bool removed;
            // Removing closes the connection; one that Close or the program removed is closed
            // already and raises no event of its own.
            lock (Connections) removed = Connections.Remove(connection);
            if (removed) OnConnectionRemoved?.Invoke(this, new PacketEvents { Sender = connection });
        }
    }
}

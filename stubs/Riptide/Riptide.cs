// Stand-in for the Riptide networking library, which no registry here serves: a small working
// replacement written from the game's calls. Messages travel over TCP (System.Net.Sockets) as
// length-prefixed frames, in both send modes; they are read, and their [MessageHandler] methods run,
// only inside Update(), on the caller's thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;

namespace Riptide
{
    public enum MessageSendMode : byte { Unreliable, Reliable }

    /// <summary>Marks a static handler: (ushort fromClientId, Message) on the server, (Message) on the client.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MessageHandlerAttribute : Attribute
    {
        public readonly ushort MessageId;

        public MessageHandlerAttribute(ushort messageId) { MessageId = messageId; }
    }

    public sealed class Message
    {
        internal readonly ushort id;
        private readonly MemoryStream _stream;
        private readonly BinaryWriter _writer;
        private readonly BinaryReader _reader;

        private Message(ushort id, byte[] payload)
        {
            this.id = id;
            _stream = payload == null ? new MemoryStream() : new MemoryStream(payload);
            _writer = new BinaryWriter(_stream);
            _reader = new BinaryReader(_stream);
        }

        /// <summary>
        /// sendMode is ignored, so Unreliable messages are delivered in order and never dropped;
        /// Riptide sends them without that guarantee.
        /// </summary>
        public static Message Create(MessageSendMode sendMode, ushort id) => new(id, null);
        public static Message Create(MessageSendMode sendMode, Enum id) => Create(sendMode, Convert.ToUInt16(id));
        internal static Message Received(ushort id, byte[] payload) => new(id, payload);
        internal byte[] Payload => _stream.ToArray();

        public Message AddUShort(ushort value) { _writer.Write(value); return this; }
        public Message AddUInt(uint value) { _writer.Write(value); return this; }
        public Message AddInt(int value) { _writer.Write(value); return this; }
        public Message AddFloat(float value) { _writer.Write(value); return this; }
        public Message AddString(string value) { _writer.Write(value); return this; }

        public ushort GetUShort() => _reader.ReadUInt16();
        public uint GetUInt() => _reader.ReadUInt32();
        public int GetInt() => _reader.ReadInt32();
        public float GetFloat() => _reader.ReadSingle();
        public string GetString() => _reader.ReadString();
    }

    /// <summary>The kinds of frame: a game message, or the library's own notices.</summary>
    internal enum FrameKind : byte { Message, Welcome, ClientDisconnected, Refused }

    internal sealed class Connection
    {
        private readonly Socket _socket;
        private readonly List<byte> _received = new();
        private bool _closed;

        internal Connection(Socket socket)
        {
            _socket = socket;
            _socket.NoDelay = true;
        }

        internal void Send(FrameKind kind, ushort id, byte[] payload)
        {
            var frame = new byte[7 + payload.Length];
            BitConverter.TryWriteBytes(frame.AsSpan(0), 3 + payload.Length);
            frame[4] = (byte)kind;
            BitConverter.TryWriteBytes(frame.AsSpan(5), id);
            payload.CopyTo(frame, 7);
            try
            {
                _socket.Send(frame);
            }
            catch (SocketException)
            {
                _closed = true;
            }
        }

        /// <summary>Reads what has arrived, without blocking; false once the other side has gone.</summary>
        internal bool Receive(List<(FrameKind kind, ushort id, byte[] payload)> frames)
        {
            try
            {
                while (!_closed && _socket.Poll(0, SelectMode.SelectRead))
                {
                    var chunk = new byte[_socket.Available];
                    if (chunk.Length == 0 || _socket.Receive(chunk) == 0) _closed = true;
                    _received.AddRange(chunk);
                }
            }
            catch (SocketException)
            {
                _closed = true;
            }
            while (_received.Count >= 4)
            {
                int length = BitConverter.ToInt32(_received.GetRange(0, 4).ToArray());
                if (_received.Count < 4 + length) break;
                var frame = _received.GetRange(4, length).ToArray();
                _received.RemoveRange(0, 4 + length);
                frames.Add(((FrameKind)frame[0], BitConverter.ToUInt16(frame, 1), frame[3..]));
            }
            return !_closed;
        }

        internal void Close()
        {
            _closed = true;
            _socket.Close();
        }
    }

    /// <summary>The [MessageHandler] methods of every loaded assembly that uses this library.</summary>
    internal static class Handlers
    {
        internal static readonly Dictionary<ushort, MethodInfo> Server = new(), Client = new();

        static Handlers()
        {
            var name = typeof(Message).Assembly.GetName().Name;
            var methods = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == name))
                .SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
            foreach (var method in methods)
            {
                var attribute = method.GetCustomAttribute<MessageHandlerAttribute>();
                if (attribute != null)
                    (method.GetParameters().Length == 2 ? Server : Client).TryAdd(attribute.MessageId, method);
            }
        }

        internal static void Run(Dictionary<ushort, MethodInfo> handlers, ushort id, params object[] args)
        {
            if (!handlers.TryGetValue(id, out var method))
            {
                Console.WriteLine($"[Riptide] No handler for message {id}.");
                return;
            }
            try
            {
                method.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine($"[Riptide] Handler for message {id} failed: {e.InnerException}");
            }
        }
    }

    public class Server
    {
        private TcpListener _listener;
        private readonly Dictionary<ushort, Connection> _clients = new();
        private ushort _maxClientCount;

        public bool IsRunning { get; private set; }

        /// <summary>Raised with the id of a client that has left.</summary>
        public event Action<ushort> ClientDisconnected;

        public void Start(ushort port, ushort maxClientCount)
        {
            Stop();
            _listener = TcpListener.Create(port);
            _listener.Start();
            _maxClientCount = maxClientCount;
            IsRunning = true;
        }

        public void Update()
        {
            if (!IsRunning) return;
            while (_listener.Pending()) Accept(new Connection(_listener.AcceptSocket()));
            foreach (var (clientId, connection) in _clients.ToArray())
            {
                var frames = new List<(FrameKind kind, ushort id, byte[] payload)>();
                bool open = connection.Receive(frames);
                foreach (var frame in frames.Where(f => f.kind == FrameKind.Message))
                    Handlers.Run(Handlers.Server, frame.id, clientId, Message.Received(frame.id, frame.payload));
                if (!open && _clients.Remove(clientId)) Left(clientId, connection);
            }
        }

        private void Accept(Connection connection)
        {
            if (_clients.Count >= _maxClientCount)
            {
                connection.Send(FrameKind.Refused, 0, Array.Empty<byte>());
                connection.Close();
                return;
            }
            ushort id = 1;
            while (_clients.ContainsKey(id)) id++;
            _clients[id] = connection;
            connection.Send(FrameKind.Welcome, id, Array.Empty<byte>());
        }

        private void Left(ushort clientId, Connection connection)
        {
            connection.Close();
            foreach (var other in _clients.Values) other.Send(FrameKind.ClientDisconnected, clientId, Array.Empty<byte>());
            ClientDisconnected?.Invoke(clientId);
        }

        public void Send(Message message, ushort toClientId)
        {
            if (_clients.TryGetValue(toClientId, out var connection)) connection.Send(FrameKind.Message, message.id, message.Payload);
        }

        public void SendToAll(Message message)
        {
            var payload = message.Payload;
            foreach (var connection in _clients.Values) connection.Send(FrameKind.Message, message.id, payload);
        }

        public void Stop()
        {
            if (!IsRunning) return;
            foreach (var connection in _clients.Values) connection.Close();
            _clients.Clear();
            _listener.Stop();
            IsRunning = false;
        }
    }

    public class Client
    {
        private Connection _connection;

        public ushort Id { get; private set; }

        /// <summary>True once the server has accepted this client and given it its id.</summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// These events take plain arguments here, whereas Riptide's are EventHandler delegates
        /// with a sender and event arguments.
        /// </summary>
        public event Action Connected;

        /// <summary>Raised with the id of another client that has left the server.</summary>
        public event Action<ushort> ClientDisconnected;

        /// <summary>Connects to "host:port".</summary>
        public bool Connect(string hostAddress)
        {
            Disconnect();
            int colon = hostAddress.LastIndexOf(':');
            try
            {
                if (colon < 0) throw new FormatException("the address is not host:port.");
                var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                // This connect blocks until TCP has connected or failed; Riptide's Connect only
                // starts the attempt and reports the outcome later through its events.
                socket.Connect(hostAddress[..colon], ushort.Parse(hostAddress[(colon + 1)..]));
                _connection = new Connection(socket);
                return true;
            }
            catch (Exception e) when (e is SocketException || e is FormatException)
            {
                Console.WriteLine($"[Riptide] Could not connect to '{hostAddress}': {e.Message}");
                return false;
            }
        }

        public void Update()
        {
            if (_connection == null) return;
            var frames = new List<(FrameKind kind, ushort id, byte[] payload)>();
            bool open = _connection.Receive(frames);
            foreach (var frame in frames)
            {
                if (frame.kind == FrameKind.Welcome)
                {
                    Id = frame.id;
                    IsConnected = true;
                    Connected?.Invoke();
                }
                else if (frame.kind == FrameKind.ClientDisconnected) ClientDisconnected?.Invoke(frame.id);
                else if (frame.kind == FrameKind.Refused) Console.WriteLine("[Riptide] The server is full.");
                else Handlers.Run(Handlers.Client, frame.id, Message.Received(frame.id, frame.payload));
            }
            if (!open) Disconnect();
        }

        public void Send(Message message) => _connection?.Send(FrameKind.Message, message.id, message.Payload);

        public void Disconnect()
        {
            _connection?.Close();
            _connection = null;
            IsConnected = false;
        }
    }
}

// Stand-in for XNA's Microsoft.Xna.Framework.Net, which MonoGame does not have. It is not an
// online service: copies of the game on one machine meet over TCP on the loopback address. A
// created session listens on the first free port of ten from the ORBIT_SESSION_PORT setting
// (default 31400), and a search asks each of those ports. The host keeps the session's state and
// hands it, with every packet, to the other gamers in the order it sends them; what arrives
// surfaces in Update. There is no party, invite or voice service. Only the members the game calls
// exist.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked
    }

    public enum NetworkSessionState
    {
        Lobby,
        Playing,
        Ended
    }

    public enum NetworkSessionJoinError
    {
        SessionNotFound,
        SessionNotJoinable,
        SessionFull
    }

    public enum SendDataOptions
    {
        None,
        Reliable,
        InOrder,
        ReliableInOrder
    }

    public class NetworkSessionJoinException : Exception
    {
        public NetworkSessionJoinException(NetworkSessionJoinError joinError)
            : base(joinError.ToString())
        {
            JoinError = joinError;
        }

        public NetworkSessionJoinError JoinError { get; private set; }
    }

    public class NetworkSessionProperties
    {
        readonly int?[] values = new int?[8];

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        internal bool matches(NetworkSessionProperties requirements)
        {
            if (requirements == null)
                return true;
            for (int i = 0; i < values.Length; i++)
            {
                if (requirements.values[i].HasValue && requirements.values[i] != values[i])
                    return false;
            }
            return true;
        }

        internal void write(BinaryWriter writer)
        {
            foreach (int? value in values)
            {
                writer.Write(value.HasValue);
                writer.Write(value.GetValueOrDefault());
            }
        }

        internal static NetworkSessionProperties read(BinaryReader reader)
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            for (int i = 0; i < properties.values.Length; i++)
            {
                bool hasValue = reader.ReadBoolean();
                int value = reader.ReadInt32();
                if (hasValue)
                    properties.values[i] = value;
            }
            return properties;
        }
    }

    public class PacketWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public PacketWriter()
        {
            writer = new BinaryWriter(stream);
        }

        public void Write(int value)
        {
            writer.Write(value);
        }

        public void Write(double value)
        {
            writer.Write(value);
        }

        // Hands over what was written and empties the writer for the next packet.
        internal byte[] take()
        {
            writer.Flush();
            byte[] data = stream.ToArray();
            stream.SetLength(0);
            return data;
        }
    }

    public class PacketReader
    {
        BinaryReader reader = new BinaryReader(new MemoryStream());

        internal void fill(byte[] data)
        {
            reader = new BinaryReader(new MemoryStream(data));
        }

        public int ReadInt32()
        {
            return reader.ReadInt32();
        }

        public double ReadDouble()
        {
            return reader.ReadDouble();
        }
    }

    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(string gamertag, bool isLocal)
        {
            Gamertag = gamertag;
            IsLocal = isLocal;
        }

        public bool IsLocal { get; private set; }

        // There is no voice chat here.
        public bool IsTalking
        {
            get { return false; }
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        readonly NetworkSession session;

        internal LocalNetworkGamer(string gamertag, NetworkSession session)
            : base(gamertag, true)
        {
            this.session = session;
        }

        public bool IsDataAvailable
        {
            get { return session.received.Count > 0; }
        }

        /// <summary>
        /// Sends what the writer holds as one packet to every other gamer, reliably and in order.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            // The options argument is ignored, since every packet goes over the same TCP
            // connection. Even packets sent with None therefore arrive, and in order. XNA may drop
            // or reorder packets sent with None, and may reorder Reliable ones.
            session.send(data.take());
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet = session.received.Dequeue();
            sender = packet.Key;
            data.fill(packet.Value);
            return packet.Value.Length;
        }

        // There is no party service, so there is nobody to invite.
        public void SendPartyInvites()
        {
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        internal GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        internal GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
    }

    public class AvailableNetworkSession
    {
        internal int port;

        public string HostGamertag { get; internal set; }
        public int CurrentGamerCount { get; internal set; }
        public NetworkSessionProperties SessionProperties { get; internal set; }
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        // The search's connections are closed before it returns, so there is nothing to release.
        public void Dispose()
        {
        }
    }

    public class NetworkSession : IDisposable
    {
        const int portRange = 10;
        const byte queryMessage = (byte)'Q', infoMessage = (byte)'I', joinMessage = (byte)'J';
        const byte errorMessage = (byte)'E', stateMessage = (byte)'S', dataMessage = (byte)'D';

        // There is no invite service, so this is never raised.
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;

        readonly object sync = new object();
        readonly ConcurrentQueue<Action> incoming = new ConcurrentQueue<Action>();
        internal readonly Queue<KeyValuePair<NetworkGamer, byte[]>> received = new Queue<KeyValuePair<NetworkGamer, byte[]>>();
        readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();
        readonly LocalNetworkGamer localGamer;
        // The host's connections to the other gamers, by gamertag, in join order.
        readonly List<KeyValuePair<string, Stream>> members = new List<KeyValuePair<string, Stream>>();
        TcpListener listener;
        Stream hostStream;
        int privateGamerSlots;
        bool allowJoinInProgress;
        NetworkSessionState sessionState = NetworkSessionState.Lobby;
        bool disposed;

        NetworkSession(string gamertag)
        {
            localGamer = new LocalNetworkGamer(gamertag, this);
            SessionProperties = new NetworkSessionProperties();
        }

        public bool IsHost { get; private set; }
        public int MaxGamers { get; private set; }
        public NetworkSessionProperties SessionProperties { get; private set; }
        /// <summary>
        /// Stored but never read. When the host leaves, no other gamer takes over as host here, as
        /// one can in XNA when this is set.
        /// </summary>
        public bool AllowHostMigration { get; set; }

        /// <summary>
        /// As in XNA, a disposed session throws here.
        /// </summary>
        public ReadOnlyCollection<NetworkGamer> AllGamers
        {
            get
            {
                if (disposed)
                    throw new ObjectDisposedException("NetworkSession");
                return allGamers.AsReadOnly();
            }
        }

        public ReadOnlyCollection<NetworkGamer> RemoteGamers
        {
            get { return allGamers.Where(g => !g.IsLocal).ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<LocalNetworkGamer> LocalGamers
        {
            get { return new List<LocalNetworkGamer> { localGamer }.AsReadOnly(); }
        }

        public NetworkSessionState SessionState
        {
            get { return sessionState; }
        }

        /// <summary>
        /// Set by the host and handed to every gamer; while it is off nobody can join.
        /// </summary>
        public bool AllowJoinInProgress
        {
            get { return allowJoinInProgress; }
            set { changeHostState(() => allowJoinInProgress = value); }
        }

        public void StartGame()
        {
            changeHostState(() => sessionState = NetworkSessionState.Playing);
        }

        public void EndGame()
        {
            changeHostState(() => sessionState = NetworkSessionState.Lobby);
        }

        static int firstPort()
        {
            int port;
            if (!Int32.TryParse(Environment.GetEnvironmentVariable("ORBIT_SESSION_PORT"), out port))
                port = 31400;
            return port;
        }

        /// <summary>
        /// The session type is ignored, so every type listens on loopback TCP, whereas XNA's Local
        /// type uses no network. Only the first of localGamers joins, whereas XNA allows several
        /// local gamers. The work is done before this returns, and the callback runs on the
        /// caller's thread, unlike XNA's asynchronous create.
        /// </summary>
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            NetworkSession session = new NetworkSession(localGamers.First().Gamertag);
            session.IsHost = true;
            session.MaxGamers = maxGamers;
            session.privateGamerSlots = privateGamerSlots;
            session.SessionProperties = sessionProperties;
            for (int port = firstPort(); session.listener == null; port++)
            {
                try
                {
                    session.listener = new TcpListener(IPAddress.Loopback, port);
                    session.listener.Start();
                }
                catch (SocketException)
                {
                    session.listener = null;
                    if (port >= firstPort() + portRange - 1)
                        throw;
                }
            }
            session.allGamers.Add(session.localGamer);
            session.incoming.Enqueue(() => session.raiseJoined(session.localGamer));
            startThread(session.acceptGamers);
            return new CompletedResult(session, callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)((CompletedResult)result).value;
        }

        /// <summary>
        /// Asks every port of the range and keeps the sessions whose properties equal every
        /// requirement given.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers, NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            // The search runs to the end before BeginFind returns, so it blocks the caller, unlike
            // XNA's asynchronous find. The session type is ignored, and each read from a port that
            // accepts but does not answer can wait up to two seconds.
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            for (int port = firstPort(); port < firstPort() + portRange; port++)
            {
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, port);
                        Stream stream = client.GetStream();
                        stream.ReadTimeout = 2000;
                        write(stream, frame(queryMessage, w => { }));
                        BinaryReader reader = new BinaryReader(stream);
                        if (reader.ReadByte() != infoMessage)
                            continue;
                        AvailableNetworkSession available = new AvailableNetworkSession();
                        available.port = port;
                        available.HostGamertag = reader.ReadString();
                        available.CurrentGamerCount = reader.ReadInt32();
                        available.SessionProperties = NetworkSessionProperties.read(reader);
                        if (available.SessionProperties.matches(searchProperties))
                            found.Add(available);
                    }
                }
                catch (IOException)
                {
                }
                catch (SocketException)
                {
                }
            }
            return new CompletedResult(new AvailableNetworkSessionCollection(found), callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)((CompletedResult)result).value;
        }

        /// <summary>
        /// Returns a session that already holds every gamer, the joiner last.
        /// </summary>
        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            NetworkSession session = new NetworkSession(Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
            BinaryReader reader;
            try
            {
                TcpClient client = new TcpClient();
                client.NoDelay = true;
                client.Connect(IPAddress.Loopback, availableSession.port);
                session.hostStream = client.GetStream();
                write(session.hostStream, frame(joinMessage, w => w.Write(session.localGamer.Gamertag)));
                reader = new BinaryReader(session.hostStream);
                byte kind = reader.ReadByte();
                if (kind == errorMessage)
                {
                    NetworkSessionJoinError error = (NetworkSessionJoinError)reader.ReadInt32();
                    client.Close();
                    throw new NetworkSessionJoinException(error);
                }
                session.readState(reader)();
            }
            catch (IOException)
            {
                throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionNotFound);
            }
            catch (SocketException)
            {
                throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionNotFound);
            }
            foreach (NetworkGamer gamer in session.allGamers)
            {
                NetworkGamer joined = gamer;
                session.incoming.Enqueue(() => session.raiseJoined(joined));
            }
            startThread(() => session.readFromHost(reader));
            return session;
        }

        // There is no invite service, so there is never an invited session to join.
        public static NetworkSession JoinInvited(IEnumerable<SignedInGamer> localGamers)
        {
            throw new NetworkSessionJoinException(NetworkSessionJoinError.SessionNotFound);
        }

        /// <summary>
        /// Brings in what has arrived, in the order the host sent it: packets, gamers joining and
        /// leaving, and state changes. It stops after a change of SessionState, so the packets
        /// sent after it wait for the next call.
        /// </summary>
        public void Update()
        {
            Action action;
            while (incoming.TryDequeue(out action))
            {
                NetworkSessionState before = sessionState;
                action();
                if (sessionState != before)
                    break;
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                disposed = true;
                if (listener != null)
                    listener.Stop();
                if (hostStream != null)
                    hostStream.Close();
                foreach (KeyValuePair<string, Stream> member in members)
                    member.Value.Close();
                members.Clear();
            }
        }

        static void startThread(ThreadStart work)
        {
            Thread thread = new Thread(work);
            thread.IsBackground = true;
            thread.Start();
        }

        static byte[] frame(byte kind, Action<BinaryWriter> body)
        {
            MemoryStream message = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(message);
            writer.Write(kind);
            body(writer);
            writer.Flush();
            return message.ToArray();
        }

        // A connection that has dropped is noticed, and left, by the thread that reads from it.
        static void write(Stream stream, byte[] message)
        {
            lock (stream)
            {
                try
                {
                    stream.Write(message, 0, message.Length);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                }
            }
        }

        void raiseJoined(NetworkGamer gamer)
        {
            if (GamerJoined != null)
                GamerJoined(this, new GamerJoinedEventArgs(gamer));
        }

        NetworkGamer findGamer(string gamertag)
        {
            return allGamers.FirstOrDefault(g => g.Gamertag == gamertag) ?? new NetworkGamer(gamertag, false);
        }

        /// <summary>
        /// Makes AllGamers follow the given roster, raising GamerLeft and GamerJoined for the
        /// differences.
        /// </summary>
        void applyRoster(List<string> gamertags)
        {
            foreach (NetworkGamer gone in allGamers.Where(g => !gamertags.Contains(g.Gamertag)).ToList())
            {
                allGamers.Remove(gone);
                if (GamerLeft != null)
                    GamerLeft(this, new GamerLeftEventArgs(gone));
            }
            for (int i = 0; i < gamertags.Count; i++)
            {
                NetworkGamer gamer = findGamer(gamertags[i]);
                bool isNew = !allGamers.Contains(gamer);
                allGamers.Remove(gamer);
                allGamers.Insert(i, gamer);
                if (isNew)
                    raiseJoined(gamer);
            }
        }

        internal void send(byte[] data)
        {
            byte[] message = frame(dataMessage, w => { w.Write(localGamer.Gamertag); w.Write(data.Length); w.Write(data); });
            lock (sync)
            {
                if (disposed)
                    return;
                if (hostStream != null)
                    write(hostStream, message);
                foreach (KeyValuePair<string, Stream> member in members)
                    write(member.Value, message);
            }
        }

        // Host only: changes the session's state and hands it to every gamer.
        void changeHostState(Action change)
        {
            lock (sync)
            {
                change();
                if (IsHost)
                    broadcastState();
            }
        }

        List<string> hostRoster()
        {
            List<string> roster = new List<string> { localGamer.Gamertag };
            roster.AddRange(members.Select(m => m.Key));
            return roster;
        }

        // Called under the lock, on the host.
        void broadcastState()
        {
            List<string> roster = hostRoster();
            byte[] message = frame(stateMessage, w =>
            {
                w.Write((int)sessionState);
                w.Write(allowJoinInProgress);
                w.Write(MaxGamers);
                SessionProperties.write(w);
                w.Write(roster.Count);
                foreach (string gamertag in roster)
                    w.Write(gamertag);
            });
            foreach (KeyValuePair<string, Stream> member in members)
                write(member.Value, message);
            incoming.Enqueue(() => applyRoster(roster));
        }

        // Reads a state message from the host and returns the change that applies it.
        Action readState(BinaryReader reader)
        {
            NetworkSessionState state = (NetworkSessionState)reader.ReadInt32();
            bool allowJoin = reader.ReadBoolean();
            int maxGamers = reader.ReadInt32();
            NetworkSessionProperties properties = NetworkSessionProperties.read(reader);
            List<string> roster = new List<string>();
            for (int count = reader.ReadInt32(); count > 0; count--)
                roster.Add(reader.ReadString());
            return () =>
            {
                sessionState = state;
                allowJoinInProgress = allowJoin;
                MaxGamers = maxGamers;
                SessionProperties = properties;
                if (allGamers.Count == 0)
                {
                    foreach (string gamertag in roster)
                        allGamers.Add(gamertag == localGamer.Gamertag ? localGamer : new NetworkGamer(gamertag, false));
                }
                else
                {
                    applyRoster(roster);
                }
            };
        }

        Action readData(BinaryReader reader)
        {
            string gamertag = reader.ReadString();
            byte[] data = reader.ReadBytes(reader.ReadInt32());
            return () => received.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(findGamer(gamertag), data));
        }

        void readFromHost(BinaryReader reader)
        {
            try
            {
                while (true)
                {
                    byte kind = reader.ReadByte();
                    incoming.Enqueue(kind == stateMessage ? readState(reader) : readData(reader));
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // The host has left: the session ends here and only this gamer remains.
                if (!disposed)
                    incoming.Enqueue(() => applyRoster(new List<string> { localGamer.Gamertag }));
            }
        }

        void acceptGamers()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    startThread(() => serveGamer(client));
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // The session was disposed and its listener stopped.
            }
        }

        /// <summary>
        /// Host side of one connection: a search asks for the session's details; a join is refused
        /// or added to the roster, and its packets are then passed on to everyone else.
        /// </summary>
        void serveGamer(TcpClient client)
        {
            Stream stream = client.GetStream();
            BinaryReader reader = new BinaryReader(stream);
            string gamertag = null;
            try
            {
                byte kind = reader.ReadByte();
                if (kind == queryMessage)
                {
                    lock (sync)
                    {
                        write(stream, frame(infoMessage, w => { w.Write(localGamer.Gamertag); w.Write(members.Count + 1); SessionProperties.write(w); }));
                    }
                    client.Close();
                    return;
                }
                string joining = reader.ReadString();
                lock (sync)
                {
                    // While AllowJoinInProgress is off, this refuses every join, even in the Lobby
                    // state. In XNA that setting only bars joining while the game is in the
                    // Playing state.
                    NetworkSessionJoinError? error = null;
                    if (disposed)
                        error = NetworkSessionJoinError.SessionNotFound;
                    else if (members.Count + 1 >= MaxGamers - privateGamerSlots)
                        error = NetworkSessionJoinError.SessionFull;
                    else if (!allowJoinInProgress)
                        error = NetworkSessionJoinError.SessionNotJoinable;
                    if (error.HasValue)
                    {
                        write(stream, frame(errorMessage, w => w.Write((int)error.Value)));
                        client.Close();
                        return;
                    }
                    gamertag = joining;
                    members.Add(new KeyValuePair<string, Stream>(gamertag, stream));
                    broadcastState();
                }
                while (true)
                {
                    reader.ReadByte();
                    string sender = reader.ReadString();
                    byte[] data = reader.ReadBytes(reader.ReadInt32());
                    byte[] message = frame(dataMessage, w => { w.Write(sender); w.Write(data.Length); w.Write(data); });
                    lock (sync)
                    {
                        foreach (KeyValuePair<string, Stream> member in members.Where(m => m.Value != stream))
                            write(member.Value, message);
                        incoming.Enqueue(() => received.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(findGamer(sender), data)));
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                // A dropped connection counts as leaving.
                lock (sync)
                {
                    if (gamertag != null && !disposed)
                    {
                        members.RemoveAll(m => m.Value == stream);
                        broadcastState();
                    }
                }
            }
        }
    }
}

// Replaces MQTTnet 4 for this project: a small MQTT 3.1.1 / 5 broker over TCP.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Packets;
using MQTTnet.Protocol;

namespace MQTTnet.Server
{
    public sealed class MqttServerOptions
    {
        public IPAddress BoundAddress { get; set; } = IPAddress.Any;

        public int Port { get; set; } = 1883;

        public bool PersistentSessions { get; set; }

        public int ConnectionBacklog { get; set; } = 100;
    }

    public sealed class MqttServerOptionsBuilder
    {
        private readonly MqttServerOptions options = new MqttServerOptions();

        public MqttServerOptionsBuilder WithDefaultEndpoint()
        {
            // Empty in this stub, because StartAsync always listens on BoundAddress and Port; in
            // MQTTnet 4 this call switches the default endpoint on.
            return this;
        }

        public MqttServerOptionsBuilder WithDefaultEndpointBoundIPAddress(IPAddress address)
        {
            options.BoundAddress = address;
            return this;
        }

        public MqttServerOptionsBuilder WithDefaultEndpointPort(int port)
        {
            options.Port = port;
            return this;
        }

        public MqttServerOptionsBuilder WithPersistentSessions(bool value = true)
        {
            options.PersistentSessions = value;
            return this;
        }

        public MqttServerOptionsBuilder WithConnectionBacklog(int value)
        {
            options.ConnectionBacklog = value;
            return this;
        }

        public MqttServerOptions Build()
        {
            return options;
        }
    }

    public sealed class ClientConnectedEventArgs : EventArgs
    {
        public string ClientId { get; internal set; }

        public string UserName { get; internal set; }
    }

    public sealed class ClientDisconnectedEventArgs : EventArgs
    {
        public string ClientId { get; internal set; }
    }

    public sealed class ClientSubscribedTopicEventArgs : EventArgs
    {
        public string ClientId { get; internal set; }

        public MqttTopicFilter TopicFilter { get; internal set; }
    }

    public sealed class ClientUnsubscribedTopicEventArgs : EventArgs
    {
        public string ClientId { get; internal set; }

        public string TopicFilter { get; internal set; }
    }

    public sealed class ApplicationMessageNotConsumedEventArgs : EventArgs
    {
        public string SenderId { get; internal set; }

        public MqttApplicationMessage ApplicationMessage { get; internal set; }
    }

    public sealed class ValidatingConnectionEventArgs : EventArgs
    {
        public string ClientId { get; internal set; }

        public string UserName { get; internal set; }

        public string Password { get; internal set; }

        public MqttConnectReasonCode ReasonCode { get; set; }
    }

    public sealed class InjectedMqttApplicationMessage
    {
        public InjectedMqttApplicationMessage(MqttApplicationMessage applicationMessage)
        {
            ApplicationMessage = applicationMessage;
        }

        public MqttApplicationMessage ApplicationMessage { get; }
    }

    public sealed class MqttClientStatus
    {
        private readonly MqttServer.Connection connection;

        internal MqttClientStatus(MqttServer.Connection connection)
        {
            this.connection = connection;
        }

        public Task DisconnectAsync()
        {
            connection.Close();
            return Task.CompletedTask;
        }
    }

    public sealed class MqttServer
    {
        private readonly MqttServerOptions options;
        private readonly object sync = new object();
        private readonly HashSet<Connection> connections = new HashSet<Connection>();
        private readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, MqttApplicationMessage> retained = new Dictionary<string, MqttApplicationMessage>();
        private TcpListener listener;

        public MqttServer(MqttServerOptions options)
        {
            this.options = options ?? new MqttServerOptions();
        }

        public event Func<EventArgs, Task> StartedAsync;

        public event Func<EventArgs, Task> StoppedAsync;

        public event Func<ClientConnectedEventArgs, Task> ClientConnectedAsync;

        public event Func<ClientDisconnectedEventArgs, Task> ClientDisconnectedAsync;

        public event Func<ClientSubscribedTopicEventArgs, Task> ClientSubscribedTopicAsync;

        public event Func<ClientUnsubscribedTopicEventArgs, Task> ClientUnsubscribedTopicAsync;

        public event Func<ApplicationMessageNotConsumedEventArgs, Task> ApplicationMessageNotConsumedAsync;

        public event Func<ValidatingConnectionEventArgs, Task> ValidatingConnectionAsync;

        public bool IsStarted { get; private set; }

        public async Task StartAsync()
        {
            if (IsStarted)
            {
                return;
            }
            var l = new TcpListener(options.BoundAddress, options.Port);
            l.Start(options.ConnectionBacklog);
            listener = l;
            IsStarted = true;
            new Thread(() => AcceptLoop(l)) { IsBackground = true, Name = "MQTT accept" }.Start();
            await MqttPacket.RaiseAsync(StartedAsync, EventArgs.Empty).ConfigureAwait(false);
        }

        public async Task StopAsync()
        {
            if (!IsStarted)
            {
                return;
            }
            IsStarted = false;
            listener.Stop();
            List<Connection> all;
            lock (sync)
            {
                all = connections.ToList();
                sessions.Clear();
            }
            foreach (var c in all)
            {
                c.Close();
            }
            await MqttPacket.RaiseAsync(StoppedAsync, EventArgs.Empty).ConfigureAwait(false);
        }

        public void Dispose()
        {
            StopAsync().GetAwaiter().GetResult();
        }

        public Task<IList<MqttClientStatus>> GetClientsAsync()
        {
            lock (sync)
            {
                IList<MqttClientStatus> list = connections.Where(c => c.Session != null).Select(c => new MqttClientStatus(c)).ToList();
                return Task.FromResult(list);
            }
        }

        public Task InjectApplicationMessage(InjectedMqttApplicationMessage message)
        {
            Dispatch(message.ApplicationMessage, null);
            return Task.CompletedTask;
        }

        private void AcceptLoop(TcpListener l)
        {
            try
            {
                while (true)
                {
                    var c = new Connection(l.AcceptTcpClient());
                    lock (sync)
                    {
                        connections.Add(c);
                    }
                    new Thread(() => Serve(c)) { IsBackground = true, Name = "MQTT connection" }.Start();
                }
            }
            catch
            {
                // Listener stopped.
            }
        }

        private void Raise<T>(Func<T, Task> handler, T args)
        {
            MqttPacket.RaiseAsync(handler, args).Wait();
        }

        private void Serve(Connection c)
        {
            try
            {
                c.Tcp.ReceiveTimeout = 10000;
                var p = MqttPacket.Read(c.Stream);
                if (p.Type == 1 && Connect(c, p))
                {
                    while (Handle(c, MqttPacket.Read(c.Stream)))
                    {
                    }
                }
            }
            catch
            {
                // Connection dropped or broken packet.
            }
            c.Close();
            var s = c.Session;
            lock (sync)
            {
                connections.Remove(c);
                if (s == null || s.Connection != c)
                {
                    return;
                }
                s.Connection = null;
                if (s.Clean && sessions.TryGetValue(s.ClientId, out var cur) && cur == s)
                {
                    sessions.Remove(s.ClientId);
                }
            }
            Raise(ClientDisconnectedAsync, new ClientDisconnectedEventArgs { ClientId = s.ClientId });
        }

        private bool Connect(Connection c, MqttPacket p)
        {
            p.Str();
            int level = p.Byte();
            int flags = p.Byte();
            int keepAlive = p.U16();
            if (level < 3 || level > 5)
            {
                // 0x01: unacceptable protocol version (3.1.1); 0x84 would be the MQTT 5 code.
                c.Send(new byte[] { 0x20, 2, 0, 1 });
                return false;
            }
            c.V5 = level == 5;
            p.SkipProps(c.V5);
            string id = p.Str();
            // The will message is read past and dropped, so nothing is published when a client
            // goes away without DISCONNECT, whereas MQTTnet 4 publishes the will in that case.
            if ((flags & 0x04) != 0)
            {
                // Will message: read past it.
                p.SkipProps(c.V5);
                p.Bin();
                p.Bin();
            }
            string user = (flags & 0x80) != 0 ? p.Str() : null;
            var validating = new ValidatingConnectionEventArgs { ClientId = id, UserName = user, Password = (flags & 0x40) != 0 ? p.Str() : null };
            Raise(ValidatingConnectionAsync, validating);
            if (validating.ReasonCode != MqttConnectReasonCode.Success)
            {
                // Refused: the reason code (MQTT 5), or 0x04 bad user name or password (3.1.1).
                c.Send(c.V5 ? new byte[] { 0x20, 3, 0, (byte)validating.ReasonCode, 0 } : new byte[] { 0x20, 2, 0, 4 });
                return false;
            }
            bool clean = (flags & 0x02) != 0 || !options.PersistentSessions;
            bool assigned = id.Length == 0;
            if (assigned)
            {
                id = "auto-" + Guid.NewGuid().ToString("N");
            }
            c.Tcp.ReceiveTimeout = keepAlive * 1500;

            Connection old;
            bool present = false;
            lock (sync)
            {
                sessions.TryGetValue(id, out var s);
                old = s?.Connection;
                if (s == null || clean)
                {
                    s = new Session { ClientId = id };
                    sessions[id] = s;
                }
                else
                {
                    present = true;
                }
                s.Clean = clean;
                s.Connection = c;
                c.Session = s;
            }
            old?.Close();

            var w = new MqttWriter().Byte(present ? 1 : 0).Byte(0);
            if (c.V5)
            {
                // Assigned Client Identifier (0x12) when the client sent none.
                w = assigned ? w.Byte(3 + id.Length).Byte(0x12).Str(id) : w.Props(true);
            }
            c.Send(w.Frame(0x20));
            Raise(ClientConnectedAsync, new ClientConnectedEventArgs { ClientId = id, UserName = user });
            return true;
        }

        private bool Handle(Connection c, MqttPacket p)
        {
            switch (p.Type)
            {
                case 3:
                    var m = p.DecodePublish(c.V5, out int id);
                    if (m.QualityOfServiceLevel == MqttQualityOfServiceLevel.AtLeastOnce)
                    {
                        c.Send(new MqttWriter().U16(id).Frame(0x40));
                    }
                    else if (m.QualityOfServiceLevel == MqttQualityOfServiceLevel.ExactlyOnce)
                    {
                        c.Send(new MqttWriter().U16(id).Frame(0x50));
                        lock (c.Received)
                        {
                            if (!c.Received.Add(id))
                            {
                                // Resent before PUBREL: already passed on.
                                return true;
                            }
                        }
                    }
                    Dispatch(m, c.Session.ClientId);
                    return true;
                case 5:
                    // PUBREC for a QoS 2 delivery of ours.
                    c.Send(new MqttWriter().U16(p.U16()).Frame(0x62));
                    return true;
                case 6:
                    id = p.U16();
                    lock (c.Received)
                    {
                        c.Received.Remove(id);
                    }
                    c.Send(new MqttWriter().U16(id).Frame(0x70));
                    return true;
                case 4:
                case 7:
                    return true;
                case 8:
                    Subscribe(c, p);
                    return true;
                case 10:
                    Unsubscribe(c, p);
                    return true;
                case 12:
                    c.Send(new byte[] { 0xD0, 0 });
                    return true;
                default:
                    // DISCONNECT or anything unexpected ends the connection.
                    return false;
            }
        }

        private void Subscribe(Connection c, MqttPacket p)
        {
            var w = new MqttWriter().U16(p.U16());
            p.SkipProps(c.V5);
            w.Props(c.V5);
            var added = new List<MqttTopicFilter>();
            while (p.More)
            {
                // Only the two QoS bits of each MQTT 5 subscription options byte are kept, so No
                // Local, Retain As Published and Retain Handling have no effect here, unlike
                // MQTTnet 4, which applies them.
                var f = new MqttTopicFilter { Topic = p.Str(), QualityOfServiceLevel = (MqttQualityOfServiceLevel)Math.Min(p.Byte() & 3, 2) };
                lock (sync)
                {
                    c.Session.Subscriptions[f.Topic] = f.QualityOfServiceLevel;
                }
                w.Byte((int)f.QualityOfServiceLevel);
                added.Add(f);
            }
            foreach (var f in added)
            {
                Raise(ClientSubscribedTopicAsync, new ClientSubscribedTopicEventArgs { ClientId = c.Session.ClientId, TopicFilter = f });
            }
            c.Send(w.Frame(0x90));
            foreach (var f in added)
            {
                List<MqttApplicationMessage> kept;
                lock (sync)
                {
                    kept = retained.Values.Where(r => Matches(f.Topic, r.Topic)).ToList();
                }
                foreach (var r in kept)
                {
                    c.Deliver(r, Math.Min((int)r.QualityOfServiceLevel, (int)f.QualityOfServiceLevel), true);
                }
            }
        }

        private void Unsubscribe(Connection c, MqttPacket p)
        {
            var w = new MqttWriter().U16(p.U16());
            p.SkipProps(c.V5);
            w.Props(c.V5);
            var removed = new List<string>();
            while (p.More)
            {
                string f = p.Str();
                bool had;
                lock (sync)
                {
                    had = c.Session.Subscriptions.Remove(f);
                }
                if (c.V5)
                {
                    // 0x11: no subscription existed.
                    w.Byte(had ? 0 : 0x11);
                }
                removed.Add(f);
            }
            foreach (var f in removed)
            {
                Raise(ClientUnsubscribedTopicAsync, new ClientUnsubscribedTopicEventArgs { ClientId = c.Session.ClientId, TopicFilter = f });
            }
            c.Send(w.Frame(0xB0));
        }

        private void Dispatch(MqttApplicationMessage m, string senderId)
        {
            var targets = new List<KeyValuePair<Connection, int>>();
            bool matched = false;
            lock (sync)
            {
                if (m.Retain)
                {
                    if (m.Payload == null || m.Payload.Length == 0)
                    {
                        retained.Remove(m.Topic);
                    }
                    else
                    {
                        retained[m.Topic] = m;
                    }
                }
                foreach (var s in sessions.Values)
                {
                    int best = -1;
                    foreach (var sub in s.Subscriptions)
                    {
                        if ((int)sub.Value > best && Matches(sub.Key, m.Topic))
                        {
                            best = (int)sub.Value;
                        }
                    }
                    matched |= best >= 0;
                    // A session without a live connection gets nothing, so a message for a
                    // persistent session whose client is away is dropped. MQTTnet 4 queues such
                    // messages and delivers them when the client reconnects.
                    if (best >= 0 && s.Connection != null)
                    {
                        targets.Add(new KeyValuePair<Connection, int>(s.Connection, Math.Min(best, (int)m.QualityOfServiceLevel)));
                    }
                }
            }
            foreach (var t in targets)
            {
                t.Key.Deliver(m, t.Value, false);
            }
            if (!matched)
            {
                Raise(ApplicationMessageNotConsumedAsync, new ApplicationMessageNotConsumedEventArgs { SenderId = senderId, ApplicationMessage = m });
            }
        }

        internal static bool Matches(string filter, string topic)
        {
            if (topic.StartsWith("$") && (filter.StartsWith("+") || filter.StartsWith("#")))
            {
                return false;
            }
            var f = filter.Split('/');
            var t = topic.Split('/');
            for (int i = 0; i < f.Length; i++)
            {
                if (f[i] == "#")
                {
                    return true;
                }
                if (i >= t.Length || (f[i] != "+" && f[i] != t[i]))
                {
                    return false;
                }
            }
            return f.Length == t.Length;
        }

        internal sealed class Session
        {
            public string ClientId;
            public bool Clean;
            public Connection Connection;
            public readonly Dictionary<string, MqttQualityOfServiceLevel> Subscriptions = new Dictionary<string, MqttQualityOfServiceLevel>();
        }

        internal sealed class Connection
        {
            public readonly TcpClient Tcp;
            public readonly NetworkStream Stream;
            public readonly HashSet<int> Received = new HashSet<int>();
            public bool V5;
            private int nextId;

            public Connection(TcpClient tcp)
            {
                Tcp = tcp;
                Stream = tcp.GetStream();
            }

            internal Session Session { get; set; }

            public void Send(byte[] frame)
            {
                try
                {
                    lock (Stream)
                    {
                        Stream.Write(frame, 0, frame.Length);
                    }
                }
                catch
                {
                    Close();
                }
            }

            public void Deliver(MqttApplicationMessage m, int qos, bool retain)
            {
                int id = qos > 0 ? (int)((uint)Interlocked.Increment(ref nextId) % 65535) + 1 : 0;
                Send(MqttPacket.EncodePublish(m, qos, retain, id, V5));
            }

            public void Close()
            {
                try
                {
                    Tcp.Client.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                }
                Tcp.Close();
            }
        }
    }
}

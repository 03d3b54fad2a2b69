// Replaces MQTTnet 4 for this project: a small MQTT 3.1.1 / 5 client over TCP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Formatter;
using MQTTnet.Packets;
using MQTTnet.Protocol;

namespace MQTTnet.Client
{
    public sealed class MqttClientOptions
    {
        public string Server { get; set; } = "127.0.0.1";

        public int Port { get; set; } = 1883;

        public string ClientId { get; set; } = Guid.NewGuid().ToString("N");

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool CleanSession { get; set; } = true;

        public MqttProtocolVersion ProtocolVersion { get; set; } = MqttProtocolVersion.V311;

        public TimeSpan KeepAlivePeriod { get; set; } = TimeSpan.FromSeconds(15);
    }

    public sealed class MqttClientOptionsBuilder
    {
        private readonly MqttClientOptions options = new MqttClientOptions();

        public MqttClientOptionsBuilder WithTcpServer(string server, int port = 1883)
        {
            options.Server = server;
            options.Port = port;
            return this;
        }

        public MqttClientOptionsBuilder WithCredentials(string userName, string password)
        {
            options.UserName = userName;
            options.Password = password;
            return this;
        }

        public MqttClientOptionsBuilder WithClientId(string clientId)
        {
            options.ClientId = clientId;
            return this;
        }

        public MqttClientOptionsBuilder WithCleanSession(bool value = true)
        {
            options.CleanSession = value;
            return this;
        }

        public MqttClientOptionsBuilder WithProtocolVersion(MqttProtocolVersion value)
        {
            options.ProtocolVersion = value;
            return this;
        }

        public MqttClientOptionsBuilder WithKeepAlivePeriod(TimeSpan value)
        {
            options.KeepAlivePeriod = value;
            return this;
        }

        public MqttClientOptions Build()
        {
            return options;
        }
    }

    public sealed class MqttClientConnectedEventArgs : EventArgs
    {
    }

    public sealed class MqttClientDisconnectedEventArgs : EventArgs
    {
        public bool ClientWasConnected { get; internal set; }

        public Exception Exception { get; internal set; }
    }

    public sealed class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public string ClientId { get; internal set; }

        public MqttApplicationMessage ApplicationMessage { get; internal set; }
    }

    public interface IMqttClient : IDisposable
    {
        event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;

        event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;

        event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;

        bool IsConnected { get; }

        MqttClientOptions Options { get; }

        Task ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken = default);

        Task ReconnectAsync(CancellationToken cancellationToken = default);

        Task SubscribeAsync(MqttTopicFilter topicFilter, CancellationToken cancellationToken = default);

        Task UnsubscribeAsync(string topic, CancellationToken cancellationToken = default);

        Task PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken = default);

        Task DisconnectAsync();
    }

    public sealed class MqttClient : IMqttClient
    {
        private const int Timeout = 10000;
        private readonly object sync = new object();
        private readonly Dictionary<int, TaskCompletionSource<bool>> pending = new Dictionary<int, TaskCompletionSource<bool>>();
        private readonly HashSet<int> received = new HashSet<int>();
        private TcpClient tcp;
        private NetworkStream stream;
        private Timer pinger;
        private bool v5;
        private bool connecting;
        private int nextId;
        // Handlers run one after another on the thread pool, never on the reader thread.
        private Task events = Task.CompletedTask;

        public event Func<MqttClientConnectedEventArgs, Task> ConnectedAsync;

        public event Func<MqttClientDisconnectedEventArgs, Task> DisconnectedAsync;

        public event Func<MqttApplicationMessageReceivedEventArgs, Task> ApplicationMessageReceivedAsync;

        public bool IsConnected { get; private set; }

        public MqttClientOptions Options { get; private set; }

        public Task ConnectAsync(MqttClientOptions options, CancellationToken cancellationToken = default)
        {
            // The token only keeps Connect from starting. Once it runs, the TCP connect, the
            // CONNACK wait and the timeouts ignore the token, while MQTTnet 4 cancels a pending
            // connect through it. The task also yields no MqttClientConnectResult, unlike
            // MQTTnet's.
            return Task.Run(() => Connect(options), cancellationToken);
        }

        public Task ReconnectAsync(CancellationToken cancellationToken = default)
        {
            if (Options == null)
            {
                throw new InvalidOperationException("The client was never connected.");
            }
            return ConnectAsync(Options, cancellationToken);
        }

        public async Task SubscribeAsync(MqttTopicFilter topicFilter, CancellationToken cancellationToken = default)
        {
            int id = NextId();
            var w = new MqttWriter().U16(id).Props(v5).Str(topicFilter.Topic).Byte((int)topicFilter.QualityOfServiceLevel);
            await Request(w.Frame(0x82), id, cancellationToken).ConfigureAwait(false);
        }

        public async Task UnsubscribeAsync(string topic, CancellationToken cancellationToken = default)
        {
            int id = NextId();
            await Request(new MqttWriter().U16(id).Props(v5).Str(topic).Frame(0xA2), id, cancellationToken).ConfigureAwait(false);
        }

        public async Task PublishAsync(MqttApplicationMessage applicationMessage, CancellationToken cancellationToken = default)
        {
            int qos = (int)applicationMessage.QualityOfServiceLevel;
            int id = qos > 0 ? NextId() : 0;
            var frame = MqttPacket.EncodePublish(applicationMessage, qos, applicationMessage.Retain, id, v5);
            if (qos == 0)
            {
                Send(frame);
                return;
            }
            await Request(frame, id, cancellationToken).ConfigureAwait(false);
        }

        public Task DisconnectAsync()
        {
            TcpClient t;
            lock (sync)
            {
                t = tcp;
            }
            if (t != null)
            {
                try
                {
                    Send(new byte[] { 0xE0, 0 });
                }
                catch
                {
                }
                Drop(t, null);
            }
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            // Dispose here only disconnects, so the client can connect again afterwards; MQTTnet 4
            // marks the client disposed and throws ObjectDisposedException on later calls.
            DisconnectAsync();
        }

        private void Connect(MqttClientOptions o)
        {
            lock (sync)
            {
                if (IsConnected || connecting)
                {
                    throw new InvalidOperationException("The client is already connected or connecting.");
                }
                connecting = true;
            }
            Options = o;
            var t = new TcpClient();
            NetworkStream s;
            int keepAlive = (int)o.KeepAlivePeriod.TotalSeconds;
            try
            {
                var connecting = t.ConnectAsync(o.Server, o.Port);
                if (Task.WaitAny(new Task[] { connecting }, Timeout) < 0)
                {
                    throw new TimeoutException("Connecting to the MQTT server timed out.");
                }
                connecting.GetAwaiter().GetResult();
                s = t.GetStream();
                v5 = o.ProtocolVersion == MqttProtocolVersion.V500;
                int flags = (o.CleanSession ? 0x02 : 0) | (o.UserName != null ? 0x80 : 0) | (o.Password != null ? 0x40 : 0);
                var w = new MqttWriter().Str("MQTT").Byte(v5 ? 5 : 4).Byte(flags).U16(keepAlive).Props(v5).Str(o.ClientId);
                if (o.UserName != null)
                {
                    w.Str(o.UserName);
                }
                if (o.Password != null)
                {
                    w.Str(o.Password);
                }
                var frame = w.Frame(0x10);
                s.Write(frame, 0, frame.Length);
                t.ReceiveTimeout = Timeout;
                var p = MqttPacket.Read(s);
                p.Pos = 1;
                int code = p.Type == 2 ? p.Byte() : -1;
                if (code != 0)
                {
                    // A refused CONNACK, or a first packet that is not a CONNACK, gives an
                    // IOException here, while MQTTnet 4 throws MqttConnectingFailedException,
                    // which carries the connect result.
                    throw new IOException("The MQTT server refused the connection (code " + code + ").");
                }
                t.ReceiveTimeout = keepAlive * 1500;
            }
            catch (Exception ex)
            {
                t.Close();
                lock (sync)
                {
                    connecting = false;
                }
                Fire(DisconnectedAsync, new MqttClientDisconnectedEventArgs { Exception = ex });
                throw;
            }
            lock (sync)
            {
                tcp = t;
                stream = s;
                received.Clear();
                connecting = false;
                IsConnected = true;
                if (keepAlive > 0)
                {
                    pinger = new Timer(Ping, null, keepAlive * 500, keepAlive * 500);
                }
            }
            new Thread(() => ReadLoop(t, s)) { IsBackground = true, Name = "MQTT client" }.Start();
            Fire(ConnectedAsync, new MqttClientConnectedEventArgs());
        }

        private void Ping(object state)
        {
            try
            {
                Send(new byte[] { 0xC0, 0 });
            }
            catch
            {
            }
        }

        private void ReadLoop(TcpClient t, NetworkStream s)
        {
            Exception error = null;
            try
            {
                while (true)
                {
                    var p = MqttPacket.Read(s);
                    int id;
                    switch (p.Type)
                    {
                        case 3:
                            var m = p.DecodePublish(v5, out id);
                            // For QoS 1 and 2 the PUBACK or PUBREC is written before
                            // ApplicationMessageReceivedAsync runs, and that handler is only
                            // queued, not awaited. MQTTnet 4 with automatic acknowledgement sends
                            // the acknowledgement only after the handlers have completed.
                            if (m.QualityOfServiceLevel == MqttQualityOfServiceLevel.AtLeastOnce)
                            {
                                Send(new MqttWriter().U16(id).Frame(0x40));
                            }
                            else if (m.QualityOfServiceLevel == MqttQualityOfServiceLevel.ExactlyOnce)
                            {
                                Send(new MqttWriter().U16(id).Frame(0x50));
                                lock (received)
                                {
                                    if (!received.Add(id))
                                    {
                                        break;
                                    }
                                }
                            }
                            Fire(ApplicationMessageReceivedAsync, new MqttApplicationMessageReceivedEventArgs { ClientId = Options.ClientId, ApplicationMessage = m });
                            break;
                        case 5:
                            // PUBREC: release, then wait for PUBCOMP.
                            Send(new MqttWriter().U16(p.U16()).Frame(0x62));
                            break;
                        case 6:
                            id = p.U16();
                            lock (received)
                            {
                                received.Remove(id);
                            }
                            Send(new MqttWriter().U16(id).Frame(0x70));
                            break;
                        case 4:
                        case 7:
                        case 9:
                        case 11:
                            // PUBACK, PUBCOMP, SUBACK, UNSUBACK
                            Complete(p.U16());
                            break;
                        case 14:
                            throw new IOException("The MQTT server sent DISCONNECT.");
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            Drop(t, error);
        }

        private void Drop(TcpClient t, Exception error)
        {
            List<TaskCompletionSource<bool>> waiting;
            t.Close();
            lock (sync)
            {
                if (tcp != t)
                {
                    return;
                }
                tcp = null;
                stream = null;
                IsConnected = false;
                pinger?.Dispose();
                pinger = null;
                waiting = pending.Values.ToList();
                pending.Clear();
            }
            foreach (var w in waiting)
            {
                w.TrySetException(new IOException("The connection was closed."));
            }
            Fire(DisconnectedAsync, new MqttClientDisconnectedEventArgs { ClientWasConnected = true, Exception = error });
        }

        private void Fire<T>(Func<T, Task> handler, T args)
        {
            if (handler == null)
            {
                return;
            }
            lock (sync)
            {
                events = events.ContinueWith(_ => MqttPacket.RaiseAsync(handler, args).Wait(), TaskScheduler.Default);
            }
        }

        private int NextId()
        {
            lock (sync)
            {
                nextId = nextId % 65535 + 1;
                return nextId;
            }
        }

        private void Complete(int id)
        {
            TaskCompletionSource<bool> tcs;
            lock (sync)
            {
                if (!pending.TryGetValue(id, out tcs))
                {
                    return;
                }
                pending.Remove(id);
            }
            tcs.TrySetResult(true);
        }

        private void Send(byte[] frame)
        {
            NetworkStream s;
            lock (sync)
            {
                s = stream;
            }
            if (s == null)
            {
                throw new InvalidOperationException("The MQTT client is not connected.");
            }
            lock (s)
            {
                s.Write(frame, 0, frame.Length);
            }
        }

        private async Task Request(byte[] frame, int id, CancellationToken cancellationToken)
        {
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (sync)
            {
                pending[id] = tcs;
            }
            try
            {
                Send(frame);
                var done = await Task.WhenAny(tcs.Task, Task.Delay(Timeout, cancellationToken)).ConfigureAwait(false);
                cancellationToken.ThrowIfCancellationRequested();
                if (done != tcs.Task)
                {
                    throw new TimeoutException("The MQTT server did not answer in time.");
                }
                await tcs.Task.ConfigureAwait(false);
            }
            finally
            {
                lock (sync)
                {
                    pending.Remove(id);
                }
            }
        }
    }
}

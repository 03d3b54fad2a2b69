// Replaces MQTTnet 4 for this project: messages, builders, factory and the MQTT 3.1.1 / 5 packet codec.
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using MQTTnet.Client;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace MQTTnet.Protocol
{
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1,
        ExactlyOnce = 2
    }

    // MQTT 5 CONNACK reason codes.
    public enum MqttConnectReasonCode
    {
        Success = 0,
        BadUserNameOrPassword = 0x86
    }
}

namespace MQTTnet.Formatter
{
    // Values are the protocol level sent in CONNECT.
    public enum MqttProtocolVersion
    {
        Unknown = 0,
        V311 = 4,
        V500 = 5
    }
}

namespace MQTTnet.Packets
{
    public sealed class MqttTopicFilter
    {
        public string Topic { get; set; }

        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
    }
}

namespace MQTTnet
{
    public sealed class MqttApplicationMessage
    {
        public string Topic { get; set; }

        public byte[] Payload { get; set; }

        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }

        public bool Retain { get; set; }
    }

    public sealed class MqttApplicationMessageBuilder
    {
        private readonly MqttApplicationMessage message = new MqttApplicationMessage { Payload = new byte[0] };

        public MqttApplicationMessageBuilder WithTopic(string topic)
        {
            message.Topic = topic;
            return this;
        }

        public MqttApplicationMessageBuilder WithPayload(string payload)
        {
            message.Payload = Encoding.UTF8.GetBytes(payload ?? "");
            return this;
        }

        public MqttApplicationMessageBuilder WithRetainFlag(bool value = true)
        {
            message.Retain = value;
            return this;
        }

        public MqttApplicationMessage Build()
        {
            // Build hands out the builder's own message instance, so later With calls also change
            // a message already built, and an empty topic is not checked. MQTTnet 4 creates a new
            // message on each Build and throws MqttProtocolViolationException when no topic is
            // set.
            return message;
        }
    }

    public sealed class MqttTopicFilterBuilder
    {
        private readonly MqttTopicFilter filter = new MqttTopicFilter();

        public MqttTopicFilterBuilder WithTopic(string topic)
        {
            filter.Topic = topic;
            return this;
        }

        public MqttTopicFilter Build()
        {
            // The same holds for topic filters: one shared instance, no topic check, and no QoS
            // setter, so a filter from here asks for QoS 0 unless its property is set afterwards.
            // MQTTnet 4's builder offers WithQualityOfServiceLevel and throws when the topic is
            // empty.
            return filter;
        }
    }

    public sealed class MqttFactory
    {
        public MqttServer CreateMqttServer(MqttServerOptions options)
        {
            return new MqttServer(options);
        }

        public IMqttClient CreateMqttClient()
        {
            return new MqttClient();
        }
    }

    // One received control packet: fixed header byte and the rest, read field by field.
    internal sealed class MqttPacket
    {
        public byte Header;
        public byte[] Body;
        public int Pos;

        public int Type => Header >> 4;

        public bool More => Pos < Body.Length;

        public static MqttPacket Read(Stream s)
        {
            int h = s.ReadByte();
            int len = 0, shift = 0, b;
            do
            {
                b = s.ReadByte();
                if (h < 0 || b < 0 || shift > 21)
                {
                    throw new EndOfStreamException("Connection closed");
                }
                len |= (b & 127) << shift;
                shift += 7;
            } while ((b & 128) != 0);
            var body = new byte[len];
            for (int n = 0; n < len;)
            {
                int r = s.Read(body, n, len - n);
                if (r <= 0)
                {
                    throw new EndOfStreamException("Connection closed");
                }
                n += r;
            }
            return new MqttPacket { Header = (byte)h, Body = body };
        }

        public int Byte()
        {
            return Body[Pos++];
        }

        public int U16()
        {
            int v = Body[Pos] << 8 | Body[Pos + 1];
            Pos += 2;
            return v;
        }

        public byte[] Bin()
        {
            var r = new byte[U16()];
            Array.Copy(Body, Pos, r, 0, r.Length);
            Pos += r.Length;
            return r;
        }

        public string Str()
        {
            return Encoding.UTF8.GetString(Bin());
        }

        // MQTT 5 properties: a variable byte integer length, then the properties, which are not needed here.
        public void SkipProps(bool v5)
        {
            if (!v5)
            {
                return;
            }
            int len = 0, shift = 0, b;
            do
            {
                b = Byte();
                len |= (b & 127) << shift;
                shift += 7;
            } while ((b & 128) != 0);
            Pos += len;
        }

        public byte[] Rest()
        {
            var r = new byte[Body.Length - Pos];
            Array.Copy(Body, Pos, r, 0, r.Length);
            Pos = Body.Length;
            return r;
        }

        public static byte[] EncodePublish(MqttApplicationMessage m, int qos, bool retain, int id, bool v5)
        {
            var w = new MqttWriter().Str(m.Topic);
            if (qos > 0)
            {
                w.U16(id);
            }
            return w.Props(v5).Raw(m.Payload ?? new byte[0]).Frame(0x30 | qos << 1 | (retain ? 1 : 0));
        }

        public MqttApplicationMessage DecodePublish(bool v5, out int id)
        {
            int qos = (Header >> 1) & 3;
            var m = new MqttApplicationMessage { Topic = Str(), QualityOfServiceLevel = (MqttQualityOfServiceLevel)qos, Retain = (Header & 1) != 0 };
            id = qos > 0 ? U16() : 0;
            SkipProps(v5);
            m.Payload = Rest();
            return m;
        }

        // Calls every handler of an event in turn; a failing handler does not stop the others.
        public static async Task RaiseAsync<T>(Func<T, Task> handler, T args)
        {
            if (handler == null)
            {
                return;
            }
            foreach (Func<T, Task> h in handler.GetInvocationList())
            {
                try
                {
                    await h(args).ConfigureAwait(false);
                }
                catch
                {
                }
            }
        }
    }

    internal sealed class MqttWriter
    {
        private readonly MemoryStream ms = new MemoryStream();

        public MqttWriter Byte(int b)
        {
            ms.WriteByte((byte)b);
            return this;
        }

        public MqttWriter U16(int v)
        {
            return Byte(v >> 8).Byte(v);
        }

        public MqttWriter Raw(byte[] b)
        {
            ms.Write(b, 0, b.Length);
            return this;
        }

        public MqttWriter Str(string s)
        {
            var b = Encoding.UTF8.GetBytes(s ?? "");
            return U16(b.Length).Raw(b);
        }

        // An empty MQTT 5 property block.
        public MqttWriter Props(bool v5)
        {
            return v5 ? Byte(0) : this;
        }

        public byte[] Frame(int header)
        {
            var body = ms.ToArray();
            var f = new MemoryStream();
            f.WriteByte((byte)header);
            int n = body.Length;
            do
            {
                int b = n & 127;
                n >>= 7;
                f.WriteByte((byte)(n > 0 ? b | 128 : b));
            } while (n > 0);
            f.Write(body, 0, body.Length);
            return f.ToArray();
        }
    }
}

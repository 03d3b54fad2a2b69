using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Sunny.UI;
using BraneTec.constant;
using BraneTec.form;
using BraneTec.utils;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Server;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BraneTec.Tests
{
    /// <summary>
    /// One UI thread with a message loop for all forms, as the program has.
    /// </summary>
    public static class Ui
    {
        private static Form host;

        static Ui()
        {
            // The thread must not touch Ui's statics before this constructor ends.
            var ready = new ManualResetEvent(false);
            Form form = null;
            var thread = new Thread(() =>
            {
                form = new Form();
                var handle = form.Handle;
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            host = form;
        }

        public static T Run<T>(Func<T> func) => (T)host.Invoke(func);

        public static void Run(Action action) => host.Invoke(action);

        // For calls that open a modal dialog.
        public static void Post(Action action) => host.BeginInvoke(action);

        public static bool Wait(Func<bool> condition, int ms = 20000)
        {
            var until = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < until)
            {
                if (Run(condition))
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        public static Form Dialog(string text) => Run(() => Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Text == text && form.Visible));

        public static void Click(Control control) => Post(() => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty }));

        public static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    /// <summary>
    /// The cloud's HTTP API as the tests set it: answers by API path, and keeps what was asked.
    /// </summary>
    public class FakeCloud
    {
        public const string Url = "http://127.0.0.1:18080";
        public readonly Dictionary<string, string> Answers = new Dictionary<string, string>();
        public readonly List<(string path, JObject body, string sign, string timestamp)> Requests = new List<(string, JObject, string, string)>();
        private readonly HttpListener listener = new HttpListener();

        public FakeCloud()
        {
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
            // Mono's HttpListener reads the ANSI code page on its first request, which fails once
            // the gateway has registered the code-page provider for GBK: take that request first.
            try
            {
                new WebClient().DownloadString(Url + "/");
            }
            catch (WebException) { }
        }

        private void serve()
        {
            while (true)
            {
                var context = listener.GetContext();
                string path = context.Request.Url.AbsolutePath;
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                lock (Requests)
                {
                    Requests.Add((path, body == "" ? null : JObject.Parse(body), context.Request.Headers["sign"], context.Request.Headers["timestamp"]));
                }
                byte[] answer;
                if (path.EndsWith(".png"))
                {
                    var stream = new MemoryStream();
                    new System.Drawing.Bitmap(4, 4).Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    answer = stream.ToArray();
                }
                else
                {
                    context.Response.StatusCode = Answers.ContainsKey(path) ? 200 : 404;
                    answer = Encoding.UTF8.GetBytes(Answers.ContainsKey(path) ? Answers[path] : "");
                }
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public JObject Last(string path)
        {
            lock (Requests)
            {
                return Requests.LastOrDefault(request => request.path == path).body;
            }
        }
    }

    /// <summary>
    /// An MQTT peer: a terminal on the gateway's broker, or the cloud on the hub.
    /// </summary>
    public class Peer
    {
        public readonly List<(string topic, string msg)> Got = new List<(string, string)>();
        private readonly IMqttClient client = new MqttFactory().CreateMqttClient();

        public Peer(int port, params string[] filters) : this(port, null, filters) { }

        public Peer(int port, Action<JObject> reply, params string[] filters)
        {
            client.ApplicationMessageReceivedAsync += e =>
            {
                string msg = Encoding.UTF8.GetString(e.ApplicationMessage.Payload);
                lock (Got)
                {
                    Got.Add((e.ApplicationMessage.Topic, msg));
                }
                reply?.Invoke(JObject.Parse(msg));
                return Task.CompletedTask;
            };
            client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).WithClientId(Guid.NewGuid().ToString()).WithCredentials("Admin", "<password>").Build()).Wait();
            foreach (string filter in filters)
            {
                client.SubscribeAsync(new MqttTopicFilterBuilder().WithTopic(filter).Build(), CancellationToken.None).Wait();
            }
        }

        public void Send(string topic, string msg) => client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(msg).Build(), CancellationToken.None).Wait();

        // The first message after `from` on topic, as JSON, or null after a few seconds.
        public JObject Next(string topic, int from = 0, int ms = 15000)
        {
            var until = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < until)
            {
                lock (Got)
                {
                    var found = Got.Skip(from).FirstOrDefault(item => item.topic == topic);
                    if (found.msg != null)
                    {
                        return JObject.Parse(found.msg);
                    }
                }
                Thread.Sleep(50);
            }
            return null;
        }

        public int Count
        {
            get { lock (Got) return Got.Count; }
        }
    }

    /// <summary>
    /// The program as Program.Main joins it: a store bound, devices.json loaded, HomeForm open with
    /// its broker on 1883 and its cloud client on a local hub.
    /// </summary>
    public class Gateway
    {
        public const int HubPort = 18830;
        public const string StoreId = "ST01157410001";
        public static readonly FakeCloud Cloud = new FakeCloud();
        // A plain broker: the gateway's own takes only the terminals' account, not the cloud client's.
        public static readonly MqttServer Hub = new MqttFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(HubPort).Build());
        public const string FromDev = "/pk1/EEEE57410001/user/fromDev";
        public const string ToDev = "pk1/EEEE57410001/user/toDev";
        public static Peer CloudPeer;
        private static HomeForm home;

        public static string Binding = "{\"errCode\":\"0\",\"errMsg\":\"操作成功\",\"data\":{\"productKey\":\"pk1\",\"deviceName\":\"EEEE57410001\",\"deviceSecret\":\"secret\",\"storeName\":\"测试店\",\"nickname\":\"店长\"}}";

        public static HomeForm Home
        {
            get
            {
                if (home == null)
                {
                    Hub.StartAsync().Wait();
                    CloudPeer = new Peer(HubPort, Answer, FromDev);
                    // A remote hub answers the gateway's connect after its window is up. One in this
                    // process could answer before HomeForm's constructor awaits the connect.
                    var shown = new ManualResetEventSlim();
                    Hub.ValidatingConnectionAsync += e =>
                    {
                        shown.Wait();
                        return Task.CompletedTask;
                    };
                    Cloud.Answers[Constant.getAgentInfoApi] = "{\"errCode\":\"0\",\"errMsg\":\"\",\"data\":{\"agentName\":\"王五\",\"agentPhone\":\"13800000000\",\"qrCode\":\"" + FakeCloud.Url + "/qr.png\"}}";
                    Cloud.Answers[Constant.getMacDeviceListApi] = "{\"errCode\":\"0\",\"errMsg\":\"\",\"data\":[{\"deviceCode\":\"1157410002\",\"roomName\":\"101\"},{\"deviceCode\":\"1157410003\",\"roomName\":\"102\"}]}";
                    Constant.init();
                    Constant.httpPath = FakeCloud.Url;
                    Constant.url = "127.0.0.1";
                    Constant.port = HubPort;
                    Assert.True(Constant.setConfig(JObject.Parse(Binding), StoreId));
                    home = Ui.Run(() => new HomeForm());
                    Ui.Run(() => home.Show());
                    shown.Set();
                    Assert.True(Ui.Wait(() => Ui.Field<List<UIButton>>(home, "btnList").Count == 2));
                }
                return home;
            }
        }

        public static int Size(int icd) => icd == 3 ? 0 : icd + 1;

        /// <summary>
        /// The cloud's answer to a request, as the cloud stand-in gives it: groups for A!, BG and
        /// IF, the items of a group (icd * 10 + k; none for group 3) for AZ, BA and I!, else success.
        /// </summary>
        public static void Answer(JObject request)
        {
            var zkb = request["data"]["zkb_data"];
            string c = zkb["c"].ToString();
            if (c == "IP")
            {
                return;
            }
            JObject service = JObject.Parse("{\"errCode\":\"0\",\"errMsg\":\"ok\"}");
            if (c == "A!" || c == "BG" || c == "IF")
            {
                service = JObject.Parse("{\"data\":{\"list\":[{\"icd\":\"1\",\"gp\":\"g1\"},{\"icd\":\"3\",\"gp\":\"g3\"},{\"icd\":\"2\",\"gp\":\"g2\"}]}}");
            }
            else if (c == "AZ" || c == "BA" || c == "I!")
            {
                int icd = int.Parse(zkb["icd"].ToString());
                var list = new JArray(Enumerable.Range(0, Size(icd)).Select(k => c == "I!" ? new JObject { ["icd"] = icd * 10 + k, ["sname"] = "s" } : new JObject { ["ic"] = icd * 10 + k, ["name"] = "n", ["price"] = 1 }));
                service = new JObject { ["data"] = new JObject { ["list"] = list } };
            }
            CloudPeer.Send(ToDev, new JObject { ["da"] = request["ma"], ["data"] = new JObject { ["command"] = c, ["zkb_data"] = zkb, ["service_data"] = service } }.ToString());
        }
    }
}

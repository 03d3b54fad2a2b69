/*
 * Checks the gateway's separate rules one test at a time, each against the static program classes
 * it calls: binding config and its settings.json round trip, request and MQTT signing, version
 * checks, network probes, lookup tables, JSON and log helpers, request building, HTTP cloud calls
 * and the MQTT broker and client. All tests share the program's static state (Constant,
 * DeviceInfo, deviceLog, the logs folder and settings.json). Start.cs turns off parallel runs, and
 * several tests save a static and put it back. Gateway.Binding and Gateway.Cloud come from
 * Gateway, whose static FakeCloud serves HTTP on a local port.
 */
using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Common.listen;
using Common.utils;
using BraneTec.bean;
using BraneTec.constant;
using BraneTec.utils;

namespace BraneTec.Tests
{
    public class RuleTests
    {
        [Fact]
        public void SetConfigNeedsSuccessAllKeysAndATenCharacterStoreId()
        {
            // Binding has errCode "0" and all five data keys, so it is the one answer that
            // setConfig accepts here.
            var ok = JObject.Parse(Gateway.Binding);
            Assert.False(Constant.setConfig(null, Gateway.StoreId));
            Assert.False(Constant.setConfig(JObject.Parse("{\"errCode\":\"1\",\"data\":{}}"), Gateway.StoreId));
            // A nine-character store id is refused even with a good answer.
            Assert.False(Constant.setConfig(ok, "123456789"));
            // The copy is deep so that removing a key leaves ok whole for the calls that follow.
            var noName = (JObject)ok.DeepClone();
            ((JObject)noName["data"]).Remove("storeName");
            // Lacking one data key (storeName) is enough for setConfig to refuse the answer.
            Assert.False(Constant.setConfig(noName, Gateway.StoreId));
            Assert.True(Constant.setConfig(ok, Gateway.StoreId));
            // getConfig reads back what setConfig just stored; with this StoreId the device code
            // comes out as "1157410001".
            Assert.True(Constant.getConfig());
            Assert.Equal("1157410001", Constant.DeviceMa);
            // A settings.json that is not JSON makes getConfig fail, but the DeviceMa already
            // loaded stays as it was.
            File.WriteAllText("settings.json", "not json");
            Assert.False(Constant.getConfig());
            Assert.Equal("1157410001", Constant.DeviceMa);
            // Writes a good settings.json again so later tests and the gateway start from a bound
            // store.
            Assert.True(Constant.setConfig(ok, Gateway.StoreId));
        }

        [Fact]
        public void SignIsUppercaseMd5OfTheOrderedFields()
        {
            // The fields are joined as key=value with & in name order (secretKey, timestamp, url),
            // hashed with MD5 and upper-cased; here timestamp "1" and url "/a".
            Assert.Equal(MD5Util.GetMD5_32("secretKey=YOUR_SECRET_KEY&timestamp=1&url=/a").ToUpper(), Constant.getSign("1", "/a"));
            // Pins GetMD5_32 to the standard MD5 of "abc", so the line above does not just compare
            // the helper with itself.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5Util.GetMD5_32("abc").ToUpper());
        }

        [Fact]
        public void OnlyVersion9988IsNotLow()
        {
            string saved = Constant.DeviceVersion;
            // 99.99 still counts as low while 99.88 does not, so the check is not "at least
            // 99.88".
            Constant.DeviceVersion = "99.99";
            Assert.True(Constant.isLowVersion());
            Constant.DeviceVersion = "99.88";
            Assert.False(Constant.isLowVersion());
            Constant.DeviceVersion = saved;
        }

        [Fact]
        public void MqttSignMatchesOpensslAndRefusesEmptyArguments()
        {
            var sign = new MqttSign();
            // An empty device name makes calculate return false.
            Assert.False(sign.calculate("pk1", "", "secret"));
            Assert.True(sign.calculate("pk1", "dn1", "secret"));
            Assert.Equal("dn1&pk1", sign.getUsername());
            // Splitting on '=' and ',' puts the timestamp value at index 1, e.g.
            // "pk1.dn1|timestamp=T,_v=…" gives ["pk1.dn1|timestamp", "T", "_v", …].
            string timestamp = sign.getClientid().Split('=', ',')[1];
            Assert.Equal("pk1.dn1|timestamp=" + timestamp + ",_v=sdk-c-1.0.0,securemode=2,signmethod=hmacsha256|", sign.getClientid());
            // openssl must be on PATH; it computes the HMAC-SHA256 with key "secret" independently
            // of the gateway's code.
            var openssl = Process.Start(new ProcessStartInfo("openssl", "dgst -sha256 -hmac secret") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });
            // The signed text is clientId, deviceName, productKey and timestamp, each name
            // followed by its value, with no separators.
            openssl.StandardInput.Write("clientIdpk1.dn1deviceNamedn1productKeypk1timestamp" + timestamp);
            openssl.StandardInput.Close();
            // openssl prints "HMAC-SHA256(stdin)= <hex>", so the password must equal that
            // lowercase hex digest exactly.
            Assert.EndsWith("= " + sign.getPassword(), openssl.StandardOutput.ReadToEnd().Trim());
        }

        [Fact]
        public void NetworkChecksReadLocalInterfacesAndPing()
        {
            Assert.False(IPUtil.checkIP("127.0.0.1"));
            Assert.True(IPUtil.checkIP("192.0.2.77"));
            Assert.True(NetUtil.Ping("127.0.0.1"));
            // A name under the reserved .invalid domain never resolves, so Ping must return false
            // rather than throw.
            Assert.False(NetUtil.Ping("no-such-host.invalid"));
        }

        private class Listen : BaseListen
        {
            /// <summary>
            /// Records only the tags, so a test can assert which callbacks fired and in what order.
            /// </summary>
            public List<int> Tags = new List<int>();
            public void listen(int tag, bool success, string msg) => Tags.Add(tag);
        }

        [Fact]
        public void CheckNetWorkAsksForTheGatewayIp()
        {
            var saved = DeviceInfo.listen;
            var listen = new Listen();
            DeviceInfo.listen = listen;
            // With no gateway IP set up in the test run, checkNetWork fails and reports once, with
            // tag 4.
            Assert.False(DeviceInfo.checkNetWork());
            // The listener is put back before asserting, so a failed assert cannot leave the test
            // listener installed.
            DeviceInfo.listen = saved;
            Assert.Equal(new List<int> { 4 }, listen.Tags);
        }

        [Fact]
        public void UpdateOnlyForAHigherVersion()
        {
            Assert.True(AutoUpdateUtil.isNewVersion("1.0.0.1"));
            // A version equal to the running one is not new, and neither is a lower one.
            Assert.False(AutoUpdateUtil.isNewVersion("1.0.0.0"));
            Assert.False(AutoUpdateUtil.isNewVersion("0.9.9.9"));
        }

        [Fact]
        public void DictTables()
        {
            Assert.Equal("维修中", DictUtil.getRoomStatusByType("4"));
            // An unknown status type maps to an empty string, not null.
            Assert.Equal("", DictUtil.getRoomStatusByType("5"));
            // The status and the second flag pick the entry together: (1, "0") gives turnStaff and
            // (4, "1") gives appoAddStaff.
            Assert.Equal("turnStaff", DictUtil.getOrderByDeviceClockStatus(1, "0"));
            Assert.Equal("appoAddStaff", DictUtil.getOrderByDeviceClockStatus(4, "1"));
        }

        [Fact]
        public void SetKeyValueSkipsNullAndEmpty()
        {
            var obj = new JObject { ["cardNum"] = "8" };
            // null, "" and an empty JArray all leave the object as it was; only a non-empty value
            // overwrites.
            JObjectUtil.setKeyValue(obj, "cardNum", null);
            JObjectUtil.setKeyValue(obj, "cardNum", "");
            JObjectUtil.setKeyValue(obj, "dev", new JArray());
            Assert.Equal("{\"cardNum\":\"8\"}", obj.ToString(Newtonsoft.Json.Formatting.None));
            JObjectUtil.setKeyValue(obj, "cardNum", "A01");
            Assert.Equal("A01", obj["cardNum"].ToString());
        }

        [Fact]
        public void OldLogFilesAreDeletedAtInit()
        {
            Directory.CreateDirectory("logs");
            // Files are named yyyy-MM-dd.log; one is eight days old and one six, on either side of
            // a one-week cutoff.
            string old = Path.Combine("logs", DateTime.Today.AddDays(-8).ToString("yyyy-MM-dd") + ".log");
            string recent = Path.Combine("logs", DateTime.Today.AddDays(-6).ToString("yyyy-MM-dd") + ".log");
            File.WriteAllText(old, "");
            File.WriteAllText(recent, "");
            // init resets httpPath, which other tests point at FakeCloud, so it is saved and
            // restored around the call.
            string httpPath = Constant.httpPath;
            Constant.init();
            Constant.httpPath = httpPath;
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
        }

        [Fact]
        public void LogLinesGoToTodaysFileAndToTheDeviceTheyConcern()
        {
            // Each line is matched to a device: the device topic's MAC gives 1157410002, a fromDev
            // line uses its ma, a toDev line uses its da, and a broadcast gives "".
            LogUtil.WriteLog(LogUtil.deviceToType, "{\"cmd\":\"x\"}\t/misara/upload/EEEE44FCACD2/192.168.16.5");
            LogUtil.WriteLog(LogUtil.cloudFromType, "{\"ma\":\"1157410003\",\"da\":\"0xFFFFFFFF\"}\tfromDev");
            LogUtil.WriteLog(LogUtil.cloudToType, "{\"da\":\"1157410004\"}\ttoDev");
            LogUtil.WriteLog(LogUtil.deviceFromType, "{\"cmd\":\"heart\"}\t/misara/bcast/");
            // Skip(Count - 4) keeps just the four entries written above.
            var last = deviceLog.logList.ToList().Skip(deviceLog.logList.Count - 4).Select(log => log.ma);
            Assert.Equal(new[] { "1157410002", "1157410003", "1157410004", "" }, last);
            Assert.Contains("/misara/upload/EEEE44FCACD2", File.ReadAllText(Path.Combine("logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log")));
        }
    

        [Fact]
        public void RequestsWithoutDataOrOutsideClassOneToFourSendNoExtraField()
        {
            var device = DeviceInfo.getDeviceInfo("1157410002");
            // A command with no data, or with empty data, gives no topic message.
            Assert.Null(DeviceUtil.getTopicMsg(new CmdBean { cmd = "signIn" }, device));
            Assert.Null(DeviceUtil.getTopicMsg(new CmdBean { cmd = "heartBeat", data = "" }, device));
            // Class 0 and class 5 both fall outside 1 to 4, so neither adds fields beyond c,
            // turnsClock and icd.
            foreach (string clockClass in new[] { "0", "5" })
            {
                var zkb = JObject.Parse(DeviceUtil.getTopicMsg(new CmdBean { cmd = "arrServAsk", data = "s:1;class:" + clockClass + ";appo:0;t:7;" }, device).msg)["data"]["zkb_data"];
                Assert.Equal(new[] { "c", "turnsClock", "icd" }, ((JObject)zkb).Properties().Select(property => property.Name));
            }
        }

        private class Http : HttpListen
        {
            /// <summary>
            /// CloudUtil answers on another thread; the test waits on Done for up to 15 seconds.
            /// </summary>
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public bool IsSuccess;
            public JObject Result;
            public string Msg;

            public void listen(int tag, bool isSuccess, JObject result, string msg)
            {
                IsSuccess = isSuccess;
                Result = result;
                Msg = msg;
                Done.Set();
            }
        }

        [Fact]
        public void CloudCallFailsOnErrorCodeOrNoServer()
        {
            var cloud = Gateway.Cloud;
            string httpPath = Constant.httpPath;
            Constant.httpPath = FakeCloud.Url;
            // FakeCloud answers this path with errCode "1"; the call must fail and pass errMsg
            // through unchanged.
            cloud.Answers[Constant.addDeviceApi] = "{\"errCode\":\"1\",\"errMsg\":\"设备已存在\"}";
            var http = new Http();
            CloudUtil.addDevice("1157410002", "101", http, 0);
            Assert.True(http.Done.WaitOne(15000));
            Assert.False(http.IsSuccess);
            Assert.Equal("设备已存在", http.Msg);
            var request = cloud.Requests.Last();
            // The sign header must be getSign of the request's own timestamp header and the API
            // path.
            Assert.Equal(Constant.getSign(request.timestamp, Constant.addDeviceApi), request.sign);
            // Nothing listens on port 1, so the connection is refused: a failure with a null
            // result and a non-empty message.
            Constant.httpPath = "http://127.0.0.1:1";
            http = new Http();
            CloudUtil.getAgentInfo("x", http, 0);
            Assert.True(http.Done.WaitOne(15000));
            // httpPath is restored before the asserts so that a failure cannot leave it pointing
            // at port 1.
            Constant.httpPath = httpPath;
            Assert.False(http.IsSuccess);
            Assert.Null(http.Result);
            Assert.False(string.IsNullOrEmpty(http.Msg));
        }

        [Fact]
        public void BrokerAndClientControl()
        {
            var server = new MQTTHelper();
            server.CreateMQTTServerAndStart("127.0.0.1", 18831, true).Wait();
            var anonymous = new MQTTnet.MqttFactory().CreateMqttClient();
            // The broker refuses a client without credentials, so the connect throws.
            Assert.ThrowsAny<Exception>(() => anonymous.ConnectAsync(new MQTTnet.Client.MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", 18831).Build()).Wait());
            var client = new MQTTHelper();
            client.CreateMQTTClientAndStart("c24", "127.0.0.1", 18831, "Admin", "<password>").Wait();
            Assert.Single(server.GetClientsAsync());
            // A disconnect from the server side must make the client reconnect by itself, which
            // shows in the log.
            server.GetClientsAsync()[0].DisconnectAsync().Wait();
            Assert.True(Ui.Wait(() => deviceLog.logList.ToList().Any(log => log.msg == "MQTTClient重连成功！")));
            Assert.True(Ui.Wait(() => server.GetClientsAsync().Count == 1));
            client.UnsubscribeAsync_Client(TopicInfo.getToDevTopic());
            Assert.True(Ui.Wait(() => deviceLog.logList.ToList().Any(log => log.msg.StartsWith("客户端c24退订了"))));
            // An explicit client disconnect stops reconnecting: no reconnect log may appear over
            // the next 2.5 seconds.
            client.DisconnectAsync_Client().Wait();
            Assert.True(Ui.Wait(() => server.GetClientsAsync().Count == 0));
            int from = deviceLog.logList.Count;
            Thread.Sleep(2500);
            Assert.DoesNotContain(deviceLog.logList.ToList().Skip(from), log => log.msg.StartsWith("MQTTClient重连"));
            server.StopMQTTServer().Wait();
            Assert.False(server.checkStart());
        }
    }
}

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
            var ok = JObject.Parse(Gateway.Binding);
            Assert.False(Constant.setConfig(null, Gateway.StoreId));
            Assert.False(Constant.setConfig(JObject.Parse("{\"errCode\":\"1\",\"data\":{}}"), Gateway.StoreId));
            Assert.False(Constant.setConfig(ok, "123456789"));
            var noName = (JObject)ok.DeepClone();
            ((JObject)noName["data"]).Remove("storeName");
            Assert.False(Constant.setConfig(noName, Gateway.StoreId));
            Assert.True(Constant.setConfig(ok, Gateway.StoreId));
            Assert.True(Constant.getConfig());
            Assert.Equal("1157410001", Constant.DeviceMa);
            File.WriteAllText("settings.json", "not json");
            Assert.False(Constant.getConfig());
            Assert.Equal("1157410001", Constant.DeviceMa);
            Assert.True(Constant.setConfig(ok, Gateway.StoreId));
        }

        [Fact]
        public void SignIsUppercaseMd5OfTheOrderedFields()
        {
            Assert.Equal(MD5Util.GetMD5_32("secretKey=YOUR_SECRET_KEY&timestamp=1&url=/a").ToUpper(), Constant.getSign("1", "/a"));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", MD5Util.GetMD5_32("abc").ToUpper());
        }

        [Fact]
        public void OnlyVersion9988IsNotLow()
        {
            string saved = Constant.DeviceVersion;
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
            Assert.False(sign.calculate("pk1", "", "secret"));
            Assert.True(sign.calculate("pk1", "dn1", "secret"));
            Assert.Equal("dn1&pk1", sign.getUsername());
            string timestamp = sign.getClientid().Split('=', ',')[1];
            Assert.Equal("pk1.dn1|timestamp=" + timestamp + ",_v=sdk-c-1.0.0,securemode=2,signmethod=hmacsha256|", sign.getClientid());
            var openssl = Process.Start(new ProcessStartInfo("openssl", "dgst -sha256 -hmac secret") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false });
            openssl.StandardInput.Write("clientIdpk1.dn1deviceNamedn1productKeypk1timestamp" + timestamp);
            openssl.StandardInput.Close();
            Assert.EndsWith("= " + sign.getPassword(), openssl.StandardOutput.ReadToEnd().Trim());
        }

        [Fact]
        public void NetworkChecksReadLocalInterfacesAndPing()
        {
            Assert.False(IPUtil.checkIP("127.0.0.1"));
            Assert.True(IPUtil.checkIP("192.0.2.77"));
            Assert.True(NetUtil.Ping("127.0.0.1"));
            Assert.False(NetUtil.Ping("no-such-host.invalid"));
        }

        private class Listen : BaseListen
        {
            public List<int> Tags = new List<int>();
            public void listen(int tag, bool success, string msg) => Tags.Add(tag);
        }

        [Fact]
        public void CheckNetWorkAsksForTheGatewayIp()
        {
            var saved = DeviceInfo.listen;
            var listen = new Listen();
            DeviceInfo.listen = listen;
            Assert.False(DeviceInfo.checkNetWork());
            DeviceInfo.listen = saved;
            Assert.Equal(new List<int> { 4 }, listen.Tags);
        }

        [Fact]
        public void UpdateOnlyForAHigherVersion()
        {
            Assert.True(AutoUpdateUtil.isNewVersion("1.0.0.1"));
            Assert.False(AutoUpdateUtil.isNewVersion("1.0.0.0"));
            Assert.False(AutoUpdateUtil.isNewVersion("0.9.9.9"));
        }

        [Fact]
        public void DictTables()
        {
            Assert.Equal("维修中", DictUtil.getRoomStatusByType("4"));
            Assert.Equal("", DictUtil.getRoomStatusByType("5"));
            Assert.Equal("turnStaff", DictUtil.getOrderByDeviceClockStatus(1, "0"));
            Assert.Equal("appoAddStaff", DictUtil.getOrderByDeviceClockStatus(4, "1"));
        }

        [Fact]
        public void SetKeyValueSkipsNullAndEmpty()
        {
            var obj = new JObject { ["cardNum"] = "8" };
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
            string old = Path.Combine("logs", DateTime.Today.AddDays(-8).ToString("yyyy-MM-dd") + ".log");
            string recent = Path.Combine("logs", DateTime.Today.AddDays(-6).ToString("yyyy-MM-dd") + ".log");
            File.WriteAllText(old, "");
            File.WriteAllText(recent, "");
            string httpPath = Constant.httpPath;
            Constant.init();
            Constant.httpPath = httpPath;
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
        }

        [Fact]
        public void LogLinesGoToTodaysFileAndToTheDeviceTheyConcern()
        {
            LogUtil.WriteLog(LogUtil.deviceToType, "{\"cmd\":\"x\"}\t/misara/upload/EEEE44FCACD2/192.168.16.5");
            LogUtil.WriteLog(LogUtil.cloudFromType, "{\"ma\":\"1157410003\",\"da\":\"0xFFFFFFFF\"}\tfromDev");
            LogUtil.WriteLog(LogUtil.cloudToType, "{\"da\":\"1157410004\"}\ttoDev");
            LogUtil.WriteLog(LogUtil.deviceFromType, "{\"cmd\":\"heart\"}\t/misara/bcast/");
            var last = deviceLog.logList.ToList().Skip(deviceLog.logList.Count - 4).Select(log => log.ma);
            Assert.Equal(new[] { "1157410002", "1157410003", "1157410004", "" }, last);
            Assert.Contains("/misara/upload/EEEE44FCACD2", File.ReadAllText(Path.Combine("logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log")));
        }
    }
}

/*
 * Drives the running gateway end to end through two MQTT peers. The static terminal connects to
 * the gateway's broker on 1883, publishes uploads and reads the download and broadcast topics.
 * Gateway.CloudPeer sits on the hub and answers each forwarded request through Gateway.Answer.
 * Request and Command first note the receiving peer's message count, so Next matches only a
 * message that arrived after the send. Reading Gateway.Home in a field initializer starts the
 * gateway once, and each test waits until it is up.
 */
using System.Drawing;
using Newtonsoft.Json.Linq;
using Sunny.UI;
using BraneTec.bean;
using BraneTec.constant;
using BraneTec.form;
using BraneTec.utils;

namespace BraneTec.Tests
{
    /// <summary>
    /// A terminal on the gateway's broker and the cloud on the hub, through the running gateway.
    /// </summary>
    public class TerminalTests
    {
        /// <summary>
        /// The upload topic carries the terminal's MAC and IP; the gateway knows this MAC as device
        /// 1157410002.
        /// </summary>
        private const string Upload = "/misara/upload/EEEE44FCACD2/192.168.16.5";
        private const string Download = "/misara/download/EEEE44FCACD2";
        private static Peer terminal;
        private readonly HomeForm home = Gateway.Home;

        public TerminalTests()
        {
            // xUnit builds a new instance per test; the ?? keeps a single terminal connection
            // subscribed to every download and broadcast topic.
            terminal = terminal ?? new Peer(1883, "/misara/download/#", "/misara/bcast/#");
        }

        private static JObject Request(string upload, string topic = Upload)
        {
            // Returns the cloud request the gateway made from the upload, or null after 15
            // seconds.
            int from = Gateway.CloudPeer.Count;
            terminal.Send(topic, upload);
            return Gateway.CloudPeer.Next(Gateway.FromDev, from);
        }

        private static JObject Command(string command, string serviceData, string topic = Download, string da = "1157410002")
        {
            int from = terminal.Count;
            // Sends a toDev message with the given da, an empty zkb_data and the given
            // service_data; the default da is the device whose download topic is Download.
            Gateway.CloudPeer.Send(Gateway.ToDev, "{\"da\":\"" + da + "\",\"data\":{\"command\":\"" + command + "\",\"zkb_data\":{},\"service_data\":" + serviceData + "}}");
            return terminal.Next(topic, from);
        }

        [Fact]
        public void SignInGoesToTheCloudAndItsAnswerBackToTheTerminal()
        {
            int from = terminal.Count;
            var request = Request("{\"sn\":1,\"cmd\":\"signIn\",\"data\":\"c:101;id:8;card:A01;\"}");
            Assert.Equal("1157410002", request["ma"].ToString());
            // data fields map to zkb_data: c becomes icd, id becomes cardNum and card becomes
            // handNum, with c set to "F!".
            Assert.Equal("{\"c\":\"F!\",\"icd\":\"101\",\"cardNum\":\"8\",\"handNum\":\"A01\"}", request["data"]["zkb_data"].ToString(Newtonsoft.Json.Formatting.None));
            // Answer replies errCode "0" and errMsg "ok", which the gateway turns into a msgbox
            // with res 1.
            var reply = terminal.Next(Download, from);
            Assert.Equal("msgbox", reply["cmd"].ToString());
            Assert.Equal("处理成功&ok&2&1&10", reply["data"].ToString());
            Assert.Equal(1, (int)reply["res"]);
        }

        [Fact]
        public void BareAndClassCommandsBecomeTheirCloudRequests()
        {
            var call = Request("{\"sn\":2,\"cmd\":\"callWaiter\",\"data\":\"\"}");
            Assert.Equal("IA", call["data"]["zkb_data"]["c"].ToString());
            // With no data, turnsClock defaults to "0,0,0".
            Assert.Equal("0,0,0", call["data"]["zkb_data"]["turnsClock"].ToString());
            var arrange = Request("{\"sn\":3,\"cmd\":\"arrServ\",\"data\":\"s:101;id:8;card:A01;class:1;appo:1;t:007;W:2;M:1;N:10;\"}");
            var zkb = arrange["data"]["zkb_data"];
            Assert.Equal("AB", zkb["c"].ToString());
            // W, M and N become turnsClock in that order, e.g. W:2;M:1;N:10 gives "2,1,10"; t:007
            // keeps its leading zeros in appoTurnStaff.
            Assert.Equal("2,1,10", zkb["turnsClock"].ToString());
            Assert.Equal("8", zkb["cardNum"].ToString());
            Assert.Equal("A01", zkb["handNum"].ToString());
            Assert.Equal("007", zkb["appoTurnStaff"].ToString());
        }

        private static void AssertGroups(JArray groups, JArray items)
        {
            // Index 0 sums up the list, so its End is the last item index.
            Assert.Equal(items.Count - 1, (int)groups[0]["End"]);
            foreach (var group in groups.Skip(1))
            {
                // Each item's Good_No / 10 gives its group, e.g. items 20, 21 and 22 for group 2.
                // Group 3 has Size 0, so its Begin..End range must be empty.
                var inGroup = Enumerable.Range((int)group["Begin"], (int)group["End"] - (int)group["Begin"] + 1).Select(i => (int)items[i]["Good_No"] / 10);
                Assert.Equal(Enumerable.Repeat((int)group["No"], Gateway.Size((int)group["No"])), inGroup);
            }
        }

        [Fact]
        public void ServiceListRefreshWalksEveryGroup()
        {
            var bean = Command("UPD_SER", "{}", "/misara/bcast/updateData/services", "FFFFFFFF");
            // Answer returns three groups (1, 3, 2), and Good_Item_Num comes out as 4.
            Assert.Equal(4, (int)bean["Good_Item_Num"]);
            AssertGroups((JArray)bean["Good_Item_t"], (JArray)bean["Goods_t"]);
        }

        [Fact]
        public void GoodsListRefreshWalksEveryGroup()
        {
            var bean = Command("UPD_GOODS", "{}", "/misara/bcast/updateData/goods", "FFFFFFFF");
            AssertGroups((JArray)bean["Call_Service_Good_Item_t"], (JArray)bean["Call_Service_Goods_t"]);
        }

        [Fact]
        public void CallListRefreshGoesToEveryDeviceFrom9988()
        {
            string version = Constant.DeviceVersion;
            // At 99.88 isLowVersion is false, and the call list then goes to each device on its
            // own free/<code> topic; the finally restores the static for other tests.
            Constant.DeviceVersion = "99.88";
            try
            {
                var bean = Command("UPD_CALL", "{}", "/misara/bcast/updateData/free/1157410003", "FFFFFFFF");
                AssertGroups((JArray)bean["Call_Service_Good_Item_t"], (JArray)bean["Call_Service_Goods_t"]);
                Assert.NotNull(terminal.Next("/misara/bcast/updateData/free/1157410002"));
            }
            finally
            {
                Constant.DeviceVersion = version;
            }
        }

        [Fact]
        public void MenuIsBroadcast()
        {
            var menu = Command("TM", "[{\"roleId\":\"7\",\"zkbMenuPageList\":[{\"zkbMenuList\":[{\"code\":\"1\",\"sort\":\"0\",\"menuSize\":\"1\",\"menuColour\":\"#FF0000\",\"name\":\"报钟\"}]}]},{\"roleId\":\"8\"}]", "/misara/bcast/updateData/menu");
            Assert.Equal("7", menu["Array"][0]["FileName"].ToString());
            // The colour "#FF0000" read as a hex number gives 16711680.
            Assert.Equal(16711680, (int)menu["Array"][0]["File"]["Command_Btn_Map_t"][0]["Color_Index"]);
            Assert.Equal("报钟", menu["Command"][1].ToString());
            // Role 8 has no pages, so its file has Map_Num 0.
            Assert.Equal(0, (int)menu["Array"][1]["File"]["Map_Num"]);
        }

        [Fact]
        public void StatusReportListsTheOnlineDevices()
        {
            int from = Gateway.CloudPeer.Count;
            terminal.Send(Upload, "{\"sn\":1,\"cmd\":\"heartBeat\",\"data\":\"roomNum:101;version:2.0;\"}");
            // Waits until the heartbeat has marked the MAC online, so the status report includes
            // it.
            Ui.Wait(() => DeviceBean.checkOnline(MessageUtil.deviceMap["EEEE44FCACD2"].heartTime) == "1");
            Gateway.CloudPeer.Send(Gateway.ToDev, "{\"da\":\"FFFFFFFF\",\"data\":{\"command\":\"IP\",\"zkb_data\":{},\"service_data\":{}}}");
            // Answer sends nothing back for IP, so the next fromDev message is the gateway's own
            // status report.
            var status = Gateway.CloudPeer.Next(Gateway.FromDev, from)["data"]["zkb_data"]["devStatus"];
            Assert.Equal(Constant.DeviceVersion, status["serv"].ToString());
            Assert.Equal("1157410002", status["dev"][0]["id"].ToString());
        }

        [Fact]
        public void SignVoiceAndControlGoToTheTerminal()
        {
            var sign = Command("DP", "{\"isTwinkle\":1,\"colour\":\"red\",\"twinkleCycle\":5,\"type\":\"1\"}");
            Assert.Equal("pannelInfo", sign["cmd"].ToString());
            Assert.Equal("{\"roomUsage\":\"使用中\",\"color\":\"red\",\"isTwinkle\":1,\"twinkleCycle\":5,\"station\":1157410002}", sign["data"].ToString());
            Assert.Equal("remain 007 2", Command("vv", "{\"errCode\":\"0\",\"data\":{\"type\":\"urgeClock\",\"staffCode\":\"007\",\"time\":\"150\"}}")["data"].ToString());
            Assert.Equal("msg 3", Command("waitStaff", "{\"waitStaff\":\"3\"}")["data"].ToString());
            Assert.Equal("1", Command("KK", "{\"data\":{\"light\":\"1\"}}")["data"]["light"].ToString());
            Assert.Equal("s:101;A;1", Command("BD", "{\"roomCode\":\"101\",\"roomName\":\"A\",\"isDisName\":\"1\"}")["data"].ToString());
            Assert.Equal("TX", Command("TX", "{}")["cmd"].ToString());
            // A DP whose service_data holds only a colour gives no command.
            Assert.Null(CmdBean.getCmdBeanByDP("pannelInfo", "EEEE44FCACD2", JObject.Parse("{\"data\":{\"command\":\"DP\",\"service_data\":{\"colour\":\"red\"}}}")));
            // A reply without a command takes it from fi.
            int from = terminal.Count;
            Gateway.CloudPeer.Send(Gateway.ToDev, "{\"da\":\"1157410002\",\"fi\":\"TX\",\"data\":{\"zkb_data\":{},\"service_data\":{}}}");
            Assert.Equal("TX", terminal.Next(Download, from)["cmd"].ToString());
        }

        [Fact]
        public void GatewayHeartbeatEveryFourSecondsAndRetained()
        {
            int from = terminal.Count;
            // Waits up to 9 seconds, longer than two heartbeat periods.
            var heart = terminal.Next("/misara/bcast/", from, 9000);
            Assert.Equal("heart", heart["cmd"].ToString());
            Assert.Contains("&EEEE57410001&1157410001&", heart["data"].ToString());
            // A newly subscribed peer receives the heartbeat within 3 seconds because the broker
            // keeps it as the retained message.
            Assert.NotNull(new Peer(1883, "/misara/bcast/").Next("/misara/bcast/", 0, 3000));
        }

        [Fact]
        public void TerminalHeartbeatMarksAKnownDeviceOnline()
        {
            // A second MAC, EEEE44FCACD3, in room 102; its first heartbeat sets the version and
            // the IP.
            terminal.Send("/misara/upload/EEEE44FCACD3/192.168.16.6", "{\"sn\":1,\"cmd\":\"heartBeat\",\"data\":\"roomNum:102;version:1.2;\"}");
            Assert.True(Ui.Wait(() => MessageUtil.deviceMap["EEEE44FCACD3"].version == "1.2"));
            Assert.Equal("192.168.16.6", MessageUtil.deviceMap["EEEE44FCACD3"].ip);
            // A later heartbeat from a new IP with no version still updates the IP.
            terminal.Send("/misara/upload/EEEE44FCACD3/192.168.16.7", "{\"sn\":2,\"cmd\":\"heartBeat\",\"data\":\"roomNum:102;\"}");
            Assert.True(Ui.Wait(() => MessageUtil.deviceMap["EEEE44FCACD3"].ip == "192.168.16.7"), "without a version");
            // The refresh redraws the tiles, and tile 102 must then show that colour.
            Ui.Click(Ui.Field<UIButton>(home, "freshButton"));
            Assert.True(Ui.Wait(() => Ui.Field<List<UIButton>>(home, "btnList").Any(tile => tile.Text == "102" && tile.BackColor == Color.FromArgb(24, 144, 255))));
        }
    }
}

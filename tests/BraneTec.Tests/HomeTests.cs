using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sunny.UI;
using BraneTec.bean;
using BraneTec.constant;
using BraneTec.form;
using BraneTec.utils;

namespace BraneTec.Tests
{
    public class HomeTests
    {
        private readonly HomeForm home = Gateway.Home;

        private List<UIButton> Tiles => Ui.Field<List<UIButton>>(home, "btnList");

        private string Text(string name) => Ui.Run(() => Ui.Field<Control>(home, name).Text);

        [Fact]
        public void StartOpensBrokerAndSubscribesTheCloudClient()
        {
            Assert.True(MessageUtil.deviceHelper.checkStart());
            Assert.True(Ui.Wait(() => deviceLog.logList.ToList().Any(log => log.msg == "MQTTClient执行了订阅'pk1/EEEE57410001/user/toDev'成功！")));
        }

        [Fact]
        public void StartReadsDevicesJsonAndExitWritesIt()
        {
            var saved = MessageUtil.deviceMap;
            try
            {
                MessageUtil.deviceMap = new Dictionary<string, DeviceInfo>();
                File.WriteAllText("devices.json", "[{\"id\":\"1157410009\",\"ip\":\"192.168.16.9\",\"roomNum\":\"109\",\"ver\":\"1.2\"}]");
                DeviceBean.GetDevicesByFile();
                Assert.Equal("109", MessageUtil.deviceMap["EEEE44FCACD9"].roomNum);
                MessageUtil.deviceMap["EEEE44FCACD9"].roomNum = "110";
                DeviceBean.setDevicesToFile();
                Assert.Equal("110", JArray.Parse(File.ReadAllText("devices.json"))[0]["roomNum"].ToString());
            }
            finally
            {
                MessageUtil.deviceMap = saved;
            }
        }

        [Fact]
        public void BindingWritesSettingsAndReloadsTheWindow()
        {
            Gateway.Cloud.Answers[Constant.bindCloudApi] = Gateway.Binding;
            File.Delete("settings.json");
            var bind = Ui.Run(() => new BindForm(home));
            Ui.Post(() => bind.ShowDialog());
            Ui.Wait(() => bind.Visible);
            Ui.Click(Ui.Field<Control>(bind, "bindButton"));
            Assert.True(Ui.Wait(() => Ui.Dialog("提示") != null), "message");
            Ui.Run(() => Ui.Dialog("提示").Close());
            Ui.Run(() => Ui.Field<TextBox>(bind, "storeIdTextBox").Text = "AB1234567890");
            Ui.Click(Ui.Field<Control>(bind, "bindButton"));
            Assert.True(Ui.Wait(() => bind.IsDisposed || !bind.Visible), "closed");
            var settings = JObject.Parse(File.ReadAllText("settings.json"));
            Assert.Equal("1234567890", settings["DeviceMa"].ToString());
            Assert.Equal("EEEE57410001&pk1", settings["username"].ToString());
            Assert.Equal("AB1234567890", Gateway.Cloud.Last(Constant.bindCloudApi)["storeId"].ToString());
            Assert.True(Ui.Field<bool>(home, "needShowData"));
            Assert.True(Constant.setConfig(JObject.Parse(Gateway.Binding), Gateway.StoreId));
        }
    

        [Fact]
        public void EmptyCloudDeviceListAsksForBinding()
        {
            Ui.Post(() => home.listen(1, true, JObject.Parse("{\"data\":[]}"), ""));
            Assert.True(Ui.Wait(() => Ui.Dialog("绑定门店") != null));
            Ui.Run(() => Ui.Dialog("绑定门店").Close());
        }

        [Fact]
        public void DealerInfoFillsTheBottomBar()
        {
            Assert.Equal("代理商名称：王五", Text("uiLabel5"));
            Assert.Equal("代理商电话：13800000000", Text("uiLabel7"));
            Assert.NotNull(Ui.Run(() => Ui.Field<PictureBox>(home, "uiImageButton1").Image));
        }

        [Fact]
        public void TilesShowEachDeviceAndTheAddTile()
        {
            var old = Ui.Run(() => Tiles[0]);
            Ui.Click(Ui.Field<Control>(home, "freshButton"));
            Assert.True(Ui.Wait(() => Tiles.Count == 2 && Tiles[0] != old));
            Assert.Equal(new[] { "101", "102" }, Ui.Run(() => Tiles.Select(tile => tile.Text).OrderBy(text => text).ToArray()));
            Assert.Contains(Ui.Run(() => Tiles[0].BackColor), new[] { Color.FromArgb(24, 144, 255), Color.FromArgb(122, 127, 139) });
            Assert.Equal("添加设备", Ui.Run(() => Ui.Field<Button>(home, "addDeviceBtn").Text));
            Assert.Same(Ui.Field<Control>(home, "leftuiPanel"), Ui.Run(() => Ui.Field<Control>(home, "freshButton").Parent));
        }

        [Fact]
        public void TileOpensItsDevicePageAndBackReturns()
        {
            int index = Ui.Run(() => Tiles.FindIndex(tile => tile.Text == "101"));
            Ui.Click(Tiles[index]);
            Assert.True(Ui.Wait(() => Text("leftMainLabel") == "101设备运行日志"));
            Assert.StartsWith("设备号：1157410002", Text("rightMainLabel"));
            Assert.True(Ui.Run(() => Ui.Field<Control>(home, "resetButton").Visible && Ui.Field<Control>(home, "backButton").Visible));
            Ui.Click(Ui.Field<Control>(home, "backButton"));
            Assert.True(Ui.Wait(() => Text("leftMainLabel") == "全店设备运行日志"));
            // A device the refreshed cloud list no longer has: back to the whole shop.
            DeviceInfo.saveDeviceByHttpAddDevice("1157410007", "107");
            index = Ui.Run(() => Tiles.FindIndex(tile => tile.Text == "107"));
            Ui.Click(Tiles[index]);
            Assert.True(Ui.Wait(() => Text("leftMainLabel") == "107设备运行日志"));
            Ui.Click(Ui.Field<Control>(home, "freshButton"));
            Assert.True(Ui.Wait(() => Tiles.Count == 2));
            Assert.Equal("全店设备运行日志", Text("leftMainLabel"));
            LogUtil.WriteLog(LogUtil.deviceToType, "after refresh\t/misara/upload/EEEE44FCACD2/192.168.16.5");
            Assert.True(Ui.Wait(() => Ui.Field<ListView>(home, "logListView").Items[1].Text.StartsWith("after refresh")));
        }

        [Fact]
        public void AddedDeviceGetsATileAndKnownOrEmptyAreRefused()
        {
            Gateway.Cloud.Answers[Constant.addDeviceApi] = "{\"errCode\":\"0\",\"errMsg\":\"\"}";
            var add = Ui.Run(() => new AddDeviceForm());
            Ui.Post(() => add.ShowDialog());
            Ui.Wait(() => add.Visible);
            Ui.Click(Ui.Field<Control>(add, "okButton"));
            Assert.True(Ui.Wait(() => Ui.Dialog("提示") != null), "empty");
            Ui.Run(() => Ui.Dialog("提示").Close());
            Ui.Run(() => Ui.Field<TextBox>(add, "maTextBox").Text = "1157410002");
            Ui.Run(() => Ui.Field<TextBox>(add, "roomTextBox").Text = "101");
            Ui.Click(Ui.Field<Control>(add, "okButton"));
            Assert.True(Ui.Wait(() => Ui.Dialog("提示") != null), "known");
            Ui.Run(() => Ui.Dialog("提示").Close());
            Ui.Run(() => Ui.Field<TextBox>(add, "maTextBox").Text = "1157410005");
            Ui.Run(() => Ui.Field<TextBox>(add, "roomTextBox").Text = "105");
            Ui.Click(Ui.Field<Control>(add, "okButton"));
            Assert.True(Ui.Wait(() => Tiles.Any(tile => tile.Text == "105")));
            Assert.Equal("1157410005", Gateway.Cloud.Last(Constant.addDeviceApi)["deviceCode"].ToString());
            Assert.True(Ui.Wait(() => !add.Visible));
        }

        [Fact]
        public void UnboundDeviceLeavesTheCloudListAndItsTile()
        {
            Gateway.Cloud.Answers[Constant.registerDeviceApi] = "{\"errCode\":\"0\",\"errMsg\":\"\"}";
            DeviceInfo.saveDeviceByHttpAddDevice("1157410006", "106");
            int index = Ui.Run(() => Tiles.FindIndex(tile => tile.Text == "106"));
            Ui.Click(Tiles[index]);
            Assert.True(Ui.Wait(() => Text("leftMainLabel") == "106设备运行日志"));
            var del = Ui.Run(() => new DelDeviceForm(DeviceBean.GetDevice().First(device => device.id == "1157410006"), home));
            Ui.Post(() => del.ShowDialog());
            Ui.Wait(() => del.Visible);
            Ui.Click(Ui.Field<Control>(del, "okButton"));
            Assert.True(Ui.Wait(() => !Tiles.Any(tile => tile.Text == "106")));
            Assert.DoesNotContain("1157410006", Gateway.Cloud.Last(Constant.registerDeviceApi)["devices"].Select(device => device["deviceCode"].ToString()));
            Assert.Contains("1157410002", Gateway.Cloud.Last(Constant.registerDeviceApi)["devices"].Select(device => device["deviceCode"].ToString()));
            Assert.Equal("全店设备运行日志", Text("leftMainLabel"));
        }

        [Fact]
        public void RunLogShowsTheSelectedDevicesLinesOnly()
        {
            LogUtil.WriteLog(LogUtil.deviceToType, "mine\t/misara/upload/EEEE44FCACD2/192.168.16.5");
            LogUtil.WriteLog(LogUtil.deviceToType, "other\t/misara/upload/EEEE44FCACD3/192.168.16.6");
            int index = Ui.Run(() => Tiles.FindIndex(tile => tile.Text == "101"));
            Ui.Click(Tiles[index]);
            Assert.True(Ui.Wait(() => Text("leftMainLabel") == "101设备运行日志"));
            LogUtil.WriteLog(LogUtil.deviceToType, "mine too\t/misara/upload/EEEE44FCACD2/192.168.16.5");
            LogUtil.WriteLog(LogUtil.deviceToType, "other too\t/misara/upload/EEEE44FCACD3/192.168.16.6");
            var items = Ui.Field<ListView>(home, "logListView").Items;
            Assert.True(Ui.Wait(() => items[1].Text.StartsWith("mine too")));
            var texts = Ui.Run(() => items.Cast<ListViewItem>().Select(item => item.Text).ToList());
            Assert.Contains(texts, text => text.StartsWith("mine\t"));
            Assert.DoesNotContain(texts, text => text.StartsWith("other"));
            Ui.Click(Ui.Field<Control>(home, "backButton"));
            Assert.True(Ui.Wait(() => items.Cast<ListViewItem>().Count(item => item.Text.StartsWith("other")) == 2));
            // Past the cap the bottom pair goes: each time stays above its own message.
            var cap = typeof(HomeForm).GetField("logListItemsCount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Ui.Run(() => cap.SetValue(home, 10));
            try
            {
                Ui.Click(Ui.Field<Control>(home, "backButton"));
                Assert.True(Ui.Wait(() => items.Count == 10));
                for (int i = 0; i < 8; i++)
                {
                    LogUtil.WriteLog(LogUtil.deviceToType, "fill " + i);
                }
                Assert.True(Ui.Wait(() => items[1].Text == "fill 7"));
                Assert.Equal(new[] { "fill 3", "fill 2" }, Ui.Run(() => new[] { items[9].Text, items[11].Text }));
            }
            finally
            {
                Ui.Run(() => cap.SetValue(home, 800));
            }
        }

        [Fact]
        public void UpdatePromptForANewerVersion()
        {
            Gateway.Cloud.Answers["/update.xml"] = "<item><version>9.9.9.9</version><url>http://127.0.0.1:18080/download</url></item>";
            Ui.Run(AutoUpdateUtil.AutoUpdaterStarter);
            Assert.True(Ui.Wait(() => Ui.Dialog("提示") != null));
            Gateway.Cloud.Answers.Remove("/update.xml");
            Ui.Run(() => Ui.Dialog("提示").Close());
        }

        [Fact]
        public void ResizeScalesControlsAndReflowsColumns()
        {
            var panel = Ui.Field<Control>(home, "rightuiPanel");
            int width = Ui.Run(() => panel.Width);
            Ui.Run(() => home.Size = new Size(home.Width * 2, home.Height));
            Assert.InRange(Ui.Run(() => panel.Width), width * 2 - 2, width * 2 + 2);
            Assert.True(Ui.Field<int>(home, "allCol") > 3);
            Ui.Run(() => home.Size = new Size(home.Width / 2, home.Height));
            Assert.Equal(3, Ui.Field<int>(home, "allCol"));
        }

        [Fact]
        public void CloseAsksAndOnlyOkLogs()
        {
            var closing = typeof(HomeForm).GetMethod("HomeForm_FormClosing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            foreach (var answer in new[] { DialogResult.Cancel, DialogResult.OK })
            {
                var e = new FormClosingEventArgs(CloseReason.UserClosing, false);
                bool done = false;
                Ui.Post(() => done = closing.Invoke(home, new object[] { home, e }) == null);
                Assert.True(Ui.Wait(() => Ui.Dialog("提示") != null));
                Ui.Run(() => Ui.Dialog("提示").Controls.OfType<Button>().First(button => button.Text == answer.ToString()).PerformClick());
                Assert.True(Ui.Wait(() => done));
                Assert.Equal(answer == DialogResult.Cancel, e.Cancel);
            }
            Assert.Contains("关闭应用！", File.ReadAllText(Path.Combine("logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log")));
        }
    }
}

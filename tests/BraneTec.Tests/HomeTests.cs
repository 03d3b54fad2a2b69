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
            Assert.True(Ui.Wait(() => deviceLog.logList.ToList().Any(log => log.msg.Contains("订阅了'pk1/EEEE57410001/user/toDev"))));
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
    }
}

/*
 * Holds process-wide connection settings, store identity and API paths as mutable statics that the
 * rest of the program reads directly. init picks the HTTP base path from Common's buildType flag.
 * getConfig overwrites the MQTT and store fields from settings.json. setConfig derives new MQTT
 * credentials from a cloud binding reply, writes them to that file and reloads them through
 * getConfig. Until getConfig succeeds, the initial field values below stay in effect.
 */
using Common.constant;
using Common.utils;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using System.Windows.Forms;
using BraneTec.bean;
using BraneTec.utils;

namespace BraneTec.constant
{
    public static class Constant
    {
        /// <summary>
        /// Holds whatever settings.json last deserialized to, including null, and is assigned
        /// before the null check in getConfig.
        /// </summary>
        public static GatewayBean ConGatewayBean = null;
        public static string url = "iot-instance.mqtt.iothub.example";
        public static int port = 1883;
        public static string clientId = "YOUR_MQTT_CLIENT_ID";
        public static string username = "YOUR_MQTT_USERNAME";
        public static string passwd = "YOUR_MQTT_PASSWORD";
        public static string ProductSn = "YOUR_PRODUCT_KEY";
        public static string storeId = "";
        public static string storeName = "";
        public static string nickname = "";
        public static string DeviceSn = "EEEE20201217";
        public static string DeviceMa = "1157410001";

        public static string DeviceVersion = "99.77";
        public static string DeviceTemperature = "25°C";
        public static string secretKey = "YOUR_SECRET_KEY";
        public static string testHttpPath = "http://testapi.cloudservice.example";
        public static string releaseHttpPath = "https://api.cloudservice.example";
        /// <summary>
        /// Starts at the test path; init replaces it, so requests made before init use the test
        /// host.
        /// </summary>
        public static string httpPath = testHttpPath;//api地址

        //绑定点餐宝
        public static string bindCloudApi = "/api/middleware/binding";

        //获取店铺信息
        public static string getAgentInfoApi = "/api/middleware/getAgentInfo";

        //增加设备信息
        public static string addDeviceApi = "/api/middleware/addDevice";

        //获取设备信息
        public static string queryDeviceInfoApi = "/api/middleware/queryDeviceInfo";

        //同步设备信息
        public static string registerDeviceApi = "/api/middleware/registerDevice";

        //获取设备mac列表
        public static string getMacDeviceListApi = "/api/middleware/getMacDeviceList";

        public static void init()
        {
            // A true buildType selects the test host and false the release host.
            httpPath = Common.constant.Constant.buildType ? testHttpPath : releaseHttpPath;
            LogUtil.delLogFile();
        }

        public static bool getConfig()
        {
            try
            {
                // A missing or unparsable file is caught and returns false, leaving every field as
                // it was.
                string jsonContent = System.IO.File.ReadAllText("settings.json");
                GatewayBean jsonObject = JsonConvert.DeserializeObject<GatewayBean>(jsonContent);
                ConGatewayBean = jsonObject;
                if (jsonObject == null)
                {
                    return false;
                }
                // Every field is copied, so a setting absent from the file takes GatewayBean's
                // default rather than keeping the value above.
                url = jsonObject.url;
                port = jsonObject.port;
                clientId = jsonObject.clientId;
                username = jsonObject.username;
                passwd = jsonObject.passwd;
                ProductSn = jsonObject.ProductSn;
                DeviceSn = jsonObject.DeviceSn;
                DeviceMa = jsonObject.DeviceMa;
                DeviceVersion = jsonObject.DeviceVersion;
                storeId = jsonObject.storeId;
                storeName = jsonObject.storeName;
                nickname = jsonObject.nickname;

                LogUtil.initLog("读取配置信息成功！");
            }
            catch (Exception ex)
            {
                LogUtil.initLog("读取配置信息失败！");
                return false;
            }
            return true;
        }

        public static bool setConfig(JObject jobject, string storeId)
        {
            if (jobject != null)
            {
                try
                {
                    // The file is created before the reply is validated, so a rejected reply can
                    // still leave an empty settings.json behind.
                    if (!System.IO.File.Exists("settings.json"))
                    {
                        System.IO.File.CreateText("settings.json").Close();
                    }
                    if (jobject != null && jobject["errCode"] != null && jobject["errCode"].ToString() == "0")
                    {
                        // A usable reply needs errCode "0" and data with deviceSecret, productKey
                        // and deviceName. storeName and nickname are read later, and a missing one
                        // throws, which the catch turns into false.
                        if (jobject["data"] != null && jobject["data"]["deviceSecret"] != null && jobject["data"]["productKey"] != null && jobject["data"]["deviceName"] != null)
                        {
                            MqttSign mqttSign = new MqttSign();
                            if (mqttSign.calculate(jobject["data"]["productKey"].ToString(), jobject["data"]["deviceName"].ToString(), jobject["data"]["deviceSecret"].ToString()))
                            {
                                GatewayBean gatewayBean = new GatewayBean();
                                // url and port are carried over from the current statics, while
                                // the MQTT client id, username and password come from MqttSign.
                                gatewayBean.url = url;
                                gatewayBean.port = port;
                                gatewayBean.clientId = mqttSign.getClientid();
                                gatewayBean.username = mqttSign.getUsername();
                                gatewayBean.passwd = mqttSign.getPassword();
                                gatewayBean.ProductSn = jobject["data"]["productKey"].ToString();
                                gatewayBean.DeviceSn = jobject["data"]["deviceName"].ToString();
                                // DeviceMa is the last 10 characters of the storeId argument, so
                                // "ST001234567890" gives "1234567890". A storeId shorter than 10
                                // throws ArgumentOutOfRangeException and the method returns false.
                                gatewayBean.DeviceMa = storeId.Substring(storeId.Length - 10);
                                gatewayBean.DeviceVersion = DeviceVersion;
                                gatewayBean.storeId = storeId;
                                gatewayBean.storeName = jobject["data"]["storeName"].ToString();
                                gatewayBean.nickname = jobject["data"]["nickname"].ToString();
                                System.IO.File.WriteAllText("settings.json", JsonConvert.SerializeObject(gatewayBean));
                                // Reloading applies the new values to the statics, including the
                                // static storeId that the parameter shadows; its result is not
                                // checked.
                                getConfig();
                                return true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.CatchLog(ex);
                    return false;
                }
            }
            // Reached when jobject is null or when validation or signing fails; the exception path
            // returns earlier and logs through CatchLog instead.
            LogUtil.initLog("写配置信息失败！");
            return false;
        }

        public static bool isLowVersion()
        {
            // Any DeviceVersion other than this exact string counts as low, including the initial
            // value before settings are loaded.
            return !("99.88" == DeviceVersion);
        }

        /// <summary>
        /// url here is the request path argument, not the MQTT host field it shadows. The three
        /// pairs are joined in a fixed order and the MD5 result is uppercased.
        /// </summary>
        public static string getSign(string timestamp, string url)
        {
            string signStr = $"secretKey={secretKey}&timestamp={timestamp}&url={url}";
            var sign = MD5Util.GetMD5_32(signStr);
            return sign.ToUpper();
        }
    }
}

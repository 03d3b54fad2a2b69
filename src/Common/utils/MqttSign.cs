/*
 * Computes MQTT connection credentials for a device from its product key, device name and secret.
 * calculate fills the three private fields and the getters return them. Before any successful
 * calculate the getters give empty strings, and a failed calculate leaves earlier values
 * untouched.
 */
using System.Security.Cryptography;
using System.Text;

namespace Common.utils
{
    /// <summary>
    /// 物联网平台设备签名：由三元组计算MQTT连接的 clientId、username、password
    /// </summary>
    public class MqttSign
    {
        private string username = "";
        private string password = "";
        private string clientid = "";

        public bool calculate(string productKey, string deviceName, string deviceSecret)
        {
            if (string.IsNullOrEmpty(productKey) || string.IsNullOrEmpty(deviceName) || string.IsNullOrEmpty(deviceSecret))
            {
                return false;
            }
            // One millisecond timestamp goes into both the clientId and the signed text, so the
            // two agree.
            string timestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();
            username = deviceName + "&" + productKey;
            clientid = productKey + "." + deviceName + "|timestamp=" + timestamp + ",_v=sdk-c-1.0.0,securemode=2,signmethod=hmacsha256|";
            // Field names and values are joined with no separators, e.g. product key p and device
            // d give clientIdp.ddeviceNameddproductKeyptimestamp followed by the milliseconds.
            string plainPasswd = "clientId" + productKey + "." + deviceName + "deviceName" + deviceName + "productKey" + productKey + "timestamp" + timestamp;
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(deviceSecret)))
            {
                // HMAC-SHA256 keyed with the UTF-8 secret, rendered as 64 lowercase hex
                // characters.
                password = string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(plainPasswd)).Select(b => b.ToString("x2")));
            }
            return true;
        }

        public string getUsername()
        {
            return username;
        }

        public string getPassword()
        {
            return password;
        }

        public string getClientid()
        {
            return clientid;
        }
    }
}

/*
 * Holds connection settings and device and store identity as public fields for other code to fill
 * and read; it has no behavior.
 */
namespace BraneTec.bean
{
    public class GatewayBean
    {
        public string url;
        public int port;
        public string clientId;
        public string username;
        public string passwd;
        public string ProductSn;
        public string DeviceSn;
        public string DeviceMa;
        public string DeviceVersion;
        public string storeName;
        public string storeId;
        public string nickname;
    }
}

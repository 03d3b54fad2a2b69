/*
 * Builds the JSON envelope for a command sent to the cloud. It resolves the device address and
 * frame number, fills fixed header keys with a Unix-seconds timestamp, and nests the command as
 * data.zkb_data.c beside data.mac.
 */
using Newtonsoft.Json.Linq;
using Sunny.UI;
using System;
using BraneTec.utils;

namespace BraneTec.bean
{
    public class CloudBean
    {
        public string da;//来源地址或唯一标志(FFFFFFFF)
        public string devType;//UE 或 UI为设备标识,目前只存在UE , 如果是主机发过来的应答报文中"devType":"OuO"
        public string fi;//非空非0 响应包ID在应答报文中携带,必须与请求包的ID一致,
        public string ver;//客户端软件/固件版本
        public string ex;//预留( 都为 0 或空)
        public string fn;
        public string ma;//设备物理地址
        public string sa;
        public string st;//时间戳


        /// <summary>
        /// On an exception the error is logged and the partly filled object is still returned, so
        /// callers get whatever keys were set before the failure.
        /// </summary>
        public static JObject getCloudBean(string ma, string cmd, string ver = "V10")
        {
            JObject Bean = new JObject();
            try
            {
                // The broadcast address takes fn from CmdBean's shared counter, which advances it,
                // and is replaced by the first registered device's ma, or "0xFFFFFFFF" when none
                // is registered.
                if (ma == "FFFFFFFF")
                {
                    Bean["fn"] = CmdBean.getHfn();
                    ma = DeviceBean.getFirstMa();
                }
                else
                {
                    Bean["fn"] = DeviceInfo.getFnByMa(ma).ToString();
                }
                Bean["da"] = "0xFFFFFFFF";
                Bean["devType"] = "UE";
                Bean["ver"] = ver;
                Bean["ex"] = "";
                Bean["ma"] = ma;
                Bean["sa"] = ma;
                Bean["st"] = DateTimeOffset.Now.ToUnixTimeSeconds().ToString();
                JObject data = new JObject();
                JObject zkb_data = new JObject();
                zkb_data["c"] = cmd;
                data["zkb_data"] = zkb_data;
                Bean["data"] = data;
                Bean["data"]["mac"] = ma;
            }
            catch (Exception ex)
            {
                LogUtil.CatchLog("CloudBean.getCloudBean", ex);
            }
            return Bean;
        }
    }
}

/*
 * Keeps a registry of devices keyed by an EEEE-prefixed sn in the shared deviceMap, and converts
 * between that sn and the decimal ma. Devices enter the registry in three ways: from incoming
 * message topics, from HTTP add and delete calls, or all at once from an HTTP device list that
 * replaces the map contents. When the sn is known, a lookup returns the stored instance, so
 * callers change shared state. Otherwise it returns a new instance with fn set to 1 that is not
 * stored. Adds, deletes and failed network checks are reported through the static listener with
 * codes 1, 2, 4 and 5.
 */
using Common.listen;
using Common.utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using BraneTec.constant;
using BraneTec.utils;
using static BraneTec.utils.LogUtil;
using static BraneTec.utils.MessageUtil;

namespace BraneTec.bean
{
    public class DeviceInfo
    {
        /// <summary>
        /// Shared by every instance; when it is null, every notification is skipped.
        /// </summary>
        public static BaseListen listen;
        public string sn;
        public string ma;
        public string ip;
        public string version;
        /// <summary>
        /// Per-device counter advanced by getFnBySn; it cycles from 1 to 999.
        /// </summary>
        public int fn;
        public string roomNum;
        public CmdBean lastCmdBean;
        /// <summary>
        /// Unix time in seconds of the last message handled by saveDeviceInfo.
        /// </summary>
        public long heartTime;
        public ServiceItemBean serviceItemBean;
        public ServiceGoodsBean serviceGoodsBean;
        public ServiceCallBean serviceCallsBean;

        /// <summary>
        /// Finds or creates the device for an incoming message and refreshes ip, heartTime, version
        /// and roomNum. A new device is returned without being put into deviceMap.
        /// </summary>
        public static DeviceInfo saveDeviceInfo(String senderId, String topic, CmdBean cmdBean)
        {
            string sn = "";
            if (topic.Contains("EEEE"))
            {
                // Takes EEEE plus the 8 characters after its first occurrence, so the topic must
                // hold at least 12 characters from that point.
                sn = topic.Substring(topic.IndexOf("EEEE"), 4 + 8);
            }
            else
            {
                // Otherwise the sn is the text after the first ':' of senderId; with no ':' the sn
                // is empty and the result is null.
                sn = senderId.Split(':').Length > 1 ? senderId.Split(':')[1] : "";
            }

            if (string.IsNullOrEmpty(sn))
                return null;

            DeviceInfo deviceInfo = new DeviceInfo();
            if (deviceMap != null && deviceMap.ContainsKey(sn))
            {
                deviceInfo = deviceMap[sn];
            }
            else
            {
                deviceInfo.fn = 1;
                deviceInfo.sn = sn;
                deviceInfo.ma = getMaBySn(sn);
            }
            // Takes the fifth '/'-separated segment. With a leading slash, "/a/b/c/d" splits into
            // an empty first element, so index 4 is "d". A topic with fewer segments sets ip to an
            // empty string.
            deviceInfo.ip = topic.Split('/').Length > 4 ? topic.Split('/')[4] : "";
            deviceInfo.heartTime = DateTimeOffset.Now.ToUnixTimeSeconds();
            // An empty Version keeps the value from an earlier message.
            if (!string.IsNullOrEmpty(cmdBean.Version))
            {
                deviceInfo.version = cmdBean.Version;
            }
            if (cmdBean.data != null && cmdBean.data.Contains("Room"))
            {
                // Takes the text between the first ':' and the first ';', so "Room:8012;" gives
                // "8012".
                deviceInfo.roomNum = cmdBean.data.Substring(cmdBean.data.IndexOf(':') + 1, cmdBean.data.IndexOf(';') - cmdBean.data.IndexOf(':') - 1);
            }
            return deviceInfo;
        }

        /// <summary>
        /// Registers a device from an HTTP add request. It returns the new device, or null when
        /// either input is empty or the sn is already registered.
        /// </summary>
        public static DeviceInfo saveDeviceByHttpAddDevice(string ma, string room)
        {
            if (StringEx.IsNullOrEmpty(ma) || StringEx.IsNullOrEmpty(room))
                return null;

            string sn = getSnByMa(ma);

            if (string.IsNullOrEmpty(sn))
                return null;

            DeviceInfo deviceInfo = new DeviceInfo();
            if (deviceMap == null || !deviceMap.ContainsKey(sn))
            {
                deviceInfo.fn = 1;
                deviceInfo.sn = sn;
                deviceInfo.ma = ma;
                deviceInfo.roomNum = room;
                addDevice(sn, deviceInfo);
                return deviceInfo;
            }
            return null;
        }

        /// <summary>
        /// Removes the device for ma and returns a new instance that carries sn and ma, not the
        /// removed one. It returns null when the sn is not registered.
        /// </summary>
        public static DeviceInfo saveDeviceByHttpDelDevice(string ma)
        {
            if (StringEx.IsNullOrEmpty(ma))
                return null;

            string sn = getSnByMa(ma);

            if (string.IsNullOrEmpty(sn))
                return null;

            DeviceInfo deviceInfo = new DeviceInfo();
            if (deviceMap == null || deviceMap.ContainsKey(sn))
            {
                deviceInfo.fn = 1;
                deviceInfo.sn = sn;
                deviceInfo.ma = ma;
                delDevice(sn, deviceInfo);
                return deviceInfo;
            }
            return null;
        }

        /// <summary>
        /// Notifies the listener with code 1 after the insert.
        /// </summary>
        public static void addDevice(string sn, DeviceInfo info)
        {
            deviceMap.Add(sn, info);
            listen?.listen(1, true, "");
        }

        /// <summary>
        /// Notifies the listener with code 2 whether or not an entry was removed.
        /// </summary>
        public static void delDevice(string sn, DeviceInfo info)
        {
            if (deviceMap == null || deviceMap.ContainsKey(sn))
            {
                deviceMap.Remove(sn);
            }
            listen?.listen(2, true, "");
        }

        /// <summary>
        /// Returns the registered instance, or an unstored one with fn 1 when the sn is unknown.
        /// </summary>
        public static DeviceInfo getDeviceInfo(string ma)
        {
            if (string.IsNullOrEmpty(ma))
                return null;

            string sn = getSnByMa(ma);

            DeviceInfo deviceInfo = new DeviceInfo();
            if (deviceMap != null && deviceMap.ContainsKey(sn))
            {
                deviceInfo = deviceMap[sn];
            }
            else
            {
                deviceInfo.fn = 1;
                deviceInfo.sn = sn;
                deviceInfo.ma = ma;
            }
            return deviceInfo;
        }

        /// <summary>
        /// Rebuilds the registry from an HTTP list of objects that carry deviceCode and roomName,
        /// plus optional ip and version. Known devices keep their instance and fn, and their ip and
        /// version change only when those keys are present. A single entry with an empty deviceCode
        /// counts as an empty list: the method returns null and leaves the map as it is.
        /// </summary>
        public static List<DeviceInfo> setDeviceListByHttp(JArray jArray)
        {
            if (jArray.IsNullOrEmpty())
                return null;

            if (jArray.Count() == 1 && StringEx.IsNullOrEmpty(jArray[0]["deviceCode"].ToString()))
                return null;

            List<DeviceInfo> list = new List<DeviceInfo>();

            foreach (var item in jArray)
            {
                DeviceInfo deviceInfo = new DeviceInfo();
                string ma = item["deviceCode"].ToString();
                string sn = getSnByMa(ma);
                if (deviceMap != null && deviceMap.ContainsKey(sn))
                {
                    deviceInfo = deviceMap[sn];
                }
                else
                {
                    deviceInfo.fn = 1;
                }
                deviceInfo.sn = sn;
                deviceInfo.ma = ma;
                deviceInfo.roomNum = item["roomName"].ToString();
                if (item["ip"] != null)
                {
                    deviceInfo.ip = item["ip"].ToString();
                }
                if (item["version"] != null)
                {
                    deviceInfo.version = item["version"].ToString();
                }
                list.Add(deviceInfo);
            }
            // Replaces the whole map, so devices missing from jArray are dropped.
            setDeviceMap(list);
            return list;
        }

        /// <summary>
        /// Clears and refills the map only when the list is non-empty and the map exists; otherwise
        /// the map is left as it is.
        /// </summary>
        public static void setDeviceMap(List<DeviceInfo> list)
        {
            if (!list.IsNullOrEmpty() && deviceMap != null)
            {
                deviceMap.Clear();
                foreach (DeviceInfo item in list)
                {
                    deviceMap.Add(item.sn, item);
                }
            }

        }

        public static int getFnByMa(string ma)
        {
            return getFnBySn(getSnByMa(ma));
        }

        /// <summary>
        /// Advances the device's fn, stores it and returns the new value. An unknown or empty sn
        /// returns 1 and stores nothing.
        /// </summary>
        public static int getFnBySn(string sn)
        {
            int fn = 1;
            if(!string.IsNullOrEmpty(sn) && deviceMap != null && deviceMap.ContainsKey(sn))
            {
                DeviceInfo deviceInfo = deviceMap[sn];
                if(deviceInfo != null)
                {
                    fn = addFn(deviceInfo.fn);
                    deviceInfo.fn = fn;
                }
            }
            return fn;
        }

        /// <summary>
        /// Removes EEEE, reads what is left as hex and returns it in decimal, so "EEEE00003039"
        /// gives 0x3039, that is "12345". An empty sn gives "1". Text that does not parse falls
        /// back to the last 10 characters of sn.
        /// </summary>
        public static string getMaBySn(string sn)
        {
            string ma;
            try
            {
                ma = string.IsNullOrEmpty(sn) ? "1" : Convert.ToInt32(sn.Replace("EEEE", ""), 16).ToString();
            }catch(Exception e)
            {
                LogUtil.CatchLog("DeviceInfo.getMaBySn", e);
                ma = sn.Length > 10 ? sn.Substring(sn.Length - 10) : sn;
            }
            return ma;
        }

        /// <summary>
        /// Converts the decimal ma to uppercase hex padded to at least 6 digits, so "12345" gives
        /// "EEEE003039". A non-numeric ma is appended unchanged after EEEE.
        /// </summary>
        public static string getSnByMa(string ma)
        {
            string sn;
            try
            {
                string firstStr = "EEEE";
                int ma10 = Convert.ToInt32(ma);
                string ma16 = ma10.ToString("X6");
                sn = firstStr + ma16;
            }
            catch (Exception e)
            {
                LogUtil.CatchLog("DeviceInfo.getSnByMa", e);
                sn = "EEEE" + ma;
            }
            return sn;
        }

        /// <summary>
        /// Wraps after 999: 5 gives 6 and 999 gives 1.
        /// </summary>
        public static int addFn(int fn)
        {
            return fn < 999 ? fn + 1 : 1;
        }

        /// <summary>
        /// Runs the IP check first and pings only when that check passes. Each failure sends its
        /// own listener code, 4 or 5, with a message, and returns false.
        /// </summary>
        public static bool checkNetWork()
        {
            if (IPUtil.checkIP("192.168.16.254"))
            {
                listen?.listen(4, false, "IP校验失败");
                return false;
            }
            else if (!NetUtil.Ping(Constant.url))
            {
                listen?.listen(5, false, "联网失败");
                return false;
            }
            return true;
        }
    }
}

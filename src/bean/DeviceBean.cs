/*
 * Projects the shared MessageUtil.deviceMap registry into DeviceBean records for listing,
 * filtering and saving, and rebuilds that registry from devices.json in the working directory. A
 * device counts as online when its last heartbeat time is at most 5 seconds older than now.
 * Devices loaded from file start with heartTime 0, so they read as offline until a heartbeat
 * updates them. On disk records are identified by ma; in memory they are keyed by the sn that
 * DeviceInfo derives from it.
 */
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using BraneTec.utils;

namespace BraneTec.bean
{
    public class DeviceBean
    {
        public string id;
        public string ip;
        public string roomNum;
        public string ver;
        public string idisOnline;

        /// <summary>
        /// Returns null, not an empty list, when the registry is missing or empty. Null entries are
        /// skipped, and roomNum must be non-null since ToString is called on it.
        /// </summary>
        public static List<DeviceBean> GetDevice()
        {
            if (MessageUtil.deviceMap != null && MessageUtil.deviceMap.Count > 0)
            {
                List<DeviceBean> list = new List<DeviceBean>();
                foreach (KeyValuePair<string, DeviceInfo> item in MessageUtil.deviceMap)
                {
                    if (item.Value != null)
                    {
                        DeviceBean deviceBean = new DeviceBean();
                        deviceBean.id = item.Value.ma;
                        deviceBean.ip = item.Value.ip;
                        deviceBean.roomNum = item.Value.roomNum.ToString();
                        deviceBean.ver = item.Value.version;
                        deviceBean.idisOnline = checkOnline(item.Value.heartTime);
                        list.Add(deviceBean);
                    }
                }
                return list;
            }
            return null;
        }

        public static List<DeviceBean> GetOnlineDevice()
        {
            // With at least one registered device but none online this returns an empty list,
            // whereas an empty registry returns null.
            if (MessageUtil.deviceMap != null && MessageUtil.deviceMap.Count > 0)
            {
                List<DeviceBean> list = new List<DeviceBean>();
                foreach (KeyValuePair<string, DeviceInfo> item in MessageUtil.deviceMap)
                {
                    if (item.Value != null)
                    {
                        if (checkOnline(item.Value.heartTime) == "1")
                        {
                            DeviceBean deviceBean = new DeviceBean();
                            deviceBean.id = item.Value.ma;
                            deviceBean.ip = item.Value.ip;
                            deviceBean.roomNum = item.Value.roomNum.ToString();
                            deviceBean.ver = item.Value.version;
                            deviceBean.idisOnline = checkOnline(item.Value.heartTime);
                            list.Add(deviceBean);
                        }
                    }
                }
                return list;
            }
            return null;
        }

        public static void GetDevicesByFile()
        {
            try
            {
                string jsonContent = System.IO.File.ReadAllText("devices.json");
                List<DeviceBean> jsonObject = JsonConvert.DeserializeObject<List<DeviceBean>>(jsonContent);
                if (!ArrayEx.IsNullOrEmpty(jsonObject))
                {
                    foreach (DeviceBean bean in jsonObject)
                    {
                        DeviceInfo deviceInfo = new DeviceInfo();
                        // The registry key is recomputed from ma, and fn and heartTime are reset,
                        // so frame numbering restarts at 1 after a reload.
                        deviceInfo.sn = DeviceInfo.getSnByMa(bean.id);
                        deviceInfo.ma = bean.id;
                        deviceInfo.ip = bean.ip;
                        deviceInfo.version = bean.ver;
                        deviceInfo.fn = 1;
                        deviceInfo.roomNum = bean.roomNum;
                        deviceInfo.heartTime = 0;
                        if (MessageUtil.deviceMap == null)
                        {
                            MessageUtil.deviceMap = new Dictionary<string, DeviceInfo>();
                        }
                        // Add throws on an sn already in the registry, for example when this runs
                        // twice. The catch then logs it, later devices in the file are not loaded,
                        // and the success log is skipped.
                        MessageUtil.deviceMap.Add(deviceInfo.sn, deviceInfo);
                    }
                }
                LogUtil.initLog("读取设备信息成功！");
            }
            catch (Exception ex)
            {
                LogUtil.CatchLog("DeviceBean.GetDevicesByFile", ex);
            }
        }

        public static void setDevicesToFile()
        {
            List<DeviceBean> list = GetDevice();
            try
            {
                if (!System.IO.File.Exists("devices.json"))
                {
                    System.IO.File.CreateText("devices.json").Close();
                }
                // Offline devices are saved too, and an empty registry writes empty text rather
                // than "[]".
                System.IO.File.WriteAllText("devices.json", ArrayEx.IsNullOrEmpty(list)?"":JsonConvert.SerializeObject(list));
            }
            catch (Exception ex)
            {
                LogUtil.CatchLog("DeviceBean.setDevicesToFile", ex);
            }
        }

        public static JArray getDeviceList() 
        { 
            var list = GetOnlineDevice();
            if (list != null)
            {
                // Round-trips through JSON text to turn the list into a JArray. The result is null
                // for an empty registry and an empty array when no device is online.
                return JArray.Parse(JsonConvert.SerializeObject(list));
            }
            return null;
        }

        public static string getFirstMa()
        {
            if (MessageUtil.deviceMap != null && MessageUtil.deviceMap.Count > 0)
            {
                // First follows the dictionary's enumeration order. The fallback "0xFFFFFFFF"
                // matches the da value CloudBean writes into its headers.
                if (MessageUtil.deviceMap.First().Value != null)
                {
                    return MessageUtil.deviceMap.First().Value.ma;
                }
            }
            return "0xFFFFFFFF";
        }

        public static string checkOnline(long time)
        {
            string isOnline = "0";
            // With heartTime 100, a current time of 105 gives "1" and 106 gives "0". A heartTime
            // in the future also counts as online, since the difference is negative.
            if (DateTimeOffset.Now.ToUnixTimeSeconds() - time <= 5)
            {
                isOnline = "1";
            }
            return isOnline;
        }
    }
}

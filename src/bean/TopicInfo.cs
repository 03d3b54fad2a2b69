/*
 * Packages outgoing messages as TopicInfo values that hold the topic, the serialized payload, the
 * type and the target device. Replies and server data for a device go to the download topic for
 * its sn as type 2. Device messages to the cloud use the fromDev topic as type 3, and the
 * heartbeat goes to the broadcast topic. Payload JSON comes from CmdBean and is serialized here,
 * with string edits for the menu and heartbeat formats.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using BraneTec.constant;

namespace BraneTec.bean
{
    public class TopicInfo
    {
        public string Topic;//topic
        public string msg;//发送的指令

        /// <summary>
        /// Set only by getDeviceTopicToCloud.
        /// </summary>
        public string logStr;

        /*
         * 0--平台订阅 用于监听 平台下发的topic
         * 1--登录topic 用于注册 用户登录topic
         * 2--下载topic 用于发送 下载类 指令Topic：/misara/download/SN
         * 3--上传topic 用于发送 上传类 指令Topic：/{productKey}/{deviceName}/user/fromDev
         * 
         */
        public int type;

        public DeviceInfo deviceInfo;



        public static TopicInfo getTopicWithRes(JObject jsonObject, DeviceInfo deviceInfo)
        {
            TopicInfo topicInfo = new TopicInfo();
            topicInfo.type = 2;
            topicInfo.Topic = getDownloadTopic(deviceInfo.sn);
            JObject jO = CmdBean.getCmdBeanWithRes("msgbox", deviceInfo.sn, jsonObject);
            topicInfo.msg = JsonConvert.SerializeObject(jO);
            topicInfo.deviceInfo = deviceInfo;
            return topicInfo;
        }

        /// <summary>
        /// Returns null when the built payload has no data, so callers must check the result. menu
        /// and HandRingIdInfo use their own payload builders; any other cmd uses the general one.
        /// </summary>
        public static TopicInfo getTopicWithServerData(string cmd, JObject jsonObject, DeviceInfo deviceInfo)
        {
            TopicInfo topicInfo = new TopicInfo();
            topicInfo.type = 2;
            topicInfo.Topic = getDownloadTopic(deviceInfo.sn);
            JObject jO;
            if (cmd == "menu")
            {
                jO = CmdBean.getCmdBeanWithServerData(cmd, deviceInfo.sn, jsonObject);
                // Stores data as a string with every double quote removed.
                jO["data"] = jO["data"].ToString().Replace("\"", "");
            }
            else if (cmd == "HandRingIdInfo")
            {
                jO = CmdBean.getCmdBeanWithServerDataQH(cmd, deviceInfo.sn, jsonObject);
            }
            else
            {
                jO = CmdBean.getCmdBeanWithServerData(cmd, deviceInfo.sn, jsonObject);
            }

            if(jO["data"] == null)
            {
                return null;
            }else
            {
                topicInfo.msg = JsonConvert.SerializeObject(jO);
                topicInfo.deviceInfo = deviceInfo;
                return topicInfo;
            }
        }

        public static TopicInfo getDeviceTopicToCloud(String msg, DeviceInfo deviceInfo, String logStr)
        {
            TopicInfo topicInfo = new TopicInfo();
            topicInfo.type = 3;
            topicInfo.Topic = getFromDevTopic();
            topicInfo.msg = msg;
            topicInfo.deviceInfo = deviceInfo;

            topicInfo.logStr = logStr;
            return topicInfo;
        }

        public static TopicInfo getTopic(int type, String Topic, String msg, DeviceInfo deviceInfo)
        {
            TopicInfo topicInfo = new TopicInfo();
            topicInfo.type = type;
            topicInfo.Topic = Topic;
            topicInfo.msg = msg;
            topicInfo.deviceInfo = deviceInfo;
            return topicInfo;
        }

        public static TopicInfo getHeartTopicInfo()
        {
            TopicInfo topicInfo = new TopicInfo();
            topicInfo.type = 2;
            topicInfo.Topic = getHeartTopic();
            // Builds local time in yyyy-MM-dd HH:mm:ss form by dropping the Z that the "u" format
            // adds. It then appends the first 12 characters of DeviceSn, DeviceMa and the
            // temperature, joined by '&'. DeviceSn must have at least 12 characters.
            string content = DateTime.Now.ToString("u").Replace("Z", "") + "&" + Constant.DeviceSn.Substring(0, 12) + "&";
            content += Constant.DeviceMa + "&";
            content += Constant.DeviceTemperature;
            JObject jO = CmdBean.getHeartCmdBean(content, "03.08");
            // Strips the quotes around the sn value so it serializes as a bare value. This relies
            // on sn being followed directly by cmd in the output.
            topicInfo.msg = JsonConvert.SerializeObject(jO).Replace("\"sn\":\"", "\"sn\":").Replace("\",\"cmd", ",\"cmd");
            // The heartbeat is a broadcast, so no device is attached.
            topicInfo.deviceInfo = null;
            return topicInfo;
        }

        public static String getFromDevTopic()
        {
            return "/" + Constant.ProductSn + "/" + Constant.DeviceSn + "/user/fromDev";
        }

        public static String getDownloadTopic(String sn)
        {
            return "/misara/download/" + sn;
        }

        public static String getHeartTopic()
        {
            return "/misara/bcast/";
        }

        public static String getToDevTopic()
        {
            return Constant.ProductSn + "/" + Constant.DeviceSn + "/user/toDev";
        }
    }
}

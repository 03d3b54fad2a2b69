/*
 * Relays MQTT traffic between the local device broker and the cloud broker. Device payloads enter
 * through doDeviceMessage or doDeviceHeart, which parse them into a CmdBean and record the sender
 * with DeviceInfo.saveDeviceInfo. Cloud payloads enter through doCloudMessage, which fills in a
 * missing command before DeviceUtil builds a reply. Any reply TopicInfo goes to
 * sendMessageByTopicInfo, which picks the outgoing channel from its type. The two MQTTHelper
 * fields are shared static state and must be set through setDeviceHelper and setCloudHelper before
 * traffic flows, and startSendDeviceTimer adds a periodic heartbeat toward devices.
 */
using Newtonsoft.Json;

using System;
using System.Linq;
using System.Collections.Generic;

using BraneTec.bean;
using BraneTec.constant;

using Newtonsoft.Json.Linq;

using Sunny.UI;
using System.Threading;

namespace BraneTec.utils
{
    public static class MessageUtil
    {
        /// <summary>
        /// Device table keyed by a string that sendMessageByTopicInfo passes to
        /// DeviceInfo.getMaBySn when it fans an update out to every device; this class only reads
        /// it.
        /// </summary>
        public static Dictionary<string, DeviceInfo> deviceMap = new Dictionary<string, DeviceInfo>();

        public static List<TopicInfo> deviceMessages = new List<TopicInfo>();

        /// <summary>
        /// Helper running the local broker; every type 2 reply and every heartbeat is injected
        /// through it.
        /// </summary>
        public static MQTTHelper deviceHelper;

        /// <summary>
        /// Helper holding the cloud client connection; type 3 replies are published through it.
        /// </summary>
        public static MQTTHelper cloudHelper;

        /// <summary>
        /// Keeps the heartbeat timer referenced so it is not garbage collected while the program
        /// runs.
        /// </summary>
        public static System.Threading.Timer timer;

        public static void setDeviceHelper(MQTTHelper dHelper)
        {
            deviceHelper = dHelper;
        }

        public static void setCloudHelper(MQTTHelper cHelper)
        {
            cloudHelper = cHelper;
        }
        public static void doDeviceMessage(string senderId, string topic, string payload)
        {
            // Every device payload is logged before the topic filter below, so topics that are
            // then ignored still show up in the log.
            LogUtil.WriteLog(LogUtil.deviceToType, payload + "\t" + topic);
            try
            {
                // Only upload topics are handled; messages on any other topic are logged and then
                // dropped.
                if (topic.Contains("/misara/upload/"))
                {
                    System.Diagnostics.Debug.WriteLine("doDeviceMessage:" + topic + "   " + payload);
                    // Malformed JSON throws here and ends in the catch below, so nothing is saved
                    // or sent for it.
                    CmdBean cmdBean = JsonConvert.DeserializeObject<CmdBean>(payload);

                    if (cmdBean != null && !string.IsNullOrEmpty(cmdBean.cmd))
                    {
                        // The sender is recorded before the reply is built, because DeviceUtil
                        // needs the returned DeviceInfo to address the reply.
                        DeviceInfo deviceInfo = DeviceInfo.saveDeviceInfo(senderId, topic, cmdBean);

                        TopicInfo topicInfo = DeviceUtil.getTopicMsg(cmdBean, deviceInfo);
                        if (topicInfo != null && !topicInfo.msg.IsNullOrEmpty())
                        {
                            sendMessageByTopicInfo(topicInfo, deviceInfo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed so that a bad payload never escapes into the
                // broker's event handler.
                LogUtil.CatchLog("MessageUtil.doDeviceMessage", e);
            }
        }


        public static void doCloudMessage(string senderId, string topic, string payload)
        {
            // Removes the "/ProductSn/DeviceSn/" part from the logged topic; with ProductSn P1 and
            // DeviceSn D1, the topic "/P1/D1/cmd" is logged as "cmd".
            LogUtil.WriteLog(LogUtil.cloudToType, payload + "\t" + topic.Replace("/" + Constant.ProductSn + "/" + Constant.DeviceSn + "/", ""));
            try
            {
                JObject jo = JsonConvert.DeserializeObject<JObject>(payload);
                if (jo != null && jo["data"] != null)
                {
                    // An empty command is filled from the "fi" field first, then "BD" if the raw
                    // text contains isDisName, then "waitStaff" if it contains waitStaff; if none
                    // of these match, the command stays empty.
                    if (string.IsNullOrEmpty(jo["data"]["command"]?.ToString()))
                    {
                        if (jo["fi"] != null)
                        {
                            jo["data"]["command"] = jo["fi"].ToString();
                        }
                        else
                        {
                            if (payload.Contains("isDisName"))
                            {
                                jo["data"]["command"] = "BD";
                            }else if (payload.Contains("waitStaff"))
                            {
                                jo["data"]["command"] = "waitStaff";
                            }
                        }
                    }
                    // The "da" field picks the device; if it is missing, ToString on null throws
                    // and the message ends in the catch.
                    DeviceInfo deviceInfo = DeviceInfo.getDeviceInfo(jo["da"].ToString());

                    TopicInfo topicInfo = DeviceUtil.getCloudTopicMsg(jo, deviceInfo);
                    if (topicInfo != null && !topicInfo.msg.IsNullOrEmpty())
                    {
                        sendMessageByTopicInfo(topicInfo, deviceInfo);
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.CatchLog("MessageUtil.doCloudMessage", e);
            }
        }

        public static void sendMessageByTopicInfo(TopicInfo topicInfo, DeviceInfo deviceInfo)
        {
            //发送命令到另一个MQTT上
            try
            {
                // Type 2 goes to the local broker and type 3 to the cloud; a missing TopicInfo,
                // type 0 or below, or any other type sends nothing.
                if (topicInfo != null && topicInfo.type > 0)
                {
                    if (topicInfo.type == 2)
                    {


                        // The three updateData broadcast topics get per-device addressing; every
                        // other type 2 topic is injected unchanged.
                        if ((topicInfo.Topic.Contains("misara/bcast/updateData/services") || topicInfo.Topic.Contains("misara/bcast/updateData/goods")) || topicInfo.Topic.Contains("misara/bcast/updateData/free"))
                        {
                            // Low-version setups receive the update on the bare broadcast topic
                            // with no device suffix.
                            if (Constant.isLowVersion())
                            {
                                deviceHelper.SendMessage(topicInfo.Topic, topicInfo.msg);
                            }
                            else
                            {
                                // When the message carries da FFFFFFFF, one copy goes out for each
                                // entry of deviceMap; with two entries, the goods topic is sent
                                // twice, once ending in each entry's ma. Otherwise only the target
                                // device's ma is appended.
                                if (topicInfo.msg.Contains("\"da\":\"FFFFFFFF\"") && deviceMap != null)
                                {
                                    foreach (KeyValuePair<string, DeviceInfo> kv in deviceMap)
                                    {
                                        deviceHelper.SendMessage(topicInfo.Topic + "/" + DeviceInfo.getMaBySn(kv.Key), topicInfo.msg);
                                    }
                                }
                                else
                                {
                                    deviceHelper.SendMessage(topicInfo.Topic + "/" + deviceInfo.ma, topicInfo.msg);
                                }
                            }
                        }
                        else
                        {
                            deviceHelper.SendMessage(topicInfo.Topic, topicInfo.msg);
                        }
                    }
                    else if (topicInfo.type == 3)
                    {
                        // The task is not awaited; publish errors are logged inside
                        // PublishAsync_Client instead of reaching the catch here.
                        cloudHelper.PublishAsync_Client(topicInfo, true);
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.CatchLog("MessageUtil.sendMessageByTopicInfo", e);
            }
        }


        public static void startSendDeviceTimer()
        {
            // The first heartbeat fires after 1000 ms and the next ones every 4000 ms, on thread
            // pool threads.
            timer = new System.Threading.Timer(startSendDeviceMsg, null, 1000, 4000);
        }
        public static void startSendDeviceMsg(object obj)
        {
            try
            {
                // Ticks before the local broker is started, or after it is stopped, send nothing.
                if (deviceHelper != null && deviceHelper.checkStart())
                {
                    TopicInfo topicInfo = TopicInfo.getHeartTopicInfo();
                    deviceHelper.SendMessage(topicInfo.Topic, topicInfo.msg);
                }
            }
            catch (Exception e)
            {
                LogUtil.CatchLog("MessageUtil.startSendDeviceMsg", e);
            }
        }

        public static void doDeviceHeart(string senderId, string topic, string payload)
        {
            try
            {
                // Only payloads containing heartBeat are handled; anything else reaching this
                // method is ignored.
                if (payload.Contains("heartBeat"))
                {
                    CmdBean cmdBean = JsonConvert.DeserializeObject<CmdBean>(payload);
                    JObject jo = CmdBean.getCmdBeanData(cmdBean.data);

                    if (jo != null)
                    {
                        // Lifts the version out of the data JSON into Version so that
                        // saveDeviceInfo can store it.
                        cmdBean.Version = jo["version"]?.ToString();
                    }
                    // Renames every roomNum in the raw data text, so {"roomNum":"101"} becomes
                    // {"Room":"101"}; a value containing that text is renamed as well.
                    cmdBean.data = cmdBean.data?.Replace("roomNum", "Room");

                    if (cmdBean != null && !string.IsNullOrEmpty(cmdBean.cmd))
                    {
                        // Heartbeats only refresh the stored device info and never produce a
                        // reply.
                        DeviceInfo.saveDeviceInfo(senderId, topic, cmdBean);
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.CatchLog("MessageUtil.doDeviceHeart", e);
            }
        }
    }
}

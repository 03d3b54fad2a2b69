/*
 * Translates messages between room devices and a cloud service, in both directions. getTopicMsg
 * takes a device command (a CmdBean whose cmd names the action) and builds a cloud request with
 * CloudBean.getCloudBean from the device's ma and a two-character code. It copies fields from the
 * decoded data into data.zkb_data and wraps the JSON and a log line with
 * TopicInfo.getDeviceTopicToCloud. getCloudTopicMsg reads data.command from a cloud message and
 * either turns it into a device message or, for the UPD_SER, UPD_GOODS and UPD_CALL flows, sends
 * further cloud requests while paging state is kept on the DeviceInfo between replies. Both
 * methods return null when nothing is to be sent or when a step throws, after logging the
 * exception.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static BraneTec.bean.DeviceInfo;
using static BraneTec.constant.Constant;
using BraneTec.bean;

namespace BraneTec.utils
{
    /// <summary>
    /// Holds no per-call state of its own: the one field is a shared log template, and both methods
    /// work only from their arguments and the static helpers they call. The paging flows in
    /// getCloudTopicMsg are the exception, because they keep their state on the DeviceInfo objects
    /// passed in.
    /// </summary>
    public static class DeviceUtil
    {
        /// <summary>
        /// Log template with two slots: {0} receives the device's ma and {1} a short action label
        /// chosen by each case. Each forwarded request gets one log line.
        /// </summary>
        private static String deviceReceiveLog = "{0}发起{1}请求";
        /// <summary>
        /// Maps one device command onto one cloud request. Each handled cmd picks a fixed code
        /// (changeman→DJ, startWork→Q!, checkin→DA and so on) and the version V10, and the cloud's
        /// reply reaches getCloudTopicMsg under that same code. A null result means nothing is
        /// forwarded. That happens for heartBeat, for an unknown cmd, for a case that requires data
        /// whose data decoded to null, and after a caught exception.
        /// </summary>
        public static TopicInfo getTopicMsg(CmdBean cmdBean, DeviceInfo deviceInfo) 
        {
            // Placeholders only: every case that returns assigns cloudBean before serializing it,
            // so these empty objects are never sent.
            JObject cloudBean = new JObject();
            JObject cloudBeanData = new JObject();
            // Starts empty because bannerInfo is the one returning case that never sets a label,
            // so it passes an empty string to getDeviceTopicToCloud instead of null.
            String log = "";
            // Every case reads nested JSON through indexers, casts and int.Parse. A missing
            // intermediate object or an unparsable number therefore throws, and the catch turns
            // the failure into a logged null return instead of an exception for the caller.
            try
            {
                // Matched by exact, case-sensitive string equality, so each label must match the
                // device's spelling exactly: SplitHand starts with a capital S, and hIDCHK and
                // hIDCM mix cases. A cmd with no case leaves the switch and reaches the final
                // return null.
                switch (cmdBean.cmd)
                {
                    case "heartBeat":
                        // Keep-alive messages produce no cloud request at all.
                        return null;
                    // Technician change. This case requires decoded data: if it is null the case
                    // breaks and the method returns null. startWork and many others instead still
                    // send the bare request.
                    case "changeman":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "DJ", "V10");
                        // getCmdBeanData decodes the device's data payload into a JObject. The
                        // null check that follows is the only guard, so individual keys such as s
                        // or d are not checked one by one.
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        if (cloudBeanData != null)
                        {
                            // Each direct write here requires the object from getCloudBean to
                            // already contain data.zkb_data. s becomes staffCode and d becomes
                            // staffCodeTo.
                            cloudBean["data"]["zkb_data"]["staffCode"] = cloudBeanData["s"];
                            cloudBean["data"]["zkb_data"]["staffCodeTo"] = cloudBeanData["d"];
                            // Several commands send the fixed turnsClock value 0,0,0. Only
                            // arrServAsk and arrServ build it from the W, M and N fields of the
                            // data.
                            cloudBean["data"]["zkb_data"]["turnsClock"] = "0,0,0";
                            // The device's id goes to cardNum. Most commands use this mapping; the
                            // exceptions are co for startWork and offWork, handCode for hIDCHK,
                            // and the extra ministerCardNum copy in returnP, return and vipInq.
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            log = String.Format(deviceReceiveLog, deviceInfo.ma, "更换技师");
                            // The serialized JSON, the device and the log line go together to
                            // getDeviceTopicToCloud, which builds the returned TopicInfo.
                            return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                        }
                        break;
                    // Arranged clock-in. The data's type chooses the code: the string 1 gives EG,
                    // and any other value gives EE. For example, type "1" → EG, and type "0" or
                    // "2" → EE. The cloud's reply then arrives under that code, and both are
                    // relayed by getTopicWithRes.
                    case "arrSignIn":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, cloudBeanData["type"].ToString() == "1" ? "EG" : "EE", "V10");
                        if (cloudBeanData != null)
                        {
                            // num is always the literal string 1. g, s and t map to isUpClock, icd
                            // and saleCode, id maps to cardNum and card maps to handNum. Null data
                            // makes the case break and the method return null.
                            cloudBean["data"]["zkb_data"]["num"] = "1";
                            cloudBean["data"]["zkb_data"]["isUpClock"] = cloudBeanData["g"];
                            cloudBean["data"]["zkb_data"]["icd"] = cloudBeanData["s"];
                            cloudBean["data"]["zkb_data"]["saleCode"] = cloudBeanData["t"];
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                            log = String.Format(deviceReceiveLog, deviceInfo.ma, "安排报钟");
                            return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                        }
                        break;
                    // Start-of-shift punch under Q!. The request is sent even when data is null,
                    // and zkb_data then carries only what getCloudBean put there.
                    case "startWork":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "Q!", "V10");
                        if (cloudBeanData != null)
                        {
                            // Here the id goes to co, not cardNum; offWork uses the same key.
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "co", cloudBeanData["id"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "上班打卡");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Merge hand tags under PC: id becomes cardNum and card becomes handNum. The
                    // null check guards only these writes, so the request is still sent without
                    // data.
                    case "mergeHand":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "PC", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "合并手牌");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Split a hand tag under PF: t maps to originalHandNum and f to handNum.
                    // getSplit uses the same log label but a different code (PD) and sends only
                    // card.
                    case "SplitHand":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "PF", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "originalHandNum", cloudBeanData["t"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["f"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "拆分手牌");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Call request under IA. Data is not decoded at all, and the only field added
                    // is the fixed turnsClock.
                    case "callWaiter":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "IA", "V10");
                        cloudBean["data"]["zkb_data"]["turnsClock"] = "0,0,0";
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "呼叫");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Bare DP request. The cloud's DP reply is turned back into a pannelInfo
                    // message for the device in getCloudTopicMsg.
                    case "bannerInfo":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "DP", "V10");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // arrServAsk (AA) and arrServ (AB) build identical bodies and share a log
                    // label; only the code differs. getCloudTopicMsg gives an AA reply extra
                    // handling.
                    case "arrServAsk":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "AA", "V10");
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        if (cloudBeanData != null)
                        {
                            // turnsClock joins W, M and N with commas. A missing token becomes an
                            // empty segment, because null concatenates as an empty string. For
                            // example, W=2, M=1, N=0 gives "2,1,0", and with W absent it gives
                            // ",1,0".
                            cloudBean["data"]["zkb_data"]["turnsClock"] = (cloudBeanData["W"] == null ? null : cloudBeanData["W"].ToString()) + "," + cloudBeanData["M"] + "," + cloudBeanData["N"];
                            cloudBean["data"]["zkb_data"]["icd"] = cloudBeanData["s"];
                            // The same id is written under two keys, id and cardNum. card becomes
                            // handNum.
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "id", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                            // class is parsed as an integer, and only values 1 to 4 add the extra
                            // field; 0, 5 or a negative value skip it. A missing or non-numeric
                            // class throws, so the method then returns null through the catch even
                            // though the other fields were filled.
                            if (int.Parse(cloudBeanData["class"].ToString()) > 0 && int.Parse(cloudBeanData["class"].ToString()) < 5)
                            {
                                // The key name comes from DictUtil.getOrderByDeviceClockStatus
                                // using class and appo, and that key receives t. appo is read only
                                // in this branch, so it matters only when class is between 1 and
                                // 4.
                                cloudBean["data"]["zkb_data"][DictUtil.getOrderByDeviceClockStatus(int.Parse(cloudBeanData["class"].ToString()), cloudBeanData["appo"].ToString())] = cloudBeanData["t"];
                            }
                            log = String.Format(deviceReceiveLog, deviceInfo.ma, "调派");
                            return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                        }
                        break;
                    // Acknowledge a call: a bare IC request. The reply goes to the device as
                    // freeServedPut, carrying the cloud's service data.
                    case "freeServedGet":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "IC", "V10");
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "确认呼叫");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Same fields and the same class rule as arrServAsk, under code AB. The
                    // cloud's AB reply is relayed through getTopicWithRes without the AA special
                    // handling.
                    case "arrServ":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "AB", "V10");
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        if (cloudBeanData != null)
                        {
                            cloudBean["data"]["zkb_data"]["turnsClock"] = (cloudBeanData["W"] == null ? null : cloudBeanData["W"].ToString()) + "," + cloudBeanData["M"] + "," + cloudBeanData["N"];
                            cloudBean["data"]["zkb_data"]["icd"] = cloudBeanData["s"];
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "id", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                            if (int.Parse(cloudBeanData["class"].ToString()) > 0 && int.Parse(cloudBeanData["class"].ToString()) < 5)
                            {
                                cloudBean["data"]["zkb_data"][DictUtil.getOrderByDeviceClockStatus(int.Parse(cloudBeanData["class"].ToString()), cloudBeanData["appo"].ToString())] = cloudBeanData["t"];
                            }
                            log = String.Format(deviceReceiveLog, deviceInfo.ma, "调派");
                            return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                        }
                        break;
                    // Handle a call under ID. f goes to No through a direct write, while freeWait
                    // writes the same key through setKeyValue. Null data makes the method return
                    // null.
                    case "freeServed":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "ID", "V10");
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        if (cloudBeanData != null)
                        {
                            cloudBean["data"]["zkb_data"]["No"] = cloudBeanData["f"];
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            log = String.Format(deviceReceiveLog, deviceInfo.ma, "处理呼叫");
                            return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                        }
                        break;
                    // Change item under C!. turnsClock is set before the null check, so even a
                    // request without data carries it. c becomes itemCode here, whereas arrInq
                    // takes itemCode from s.
                    case "changeServ":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "C!", "V10");
                        cloudBean["data"]["zkb_data"]["turnsClock"] = "0,0,0";
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "itemCode", cloudBeanData["c"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "更换项目");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Unbind room card under RU. card goes to inCode rather than handNum, and
                    // bindCard uses the same mapping under RB. The replies to RU, RB and CL all go
                    // back to the device as roomCardInfo.
                    case "unBindCard":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "RU", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "inCode", cloudBeanData["card"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "解绑房卡");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Open a room under DA, sending id and card. The request is still sent when
                    // data is null.
                    case "checkin":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "DA", "V10");
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "开房");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Room card list request under CL with no fields. Its reply reaches the device
                    // as roomCardInfo, like the replies to RB and RU.
                    case "cardGet":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "CL", "V10");
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "房卡管理");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // End-of-shift punch under T!, mirroring startWork with id in co.
                    case "offWork":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "T!", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "co", cloudBeanData["id"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "下班打卡");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Technician return under AF. The same id is copied into both cardNum and
                    // ministerCardNum, as return and vipInq also do.
                    case "returnP":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "AF", "V10");
                        cloudBean["data"]["zkb_data"]["turnsClock"] = "0,0,0";
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "ministerCardNum", cloudBeanData["id"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "技师退钟");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Technician lookup under AG: s goes to staffCode and id to cardNum. Both
                    // writes are skipped when data is null, but the request is still sent.
                    case "inqWork":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "AG", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "staffCode", cloudBeanData["s"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "技师查询");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Hand tag out (HO) sends the same two fields as handIn (HI): id and card.
                    case "handOut":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "HO", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "手牌出房");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Clock-off under H!. Only the id is sent, and the request goes out even
                    // without data.
                    case "signOut":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "H!", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "下钟");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Clock-in under F!. c, not s, becomes icd here, while arrSignIn and more take
                    // icd from s. This case needs data; otherwise it breaks and returns null.
                    case "signIn":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "F!", "V10");
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        if (cloudBeanData != null)
                        {
                            cloudBean["data"]["zkb_data"]["icd"] = cloudBeanData["c"];
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                            log = String.Format(deviceReceiveLog, deviceInfo.ma, "报钟");
                            return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                        }
                        break;
                    // Manager return under AE. It needs data, sets staffCode from s and, like
                    // returnP, copies id into ministerCardNum.
                    case "return":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "AE", "V10");
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        if (cloudBeanData != null)
                        {
                            cloudBean["data"]["zkb_data"]["staffCode"] = cloudBeanData["s"];
                            cloudBean["data"]["zkb_data"]["turnsClock"] = "0,0,0";
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "ministerCardNum", cloudBeanData["id"]);
                            log = String.Format(deviceReceiveLog, deviceInfo.ma, "部长退钟");
                            return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                        }
                        break;
                    // Hand tag lookup under QH. The id is sent as handCode, the only case that
                    // uses that key, and the reply reaches the device as HandRingIdInfo.
                    case "hIDCHK":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "QH", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handCode", cloudBeanData["id"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "手牌查询");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    case "handIn":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "HI", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "手牌进房");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Member lookup under L!. s goes to dt, and the reply reaches the device as
                    // VIPInfo.
                    case "vipInq":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "L!", "V10");
                        if (cloudBeanData != null)
                        {
                            cloudBean["data"]["zkb_data"]["dt"] = cloudBeanData["s"];
                            cloudBean["data"]["zkb_data"]["turnsClock"] = "0,0,0";
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "ministerCardNum", cloudBeanData["id"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "会员查询");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Early clock-off under DF. s becomes staffCode, together with the fixed
                    // turnsClock.
                    case "offNow":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "DF", "V10");
                        if (cloudBeanData != null)
                        {
                            cloudBean["data"]["zkb_data"]["staffCode"] = cloudBeanData["s"];
                            cloudBean["data"]["zkb_data"]["turnsClock"] = "0,0,0";
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "提前下钟");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Arrangement lookup under CX. s becomes itemCode and t becomes num.
                    case "arrInq":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "CX", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "itemCode", cloudBeanData["s"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "num", cloudBeanData["t"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "安排查询");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Buffet swipe under PG. Only card is sent, as handNum; id is not copied.
                    case "buffet":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "PG", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "刷自助餐");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Add clock under G!. s becomes icd and c becomes clockNum. The case needs
                    // data, or the method returns null.
                    case "more":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "G!", "V10");
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        if (cloudBeanData != null)
                        {
                            cloudBean["data"]["zkb_data"]["icd"] = cloudBeanData["s"];
                            cloudBean["data"]["zkb_data"]["clockNum"] = cloudBeanData["c"];
                            cloudBean["data"]["zkb_data"]["turnsClock"] = "0,0,0";
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            log = String.Format(deviceReceiveLog, deviceInfo.ma, "加钟");
                            return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                        }
                        break;
                    // Menu sync under CS. isC becomes isClockRoom, and the reply goes to the
                    // device as menu.
                    case "menu":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "CS", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "isClockRoom", cloudBeanData["isC"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "同步菜单");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Add goods under B!. g becomes goodsCode and c becomes number. Null data
                    // makes the method return null.
                    case "goods":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "B!", "V10");
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        if (cloudBeanData != null)
                        {
                            cloudBean["data"]["zkb_data"]["goodsCode"] = cloudBeanData["g"];
                            cloudBean["data"]["zkb_data"]["number"] = cloudBeanData["c"];
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                            log = String.Format(deviceReceiveLog, deviceInfo.ma, "新增商品");
                            return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                        }
                        break;
                    // Room cleaning under J!. It sends only the id and still requires data.
                    case "clean":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "J!", "V10");
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            log = String.Format(deviceReceiveLog, deviceInfo.ma, "清洁房间");
                            return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                        }
                        break;
                    // Whole-room change under DB. s becomes nc, and the case requires data.
                    case "zkbCR":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "DB", "V10");
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        if (cloudBeanData != null)
                        {
                            cloudBean["data"]["zkb_data"]["nc"] = cloudBeanData["s"];
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            log = String.Format(deviceReceiveLog, deviceInfo.ma, "整体换房");
                            return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                        }
                        break;
                    // Hand tag room change under DC, with id and card.
                    case "hIDCM":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "DC", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "手牌换房");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Service call under IB. f becomes sname, and c becomes number, the same
                    // c-to-number mapping that goods uses. The case requires data.
                    case "freeServ":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "IB", "V10");
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        if (cloudBeanData != null)
                        {
                            cloudBean["data"]["zkb_data"]["sname"] = cloudBeanData["f"];
                            cloudBean["data"]["zkb_data"]["number"] = cloudBeanData["c"];
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            log = String.Format(deviceReceiveLog, deviceInfo.ma, "呼叫服务");
                            return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                        }
                        break;
                    // Wait under CW. f goes to No through setKeyValue.
                    case "freeWait":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "CW", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "No", cloudBeanData["f"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "等待");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // The data is decoded but none of it is copied. The UC request carries only
                    // what getCloudBean sets, and the reply returns to the device as roominfo.
                    case "roomInfo":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "UC", "V10");
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "房间信息");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Card dealing under GH, with id and card.
                    case "sendCard":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "GH", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "发牌功能");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Shares the split log label with SplitHand but asks under PD and sends only
                    // card. The reply returns to the device as PutSplit.
                    case "getSplit":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "PD", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "拆分手牌");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    case "bindCard":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "RB", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "inCode", cloudBeanData["card"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "绑定房卡");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Hand tag group list under GL with no fields. The reply reaches the device as
                    // HandGroup.
                    case "getHandGroup":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "GL", "V10");
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "手牌组管理");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Hand tags of one group under P!. f becomes GroupNo, and the reply reaches
                    // the device as HandGroupHand.
                    case "getGroupHand":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "P!", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "GroupNo", cloudBeanData["f"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "手牌组管理");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Adding (DD) and removing (PB) hand tags send the same three fields: f as
                    // GroupNo, id and card. Only the code and the log label differ.
                    case "groupAddHand":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "DD", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "GroupNo", cloudBeanData["f"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "添加手牌");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    case "groupDecHand":
                        cloudBeanData = CmdBean.getCmdBeanData(cmdBean.data);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "PB", "V10");
                        if (cloudBeanData != null)
                        {
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "GroupNo", cloudBeanData["f"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "cardNum", cloudBeanData["id"]);
                            JObjectUtil.setKeyValue((JObject)cloudBean["data"]["zkb_data"], "handNum", cloudBeanData["card"]);
                        }
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "移除手牌");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                    // Room state request under IS. Its reply is rebuilt as a standbyInfo device
                    // message by getCmdBeanWithServerData.
                    case "standbyInfo":
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "IS", "V10");
                        log = String.Format(deviceReceiveLog, deviceInfo.ma, "房态");
                        return TopicInfo.getDeviceTopicToCloud(JsonConvert.SerializeObject(cloudBean), deviceInfo, log);
                }
            }
            catch (Exception e)
            {
                // Logs under the method's name and then falls through to the null return. The
                // caller gets the same null as for a command that needs no message.
                LogUtil.CatchLog("DeviceUtil.getTopicMsg", e);
            }
            // Reached by unknown commands, by break cases whose data was null, and after a caught
            // exception.
            return null;
        }
        
        /// <summary>
        /// Turns one cloud message into the next message to send, chosen by data.command. Most
        /// reply codes go back to the device through TopicInfo.getTopicWithRes. Codes that carry
        /// lists go through getTopicWithServerData with a device-side name. A few are rebuilt here
        /// as raw device JSON, and the UPD_SER, UPD_GOODS and UPD_CALL flows answer the cloud with
        /// further page requests until their list is complete.
        /// </summary>
        public static TopicInfo getCloudTopicMsg(JObject jsonObject, DeviceInfo deviceInfo)
        {
            // Placeholder only: each case that serializes cloudBean assigns it first.
            JObject cloudBean = new JObject();
            try
            {
                // data.command must be present. A missing data object or command throws, and the
                // method returns null through the catch.
                switch (jsonObject["data"]["command"].ToString())
                {
                    case "IA":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "DP":
                        // The pannelInfo message is built for the device's sn. The ?. check also
                        // covers a null bean, and only a bean with data is sent on the device's
                        // download topic.
                        cloudBean = CmdBean.getCmdBeanByDP("pannelInfo", deviceInfo.sn, jsonObject);
                        if (cloudBean?["data"] != null) {
                            return TopicInfo.getTopic(2, TopicInfo.getDownloadTopic(deviceInfo.sn), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                        }
                        return null;
                    case "IS":
                        // Sent unconditionally, unlike DP, vv and waitStaff, which first check
                        // that the built bean has data.
                        cloudBean = CmdBean.getCmdBeanWithServerData("standbyInfo", deviceInfo.sn, jsonObject);
                        return TopicInfo.getTopic(2, TopicInfo.getDownloadTopic(deviceInfo.sn), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                    case "vv":
                        // Needs getCmdBeanByvv to return a bean; only one that has data is sent
                        // on.
                        cloudBean = CmdBean.getCmdBeanByvv(deviceInfo.sn, jsonObject);
                        if (cloudBean["data"] != null)
                        {
                            return TopicInfo.getTopic(2, TopicInfo.getDownloadTopic(deviceInfo.sn), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                        }
                        return null;
                    case "TX":
                        // The device message is built from the TX code and the sn alone; nothing
                        // from the cloud message is passed on.
                        cloudBean = CmdBean.getCmdBean("TX", deviceInfo.sn);
                        return TopicInfo.getTopic(2, TopicInfo.getDownloadTopic(deviceInfo.sn), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                    // DA, AB and the other codes below that call getTopicWithRes are relayed the
                    // same way. Each matches a code that getTopicMsg sends, and a code with no
                    // case here leaves the switch and returns null, so a new device command gets
                    // no reply path until its code is added here too.
                    case "DA":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "AB":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "AA":
                        // The whole reply is serialized and searched for a fixed phrase. Without
                        // the phrase, the reply is relayed unchanged, just like AB.
                        string jToString = JsonConvert.SerializeObject(jsonObject);
                        if (jToString.Contains("已被客户预约"))
                        {
                            TopicInfo topicInfo = TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                            // Replace works on the serialized text of msg: &2&1&10 becomes
                            // &1&2&30, and "res":1 becomes "res":2. This depends on
                            // getTopicWithRes writing exactly those substrings; if the text
                            // differs, nothing is replaced and the original result is sent.
                            topicInfo.msg = topicInfo.msg.Replace("&2&1&10", "&1&2&30").Replace("\"res\":1", "\"res\":2");
                            return topicInfo;
                        }
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "F!":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "G!":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "DJ":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "B!":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "IB":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "ID":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "IC":
                        // Call-acknowledge replies reach the device as freeServedPut, carrying the
                        // server data rather than only a result.
                        return TopicInfo.getTopicWithServerData("freeServedPut", jsonObject, deviceInfo);
                    case "H!":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "C!":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "J!":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "DB":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "AE":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "EE":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "EG":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "UC":
                        // Room information comes back as roominfo, hand tag lookups as
                        // HandRingIdInfo and member lookups as VIPInfo, each carrying the cloud's
                        // service data.
                        return TopicInfo.getTopicWithServerData("roominfo", jsonObject, deviceInfo);
                    case "CW":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "QH":
                        return TopicInfo.getTopicWithServerData("HandRingIdInfo", jsonObject, deviceInfo);
                    case "L!":
                        return TopicInfo.getTopicWithServerData("VIPInfo", jsonObject, deviceInfo);
                    case "DC":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "DF":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "Q!":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "T!":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "AF":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "AG":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "HI":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "HO":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "CX":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "CL":
                        // CL, RB and RU all return as roomCardInfo, so the card list, bind and
                        // unbind share one device message.
                        return TopicInfo.getTopicWithServerData("roomCardInfo", jsonObject, deviceInfo);
                    case "RB":
                        return TopicInfo.getTopicWithServerData("roomCardInfo", jsonObject, deviceInfo);
                    case "RU":
                        return TopicInfo.getTopicWithServerData("roomCardInfo", jsonObject, deviceInfo);
                    case "GH":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "GL":
                        // Group list and group members come back as HandGroup and HandGroupHand.
                        return TopicInfo.getTopicWithServerData("HandGroup", jsonObject, deviceInfo);
                    case "P!":
                        return TopicInfo.getTopicWithServerData("HandGroupHand", jsonObject, deviceInfo);
                    case "PB":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "DD":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "CS":
                        // The CS reply is passed to the device as menu. This is separate from TM,
                        // which broadcasts a built MenuBean.
                        return TopicInfo.getTopicWithServerData("menu", jsonObject, deviceInfo);
                    case "PG":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "PC":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "PD":
                        return TopicInfo.getTopicWithServerData("PutSplit", jsonObject, deviceInfo);
                    case "PF":
                        return TopicInfo.getTopicWithRes(jsonObject, deviceInfo);
                    case "KK":
                        // Needs data.service_data.data. The device message is assembled as a
                        // string with sn 111 and cmd Ctrlinfo around the serialized inner data.
                        // Without that path the case breaks and returns null.
                        if (jsonObject["data"] != null && jsonObject["data"]["service_data"] != null && jsonObject["data"]["service_data"]["data"] != null)
                        {
                            String cmdBeanKK = "{\"sn\":111,\"cmd\":\"Ctrlinfo\",\"data\":" + JsonConvert.SerializeObject(jsonObject["data"]["service_data"]["data"]) + "}";
                            return TopicInfo.getTopic(2, TopicInfo.getDownloadTopic(deviceInfo.sn), cmdBeanKK, deviceInfo);
                        }
                        break;
                    case "BD":
                        if (jsonObject["data"] != null && jsonObject["data"]["service_data"] != null)
                        {
                            // Builds a settings message with sn 0 whose data string is s: followed
                            // by roomCode, roomName and isDisName separated by semicolons. A
                            // missing value becomes an empty segment. For example, roomCode 101,
                            // no roomName and isDisName 1 give s:101;;1.
                            String cmdBeanBD = "{\"sn\":0,\"cmd\":\"settings\",\"data\":\"" + "s:" + jsonObject["data"]["service_data"]["roomCode"]?.ToString() + ";" +
                                jsonObject["data"]["service_data"]["roomName"]?.ToString() + ";" + jsonObject["data"]["service_data"]["isDisName"]?.ToString() + "\"}";
                            return TopicInfo.getTopic(2, TopicInfo.getDownloadTopic(deviceInfo.sn), cmdBeanBD, deviceInfo);
                        }
                        break;
                    case "UPD_SER":
                        // The literal "FFFFFFFF" in da makes the refresh use the device returned
                        // by DeviceBean.getFirstMa(), not the caller's device. The paging state
                        // then lives on that device's DeviceInfo. Any other da value keeps the
                        // caller's device.
                        if (jsonObject["da"].ToString() == "FFFFFFFF")
                        {
                            deviceInfo = DeviceInfo.getDeviceInfo(DeviceBean.getFirstMa());
                        }
                        // A fresh ServiceItemBean drops any earlier paging state for this device.
                        // da is stored on it, and this bean is what the AZ step finally
                        // serializes.
                        deviceInfo.serviceItemBean = new ServiceItemBean();
                        deviceInfo.serviceItemBean.da = jsonObject["da"].ToString();
                        // Starts the chain: UPD_SER sends an A! request, the A! reply leads to an
                        // AZ request, and each AZ reply leads to another AZ request until getIcd
                        // returns empty. Requests go to getFromDevTopic with first argument 3, in
                        // the same CloudBean shape that getTopicMsg builds.
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "A!", "V10");
                        cloudBean["data"]["zkb_data"]["page"] = 1;
                        return TopicInfo.getTopic(3, TopicInfo.getFromDevTopic(), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                    case "A!":
                        // The A! reply's list is passed to GetServiceItemBeanByOrder as its first
                        // list, and getIcd on the result gives the icd for the first AZ request.
                        // This step and AZ read deviceInfo.serviceItemBean, so they rely on
                        // receiving the DeviceInfo that UPD_SER filled.
                        deviceInfo.serviceItemBean = ServiceItemBean.GetServiceItemBeanByOrder(deviceInfo.serviceItemBean, (JArray)jsonObject["data"]["service_data"]["data"]["list"], null, null);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "AZ", "V10");
                        cloudBean["data"]["zkb_data"]["page"] = 1;
                        cloudBean["data"]["zkb_data"]["icd"] = ServiceItemBean.getIcd(deviceInfo.serviceItemBean);
                        return TopicInfo.getTopic(3, TopicInfo.getFromDevTopic(), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                    case "AZ":
                        // Each AZ reply passes its list and its zkb_data as the second list and
                        // the extra object. The bean that comes back replaces the stored one.
                        deviceInfo.serviceItemBean = ServiceItemBean.GetServiceItemBeanByOrder(deviceInfo.serviceItemBean, null, (JArray)jsonObject["data"]["service_data"]["data"]["list"], (JObject)jsonObject["data"]["zkb_data"]);
                        String icdAZ = ServiceItemBean.getIcd(deviceInfo.serviceItemBean);
                        // An empty or null icd ends the loop: the whole bean is serialized and
                        // sent with first argument 2 on a fixed services broadcast topic.
                        // Otherwise the AZ request is repeated with the new icd, always at page 1.
                        if (String.IsNullOrEmpty(icdAZ))
                        {
                            return TopicInfo.getTopic(2, "/misara/bcast/updateData/services", JsonConvert.SerializeObject(deviceInfo.serviceItemBean), deviceInfo);
                        }
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "AZ", "V10");
                        cloudBean["data"]["zkb_data"]["page"] = 1;
                        cloudBean["data"]["zkb_data"]["icd"] = icdAZ;
                        return TopicInfo.getTopic(3, TopicInfo.getFromDevTopic(), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                    case "UPD_GOODS":
                        // Same start rule as UPD_SER, but the state lives on serviceGoodsBean and
                        // the chain is a BG request followed by repeated BA requests.
                        if (jsonObject["da"].ToString() == "FFFFFFFF")
                        {
                            deviceInfo = DeviceInfo.getDeviceInfo(DeviceBean.getFirstMa());
                        }
                        deviceInfo.serviceGoodsBean = new ServiceGoodsBean();
                        deviceInfo.serviceGoodsBean.da = jsonObject["da"].ToString();
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "BG", "V10");
                        cloudBean["data"]["zkb_data"]["page"] = 1;
                        return TopicInfo.getTopic(3, TopicInfo.getFromDevTopic(), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                    case "BG":
                        // The BG reply seeds the goods bean with its list and gives the icd for
                        // the first BA request.
                        deviceInfo.serviceGoodsBean = ServiceGoodsBean.GetServiceGoodsBeanByOrder(deviceInfo.serviceGoodsBean, (JArray)jsonObject["data"]["service_data"]["data"]["list"], null, null);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "BA", "V10");
                        cloudBean["data"]["zkb_data"]["page"] = 1;
                        cloudBean["data"]["zkb_data"]["icd"] = ServiceGoodsBean.getIcd(deviceInfo.serviceGoodsBean);
                        return TopicInfo.getTopic(3, TopicInfo.getFromDevTopic(), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                    case "BA":
                        // Each BA reply merges its list and zkb_data into the stored goods bean,
                        // just as AZ does for service items.
                        deviceInfo.serviceGoodsBean = ServiceGoodsBean.GetServiceGoodsBeanByOrder(deviceInfo.serviceGoodsBean, null, (JArray)jsonObject["data"]["service_data"]["data"]["list"], (JObject)jsonObject["data"]["zkb_data"]);
                        String icdBA = ServiceGoodsBean.getIcd(deviceInfo.serviceGoodsBean);
                        // An empty icd ends the goods loop and broadcasts the bean on the fixed
                        // goods topic. Otherwise BA is requested again with the new icd at page 1.
                        if (String.IsNullOrEmpty(icdBA))
                        {
                            return TopicInfo.getTopic(2, "/misara/bcast/updateData/goods", JsonConvert.SerializeObject(deviceInfo.serviceGoodsBean), deviceInfo);
                        }
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "BA", "V10");
                        cloudBean["data"]["zkb_data"]["page"] = 1;
                        cloudBean["data"]["zkb_data"]["icd"] = icdBA;
                        return TopicInfo.getTopic(3, TopicInfo.getFromDevTopic(), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                    case "UPD_CALL":
                        // Same start rule again, this time for serviceCallsBean, with the chain
                        // being an IF request followed by repeated I! requests.
                        if (jsonObject["da"].ToString() == "FFFFFFFF")
                        {
                            deviceInfo = DeviceInfo.getDeviceInfo(DeviceBean.getFirstMa());
                        }
                        deviceInfo.serviceCallsBean = new ServiceCallBean();
                        deviceInfo.serviceCallsBean.da = jsonObject["da"].ToString();
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "IF", "V10");
                        cloudBean["data"]["zkb_data"]["page"] = 1;
                        return TopicInfo.getTopic(3, TopicInfo.getFromDevTopic(), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                    case "IF":
                        // The IF reply seeds the call bean and gives the icd for the first I!
                        // request.
                        deviceInfo.serviceCallsBean = ServiceCallBean.GetServiceCallBeanByOrder(deviceInfo.serviceCallsBean, (JArray)jsonObject["data"]["service_data"]["data"]["list"], null, null);
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "I!", "V10");
                        cloudBean["data"]["zkb_data"]["page"] = 1;
                        cloudBean["data"]["zkb_data"]["icd"] = ServiceCallBean.getIcd(deviceInfo.serviceCallsBean);
                        return TopicInfo.getTopic(3, TopicInfo.getFromDevTopic(), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                    case "I!":
                        deviceInfo.serviceCallsBean = ServiceCallBean.GetServiceCallBeanByOrder(deviceInfo.serviceCallsBean, null, (JArray)jsonObject["data"]["service_data"]["data"]["list"], (JObject)jsonObject["data"]["zkb_data"]);
                        String icdI = ServiceCallBean.getIcd(deviceInfo.serviceCallsBean);
                        // An empty icd ends the call loop and broadcasts the bean on the fixed
                        // free-service topic. Otherwise I! is requested again with the new icd.
                        if (String.IsNullOrEmpty(icdI))
                        {
                            return TopicInfo.getTopic(2, "/misara/bcast/updateData/free", JsonConvert.SerializeObject(deviceInfo.serviceCallsBean), deviceInfo);
                        }
                        cloudBean = CloudBean.getCloudBean(deviceInfo.ma, "I!", "V10");
                        cloudBean["data"]["zkb_data"]["page"] = 1;
                        cloudBean["data"]["zkb_data"]["icd"] = icdI;
                        return TopicInfo.getTopic(3, TopicInfo.getFromDevTopic(), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                    case "TM":
                        // The menu arrives as an array directly in service_data and is cast to
                        // JArray. GetMenuBeanByOrder turns it into the bean broadcast on the fixed
                        // menu topic. Without service_data the case breaks and returns null.
                        if (jsonObject["data"] != null && jsonObject["data"]["service_data"] != null)
                        {
                            return TopicInfo.getTopic(2, "/misara/bcast/updateData/menu", JsonConvert.SerializeObject(MenuBean.GetMenuBeanByOrder((JArray)jsonObject["data"]["service_data"])), deviceInfo);
                        }
                        break;
                    case "IP":
                        // Status report. The bean is created with 0xFFFFFFFF, and then ma, sa and
                        // data.mac are all set to DeviceBean.getFirstMa(), so the report names the
                        // first device rather than the one passed in.
                        cloudBean = CloudBean.getCloudBean("0xFFFFFFFF", "IP", "V10");
                        cloudBean["ma"] = DeviceBean.getFirstMa();
                        cloudBean["sa"] = DeviceBean.getFirstMa();
                        cloudBean["data"]["mac"] = DeviceBean.getFirstMa();
                        // devStatus holds serv, the DeviceVersion constant, and dev, the device
                        // list from DeviceBean.
                        JObject deviceVersion = new JObject();
                        deviceVersion["serv"] = DeviceVersion;
                        JObjectUtil.setKeyValue(deviceVersion, "dev", DeviceBean.getDeviceList());
                        cloudBean["data"]["zkb_data"]["devStatus"] = deviceVersion;
                        // Although a cloud message triggers it, the report goes back to the cloud
                        // on getFromDevTopic with first argument 3.
                        return TopicInfo.getTopic(3, TopicInfo.getFromDevTopic(), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                    case "waitStaff":
                        // Built for the device's sn. It is sent only when the bean has data;
                        // otherwise null is returned.
                        cloudBean = CmdBean.getCmdBeanByWaitStaff(deviceInfo.sn, jsonObject);
                        if (cloudBean["data"] != null)
                        {
                            return TopicInfo.getTopic(2, TopicInfo.getDownloadTopic(deviceInfo.sn), JsonConvert.SerializeObject(cloudBean), deviceInfo);
                        }
                        return null;
                }
            }
            catch (Exception e)
            {
                // Logs under this method's name, and the caller receives null.
                LogUtil.CatchLog("DeviceUtil.getCloudTopicMsg", e);
            }
            // Reached for unknown codes, for KK, BD and TM when their data is missing, and after a
            // caught exception.
            return null;
        }
    }
}

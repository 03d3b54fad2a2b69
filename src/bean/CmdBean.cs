/*
 * Turns cloud replies and local events into flat command objects with sn, cmd and optional data,
 * res and key fields for the device named by sn. Most builders first call getErrorRes, which reads
 * the reply's error shape through getErrorInfo. Any result other than 1 replaces the bean with a
 * "msgbox" bean whose data is the status text from checkError. Successful replies are then
 * reshaped per command: voice lines, sign settings, or the cloud's service_data re-serialized as a
 * string. The static hfn counter is advanced by both getHfn and getHfnStr, so heartbeats and
 * CloudBean envelopes draw from the same sequence.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sunny.UI;
using System;
using System.Linq;
using BraneTec.constant;
using BraneTec.utils;

namespace BraneTec.bean
{
    public class CmdBean
    {
        /// <summary>
        /// Each getHfn or getHfnStr call moves this forward through DeviceInfo.addFn before reading
        /// it, so the first value handed out is whatever addFn returns for 1.
        /// </summary>
        public static int hfn = 1;

        public int sn;//发送时，123循环取值（可出现跳号现象）
        public string cmd;
        public string data;
        public string Version;//版本号 根据这个版本号更新
        public int res;
        public long key;

        //初始化心跳数据
        public static JObject getHeartCmdBean(string data, string ver)
        {
            JObject Bean = new JObject();
            // The heartbeat sn is the next counter value padded to three digits, so a counter of 7
            // is sent as "007".
            Bean["sn"] = getHfnStr();
            Bean["cmd"] = "heart";
            Bean["data"] = data;
            Bean["Version"] = ver;

            return Bean;
        }

        //处理分发过来的数据
        public static JObject getCmdBean(string cmd, string sn)
        {
            JObject Bean = new JObject();
            // Reply beans take their sn from DeviceInfo.getFnBySn(sn), not from the shared hfn
            // counter.
            Bean["sn"] = DeviceInfo.getFnBySn(sn);
            Bean["cmd"] = cmd;

            return Bean;
        }

        //处理分发过来的数据带返回(成功失败情况)
        public static JObject getCmdBeanWithRes(string cmd, string sn, JObject jsonObject)
        {
            JObject Bean = new JObject();
            Bean["sn"] = DeviceInfo.getFnBySn(sn);
            Bean["cmd"] = cmd;
            // data and res come from the same reply, so a failed reply yields res 0 or -1 with
            // text starting "处理失败". key stamps the Unix seconds at creation.
            Bean["data"] = checkError(jsonObject);
            Bean["res"] = getErrorRes(jsonObject);
            Bean["key"] = DateTimeOffset.Now.ToUnixTimeSeconds();

            return Bean;
        }

        //处理分发过来的数据带返回(成功失败情况)
        public static JObject getCmdBeanByvv(string sn, JObject jsonObject)
        {
            JObject Bean = new JObject();
            Bean["sn"] = DeviceInfo.getFnBySn(sn);
            Bean["cmd"] = "voice";
            // Any code but 1 replaces the voice bean with a msgbox bean. That covers an error, an
            // unknown shape, and code 2, the success that mentions waiting.
            if (getErrorRes(jsonObject) != 1)
            {
                Bean = getCmdBeanWithRes("msgbox", sn, jsonObject);
            }
            else
            {
                if (jsonObject["data"]["service_data"] != null && jsonObject["data"]["service_data"]["data"] != null)
                {
                    // Once service_data.data exists it must carry type. Each known type maps to a
                    // space-separated voice line, and an unknown type leaves data unset while key
                    // is still stamped.
                    var type = jsonObject["data"]["service_data"]["data"]["type"].ToString();
                    if (type == "urgeRoom")
                    {
                        Bean["data"] = "urgeRoom";
                    }
                    else if (type == "urgeClock" || type == "downcount")
                    {
                        // time is divided by 60 with integer division, so staffCode 12 with time
                        // 150 gives "remain 12 2"; time must parse as an int or int.Parse throws.
                        Bean["data"] = "remain " + jsonObject["data"]["service_data"]["data"]["staffCode"].ToString() + " " + (int.Parse(jsonObject["data"]["service_data"]["data"]["time"].ToString()) / 60).ToString();
                    }
                    else if (type == "finish")
                    {
                        Bean["data"] = "over " + jsonObject["data"]["service_data"]["data"]["staffCode"].ToString();
                    }
                    else if (type == "comeToCR")
                    {
                        Bean["data"] = type + " " + jsonObject["data"]["service_data"]["data"]["staffCode"].ToString();
                    }
                }
                Bean["key"] = DateTimeOffset.Now.ToUnixTimeSeconds();
            }
            return Bean;
        }

        //处理分发过来的数据带返回(成功失败情况)
        public static JObject getCmdBeanByWaitStaff(string sn, JObject jsonObject)
        {
            JObject Bean = new JObject();
            Bean["sn"] = DeviceInfo.getFnBySn(sn);
            Bean["cmd"] = "voice";
            // This builder skips the error check; without service_data.waitStaff the bean carries
            // only sn, cmd and key.
            if (jsonObject["data"]["service_data"] != null && jsonObject["data"]["service_data"]["waitStaff"] != null)
            {
                Bean["data"] = "msg " + jsonObject["data"]["service_data"]["waitStaff"].ToString();
            }
            Bean["key"] = DateTimeOffset.Now.ToUnixTimeSeconds();

            return Bean;
        }

        //处理灯牌数据
        public static JObject getCmdBeanByDP(string cmd, string sn, JObject jsonObject)
        {
            JObject Bean = new JObject();
            Bean["sn"] = DeviceInfo.getFnBySn(sn);
            Bean["cmd"] = cmd;
            // For replies whose data.command is "DP", getErrorInfo reports 1 without reading any
            // error fields, so those always reach the sign branch below.
            if (getErrorRes(jsonObject) != 1)
            {
                Bean = getCmdBeanWithRes("msgbox", sn, jsonObject);
            }
            else
            {
                if (jsonObject["data"]["service_data"] != null)
                {
                    JObject data = new JObject();
                    // Sign settings arrive in one of two shapes: flat in service_data, or nested
                    // one level down in service_data.data. Where isTwinkle sits decides which
                    // shape is read.
                    if (jsonObject["data"]["service_data"]["isTwinkle"] != null)
                    {
                        if (jsonObject["data"]["service_data"]["type"] != null)
                        {
                            data["roomUsage"] = DictUtil.getRoomStatusByType(jsonObject["data"]["service_data"]["type"].ToString());
                        }
                        // colour must be present in whichever shape is used, because ToString is
                        // called on it; roomUsage is added only when type is present.
                        data["color"] = jsonObject["data"]["service_data"]["colour"].ToString();
                        data["isTwinkle"] = jsonObject["data"]["service_data"]["isTwinkle"];
                        data["twinkleCycle"] = jsonObject["data"]["service_data"]["twinkleCycle"];
                    }
                    else
                    {
                        // Without isTwinkle here or in data, or without data, there is no sign to send.
                        if (jsonObject["data"]["service_data"]["data"]?["isTwinkle"] == null)
                        {
                            return null;
                        }
                        if (jsonObject["data"]["service_data"]["data"] != null)
                        {
                            if (jsonObject["data"]["service_data"]["data"]["type"] != null)
                            {
                                data["roomUsage"] = DictUtil.getRoomStatusByType(jsonObject["data"]["service_data"]["data"]["type"].ToString());
                            }
                            data["color"] = jsonObject["data"]["service_data"]["data"]["colour"].ToString();
                            data["isTwinkle"] = jsonObject["data"]["service_data"]["data"]["isTwinkle"];
                            data["twinkleCycle"] = jsonObject["data"]["service_data"]["data"]["twinkleCycle"];
                        }
                    }
                    // station is the device's ma read as an integer, so a DeviceInfo.getMaBySn
                    // result that does not parse as a 32-bit integer throws out of this method.
                    data["station"] = Int32.Parse(DeviceInfo.getMaBySn(sn));

                    // data is the serialized text of the object, so the device receives a string
                    // field that holds JSON rather than a nested object.
                    Bean["data"] = JsonConvert.SerializeObject(data);
                }
            }

            return Bean;
        }

        //处理分发过来的数据带返回(返回云端返回的数据定义)
        public static JObject getCmdBeanWithServerData(string cmd, string sn, JObject jsonObject)
        {
            JObject Bean = new JObject();
            Bean["sn"] = DeviceInfo.getFnBySn(sn);
            Bean["cmd"] = cmd;
            if (getErrorRes(jsonObject) != 1)
            {
                Bean = getCmdBeanWithRes("msgbox", sn, jsonObject);
            }
            else
            {
                if (jsonObject["data"]["service_data"] != null)
                {
                    // A missing service_data.data serializes to the text "null"; a missing
                    // service_data leaves data off the bean.
                    Bean["data"] = JsonConvert.SerializeObject(jsonObject["data"]["service_data"]["data"]);
                }
            }

            return Bean;
        }

        //处理分发过来的数据带返回(返回云端返回的数据定义)一维码
        public static JObject getCmdBeanWithServerDataQH(string cmd, string sn, JObject jsonObject)
        {
            JObject Bean = new JObject();
            Bean["sn"] = DeviceInfo.getFnBySn(sn);
            Bean["cmd"] = cmd;
            if (getErrorRes(jsonObject) != 1)
            {
                Bean = getCmdBeanWithRes("msgbox", sn, jsonObject);
            }
            else
            {
                if (jsonObject["data"]["service_data"] != null)
                {
                    if (jsonObject["data"]["service_data"]["data"] != null)
                    {
                        // The payload is built by text edits. da goes through long.Parse, so
                        // "0042" becomes 42, and is written as the first key. In the serialized
                        // service_data every "{" is dropped, every data": becomes bill":{ and
                        // every [" becomes [{".
                        Bean["data"] ="{\"da\":"+long.Parse(jsonObject["da"].ToString()).ToString()+","+ JsonConvert.SerializeObject(jsonObject["data"]["service_data"]).Replace("{","").Replace("data\":","bill\":{").Replace("[\"","[{\"");
                    }
                    else
                    {
                        // Reached only when service_data.data is missing, so data becomes the text
                        // "null".
                        Bean["data"] = JsonConvert.SerializeObject(jsonObject["data"]["service_data"]["data"]);
                    }
                }
            }

            return Bean;
        }

        /// <summary>
        /// Builds the "&amp;"-separated status text: a status word, the message, then three numeric
        /// fields that differ by code. For example, code 2 with message m gives
        /// "处理成功&amp;m&amp;1&amp;2&amp;30". A code outside -1 to 2 leaves the text "null".
        /// </summary>
        public static string checkError(JObject jsonObject)
        {
            string str = "null";
            JObject errorInfo = getErrorInfo(jsonObject);
            int errCode = 0;
            string errMsg = "处理失败";
            if (errorInfo["code"] != null)
            {
                errCode = int.Parse(errorInfo["code"].ToString());
                errMsg = errorInfo["msg"].ToString();
            }
            switch (errCode)
            {
                case -1: str = "处理失败&ilegal data&2&0&10"; break;
                case 0: str = "处理失败&" + errMsg + "&2&0&10"; break;
                case 1:
                    {
                        if (jsonObject["data"]["service_data"]["data"] != null)
                        {
                            if (jsonObject["data"]["service_data"]["data"].Type == JTokenType.String)
                            {
                                return "处理成功&" + errMsg + "&2&1&10";
                            }
                            else
                            {
                                if (jsonObject["data"]["service_data"]["data"]["msg"] != null)
                                {
                                    return "处理成功&" + errMsg + "&2&1&10";
                                }
                            }
                        }
                        str = "处理成功&" + errMsg + "&2&1&10"; break;
                    }
                case 2: str = "处理成功&" + errMsg + "&1&2&30"; break;
            }
            return str;
        }

        /// <summary>
        /// Normalizes a cloud reply into code and msg. The code is -1 when data is missing or no
        /// errCode is found and 1 for DP commands; otherwise it comes from the private getErrorRes.
        /// </summary>
        public static JObject getErrorInfo(JObject jsonObject)
        {
            JObject json = new JObject();
            json["code"] = -1;
            json["msg"] = "";
            if (jsonObject["data"] != null)
            {
                // Once data exists it must carry command, since ToString on a missing token throws
                // NullReferenceException.
                if (jsonObject["data"]["command"].ToString() == "DP")
                {
                    json["code"] = 1;
                }
                else
                {
                    if (jsonObject["data"]["service_data"] != null)
                    {
                        // The message prefers the most specific text: errMsg first, replaced by
                        // service_data.data when that is a string, or by its msg field when it is
                        // an object.
                        string msg = "";
                        if (jsonObject["data"]["service_data"]["errCode"] != null)
                        {
                            if (jsonObject["data"]["service_data"]["errMsg"] != null)
                            {
                                msg = jsonObject["data"]["service_data"]["errMsg"].ToString();
                            }
                            if (jsonObject["data"]["service_data"]["data"] != null)
                            {
                                if (jsonObject["data"]["service_data"]["data"].Type == JTokenType.String)
                                {
                                    msg = jsonObject["data"]["service_data"]["data"].ToString();
                                }
                                else
                                {
                                    if (jsonObject["data"]["service_data"]["data"]["msg"] != null)
                                    {
                                        msg = jsonObject["data"]["service_data"]["data"]["msg"].ToString();
                                    }
                                }
                            }
                            // An errCode directly in service_data wins; one nested in
                            // service_data.data is only checked when the outer one is absent.
                            json["code"] = getErrorRes(jsonObject["data"]["service_data"]["errCode"].ToString(), msg);
                            json["msg"] = msg;
                            return json;
                        }
                        if (jsonObject["data"]["service_data"]["data"] != null && jsonObject["data"]["service_data"]["data"]["errCode"] != null)
                        {
                            // In the nested shape errMsg is required alongside errCode, since both
                            // are read with ToString.
                            json["code"] = getErrorRes(jsonObject["data"]["service_data"]["data"]["errCode"].ToString(), jsonObject["data"]["service_data"]["data"]["errMsg"].ToString());
                            json["msg"] = jsonObject["data"]["service_data"]["data"]["errMsg"].ToString();
                            return json;
                        }
                    }
                }
            }
            return json;
        }

        /// <summary>
        /// Returns getErrorInfo's code as an int: -1, 0, 1 or 2, where only 1 lets the builders
        /// above use the reply's content.
        /// </summary>
        public static int getErrorRes(JObject jsonObject)
        {
            JObject json = getErrorInfo(jsonObject);
            if (json["code"] != null)
            {
                return int.Parse(json["code"].ToString());
            }
            return -1;
        }

        /// <summary>
        /// Only the exact string "0" counts as success, so "00" or " 0" map to 0. A success whose
        /// message contains "是否加入等待" becomes 2, which checkError renders with different trailing
        /// fields.
        /// </summary>
        private static int getErrorRes(string code, string msg)
        {
            if (code == "0")
            {
                if (msg.Contains("是否加入等待"))
                {
                    return 2;
                }
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Parses "key:value;key:value" text into a JObject of strings and joins repeated keys with
        /// commas: "a:1;b:2;a:3" gives a "1,3" and b "2". Text without any ";" returns null, so a
        /// single pair needs a trailing ";" as in "a:1;". Parts without ":" are skipped, and only
        /// the text up to a second ":" is kept, so "t:12:30;" stores "12".
        /// </summary>
        public static JObject getCmdBeanData(string data)
        {
            if (!string.IsNullOrEmpty(data))
            {
                if (data.Contains(";"))
                {
                    var datas = data.Split(';');
                    if (datas.Length > 0)
                    {
                        JObject jObject = new JObject();
                        foreach (var item in datas)
                        {
                            if (item.Contains(":"))
                            {
                                var values = item.Split(':');
                                if (values.Length > 1)
                                {

                                    // A key whose stored value is empty is overwritten rather than
                                    // appended to, so "a:;a:2;" gives "2" instead of ",2".
                                    if (jObject[values[0]] != null && !string.IsNullOrEmpty(jObject[values[0]].ToString()))
                                    {
                                        jObject[values[0]] = jObject[values[0]]?.ToString() + "," + values[1];
                                    }
                                    else
                                    {
                                        jObject[values[0]] = values[1];
                                    }
                                }
                            }
                        }
                        return jObject;
                    }
                }
            }
            return null;
        }

        public static int getHfn()
        {
            hfn = DeviceInfo.addFn(hfn);
            return hfn;
        }

        public static string getHfnStr()
        {
            hfn = DeviceInfo.addFn(hfn);
            string str = hfn.ToString();
            // Pads to three digits: 7 becomes "007" and 42 becomes "042", while values of 100 or
            // more are left unpadded, so 1234 stays four digits.
            if (hfn < 10)
            {
                str = "00" + hfn.ToString();
            }
            else if (hfn < 100)
            {
                str = "0" + hfn.ToString();
            }
            return str;
        }
    }
}

/*
 * Keeps an in-memory list of log entries for display, each tagged with the device it concerns, and
 * pushes every new entry to a single static DataListen if one is set. LogUtil.WriteLog calls
 * addLog. The device is found from a topic serial in the message or, for cloud traffic, from a
 * JSON field; otherwise it is left empty.
 */
using Common.listen;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using BraneTec.bean;

namespace BraneTec.utils
{
    /// <summary>
    /// 界面显示的设备运行日志，ma 为空的是全店日志
    /// </summary>
    public class deviceLog
    {
        public static DataListen listen;

        public static List<deviceLogInfo> logList = new List<deviceLogInfo>();

        public static void addLog(int type, string msg)
        {
            try
            {
                deviceLogInfo info = new deviceLogInfo();
                info.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                info.msg = msg;
                info.ma = getMa(type, msg);
                // Additions lock on the list itself, so code that enumerates it should take the
                // same lock.
                lock (logList)
                {
                    logList.Add(info);
                }
                // The listener is called on whatever thread logged, with tag 0 and the entry as
                // bean; any exception it throws is swallowed.
                listen?.listen(0, true, info, "");
            }
            catch { }
        }

        /// <summary>
        /// 终端topic中的序列号，其次是上报云端JSON的ma或云端下发JSON的da
        /// </summary>
        private static string getMa(int type, string msg)
        {
            // The serial must start with EEEE followed by hex digits; DeviceInfo maps it to a
            // device number.
            Match match = Regex.Match(msg, "/misara/(upload|download)/(EEEE[0-9A-Fa-f]+)");
            if (match.Success)
            {
                return DeviceInfo.getMaBySn(match.Groups[2].Value);
            }
            string key = type == LogUtil.cloudFromType ? "ma" : type == LogUtil.cloudToType ? "da" : null;
            if (key != null)
            {
                try
                {
                    // Only the text before the first tab is parsed as JSON; if that part is not
                    // JSON, or the key is missing, the result is empty.
                    return JObject.Parse(msg.Split('\t')[0])[key]?.ToString() ?? "";
                }
                catch { }
            }
            return "";
        }
    }

    public class deviceLogInfo
    {
        public string ma;
        public string time;
        public string msg;
    }
}

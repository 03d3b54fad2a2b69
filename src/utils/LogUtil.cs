/*
 * Appends timestamped, tab-separated lines to one file per day under a relative logs folder, and
 * mirrors most typed entries into the on-screen device log. The type constants index typeNames, so
 * the two must stay in step. Writes are serialised by one lock and any I/O failure is swallowed,
 * so writing a log never throws to callers. delLogFile prunes old daily files.
 */
using System;
using System.Globalization;
using System.IO;

namespace BraneTec.utils
{
    public static class LogUtil
    {
        //终端上报
        public const int deviceToType = 0;
        //下发终端
        public const int deviceFromType = 1;
        //云端下发
        public const int cloudToType = 2;
        //上报云端
        public const int cloudFromType = 3;
        //本地服务
        public const int deviceServiceType = 4;
        //云端服务
        public const int cloudServiceType = 5;
        //关闭应用
        public const int closeType = 6;

        /// <summary>
        /// Position in this array must match the type constants 0 to 6.
        /// </summary>
        private static readonly string[] typeNames = { "终端上报", "下发终端", "云端下发", "上报云端", "本地服务", "云端服务", "关闭应用" };

        private static readonly object locker = new object();

        private const string logPath = "logs";

        /// <summary>
        /// 写运行日志，收发及服务日志同时进入界面的设备日志
        /// </summary>
        public static void WriteLog(int type, string msg)
        {
            // A type outside 0 to 6 throws IndexOutOfRangeException here, before anything is
            // written.
            write(typeNames[type], msg);
            // Close entries go only to the file and are not shown on screen.
            if (type != closeType)
            {
                deviceLog.addLog(type, msg);
            }
        }

        public static void initLog(string msg)
        {
            write("信息", msg);
        }

        public static void CatchLog(string where, Exception ex)
        {
            write("错误", where + "\t" + ex.Message);
        }

        public static void CatchLog(Exception ex)
        {
            write("错误", ex.ToString());
        }

        /// <summary>
        /// 删除7天前的日志文件
        /// </summary>
        public static void delLogFile()
        {
            try
            {
                if (!Directory.Exists(logPath))
                {
                    return;
                }
                foreach (string file in Directory.GetFiles(logPath, "*.log"))
                {
                    // Only files named exactly as a date are considered, and others are kept; e.g.
                    // on the 10th a file dated the 2nd is deleted but one dated the 3rd is kept.
                    if (DateTime.TryParseExact(Path.GetFileNameWithoutExtension(file), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) && date < DateTime.Today.AddDays(-7))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                CatchLog("LogUtil.delLogFile", ex);
            }
        }

        private static void write(string typeName, string msg)
        {
            try
            {
                lock (locker)
                {
                    Directory.CreateDirectory(logPath);
                    // The relative path resolves against the current working directory.
                    File.AppendAllText(Path.Combine(logPath, DateTime.Now.ToString("yyyy-MM-dd") + ".log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t" + typeName + "\t" + msg + Environment.NewLine);
                }
            }
            catch { }
        }
    }
}

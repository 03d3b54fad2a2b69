/*
 * Checks for a newer release without blocking startup. A background task downloads update.xml from
 * the server and compares its version element with the running assembly's version. If the download
 * is newer, it asks the user on the captured context whether to open the url element through the
 * shell. Any failure, including a missing element or bad version text, is only logged.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using BraneTec.constant;

namespace BraneTec.utils
{
    public static class AutoUpdateUtil
    {
        /// <summary>
        /// 后台读取更新清单，有新版本时提示更新，不影响启动
        /// </summary>
        public static void AutoUpdaterStarter()
        {
            //提示框在调用线程（界面线程）显示
            SynchronizationContext context = SynchronizationContext.Current ?? new SynchronizationContext();
            Task.Run(() =>
            {
                try
                {
                    string xml;
                    using (WebClient client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        xml = client.DownloadString(Constant.httpPath + "/update.xml");
                    }
                    XElement item = XElement.Parse(xml);
                    string version = item.Element("version").Value;
                    if (isNewVersion(version))
                    {
                        // Posting back keeps the message box on the thread that started the check;
                        // with no captured context, the fallback context posts to the thread pool.
                        context.Post(state =>
                        {
                            if (MessageBox.Show("发现新版本 " + version + "，是否更新？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                            {
                                Process.Start(item.Element("url").Value);
                            }
                        }, null);
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.CatchLog("AutoUpdateUtil.AutoUpdaterStarter", ex);
                }
            });
        }

        public static bool isNewVersion(string version)
        {
            // Compares component by component, e.g. 1.2.10 is newer than 1.2.9; text that does not
            // parse as a Version throws here.
            return new Version(version) > Assembly.GetExecutingAssembly().GetName().Version;
        }
    }
}

/*
 * Wraps the cloud HTTP API. Each public method builds a JSON body, mostly with the bound store ID
 * and this machine's DeviceSn from Constant, and hands it to post. post sends the body on a
 * background task with timestamp and sign headers and decides success from errCode. It delivers
 * exactly one callback per request, through the caller's synchronization context when there is
 * one.
 */
using Common.listen;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BraneTec.bean;
using BraneTec.constant;

namespace BraneTec.utils
{
    /// <summary>
    /// 云端HTTP接口，结果在调用线程（界面线程）回调
    /// </summary>
    public static class CloudUtil
    {
        //绑定门店
        public static void bind(string storeId, HttpListen listen, int tag)
        {
            post(Constant.bindCloudApi, new JObject { ["storeId"] = storeId, ["mac"] = Constant.DeviceSn }, listen, tag);
        }

        //代理商信息
        public static void getAgentInfo(string storeId, HttpListen listen, int tag)
        {
            post(Constant.getAgentInfoApi, new JObject { ["storeId"] = storeId }, listen, tag);
        }

        //门店设备列表
        public static void getMacDeviceList(HttpListen listen, int tag)
        {
            post(Constant.getMacDeviceListApi, new JObject { ["storeId"] = Constant.storeId, ["mac"] = Constant.DeviceSn }, listen, tag);
        }

        //添加设备
        public static void addDevice(string ma, string room, HttpListen listen, int tag)
        {
            post(Constant.addDeviceApi, new JObject { ["storeId"] = Constant.storeId, ["mac"] = Constant.DeviceSn, ["deviceCode"] = ma, ["roomName"] = room }, listen, tag);
        }

        //同步设备列表（替换云端列表）
        public static void registerDevice(List<DeviceBean> devices, HttpListen listen, int tag)
        {
            // A null list is sent as an empty devices array; each device becomes an object with
            // deviceCode and roomName.
            JArray list = new JArray((devices ?? new List<DeviceBean>()).Select(item => new JObject { ["deviceCode"] = item.id, ["roomName"] = item.roomNum }));
            post(Constant.registerDeviceApi, new JObject { ["storeId"] = Constant.storeId, ["mac"] = Constant.DeviceSn, ["devices"] = list }, listen, tag);
        }

        private static void post(string api, JObject body, HttpListen listen, int tag)
        {
            // Captured on the calling thread before Task.Run; from a form this is the UI context,
            // so listen can touch controls.
            SynchronizationContext context = SynchronizationContext.Current;
            Task.Run(() =>
            {
                bool isSuccess = false;
                JObject result = null;
                string msg;
                try
                {
                    string timestamp = DateTimeOffset.Now.ToUnixTimeSeconds().ToString();
                    using (WebClient client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        client.Headers["timestamp"] = timestamp;
                        // The signature is computed from this same timestamp and the API path.
                        client.Headers["sign"] = Constant.getSign(timestamp, api);
                        // A reply that is not a JSON object throws here and is reported like a
                        // network failure, with result still null and msg holding the exception
                        // message.
                        result = JObject.Parse(client.UploadString(Constant.httpPath + api, body.ToString()));
                    }
                    // Only an errCode whose text is 0 counts as success, whether it is sent as a
                    // number or a string; a missing errCode means failure, and result is still
                    // passed on.
                    isSuccess = result["errCode"]?.ToString() == "0";
                    msg = result["errMsg"]?.ToString();
                }
                catch (Exception ex)
                {
                    LogUtil.CatchLog("CloudUtil." + api, ex);
                    msg = ex.Message;
                }
                if (context != null)
                {
                    context.Post(state => listen.listen(tag, isSuccess, result, msg), null);
                }
                else
                {
                    // Without a captured context, the callback runs on the worker thread.
                    listen.listen(tag, isSuccess, result, msg);
                }
            });
        }
    }
}

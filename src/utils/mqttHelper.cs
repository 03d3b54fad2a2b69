/*
 * Wraps one MQTTnet broker and one MQTTnet client in one object, so an instance can serve as the
 * local device broker, the cloud client, or both. On the broker side, start wires up the event
 * handlers. Messages that no subscriber consumed are decoded as GBK and routed to MessageUtil's
 * heartbeat or device handler, and outgoing messages are injected as retained QoS 2 messages. On
 * the client side, connect subscribes to TopicInfo.getToDevTopic, forwards received messages to
 * MessageUtil.doCloudMessage, and starts a reconnect after an unplanned disconnect. Results go to
 * LogUtil and to an optional BaseListen, with channel 0 for the broker and 1 for the client, so
 * setListen must run before a start to report its outcome.
 */
using BraneTec.bean;
using BraneTec.constant;


using Common.listen;

using MQTTnet;
using System.Collections.Generic;
using System.Linq;

using System.Threading.Tasks;
using System;

using System.Text;
using System.Threading;
using MQTTnet.Server;
using MQTTnet.Protocol;
using MQTTnet.Client;
using MQTTnet.Packets;

namespace BraneTec.utils
{
    public class MQTTHelper
    {
        /// <summary>
        /// Null until a start overload runs and again after StopMQTTServer; checkStart and
        /// SendMessage test it before use.
        /// </summary>
        private MqttServer _MqttServer = null;


        /// <summary>
        /// Optional status sink; every call goes through ?. so a missing listener only silences
        /// status reports.
        /// </summary>
        private BaseListen listen = null;
        public async Task CreateMQTTServerAndStart(MqttServerOptionsBuilder mqttServerOptionsBuilder)
        {
            try
            {
                // Uses the caller's options as they are; the handler wiring and status reporting
                // match the ip/port overload below.
                MqttServerOptions mqttServerOptions = mqttServerOptionsBuilder.Build();
                _MqttServer = new MqttFactory().CreateMqttServer(mqttServerOptions);
                //开启服务器
                _MqttServer.StartedAsync += StartedHandle;
                //关闭服务器
                _MqttServer.StoppedAsync += StoppedHandle;
                //客户端连接
                _MqttServer.ClientConnectedAsync += ClientConnectedHandle;
                //客户端关闭
                _MqttServer.ClientDisconnectedAsync += ClientDisconnectedHandle;
                //客户端订阅消息
                _MqttServer.ClientSubscribedTopicAsync += ClientSubscribedTopicHandle;
                //客户端退订消息
                _MqttServer.ClientUnsubscribedTopicAsync += ClientUnsubscribedTopicHandle;
                //客户端发送消息
                _MqttServer.ApplicationMessageNotConsumedAsync += ApplicationMessageNotConsumedHandle;
                //验证连接的账号密码
                _MqttServer.ValidatingConnectionAsync += ValidatingConnectionHandle;


                // StartAsync throws if the endpoint cannot be bound, and the catch below reports
                // that as a start failure.
                await _MqttServer.StartAsync();
                if (_MqttServer.IsStarted)
                {
                    // The bool passed to listen follows whether the channel is up, not whether the
                    // call succeeded; this is why a successful stop reports false.
                    listen?.listen(0, true, "开启MQTTServer成功！");

                    LogUtil.WriteLog(LogUtil.deviceServiceType, "开启MQTTServer成功！");
                }
                else
                {
                    listen?.listen(0, false, "开启MQTTServer失败！");
                    LogUtil.WriteLog(LogUtil.deviceServiceType, "开启MQTTServer失败！");
                }
            }
            catch (Exception ex)
            {
                listen?.listen(0, false, "开启MQTTServer失败！错误信息：" + ex.Message);
                LogUtil.WriteLog(LogUtil.deviceServiceType, "开启MQTTServer失败！错误信息：\t" + ex.Message);
            }
        }


        /// <summary>
        /// 开启MQTTServer服务端
        /// </summary>
        /// <param name="ip">绑定IP</param>
        /// <param name="port">端口</param>
        /// <param name="withPersistentSessions">是否持久化</param>
        /// <returns></returns>
        public async Task CreateMQTTServerAndStart(string ip, int port, bool withPersistentSessions)
        {
            try
            {
                // IPAddress.Parse throws on a malformed ip, which ends in the catch as a start
                // failure; the backlog of 2000 bounds pending TCP connection requests.
                MqttServerOptionsBuilder mqttServerOptionsBuilder = new MqttServerOptionsBuilder();
                //监听端口
                mqttServerOptionsBuilder.WithDefaultEndpoint();
                //监听IP
                mqttServerOptionsBuilder.WithDefaultEndpointBoundIPAddress(System.Net.IPAddress.Parse(ip));
                //监听端口
                mqttServerOptionsBuilder.WithDefaultEndpointPort(port);
                //持久化
                mqttServerOptionsBuilder.WithPersistentSessions(withPersistentSessions);
                //客户端请求连接的最大数量
                mqttServerOptionsBuilder.WithConnectionBacklog(2000);


                MqttServerOptions mqttServerOptions = mqttServerOptionsBuilder.Build();
                _MqttServer = new MqttFactory().CreateMqttServer(mqttServerOptions);
                //开启服务器
                _MqttServer.StartedAsync += StartedHandle;
                //关闭服务器
                _MqttServer.StoppedAsync += StoppedHandle;
                //客户端连接
                _MqttServer.ClientConnectedAsync += ClientConnectedHandle;
                //客户端关闭
                _MqttServer.ClientDisconnectedAsync += ClientDisconnectedHandle;
                //客户端订阅消息
                _MqttServer.ClientSubscribedTopicAsync += ClientSubscribedTopicHandle;
                //客户端退订消息
                _MqttServer.ClientUnsubscribedTopicAsync += ClientUnsubscribedTopicHandle;
                //客户端发送消息
                _MqttServer.ApplicationMessageNotConsumedAsync += ApplicationMessageNotConsumedHandle;
                //验证连接的账号密码
                _MqttServer.ValidatingConnectionAsync += ValidatingConnectionHandle;


                // Start results are reported the same way as in the options overload above.
                await _MqttServer.StartAsync();
                if (_MqttServer.IsStarted)
                {
                    listen?.listen(0, true, "开启MQTTServer成功！");

                    LogUtil.WriteLog(LogUtil.deviceServiceType, "开启MQTTServer成功！");
                }
                else
                {
                    listen?.listen(0, false, "开启MQTTServer失败！");
                    LogUtil.WriteLog(LogUtil.deviceServiceType, "开启MQTTServer失败！");
                }
            }
            catch (Exception ex)
            {
                listen?.listen(0, false, "开启MQTTServer失败！错误信息：" + ex.Message);
                LogUtil.WriteLog(LogUtil.deviceServiceType, "开启MQTTServer失败！错误信息：\t" + ex.Message);
            }
        }

        /// <summary>
        /// 停止MQTTServer服务
        /// </summary>
        /// <returns></returns>
        public async Task StopMQTTServer()
        {
            try
            {
                // Stopping a broker that was never started, or was already stopped, only reports
                // an error.
                if (_MqttServer == null)
                {
                    listen?.listen(0, false, "关闭MQTTServer出错！MQTTServer未在运行。");
                    LogUtil.WriteLog(LogUtil.deviceServiceType, "关闭MQTTServer出错！MQTTServer未在运行。");
                    return;
                }
                // Every connected client is disconnected before the broker stops; GetClientsAsync
                // blocks here through Result.
                foreach (var clientStatus in _MqttServer.GetClientsAsync().Result)
                {
                    //断开所有客户端连接
                    await clientStatus.DisconnectAsync();
                }
                await _MqttServer.StopAsync();
                _MqttServer.Dispose();
                // Clearing the field makes checkStart return false, so the heartbeat timer and
                // SendMessage stop publishing until a new start.
                _MqttServer = null;
                listen?.listen(0, false, "关闭MQTTServer成功！");
                LogUtil.WriteLog(LogUtil.deviceServiceType, "关闭MQTTServer成功！");
            }
            catch (Exception ex)
            {
                listen?.listen(0, false, "关闭MQTTServer失败！错误信息：" + ex.Message);
                LogUtil.WriteLog(LogUtil.deviceServiceType, "关闭MQTTServer失败！错误信息：\t" + ex.Message);
            }
        }
        /// <summary>
        /// 获取客户端状态
        /// </summary>
        /// <returns></returns>
        public List<MqttClientStatus> GetClientsAsync()
        {
            // Blocks the caller until the broker returns its client list; calling it before a
            // start throws on the null server.
            return _MqttServer.GetClientsAsync().Result.ToList();
        }
        /// <summary>
        /// 检查MQTT是否开启
        /// </summary>
        /// <returns></returns>
        public bool checkStart()
        {
            // True only while a server object exists and MQTTnet reports it as started.
            return _MqttServer != null && _MqttServer.IsStarted;
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="Topic"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public Task SendMessage(string Topic, string msg)
        {
            try
            {
                // Retain is set, so the broker keeps the last message on each topic and hands it
                // to devices that subscribe later; QoS 2 asks for exactly-once delivery.
                MqttApplicationMessage applicationMessage = new MqttApplicationMessage()
                {
                    Topic = Topic,
                    Payload = Encoding.Default.GetBytes(msg),
                    QualityOfServiceLevel = MqttQualityOfServiceLevel.ExactlyOnce,
                    Retain = true,
                };


                if (_MqttServer != null && _MqttServer.IsStarted)
                {
                    // Heartbeat messages, which MessageUtil sends every 4 seconds, are left out of
                    // the log.
                    if (!msg.Contains("\"heart\""))
                    {
                        LogUtil.WriteLog(LogUtil.deviceFromType, msg + "\t" + Topic);
                    }
                    // The message is injected as if the broker itself had published it, so it
                    // reaches the subscribed devices. The method returns a completed task whether
                    // or not anything was sent.
                    _MqttServer.InjectApplicationMessage(new InjectedMqttApplicationMessage(applicationMessage));
                }
                else
                {
                    // When the broker is not running, the message is dropped and not queued.
                    listen?.listen(0, false, "SendMessage失败!服务器未开启  " + msg);
                    LogUtil.WriteLog(LogUtil.deviceServiceType, "SendMessage失败!服务器未开启  \t" + msg);
                }
            }
            catch (Exception ex)
            {
                LogUtil.CatchLog("MQTTHelper.SendMessage", ex);
            }

            return Task.CompletedTask;
        }

        #region MQTTServer相关事件
        /// <summary>
        /// 开启服务端事件
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private Task StartedHandle(EventArgs arg)
        {
            LogUtil.WriteLog(LogUtil.deviceServiceType, "MQTTServer已开启！");
            return Task.CompletedTask;
        }

        /// <summary>
        /// 关闭服务端事件
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private Task StoppedHandle(EventArgs arg)
        {
            listen?.listen(0, false, "MQTTServer已关闭！");
            LogUtil.WriteLog(LogUtil.deviceServiceType, "MQTTServer已关闭！");

            return Task.CompletedTask;
        }

        /// <summary>
        /// 客户端连接事件
        /// </summary>
        private Task ClientConnectedHandle(ClientConnectedEventArgs arg)
        {

            // The connect, disconnect, subscribe and unsubscribe handlers only write to the log
            // and change no state.
            LogUtil.WriteLog(LogUtil.deviceServiceType, "客户端'" + arg.ClientId + "'已成功连接！");
            return Task.CompletedTask;
        }

        /// <summary>
        /// 客户端断开链接时触发的事件
        /// </summary>
        private Task ClientDisconnectedHandle(ClientDisconnectedEventArgs arg)
        {

            LogUtil.WriteLog(LogUtil.deviceServiceType, "客户端'" + arg.ClientId + "'已断开连接！");
            return Task.CompletedTask;
        }

        /// <summary>
        /// 客户端订阅的事件
        /// </summary>
        private Task ClientSubscribedTopicHandle(ClientSubscribedTopicEventArgs arg)
        {

            LogUtil.WriteLog(LogUtil.deviceServiceType, "客户端'" + arg.ClientId + "'订阅了'" + arg.TopicFilter.Topic);
            return Task.CompletedTask;
        }

        /// <summary>
        /// 客户端退订的事件
        /// </summary>
        private Task ClientUnsubscribedTopicHandle(ClientUnsubscribedTopicEventArgs arg)
        {

            LogUtil.WriteLog(LogUtil.deviceServiceType, "客户端" + arg.ClientId + "退订了" + arg.TopicFilter);
            return Task.CompletedTask;
        }

        /// <summary>
        /// 验证连接的账号密码
        /// </summary>
        private Task ValidatingConnectionHandle(ValidatingConnectionEventArgs arg)
        {
            // Any connection whose user name and password do not both match the fixed pair gets
            // BadUserNameOrPassword; a matching pair keeps the default reason code and is
            // accepted.
            if (!(arg.UserName == "Admin" && arg.Password == "<password>"))
            {
                arg.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// 收到了客户端发来消息触发的事件
        /// </summary>
        private Task ApplicationMessageNotConsumedHandle(ApplicationMessageNotConsumedEventArgs arg)
        {
            // Registering the code-pages provider makes the GBK encoding available, because on
            // .NET Core GetEncoding("GBK") throws without it.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // MQTTnet raises this event only for messages that no client subscribed to, so device
            // uploads that are subscribed elsewhere never reach MessageUtil.
            string msg = Encoding.GetEncoding("GBK").GetString(arg.ApplicationMessage.Payload);


            // The heartbeat test on the payload text runs first, so a heartbeat on any topic goes
            // to doDeviceHeart. Messages that SendMessage injected on broadcast or download topics
            // also arrive here when no device is subscribed, and they are dropped so that they are
            // not handled as device uploads.
            if (msg.Contains("heartBeat"))
            {
                MessageUtil.doDeviceHeart(arg.SenderId, arg.ApplicationMessage.Topic, msg);
            }
            else if(arg.ApplicationMessage.Topic.Contains("/misara/bcast") || arg.ApplicationMessage.Topic.Contains("misara/download"))
            {
                //其他任何下发指令，都不应接收到这个响应
                return Task.CompletedTask;
            }
            else
            {
                // Everything else goes to doDeviceMessage, which handles only upload topics.
                MessageUtil.doDeviceMessage(arg.SenderId, arg.ApplicationMessage.Topic, msg);
            }

            return Task.CompletedTask;
        }
        #endregion
        #region MQTTClient
        /// <summary>
        /// Cloud connection; null until a client start and again after DisconnectAsync_Client.
        /// </summary>
        private IMqttClient _MqttClient = null;

        /// <summary>
        /// 开启MQTTClient客户端
        /// </summary>
        /// <param name="mqttClientOptionsBuilder">客户端连接配置</param>
        /// <returns></returns>
        public async Task CreateMQTTClientAndStart(MqttClientOptionsBuilder mqttClientOptionsBuilder)
        {
            try
            {
                // Unlike the string overload, this overload does not subscribe after connecting,
                // so the caller must call SubscribeAsync_Client.
                var options = mqttClientOptionsBuilder.Build();

                _MqttClient = new MqttFactory().CreateMqttClient();
                //连接服务器
                _MqttClient.ConnectedAsync += ConnectedHandle;
                //断开服务器
                _MqttClient.DisconnectedAsync += DisconnectedHandle;
                //收到消息的程时候触发的事件
                _MqttClient.ApplicationMessageReceivedAsync += ApplicationMessageReceivedHandle;

                // A refused or unreachable broker makes ConnectAsync throw, and the catch reports
                // the failure on channel 1.
                await _MqttClient.ConnectAsync(options);
                if (_MqttClient.IsConnected)
                {
                    listen?.listen(1, true, "开启MQTTClient成功！");
                    LogUtil.WriteLog(LogUtil.cloudServiceType, "开启MQTTClient成功！");
                }
                else
                {
                    listen?.listen(1, false, "开启MQTTClient失败！");
                    LogUtil.WriteLog(LogUtil.cloudServiceType, "开启MQTTClient失败！");
                }
            }
            catch (Exception ex)
            {
                listen?.listen(1, false, "开启MQTTClient失败！错误信息：" + ex.Message);
                LogUtil.WriteLog(LogUtil.cloudServiceType, "开启MQTTClient失败！\t错误信息：" + ex.Message);
            }
        }


        /// <summary>
        /// 开启MQTTClient客户端
        /// </summary>
        /// <param name="clientId">客户端ID</param> 
        /// <param name="mqttServerUrl">Broker地址</param>
        /// <param name="port">Broker端口</param>
        /// <param name="userName">客户端账号</param>
        /// <param name="userPassword">客户端密码</param>
        /// <returns></returns>
        public async Task CreateMQTTClientAndStart(string clientId, string mqttServerUrl, int port, string userName, string userPassword)
        {
            try
            {
                // Credentials are added only when a user name is given. The session is clean, MQTT
                // 5 is used, and the keep-alive is 60 seconds.
                MqttClientOptionsBuilder mqttClientOptionsBuilder = new MqttClientOptionsBuilder();
                mqttClientOptionsBuilder.WithTcpServer(mqttServerUrl, port);
                if (!string.IsNullOrEmpty(userName))
                {
                    mqttClientOptionsBuilder.WithCredentials(userName, userPassword);
                }
                mqttClientOptionsBuilder.WithClientId(clientId);
                mqttClientOptionsBuilder.WithCleanSession(true).WithProtocolVersion(MQTTnet.Formatter.MqttProtocolVersion.V500).WithKeepAlivePeriod(TimeSpan.FromSeconds(60));
                var options = mqttClientOptionsBuilder.Build();

                _MqttClient = new MqttFactory().CreateMqttClient();
                //连接服务器
                _MqttClient.ConnectedAsync += ConnectedHandle;
                //断开服务器
                _MqttClient.DisconnectedAsync += DisconnectedHandle;
                //收到消息的程时候触发的事件
                _MqttClient.ApplicationMessageReceivedAsync += ApplicationMessageReceivedHandle;

                await _MqttClient.ConnectAsync(options);
                if (_MqttClient.IsConnected)
                {
                    listen?.listen(1, true, "开启MQTTClient成功！");
                    LogUtil.WriteLog(LogUtil.cloudServiceType, "开启MQTTClient成功！");
                    // SubscribeAsync_Client is async void, so this does not wait for the
                    // subscription, and any failure is reported inside that method.
                    SubscribeAsync_Client(TopicInfo.getToDevTopic());

                }
                else
                {
                    listen?.listen(1, false, "开启MQTTClient失败！");
                    LogUtil.WriteLog(LogUtil.cloudServiceType, "开启MQTTClient失败！");
                }
            }
            catch (Exception ex)
            {
                listen?.listen(1, false, "开启MQTTClient失败！错误信息：" + ex.Message);
                LogUtil.WriteLog(LogUtil.cloudServiceType, "开启MQTTClient失败！\t错误信息：" + ex.Message);
            }
        }

        /// <summary>
        /// 断开MQTTClient服务
        /// </summary>
        /// <returns></returns>
        public async Task DisconnectAsync_Client()
        {
            try
            {
                // Only a connected client can be closed this way. The reconnect handler is removed
                // first so that the planned disconnect does not start an automatic reconnect.
                if (_MqttClient != null && _MqttClient.IsConnected)
                {
                    //主动断开，不再自动重连
                    _MqttClient.DisconnectedAsync -= DisconnectedHandle;
                    await _MqttClient.DisconnectAsync();
                    // After disposal the field is null, so ReconnectAsync_Client reports that no
                    // connection is set.
                    _MqttClient.Dispose();
                    _MqttClient = null;
                    listen?.listen(1, false, "关闭MQTTClient成功！");
                    LogUtil.WriteLog(LogUtil.cloudServiceType, "关闭MQTTClient成功！");
                }
                else
                {
                    listen?.listen(1, false, "关闭MQTTClient失败！未开启连接！");
                    LogUtil.WriteLog(LogUtil.cloudServiceType, "关闭MQTTClient失败！未开启连接！");
                }
            }
            catch (Exception ex)
            {
                listen?.listen(1, false, "关闭MQTTClient失败！错误信息：" + ex.Message);
                LogUtil.WriteLog(LogUtil.cloudServiceType, "关闭MQTTClient失败！\t错误信息：" + ex.Message);
            }
        }

        /// <summary>
        /// 重连MQTTClient服务
        /// </summary>
        /// <returns></returns>
        public async Task ReconnectAsync_Client()
        {
            try
            {
                if (_MqttClient != null)
                {
                    // ReconnectAsync reuses the options from the last successful connect, so it
                    // works only after one of the start overloads has run.
                    await _MqttClient.ReconnectAsync();
                    listen?.listen(1, true, "MQTTClient重连成功！");
                    LogUtil.WriteLog(LogUtil.cloudServiceType, "MQTTClient重连成功！");
                    // With a clean session the broker drops subscriptions on reconnect, so the
                    // cloud topic is subscribed again.
                    SubscribeAsync_Client(TopicInfo.getToDevTopic());
                }
                else
                {
                    listen?.listen(1, false, "MQTTClient重连失败！未设置连接！");
                    LogUtil.WriteLog(LogUtil.cloudServiceType, "MQTTClient重连失败！未设置连接！");
                }
            }
            catch (Exception ex)
            {
                listen?.listen(1, false, "MQTTClient重连失败！错误信息：" + ex.Message);
                LogUtil.WriteLog(LogUtil.cloudServiceType, "MQTTClient重连失败！\t错误信息：" + ex.Message);
            }
        }

        /// <summary>
        /// MQTTClient执行订阅
        /// </summary>
        /// <param name="topic">订阅内容</param>
        public async void SubscribeAsync_Client(string topic)
        {
            try
            {
                // A plain topic filter with default settings; errors, including a null client, are
                // caught below and reported on channel 1.
                MqttTopicFilter topicFilter = new MqttTopicFilterBuilder().WithTopic(topic).Build();
                await _MqttClient.SubscribeAsync(topicFilter, CancellationToken.None);
                LogUtil.WriteLog(LogUtil.cloudServiceType, "MQTTClient执行了订阅'" + topic + "'成功！");
            }
            catch (Exception ex)
            {
                listen?.listen(1, false, "MQTTClient执行了订阅'" + topic + "'失败！错误信息：" + ex.Message);
                LogUtil.WriteLog(LogUtil.cloudServiceType, "MQTTClient执行了订阅'" + topic + "'失败！\t错误信息：" + ex.Message);
            }
        }

        /// <summary>
        /// MQTTClient执行退订
        /// </summary>
        /// <param name="topic">订阅内容</param>
        public async void UnsubscribeAsync_Client(string topic)
        {
            try
            {
                // A failed unsubscribe is only logged and not reported to the listener.
                await _MqttClient.UnsubscribeAsync(topic, CancellationToken.None);
                LogUtil.WriteLog(LogUtil.cloudServiceType, "MQTTClient执行了退订'" + topic + "'成功！");
            }
            catch (Exception ex)
            {
                LogUtil.WriteLog(LogUtil.cloudServiceType, "MQTTClient执行退订'" + topic + "'失败！\t错误信息：" + ex.Message);
            }
        }

        /// <summary>
        /// 向服务器发送消息
        /// </summary>
        /// <param name="topic">主题及需要发送的内容</param>
        /// <param name="retained">是否在服务器保留消息</param>
        public async Task PublishAsync_Client(TopicInfo topic, bool retained)
        {
            try
            {
                MqttApplicationMessageBuilder mam_builder = new MqttApplicationMessageBuilder();
                mam_builder.WithTopic(topic.Topic);
                // The retain flag comes from the caller; sendMessageByTopicInfo always passes
                // true, so the cloud broker keeps the last reply on each topic.
                mam_builder.WithPayload(topic.msg);
                mam_builder.WithRetainFlag(retained);
                var messageObj = mam_builder.Build();

                if (_MqttClient.IsConnected)
                {
                    // The log drops the product/device prefix from the topic, in the same way as
                    // doCloudMessage, and adds the TopicInfo's logStr.
                    LogUtil.WriteLog(LogUtil.cloudFromType, topic.msg + "\t" + topic.Topic.Replace("/" + Constant.ProductSn + "/" + Constant.DeviceSn + "/", "") + "\t" + topic.logStr);
                    await _MqttClient.PublishAsync(messageObj, CancellationToken.None);
                }
                else
                {
                    // A publish while disconnected starts a reconnect without waiting for it, and
                    // the message itself is dropped, not queued.
                    ReconnectAsync_Client();

                    listen?.listen(1, false, "发布信息失败！MQTTClient未开启连接！");
                    LogUtil.WriteLog(LogUtil.cloudServiceType, "发布信息失败！MQTTClient未开启连接！");
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteLog(LogUtil.cloudServiceType, "发布信息失败！\t错误信息：" + ex.Message);
            }
        }
        private Task ConnectedHandle(MqttClientConnectedEventArgs arg)
        {
            LogUtil.WriteLog(LogUtil.cloudServiceType, "已连接到MQTT服务器！");
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs after an unplanned disconnect, because DisconnectAsync_Client removes it before a
        /// planned one.
        /// </summary>
        private Task DisconnectedHandle(MqttClientDisconnectedEventArgs arg)
        {
            listen?.listen(1, false, "已断开与MQTT服务器连接！");
            LogUtil.WriteLog(LogUtil.cloudServiceType, "已断开与MQTT服务器连接！");
            
            // Waits 1.5 seconds on the event thread before trying again, so retries do not run
            // back to back.
            Thread.Sleep(1500);

            // Not awaited; the outcome is reported from inside ReconnectAsync_Client.
            ReconnectAsync_Client();

            return Task.CompletedTask;
        }

        private Task ApplicationMessageReceivedHandle(MqttApplicationMessageReceivedEventArgs arg)
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            // Cloud payloads are decoded as GBK, the same as device payloads, before being passed
            // to doCloudMessage.
            string msg = Encoding.GetEncoding("GBK").GetString(arg.ApplicationMessage.Payload);

            MessageUtil.doCloudMessage(arg.ClientId, arg.ApplicationMessage.Topic, msg);
            return Task.CompletedTask;
        }
        #endregion

        public void setListen(BaseListen listen)
        {
            // Replaces any earlier listener; later status reports go only to the new one.
            this.listen = listen;
        }
    }
}

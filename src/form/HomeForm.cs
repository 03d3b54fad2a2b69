/*
 * Runs the app's main window. On start it loads the config, starts a local MQTT broker on port
 * 1883 and a cloud MQTT client, and requests the agent info and the device list over HTTP. The
 * left panel shows the devices as a grid of tiles, with the add-device tile in the first slot. The
 * right panel lists the log rows for the whole shop or for the selected tile. Results come back
 * through three listen overloads, which update labels, rebuild the tiles or insert log rows.
 * btnPosition links the selected tile to its deviceList index and decides both the page shown and
 * the log filter.
 */
using Common.listen;
using Common.utils;
using Newtonsoft.Json.Linq;
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BraneTec.bean;
using BraneTec.constant;
using BraneTec.utils;

namespace BraneTec.form
{
    public class HomeForm : BaseForm, HttpListen, BaseListen, DataListen
    {
        private Button addDeviceBtn;
        private UIGroupBox BottomuiGroupBox;
        private UIImageButton uiImageButton1;
        private UILabel uiLabel1;
        private UILabel uiLabel4;
        private UILabel uiLabel3;
        private UILabel uiLabel2;
        private UIImageButton uiImageButton4;
        private UIImageButton uiImageButton3;
        private UIImageButton uiImageButton2;
        private UILabel uiLabel6;
        private UILabel MacuiLabel;
        private UILabel uiLabel7;
        private UILabel uiLabel5;
        private UIPanel leftuiPanel;
        private UIPanel rightuiPanel;
        private UIButton resetButton;
        private UILabel rightMainLabel;
        private UILabel leftMainLabel;
        /// <summary>
        /// Holds the result of Constant.getConfig. When it is false, the bind dialog is shown
        /// before any controls are built.
        /// </summary>
        private bool isInit = false;
        /// <summary>
        /// Both helpers are replaced by new instances in startService before either is used.
        /// </summary>
        private MQTTHelper mQTTDeviceHelper = new MQTTHelper();

        private MQTTHelper mQTTCloudHelper = new MQTTHelper();

        /// <summary>
        /// deviceList and btnList stay index-aligned: btnList[i] is the tile for deviceList[i].
        /// setBtnState relies on this.
        /// </summary>
        private List<DeviceBean> deviceList = new List<DeviceBean>();
        private List<UIButton> btnList = new List<UIButton>();
        /// <summary>
        /// Holds -1 when no device is selected, which means the whole-shop page with an unfiltered
        /// log. Otherwise it is an index into deviceList.
        /// </summary>
        private int btnPosition = -1;
        /// <summary>
        /// Set by listen tag 3 and consumed on the next visibility change, which reloads the header
        /// data.
        /// </summary>
        private bool needShowData = false;

        /// <summary>
        /// Holds the page last shown: 0 for the whole shop, 1 for a single device.
        /// </summary>
        private int type = 0;
        /// <summary>
        /// Caps the number of ListView rows. Each log entry uses two rows.
        /// </summary>
        private int logListItemsCount = 800;

        private UILine uiLine1;
        private UIButton freshButton;
        private System.Windows.Forms.ListView logListView;

        /// <summary>
        /// Holds the tile column count, which setAllCol adjusts to the panel width. The padding,
        /// width and height fields give the tile geometry in pixels.
        /// </summary>
        private int allCol = 3;
        private int widthPadding = 15;
        private int heightPadding = 20;
        private int width = 88;
        private int height = 60;
        private UIButton backButton;

        private IContainer components = null;

        public HomeForm()
        {
            // The bind dialog is modal, so construction waits until it closes. The listeners are
            // registered before the controls exist.
            AutoUpdateUtil.AutoUpdaterStarter();
            isInit = Constant.getConfig();
            if (!isInit)
            {
                new BindForm(this).ShowDialog();
            }
            DeviceInfo.listen = this;
            deviceLog.listen = this;
            InitializeComponent();
            this.x = this.Width;
            this.y = this.Height;
            leftuiPanel.AutoScroll = true;
            leftuiPanel.AutoScrollMinSize = new Size(0, 100);
            this.setTag(this);
            this.Text = "版本信息: V" + Assembly.GetExecutingAssembly().GetName().Version?.ToString();

            logListView.View = View.Details; //设置View
            logListView.ShowItemToolTips = true; //显示工具提示
            // A width of -2 makes the single hidden-header column size itself automatically.
            logListView.Columns.Add("列1", -2, HorizontalAlignment.Left); //添加表头
            // showData starts the HTTP requests, so it must run after the labels and the list
            // exist. The MQTT services start last.
            showData();
            this.startService();
        }

        private void showData()
        {
            this.Text = Constant.storeName + "  版本信息: V" + Assembly.GetExecutingAssembly().GetName().Version?.ToString();

            // Tag 0 routes the agent-info reply to case 0 of the JObject listen overload.
            // getDeviceList uses tag 1.
            CloudUtil.getAgentInfo(Constant.storeId, this, 0);
            getDeviceList();
            MacuiLabel.Text = "中间件ID (Mac)：" + Constant.DeviceSn;
            leftMainLabel.Text = "全店设备运行日志";
            rightMainLabel.Visible = false;
            resetButton.Visible = false;
        }

        private void HomeForm_Resize(object sender, EventArgs e)
        {
            ReWinformLayout();
            setAllCol();
        }

        /// <summary>
        /// Moves allCol one step at a time and recurses until the columns fit. With panel width
        /// 380: three columns need 3*88+15*4=324 and four need 4*88+15*5=427, so 380 keeps allCol
        /// at 3. A panel narrower than one tile leaves allCol unchanged.
        /// </summary>
        public void setAllCol()
        {
            var panelWidth = leftuiPanel.Width;

            var nextTotalWidth = (allCol + 1) * width + widthPadding * (allCol + 2);
            var totalWidth = allCol * width + widthPadding * (allCol + 1);
            if (panelWidth < width)
            {
                //不做操作
            }
            else if (panelWidth > nextTotalWidth)
            {
                allCol++;
                setAllCol();
            }
            else if (panelWidth < totalWidth)
            {
                allCol--;
                setAllCol();
            }
            else
            {
                //不做操作
            }
        }

        public void setDeviceList()
        {
            deviceList = DeviceBean.GetDevice();
            // Each tile owns the Font it was created with, so the fonts are disposed together with
            // the buttons before the list is rebuilt.
            btnList.ForEach(button => { button.Font.Dispose(); button.Dispose(); });
            addDeviceBtn?.Font.Dispose();
            addDeviceBtn?.Dispose();
            leftuiPanel.Controls.Clear();
            btnList.Clear();
            if (!ArrayEx.IsNullOrEmpty(deviceList))
            {
                for (int i = 0; i < deviceList.Count(); i++)
                {
                    // Device tiles use slots i+1 because slot 0 holds the add-device tile. The
                    // click handler maps the slot back with position-1.
                    var uiButton = GetUIButton(i + 1, deviceList[i].roomNum, deviceList[i].idisOnline == "1");
                    btnList.Add(uiButton);
                    leftuiPanel.Controls.Add(uiButton);
                }
            }
            // Rebuilt on every refresh, so its location follows the current allCol.
            addDeviceBtn = getAddDeviceBtn(0);
            leftuiPanel.Controls.Add(addDeviceBtn);
            // Clearing the panel also removes freshButton, so it is added back on top of the new
            // tiles.
            leftuiPanel.Controls.Add(freshButton);
            freshButton.BringToFront();
            // The new tiles carry no selection, so the whole-shop page is shown again.
            this.btnPosition = -1;
            showPage(0);
        }

        private Button getAddDeviceBtn(int position)
        {
            var addDeviceBtn = new Button
            {
                Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, 134),
                BackColor = Color.FromArgb(55, 66, 94),
                ForeColor = Color.FromArgb(24, 144, 255),
                ImageAlign = ContentAlignment.TopCenter,
                Margin = new Padding(0),
                Padding = new Padding(0, 8, 0, 5),
                Size = new Size(width, height),
                Text = "添加设备",
                TextAlign = ContentAlignment.BottomCenter,
                UseVisualStyleBackColor = false,
                FlatStyle = FlatStyle.Flat,
                Location = new Point(getUIButtonLeft(position), getUIButtonTop(position)),
                Image = Properties.Resources.add,
            };
            addDeviceBtn.FlatAppearance.BorderSize = 0;

            addDeviceBtn.Click += (object sender, EventArgs e) =>
            {
                // The dialog is modal. The grid changes only when a later device-list callback
                // calls setDeviceList.
                new AddDeviceForm().ShowDialog();
            };
            return addDeviceBtn;
        }

        private void setBtnState()
        {
            // Recolors and relabels the existing tiles in place. The selected index gets an orange
            // outline and every other tile gets a transparent one.
            for (int i = 0; i < deviceList.Count(); i++)
            {
                btnList[i].BackColor = deviceList[i].idisOnline == "1" ? Color.FromArgb(24, 144, 255) : Color.FromArgb(122, 127, 139);
                btnList[i].Text = deviceList[i].roomNum;
                btnList[i].RectColor = (i == btnPosition ? Color.FromArgb(254, 142, 0) : Color.Transparent);
            }
        }

        public UIButton GetUIButton(int position, string text, bool onLine)
        {
            UIButton button = new UIButton
            {
                Text = text,
                Font = new Font("微软雅黑", 12F, FontStyle.Bold, GraphicsUnit.Point, 134),
                Location = new Point(getUIButtonLeft(position), getUIButtonTop(position)),
                MinimumSize = new Size(width, height),
                Name = "UiButton" + position,
                Radius = 10,
                RectSize = 5,
                Size = new Size(width, height),
                BackColor = onLine ? Color.FromArgb(24, 144, 255) : Color.FromArgb(122, 127, 139)
            };

            button.Click += (object sender, EventArgs e) =>
            {
                // A click on a device tile selects it and always reopens page 1, which also
                // reloads the log filtered to that device.
                if (btnPosition != position - 1)
                {
                    btnPosition = (position - 1);
                }
                setBtnState();
                showPage(1);
            };
            return button;
        }

        /// <summary>
        /// Spreads the spare width evenly between the columns. With panel width 380 and 3 columns
        /// the gap is floor((380-30-264)/2)=43, so slot 1 sits at 15+1*(88+43)=146 and slot 2 at
        /// 277. Slot 2 then ends at 365, leaving the 15-pixel edge.
        /// </summary>
        public int getUIButtonLeft(int position)
        {
            var panelWidth = leftuiPanel.Width;
            var currentCol = position % allCol;
            var nextPadding = (int)Math.Floor((panelWidth - 2 * widthPadding - allCol * width) * 1.0 / (allCol - 1));
            return widthPadding + currentCol * (width + nextPadding);
        }

        public int getUIButtonTop(int position)
        {
            // The row is the slot divided by the column count. With 3 columns, slot 3 is in row 1
            // and sits at top 2*20+60=100.
            var row = (int)Math.Floor(position * 1.0 / allCol);
            return (row + 1) * heightPadding + row * height;
        }

        private void startService()
        {
            this.mQTTDeviceHelper = new MQTTHelper();
            this.mQTTDeviceHelper.setListen(this);
            // The device broker listens on every interface. MessageUtil is given the helper before
            // its send timer starts.
            this.mQTTDeviceHelper.CreateMQTTServerAndStart("0.0.0.0", 1883, true);
            MessageUtil.setDeviceHelper(this.mQTTDeviceHelper);
            MessageUtil.startSendDeviceTimer();

            this.mQTTCloudHelper = new MQTTHelper();
            this.mQTTCloudHelper.setListen(this);
            // The cloud client connects with the stored credentials and shares this form as its
            // listener, like the broker.
            this.mQTTCloudHelper.CreateMQTTClientAndStart(Constant.clientId, Constant.url, Constant.port, Constant.username, Constant.passwd);
            MessageUtil.setCloudHelper(this.mQTTCloudHelper);
        }

        /// <summary>
        /// Clears the list and refills it before switching the labels, so the log always matches
        /// the current btnPosition. Page 1 indexes deviceList[btnPosition] and needs a valid
        /// selection.
        /// </summary>
        private void showPage(int type)
        {
            this.type = type;
            logListView.Items.Clear();
            setLog();
            switch (type)
            {
                case 0:
                    leftMainLabel.Text = "全店设备运行日志";
                    rightMainLabel.Visible = false;
                    resetButton.Visible = false;
                    backButton.Visible = false;
                    break;
                case 1:
                    leftMainLabel.Text = deviceList[btnPosition].roomNum + "设备运行日志";
                    rightMainLabel.Visible = true;
                    rightMainLabel.Text = "设备号：" + deviceList[btnPosition].id + "      IP：" + deviceList[btnPosition].ip;
                    resetButton.Visible = true;
                    backButton.Visible = true;
                    backButton.BringToFront();
                    break;
                default:
                    break;
            }
            // Keeps the refresh button above the tiles that share its panel.
            freshButton.BringToFront();
        }

        private DeviceBean getSelectDevice()
        {
            // Returns null when the list is empty or nothing is selected. The delete dialog
            // receives that value as it is.
            if (!ArrayEx.IsNullOrEmpty(deviceList) && btnPosition > -1 && btnPosition < deviceList.Count)
            {
                return deviceList[btnPosition];
            }
            else
            {
                return null;
            }
        }

        private void resetButton_Click(object sender, EventArgs e)
        {
            new DelDeviceForm(getSelectDevice(), this).ShowDialog();
        }

        private void HomeForm_SizeChanged(object sender, EventArgs e)
        {
            // Uses a taller title bar only when the window is maximized.
            if (WindowState == FormWindowState.Maximized)
            {
                TitleHeight = 50;
            }
            else
            {
                TitleHeight = 40;
            }
        }

        /// <summary>
        /// Handles the HTTP replies, one case per tag given at request time. It runs without
        /// Invoke. Fields missing from data leave the current label text in place.
        /// </summary>
        public void listen(int tag, bool isSuccess, JObject result, string msg)
        {
            switch (tag)
            {
                case 0:
                    if (isSuccess)
                    {
                        if (result["data"] != null)
                        {
                            if (result["data"]["agentName"] != null)
                            {
                                // Only uiLabel5 and uiLabel7 change here. The QR image is scaled
                                // to the button's size.
                                uiLabel5.Text = "代理商名称：" + result["data"]?["agentName"];
                            }
                            if (result["data"]?["agentPhone"] != null)
                            {
                                uiLabel7.Text = "代理商电话：" + result["data"]?["agentPhone"];
                            }
                            if (result["data"]?["qrCode"] != null)
                            {
                                uiImageButton1.Image = ImageUtil.getImageByWidthHeight(ImageUtil.GetImage(result["data"]?["qrCode"]?.ToString()), uiImageButton1.Width, uiImageButton1.Height);
                            }
                        }
                    }
                    break;
                case 1:
                    if (isSuccess)
                    {
                        if (result["data"] != null)
                        {
                            //更新本地设备列表
                            if (((JArray)result["data"]).Count() == 0)
                            {
                                new BindForm(this).ShowDialog();
                            }
                            DeviceInfo.setDeviceListByHttp((JArray)result["data"]);
                            setDeviceList();
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Each log entry takes two rows, with the time above the message, so the 800-row cap shows
        /// at most 400 entries. Walking backwards and adding at the end leaves the latest buffered
        /// entry at the top, as insertLog puts it.
        /// </summary>
        private void setLog()
        {
            // An empty id means no filter: every buffered entry is shown.
            var deviceId = btnPosition == -1 ? "" : deviceList[btnPosition].id;
            if (!ArrayEx.IsNullOrEmpty(deviceLog.logList))
            {
                for (int i = deviceLog.logList.Count - 1; i >= 0; i--)
                {
                    if (logListView.Items.Count >= logListItemsCount)
                    {
                        break;
                    }
                    if (deviceLog.logList[i].ma != deviceId && deviceId != "")
                    {
                        continue;
                    }
                    logListView.Items.Add(deviceLog.logList[i].time);
                    logListView.Items.Add(deviceLog.logList[i].msg);
                }
            }
        }

        /// <summary>
        /// Adds one incoming entry at the top when it belongs to the shown device or the page is
        /// unfiltered.
        /// </summary>
        private void insertLog(deviceLogInfo info)
        {
            var deviceId = btnPosition == -1 ? "" : deviceList[btnPosition].id;
            if (info.ma == deviceId || deviceId == "")
            {
                // Index 801 is removed before 800 so that the second index is still valid after
                // the first removal.
                if (logListView.Items.Count > logListItemsCount)
                {
                    logListView.Items.RemoveAt(logListItemsCount + 1);
                    logListView.Items.RemoveAt(logListItemsCount);
                }
                // The message is inserted first and the time after it, so the time ends up on top.
                logListView.Items.Insert(0, info.msg);
                logListView.Items.Insert(0, info.time);
            }
        }

        public void showConfigError(string msg)
        {
            MessageBox.Show(msg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Handles status callbacks. Tags 1 and 2 rebuild the tiles on the UI thread through
        /// Invoke. Tag 2 also returns to the whole-shop page. Tags 4 and 5 show a modal notice.
        /// </summary>
        public void listen(int tag, bool success, string msg)
        {
            switch (tag)
            {
                case 3:
                    needShowData = true;
                    break;

                case 1:
                    this.Invoke(setDeviceList);
                    break;

                case 2:
                    this.Invoke(setDeviceList);
                    this.btnPosition = -1;
                    // setDeviceList has already reset btnPosition and shown page 0, so this
                    // repeats the same state.
                    this.Invoke(showPage, 0);
                    break;

                case 4:
                    showConfigError("请将中间件IP设置为：192.168.16.254后重启应用.");

                    break;

                case 5:
                    showConfigError("请检测中间件联网网后重启应用.");

                    break;

                default:
                    break;
            }
        }

        private void HomeForm_VisibleChanged(object sender, EventArgs e)
        {
            if (needShowData)
            {
                showData();
                needShowData = false;
            }
        }

        public void listen(int tag, bool success, object bean, string msg)
        {
            // Each bean here is treated as a deviceLogInfo. The row insert runs on the UI thread.
            this.Invoke(insertLog, (deviceLogInfo)bean);
        }

        public void getDeviceList()
        {
            // The reply arrives as tag 1 in the JObject overload, which rebuilds the tiles.
            CloudUtil.getMacDeviceList(this, 1);
        }

        private void HomeForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Cancelling the prompt keeps the window open. Confirming writes a close entry to the
            // log before the form closes.
            DialogResult dr = MessageBox.Show("是否确认关闭？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Information);
            if (dr == System.Windows.Forms.DialogResult.Cancel)
            {
                e.Cancel = true;
            }
            else
            {
                LogUtil.WriteLog(LogUtil.closeType, "关闭应用！");
            }
        }

        private void backButton_Click(object sender, EventArgs e)
        {
            // Clears the selection first, because showPage(0) uses btnPosition to filter the log.
            this.btnPosition = -1;
            showPage(0);
        }

        private void freshButton_Click(object sender, EventArgs e)
        {
            this.getDeviceList();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the fixed 1280x800 layout: the tile panel on the left, the log panel on the right
        /// and the info strip along the bottom. It also wires the form's resize, visibility and
        /// closing handlers.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(HomeForm));
            this.BottomuiGroupBox = new UIGroupBox();
            this.uiLabel4 = new UILabel();
            this.uiLabel3 = new UILabel();
            this.uiLabel2 = new UILabel();
            this.uiImageButton4 = new UIImageButton();
            this.uiImageButton3 = new UIImageButton();
            this.uiImageButton2 = new UIImageButton();
            this.uiImageButton1 = new UIImageButton();
            this.MacuiLabel = new UILabel();
            this.uiLabel6 = new UILabel();
            this.uiLabel5 = new UILabel();
            this.uiLabel7 = new UILabel();
            this.uiLabel1 = new UILabel();
            this.freshButton = new UIButton();
            this.leftuiPanel = new UIPanel();
            this.rightuiPanel = new UIPanel();
            this.backButton = new UIButton();
            this.logListView = new System.Windows.Forms.ListView();
            this.uiLine1 = new UILine();
            this.resetButton = new UIButton();
            this.rightMainLabel = new UILabel();
            this.leftMainLabel = new UILabel();
            this.BottomuiGroupBox.SuspendLayout();
            ((ISupportInitialize)this.uiImageButton4).BeginInit();
            ((ISupportInitialize)this.uiImageButton3).BeginInit();
            ((ISupportInitialize)this.uiImageButton2).BeginInit();
            ((ISupportInitialize)this.uiImageButton1).BeginInit();
            this.leftuiPanel.SuspendLayout();
            this.rightuiPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // BottomuiGroupBox
            // 
            this.BottomuiGroupBox.BackColor = Color.FromArgb(33, 41, 62);
            this.BottomuiGroupBox.Controls.Add(this.uiLabel4);
            this.BottomuiGroupBox.Controls.Add(this.uiLabel3);
            this.BottomuiGroupBox.Controls.Add(this.uiLabel2);
            this.BottomuiGroupBox.Controls.Add(this.uiImageButton4);
            this.BottomuiGroupBox.Controls.Add(this.uiImageButton3);
            this.BottomuiGroupBox.Controls.Add(this.uiImageButton2);
            this.BottomuiGroupBox.Controls.Add(this.uiImageButton1);
            this.BottomuiGroupBox.Controls.Add(this.MacuiLabel);
            this.BottomuiGroupBox.Controls.Add(this.uiLabel6);
            this.BottomuiGroupBox.Controls.Add(this.uiLabel5);
            this.BottomuiGroupBox.Controls.Add(this.uiLabel7);
            this.BottomuiGroupBox.Controls.Add(this.uiLabel1);
            this.BottomuiGroupBox.FillColor = Color.Transparent;
            this.BottomuiGroupBox.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.BottomuiGroupBox.Location = new Point(0, 670);
            this.BottomuiGroupBox.Margin = new Padding(4, 5, 4, 5);
            this.BottomuiGroupBox.MinimumSize = new Size(1, 1);
            this.BottomuiGroupBox.Name = "BottomuiGroupBox";
            this.BottomuiGroupBox.Padding = new Padding(0, 32, 0, 0);
            this.BottomuiGroupBox.RectColor = Color.FromArgb(55, 66, 94);
            this.BottomuiGroupBox.Size = new Size(1280, 130);
            this.BottomuiGroupBox.TabIndex = 0;
            this.BottomuiGroupBox.Text = null;
            this.BottomuiGroupBox.TextAlignment = ContentAlignment.MiddleLeft;
            // 
            // uiLabel4
            // 
            this.uiLabel4.BackColor = Color.Transparent;
            this.uiLabel4.Font = new Font("微软雅黑", 7.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.uiLabel4.ForeColor = Color.FromArgb(60, 255, 255, 255);
            this.uiLabel4.Location = new Point(1140, 80);
            this.uiLabel4.Name = "uiLabel4";
            this.uiLabel4.Size = new Size(171, 29);
            this.uiLabel4.TabIndex = 7;
            this.uiLabel4.Text = "打开智客来系统";
            this.uiLabel4.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // uiLabel3
            // 
            this.uiLabel3.BackColor = Color.Transparent;
            this.uiLabel3.Font = new Font("微软雅黑", 7.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.uiLabel3.ForeColor = Color.FromArgb(60, 255, 255, 255);
            this.uiLabel3.Location = new Point(1014, 80);
            this.uiLabel3.Name = "uiLabel3";
            this.uiLabel3.Size = new Size(139, 29);
            this.uiLabel3.TabIndex = 6;
            this.uiLabel3.Text = "扫码添加客户微信";
            this.uiLabel3.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // uiLabel2
            // 
            this.uiLabel2.BackColor = Color.Transparent;
            this.uiLabel2.Font = new Font("微软雅黑", 7.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.uiLabel2.ForeColor = Color.FromArgb(60, 255, 255, 255);
            this.uiLabel2.Location = new Point(906, 80);
            this.uiLabel2.Name = "uiLabel2";
            this.uiLabel2.Size = new Size(119, 29);
            this.uiLabel2.TabIndex = 5;
            this.uiLabel2.Text = "扫码关注公众号";
            this.uiLabel2.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // uiImageButton4
            // 
            this.uiImageButton4.BackgroundImage = Properties.Resources.小智;
            this.uiImageButton4.BackgroundImageLayout = ImageLayout.Stretch;
            this.uiImageButton4.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.uiImageButton4.Location = new Point(1161, 17);
            this.uiImageButton4.Name = "uiImageButton4";
            this.uiImageButton4.Size = new Size(60, 60);
            this.uiImageButton4.TabIndex = 4;
            this.uiImageButton4.TabStop = false;
            this.uiImageButton4.Text = null;
            // 
            // uiImageButton3
            // 
            this.uiImageButton3.BackgroundImage = Properties.Resources.官网二维码;
            this.uiImageButton3.BackgroundImageLayout = ImageLayout.Stretch;
            this.uiImageButton3.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.uiImageButton3.Location = new Point(1043, 15);
            this.uiImageButton3.Name = "uiImageButton3";
            this.uiImageButton3.Size = new Size(60, 60);
            this.uiImageButton3.TabIndex = 3;
            this.uiImageButton3.TabStop = false;
            this.uiImageButton3.Text = null;
            // 
            // uiImageButton2
            // 
            this.uiImageButton2.BackgroundImage = Properties.Resources.公众号;
            this.uiImageButton2.BackgroundImageLayout = ImageLayout.Stretch;
            this.uiImageButton2.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.uiImageButton2.Location = new Point(930, 17);
            this.uiImageButton2.Name = "uiImageButton2";
            this.uiImageButton2.Size = new Size(60, 60);
            this.uiImageButton2.TabIndex = 2;
            this.uiImageButton2.TabStop = false;
            this.uiImageButton2.Text = null;
            // 
            // uiImageButton1
            // 
            this.uiImageButton1.BackgroundImageLayout = ImageLayout.Stretch;
            this.uiImageButton1.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.uiImageButton1.Location = new Point(38, 17);
            this.uiImageButton1.Name = "uiImageButton1";
            this.uiImageButton1.Size = new Size(60, 60);
            this.uiImageButton1.TabIndex = 0;
            this.uiImageButton1.TabStop = false;
            this.uiImageButton1.Text = null;
            this.uiImageButton1.ZoomScaleDisabled = true;
            // 
            // MacuiLabel
            // 
            this.MacuiLabel.BackColor = Color.Transparent;
            this.MacuiLabel.Font = new Font("微软雅黑", 12F, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.MacuiLabel.ForeColor = Color.White;
            this.MacuiLabel.Location = new Point(410, 41);
            this.MacuiLabel.Name = "MacuiLabel";
            this.MacuiLabel.Size = new Size(528, 29);
            this.MacuiLabel.TabIndex = 8;
            this.MacuiLabel.Text = "中间件ID (Mac)：";
            this.MacuiLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // uiLabel6
            // 
            this.uiLabel6.BackColor = Color.Transparent;
            this.uiLabel6.FlatStyle = FlatStyle.Flat;
            this.uiLabel6.Font = new Font("微软雅黑", 7.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.uiLabel6.ForeColor = Color.FromArgb(60, 255, 255, 255);
            this.uiLabel6.Location = new Point(395, 78);
            this.uiLabel6.Margin = new Padding(0);
            this.uiLabel6.Name = "uiLabel6";
            this.uiLabel6.Size = new Size(558, 40);
            this.uiLabel6.TabIndex = 9;
            this.uiLabel6.Text = "智客来提供技术支持：400-000-0000";
            this.uiLabel6.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // uiLabel5
            // 
            this.uiLabel5.BackColor = Color.FromArgb(33, 41, 62);
            this.uiLabel5.FlatStyle = FlatStyle.Flat;
            this.uiLabel5.Font = new Font("微软雅黑", 7.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.uiLabel5.ForeColor = Color.Transparent;
            this.uiLabel5.Location = new Point(149, 46);
            this.uiLabel5.Margin = new Padding(0);
            this.uiLabel5.Name = "uiLabel5";
            this.uiLabel5.Size = new Size(301, 29);
            this.uiLabel5.TabIndex = 10;
            this.uiLabel5.Text = "代理商名称：李四";
            this.uiLabel5.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // uiLabel7
            // 
            this.uiLabel7.BackColor = Color.Transparent;
            this.uiLabel7.Font = new Font("微软雅黑", 7.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.uiLabel7.ForeColor = Color.Transparent;
            this.uiLabel7.Location = new Point(149, 75);
            this.uiLabel7.Name = "uiLabel7";
            this.uiLabel7.Size = new Size(334, 29);
            this.uiLabel7.TabIndex = 11;
            this.uiLabel7.Text = "代理商电话：12345678900";
            this.uiLabel7.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // uiLabel1
            // 
            this.uiLabel1.BackColor = Color.Transparent;
            this.uiLabel1.Font = new Font("微软雅黑", 7.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.uiLabel1.ForeColor = Color.FromArgb(60, 255, 255, 255);
            this.uiLabel1.Location = new Point(19, 75);
            this.uiLabel1.Name = "uiLabel1";
            this.uiLabel1.Size = new Size(153, 34);
            this.uiLabel1.TabIndex = 1;
            this.uiLabel1.Text = "扫一扫添加微信";
            this.uiLabel1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // freshButton
            // 
            this.freshButton.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.freshButton.ForeDisableColor = Color.White;
            this.freshButton.Location = new Point(320, 590);
            this.freshButton.MinimumSize = new Size(1, 1);
            this.freshButton.Name = "freshButton";
            this.freshButton.Size = new Size(53, 26);
            this.freshButton.TabIndex = 15;
            this.freshButton.Text = "刷新";
            this.freshButton.TipsFont = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.freshButton.Click += new EventHandler(this.freshButton_Click);
            // 
            // leftuiPanel
            // 
            this.leftuiPanel.BackColor = Color.FromArgb(33, 41, 62);
            this.leftuiPanel.Controls.Add(this.freshButton);
            this.leftuiPanel.FillColor = Color.FromArgb(33, 41, 62);
            this.leftuiPanel.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.leftuiPanel.Location = new Point(0, 41);
            this.leftuiPanel.Margin = new Padding(4, 5, 4, 5);
            this.leftuiPanel.MinimumSize = new Size(1, 1);
            this.leftuiPanel.Name = "leftuiPanel";
            this.leftuiPanel.RectColor = Color.FromArgb(33, 41, 62);
            this.leftuiPanel.Size = new Size(380, 625);
            this.leftuiPanel.TabIndex = 1;
            this.leftuiPanel.Text = null;
            this.leftuiPanel.TextAlignment = ContentAlignment.MiddleCenter;
            // 
            // rightuiPanel
            // 
            this.rightuiPanel.BackColor = Color.FromArgb(55, 66, 94);
            this.rightuiPanel.Controls.Add(this.backButton);
            this.rightuiPanel.Controls.Add(this.logListView);
            this.rightuiPanel.Controls.Add(this.uiLine1);
            this.rightuiPanel.Controls.Add(this.resetButton);
            this.rightuiPanel.Controls.Add(this.rightMainLabel);
            this.rightuiPanel.Controls.Add(this.leftMainLabel);
            this.rightuiPanel.FillColor = Color.FromArgb(55, 66, 94);
            this.rightuiPanel.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.rightuiPanel.Location = new Point(380, 41);
            this.rightuiPanel.Margin = new Padding(4, 5, 4, 5);
            this.rightuiPanel.MinimumSize = new Size(1, 1);
            this.rightuiPanel.Name = "rightuiPanel";
            this.rightuiPanel.RectColor = Color.FromArgb(55, 66, 94);
            this.rightuiPanel.Size = new Size(900, 625);
            this.rightuiPanel.TabIndex = 2;
            this.rightuiPanel.Text = null;
            this.rightuiPanel.TextAlignment = ContentAlignment.MiddleCenter;
            // 
            // backButton
            // 
            this.backButton.Font = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.backButton.ForeDisableColor = Color.White;
            this.backButton.Location = new Point(7, 26);
            this.backButton.MinimumSize = new Size(1, 1);
            this.backButton.Name = "backButton";
            this.backButton.Size = new Size(53, 26);
            this.backButton.TabIndex = 16;
            this.backButton.Text = "返回";
            this.backButton.TipsFont = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.backButton.Visible = false;
            this.backButton.Click += new EventHandler(this.backButton_Click);
            // 
            // logListView
            // 
            this.logListView.BackColor = Color.FromArgb(55, 66, 94);
            this.logListView.Font = new Font("微软雅黑", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.logListView.ForeColor = Color.White;
            this.logListView.HeaderStyle = ColumnHeaderStyle.None;
            this.logListView.Location = new Point(7, 87);
            this.logListView.Name = "logListView";
            this.logListView.Size = new Size(890, 529);
            this.logListView.TabIndex = 17;
            this.logListView.UseCompatibleStateImageBehavior = false;
            this.logListView.View = View.Details;
            // 
            // uiLine1
            // 
            this.uiLine1.BackColor = Color.FromArgb(55, 66, 94);
            this.uiLine1.Font = new Font("宋体", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.uiLine1.ForeColor = Color.FromArgb(48, 48, 48);
            this.uiLine1.LineColor = Color.FromArgb(77, 84, 101);
            this.uiLine1.LineSize = 2;
            this.uiLine1.Location = new Point(0, 63);
            this.uiLine1.MinimumSize = new Size(1, 1);
            this.uiLine1.Name = "uiLine1";
            this.uiLine1.Size = new Size(900, 36);
            this.uiLine1.TabIndex = 16;
            // 
            // resetButton
            // 
            this.resetButton.Font = new Font("微软雅黑", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.resetButton.ForeDisableColor = Color.White;
            this.resetButton.Location = new Point(760, 15);
            this.resetButton.MinimumSize = new Size(1, 1);
            this.resetButton.Name = "resetButton";
            this.resetButton.Size = new Size(125, 45);
            this.resetButton.TabIndex = 14;
            this.resetButton.Text = "解绑设备";
            this.resetButton.TipsFont = new Font("宋体", 9F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.resetButton.Click += new EventHandler(this.resetButton_Click);
            // 
            // rightMainLabel
            // 
            this.rightMainLabel.BackColor = Color.Transparent;
            this.rightMainLabel.Font = new Font("微软雅黑", 12F, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.rightMainLabel.ForeColor = Color.White;
            this.rightMainLabel.Location = new Point(283, 23);
            this.rightMainLabel.Name = "rightMainLabel";
            this.rightMainLabel.Size = new Size(471, 29);
            this.rightMainLabel.TabIndex = 13;
            this.rightMainLabel.Text = "设备号";
            this.rightMainLabel.TextAlign = ContentAlignment.MiddleRight;
            // 
            // leftMainLabel
            // 
            this.leftMainLabel.BackColor = Color.Transparent;
            this.leftMainLabel.FlatStyle = FlatStyle.Flat;
            this.leftMainLabel.Font = new Font("微软雅黑", 12F, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.leftMainLabel.ForeColor = Color.White;
            this.leftMainLabel.Location = new Point(66, 23);
            this.leftMainLabel.Name = "leftMainLabel";
            this.leftMainLabel.Size = new Size(267, 29);
            this.leftMainLabel.TabIndex = 12;
            this.leftMainLabel.Text = "设备运行日志";
            this.leftMainLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // HomeForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(77, 84, 101);
            this.ClientSize = new Size(1280, 800);
            this.Controls.Add(this.rightuiPanel);
            this.Controls.Add(this.BottomuiGroupBox);
            this.Controls.Add(this.leftuiPanel);
            this.Font = new Font("微软雅黑", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.MaximizeBox = false;
            this.Name = "HomeForm";
            this.Padding = new Padding(0, 40, 0, 0);
            this.RectColor = Color.Transparent;
            this.ShowRect = false;
            this.ShowTitleIcon = true;
            this.Text = "";
            this.TitleColor = Color.FromArgb(55, 66, 94);
            this.TitleHeight = 40;
            this.FormClosing += new FormClosingEventHandler(this.HomeForm_FormClosing);
            this.SizeChanged += new EventHandler(this.HomeForm_SizeChanged);
            this.VisibleChanged += new EventHandler(this.HomeForm_VisibleChanged);
            this.Resize += new EventHandler(this.HomeForm_Resize);
            this.BottomuiGroupBox.ResumeLayout(false);
            ((ISupportInitialize)this.uiImageButton4).EndInit();
            ((ISupportInitialize)this.uiImageButton3).EndInit();
            ((ISupportInitialize)this.uiImageButton2).EndInit();
            ((ISupportInitialize)this.uiImageButton1).EndInit();
            this.leftuiPanel.ResumeLayout(false);
            this.rightuiPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}

/*
 * Dialog that takes a device number and a room number, asks the cloud to add the device, and on
 * success records it locally. The button is disabled while the request is pending and re-enabled
 * in listen, which CloudUtil calls back on the UI thread. listen reads the trimmed text boxes
 * again to build the local record.
 */
using Common.listen;
using Newtonsoft.Json.Linq;
using Sunny.UI;
using System;
using System.Drawing;
using System.Windows.Forms;
using BraneTec.bean;
using BraneTec.utils;

namespace BraneTec.form
{
    /// <summary>
    /// 添加设备：云端添加成功后登记到本地设备列表
    /// </summary>
    public class AddDeviceForm : UIForm, HttpListen
    {
        private UILabel maLabel;
        private UILabel roomLabel;
        private TextBox maTextBox;
        private TextBox roomTextBox;
        private UIButton okButton;

        public AddDeviceForm()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Trimming makes input of only spaces count as empty.
            if (string.IsNullOrEmpty(maTextBox.Text.Trim()) || string.IsNullOrEmpty(roomTextBox.Text.Trim()))
            {
                MessageBox.Show("请输入设备号和房间号", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            okButton.Enabled = false;
            // Tag 0 is passed through; listen does not look at it.
            CloudUtil.addDevice(maTextBox.Text.Trim(), roomTextBox.Text.Trim(), this, 0);
        }

        public void listen(int tag, bool isSuccess, JObject result, string msg)
        {
            okButton.Enabled = true;
            if (!isSuccess)
            {
                MessageBox.Show(string.IsNullOrEmpty(msg) ? "添加设备失败" : msg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else if (DeviceInfo.saveDeviceByHttpAddDevice(maTextBox.Text.Trim(), roomTextBox.Text.Trim()) == null)
            {
                // Here the cloud accepted the device, but a null return from
                // saveDeviceByHttpAddDevice is treated as the device already being in the local
                // list.
                MessageBox.Show("设备已存在", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            else
            {
                // The dialog closes only on full success, so the user can correct input and retry.
                Close();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Base close handling runs first; disposal is then posted to the message queue, so it
            // happens after this close event completes.
            base.OnFormClosed(e);
            //关闭后释放窗体，不留给终结器（Mono 在终结时会用已释放的字体重新布局而崩溃）
            BeginInvoke(new Action(Dispose));
        }

        /// <summary>
        /// Fixed 500x280 layout with AutoScaleMode.None, so controls are not scaled for DPI.
        /// </summary>
        private void InitializeComponent()
        {
            this.maLabel = new UILabel();
            this.roomLabel = new UILabel();
            this.maTextBox = new TextBox();
            this.roomTextBox = new TextBox();
            this.okButton = new UIButton();
            this.SuspendLayout();
            // 
            // maLabel
            // 
            this.maLabel.BackColor = Color.Transparent;
            this.maLabel.Font = new Font("微软雅黑", 12F, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.maLabel.ForeColor = Color.White;
            this.maLabel.Location = new Point(60, 80);
            this.maLabel.Name = "maLabel";
            this.maLabel.Size = new Size(100, 29);
            this.maLabel.Text = "设备号：";
            this.maLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // roomLabel
            // 
            this.roomLabel.BackColor = Color.Transparent;
            this.roomLabel.Font = new Font("微软雅黑", 12F, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.roomLabel.ForeColor = Color.White;
            this.roomLabel.Location = new Point(60, 140);
            this.roomLabel.Name = "roomLabel";
            this.roomLabel.Size = new Size(100, 29);
            this.roomLabel.Text = "房间号：";
            this.roomLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // maTextBox
            // 
            this.maTextBox.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.maTextBox.Location = new Point(160, 78);
            this.maTextBox.Name = "maTextBox";
            this.maTextBox.Size = new Size(260, 33);
            this.maTextBox.TabIndex = 0;
            // 
            // roomTextBox
            // 
            this.roomTextBox.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.roomTextBox.Location = new Point(160, 138);
            this.roomTextBox.Name = "roomTextBox";
            this.roomTextBox.Size = new Size(260, 33);
            this.roomTextBox.TabIndex = 1;
            // 
            // okButton
            // 
            this.okButton.Font = new Font("微软雅黑", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.okButton.Location = new Point(190, 200);
            this.okButton.Name = "okButton";
            this.okButton.Radius = 10;
            this.okButton.Size = new Size(125, 45);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "确定";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // AddDeviceForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(55, 66, 94);
            this.ClientSize = new Size(500, 280);
            this.Controls.Add(this.maLabel);
            this.Controls.Add(this.roomLabel);
            this.Controls.Add(this.maTextBox);
            this.Controls.Add(this.roomTextBox);
            this.Controls.Add(this.okButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddDeviceForm";
            this.Padding = new Padding(0, 40, 0, 0);
            this.ShowRect = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "添加设备";
            this.TitleColor = Color.FromArgb(55, 66, 94);
            this.TitleHeight = 40;
            this.ResumeLayout(false);
        }
    }
}

/*
 * Confirmation dialog for unbinding a device. Rather than calling a delete API, it uploads the
 * full local device list minus this device, replacing the cloud list. Only after the cloud accepts
 * does it remove the device locally and close.
 */
using Common.listen;
using Newtonsoft.Json.Linq;
using Sunny.UI;
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BraneTec.bean;
using BraneTec.utils;

namespace BraneTec.form
{
    /// <summary>
    /// 解绑设备：云端同步去掉该设备的列表后从本地设备列表删除
    /// </summary>
    public class DelDeviceForm : UIForm, HttpListen
    {
        /// <summary>
        /// Device to unbind; its room and id fill the prompt, and its id selects what is removed.
        /// </summary>
        private DeviceBean device;
        private UILabel infoLabel;
        private UIButton okButton;
        private UIButton cancelButton;

        public DelDeviceForm(DeviceBean device, HomeForm homeForm)
        {
            this.device = device;
            InitializeComponent();
            infoLabel.Text = "确定解绑 " + device.roomNum + " 房间的设备（设备号：" + device.id + "）？";
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            okButton.Enabled = false;
            // Filtering by id leaves out every entry with this id, not just one.
            CloudUtil.registerDevice(DeviceBean.GetDevice().Where(item => item.id != device.id).ToList(), this, 0);
        }

        public void listen(int tag, bool isSuccess, JObject result, string msg)
        {
            // Re-enabled on every reply, so a failure allows a retry.
            okButton.Enabled = true;
            if (isSuccess)
            {
                DeviceInfo.saveDeviceByHttpDelDevice(device.id);
                Close();
            }
            else
            {
                MessageBox.Show(string.IsNullOrEmpty(msg) ? "解绑设备失败" : msg, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            //关闭后释放窗体，不留给终结器（Mono 在终结时会用已释放的字体重新布局而崩溃）
            BeginInvoke(new Action(Dispose));
        }

        private void InitializeComponent()
        {
            this.infoLabel = new UILabel();
            this.okButton = new UIButton();
            this.cancelButton = new UIButton();
            this.SuspendLayout();
            // 
            // infoLabel
            // 
            this.infoLabel.BackColor = Color.Transparent;
            this.infoLabel.Font = new Font("微软雅黑", 12F, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.infoLabel.ForeColor = Color.White;
            this.infoLabel.Location = new Point(30, 80);
            this.infoLabel.Name = "infoLabel";
            this.infoLabel.Size = new Size(440, 80);
            this.infoLabel.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // okButton
            // 
            this.okButton.Font = new Font("微软雅黑", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.okButton.Location = new Point(100, 190);
            this.okButton.Name = "okButton";
            this.okButton.Radius = 10;
            this.okButton.Size = new Size(125, 45);
            this.okButton.TabIndex = 0;
            this.okButton.Text = "确定";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // cancelButton
            // 
            this.cancelButton.BackColor = Color.FromArgb(122, 127, 139);
            this.cancelButton.Font = new Font("微软雅黑", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.cancelButton.Location = new Point(275, 190);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Radius = 10;
            this.cancelButton.Size = new Size(125, 45);
            this.cancelButton.TabIndex = 1;
            this.cancelButton.Text = "取消";
            this.cancelButton.Click += (object sender, EventArgs e) => Close();
            // 
            // DelDeviceForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(55, 66, 94);
            this.ClientSize = new Size(500, 280);
            this.Controls.Add(this.infoLabel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DelDeviceForm";
            this.Padding = new Padding(0, 40, 0, 0);
            this.ShowRect = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "解绑设备";
            this.TitleColor = Color.FromArgb(55, 66, 94);
            this.TitleHeight = 40;
            this.ResumeLayout(false);
        }
    }
}

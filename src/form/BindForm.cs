/*
 * Dialog that sends a store ID to the cloud for binding. When Constant.setConfig accepts the
 * reply, it notifies the home form and closes. The bind button is disabled for the duration of the
 * request and re-enabled in listen.
 */
using Common.listen;
using Newtonsoft.Json.Linq;
using Sunny.UI;
using System;
using System.Drawing;
using System.Windows.Forms;
using BraneTec.constant;
using BraneTec.utils;

namespace BraneTec.form
{
    /// <summary>
    /// 绑定门店：输入门店ID，云端绑定成功后写入配置
    /// </summary>
    public class BindForm : UIForm, HttpListen
    {
        /// <summary>
        /// Kept so the owning home form can be notified after a successful bind.
        /// </summary>
        private HomeForm homeForm;
        private UILabel storeIdLabel;
        private TextBox storeIdTextBox;
        private UIButton bindButton;

        public BindForm(HomeForm homeForm)
        {
            this.homeForm = homeForm;
            InitializeComponent();
        }

        private void bindButton_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(storeIdTextBox.Text.Trim()))
            {
                MessageBox.Show("请输入门店ID", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            bindButton.Enabled = false;
            CloudUtil.bind(storeIdTextBox.Text.Trim(), this, 0);
        }

        public void listen(int tag, bool isSuccess, JObject result, string msg)
        {
            bindButton.Enabled = true;
            // setConfig is called even when the request failed and result may be null; its return
            // value alone decides success.
            if (Constant.setConfig(result, storeIdTextBox.Text.Trim()))
            {
                homeForm.listen(3, true, "");
                Close();
            }
            else
            {
                // The cloud's message is shown only when the request itself failed; a successful
                // request whose reply setConfig rejects shows the generic text.
                MessageBox.Show(!isSuccess && !string.IsNullOrEmpty(msg) ? msg : "绑定失败", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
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
            this.storeIdLabel = new UILabel();
            this.storeIdTextBox = new TextBox();
            this.bindButton = new UIButton();
            this.SuspendLayout();
            // 
            // storeIdLabel
            // 
            this.storeIdLabel.BackColor = Color.Transparent;
            this.storeIdLabel.Font = new Font("微软雅黑", 12F, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.storeIdLabel.ForeColor = Color.White;
            this.storeIdLabel.Location = new Point(60, 110);
            this.storeIdLabel.Name = "storeIdLabel";
            this.storeIdLabel.Size = new Size(100, 29);
            this.storeIdLabel.Text = "门店ID：";
            this.storeIdLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // storeIdTextBox
            // 
            this.storeIdTextBox.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.storeIdTextBox.Location = new Point(160, 108);
            this.storeIdTextBox.Name = "storeIdTextBox";
            this.storeIdTextBox.Size = new Size(260, 33);
            this.storeIdTextBox.TabIndex = 0;
            // 
            // bindButton
            // 
            this.bindButton.Font = new Font("微软雅黑", 10.8F, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.bindButton.Location = new Point(190, 180);
            this.bindButton.Name = "bindButton";
            this.bindButton.Radius = 10;
            this.bindButton.Size = new Size(125, 45);
            this.bindButton.TabIndex = 1;
            this.bindButton.Text = "绑定";
            this.bindButton.Click += new EventHandler(this.bindButton_Click);
            // 
            // BindForm
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = Color.FromArgb(55, 66, 94);
            this.BackgroundImage = Properties.Resources.back_bind;
            this.BackgroundImageLayout = ImageLayout.Stretch;
            this.ClientSize = new Size(500, 280);
            this.Controls.Add(this.storeIdLabel);
            this.Controls.Add(this.storeIdTextBox);
            this.Controls.Add(this.bindButton);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BindForm";
            this.Padding = new Padding(0, 40, 0, 0);
            this.ShowRect = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "绑定门店";
            this.TitleColor = Color.FromArgb(55, 66, 94);
            this.TitleHeight = 40;
            this.ResumeLayout(false);
        }
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;
using Authorization;

namespace AuthorizationForm
{
    /// <summary>
    /// 授权码激活界面：向授权服务器验证授权码，通过后写入 .modDll\Authorization.orz。
    /// </summary>
    public class Form : System.Windows.Forms.Form
    {
        private TextBox KeyBox = new TextBox { Location = new Point(12, 40), Width = 300 };
        private Button ActivateButton = new Button { Text = "激活", Location = new Point(320, 38), Width = 75 };

        public Form()
        {
            Text = "授权码激活";
            ClientSize = new Size(410, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Text = "请输入授权码：", Location = new Point(12, 12), AutoSize = true });
            Controls.Add(KeyBox);
            Controls.Add(ActivateButton);
            ActivateButton.Click += Activate_Click;
        }

        private void Activate_Click(object sender, EventArgs e)
        {
            try
            {
                StageBack back = BackStage.GetStageBack(KeyBox.Text);
                if (!back.authorized)
                    MessageBox.Show(back.message, "激活失败", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else if (BackStage.WriteAuthorizationFile(AppDomain.CurrentDomain.BaseDirectory + ".modDll\\Authorization.orz", KeyBox.Text))
                    MessageBox.Show("激活成功，请重新启动面板", "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                    MessageBox.Show("授权文件写入失败", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}

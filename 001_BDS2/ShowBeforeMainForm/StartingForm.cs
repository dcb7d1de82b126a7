using System.Drawing;
using System.Windows.Forms;

namespace ShowBeforeMainForm
{
    /// <summary>
    /// 面板启动画面：MainWindow 在加载前显示，加载完成后关闭。
    /// </summary>
    public class StartingForm : Form
    {
        public StartingForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            Size = new Size(360, 120);
            BackColor = Color.FromArgb(0x39, 0xC5, 0xBB);
            Controls.Add(new Label
            {
                Text = "面板启动中，请稍候……",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Color.White,
                Font = new Font(FontFamily.GenericSansSerif, 14)
            });
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;
using syrotor.UserType;

namespace BDS控制面板2.UserControlBox
{
    /// <summary>
    /// Set_User.xaml 的交互逻辑：面板设置
    /// </summary>
    public partial class Set_User : UserControl
    {
        private MainWindow main;

        public Set_User(MainWindow main)
        {
            InitializeComponent();
            this.main = main;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox box in new[] { RestartMeg, ShutdownMeg, ServerType, AutoIP, CmdNoColor })
                box.IsChecked = Convert.ToBoolean(main.ServerNumGet(SwitchID(box)));
            DraneTraLevel.Text = main.ServerNumGet(ServerTypeID.DraneTraLevel).ToString();
            CQPort.Text = main.CQPort.ToString();
            PublicIP.Text = main.publicIP.ip;
            PublicPort.Text = main.publicIP.port.ToString();
            MaxSaveWords.Text = main.MaxSaveWords.ToString();
            main.EnumVisual(this, main.ViewColor);
        }

        //开关，Tag 为对应的 ServerTypeID
        private void Switch_Click(object sender, RoutedEventArgs e)
        {
            CheckBox box = (CheckBox)sender;
            main.ServerNumSet(SwitchID(box), box.IsChecked == true ? 1 : 0);
        }

        private static ServerTypeID SwitchID(CheckBox box) => (ServerTypeID)Enum.Parse(typeof(ServerTypeID), box.Tag.ToString());

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int level = Convert.ToInt32(DraneTraLevel.Text);
                int port = Convert.ToInt32(CQPort.Text);
                int publicPort = Convert.ToInt32(PublicPort.Text);
                int maxSave = Convert.ToInt32(MaxSaveWords.Text);
                //设定按位保存，等级只能为一位数
                if (level < 0 || level > 9) throw new FormatException("云黑踢出等级只能为0-9");
                main.ServerNumSet(ServerTypeID.DraneTraLevel, level);
                if (port != main.CQPort) main.CQPort = port;
                main.publicIP.ip = PublicIP.Text;
                main.publicIP.port = publicPort;
                main.MaxSaveWords = maxSave;
                main.yuuka.YuukaWriter("PublicIP", main.publicIP.ip);
                main.yuuka.YuukaWriter("PublicPort", main.publicIP.port);
                main.yuuka.YuukaWriter("MaxSaveWords", main.MaxSaveWords);
                MessageBox.Show("设置已保存", "提示", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

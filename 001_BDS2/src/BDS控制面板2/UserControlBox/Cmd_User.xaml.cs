/*
 * Handles the console box: the words stop, clear, start and restart are acted on by the panel
 * itself, and any other text goes to the server as a command. The output box is kept scrolled to
 * its end and is emptied once it reaches 20000 characters.
 */
using BDS控制面板2.Cs;
using syrotor.Cs;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BDS控制面板2.UserControlBox
{
    /// <summary>
    /// Cmd_User.xaml 的交互逻辑
    /// </summary>
    public partial class Cmd_User : UserControl
    {
        MainWindow main;
        public Cmd_User(MainWindow main)
        {
            InitializeComponent();
            this.main = main;
        }

        private void InfoSend_Click(object sender, RoutedEventArgs e)
        {
            // The matches are exact and case-sensitive, so "Stop" or " stop" is sent to the server
            // as an ordinary command.
            if (InfoBox.Text == "stop")
            {
                // The closing flag is checked first, so a second stop while shutting down only
                // logs a warning.
                if (main.server.closing)
                    Cs.Log.LogAdd(main,"服务器正在关闭，请勿重复进行关闭操作！", Cs.LogMegID.System, System.Windows.Media.Color.FromRgb(220, 20, 60));
                else if (!main.server.GetBDSrunning)
                    Cs.Log.LogAdd(main, "服务器处于关闭状态！", Cs.LogMegID.System, System.Windows.Media.Color.FromRgb(220, 20, 60));
                else
                {
                    main.server.Stop(1);
                    Cs.Log.LogAdd(main, "服务器正在关闭，请勿重复进行关闭操作！", Cs.LogMegID.System, System.Windows.Media.Color.FromRgb(220, 20, 60));
                }
            }
            else if (InfoBox.Text == "clear")
            {
                CmdBox.Text = null;
            }
            else if (InfoBox.Text == "start")
            {
                // This goes through the control page's toggle, so "start" typed while the server
                // runs stops it instead.
                main.control_User.StartServer();
            }
            else if (InfoBox.Text == "restart")
            {
                main.server.Restart();
            }
            else
            {
                main.server.sendCommand(InfoBox.Text);
            }
            InfoBox.Text = null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Null is passed because the handler does not read its event arguments.
            CmdBox_SizeChanged(sender, null);
            main.EnumVisual(this, main.ViewColor);
        }

        private void CmdBox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            CmdBoxScroll.ScrollToEnd();
            if (CmdBox.Text.Length >= 20000)
                CmdBox.Text = null;
        }
    }
}

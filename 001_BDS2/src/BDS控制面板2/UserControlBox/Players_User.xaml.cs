/*
 * Shows the player and message logs and sends chat lines to the running server as say commands.
 * Each log box scrolls to its end when its text changes and is emptied once it reaches 20000
 * characters.
 */
using System.Windows;
using System.Windows.Controls;
using syrotor.UserView;

namespace BDS控制面板2.UserControlBox
{
    /// <summary>
    /// Players_User.xaml 的交互逻辑
    /// </summary>
    public partial class Players_User : UserControl
    {
        private MainWindow main;

        public Players_User(MainWindow main)
        {
            InitializeComponent();
            this.main = main;
        }

        private void PlayerBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            PlayerBox.ScrollToEnd();
            if (PlayerBox.Text.Length >= 20000) PlayerBox.Text = null;
        }

        private void MegBox_TextChanged(object sender, TextChangedEventArgs e = null)
        {
            MegBox.ScrollToEnd();
            if (MegBox.Text.Length >= 20000) MegBox.Text = null;
        }

        private void MegSend_Click(object sender, RoutedEventArgs e)
        {
            main.server.sendCommand("say " + InfoMegSend.Text);
            InfoMegSend.Text = null;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The handlers are called directly with null arguments so that both boxes show their
            // latest text when the control appears.
            PlayerBox_TextChanged(sender, null);
            MegBox_TextChanged(sender, null);
            main.EnumVisual(this, main.ViewColor);
        }
    }
}

using System.Windows;

namespace BDS控制面板2
{
    /// <summary>
    /// App.xaml 的交互逻辑：启动面板主窗口
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}

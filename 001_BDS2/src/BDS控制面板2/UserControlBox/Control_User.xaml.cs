/*
 * Runs the server control page: it starts and stops the server, sends op, whitelist, kick and
 * difficulty commands, and shows live CPU and RAM charts. It keeps two kinds of backup. Fixed
 * times of day live in clockList as DateTimes on day 0001-01-01, so only clock time is compared.
 * PrintfButton sorts them, renumbers them and sets Next, and a one-second System.Timers timer runs
 * main.BDSBackup once the time reaches Next. A separate interval countdown lowers main.TimeDown on
 * a background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using LiveCharts;
using LiveCharts.Wpf;

using System.Threading;

using System.IO;
using System.IO.Compression;

using System.Diagnostics;

using System.Windows.Media.Animation;

using System.Text.RegularExpressions;

using syrotor.Cs;
using BDS控制面板2.Cs;
using syrotor.UserView;
using syrotor.UserType;
using syrotor.Cs.BDUS;

namespace BDS控制面板2.UserControlBox
{
    /// <summary>
    /// Control_User.xaml 的交互逻辑
    /// </summary>
    public partial class Control_User : UserControl
    {
        private MainWindow main;
        /// <summary>
        /// The next scheduled backup, dated 0001-01-01, or 0001-01-02 when it falls tomorrow.
        /// </summary>
        private DateTime Next = new DateTime(1, 1, 1, 0, 0, 0);
        /// <summary>
        /// Interval countdown thread, null until TimeSave_Click first accepts a value of 10 or
        /// more.
        /// </summary>
        private Thread thread;
        private string worldinfo;
        /// <summary>
        /// Canvas position of MovePanel for the main page; BDUSetCo is the position that shows the
        /// backup settings.
        /// </summary>
        private Point MainSetCo = new Point { X = 0, Y = 0 };
        public Control_User(MainWindow main)
        {
            InitializeComponent();
            // Authorization from main.stage decides whether the extra settings can be used.
            MoreSetGrid.IsEnabled = main.stage.authorized;
            this.main = main;
            worldinfo = main.worldinfo;
            StartLive();
            ClockTimer();
            MoreSet.Visibility = main.stage.authorized ? Visibility.Visible : Visibility.Collapsed;
            MoreSet.IsEnabled = main.stage.authorized;
        }

        #region 重要计时器

        private void ClockTimer()
        {
            // Elapsed fires on a thread-pool thread, so UI elements are only touched through a
            // Dispatcher.
            System.Timers.Timer timer = new System.Timers.Timer(1000);
            timer.Enabled = true;
            timer.AutoReset = true;
            timer.Elapsed += Timer_Elapsed;
        }//备份计时器

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // With no scheduled times there is no countdown and no backup.
            if (clockList.Count < 1) return;
            // The date is dropped so the tick compares with clockList entries by clock time only.
            DateTime nowTime = new DateTime(1, 1, 1, e.SignalTime.Hour, e.SignalTime.Minute,e.SignalTime.Second);
            // A Next on day 2 comes back to day 1 once midnight has passed.
            if (Next - nowTime >= TimeSpan.FromDays(1)) Next = Next.AddDays(-1);
            TimerShow.Dispatcher.Invoke(new Action(() => {
                TimerShow.Content = (Next - nowTime).ToString();
            }));//多进程问题
            // Next 08:00:00 and a tick at 08:00:00 gives equality, so the backup runs. The >=
            // still catches a later tick if that exact second is missed.
            if (nowTime >= Next)
            {
                main.BDSBackup();
                // Worked out on the UI thread, where the list is added to, deleted from and sorted.
                Next = Dispatcher.Invoke(() => GetNextTime(e.SignalTime));
            }
        }//计时器主体

        private DateTime GetNextTime(DateTime nowTime)
        {
            DateTime nowT = new DateTime(1, 1, 1, nowTime.Hour, nowTime.Minute, nowTime.Second);
            DateTime Next = new DateTime();
            // clockList is kept sorted by PrintfButton, so the first later entry is the earliest.
            foreach (BDUI l in clockList)
            {
                // The comparison is strict, so an entry equal to the current second is not chosen
                // again right after it fires.
                if ((DateTime)l > nowT)
                {
                    Next = (DateTime)l;
                    break;
                }
            }
            // If no entry is later today, Next falls back to the first entry on day 2.
            // With entries 08:00 and 20:00, a call at 12:00:00 gives 20:00. A call at 21:00:30
            // gives 0001-01-02 08:00.
            if ((Next - nowT).TotalSeconds <= 0 && clockList.Count > 0)
                Next = ((DateTime)clockList[0]).AddDays(1);
            return Next;
        }//计算下一个计划备份时间

        /// <summary>
        /// This counts main.TimeDown down by one each second without end. Only the Abort in
        /// TimeSave_Click stops it, or the panel's exit, since it runs in the background.
        /// </summary>
        private void Timer()
        {
            for (; ; )
            {
                main.TimeDown--;
                System.Threading.Thread.Sleep(1000);
            }
        }//循环计时

        #endregion
        #region 按键
        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            StartServer();
        }//服务器启动按钮

        /// <summary>
        /// Toggles the server: it stops it when running, otherwise starts it. The console page also
        /// calls it for "start".
        /// </summary>
        public void StartServer()
        {
            try
            {
                // A missing server file stops here, before anything else changes.
                if (!ServerFile.ServerFileExists())
                {
                    MessageBox.Show("BDS文件不完整！请重装BDS！", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // The disable is posted from the thread pool, so it lands once the UI thread is
                // free.
                ThreadPool.QueueUserWorkItem(new WaitCallback(
                   (St) =>
                   {
                       StartButton.Dispatcher.Invoke(new Action(() => { StartButton.IsEnabled = false; }));
                   }));
                // Stopping also fades out and disables the main controls through MainSet(false).
                if (main.server.GetBDSrunning)
                {
                    main.server.Stop(1);
                    MainSet(false);
                }
                else
                {
                    // Leftover server processes are killed before a new start.
                    main.KillAllBDS();
                    main.server.TitleInfo(TryFindResource("服务器启动中"));
                    // A true result from Start is treated here as a failed start.
                    if (main.server.Start())
                    {
                        MessageBox.Show("服务器启动失败", "提示", MessageBoxButton.OK, MessageBoxImage.Error);
                        main.server.TitleInfo(TryFindResource("服务器启动失败"));
                        return;
                    }
                    StartButton.Content = TryFindResource("关闭");
                }
            }
            catch (Exception e)
            {
                // Any exception is logged rather than shown or rethrown.
                Cs.Log.Error(main, e.Message);
            }
        }//服务器启动

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            main.EnumVisual(this, main.ViewColor);
        }
        #region ASC部分
        private void OPAdd_Click(object sender, RoutedEventArgs e)
        {
            // ChangeInfo quotes the name, so names with spaces stay one argument.
            main.server.sendCommand("op " + ChangeInfo(InfoOPAdd.Text));
            InfoOPAdd.Text = null;

        }//将玩家加入OP按钮

        private void OPDl_Click(object sender, RoutedEventArgs e)
        {
            main.server.sendCommand("deop " + ChangeInfo(InfoOPDl.Text));
            InfoOPDl.Text = null;
        }//将玩家降级OP按钮

        private void WhiteAdd_Click(object sender, RoutedEventArgs e)
        {
            main.server.sendCommand("whitelist add " + ChangeInfo(InfoWhiteAdd.Text));
            InfoWhiteAdd.Text = null;
        }//将玩家加入白名单按钮

        private void WhiteDl_Click(object sender, RoutedEventArgs e)
        {
            main.server.sendCommand("whitelist remove " + ChangeInfo(InfoWhiteDl.Text));
            InfoWhiteDl.Text = null;
        }//将玩家移除白名单按钮

        private void DifficultySet_Click(object sender, RoutedEventArgs e)
        {
            // Tag carries the value sent to the server; Content is the shown name kept on main.
            if (difficultyList.SelectedItem == null) return;
            ComboBoxItem diff = (ComboBoxItem)difficultyList.SelectedItem;
            main.NowDifficulty = diff.Content.ToString();
            main.server.sendCommand("changesetting difficulty " + diff.Tag);
        }//更改难度按钮

        private void kick_Click(object sender, RoutedEventArgs e)
        {
            main.server.sendCommand("kick " + ChangeInfo(Infokick.Text));
            Infokick.Text = null;
        }//踢出玩家按钮

        #endregion
        private void TimeSet_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9]+");
            // Typed input containing any non-digit is rejected.
            e.Handled = regex.IsMatch(e.Text);
        }//数字键功能

        private void MoreSet_Click(object sender, RoutedEventArgs e)
        {
            // Without authorization the click is swallowed and the panel does not move.
            if (!main.stage.authorized) { e.Handled = true; return; };
            SwitchPlace(BDUSetCo, MovePanel, TimeSpan.FromMilliseconds(400));
        }//更多功能按钮

        private void TimeSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any running countdown is stopped first. When thread is still null, the call
                // throws, the catch absorbs it, and the two resets below are skipped.
                thread.Abort();
                main.backupMode = false;
                main.TimerState = -1;
            }
            catch (Exception) { }
            // The input is in minutes. Empty text counts as 0, which leaves the countdown off.
            int.TryParse(TimeSet.Text, out int newT);
            // "30" gives TimeChange 1800 seconds and a new background countdown with TimerState 0.
            // Values 1 to 9 or negative show the error instead.
            if (newT >= 10)
            {
                main.TimeChange = newT * 60;
                thread = new Thread(Timer) { IsBackground = true };
                thread.Start();
                main.TimerState = 0;
            }
            else if (newT == 0)
            {
                // With 0 the countdown stays off and the label goes back to the unit text.
                Action a = new Action(() => { CDisplay.Content = TryFindResource("单位").ToString(); });
                CDisplay.Dispatcher.BeginInvoke(a);
            }
            else
                MessageBox.Show("备份间隔不可小于10分钟！", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
        }//备份时间设置按钮

        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            // CreateDirectory does nothing on an existing folder, so this only makes sure the path
            // is there for explorer.
            if (!File.Exists(worldinfo))
                Directory.CreateDirectory(worldinfo);
            // The /e,/select switches open explorer with the world path highlighted.
            Process.Start("explorer.exe", "/e,/select," + worldinfo);
        }//打开文件按钮

        private void DelateWorlds_Click(object sender, RoutedEventArgs e)
        {
            FileUser.BackupWorldsDelete(main, 0);
        }//删除备份的按钮
        #endregion
        /// <summary>
        /// Alex"1 becomes "Alex1" in quotes, and null becomes "". Removing quotes and line breaks
        /// keeps the name as one quoted argument on one command line.
        /// </summary>
        private string ChangeInfo(string info)
        {
            string safe = (info ?? "").Replace("\"", "").Replace("\r", "").Replace("\n", "");
            return "\"" + safe + "\"";
        }//GoagalMeg

        /// <summary>
        /// Bound from XAML through DataContext = this.
        /// </summary>
        public SeriesCollection SeriesCollection { get; set; }
        public List<string> Labels { get; set; }

        private void StartLive()
        {


            // Each line starts with the 11 zero values of cpu or ram.
            SeriesCollection = new SeriesCollection
            {
                new LineSeries
                {
                    Title = "CPU",
                    LineSmoothness = 0, //0只是直线, // 0 is straight lines
                    PointGeometry = null,
                    Values = new ChartValues<double> ( cpu )
                },
                                new LineSeries
                {
                    Title = "RAM",
                    LineSmoothness = 0, //0只是直线, // 0 is straight lines
                    PointGeometry = null,
                    Values = new ChartValues<double> ( ram )
                }
            };
            linestart();
            DataContext = this;
            //图表初始化
        }
        /// <summary>
        /// Only the starting points; the chart never reads them again.
        /// </summary>
        double[] cpu = new double[11];
        double[] ram = new double[11];
        public void linestart()
        {
            Computer computer = new Computer();
            // Runs for the life of the application, each second adding the newest reading and
            // removing the oldest, so each line keeps 11 points.
            Task.Run(() => 
            {
                for (; ; )
                {
                    Thread.Sleep(1000);
                    // The series are bound to the chart, so they are changed only on the UI
                    // thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        SeriesCollection[0].Values.Add(computer.CpuLoad);
                        SeriesCollection[1].Values.Add(computer.RamLoad);
                        SeriesCollection[0].Values.RemoveAt(0);
                        SeriesCollection[1].Values.RemoveAt(0);
                    });
                }
            });
        }
        /// <summary>
        /// True fades the main controls in over 0.5 s and enables them; false disables them at once
        /// and fades them out over 0.3 s. The Dispatcher call lets any thread use it.
        /// </summary>
        public void MainSet(bool sets)//服务器主页按钮管理
        {
            MainUser.Dispatcher.Invoke(new Action(() => {
                DoubleAnimation da_move;
                if (sets)
                {
                    da_move = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.5)));
                    MainUser.IsEnabled = true;
                }
                else
                {
                    da_move = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.3)));
                    MainUser.IsEnabled = false;
                }
                MainUser.BeginAnimation(OpacityProperty, da_move);
            }));
        }//MainSet#

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        #region BD开关

        private void BAUBack(object sender, RoutedEventArgs e)
        {
            BackMainPage();
        }//返回function_main

        private void SaveWordsNow(object sender, RoutedEventArgs e)
        {
            // The in-game announcement is only sent when the RestartMeg setting is nonzero.
            if (Convert.ToBoolean(main.ServerNumGet(ServerTypeID.RestartMeg)))
            {
                main.server.sendCommand("tellraw @a " + ServerControl.ToJsonMeg("§e服务器手动备份§b开始§e"));
            }
            // The backup runs on its own thread, so the log line below appears before it finishes.
            new Thread(new ParameterizedThreadStart(
                (back) =>
                {
                    main.BDSBackup();
                })).Start();
            Cs.Log.LogAdd(main, "手动备份开始", LogMegID.System, Color.FromRgb(255, 255, 255));
        }//进行备份

        private void TimeAdd(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Text that is not a number throws, and the message is shown; the finally block
                // clears both boxes either way.
                int hour = Convert.ToInt32(Hour.Text);
                int minutes = Convert.ToInt32(Minutes.Text);
                clockList.Add(new BDUI(hour, minutes, Delete_Click));
                PrintfButton();
            }
            catch (Exception r)
            {
                MessageBox.Show(r.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                Hour.Text = Minutes.Text = null;
            }
        }//增加计划备份

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            ButtonEx button = sender as ButtonEx;
            // The Tag is read as the entry's position in clockList, which PrintfButton renumbers
            // after every change.
            int id = Convert.ToInt32(button.Tag);
            clockList.RemoveAt(id);
            PrintfButton();
        }//删除计划备份

        private void PrintfButton()
        {
            // GetNextTime takes the first later entry, so it depends on this order.
            clockList.Sort(BDUI.SortedList);
            Next = GetNextTime(DateTime.Now);//计算下一个备份
            // The list is rebuilt and the IDs are reassigned from 0 in sorted order.
            ClockPrint.Children.Clear();
            int id = 0;
            foreach (BDUI l in clockList)
            {
                l.ID = id;
                ClockPrint.Children.Add(l.GetGrid);
                id++;
            }
        }//刷新计划备份

        #endregion
        #region 动画部分
        /// <summary>
        /// Moves the element's Canvas.Left and Canvas.Top from where they are now to the target
        /// together over the given time.
        /// </summary>
        private void SwitchPlace(Point To, UIElement ui, TimeSpan time)
        {
            Storyboard storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation(Canvas.GetLeft(ui), To.X, new Duration(time));
            Storyboard.SetTarget(animation, ui);
            Storyboard.SetTargetProperty(animation, new PropertyPath("(Canvas.Left)"));
            storyboard.Children.Add(animation);
            animation = new DoubleAnimation(Canvas.GetTop(ui), To.Y, new Duration(time));
            Storyboard.SetTarget(animation, ui);
            Storyboard.SetTargetProperty(animation, new PropertyPath("(Canvas.Top)"));
            storyboard.Children.Add(animation);
            storyboard.Begin();
        }//EZAni

        private Point BDUSetCo = new Point { X = 0, Y = -435 };
        private List<BDUI> clockList = new List<BDUI>();
        /// <summary>
        /// Slides MovePanel back to the main page position.
        /// </summary>
        private void BackMainPage()
        {
            SwitchPlace(MainSetCo, MovePanel, TimeSpan.FromMilliseconds(400));
        }
        #endregion

    }
}

/*
 * Runs a desktop control panel that starts, stops and backs up a dedicated server process, and
 * answers text commands that arrive over a TCP link. The constructor does its startup checks in
 * order: panel files, online and authorization state, and newest version. It then kills stray
 * server processes, picks the server type, and builds the five page controls and the
 * ServerControl. After that it loads stored settings, maps the navigation buttons to pages, opens
 * the TCPMeg link with TCPSPMeg as its callback, and launches a watchdog process. The ServerNum
 * digits, the backup countdown and the BackUping flag are shared between the UI handlers, the TCP
 * callback and the backup code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using BDS控制面板2.Cs;
using BDS控制面板2.UserControlBox;
using syrotor.UserView;
using syrotor.UserType;
using Authorization;
using AuthorizationForm;
using TCPImg;
using syrotor.Cs;
using ShowBeforeMainForm;
using Forms = System.Windows.Forms;
using System.Threading;
using System.Timers;
using System.Diagnostics.Tracing;
using static BDS控制面板2.Cs.FileUser;

namespace BDS控制面板2
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        //所有面板公用键，使用面板一定要查看
        public const string ThisKey = "YOUR_PANEL_KEY";
        //主界面
        public UserControlBox.Control_User control_User;
        //控制台界面
        public UserControlBox.Cmd_User cmd_User;
        //玩家界面
        public UserControlBox.Players_User players_User;
        //Mod界面
        public UserControlBox.Mods_User mods_User;
        //设置界面
        public Set_User set_User;
        //与Cqhttp的链接线程
        public TCPMeg tcp;
        //路径
        public static string rootDirectory = AppDomain.CurrentDomain.BaseDirectory;
        //面板配置文件路径
        public static string Profile = AppDomain.CurrentDomain.BaseDirectory + ".ModDll\\YuukaProfile.yuuka";
        //面板版本
        public System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
        //最新发布的面板版本
        public System.Version newVersion;
        //备份模式标识
        public bool backupMode = false;
        //备份中标识
        public bool BackUping = false;
        /// <summary>
        /// Directory under the application base for world data; it ends in a backslash so file
        /// names can be appended directly.
        /// </summary>
        public string worldinfo = AppDomain.CurrentDomain.BaseDirectory + ".world\\";
        //控制面板操作的APP
        public ServerControl server;
        public int TimerState = -1;
        //当前难度
        public string NowDifficulty;
        //该面板配色
        public Color ViewColor = Color.FromRgb(0x39, 0xC5, 0xBB);
        //配置文件读写
        public Yuuka yuuka = new Yuuka(Profile);
        //通告ip端口
        public PublicIP publicIP = new PublicIP() { ip = "127.0.0.1", port = 19132 };
        //最大保存压缩包数量
        public int MaxSaveWords = 4;
        //授权状态
        public StageBack stage = new StageBack() { authorized = false };
        //panel.ppf配置信息
        public syrotor.Cs.PPF.Panel panel;
        //DLL填充状态
        public BDSType BDSTypeID;

        #region 私有
        /// <summary>
        /// 服务器玩家数量
        /// </summary>
        private int playnum = 0;
        /// <summary>
        /// 自动备份倒计时 秒
        /// </summary>
        private int timer = 3600;
        /// <summary>
        /// 自动备份设定 秒
        /// </summary>
        private int timerSet = 3600;
        /// <summary>
        /// 游戏语言
        /// </summary>
        private Language NowLanguage = syrotor.UserType.Language.zh_CN;
        //颜色方案; 0:绀底 1:蓝底 2:粉底
        private int ColorNum = 0;
        //操作方案
        private int[] ServerNum = new int[7];
        //服务器在线人数
        public int PlayerNum
        {
            // Returns the cached count without touching the UI.
            get { return playnum; }
            set
            {
                // The count is stored at once, while the label update is only queued, so the label
                // may change after the setter returns.
                playnum = value;
                Action action = new Action(() =>
                {
                    Player.Content = value;
                });
                // BeginInvoke marshals the label write onto the UI thread, so this setter can be
                // assigned from worker threads.
                Player.Dispatcher.BeginInvoke(action, new object[] { });
            }
        }
        //设置提示信息
        public int MegSta
        {
            set
            {
                string Info = null;
                // Maps a status code to a localized string from the merged language dictionary.
                // Each key must exist there, because ToString is called directly on the lookup
                // result.
                switch (value)
                {
                    case 0:
                        Info = this.TryFindResource("难度修改成功").ToString(); break;
                    case 1:
                        Info = this.TryFindResource("某人已经拥有OP或更高权限").ToString(); break;
                    case 2:
                        Info = this.TryFindResource("无法匹配目标选择器").ToString(); break;
                    case 3:
                        Info = this.TryFindResource("OP删除成功").ToString(); break;
                    case 4:
                        Info = this.TryFindResource("OP设置成功").ToString(); break;
                    case 5:
                        Info = this.TryFindResource("白名单添加成功").ToString(); break;
                    case 6:
                        Info = this.TryFindResource("白名单删除成功").ToString(); break;
                    case 7:
                        Info = this.TryFindResource("白名单内无该玩家").ToString(); break;
                    case 8:
                        Info = this.TryFindResource("无法找到玩家").ToString(); break;
                    case 9:
                        Info = this.TryFindResource("玩家踢出成功").ToString(); break;
                    // Code 10 and any unknown code both set null, which empties the info label.
                    case 10: Info = null; break;
                    default:
                        Info = null; break;
                }
                Action action = new Action(() =>
                {
                    control_User.InfoMeg.Content = Info;
                });
                // Queued on the label's dispatcher; control_User must already exist when this is
                // assigned.
                control_User.InfoMeg.Dispatcher.BeginInvoke(action, new object[] { });
            }
        }

        //自动备份倒计时
        public int TimeDown
        {
            get
            {
                // Remaining seconds until the next automatic backup.
                return timer;
            }
            set
            {
                // Each assignment stores the count and refreshes the display synchronously,
                // because Invoke blocks the caller until the UI thread has run it. It then checks
                // the new value for broadcast points. Example with timerSet 3600: assigning 300
                // sends the five-minute notice, 60 the one-minute notice, 10 the ten-second
                // notice, 3/2/1 a bare countdown, and 0 runs the backup.
                timer = value;
                control_User.CDisplay.Dispatcher.Invoke(new Action(() =>
                {
                    control_User.CDisplay.Content = Minute.SecondToTime(timer);
                }));
                if (timer == 300)//5分钟
                {
                    server.sendCommand("tellraw @a " + ServerControl.ToJsonMeg("§e距离服务器自动备份还有：§b5分钟"));
                }
                else if (timer == 60)//1分钟
                {
                    server.sendCommand("tellraw @a " + ServerControl.ToJsonMeg("§e距离服务器自动备份还有：§b1分钟"));
                }
                else if (timer == 10)//10秒
                {
                    server.sendCommand("tellraw @a " + ServerControl.ToJsonMeg("§e距离服务器自动备份还有：§b10秒"));
                }
                else if (timer > 0 && timer <= 3)
                {
                    server.sendCommand("tellraw @a " + ServerControl.ToJsonMeg($"§e备份倒计时：§b{timer}"));
                }
                else if (timer == 0)//归零, 备份
                {
                    // The backup runs on the thread that assigned zero. The countdown is reset
                    // afterwards even if BDSBackup returned early because a backup was already
                    // running; the display is not refreshed by this reset.
                    BDSBackup();
                    timer = timerSet;
                }
            }
        }
        public int TimeChange
        {
            set
            {
                // Changes the interval and restarts the countdown at the new length in one step.
                timer = timerSet = value;
            }
        }
        //更改语言方案
        public Language language
        {
            get { return NowLanguage; }
            set
            {
                NowLanguage = value;
                // Starts from an empty dictionary, so a value that is none of the four cases
                // merges an empty dictionary and the text keys stop resolving.
                ResourceDictionary dict = new ResourceDictionary();
                switch (value)
                {
                    case syrotor.UserType.Language.zh_CN:
                        dict = Application.LoadComponent(new Uri(@"\Languages\zh-CN.xaml", UriKind.Relative)) as ResourceDictionary;
                        break;
                    case syrotor.UserType.Language.zh_TW:
                        dict = Application.LoadComponent(new Uri(@"\Languages\zh-TW.xaml", UriKind.Relative)) as ResourceDictionary;
                        break;
                    case syrotor.UserType.Language.En:
                        dict = Application.LoadComponent(new Uri(@"\Languages\En.xaml", UriKind.Relative)) as ResourceDictionary;
                        break;
                    case syrotor.UserType.Language.JP:
                        dict = Application.LoadComponent(new Uri(@"\Languages\Jp.xaml", UriKind.Relative)) as ResourceDictionary;
                        break;
                }
                // The window and all five pages each hold their own merged list, so every one is
                // cleared and given the same dictionary. All five pages must exist before this
                // setter runs.
                this.Resources.MergedDictionaries.Clear();
                control_User.Resources.MergedDictionaries.Clear();
                cmd_User.Resources.MergedDictionaries.Clear();
                players_User.Resources.MergedDictionaries.Clear();
                mods_User.Resources.MergedDictionaries.Clear();
                set_User.Resources.MergedDictionaries.Clear();
                this.Resources.MergedDictionaries.Add(dict);
                control_User.Resources.MergedDictionaries.Add(dict);
                cmd_User.Resources.MergedDictionaries.Add(dict);
                players_User.Resources.MergedDictionaries.Add(dict);
                mods_User.Resources.MergedDictionaries.Add(dict);
                set_User.Resources.MergedDictionaries.Add(dict);
            }
        }
        //设置面板设定
        public string ServerSet
        {
            get
            {
                string SettringData = String.Empty;
                // Concatenates each slot as its decimal text; for example {1,0,0,0,0,0,0} gives
                // "1000000". Only values from 0 to 9 round-trip through the setter, because a
                // two-digit value would shift every later character.
                foreach (int Num in this.ServerNum)
                {
                    SettringData += Num;
                }
                return SettringData;
            }
            set
            {
                // Reads one character per slot by subtracting '0': "102" yields {1,0,2,0,0,0,0}.
                // Missing characters become 0 and extra characters are ignored. A null string
                // throws on Length.
                for (int Num = 0; Num < this.ServerNum.Length; Num++)
                {
                    if (Num < value.Length)
                        this.ServerNum[Num] = value[Num] - '0';
                    else
                        this.ServerNum[Num] = 0;
                }
            }
        }
        //更改CQhttp端口
        public int CQPort
        {
            // Backed by the private Port field, which IniYuuka may set without rebuilding the
            // link.
            get { return Port; }
            set
            {
                // Builds a new TCPMeg on the new port with the same TCPSPMeg callback, then saves
                // the port to the profile.
                Port = value;
                tcp = new TCPMeg(TCPSPMeg, value);
                yuuka.YuukaWriter("CQPort", value);
            }
        }
        //更改实时通信设置
        public bool RealTimeCommunication
        {
            get
            {
                return RTC;
            }
            set
            {
                RTC = value;
                // The change is announced over the current tcp link, so tcp must already be
                // constructed.
                if (RTC)
                {
                    tcp.SendMeg = "实时通信已开启";
                }
                else
                {
                    tcp.SendMeg = "实时通信已关闭";
                }
            }
        }
        #endregion

        /// <summary>
        /// 主方法
        /// </summary>
        public MainWindow()
        {
            // The splash form is shown before the heavy startup work and closed again just before
            // the announcement dialog.
            ShowBeforeMainForm.StartingForm frm = new ShowBeforeMainForm.StartingForm();
            frm.Show();
            this.InitializeComponent();
            //try代码块
            try
            {
                #region 启动检查
                
                // Environment.Exit ends the whole process at once, so nothing after a failed check
                // runs.
                if (!PanelFile.PanelFileExists())
                {
                    MessageBox.Show("面板文件不完整，请重新安装面板！", "错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    Environment.Exit(0);
                }
                
                string AuthorizationKey = null;

                // When offline, the authorization file is not read at all and stage keeps its
                // field initializer value, authorized = false.
                if (!BackStage.IsOnLine())
                {
                    MessageBoxResult res = MessageBox.Show("当前无法连接服务器\n是否进入离线模式？","提示", MessageBoxButton.OKCancel, MessageBoxImage.Question);
                    switch (res)
                    {
                        case MessageBoxResult.OK:break;
                        case MessageBoxResult.Cancel:Environment.Exit(0);break;
                    }
                }
                else if (BackStage.ReadAuthorizationFile(rootDirectory + ".modDll\\Authorization.orz", out AuthorizationKey))
                {
                    // Only reached when online and the authorization file yielded a key.
                    stage = BackStage.GetStageBack(AuthorizationKey);
                    if (!stage.authorized)
                    {
                        MessageBoxResult result = MessageBox.Show("当前使用的是未授权版本，将被限制使用部分功能\n是：无授权继续\n否：打开授权码激活界面\n取消：关闭面板","提示", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                        switch (result)
                        {
                            case MessageBoxResult.Yes:break;
                            case MessageBoxResult.No:System.Windows.Forms.Form form = new Form();
                                form.ShowDialog();Environment.Exit(0);break;
                            case MessageBoxResult.Cancel:Environment.Exit(0);break;
                        }
                    };
                }
                else
                {
                    // Online but with no readable authorization file: the same three-way prompt as
                    // an unauthorized key.
                    MessageBoxResult result= MessageBox.Show("您的面板是未经授权的版本，将被限制部分功能，是否继续？\n是：无授权继续\n否：打开授权码激活界面\n取消：关闭面板", "提示", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning);
                    switch (result)
                    {
                        case MessageBoxResult.Yes: break;
                        case MessageBoxResult.No: System.Windows.Forms.Form form = new Form();
                            form.ShowDialog(); Environment.Exit(0); break;
                        case MessageBoxResult.Cancel: Environment.Exit(0); break;
                    }
                }
                // The version check has its own try, so a network failure only warns and startup
                // continues.
                try
                {
                    newVersion = ServerPanelMeg.GetPanelNewestVersion;
                    if (newVersion > version)
                    {
                        if (MessageBox.Show("面板有新的版本更新\n当前版本: " + version + 
                            "\n最新版本: " + newVersion + "\n是否更新?", "版本更新提醒", 
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            Process.Start(ServerPanelMeg.GetPanelNewestDownloadUrl);
                            Environment.Exit(0);
                        }
                    }
                }
                catch
                {
                    MessageBox.Show("最新版本号获取失败\n" +
                        "请手动检查面板是否有新版更新","提示",MessageBoxButton.OK,MessageBoxImage.Warning);
                }
                // Stray server processes from this directory are removed before a new one can be
                // started.
                KillAllBDS();//杀死其它进程

                panel = new syrotor.Cs.PPF.Panel();
                // Auto-detection runs for unauthorized use or when the panel config does not
                // define a custom setup. Only an authorized panel with a defined config reaches
                // the custom branch.
                if (!stage.authorized||!panel.IsDefine)
                {
                    // The first branch is taken when StartTest succeeds or when it reports Empty;
                    // Empty exits silently. A failed test with a concrete type falls to the error
                    // dialog, which names that type.
                    if (ServerType.StartTest(out BDSTypeID) || BDSTypeID == BDSType.Empty)
                    {
                        if (BDSTypeID == BDSType.Empty)
                            Environment.Exit(0);
                    }
                    else
                    {
                        MessageBox.Show(BDSTypeID.ToString().ToUpper() + " 文件不完整！请检查安装文件！", "错误",MessageBoxButton.OK, MessageBoxImage.Error);
                        Environment.Exit(0);
                    }
                }
                else
                {
                    // A custom start file is used only if it is named and exists under the base
                    // directory. A named DLL folder must exist as well, or the panel exits. In
                    // every other case the type falls back to bds.
                    if (!string.IsNullOrEmpty(panel.GetStartFile))
                    {
                        if (File.Exists(rootDirectory + panel.GetStartFile))
                        {
                            BDSTypeID = BDSType.define;
                            if (!string.IsNullOrEmpty(panel.GetDllFile))
                            {
                                if (!Directory.Exists(rootDirectory + panel.GetDllFile))
                                {
                                    MessageBox.Show("无效的Dll插件目录，请检查设定", "Error", MessageBoxButton.OK,MessageBoxImage.Error);
                                    Environment.Exit(0);
                                }
                            }
                        }
                        else
                        {
                            BDSTypeID = BDSType.bds;
                        }
                    }
                    else { BDSTypeID = BDSType.bds; }
                }
                // The type name picks the icon, for example BDSType.bds gives ".../SType/BDS.png";
                // a matching resource must exist for each type.
                string ImageInfo = "pack://application:,,,/Resources/SType/" + BDSTypeID.ToString().ToUpper() + ".png";
                this.SType.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(ImageInfo));
                #endregion

                Array.Clear(ServerNum, 0, ServerNum.Length);
                // This default must be set before IniYuuka, where a stored "Server" string
                // overwrites the whole array. The pages and ServerControl that follow are likewise
                // built before IniYuuka, because applying the stored language and colour writes
                // into those pages.
                ServerNum[(int)ServerTypeID.AutoIP] = 1;//初始化，状态查看默认为开启
                //控制界面
                control_User = new UserControlBox.Control_User(this);
                //控制台界面
                cmd_User = new UserControlBox.Cmd_User(this);
                //玩家界面
                players_User = new UserControlBox.Players_User(this);
                //Mod界面
                mods_User = new UserControlBox.Mods_User(this);
                //设置界面
                set_User = new Set_User(this);
                //实例化服务器控制台
                server = new ServerControl(this);


                //匹配配置
                IniYuuka();

                #region 为目录主页的按钮构建方法表格实现快速查询
                // ControButton_Click looks up the clicked button here to find the page to show.
                Buttons = new Dictionary<ButtonEx, object>
                {
                    { Control  ,control_User    },
                    { Cmd      ,cmd_User        },
                    { Players  ,players_User    },
                    { Mods     ,mods_User       },
                    { Set      ,set_User        },
                };
                #endregion
                #region 与cqhttp_mirai_websocket连接接口
                //初始化,与cqhttp连接线程
                tcp = new TCPMeg(TCPSPMeg, Port);

                //---------------------完毕
                #endregion
                StartProcessinspection();
                // The splash is closed only after the link and watchdog have started.
                frm.Close();
                try
                {
                    // A failed announcement fetch only warns and does not stop startup.
                    MessageBox.Show(ServerPanelMeg.GetAnnouncement, "公告", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch
                {
                    MessageBox.Show("公告获取失败", "提示", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                if (stage.authorized)
                {
                    // The hourly timer is created only for authorized panels. Its Elapsed handler
                    // runs on a thread-pool thread.
                    System.Timers.Timer AuthTimer = new System.Timers.Timer() { Interval = 3600000, AutoReset = true, Enabled = true };
                    AuthTimer.Elapsed += AuthTimer_Elapsed;
                } 
                
            }
            //socket异常
            catch (System.Net.Sockets.SocketException e)
            {
                // Socket errors are caught first so that their numeric error code appears in the
                // caption. Both handlers end the process.
                MessageBox.Show(e.Message, "错误  编号: " + e.ErrorCode.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
                System.Environment.Exit(0);
            }
            //构建时异常
            catch (Exception e)
            {
                MessageBox.Show("错误\n\n" + e.Message, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
                System.Environment.Exit(0);
            }
        }
        
        #region 目录操作主页
        /// <summary>
        /// Navigation button to page control; filled in the constructor.
        /// </summary>
        private Dictionary<ButtonEx, object> Buttons;
        //转换画面
        private void ControButton_Click(object sender, RoutedEventArgs e)
        {
            object Box_Info = null;
            ButtonEx button = sender as ButtonEx;
            // The active button is disabled so it cannot be clicked again while selected.
            button.IsEnabled = false;
            button.Background = new System.Windows.Media.ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/windows/Button/Button-3.png")));//图片背景改为被选中状态
            // Every other button gets the normal image and is re-enabled, so exactly one button
            // looks selected.
            foreach (ButtonEx getButton in Buttons.Keys)
            {
                if (getButton != button)
                {
                    getButton.Background = new System.Windows.Media.ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/windows/Button/Button-0.png")));
                    getButton.IsEnabled = true;
                }
            }
            //切换到指定UserControl
            Buttons.TryGetValue(button, out Box_Info);
            // If the sender is not a key, Box_Info stays null and the content area is emptied.
            Box.Content = Box_Info;
        }


        //启动完成，默认选项
        private void Windows_Loaded(object sender, RoutedEventArgs e)
        {
            // Marks the first page's button as selected at load. Unlike ControButton_Click, it
            // leaves that button enabled.
            Control.Background = new System.Windows.Media.ImageBrush(new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/windows/Button/Button-3.png")));
            Box.Content = control_User;
        }
        #endregion

        #region 界面原生按钮
        //置顶窗口
        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Minimizing and restoring, then briefly setting Topmost, pulls the window to the
            // front without leaving it always on top.
            this.WindowState = WindowState.Minimized;
            this.WindowState = WindowState.Normal;
            this.Topmost = true;
            this.Topmost = false;
        }
        //关闭系统
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CloseSystem();
        }
        //最小化窗口
        private void Small_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
        //转到设置界面
        private void Set_Click(object sender, RoutedEventArgs e)
        {
            // Switches the page directly; the navigation button images are not updated.
            Box.Content = set_User;
        }
        //窗口移动
        private void Move_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // DragMove is only valid while the left button is held, hence the check.
                DragMove();
            }
        }
        //语言更改现在属性值；
        private void LanguageChange(object sender, RoutedEventArgs e)
        {
            ButtonEx button = sender as ButtonEx;
            // Tags "0" to "3" select a language. Any other tag leaves the language unchanged, yet
            // the tag is still saved below.
            switch (button.Tag as string)
            {
                case "0":
                    language = syrotor.UserType.Language.zh_CN;
                    break;
                case "1":
                    language = syrotor.UserType.Language.zh_TW;
                    break;
                case "2":
                    language = syrotor.UserType.Language.En;
                    break;
                case "3":
                    language = syrotor.UserType.Language.JP;
                    break;
            }
            //以便域适配保存数据
            yuuka.YuukaWriter("Language", button.Tag);
        }

        #region 颜色选择器
        //颜色菜单
        private void ColorSet_Click(object sender, RoutedEventArgs e)
        {
            if (ColorMenu.Visibility == Visibility.Visible)
            {
                ColorMenu.Visibility = Visibility.Hidden;
            }
            else
            {
                ColorMenu.Visibility = Visibility.Visible;
            }
        }

        //颜色选择
        private void ColorChange(object sender, RoutedEventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            // The radio button's Tag carries the scheme number 0, 1 or 2 used by ColorSet.
            ColorSet(Convert.ToInt32(radioButton.Tag));
        }
        #endregion
        #endregion

        //找到对应资源
        public object GetObject(string key)
        {
            // TryFindResource returns null instead of throwing when the key is absent.
            return this.TryFindResource(key);
        }

        //枚举对象方法更改背景颜色
        public void EnumVisual(Visual myVisual, Color color)
        {
            // Walks the visual tree depth-first. Every Button is recoloured, but Labels and
            // Borders only when their Uid is "1". Recursion continues into recoloured children as
            // well.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(myVisual); i++)
            {
                Visual childVisual = (Visual)VisualTreeHelper.GetChild(myVisual, i);
                if (childVisual != null)
                {
                    if (childVisual is Button)
                        (childVisual as Button).Background = new SolidColorBrush(color);
                    else if (childVisual is Label && (childVisual as Label).Uid == "1")
                        (childVisual as Label).Background = new SolidColorBrush(color);
                    else if (childVisual is Border && (childVisual as Border).Uid == "1")
                        (childVisual as Border).Background = new SolidColorBrush(color);
                    this.EnumVisual(childVisual, color);
                }
            }
        }
        //生成器
        public void ServerNumSet(ServerTypeID key, object info)
        {
            // Each change rewrites the whole digit string to the profile. For example, setting
            // slot 3 to 1 changes the fourth character to '1'.
            this.ServerNum[(int)key] = Convert.ToInt32(info);
            yuuka.YuukaWriter("Server", ServerSet);
        }

        public object ServerNumGet(ServerTypeID key)
        {
            // Returns the slot value boxed as an int.
            return ServerNum[(int)key];
        }

        //适配器及读取方法
        private void IniYuuka()
        {
            // Each setting is read if present; otherwise its current default is written, so a
            // missing profile is filled in on the first run. Language goes through its setter, so
            // the pages must already exist.
            if (yuuka.YuukaFindKey("Language", out string Language_Key))
                language = (Language)Convert.ToInt32(Language_Key);
            else
                yuuka.YuukaWriter("Language", 0);
            // Only the Port field is set here; the TCPMeg link is created later in the constructor
            // from this value.
            if (yuuka.YuukaFindKey("CQPort", out string CQPort_Key))
                Port = Convert.ToInt32(CQPort_Key);
            else
                yuuka.YuukaWriter("CQPort", 39039);
            // A stored string replaces the default AutoIP flag set in the constructor.
            if (yuuka.YuukaFindKey("Server", out string Server_Key))
                ServerSet = Server_Key;
            else
                yuuka.YuukaWriter("Server", ServerSet);
            if (yuuka.YuukaFindKey("PublicIP", out string PublicIP_Key))
                publicIP.ip = PublicIP_Key;
            else
                yuuka.YuukaWriter("PublicIP", publicIP.ip);
            if (yuuka.YuukaFindKey("PublicPort", out string PublicPort_Key))
                publicIP.port = Convert.ToInt32(PublicPort_Key);
            else
                yuuka.YuukaWriter("PublicPort", publicIP.port);
            if (yuuka.YuukaFindKey("MaxSaveWords", out string MaxSaveWords_Key))
                MaxSaveWords = Convert.ToInt32(MaxSaveWords_Key);
            else
                yuuka.YuukaWriter("MaxSaveWords", MaxSaveWords);
            // ColorSet saves the colour again even when it was just read.
            if (yuuka.YuukaFindKey("Color", out string Color_Key))
                ColorSet(Convert.ToInt32(Color_Key));
            else
                yuuka.YuukaWriter("Color", ColorNum);
        }

        //杀死上次进程
        public void KillAllBDS()
        {
            // Only processes named bedrock_server whose executable is this panel's .bds copy are
            // killed, so servers run from other directories are left alone.
            Process[] ProcessList = Process.GetProcessesByName("bedrock_server"); int killed = 0;
            foreach (Process TestProcess in ProcessList)
            {
                if (TestProcess.MainModule.FileName == AppDomain.CurrentDomain.BaseDirectory + ".bds\\bedrock_server.exe")
                {
                    TestProcess.Kill(); killed++;
                }
            }
            // The notice is shown from a pool thread so the constructor is not held up by the
            // dialog; killed is captured after the loop.
            if (killed > 0) ThreadPool.QueueUserWorkItem(St =>
               MessageBox.Show("为保障服务器的正常运行\n已关闭了之前在同目录开启的" + killed + "个BDS进程", "提示", MessageBoxButton.OK, MessageBoxImage.Information));
        }

        //存档压缩方法-------------开始
        public void BDSBackup()
        {
            //备份中
            if (BackUping)
            {
                // A backup that is already running makes further calls return at once.
                return;
            }
            BackUping = true;
            Log.LogAdd(this, "开始备份", LogMegID.System, Color.FromRgb(0xFF, 0xFF, 0xFF));
            control_User.CDisplay.Dispatcher.Invoke(new Action(() =>
            {
                control_User.CDisplay.Content = this.TryFindResource("备份中").ToString();
            }));
            // HotBDU.HotBackUP reports its outcome through status, and through e when it fails.
            var run = HotBDU.HotBackUP();
            if (run.status)
            {
                Log.LogAdd(this, "备份完成", LogMegID.System, Color.FromRgb(0xFF, 0xFF, 0xFF));
            }
            else
            {
                Log.Error(this,"备份失败：\n" + run.e.Message);
            }
            // The countdown label's unit text is restored after both success and failure.
            control_User.CDisplay.Dispatcher.Invoke(new Action(() =>
            {
                control_User.CDisplay.Content = this.TryFindResource("单位").ToString();
            }));
            // Old archives are handled with MaxSaveWords (default 4, or the profile value) after
            // every attempt.
            FileUser.BackupWorldsDelete(this, MaxSaveWords);
            // The flag is cleared only after pruning, so CloseSystem refuses to close through the
            // whole sequence.
            BackUping = false;
        }

        //窗体颜色设置
        private void ColorSet(int color)
        {
            // A value other than 0, 1 or 2 keeps the previous ViewColor but is still stored as
            // ColorNum and saved.
            switch (color)
            {
                case 0:
                    ViewColor = Color.FromRgb(0x39, 0xC5, 0xBB);
                    break;
                case 1:
                    ViewColor = Color.FromRgb(0x21, 0x75, 0xF3);
                    break;
                case 2:
                    ViewColor = Color.FromRgb(0xFB, 0x72, 0x99);
                    break;
            }
            //转变
            try
            {
                // Any exception from recolouring is swallowed, so the colour choice is still
                // saved.
                EnumVisual(control_User, ViewColor);
                EnumVisual(cmd_User, ViewColor);
                EnumVisual(mods_User, ViewColor);
                EnumVisual(players_User, ViewColor);
                EnumVisual(set_User, ViewColor);
            }
            catch (Exception)
            {
                //恶性抛错
            }
            ColorNum = color;
            yuuka.YuukaWriter("Color", color);
        }

        private void StartProcessinspection()
        {
            // Launches the watchdog executable with this panel's process id as its only argument.
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                Verb = "RunAs",
                FileName = AppDomain.CurrentDomain.BaseDirectory + "Processinspection.exe",
                Arguments = Process.GetCurrentProcess().Id.ToString(),
                CreateNoWindow = true,
                UseShellExecute = false
            };
            Processinspection = new Process();
            Processinspection.StartInfo = startInfo;
            // EnableRaisingEvents must be true, or the Exited handler never fires.
            Processinspection.EnableRaisingEvents = true;
            Processinspection.Exited += Process_Exited;
            Processinspection.Start();
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            // PanelExit is set by CloseSystem before it kills the watchdog, so a deliberate
            // shutdown does not relaunch it.
            if (PanelExit)
            {
                return;
            }
            // Any other exit of the watchdog starts a fresh one.
            StartProcessinspection();
        }

        private bool PanelExit = false;

        private Process Processinspection = new Process();

        /// <summary>
        /// Provides the CPU and RAM figures for the status reply.
        /// </summary>
        private Computer computer = new Computer();

        /// <summary>
        /// Default link port; it matches the default that IniYuuka writes.
        /// </summary>
        private int Port = 39039;

        private bool RTC = false;

        /// <summary>
        /// Callback handed to TCPMeg; the returned string is the reply text. Branches are tested in
        /// order and the first match wins, so text containing "meg" is always treated as chat.
        /// </summary>
        private string TCPSPMeg(string info)
        {
            try
            {
                string Ack = null;
                if (info.Contains("meg"))
                {
                    // Example: "meg[YuukaPanelMessage]hi" splits into two parts and broadcasts
                    // "§bhi". Text without the marker returns null.
                    string[] meg = info.Split(new string[] { "[YuukaPanelMessage]" }, StringSplitOptions.None);
                    if (meg.Length < 2)
                    {
                        return null;
                    }
                    //发送聊天信息
                    server.sendCommand("tellraw @a " + ServerControl.ToJsonMeg("§b" + meg[1]));
                    Ack = "发送成功";
                }
                else if (info.Contains("[YuukaServerCmdSend!!]"))
                {
                    // The marker is removed and the rest goes to the console as-is.
                    string SendMeg = info.Replace("[YuukaServerCmdSend!!]", null);
                    server.sendCommand(SendMeg);
                    // Opens a three-second window during which server.SendMegToQQ is true; the
                    // reply does not wait for it.
                    ThreadPool.QueueUserWorkItem(Time => 
                    {
                        server.SendMegToQQ = true;
                        System.Threading.Thread.Sleep(3000);
                        server.SendMegToQQ = false;
                    });
                    Ack = "发送成功";
                }
                else if (info.Contains("[YuukaPanel2RealTimeCommunication]"))
                {
                    // Convert.ToBoolean accepts "true" or "false" in any case. Other text throws,
                    // and the exception message becomes the reply.
                    string SendMeg = info.Replace("[YuukaPanel2RealTimeCommunication]", null);
                    try
                    {
                        //是否实时通信
                        this.RealTimeCommunication = Convert.ToBoolean(SendMeg);
                        Ack = "发送成功";
                    }
                    catch (Exception ex)
                    {
                        Ack = "设置失败：\n" + ex.Message;
                    }
                }
                else if (info.Contains("control"))
                {
                    //控制命令
                    string[] meg = info.Split(new string[] { "[YuukaPanelControl]" }, StringSplitOptions.None);
                    // The text after the control marker must exactly match one of the two
                    // commands; any other command leaves Ack null.
                    if (meg.Length < 2)
                    {
                        return null;
                    }
                    switch (meg[1])
                    {
                        case "启动服务器"://启动
                            {
                                if (server.GetBDSrunning)
                                {
                                    Ack = "服务器运行中，无需重复启动";
                                    return Ack;
                                }
                                else
                                {
                                    Ack = "服务器启动中";
                                    // A true return from server.Start() replaces the reply with
                                    // the failure text.
                                    if (server.Start())
                                    {
                                        Ack = "启动失败";
                                    }
                                    return Ack;
                                }
                            }
                        case "关闭服务器":
                            {
                                if (!server.GetBDSrunning)
                                {
                                    Ack = "当前服务器处于关闭状态";
                                    return Ack;
                                }
                                else
                                {
                                    // The shutdown notice goes out over the link before Stop is
                                    // called.
                                    tcp.SendMeg = "服务器关闭中";
                                    server.Stop(1,true);
                                    Ack = "服务器关闭成功";
                                    return Ack;
                                }
                            }
                    }
                }
                else
                {
                    // Plain queries are only answered while the server runs; otherwise every such
                    // text gets the not-started reply. Unknown queries while running return null.
                    if (!server.GetBDSrunning)
                    {
                        Ack = "服务器未启动";
                    }
                    else
                    {
                        switch (info)
                        {
                            case "服务器状态":
                                {
                                    // Percentages are rounded by Convert.ToInt32, and the run time
                                    // is converted to whole seconds before formatting.
                                    Ack = "服务器运行中\n"
                                        + $"当前玩家数量: {PlayerNum}\n"
                                        + $"CPU使用率: {Convert.ToInt32(computer.CpuLoad)}%\n"
                                        + $"内存使用率: {Convert.ToInt32(computer.RamLoad)}%\n"
                                        + $"服务器运行时间: {Minute.SecondToTime(Convert.ToInt32(server.ServerRunTime.TotalSeconds))}";
                                }
                                break;
                            case "玩家列表":
                                {
                                    // The list command's output is tied to the three-second
                                    // SendMegToQQ window opened next.
                                    server.sendCommand("list");
                                    ThreadPool.QueueUserWorkItem(Time =>
                                    {
                                        server.SendMegToQQ = true;
                                        System.Threading.Thread.Sleep(3000);
                                        server.SendMegToQQ = false;
                                    });
                                    Ack = "发送成功";
                                }
                                break;
                        }
                    }
                }

                return Ack;
            }
            catch (Exception ex)
            {
                // Any failure is reported back to the sender as the exception message instead of
                // propagating into TCPMeg.
                return ex.Message;
            }
        }

        /// <summary>
        /// The stop argument forces shutdown: it skips the backup guard and the confirmation. The
        /// hourly authorization check uses it.
        /// </summary>
        private void CloseSystem(bool stop = false)
        {
            if (BackUping)
            {
                if (!stop)
                {
                    // Without force, closing during a backup is refused, and the notice is shown
                    // from a pool thread.
                    ThreadPool.QueueUserWorkItem(Bc => MessageBox.Show("服务器备份中", "错误", MessageBoxButton.OK, MessageBoxImage.Error));
                    return;
                }
            }
            if (server.GetBDSrunning)
            {
                if (!stop)
                    if (MessageBox.Show("确认关闭？\n此操作会关闭服务器！", "提示", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
                        return;
                // Dispatcher.Invoke lets this run from the timer thread. The window closes before
                // the server is stopped.
                this.Dispatcher.Invoke(new Action(() => Close()));
                server.Stop(1, true);
            }
            else
            {
                this.Dispatcher.Invoke(new Action(() => Close()));
            }
            // Set before the watchdog is killed so that Process_Exited does not restart it.
            PanelExit = true;
            try
            {
                // Failure to kill the watchdog, for example when it has already exited, is
                // ignored.
                Processinspection.Kill();
            }
            catch (Exception)
            {

            }
            //离开状态
            tcp.SendMeg = "面板即将关闭";
            Log.LogAdd(this, "面板即将关闭", LogMegID.System, Color.FromRgb(0xFF, 0xFF, 0x00));
            // Ends the process even if Close or Stop left threads running.
            Environment.Exit(0);
        }

        private void AuthTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // With a one-hour interval, usually one tick lands in the 14:00 UTC hour, so the
                // check runs about once a day.
                DateTime dateTime = DateTime.UtcNow;
                if (dateTime.Hour == 14)
                {
                    //校验
                    Log.LogAdd(this, "开始检验授权状态", LogMegID.System, Color.FromRgb(0xFF, 0xFF, 0x00));
                    if (!BackStage.IsOnLine())
                    {
                        Log.Error(this, "无法连接到网络");
                        // CloseSystem ends the process, so the lines below do not run after this
                        // call.
                        CloseSystem(true);
                    }
                    string Auth = null;
                    if (BackStage.ReadAuthorizationFile(rootDirectory + ".modDll\\Authorization.orz", out Auth))
                    {
                        stage = BackStage.GetStageBack(Auth);
                        if (!stage.authorized)
                        {
                            Log.LogAdd(this, "面板授权到期", LogMegID.System, Color.FromRgb(0xDC, 0x14, 0x3C));
                            CloseSystem(true);
                        } else
                        {
                            // A negative stage.time means a permanent authorization; otherwise it
                            // is the number of days left.
                            Log.LogAdd(this, "检验完成，" + (stage.time < 0 ?"您为永久授权用户" : $"授权剩余{stage.time}天"), LogMegID.System, Color.FromRgb(0x7F, 0xFF, 0x00));
                        }
                    }
                    else
                    {
                        Log.Error(this, "授权码获取失败");
                        CloseSystem(true);
                    }
                }
            }
            catch(Exception ex)
            {
                Log.Error(this, "面板出错");
                Log.Error(this, ex.Message);
                // Any error during the check shuts the panel down.
                CloseSystem(true);
            }
            
        }
    }
}

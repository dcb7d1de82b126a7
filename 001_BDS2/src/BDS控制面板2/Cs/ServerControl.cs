/*
 * Drives one server instance through its life. Start launches the loader (with DllMeg arguments),
 * a chosen start file or the server executable, all with redirected console streams. For loader
 * types, CatchBDS then finds the server child process by name so that both processes' Exited
 * events reach Bds_Exited. OnDataReceived turns each output line into startup details, version
 * checks, player counts, chat relays, kicks and log entries. Stop, Restart and Bds_Exited share
 * StopID (1 for a requested shutdown, 0 for an unexpected exit that triggers a restart) and
 * Closed, which gates both output parsing and exit handling. Zip wraps folder zipping and
 * extraction.
 */
using syrotor.Cs;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Web.Script.Serialization;
using System.IO;
using System.Windows.Controls;

namespace BDS控制面板2.Cs
{
    public class ServerControl
    {
        private Process serverProcess;  //BDS加载器进程类
        private Process BDSserver;      //BDS进程类
        private MainWindow main;        //主窗口类
        private const string DraneTraKey = "YOUR_DRANETRA_KEY";
        /// <summary>
        /// ServerVersion comes from the server's "Version" startup line and ModVersion from the
        /// mod's "*行为监控已加载" line; ServerStartingMeg compares only their major, minor and build
        /// parts.
        /// </summary>
        private Version ServerVersion;  //服务端版本
        private Version ModVersion;     //插件版本

        /// <summary>
        /// Reads HasExited on the launched process; any exception, as when Start has not yet run or
        /// the launch failed, is reported as not running.
        /// </summary>
        public bool GetBDSrunning     //获取加载器运行情况
        {
            get
            {
                try
                {
                    return !serverProcess.HasExited;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        //获取服务端启动时间
        public TimeSpan ServerRunTime
        {
            // Elapsed time since the launched process started, so a process started 90 seconds ago
            // gives 00:01:30; it reads serverProcess directly, so it must not be used before
            // Start.
            get
            {
                return DateTime.Now - serverProcess.StartTime;
            }
        }
        private string Startup = AppDomain.CurrentDomain.BaseDirectory;  //初始目录
        private string McModDll = AppDomain.CurrentDomain.BaseDirectory + @"\.ModDll\MCDllInject.exe";    //获取加载器路径
        private string BdsFile = AppDomain.CurrentDomain.BaseDirectory + @".bds\bedrock_server.exe";    //获取BDS路径
        /// <summary>
        /// Loader argument string; Start resets it to this prefix on every launch before appending
        /// the executable name, so repeated starts never accumulate text.
        /// </summary>
        private string DllMeg = @"..\.bds\";    //MCDLL传参
  

        //玩家在线启发
        private string LastConnectedPlayer = null;
        /// <summary>
        /// Each holds the last full join or leave line; the same line arriving again is ignored, so
        /// a repeated line changes PlayerNum only once.
        /// </summary>
        private string LastDisconnectedPlayer = null;

        //服务器关闭的来源
        private int StopID = 0;

        /// <summary>
        /// One keyword per line from SlWorlds.txt, loaded by Start on a pool thread and handed to
        /// Log.LogAdd for general output lines; a missing file keeps the previous list.
        /// </summary>
        private List<string> ShieldingWords = new List<string>();  //屏蔽的关键字
        /// <summary>
        /// Starts true and is cleared by Start; while true, OnDataReceived drops every line and
        /// Bds_Exited ignores exits. A planned shutdown or a version mismatch sets it again.
        /// </summary>
        private bool Closed = true; //关闭监控

        /// <summary>
        /// When true, every general output line is also assigned to main.tcp.SendMeg.
        /// </summary>
        public bool SendMegToQQ = false;    //消息传输TCP监控

        /// <summary>
        /// Set when Stop begins and cleared when its worker finishes.
        /// </summary>
        public bool closing = false;
        //跳过日志头
        private List<char> skipHeads = new List<char>() { '*', '[' };
        //BDS进程状态显示
        private string BInfo = string.Empty;

        //初始化，用于提供MainWindow中的方法供
        public ServerControl(MainWindow main)
        {
            this.main = main;
        }
        /* 启动服务器 */
        public bool Start()
        {
            // Returned to the caller: true only when launching throws Win32Exception; both success
            // and an error while choosing the loader arguments give false.
            bool startFailed = false;
            // The keyword list is read off the calling thread, so the first output lines may be
            // logged before it is replaced.
            ThreadPool.QueueUserWorkItem((object SW) =>
            {
                if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @".ModDll\SlWorlds.txt"))
                {
                    ShieldingWords = new List<string>(File.ReadAllLines(AppDomain.CurrentDomain.BaseDirectory + @".ModDll\SlWorlds.txt"));
                }
            });
            // Cleared before launch so that the first output lines and any early exit are handled.
            Closed = false;
            // A new run is unplanned until stopped and has no server process yet, so Bds_Exited
            // ignores the exits of the previous run's processes.
            StopID = 0;
            BDSserver = null;
            DllMeg = @"..\.bds\";

            //输出提示启动
            Log.LogAdd(main, "服务器启动中", LogMegID.System, Color.FromRgb(255, 255, 0), true);
            try
            {
                // Appends the executable and the dll folder for the loader, e.g. type bds gives
                // "..\.bds\bedrock_server.exe .\dll"; other types keep the bare prefix, which only
                // the loader launch uses.
                if (ServerControl.IsPointServer(main.BDSTypeID, BDSType.bds))
                {
                    DllMeg += @"bedrock_server.exe .\dll";
                }
                else if (ServerControl.IsPointServer(main.BDSTypeID, BDSType.ez))
                {
                    DllMeg += "bedrock_server_mod.exe .\\dll";
                }
            }
            catch (Exception Ex)
            {
                MessageBox.Show(Ex.Message, "ERROR", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            try
            {
                serverProcess = new Process();      //初始化进程类
                ProcessStartInfo processInfo;       //进程启动信息研究类
                // Three launch modes: bds and ez go through the loader with DllMeg, define starts
                // a panel-chosen file under rootDirectory, and any other type runs the server
                // executable directly.
                if (ServerControl.IsPointServer(main.BDSTypeID, BDSType.bds, BDSType.ez))   //如果使用的是MCDLL启动器
                {
                    processInfo = new ProcessStartInfo(McModDll, DllMeg); //启动信息 写加载器的路径
                }
                else if(ServerControl.IsPointServer(main.BDSTypeID, BDSType.define))
                {
                    processInfo = new ProcessStartInfo(MainWindow.rootDirectory + main.panel.GetStartFile);
                }
                else    //如果使用的是BDS
                {
                    processInfo = new ProcessStartInfo(BdsFile); //启动信息 直接写BDS的路径
                }
                processInfo.CreateNoWindow = true;  //不创建新窗口
                // Shell execution must be off for the standard streams to be redirected; stdin is
                // what sendCommand writes to, and stdout feeds OnDataReceived as UTF-8.
                processInfo.UseShellExecute = false; //是否指定操作系统Shell进程启动
                processInfo.RedirectStandardInput = true;  //加载器读取初始配置输入信息发送
                processInfo.RedirectStandardOutput = true; //加载器输出信息接受
                processInfo.RedirectStandardError = true;  //加载器错误信息接受 
                processInfo.StandardOutputEncoding = Encoding.UTF8;  //输出信息接受的字符编码
                serverProcess.StartInfo = processInfo;  //将启动信息填入进程类
                // Handlers are attached before Start so no early output or exit is missed;
                // EnableRaisingEvents is required for Exited to fire at all.
                serverProcess.OutputDataReceived += new DataReceivedEventHandler(OnDataReceived);   //当有加载器输出信息时
                serverProcess.EnableRaisingEvents = true;  //引发的事件
                serverProcess.Exited += new EventHandler(Bds_Exited);   //加载器退出后
                if (ServerControl.IsPointServer(main.BDSTypeID, BDSType.bds, BDSType.ez))   //如果使用MCDLL加载器
                {
                    // The loader runs from .mods so that the relative "..\.bds\" and ".\dll" in
                    // DllMeg resolve from there.
                    serverProcess.StartInfo.WorkingDirectory = Startup + @"\.mods";    //相对路径修改为.mods/
                }
                else  //如果是BDS内置加载器
                {
                    serverProcess.StartInfo.WorkingDirectory = Startup + @"\.bds";    //相对路径修改为.bds/
                }
                serverProcess.Start();
                // Begins asynchronous line reading, raising OnDataReceived once per line off the
                // UI thread; the button text goes through the dispatcher because Start is also
                // called from pool threads.
                serverProcess.BeginOutputReadLine();
                main.control_User.StartButton.Dispatcher.BeginInvoke(new Action(() =>
                main.control_User.StartButton.Content = main.GetObject("关闭")), null);
            }
            catch (System.ComponentModel.Win32Exception )
            {
                MessageBox.Show("启动项丢失", "错误", MessageBoxButton.OK, MessageBoxImage.Hand);
                startFailed = true;
            }
            finally
            {
                // In finally, so CatchBDS runs for loader types even after a failed launch; its
                // polling loop returns once GetBDSrunning is false.
                if (ServerControl.IsPointServer(main.BDSTypeID, BDSType.bds, BDSType.ez))
                    CatchBDS();
            }
            return startFailed;
        }
        /* 给服务器发送命令 */
        public string sendCommand(string cmd)
        {
            // Only a null serverProcess gives the failure text.
            if (serverProcess != null)
            {
                if (!serverProcess.HasExited)
                {
                    // The command goes to the raw stream as UTF-8 bytes, then the empty WriteLine
                    // appends the line terminator that makes the server run it; the lock keeps
                    // commands sent from several threads whole.
                    byte[] sendMeg = Encoding.UTF8.GetBytes(cmd);
                    lock (serverProcess.StandardInput)
                    {
                        serverProcess.StandardInput.BaseStream.Write(sendMeg, 0, sendMeg.Length);
                        serverProcess.StandardInput.WriteLine("");
                    }
                }
            }
            else
            {
                return "由于进程被回收，命令发送失败。";
            }
            return "命令" + cmd + "已发送";
        }
        /* 关闭服务器 */
        public void Stop(int StopID = 0, bool wait = false)
        {
            // StopID 1 marks a requested stop so Bds_Exited does not restart; the default 0 leaves
            // the exit treated as unplanned. With wait true the caller blocks until the process is
            // gone.
            try
            {
                bool closed = false;    //退出监测
                closing = true;
                // All shutdown work runs on a pool thread so the caller is not held by the
                // countdown.
                ThreadPool.QueueUserWorkItem(delegate (Object StopBDS)
                {
                    // Counts from 10 down to 0, broadcasting one say per second (11 messages,
                    // about 11 seconds); the ShutdownMeg setting is rechecked on each pass, and
                    // false skips the rest.
                    for (int i = 10; i >= 0; i--)
                    {
                        if (!Convert.ToBoolean(main.ServerNumGet(syrotor.UserType.ServerTypeID.ShutdownMeg)))
                        {
                            break;
                        }
                        sendCommand("say §e服务器即将关闭：§b" + i);
                        Thread.Sleep(1000);
                    }
                    // Stored before "stop" is sent so the exit events it triggers already see the
                    // reason.
                    this.StopID = StopID;    //获得关闭原因
                    if (GetBDSrunning)
                    { 
                        sendCommand("stop");   //执行stop命令
                    }
                    // Watches the loader until it exits, then marks closed and re-enables the
                    // start button, which lets the timeout branch below return early.
                    ThreadPool.QueueUserWorkItem(delegate (Object St)
                    {
                        while (GetBDSrunning)
                        {
                            Thread.Sleep(100);
                        }
                        closed = true;
                        main.control_User.StartButton.Dispatcher.Invoke(new Action(() => 
                        main.control_User.StartButton.IsEnabled = true));
                    });

                    // A running loader gets 10 seconds to obey "stop"; if it is still running and
                    // the watcher has not seen it exit, it is killed.
                    if (GetBDSrunning)
                    {
                        //如果加载器退出 stop进程终止 代码块也会退出，不加判断则制造错误
                        if (!serverProcess.WaitForExit(10000))
                        {
                            if (closed == true)  //如果退出，跳过报错代码块
                            {
                                return;
                            }
                            if (GetBDSrunning && !closed)
                            {
                                serverProcess.Kill();   //如果加载器无法响应stop命令，可能卡死，强制关闭，属于安全措施
                            }
                        }
                    }
                    ThreadPool.QueueUserWorkItem(delegate (Object Back)
                    {
                        main.control_User.StartButton.Dispatcher.Invoke(new Action(() =>
                        main.control_User.StartButton.IsEnabled = true));
                    });
                    closed = true;
                    closing = false;
                });
                // With wait true the calling thread stays here, looking every 100 ms, until a worker
                // sets closed; Restart depends on this so that Start only runs after the old
                // process has gone.
                while (wait && !Volatile.Read(ref closed)) Thread.Sleep(100);//可等待进行，可无视退出进行
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString() + "\n请将次弹窗截图反馈给制作者", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
        /* 重启服务器 */
        public void Restart()
        {
            // Only a running loader is restarted: Stop(1, true) marks the exit as planned and
            // returns once it has exited, then Start launches again.
            if (GetBDSrunning)
            {
                Log.LogAdd(main, "服务器重启中", LogMegID.System, Color.FromRgb(255, 255, 0), true);
                Stop(1, true);
                Start();
            }
            else
            {
                Log.Error(main, "服务器未启动");
            }
        }
        /*私有方法工具*/
        //忽略加载器开启、bds加载器开启成功、tellraw等错误如果返回true
        private bool IsSkipped(string info)
        {
            // True for lines whose first character is '*' or '[' or that contain "NO LOG FILE",
            // e.g. "[INFO] Server started." gives true and the caller skips status parsing and
            // relaying. Needs a non-empty string, which OnDataReceived checks first.
            foreach (char head in skipHeads)
            {
                if (info[0] == head)
                {
                    return true;
                }
            }
            if (info.Contains("NO LOG FILE"))
            {
                return true;
            }
            return false;
        }
        //检查当前输出日志是否为加载日志
        private bool ServerStartingMeg(string info)
        {
            // Returns true when the line was consumed as a startup message and logged in its
            // reformatted form, so the caller stops; false lets the line continue through normal
            // handling, as for the mod version line.
            string megInfo = null;
            Color megcolor = Color.FromArgb(0x64, 0xf5, 0xf5, 0xf5);
            // The empty branches here and for "Quit correctly" still reach the final LogAdd with
            // megInfo null and return true, so those lines never reach the general log.
            if (info.Contains("Starting Server"))  //start
            {
            }
            else if (info.Contains("Version"))
            {
                ServerVersion = new Version(info.Split(new string[] { "Version" }, StringSplitOptions.None)[1].Trim());
                // Without the mod no ModVersion is printed, and there is nothing to compare.
                if (ModVersion != null && (ServerVersion.Major != ModVersion.Major || ServerVersion.Minor != ModVersion.Minor
                    || ServerVersion.Build != ModVersion.Build))
                {
                    // On a mismatch the panel is reset and Closed is set first, so the exit events
                    // from the kills below are ignored; StopID 1 marks the stop as planned. A server
                    // process not yet captured, or already gone, is not killed.
                    ClosePanelShow();
                    Closed = true;
                    StopID = 1;
                    Log.Error(main, $"服务端版本({ServerVersion.ToString()})与插件版本({ModVersion.ToString()})不符，服务器启动失败");
                    if (ServerControl.IsPointServer(main.BDSTypeID, BDSType.bds, BDSType.ez) && BDSserver != null && !BDSserver.HasExited) BDSserver.Kill();
                    serverProcess.Kill();
                    return true;
                }
                megInfo = $"服务器版本: {ServerVersion.ToString()}";
            }
            else if (info.Contains("Level Name"))
            {
                // E.g. "Level Name: My World" gives "存档名称: My World"; the same split-and-trim
                // pattern serves the game mode, difficulty and session lines.
                string Level_Name = info.Split(new string[] { "Level Name:" }, StringSplitOptions.None)[1].Trim();
                megInfo = $"存档名称: {Level_Name}";
            }
            else if (info.Contains("Game mode"))
            {
                string value = info.Split(new string[] { "Game mode:" }, StringSplitOptions.None)[1].Trim();
                megInfo = $"游戏模式: {value}";
            }
            else if (info.Contains("Difficulty"))
            {
                string value = info.Split(new string[] { "Difficulty:" }, StringSplitOptions.None)[1].Trim();
                megInfo = $"游戏难度: {value}";
            }
            else if (info.Contains("Session ID"))
            {
                string value = info.Split(new string[] { "Session ID" }, StringSplitOptions.None)[1].Trim();
                megInfo = $"会话ID: {value}";
            }
            else if (info.Contains("opening worlds"))
            {
                megInfo = $"游戏存档正在加载中";
                megcolor = Color.FromRgb(255, 255, 0);
            }
            else if (info.Contains("IPv4 supported"))
            {
                // E.g. "IPv4 supported, port: 19132" gives "19132".
                string value = info.Split(new string[] { "port:" }, StringSplitOptions.None)[1].Trim();
                megInfo = $"IPv4端口: {value}";
            }
            else if (info.Contains("IPv6 supported"))
            {
                string value = info.Split(new string[] { "port:" }, StringSplitOptions.None)[1].Trim();
                megInfo = $"IPv6端口: {value}";
            }
            else if (info.Contains("Server started"))
            {
                // The server is ready: main.tcp is notified, the title is updated, the main
                // controls and start button are enabled on the UI thread, and reachability is
                // checked with its details shown.
                main.tcp.SendMeg = "服务器启动成功";
                TitleInfo(main.GetObject("服务器已启动"));
                main.Dispatcher.BeginInvoke(new Action(() =>
                {
                    main.control_User.MainSet(true);
                }
                ), null);
                ThreadPool.QueueUserWorkItem((object St) =>
                {
                    main.control_User.StartButton.Dispatcher.Invoke(new Action(() =>
                    main.control_User.StartButton.IsEnabled = true));
                });
                PlayerNumCalibration(true);
                megInfo = "服务器启动成功";
                megcolor = Color.FromRgb(127, 255, 0);
            }
            else if (info.Contains("Quit correctly"))
            {

            }
            else if (info.Contains("Server stop requested"))
            {
                megInfo = "正在处理服务器关闭请求";
                megcolor = Color.FromRgb(255, 255, 0);
            }
            else if (info.Contains("Stopping server"))
            {
                megInfo = $"服务器关闭中";
                megcolor = Color.FromRgb(255, 255, 0);
            }
            else if (info.Contains("*行为监控已加载"))
            {
                // E.g. "... 版本：2.3.4" sets ModVersion to 2.3.4; returning false keeps the line
                // flowing through normal handling.
                ModVersion = new Version(info.Split(new string[] { "版本：" }, StringSplitOptions.None)[1].Trim());
                return false;
            }
            else return false;
            Log.LogAdd(main, megInfo, LogMegID.System, megcolor, true);
            return true;
        }
        /*输出事件*/
        /*UI响应事件*/
        private void OnDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Runs on the process reader thread once per output line. Order matters: the Closed
            // gate, empty lines, startup messages (not '{' or [BX] lines, whose text is the
            // players'), start failure, '#' commands, '{' lines, [BX]
            // lines, joins, leaves and then other lines. Every path that does not return ends in
            // the last LogAdd, and exceptions are logged rather than thrown.
            try
            {
                if (Closed) return;     //判定监控器是否关闭【取消查看后台输出】
                string info = e.Data;
                if (string.IsNullOrEmpty(info)) return;  //防止空信息
                if (info[0] != '{' && !info.Contains("[BX]") && ServerStartingMeg(info)) return;
                if (info.Contains("can't start server"))   //服务器启动过程中
                {
                    TitleInfo(main.GetObject("服务器启动失败"));
                    // A start failure that also lacks a log file stops the loader without waiting,
                    // as a planned stop so that it is not restarted, asks for the server process
                    // to be ended by hand and restores the start button text.
                    if (info.Contains("NO LOG FILE!"))
                    {
                        Stop(1);
                        MessageBox.Show("请在任务管理器手动关闭bedrock_server.exe", "错误:服务器启动失败", MessageBoxButton.OK, MessageBoxImage.Hand);
                        Action CloseLoading = new Action(() =>
                        {
                            main.control_User.StartButton.Content = main.GetObject("启动");
                        });
                        main.control_User.StartButton.Dispatcher.BeginInvoke(CloseLoading, null);
                    }
                }
                else if (info[0] == '#')    //BDX输出字符
                {
                    // '#' lines carry directory requests, e.g. "#Create plugins\data" creates
                    // BaseDirectory + ".bds\plugins\data"; Replace with null removes the "Create "
                    // text.
                    string word = info.Substring(1);
                    if (word.Contains("Create"))
                    {
                        string path = AppDomain.CurrentDomain.BaseDirectory + @".bds\" + word.Replace("Create ", null);
                        Directory.CreateDirectory(path);
                    }
                }
                else
                {
                    // The leading '{' is dropped and the rest is logged as chat or player action;
                    // the return skips the general log.
                    if (info[0] == '{') //BDX类RawJson语句
                    {
                        string word = info.Substring(1);
                        if (word.Contains("Chat"))  //包含Chat ,显示小头
                        {
                            Log.LogAdd(main, word, LogMegID.Message, Color.FromRgb(255, 255, 255), false); //"玩家消息: "
                            if (word.Contains("*") || main.RealTimeCommunication)    //检测为QQ消息 *
                            {
                                // E.g. "Chat 玩家 Steve 说:*hi" splits into "Chat ", " Steve ",
                                // "*hi", giving the name "Steve" and the relay "<Steve>hi"; in
                                // real-time mode text without '*' is forwarded whole, and names
                                // containing "悄悄地" are never relayed.
                                string[] megs = word.Split(new string[] { "玩家", "说:" }, StringSplitOptions.None); //截取用户名和信息
                                string playerName = megs[1].Trim();
                                if (playerName.Contains("悄悄地"))
                                {
                                    return;
                                }
                                if (megs[2][0] == '*')
                                {
                                    string sendMeg = megs[2].Substring(1);
                                    main.tcp.SendMeg = $"<{playerName}>{sendMeg}";
                                }
                                else if (main.RealTimeCommunication)
                                {
                                    string sendMeg = megs[2];
                                    main.tcp.SendMeg = $"<{playerName}>{sendMeg}";
                                }
                            }
                        }
                        else
                        {
                            Log.LogAdd(main, word, LogMegID.PlayerAct, Color.FromRgb(255, 255, 255), false);   //玩家权限: 
                        }
                        return;
                    }
                    else if (info.Contains("[BX]"))
                    {
                        Log.LogAdd(main, info, LogMegID.Message, Color.FromRgb(255, 255, 255), false);
                    }
                    else if (info.Contains("Player connected"))     //有人加入游戏了
                    {
                        try
                        {
                            // A repeated identical join line is ignored; otherwise the count is
                            // raised at once, and a "list" sent 5 seconds later lets the "There
                            // are" reply correct it.
                            if (LastConnectedPlayer != info)
                            {
                                LastConnectedPlayer = info;
                                main.PlayerNum++;
                                ThreadPool.QueueUserWorkItem((object Tr) =>
                                {
                                    Thread.Sleep(TimeSpan.FromSeconds(5));
                                    sendCommand("list");
                                });
                                ThreadPool.QueueUserWorkItem((object Black) =>
                                {
                                    try
                                    {
                                        // Assumes a time prefix holding two colons, e.g.
                                        // "[12:00:00 INFO] Player connected: Steve, xuid: 123"
                                        // splits so that part 3 is " Steve, xuid", giving "Steve".
                                        string PlayerName = info.Split(':')[3].Split(',')[0].Trim();
                                        // A level at or above the DraneTraLevel setting sends the
                                        // kick 10 times, 2 seconds apart; quotes are stripped from
                                        // the name so it stays one quoted argument.
                                        if (DraneTra.ReachPlayer.GetPlayerBlackLevel(PlayerName) >= Convert.ToInt32(main.ServerNumGet(syrotor.UserType.ServerTypeID.DraneTraLevel)))
                                        {
                                            for (int i = 0; i < 10; i++)
                                            {
                                                sendCommand($"kick \"{PlayerName.Replace("\"", "")}\" 您已被列为云黑");
                                                Thread.Sleep(TimeSpan.FromSeconds(2));
                                            }
                                        }
                                    }
                                    catch (Exception Ex)
                                    {
                                        Log.Error(main, Ex.Message);
                                    }
                                });
                            }
                        }
                        catch (Exception Ex)
                        {
                            Log.Error(main, Ex.Message);
                        }
                    }
                    else if (info.Contains("Player disconnected"))       //某人进入离开了
                    {
                        // Mirrors the join branch: a new leave line lowers the count and queues
                        // the same delayed "list".
                        if (LastDisconnectedPlayer != info)
                        {
                            main.PlayerNum--;
                            LastDisconnectedPlayer = info;
                            ThreadPool.QueueUserWorkItem((object Tr) =>
                            {
                                Thread.Sleep(TimeSpan.FromSeconds(5));
                                sendCommand("list");
                            });
                        }
                    }
                    else if (!IsSkipped(info))
                    {
                        // SpMeg both classifies the line for main.MegSta and may send an
                        // announcement.
                        main.MegSta = SpMeg(info);
                        if (SendMegToQQ) main.tcp.SendMeg = info;
                        // E.g. "There are 3/10 players online:" keeps "There are 3", and its
                        // digits give 3; "目前有 12/20 个玩家在线" gives 12. No digits leaves "", and the
                        // conversion error is logged.
                        if (info.Contains("目前有") || info.Contains("There are"))     //目前连接数显示
                        {
                            try
                            {
                                string numMeg = info.Split('/')[0];
                                string Num = "";
                                MatchCollection resNum = Regex.Matches(numMeg, "[0-9]");
                                foreach (var s in resNum)
                                {
                                    Num += s.ToString();
                                }
                                main.PlayerNum = Convert.ToInt32(Num);
                            }
                            catch (Exception Ex)
                            {
                                Log.Error(main, Ex.Message);
                            }
                        }
                    }
                }
                // Every path that did not return ends here, passing the keyword list along with
                // the line.
                Log.LogAdd(main, info, ShieldingWords, LogMegID.System, Color.FromArgb(0x64, 0xff, 0xff, 0xff), false);
            }
            catch (Exception Ex)
            {
                Log.Error(main, Ex.Message);
            }
        }
        //指定类论坛显示
        private int SpMeg(String info)
        {
            // Maps a command-result line to a code, with the first match winning, or to -1 for
            // anything else; a difficulty change also announces main.NowDifficulty through
            // main.server.
            if (info.Contains("difficulty has been changed") || info.Contains("difficulty 已更改"))
            {
                main.server.sendCommand("say §e当前游戏难度已改为：§b" + main.NowDifficulty);
                return 0;
            }
            else if (info.Contains("Could not op (already op or higher)"))
            {
                return 1;
            }
            else if (info.Contains("No targets matched selector") || info.Contains("没有与选择器匹配的目标"))
            {
                return 2;
            }
            else if (info.Contains("De-opped"))
            {
                return 3;
            }
            else if (info.Contains("Opped"))
            {
                return 4;
            }
            else if (info.Contains("Player added to whitelist"))
            {
                return 5;
            }
            else if (info.Contains("Player removed from whitelist"))
            {
                return 6;
            }
            else if (info.Contains("Player not in whitelist"))
            {
                return 7;
            }
            else if (info.Contains("Player not in whitelist") || info.Contains("无法找到玩家"))
            {
                return 8;
            }
            else if (info.Contains("Kicked") || (info.Contains("已将") && info.Contains("踢出游戏")))
            {
                return 9;
            }
            else if (info.Contains("Data saved. Files are now ready to be copied."))
            {
                return 10;
            }
            return -1;
        }
        //抓取BDS进程
        private void CatchBDS()
        {
            // GetProcessesByName wants the name without ".exe", hence the strip. The search runs
            // on a pool thread: it stops quietly if the loader exits, and after five failed
            // 5-second polls the next failure kills the loader and calls Start again, whose own
            // search takes over. Only a server started from this panel's .bds folder is looked
            // for, so a copy elsewhere is neither waited on nor captured.
            string exeName = ServerExE.GetName(main.BDSTypeID);
            exeName = exeName.Replace(".exe", string.Empty);
            Process[] FindServer() => Process.GetProcessesByName(exeName).Where(process =>
                process.MainModule.FileName == AppDomain.CurrentDomain.BaseDirectory + @".bds\" + exeName + ".exe").ToArray();
            ThreadPool.QueueUserWorkItem((object Catch) =>
            {
                //抓取BDSProcess
                Process[] processes = FindServer();  //寻找BDS进程实例列表
                int num = 0;
                while (processes.Length < 1)
                {
                    Thread.Sleep(5000);
                    processes = FindServer();  //寻找BDS进程实例列表
                    if (!GetBDSrunning) return;
                    if (num >= 5)
                    {
                        BDSInfo = "抓取BDS进程失败，尝试重启";
                        if (GetBDSrunning) serverProcess.Kill();
                        Start();
                        return;
                    }
                    ++num;
                }
                //BDS存在其他复制源进程，以文件路径区分
                foreach (Process process in processes)
                {
                    // For bds and ez one of the two type tests always holds, so every listed
                    // process is assigned and the last one wins.
                    if (main.BDSTypeID == BDSType.bds || process.MainModule.FileName == AppDomain.CurrentDomain.BaseDirectory + @".bds\bedrock_server.exe")  //寻找路径属于服务器文件夹的进程
                    {
                        BDSserver = process;    //原生BDS
                    }
                    else if (main.BDSTypeID == BDSType.ez || process.MainModule.FileName == AppDomain.CurrentDomain.BaseDirectory + @".bds\bedrock_server_mod.exe")  //寻找路径属于服务器文件夹的进程
                    {
                        BDSserver = process;
                    }
                }
                // The server's exit is routed to the same handler as the loader's; if no process
                // was assigned, the null reference lands in the catch, which logs and kills the
                // loader.
                try
                {
                    BDSserver.EnableRaisingEvents = true;    //获取BDS的退出事件
                    BDSserver.Exited += new EventHandler(Bds_Exited);    //当BDS退出时，调用退出事件
                }
                catch (Exception Ex)
                {
                    if (BDSserver == null)
                    {
                        Log.LogAdd(main, $"BDS异常退出，请检查面板及bds或bdx或ez的版本是否对应正确", LogMegID.System, Color.FromRgb(255, 255, 255), true);
                    }
                    else
                    {
                        Log.LogAdd(main, "启动失败：\n" + Ex.Message + "\n请将以上消息反馈给作者", LogMegID.System, Color.FromRgb(255, 255, 255), true);
                    }
                    if (serverProcess != null) serverProcess.Kill();   //加载器进程未退出时，转监控失败调用关闭加载器(添加空值判断
                }
            });
        }
        /// <summary>
        /// Write-only: assigning a string logs it as a yellow system line.
        /// </summary>
        private string BDSInfo
        {
            set
            {
                Log.LogAdd(main, value, LogMegID.System, Color.FromRgb(255, 255, 0), true);
            }
        }
        //当BDS加载器退出时
        private void Bds_Exited(object sender, EventArgs e)
        {
            // Raised by the loader's and, for bds and ez, the server's Exited event, so it can run
            // twice for one shutdown; it checks both HasExited flags to tell the cases apart.
            // StopID 1 means planned and resets the panel, while StopID 0 means unplanned and
            // clears the processes before Start runs again. Exits of processes that a later Start
            // has replaced belong to the previous run and are ignored.
            if (Closed || (sender != serverProcess && sender != BDSserver)) return;
            if(ServerControl.IsPointServer(main.BDSTypeID, BDSType.bds, BDSType.ez))
            {
                if (BDSserver != null)  //当抓捕到的BDS加载器进程引用存在 添加空值判断
                {
                    //情况1 BDS&加载器同时退出,判断是否为StopID[计划或意外关闭]
                    if (BDSserver.HasExited && serverProcess.HasExited)
                    {
                        // The first planned exit sets Closed, so the other process's exit event
                        // returns at the top.
                        if (StopID == 1)
                        {
                            Closed = true;   //改变监控状态
                            Log.LogAdd(main, $"BDS及加载器关闭", LogMegID.System, Color.FromRgb(127, 255, 0), true);
                            ClosePanelShow();
                            StopID = 0;
                        }
                        //情况1.2 BDS&加载器异常同时退出
                        // Only the loader's event restarts, so one crash starts one new loader.
                        else if (StopID == 0 && sender == serverProcess)
                        {
                            if (Closed) return;
                            BDSInfo = "BDS及加载器非计划内关闭，可能崩溃，尝试重启";
                            main.PlayerNum = 0;
                            Start();
                        }
                    }
                    //情况2 加载器异常退出,关闭BDS进程
                    else if (!BDSserver.HasExited && serverProcess.HasExited)
                    {
                        // Loader gone, server alive: a planned stop only kills the server;
                        // otherwise the server is killed and restarted, with a non-zero exit code
                        // choosing the first message.
                        if (StopID == 1)
                        {
                            if (!BDSserver.HasExited) BDSserver.Kill();
                            main.PlayerNum = 0;
                            BDSInfo = "加载器已退出，正在关闭bds";
                        }
                        else
                        {
                            if (serverProcess.ExitCode != 0) BDSInfo = "加载器异常退出，尝试重启";
                            else BDSInfo = "加载器崩溃,尝试重启";
                            BDSserver.Kill();
                            main.PlayerNum = 0;
                            Start();
                        }
                    }
                    //情况3 BDS异常退出，等待加载器退出，超时后杀死加载器进程
                    else if (BDSserver.HasExited && !serverProcess.HasExited)
                    {
                        // Server gone, loader alive: the count is cleared and the loader gets 5
                        // seconds to exit on its own before being killed; its own exit raises this
                        // handler again.
                        main.PlayerNum = 0;
                        BDSInfo = "BDS已关闭，等待加载器退出";
                        //等待5秒
                        if (!serverProcess.WaitForExit(5000))
                        {
                            serverProcess.Kill();
                            BDSInfo = "等待超时，强制终止加载器";
                        }
                    }
                }
                else//不存在则关闭进程崩溃
                {
                    // No server process was captured, so the exit is reported as a crash and the
                    // panel is reset without a restart.
                    BDSInfo = "BDS进程崩溃";
                    ClosePanelShow();
                    StopID = 0;
                }
            }
            else
            {
                // Without a loader the launched process is the server itself: a planned exit
                // resets the panel, and any other exit restarts it.
                if (serverProcess.HasExited)
                {
                    if (StopID == 1)
                    {
                        BDSInfo = "BDS已关闭";
                        ClosePanelShow();
                        StopID = 0;
                    }
                    else
                    {
                        BDSInfo = "BDS异常退出，正在尝试重启";
                        Start();
                    }
                }
            }
        }

        //显示关闭服务器的面板
        private void ClosePanelShow()
        {
            // The button update is queued from a pool thread so that callers on any thread,
            // including the output reader, do not block on the dispatcher.
            ThreadPool.QueueUserWorkItem(delegate (Object Ex)
            {
                main.control_User.Dispatcher.Invoke(new Action(() => {
                    main.control_User.StartButton.Content = main.GetObject("启动"); 
                    main.control_User.StartButton.IsEnabled = true;
                }));
            });
            main.PlayerNum = 0;
            TitleInfo(main.GetObject("服务器已关闭"));
        }
        /*窗口信息变更*/
        public void TitleInfo(object info)
        {
            // BeginInvoke lets this be called from any thread without waiting for the UI.
            Action dispatcherUpdateUI = () =>
            {
                main.StateTitle.Content = info;
            };
            main.StateTitle.Dispatcher.BeginInvoke(dispatcherUpdateUI, null);
        }
        /* 辅助方法 */
        //杀死特定名称的服务器
        private void KillProcess(string strProcessesByName)
        {
            //检索指定的进程并关闭
            foreach (Process p in Process.GetProcessesByName(strProcessesByName))
            {
                // Kills every process with this name, waits for each to end and calls Start after
                // each success, so several matches mean several starts.
                try
                {
                    BDSInfo = "尝试关闭服务器";
                    p.Kill();  //关闭进程  
                    p.WaitForExit();  //等待程序执行完退出进程  
                    BDSInfo = "关闭成功";
                    Start();
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    BDSInfo = "未找到服务器进程，关闭失败";
                }
                catch (InvalidOperationException)
                {
                    BDSInfo = "服务器进程不存在或已关闭，关闭失败";
                }
                catch (Exception)
                {
                    BDSInfo = "未知错误，关闭失败";
                }
            }
        }
        //获取指定json
        public static string ToJsonMeg(string meg)
        {
            // E.g. "hi" gives {"rawtext":[{"text":"hi"}]}; the text is inserted as is.
            return "{\"rawtext\":[{\"text\":\"" + meg + "\"}]}";
        }
        //获取Dll扫描列表
        private List<string> GetDllsList()
        {
            // Lists every .dll in .mods\dll by full path, each wrapped in double quotes so that
            // paths with spaces stay single arguments.
            string dllDirectory = AppDomain.CurrentDomain.BaseDirectory + @".mods\dll";
            List<string> pathList = new List<string>(Directory.GetFiles(dllDirectory, "*.dll"));
            List<string> dllList = new List<string>();
            foreach (string s in pathList)
            {
                dllList.Add("\"" + s + "\"");
            }
            return dllList;
        }
        //私有 校准玩家人数
        private void PlayerNumCalibration(bool showPanel = false)
        {
            // The reachability check runs on a pool thread. With AutoIP on, it uses the public IP
            // and the port from server.properties; otherwise it uses the stored publicIP values.
            ThreadPool.QueueUserWorkItem((object p) =>
            {
                int Port = 0;
                string ip = null;
                try
                {
                    if (Convert.ToBoolean(main.ServerNumGet(syrotor.UserType.ServerTypeID.AutoIP)))
                    {
                        ip = BrainIP.GetPublicIP();
                        Port = BrainIP.GetBDSPort(Startup + @".bds\server.properties");
                    }
                    else
                    {
                        ip = main.publicIP.ip;
                        Port = main.publicIP.port;
                    }
                    Dictionary<string, object> catAPI = PelroLor.CatApi.JsonToString(PelroLor.CatApi.GetCatJson(ip, Port));
                    object status;
                    catAPI.TryGetValue("status", out status);
                    // Only an "online" status updates PlayerNum; showPanel additionally logs max
                    // players and delay, or the unreachable-port hint.
                    if (status.ToString() == "online")
                    {
                        object online;
                        object max;
                        object delay;
                        catAPI.TryGetValue("delay", out delay);
                        catAPI.TryGetValue("online", out online);
                        catAPI.TryGetValue("max", out max);
                        if (showPanel)
                        {
                            Log.LogAdd(main, $"最大人数: {max}\t连接延迟: {delay}ms", LogMegID.System, Color.FromRgb(255, 255, 255), true);
                        }
                        main.PlayerNum = Convert.ToInt32(online);
                    }
                    else
                    {
                        if (showPanel)
                        {
                            Log.LogAdd(main, $"服务器无法访问，请检查{Port}端口映射", LogMegID.System, Color.FromRgb(255, 255, 255), true);
                        }
                    }
                }
                catch (WebException)
                {
                    // A WebException, including the 5-second request timeout, is reported as a
                    // port-mapping or network problem.
                    Log.Error(main, $"服务器访问超时，请检查{Port}端口映射或服务器网络状态");
                }
                catch (Exception ex)
                {
                    Log.Error(main, ex.Message);
                }
            });
        }
        //判定服务端类型兼容 返回真假
        public static bool IsPointServer(BDSType TestType, params BDSType[] PointTypes)
        {
            // True when TestType equals any listed type, e.g. IsPointServer(ez, bds, ez) gives
            // true; with no types listed it is false.
            foreach (BDSType CheckType in PointTypes)
            {
                if (TestType == CheckType) return true;
            }
            return false;
        }
    }

    internal class Zip
    {
        /// <summary>
        /// includeBaseDirectory true puts the folder itself at the top of the archive, e.g. zipping
        /// "...\worlds" yields entries under "worlds/". Any exception, such as an existing zip
        /// file, gives false.
        /// </summary>
        public static bool CreateZip(string FolderPath, string ZipPath)
        {
            try
            {
                System.IO.Compression.ZipFile.CreateFromDirectory(FolderPath, ZipPath, System.IO.Compression.CompressionLevel.Optimal, true);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// ExtractToDirectory does not overwrite, so an existing file at a target path makes it
        /// throw; every failure is reported as false.
        /// </summary>
        public static bool Extract(string ZipPath, string FolderPath)
        {
            try
            {
                System.IO.Compression.ZipFile.ExtractToDirectory(ZipPath, FolderPath);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        private bool SystemNum()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}

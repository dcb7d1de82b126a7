/*
 * Writes panel log lines both to dated files beside the executable and to the window's text boxes.
 * LogAdd trims the text, can filter it against shielding words, appends it to a per-kind log file,
 * then shows it. System lines go to the console box, coloured or plain depending on a server
 * setting, while chat and player lines go to the player view. An optional panel flag adds a
 * timestamp tag in front.
 */
using BDS控制面板2.Cs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Documents;
using System.Windows.Media;


namespace BDS控制面板2.Cs
{
    class Log
    {
        private static string ImgTime
        {
            get
            {
                // Hour, minute and second are not zero-padded, so 9:05:03 appears as 9:5:3.
                return "[" + DateTime.Now.ToString("yyyy-MM-dd") + " " + DateTime.Now.Hour.ToString() + ":" + DateTime.Now.Minute.ToString() + ":" + DateTime.Now.Second.ToString() + " Panel]";
            }
        }

        private static void ReLog(string info, LogMegID logID)
        {
            try
            {
                // There is one folder per day, named in the current culture's long date format.
                // Any failure while writing is swallowed, so logging does not interrupt the
                // caller.
                string filepath = AppDomain.CurrentDomain.BaseDirectory + "\\.log\\" + DateTime.Now.ToLongDateString() + "\\";
                //创建目录
                if (!Directory.Exists(filepath)) Directory.CreateDirectory(filepath);
                switch (logID)
                {
                    case LogMegID.System: filepath += "system.log"; break;
                    case LogMegID.Message: filepath += "messages.log"; break;
                    case LogMegID.PlayerAct: filepath += "players.log"; break;
                }
                if (!File.Exists(filepath)) File.Create(filepath).Close();
                StreamWriter writer = new StreamWriter(filepath, true);
                writer.WriteLine(info);
                writer.Flush();
                writer.Close();
            }
            catch (Exception)
            {
                return;
            }
        }

        private static void ShLog(MainWindow main, string info, LogMegID logID, Color color, bool panel = false)
        {
            info = "\n" + info;
            switch (logID)
            {
                case LogMegID.System:
                    {
                        // System lines are queued to the UI thread in the order they are logged,
                        // so the caller does not wait for the console box.
                        main.cmd_User.CmdBox.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // The leading newline added above is stripped here because each
                            // console entry supplies its own line end.
                            info = info.Replace("\n",string.Empty).Replace("\r", string.Empty);
                            // When the no-colour setting is on, the text is appended as a plain
                            // string. Otherwise coloured Runs are added, with the panel tag in
                            // translucent white.
                            if(Convert.ToBoolean(main.ServerNumGet(syrotor.UserType.ServerTypeID.CmdNoColor)))
                            {
                                main.cmd_User.CmdBox.Text += (panel? ImgTime + " " + info + "\n" : info + "\n");
                            }
                            else
                            {
                                if(panel)
                                {
                                    Run img = new Run(ImgTime);
                                    img.Foreground =  new SolidColorBrush(Color.FromArgb(100, 255, 255, 255));
                                    main.cmd_User.CmdBox.Inlines.Add(img);
                                }
                                Run run = new Run(" " + info);
                                run.Foreground = new SolidColorBrush(color);
                                main.cmd_User.CmdBox.Inlines.Add(run);
                                main.cmd_User.CmdBox.Inlines.Add(new LineBreak());
                            }
                        }));
                    }; break;
                // Chat and player lines are appended synchronously with a leading newline, so the
                // caller waits for the UI thread.
                case LogMegID.Message: main.players_User.MegBox.Dispatcher.Invoke(new Action(() => main.players_User.MegBox.Text += info)); break;
                case LogMegID.PlayerAct: main.players_User.PlayerBox.Dispatcher.Invoke(new Action(() => main.players_User.PlayerBox.Text += info)); break;
            }
        }

        public static void LogAdd(MainWindow main, string info, LogMegID logID, Color color, bool panel = false)
        {
            if (string.IsNullOrEmpty(info)) return;
            info = info.Trim();
            // The file line gets its own timestamp. The on-screen tag is computed again when the
            // UI update runs, so the two can differ slightly.
            ReLog(panel?ImgTime + " " + info: info, logID);
            ShLog(main, info, logID, color, panel);
        }
        public static void LogAdd(MainWindow main, string info, List<string> ShieldingWords, LogMegID logID, Color color, bool panel = false)
        {
            if (string.IsNullOrEmpty(info)) return;
            // Shielded lines are neither written to file nor shown.
            if(IsShielded(info, ShieldingWords)) return;
            LogAdd(main,info, logID, color,panel);
        }

        public static void Error(MainWindow main,string info)
        {
            LogAdd(main,"[Error]" + info, LogMegID.System, Color.FromRgb(255, 0, 0), true);
        }

        private static bool IsShielded(string info, List<string> ShieldingWords)
        {
            if(ShieldingWords.Count > 0)
            {
                foreach(string word in ShieldingWords)
                {
                    // This is a case-insensitive substring match, and an empty list shields
                    // nothing.
                    if (info.ToLower().Contains(word.ToLower())) return true;
                }
            }
            return false;
        }
    }
}

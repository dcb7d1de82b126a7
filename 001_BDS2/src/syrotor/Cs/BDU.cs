/*
 * Backs up the server's worlds folder into 7-Zip archives under .world, named by the current time.
 * BDU does a cold backup: it stops a running server, disables the control grid, runs 7z.exe on
 * .bds\worlds and waits, then re-enables the grid and restarts the server if it had been running.
 * The manual entry point wraps that with display text. HotBDU leaves the server running, copies
 * the worlds into .temfile, archives the copy and reports through a BackUpRunning value instead of
 * the UI. Backuping is true while a BDU backup runs, and progress is logged through the BDSInfo
 * setter.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using syrotor.Cs;

namespace syrotor.Cs
{
    public class BDU
    { 
        private BDS控制面板2.MainWindow main;

        /// <summary>
        /// Archive name stem. Hour, minute and second are not zero-padded, so 9:05:07 gives a stem
        /// ending in -9-5-7.
        /// </summary>
        private string NowTime => DateTime.Now.ToString("yyyy-MM-dd") + "-" + DateTime.Now.Hour.ToString() + "-" + DateTime.Now.Minute.ToString() + "-" + DateTime.Now.Second.ToString();

        private string SevenZip = AppDomain.CurrentDomain.BaseDirectory + ".ModDll\\7z.exe";

        private string gameWorlds = AppDomain.CurrentDomain.BaseDirectory + "\\.bds\\worlds";

        private string backupWorlds = AppDomain.CurrentDomain.BaseDirectory + "\\.world\\";

        public bool Backuping = false;

        public BDU(BDS控制面板2.MainWindow main)
        {
            this.main = main;
        }

        /// <summary>
        /// Returns true after 7-Zip exits, or false if 7z.exe cannot be started. Exceptions from
        /// stopping the server, updating the grid, waiting or restarting are not caught here.
        /// </summary>
        public bool AutoBackupBy7z()
        {
            Process p = new Process();
            Backuping = true;
            BDSInfo = "自动备份准备中";
            bool RuningStatus = main.server.GetBDSrunning;
            if (RuningStatus)
            {
                // The server is stopped before archiving, so a running server does not hold the
                // world files while 7z reads them.
                main.server.Stop(1, true);
                BDSInfo = "服务器已关闭";
            }
            // Dispatcher.Invoke runs the change on the UI thread and waits for it. The grid stays
            // disabled for the whole archive, so the server cannot be controlled mid-backup.
            main.control_User.ControlGrid.Dispatcher.Invoke(new Action(() => main.control_User.ControlGrid.IsEnabled = false));
            BDSInfo = "自动备份开始";
            try
            {
                // a adds the quoted worlds folder, recursively (-r), to a new .7z named by
                // NowTime. Options: maximum compression (-mx=9), LZMA2, 10 MB solid blocks,
                // filters, header compression and multithreading.
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = SevenZip,
                    Arguments = "a -t7z \"" + backupWorlds + NowTime + ".7z\" \"" + gameWorlds + "\" -r -mx=9 -m0=LZMA2 -ms=10m -mf=on -mhc=on -mmt=on"
                };
                p.StartInfo = startInfo;
                p.Start();
            }
            catch (Exception Error)
            {
                BDSInfo = "备份失败";
                ThreadPool.QueueUserWorkItem(Error2 => MessageBox.Show("请将下列信息截图反馈制作者\n" + Error.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error));
                // The controls come back, and a server that was running is started again.
                main.control_User.ControlGrid.Dispatcher.Invoke(new Action(() => main.control_User.ControlGrid.IsEnabled = true));
                if (RuningStatus) main.server.Start();
                Backuping = false;
                return false;
            }
            p.WaitForExit();
            BDSInfo = "备份成功";
            main.control_User.ControlGrid.Dispatcher.Invoke(new Action(() => main.control_User.ControlGrid.IsEnabled = true));
            if (RuningStatus)
            {
                BDSInfo = "正在重启服务器";
                main.server.Start();
            }
            Backuping = false;
            return true;
        }

        /// <summary>
        /// Shows "备份中" in CDisplay while AutoBackupBy7z runs, then restores the unit text and
        /// logs success; a backup that failed returns false.
        /// </summary>
        public bool ManuBackupBy7z()
        {
            Backuping = true;
            BDSInfo = "手动备份准备中";
            main.control_User.CDisplay.Dispatcher.Invoke(new Action(() => main.control_User.CDisplay.Content = "备份中"));
            BDSInfo = "启动自动备份程序";
            try
            {
                // A 7-Zip that could not be started has already been reported there.
                if (!AutoBackupBy7z()) return false;
            }catch(Exception Error)
            {
                // Reached when AutoBackupBy7z throws from a step outside its own try, such as
                // stopping the server, waiting for 7-Zip or restarting. Backuping is cleared here
                // because that method never reached its own reset.
                BDSInfo = "备份失败";
                ThreadPool.QueueUserWorkItem(Error2 => MessageBox.Show("请将下列信息截图反馈制作者\n" + Error.Message, "错误", MessageBoxButton.OK, MessageBoxImage.Error));
                Backuping = false;
                return false;
            }
            main.control_User.CDisplay.Dispatcher.Invoke(new Action(() => main.control_User.CDisplay.Content = "单位：分钟"));
            BDSInfo = "手动备份成功";
            Backuping = false;
            return true;
        }

        /// <summary>
        /// Write-only property. Each assignment adds the text to the panel log as a white System
        /// message, so the assignments in these methods are log entries, not stored state.
        /// </summary>
        string BDSInfo { set => BDS控制面板2.Cs.Log.LogAdd(main, value, BDS控制面板2.Cs.LogMegID.System, Color.FromRgb(255, 255, 255), true); }

        /// <summary>
        /// Obsolete with error set to true, so a call from code that is not itself obsolete fails
        /// to compile. This path zips the worlds folder into a .zip with Zip.CreateZip instead of
        /// running 7-Zip.
        /// </summary>
        [Obsolete("请使用AutoBackupBy7z()", true)]
        public void ServerBackup()
        {
            Backuping = true;
            bool IsRuning = main.server.GetBDSrunning;
            try
            {
                main.server.Stop(0, true);
                BDSInfo = "服务器已关闭";
                main.control_User.ControlGrid.Dispatcher.Invoke(new Action(() =>
                {
                    main.control_User.ControlGrid.IsEnabled = false;
                }));
                BDS控制面板2.Cs.Zip.CreateZip(AppDomain.CurrentDomain.BaseDirectory + "\\.bds\\worlds", AppDomain.CurrentDomain.BaseDirectory + "\\.world\\" + NowTime + ".zip");
            }
            catch (Exception Error)
            {
                ThreadPool.QueueUserWorkItem(errormeg =>
                {
                    MessageBox.Show(Error.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);                    
                });
            }
            finally
            {
                main.control_User.ControlGrid.Dispatcher.Invoke(new Action(() =>
                {
                    main.control_User.ControlGrid.IsEnabled = true;
                }));
                if (IsRuning)
                    main.server.Start();
                Backuping = false;
            }
        }
        [Obsolete("请使用ManuBackupBy7z()", true)]
        public void SaveWorldsNow()
        {
            Backuping = true;
            try
            {
                BDSInfo = "备份中";
                Action action = new Action(() =>
                {
                    main.control_User.CDisplay.Content = "备份中";
                });
                main.control_User.CDisplay.Dispatcher.BeginInvoke(action);
                ServerBackup();
                BDSInfo = "手动备份完成";
            }
            catch(Exception Error)
            {
                ThreadPool.QueueUserWorkItem(errormeg =>
                {
                    MessageBox.Show(Error.ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                });
                BDSInfo = "手动备份失败";
            }
            finally
            {
                Action action = new Action(() =>
                   {
                       main.control_User.CDisplay.Content = "单位：分钟";
                   });
                main.control_User.CDisplay.Dispatcher.BeginInvoke(action);
            }
        }
    }
    /// <summary>
    /// Static hot backup that archives a copy of the worlds, taken while the server keeps running.
    /// It uses the same paths as BDU.
    /// </summary>
    public class HotBDU
    {
        private static string NowTime => DateTime.Now.ToString("yyyy-MM-dd") + "-" + DateTime.Now.Hour.ToString() + "-" + DateTime.Now.Minute.ToString() + "-" + DateTime.Now.Second.ToString();

        private static string SevenZip = AppDomain.CurrentDomain.BaseDirectory + ".ModDll\\7z.exe";

        private static string gameWorlds = AppDomain.CurrentDomain.BaseDirectory + "\\.bds\\worlds";

        private static string backupWorlds = AppDomain.CurrentDomain.BaseDirectory + "\\.world\\";

        /// <summary>
        /// Scratch folder for the copy. It ends with a separator, so the copied folder is TempFile
        /// + "worlds".
        /// </summary>
        private static string TempFile = AppDomain.CurrentDomain.BaseDirectory + "\\.temfile\\";
        /// <summary>
        /// Once 7-Zip exits, sets status true and e to a placeholder "No Error" exception, so e is
        /// not null on either path. Any exception sets status false, keeps the error in e and tries
        /// to kill 7-Zip.
        /// </summary>
        public static BackUpRunning HotBackUP()
        {
            Process p = new Process();
            BackUpRunning result = new BackUpRunning();
            try
            {
                // Creates the scratch folder if missing and empties it otherwise. CopyFolder's
                // File.Copy does not overwrite, so files left by a failed run would make the copy
                // throw.
                if (Directory.Exists(TempFile) == false)
                {//如果不存在就创建file文件夹
                    Directory.CreateDirectory(TempFile);
                }
                else
                {
                    DeleteDir(TempFile);
                }
                // CopyFolder puts the copy in TempFile\worlds, named after the source folder,
                // which is exactly the path passed to 7z below.
                CopyFolder(gameWorlds, TempFile);
                ProcessStartInfo startInfo = new ProcessStartInfo()
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    FileName = SevenZip,
                    Arguments = "a -t7z \"" + backupWorlds + NowTime + ".7z\" \"" + TempFile + "worlds\" -r -mx=9 -m0=LZMA2 -ms=10m -mf=on -mhc=on -mmt=on"
                };
                p.StartInfo = startInfo;
                p.Start();
                p.WaitForExit();
                result.status = true;
                result.e = new Exception("No Error");
                DeleteDir(TempFile);
            }catch(Exception Error)
            {
                result.e = Error;
                result.status = false;
                try
                {
                    // Kill throws if the process never started or has already exited. That is
                    // swallowed so result keeps the original error.
                    p.Kill();
                }catch
                {

                }
            }
            return result;
        }
        /// <summary>
        /// Deletes the files and subfolders inside strPath but keeps strPath itself, so the scratch
        /// folder still exists for the next copy. A missing path does nothing.
        /// </summary>
        static void DeleteDir(string strPath)
        {
            strPath = strPath.Trim();
            if (Directory.Exists(strPath))
            {
                string[] strDirs = Directory.GetDirectories(strPath);
                string[] strFiles = Directory.GetFiles(strPath);

                foreach (string strFile in strFiles)
                {
                    File.Delete(strFile);
                }
                foreach (string strdir in strDirs)
                {
                    Directory.Delete(strdir, true);
                }
            }
        }

        /// <summary>
        /// Recursively copies sourceFolder into destFolder\&lt;source folder name&gt;. Example:
        /// worlds copied into .temfile\ gives .temfile\worlds. Its subfolder worlds\A is created as
        /// .temfile\worlds\A, then filled by the recursive call, which computes that same path. The
        /// return value is always 1.
        /// </summary>
        static int CopyFolder(string sourceFolder, string destFolder)
        {
            string folderName = Path.GetFileName(sourceFolder);
            string destfolderdir = Path.Combine(destFolder, folderName);
            string[] filenames = Directory.GetFileSystemEntries(sourceFolder);
            foreach (string file in filenames)
            {
                // 先当作目录处理如果存在这个目录就递归Copy该目录下面的文件

                if (Directory.Exists(file))
                {
                    string currentdir = Path.Combine(destfolderdir, Path.GetFileName(file));
                    if (!Directory.Exists(currentdir))
                    {
                        Directory.CreateDirectory(currentdir);
                    }

                    CopyFolder(file, destfolderdir);
                }

                else // 否则直接Copy文件
                {
                    string destFileName = Path.Combine(destfolderdir, Path.GetFileName(file));
                    if (!Directory.Exists(destfolderdir))
                    {
                        Directory.CreateDirectory(destfolderdir);
                    }

                    File.Copy(file, destFileName);
                }
            }

            return 1;
        }

    }
}

/*
 * Lists the server's plugin files and lets the user add or delete them. GetFile picks the DLL and
 * JS folders from the main window's server type. GetModsFile reads both folders into dictionaries
 * sorted by name and counts the files. CreateView then puts a label and a delete button for each
 * entry on the 显示 canvas. Adding copies the chosen files into those folders and deleting removes a
 * file by its path; both then rerun UserControl_Loaded, which clears the canvas and rebuilds it
 * from disk.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.Generic;
using static BDS控制面板2.Cs.ServerControl;
using syrotor.Cs;
using syrotor.UserView;
using syrotor.UserType;
using syrotor;

namespace BDS控制面板2.UserControlBox
{
    /// <summary>
    /// Mods_User.xaml 的交互逻辑
    /// </summary>
    public partial class Mods_User : UserControl
    {
        /// <summary>
        /// Each dictionary maps a plugin's full path to its row object; GetModsFile replaces them
        /// on every reload.
        /// </summary>
        private Dictionary<string, ModsList> DllList = new Dictionary<string, ModsList>();
        private Dictionary<string, ModsList> JsList = new Dictionary<string, ModsList>();
        /// <summary>
        /// Maps a plugin's file name to its full path, so Delete_Click can find the file to remove.
        /// </summary>
        private Dictionary<string, string> ModinfoList = new Dictionary<string, string>();

        private int DllNum = 0;
        private int JsNum = 0;
        /// <summary>
        /// ViewNum is never reset, so every rebuild registers new element names. ListNum is the row
        /// index and restarts at zero in GetModsFile.
        /// </summary>
        private ulong ViewNum = 0;
        private ulong ListNum = 0;


        private MainWindow main;

        /// <summary>
        /// modsinfo is the application base directory; dllinfo and jsinfo are the plugin folders
        /// GetFile derives from it.
        /// </summary>
        private string modsinfo;
        private string dllinfo;
        private string jsinfo;

        private string[] DllsInfo;
        private string[] JsesInfo;
        public Mods_User(MainWindow main)
        {
            InitializeComponent();
            this.main = main;
            // The constructor reads the folders once; the canvas rows are only created when the
            // control is loaded.
            GetFile();
            GetModsFile();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The folders are read again on every load, so the list follows the current server
            // type and the files on disk. GetModsFile also empties the canvas before CreateView
            // fills it.
            GetFile();
            GetModsFile();
            CreateView(DllList);
            CreateView(JsList);
            main.EnumVisual(this, main.ViewColor);
        }

        private void AddMods_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog open = new System.Windows.Forms.OpenFileDialog();
            open.Multiselect = true;
            open.Title = "请选择插件";
            open.Filter = "Dll插件(*.dll)|*.dll|JS插件(*.js)|*.js";
            // If the dialog is cancelled, nothing is copied and the view is not refreshed.
            if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (string file in open.FileNames)
                {
                    string name;
                    // A file whose extension is ".dll", in any case, goes to the DLL folder; every
                    // other file goes to the JS folder.
                    if (Path.GetExtension(file).Equals(".dll", StringComparison.OrdinalIgnoreCase))
                        name = dllinfo;
                    else
                        name = jsinfo;
                    FileInfo info = new FileInfo(file);
                    try
                    {
                        // Copying without overwrite throws IOException when the target already
                        // exists, which leads to the replace prompt.
                        File.Copy(file, name + "\\" + info.Name);
                    }
                    catch (IOException)
                    {
                        // Cancel leaves the whole loop, so the remaining selected files are
                        // skipped and the view is not refreshed.
                        if (MessageBox.Show(info.Name + "已存在,是否替换？", "提示", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk) == MessageBoxResult.Cancel)
                            return;
                        // The existing file may be locked, as by the running server.
                        try
                        {
                            File.Copy(file, name + "\\" + info.Name, true);
                        }
                        catch (Exception error)
                        {
                            MessageBox.Show(error.ToString());
                        }
                        continue;

                    }
                    catch (Exception error)
                    {
                        // Other copy errors are shown, and the loop moves on to the next file.
                        MessageBox.Show(error.ToString());
                    }
                }
            }
            else
                return;
            UserControl_Loaded(sender, e);
        }
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // The button's Tag is the key into ModinfoList for the file's full path; a key that is
            // not there throws.
            string path = ModinfoList[button.Tag.ToString()];
            try
            {
                File.Delete(path);
            }
            catch(Exception error)
            {
                MessageBox.Show(error.ToString());
            }
            UserControl_Loaded(sender,e);
        }

        private void GetModsFile()
        {
            // Counts and collections are reset so that a reload does not add to the previous list.
            ListNum = 0;
            DllNum = 0;
            JsNum = 0;
            ModinfoList = new Dictionary<string, string>();
            DllList = new Dictionary<string, ModsList>();
            JsList = new Dictionary<string, ModsList>();
            显示.Children.Clear();
            显示.Height = 0;
            try
            {
                // Only the top level of each folder is read. If the DLL folder cannot be read, the
                // catch below also skips the JS folder, and the counts keep whatever was read so
                // far.
                DllsInfo = Directory.GetFiles(dllinfo, "*.dll", SearchOption.TopDirectoryOnly);

                for (int i = 0; i <= DllsInfo.Length - 1; i++)
                {
                    FileInfo fileInfo = new FileInfo(DllsInfo[i]);
                    ModsList mod = new ModsList(fileInfo.Name, "Dll");
                    DllList[DllsInfo[i]] = mod;
                    // Add throws on a duplicate file name, which would also end up in the catch
                    // below.
                    ModinfoList.Add(fileInfo.Name, DllsInfo[i]);
                    DllNum += 1;
                }
                // The dictionary is rebuilt from its entries ordered by getModName, and CreateView
                // then enumerates it to lay out the rows.
                DllList = DllList.OrderBy(f => f.Value.getModName).ToDictionary(f=>f.Key,f=>f.Value);
                JsesInfo = Directory.GetFiles(jsinfo, "*.js", SearchOption.TopDirectoryOnly);
                for (int i = 0; i <= JsesInfo.Length - 1; i++)
                {
                    FileInfo fileInfo = new FileInfo(JsesInfo[i]);
                    ModsList mod = new ModsList(fileInfo.Name, "JS");
                    JsList[JsesInfo[i]] = mod;
                    ModinfoList.Add(fileInfo.Name, JsesInfo[i]);
                    JsNum += 1;
                }
            }
            catch
            {
                // The error is shown only when ServerNumGet for ServerType converts to true.
                if(Convert.ToBoolean(main.ServerNumGet(ServerTypeID.ServerType)))
                MessageBox.Show("Can't find BDX FILE\n无法找到BDX路径", "Error\n错误", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // Sorting JsList is outside the try, so it still runs after a failed read.
            JsList = JsList.OrderBy(f => f.Value.getModName).ToDictionary(f => f.Key, f => f.Value);
            ModsNumShow.Content = "Dll插件数量: " + DllNum + "\tJS插件数量: " + JsNum;
            // The canvas height allows 35 per plugin, although rows are placed 30 apart; for
            // example, 3 DLLs and 2 JS files give 175.
            显示.Height = (DllNum + JsNum) * 35;
        }

        private void CreateView(Dictionary<string, ModsList> list)
        {
            foreach (KeyValuePair<string, ModsList> Item in list)
            {
                // Element names join getType with ViewNum, e.g. Dll with ViewNum 0 gives Dll0a for
                // the label and Dll0b for the button. RegisterName throws on a name already in the
                // namescope, which is why ViewNum keeps counting across reloads.
                string name = Item.Value.getType + ViewNum;
                显示.Children.Add(Item.Value.getShowLabel);
                显示.RegisterName(name + "a", Item.Value.getShowLabel);
                Canvas.SetLeft(Item.Value.getShowLabel, 10);
                // Rows start at 10 and are 30 apart, and the button sits 3 lower at x 545; for
                // example, row 2 has its label at 70 and its button at 73.
                Canvas.SetTop(Item.Value.getShowLabel, 10+ListNum*30);
                Item.Value.getButton.Click += Delete_Click;
                显示.Children.Add(Item.Value.getButton);
                显示.RegisterName(name + "b", Item.Value.getButton);
                Canvas.SetLeft(Item.Value.getButton, 545);
                Canvas.SetTop(Item.Value.getButton, 13 + ListNum * 30);
                ViewNum++;
                ListNum++;
            }
        }
        private void GetFile()
        {
            // The folder paths are built by plain string concatenation onto the application base
            // directory.
            modsinfo = AppDomain.CurrentDomain.BaseDirectory;
            // bds and ez use the .mods folders, bdxc and bdx use folders under .bds, and define
            // uses the panel's DLL path when it is set. Any other case falls back to .mods.
            if (IsPointServer(main.BDSTypeID, BDSType.bds, BDSType.ez))
            {
                dllinfo = modsinfo + ".mods\\dll";
                jsinfo = modsinfo + ".mods\\js";
            }
            else if (IsPointServer(main.BDSTypeID, BDSType.bdxc))
            {
                dllinfo = modsinfo + ".bds\\bdxcore_mod";
                jsinfo = modsinfo + ".bds\\js";
            }
            else if (IsPointServer(main.BDSTypeID, BDSType.bdx))
            {
                dllinfo = modsinfo + ".bds\\bdxmod";
                jsinfo = modsinfo + ".bds\\js";
            }
            else if (IsPointServer(main.BDSTypeID, BDSType.define) && !string.IsNullOrEmpty(main.panel.GetDllFile))
            {
                // GetDllFile is appended unchanged to the base directory.
                dllinfo = modsinfo + main.panel.GetDllFile;
                jsinfo = modsinfo + ".mods\\js";
            }
            else
            {
                dllinfo = modsinfo + ".mods\\dll";
                jsinfo = modsinfo + ".mods\\js";
            }
        }
    }
}

/*
 * Works out which server variant is installed under .bds and whether its files are complete. An
 * attribute on BDSType members carries each variant's executable name, which ServerExE.GetName
 * reads by reflection. Each file-list class checks that its required files and folders exist and
 * returns false on the first one missing. ServerType.StartTest tests for the variant executables,
 * combines these checks and picks the type.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace syrotor.Cs
{
    /// <summary>
    /// Put on BDSType members to give each one's executable file name.
    /// </summary>
    public class BDSTypeValue : Attribute
    {
        string value;
        public BDSTypeValue(string value)
        {
            this.value = value;
        }
        public string EXEName => value;
    }
    public static class ServerExE
    {
        /// <summary>
        /// value must be a named member: for an undefined value GetField returns null and the next
        /// line throws. A member without BDSTypeValue gives null.
        /// </summary>
        public static string GetName(BDSType value)
        {
            string result = null;
            Type type = value.GetType();
            System.Reflection.FieldInfo fd = type.GetField(value.ToString());
            // With inherit false, only attributes declared on this field are read. The array is
            // cast to BDSTypeValue[] and its first entry is used.
            var attrs = fd.GetCustomAttributes(typeof(BDSTypeValue), false) as BDSTypeValue[];
            if (attrs.Length > 0) result = attrs[0].EXEName;
            return result;
        }
    }
    class ServerFile
    {
        static List<string> Filelist = new List<string>()
        {
            "bedrock_server.exe",
            "bedrock_server.pdb",
            "permissions.json",
            "server.properties",
            "whitelist.json",
        };
        static List<string> Folderlist = new List<string>()
        {
            "behavior_packs",
            "definitions",
            "resource_packs",
            "structures"
        };
        public static bool ServerFileExists()
        {
            try
            {
                // Each name is appended without a separator, so this path must keep its trailing
                // backslash.
                string filePath = AppDomain.CurrentDomain.BaseDirectory + ".bds\\";
                foreach (string file in Filelist)
                {
                    string path = filePath + file;
                    if (System.IO.File.Exists(path) == false)
                        return false;

                }
                foreach (string folder in Folderlist)
                {
                    string path = filePath + folder;
                    if (System.IO.Directory.Exists(path) == false)
                        return false;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return true;
        }
    }

    class BDXFile
    {
        static List<string> Filelist = new List<string>()
        {
            "RoDB.exe",
            "Chakra.dll",
            "ChakraCore.dll",
            "lightbase.dll",
            "lua.dll",
            "sqlite3.dll",
        };
        static List<string> Folderlist = new List<string>()
        {

            "bdxmod",
            "config",
            "gui",
            "langpack",
            "lua",
            "lualib",
        };
        public static bool BDXFileExists()
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory + ".bds\\";
            foreach (string file in Filelist)
            {
                string path = filePath + file;
                if (System.IO.File.Exists(path) == false) return false;

            }
            foreach (string folder in Folderlist)
            {
                string path = filePath + folder;
                if (System.IO.Directory.Exists(path) == false) return false;
            }
            return true;
        }
    }
    /// <summary>
    /// BDXC differs from BDX by BDXCORE.dll and the sdk folder. StartTest uses this check to choose
    /// between the two.
    /// </summary>
    class BDXCFile
    {
        static List<string> Filelist = new List<string>()
        {
            "RoDB.exe",
            "BDXCORE.dll",
            "chakra.dll",
        };
        static List<string> Folderlist = new List<string>()
        {
            "sdk",
        };
        public static bool BDXCFileExists()
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory + ".bds\\";
            foreach (string file in Filelist)
            {
                string path = filePath + file;
                if (System.IO.File.Exists(path) == false) return false;

            }
            foreach (string folder in Folderlist)
            {
                string path = filePath + folder;
                if (System.IO.Directory.Exists(path) == false) return false;
            }
            return true;
        }
    }
    class EZFile
    {
        static List<string> Filelist = new List<string>()
        {
            "bedrock_server_mod.exe",
            "addition_symbols.db",
            "Base.dll",
            "Chakra.dll",
            "funchook.dll",
            "sqlite3.dll",
            "yaml-cpp.dll",
        };
        static List<string> Folderlist = new List<string>()
        {

            "Include",
            "Lib",
            "Mods",
        };
        public static bool EZFileExists()
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory + ".bds\\";
            foreach (string file in Filelist)
            {
                string path = filePath + file;
                if (System.IO.File.Exists(path) == false) return false;

            }
            foreach (string folder in Folderlist)
            {
                string path = filePath + folder;
                if (System.IO.Directory.Exists(path) == false) return false;
            }
            return true;
        }
    }
    class PanelFile
    {
        static List<string> Filelist = new List<string>()
        {
            "Authorization.dll",
            "AuthorizationForm.exe",
            "DraneTra.dll",
            "DynamicDataDisplay.dll",
            "LiveCharts.dll",
            "LiveCharts.Wpf.dll",
            "Newtonsoft.Json.dll",
            "Processinspection.exe",
            "ServerProperties.exe",
            "ShowBeforeMainForm.exe",
            "ShowBeforeMainForm.exe",
            "TCPImg.dll",
            ".ModDll\\7z.dll",
            ".ModDll\\7z.exe",
            ".ModDll\\MCDllInject.exe"
        };
        static List<string> Folderlist = new List<string>()
        {
            ".bds",
            ".log",
            ".ModDll",
            ".mods",
            ".temfile",
            ".world"
        };
        /// <summary>
        /// Unlike the other checks, paths are relative to the base directory itself, and folders
        /// are checked first. The .ModDll entries include the 7z.exe that the backup classes run.
        /// </summary>
        public static bool PanelFileExists()
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string folder in Folderlist)
            {
                string path = filePath + folder;
                if (System.IO.Directory.Exists(path) == false) return false;
            }
            foreach (string file in Filelist)
            {
                string path = filePath + file;
                if (System.IO.File.Exists(path) == false) return false;

            }
            return true;
        }
    }
    public class ServerType
    {
        /// <summary>
        /// Ends with a separator so the executable name from GetName can be appended.
        /// </summary>
        static string StartFile = AppDomain.CurrentDomain.BaseDirectory + ".bds\\";

        /// <summary>
        /// Starts as bds and returns false at once if the base server files are incomplete. A bdx
        /// executable gives bdxc when the BDXC files are complete, and bdx otherwise. An ez
        /// executable then gives ez, unless a bdx type was already chosen; in that case an error is
        /// shown and type becomes Empty.
        /// </summary>
        public static bool StartTest(out BDSType type)
        {
            type = BDSType.bds;
            if (ServerFile.ServerFileExists() == false) return false;
            if (System.IO.File.Exists(StartFile + ServerExE.GetName(BDSType.bdx)))
            {
                if (BDXCFile.BDXCFileExists()) type = BDSType.bdxc;
                else type = BDSType.bdx;
            }
            if (System.IO.File.Exists(StartFile + ServerExE.GetName(BDSType.ez)))
            {
                // type is still bds here unless a bdx executable was found, so this branch detects
                // two loaders installed together.
                if (type != BDSType.bds)
                {
                    string message = "请勿重复安装插件加载器\nEZ、BDX、或纯净bds安装一项即可";
                    MessageBox.Show(message, "BDS安装错误", MessageBoxButton.OK, MessageBoxImage.Error);
                    type = BDSType.Empty;
                    return false;
                }
                type = BDSType.ez;
            }
            // Only bdx and ez still need their own file check. bdxc was already checked by
            // BDXCFileExists, and plain bds needs nothing beyond ServerFileExists. With both
            // executables present, the method has already returned false with Empty before this
            // point.
            if (type == BDSType.bdx) return BDXFile.BDXFileExists();
            else if (type == BDSType.ez) return EZFile.EZFileExists();
            //纯净的bds服务端
            else return true;
        }
    }
}

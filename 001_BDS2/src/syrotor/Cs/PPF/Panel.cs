/*
 * Loads key=value settings from .ModDll\Define.panel under the application base directory once, at
 * construction. Only the three keys already present in SetList are overwritten, and unknown keys
 * are dropped. If the file is missing, the defaults stay. The properties then read the dictionary
 * without touching the file again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using BDS控制面板2;
using BDS控制面板2.Cs;

namespace syrotor.Cs.PPF
{
    public class Panel
    {
        /// <summary>
        /// Defaults used when the file is absent or a key is not in it. Keys are matched
        /// case-sensitively and exactly as written in the file.
        /// </summary>
        private Dictionary<string, string> SetList = new Dictionary<string, string>()
        {
            {"Define", "False" },
            {"StartFile", ""},
            {"DllFile", "" }
        };

        private static string rootDirectory = AppDomain.CurrentDomain.BaseDirectory;
        private static string PanelFile = rootDirectory + @".ModDll\Define.panel";

        public Panel()
        {
            if(File.Exists(PanelFile))
            {
                string line;
                StreamReader sr = new StreamReader(PanelFile);
                while(!sr.EndOfStream)
                {
                    line = sr.ReadLine();
                    // Blank lines and lines starting with '#' are skipped as comments.
                    if (string.IsNullOrEmpty(line) || line[0] == '#') continue;
                    try
                    {
                        // Splits on every '='. A line such as "StartFile=a=b" gives three parts
                        // and is ignored. Parts are not trimmed, so "Define = True" does not match
                        // the key "Define".
                        string[] txt = line.Split('=');
                        if (txt.Length == 2)
                        {
                            string name;
                            // When a key appears more than once, the last valid line wins.
                            if (SetList.TryGetValue(txt[0], out name))
                            {
                                SetList[txt[0]] = txt[1];
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                sr.Close();
            }
        }

        public bool IsDefine
        {
            get
            {
                bool result = false;
                try
                {
                    // Accepts "true" or "false" in any letter case. Anything else, including the
                    // empty string, throws FormatException, which is swallowed here, so the result
                    // is false.
                    result = Convert.ToBoolean(SetList["Define"]);
                }
                catch (Exception) { }
                return result;
            }
        }

        public string GetStartFile
        {
            get { return SetList["StartFile"]; }
        }

        public string GetDllFile
        {
            get { return SetList["DllFile"]; }
        }
    }
}

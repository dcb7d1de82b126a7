/*
 * Keeps key/value pairs in a file, one encoded line per pair, each stored as "[key]value". Writing
 * Base64-encodes the UTF-8 bytes, appends the UTC hour as two digits, passes the result through
 * BackStage.StringToBinary and reverses the characters. Reading reverses, applies
 * BackStage.BinaryToString, drops the two hour digits and decodes. Every read or write loads the
 * whole file, and every write rewrites it sorted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Authorization;

namespace syrotor.Cs
{
    /// <summary>
    /// 我只会个加密文件了
    /// </summary>
    public class Yuuka
    {
        private string file;

        public Yuuka(string file)
        {
            this.file = file;
            // The new file's stream is closed at once, so later reads and writes can open the
            // file.
            if (File.Exists(file) == false)
                File.Create(file).Close();
        }
        public void YuukaWriter(string key, object name)
        {
            key = "[" + key + "]";
            List<string> Lines = FileRead();
            for (int i = 0; i < Lines.Count; i++)
            {
                // Matches with Contains, so the key counts anywhere in a line. The first matching
                // line is replaced by a new one and the list re-sorted.
                if (Lines[i].Contains(key))
                {
                    Lines.RemoveAt(i);
                    Lines.Add(key + name?.ToString());
                    Lines.Sort();
                    FileWrite(Lines);
                    return;
                }
            }
            Lines.Add(key + name?.ToString());
            Lines.Sort();
            FileWrite(Lines);
        }
        public string YuukaReader(string key)
        {
            key = "[" + key + "]";
            List<string> Lines = FileRead();
            for (int i = 0; i < Lines.Count; i++)
            {
                if (Lines[i].Contains(key))
                {
                    // A line holding only the key, as written for a null or empty value, yields
                    // string.Empty just like a missing key.
                    if (Lines[i].Length <= key.Length)
                        break;
                    return Lines[i].Substring(key.Length);
                }
            }
            return string.Empty;
        }
        public bool YuukaFindKey(string key, out string info)
        {
            // True only for a non-empty value, so an empty stored value reads as missing.
            return (info = YuukaReader(key)) != string.Empty;
        }
        private List<string> FileRead()//读取名单
        {
            List<string> Lines = new List<string>();
            List<string> lines = new List<string>(File.ReadAllLines(file));
            foreach (string line in lines)
            {
                string temp =BackStage.BinaryToString(YuukaReverse(line));
                temp = temp.Substring(0, temp.Length - 2);
                temp = Encoding.UTF8.GetString(Convert.FromBase64String(temp));
                Lines.Add(temp);
            }
            return Lines;
        }
        private void FileWrite(List<string> lines)//写入名单
        {
            List<string> encodedLines = new List<string>();
            foreach (string line in lines)
            {
                string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(line))+ DateTime.UtcNow.Hour.ToString().PadLeft(2,'0');
                encoded=YuukaReverse(BackStage.StringToBinary(encoded));
                encodedLines.Add(encoded);
            }
            File.WriteAllLines(file, encodedLines);
        }
        private string YuukaReverse(string info) => new string(info.ToCharArray().Reverse().ToArray());

    }    
}

/*
 * Static file helpers: one rebuilds a folder tree under a target path, and the other prunes the
 * oldest .7z backup archives in the window's world folder, keeping only the newest few by creation
 * time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BDS控制面板2.Cs
{
    class FileUser
    {

        /// <summary>
        /// 复制目录结构
        /// </summary>
        /// <param name="srcPath">源目录</param>
        /// <param name="aimPath">目标目录</param>
        public static void CopyDir(string srcPath, string aimPath)
        {
            // Only directories are recreated, recursing into each subfolder; files found in the
            // source are not copied. Exceptions are rethrown to the caller.
            try
            {
                //检查目标目录是否以目录分割字符结束如果不是则添加之
                if (aimPath[aimPath.Length - 1] != Path.DirectorySeparatorChar)
                    aimPath += Path.DirectorySeparatorChar;
                //判断目标目录是否存在如果不存在则新建之
                if (!Directory.Exists(aimPath))
                    Directory.CreateDirectory(aimPath);
                //得到源目录的文件列表，该里面是包含文件以及目录路径的一个数组
                string[] fileList = Directory.GetFileSystemEntries(srcPath);
                //遍历所有的文件和目录
                foreach (string file in fileList)
                {
                    //如果存在这个目录就递归处理该目录
                    if (Directory.Exists(file))
                        CopyDir(file, aimPath + Path.GetFileName(file));
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static void BackupWorldsDelete(MainWindow main, int SaveNum = 0)
        {
            string path = main.worldinfo;
            // Only .7z files directly in the folder are considered; subfolders are ignored.
            string[] files = Directory.GetFiles(path, "*.7z", System.IO.SearchOption.TopDirectoryOnly);
            Dictionary<string, DateTime> filepath = new Dictionary<string, DateTime>();
            for (int q = 0; q < files.Length; q++)
            {
                FileInfo file = new FileInfo(files[q]);
                filepath[files[q]] = file.CreationTime;
            }
            //排序
            filepath = filepath.OrderBy(F => F.Value).ToDictionary(F => F.Key, F => F.Value);
            //移除
            int Num = 1 + SaveNum;
            // Num counts the archives to keep, and deletion stops once Num reaches the total,
            // leaving the SaveNum + 1 newest. For example, with 5 archives and SaveNum 1, Num goes
            // 2→3→4→5, so the three oldest are deleted and two are kept.
            foreach (var entry in filepath)
            {
                if (Num >= files.Length) break;
                Num++;
                File.Delete(entry.Key);
            }
        }
    }
}

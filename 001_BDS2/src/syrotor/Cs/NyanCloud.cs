/*
 * Reads key=value text from BackStage.Get and looks up single keys in it.
 */
using Authorization;
using System;

namespace syrotor.Cs
{
    public class NyanCloud
    {
        /// <summary>
        /// Skips lines starting with # and lines that throw, such as empty ones. Splits at the
        /// first =, so a value may itself contain =. Returns the first match, or null.
        /// </summary>
        public static string TryToFindKey(string url, string key)
        {
            string[] data = BackStage.Get(url).Split('\n');//读取所有
            foreach(string line in data)
            {
                try
                {
                    if (line[0] == '#')//标记位。
                        continue;
                    string[] keys = line.Split(new[] { '=' }, 2);
                    if (keys[0] == key)
                        return keys[1];
                }
                catch
                {

                }
            }
            return null;
        }

        public static string GetUrlAllText(string url)
        {
            return BackStage.Get(url);
        }
    }
}

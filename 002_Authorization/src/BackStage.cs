/*
 * Talks to a license server and keeps a license key in a local file. Post and Get carry the HTTP
 * traffic. GetStageBack runs the activation check: it takes the first IP-enabled adapter's MAC
 * from GetMac, encrypts the key and MAC with Taowa, posts them, then decrypts the reply and parses
 * its JSON into a StageBack. StringToBinary and BinaryToString turn text into space-separated
 * base-2 byte values and back, and both Taowa and the authorization file routines use them.
 * IsOnLine judges connectivity by DNS lookups alone.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Management;
using System.Web.Script.Serialization;

namespace Authorization
{
    public class BackStage
    {
        /// <description>
        /// * 通过以&》**》var=value 形式读取字典数据进行远程post提交
        /// * dictionary: 数据
        /// * 该方法将返回远程接收到的内容
        /// </description>
        public static string Post(string url, Dictionary<string, string> dic)
        {
            string newData = "";
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            StringBuilder builder = new StringBuilder();

            // The counter puts an ampersand before every pair but the first, so a=1 and b=2 become
            // a=1&b=2; keys and values are appended exactly as given, with no URL encoding.
            int i = 0;
            foreach (KeyValuePair<string, string> item in dic)
            {
                if (i > 0)
                    builder.Append("&");

                builder.AppendFormat("{0}={1}", item.Key, item.Value);
                i++;
            }

            byte[] data = Encoding.UTF8.GetBytes(builder.ToString());
            // ContentLength is the UTF-8 byte count, not the character count, and it is set before
            // GetRequestStream opens the body.
            request.ContentLength = data.Length;

            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            // GetResponse throws WebException when the request fails or the status is not a
            // success, so errors reach the caller as exceptions rather than as an empty string.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            Stream myResponseStream = response.GetResponseStream();

            using (StreamReader streamReader = new StreamReader(myResponseStream, Encoding.UTF8))
            {
                newData = streamReader.ReadToEnd();
            }
            return newData;
        }

        /// <description>
        /// * Get请求网络数据
        /// * url： 网站地址
        /// * 该方法将返回获取到的数据数据
        /// </description>
        public static string Get(string Pweb)
        {
            WebRequest wrt = WebRequest.Create(Pweb);
            // Timeout is in milliseconds, so the request gives up after five seconds.
            wrt.Timeout = 5000;
            Stream stream = wrt.GetResponse().GetResponseStream();
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            string result = reader.ReadToEnd();
            reader.Close();
            return result;
        }

        /// <description>
        /// * 获取Mac地址
        /// * 该方法将返回Mac地址
        /// </description>
        public static string GetMac()
        {
            // 缓存物理地址
            List<string> macList = new List<string>();

            
            // Any WMI failure is swallowed, and macList keeps whatever addresses were collected
            // before it.
            try
            {
                string mac = "";
                ManagementClass nMC = new ManagementClass("Win32_NetworkAdapterConfiguration");
                ManagementObjectCollection nMOC = nMC.GetInstances();

                foreach (ManagementObject nMO in nMOC)
                {
                    // Only adapters whose IPEnabled is true contribute an address.
                    if ((bool)nMO["IPEnabled"])
                    {
                        mac = nMO["MacAddress"].ToString();
                        macList.Add(mac);
                    }
                }
                nMOC = null;
                nMC = null;
            }
            catch { }
            // If no adapter qualified, macList is empty and this indexer throws
            // ArgumentOutOfRangeException; otherwise the first address enumerated is used.
            return macList[0];
        }

        /// <description>
        /// * 从授权文件中读取Key
        /// * file：授权文件路径
        /// * key：授权文件中获取的Key
        /// </description>
        public static bool ReadAuthorizationFile(string file, out string key)
        {
            // key stays null on every false return.
            key = null;

            if (!File.Exists(file))
            {
                return false;
            }

            try
            {
                // 授权文件中的数据
                byte[] dataTmp = File.ReadAllBytes(file);

                // Reverses WriteAuthorizationFile: the file text is space-separated binary bytes,
                // BinaryToString turns them back into Base64, and that decodes to the UTF-8 key;
                // malformed content throws and yields false.
                key = Encoding.UTF8.GetString(Convert.FromBase64String(BinaryToString(Encoding.UTF8.GetString(dataTmp))));
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <description>
        /// * 写入Key到授权文件中
        /// * file：授权文件路径
        /// </description>
        public static bool WriteAuthorizationFile(string file, string key)
        {
            try
            {
                // The key is encoded as UTF-8, then Base64, then StringToBinary, and that binary
                // text is written as UTF-8 bytes; any encoding or I/O exception returns false.
                Byte[] data = Encoding.UTF8.GetBytes(StringToBinary(Convert.ToBase64String(Encoding.UTF8.GetBytes(key))));
                File.WriteAllBytes(file, data);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }



        /// <description>
        /// * 把字符串转换成二进制文件
        /// str 值
        /// </description>
        public static string StringToBinary(string str)
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(str);
            string result = null;
            // Each UTF-8 byte becomes its base-2 digits without leading zeros, separated by
            // spaces, so "AB" gives "1000001 1000010"; an empty input leaves result null, so Trim
            // throws.
            foreach (byte c in data)
                result += Convert.ToString(Convert.ToInt32(c.ToString()), 2) + " ";
            return result.Trim();
        }

        /// <description>
        /// * 把二进制的字符转换成字符串
        /// str 值
        /// </description>
        public static string BinaryToString(string str)
        {
            string[] row = str.Split(' ');
            List<byte> parseData = new List<byte>();
            foreach (string s in row)
                parseData.Add(Convert.ToByte(s, 2));
            byte[] data = parseData.ToArray();
            return System.Text.Encoding.UTF8.GetString(data);
        }

        /// <description>
        /// * 把字符串转换成二进制文件传输给服务器----废弃的方法
        /// </description>
        [System.Obsolete("该方法已废弃", true)]
        public static string ServerToBinart(string str)
        {
            // Obsolete with error set to true, so any call fails to compile; each token is padded
            // to eight digits and followed by eight zeros, so "101" becomes "0000010100000000".
            string[] row = str.Split(' ');
            string result = null;
            foreach (string s in row)
            {
                string ss = s.PadLeft(8, '0');
                result += ss + "00000000";
            }
            return result;
        }

        /// <description>
        /// * 把服务器传输过来的二进制转换成字符串----废弃的方法
        /// </description>
        [System.Obsolete("该方法已废弃", true)]
        public static string BinartToServer(string str)
        {
            // Reads ServerToBinart output in eight-character groups, drops the all-zero separators
            // and strips leading zeros, which gives back the space-separated tokens.
            string[] s = DecomposingString(str, 8);
            List<string> mm = new List<string>();
            string data = null;
            foreach (string ss in s)
            {
                if (ss == "00000000")
                {
                    continue;
                }
                mm.Add(ss.TrimStart('0'));
            }
            foreach (string m in mm)
                data += m + " ";
            return data.Trim();
        }


        /// <description>
        /// * 拆分一个字符串为自定义长度的字符串数组
        /// * str 字符串
        /// * len 长度
        /// </description>
        public static string[] DecomposingString(string str, int len)
        {
            double j = (str.Length);
            // The array length is the string length divided by len, rounded up: "abcdefghij" with
            // 4 gives 3 chunks, "abcd", "efgh" and "ij".
            string[] result = new string[int.Parse(Math.Ceiling(j / len).ToString())];
            for (int i = 0; i < result.Length; i++)
            {
                // Clamps len to the characters that remain, so the last, shorter chunk can be
                // taken.
                len = len <= str.Length ? len : str.Length;
                result[i] = str.Substring(0, len);
                str = str.Substring(len, str.Length - len);
            }
            return result;
        }

        private static string rootUrl = "http://panel.license-server.example/";
        /// <summary>
        /// Static initializers run in textual order, so rootUrl must stay declared above this line
        /// for the interpolation to see its value.
        /// </summary>
        private static string publicUrl = $"{rootUrl}controller/publickey.php";
        private static string postUrl = rootUrl;

        /// <description>
        /// * 获取一个加密的公匙
        /// </description>
        public static string GetPublicKey
        {
            get
            {
                // Each read performs a fresh GET, because the result is not cached.
                return Get(publicUrl);
            }
        }


        /// <description>
        /// * 以Json请求/data激活状态回调方法
        /// * key 密钥
        /// * mac MAC地址
        /// </description>
        private static string GetActiveState(string key, string mac)
        {
            string url = postUrl;
            // Both fields go through Taowa.Encrypt and the whole reply goes through Taowa.Decrypt,
            // so the server has to answer in the same scheme and within the minute window Decrypt
            // checks.
            string jsonData = Post(url, new Dictionary<string, string>
                {
                    {"key", Taowa.Encrypt(key)},
                    {"mac", Taowa.Encrypt(mac)}
                });

            return Taowa.Decrypt(jsonData);
        }

        /// <description>
        /// * 返回json
        /// </description>
        public static Dictionary<string, object> JsonToString(string jsonData)
        {
            JavaScriptSerializer ser = new JavaScriptSerializer();
            // The cast needs a JSON object at the top level; an array or a scalar throws
            // InvalidCastException.
            Dictionary<string, object> dat = ((Dictionary<string, object>)ser.DeserializeObject(jsonData));
            return dat;
        }

        public static StageBack GetStageBack(string key)
        {
            StageBack back = new StageBack();
            Dictionary<string, object> dat;
            object value;
            // Repeats the whole request, reading the MAC again each time, for as long as the
            // server replies with code 201; any other code ends the loop.
            while (true)
            {
                dat = BackStage.JsonToString(GetActiveState(key, GetMac()));
                // A missing key leaves value null, and Convert.ToInt32(null) is 0, so an absent
                // code counts as 0 and ends the loop.
                dat.TryGetValue("code", out value);
                back.code = Convert.ToInt32(value);
                if (back.code != 201)
                    break;
            }
            dat.TryGetValue("message", out value);
            back.message = value.ToString();
            dat.TryGetValue("authorized", out value);
            // Convert turns a missing authorized or time value into false or 0.
            back.authorized = Convert.ToBoolean(value);
            dat.TryGetValue("time", out value);
            back.time = Convert.ToInt32(value);
            return back;
        }


        /// <description>
        /// * 测试是否可以连接本站
        /// * 连接本站请用外站进行连接
        /// * 外站n+1
        /// </description>
        public static bool IsOnLine()
        {
            // Both lookups must succeed; only SocketException maps to false, and any other
            // exception reaches the caller.
            try
            {
                //连接百度超时异常
                Dns.GetHostEntry("www.baidu.com");
                Dns.GetHostEntry("www.360.cn");
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

    }
}

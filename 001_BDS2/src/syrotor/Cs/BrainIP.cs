/*
 * Two static lookups: the machine's public IPv4 address from a web service, and the server port
 * from a properties file. Both return a sentinel instead of throwing.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace syrotor.Cs
{
    public class BrainIP
    {
        /// <summary>
        /// Returns the response body as text, or null if the request or the read fails.
        /// </summary>
        public static string GetPublicIP()
        {
            string address = null;
            try
            {
                WebRequest webreq = WebRequest.Create("https://api-ipv4.ip.sb/ip");
                Stream stream = webreq.GetResponse().GetResponseStream();
                StreamReader sr = new StreamReader(stream, Encoding.Default);
                address = sr.ReadToEnd();
                sr.Close();
                stream.Close();
            }
            catch
            {
               
            }
            return address;
        }
        /// <summary>
        /// The first line containing server-port decides, so server-port=19132 gives 19132. Returns
        /// -1 if no such line exists, the file cannot be read or the value does not parse.
        /// </summary>
        public static int GetBDSPort(string serverFile)
        {
            int Port = -1;//bds内部端口号
            try
            {
                string[] BDSConfig = File.ReadAllLines(serverFile);
                foreach (string line in BDSConfig)
                {
                    if (line.Contains("server-port"))
                    {
                        string[] Datas = line.Split('=');
                        if (Datas.Length >= 2)
                        {
                            Port = Convert.ToInt32(Datas[1]);
                        }
                        break;
                    }
                }
            }
            catch
            {
                Port = -1;
            }
            return Port;
        }

    }
}

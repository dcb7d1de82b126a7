/*
 * Fetches a JSON status report for an ip and port from a public status service and turns it into a
 * string-keyed dictionary; ServerControl's player calibration calls these two in sequence.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace PelroLor
{
    public class CatApi
    {
        //获取服务器状态json
        public static string GetCatJson(string ip, int port)
        {
            WebRequest request = WebRequest.Create($"http://motdpe.dranetra.xyz/api.php?ip={ip}&port={port}");
            // A 5000 ms limit makes a stalled request end in a WebException, which the caller
            // reports as unreachable.
            request.Timeout = 5000;
            Stream stream = request.GetResponse().GetResponseStream();
            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
            string json = reader.ReadToEnd();
            reader.Close();
            return json;
        }
        //将json解析为字典
        public static Dictionary<string, object> JsonToString(string jsonData)
        {
            JavaScriptSerializer jss = new JavaScriptSerializer();
            return (Dictionary<string, object>)jss.DeserializeObject(jsonData);
        }
    }
}

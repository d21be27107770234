/*
 * Posts a JSON body synchronously and returns the whole reply, decoded as UTF-8.
 */
using System.IO;
using System.Net;
using System.Text;

namespace AppUpgradeFrm.Utils
{
    public class HttpHelper
    {
        /// <summary>
        /// 以 application/json 发送 json，返回应答内容
        /// </summary>
        public static string HttpPost(string url, string json)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json; charset=utf-8";
            byte[] data = Encoding.UTF8.GetBytes(json);
            // ContentLength is the byte count of the UTF-8 encoding, not the character count, so
            // multi-byte text such as Chinese is counted correctly.
            request.ContentLength = data.Length;
            using (Stream s = request.GetRequestStream())
                s.Write(data, 0, data.Length);
            // For a non-success status code, HttpWebRequest.GetResponse throws WebException, so
            // callers get an exception instead of the error body.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return sr.ReadToEnd();
        }
    }
}

/*
 * Small helpers shared by the POS code. Common cleans JSON text of control characters, converts
 * between UTF-8 text and Base64, and routes encryption to Security. The other classes wrap JSON
 * serialisation and blocking WebClient GET/POST calls, and define the payload and reply models for
 * the payment notification.
 */
using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace WelleNex.BLL
{
    /// <summary>
    /// POS 数据和 JSON 串的常用处理
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// 去掉 JSON 串中的控制字符（回车、换行、制表符等），使其可以直接解析或放入表单
        /// </summary>
        public static string GetValidJson(string json)
        {
            // Null and empty input are returned unchanged rather than turned into "".
            if (string.IsNullOrEmpty(json)) return json;
            StringBuilder sb = new StringBuilder(json.Length);
            foreach (char c in json)
            {
                // Keeps every character from U+0020 upward except the byte-order mark, so CR, LF,
                // TAB and the other C0 controls are dropped. For example "{\r\n\"a\":1}" becomes
                // "{\"a\":1}"; an escaped "\n" written as two characters is kept.
                if (c >= ' ' && c != '\uFEFF') sb.Append(c);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Base64 串还原为 UTF-8 文本
        /// </summary>
        public static string ConvertBase64StringToString(string base64)
        {
            // Convert.FromBase64String throws FormatException on malformed input, and the
            // exception is not caught here.
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
        /// <summary>
        /// UTF-8 文本转为 Base64 串
        /// </summary>
        public static string ConvertToBase64String(string text)
        {
            // The inverse of ConvertBase64StringToString, so a round trip through both returns the
            // original text.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }
        /// <summary>
        /// POS 密码及数据加密
        /// </summary>
        public static string PosEncrypt(string text)
        {
            // Both directions delegate to Security, so PosEncrypt and PosDecrypt are expected to
            // stay symmetric.
            return Security.Encrypt(text);
        }
        /// <summary>
        /// POS 密码及数据解密
        /// </summary>
        public static string PosDecrypt(string text)
        {
            return Security.Decrypt(text);
        }
    }

    /// <summary>
    /// 生成 System 安全串（用户ID,公司ID,...），与 SystemInfo.GetSystemAppID 同一加密
    /// </summary>
    public static class AlmeBexSecurity
    {
        /// <summary>
        /// Uses the same Security.Encrypt as Common.PosEncrypt.
        /// </summary>
        public static string Encrypt(string text)
        {
            return Security.Encrypt(text);
        }
    }

    /// <summary>
    /// 对象序列化为 JSON 串
    /// </summary>
    public static class SerializerHelper
    {
        public static string SerializeToString(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }
    }

    /// <summary>
    /// HTTP 请求
    /// </summary>
    public static class HttpService
    {
        public static string Get(string url)
        {
            using (WebClient client = new WebClient())
            {
                // Decodes the response body as UTF-8 whatever charset the server declares.
                client.Encoding = Encoding.UTF8;
                return client.DownloadString(url);
            }
        }
        /// <summary>
        /// POST JSON 串，返回应答的字节（如小程序码图片）
        /// </summary>
        public static byte[] PostMoths(string url, string json)
        {
            // Returns the raw response bytes undecoded, so binary replies such as images survive;
            // WebClient throws WebException on an error status.
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadData(url, "POST", Encoding.UTF8.GetBytes(json));
            }
        }
    }

    /// <summary>
    /// 随行付支付结果通知
    /// </summary>
    public class NotifyModel
    {
        public string ordNo { get; set; }
        public string payTime { get; set; }
        public string amt { get; set; }
        public string bizCode { get; set; }
    }

    /// <summary>
    /// 随行付支付结果通知的应答
    /// </summary>
    public class NotifyResultModel
    {
        /// <summary>
        /// The defaults mean a freshly created instance already acknowledges the notification as
        /// successful.
        /// </summary>
        public string code { get; set; } = "success";
        public string msg { get; set; } = "成功";
    }
}

/*
 * Support code for a third-party payment gateway. SxfConfig reads the endpoints and RSA keys from
 * configuration and looks up a company's merchant code in the master database. ApiRequestBean and
 * ApiRequestBeanNew carry a request envelope. RSAUtil turns a dictionary into a sorted key=value
 * string and signs or verifies it with SHA1withRSA. PackReflectionEntity feeds an object's
 * properties into that string builder, and RequestClient posts the JSON body. Json2Dictionary
 * yields nested objects as JToken values, which GetSignContent writes as compact JSON.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Security;

namespace WelleNex.BLL.SxfPay
{
    /// <summary>
    /// 随行付（天阙）接口配置：地址和密钥来自 Web.config
    /// </summary>
    public static class SxfConfig
    {
        /// <summary>
        /// Static fields are read once when the class is first used, so configuration changes take
        /// effect only after the app restarts.
        /// </summary>
        public static string PayServiceUrl = ConfigurationManager.AppSettings["SxfPayServiceUrl"];
        public static string QueryServiceUrl = ConfigurationManager.AppSettings["SxfQueryServiceUrl"];
        public static string PayAppletScanPreUrl = ConfigurationManager.AppSettings["SxfPayAppletScanPreUrl"];
        /// <summary>
        /// 天阙平台公钥（X.509 Base64），验签用
        /// </summary>
        public static string PublicKey = ConfigurationManager.AppSettings["SxfPublicKey"];
        /// <summary>
        /// 本机构私钥（PKCS#8 Base64），签名用
        /// </summary>
        public static string RsaPrivateKey = ConfigurationManager.AppSettings["SxfRsaPrivateKey"];

        /// <summary>
        /// 公司的随行付商户号（t_ShouKuanElfin.FMerchantCode）
        /// </summary>
        public static string getMechId(int business_id)
        {
            // Parameterised by company id against the master connection only.
            ArrayList list = DBHelper.Select("select FMerchantCode from t_ShouKuanElfin where FCorpID=@shopID",
                new[] { new System.Data.SqlClient.SqlParameter("@shopID", business_id) }, DBHelper.ConnMaster);
            // Returns "" when the company has no row; if several rows exist, the first one
            // returned is used.
            return list.Count > 0 ? CommonFun.ConvertToString(((Hashtable)list[0])["FMerchantCode"]) : "";
        }

        /// <summary>
        /// 支付所用小程序 appid
        /// </summary>
        public static string getMiniProgramAppId(int business_id)
        {
            // The business_id argument is not used; every company gets the same configured appid.
            return ConfigurationManager.AppSettings["SxfSubAppId"];
        }
    }

    /// <summary>
    /// Envelope without a signature, so signing this type's properties leaves sign out of the
    /// signed content.
    /// </summary>
    public class ApiRequestBean
    {
        public string orgId { get; set; }
        public string reqId { get; set; }
        public object reqData { get; set; }
        public string signType { get; set; }
        public string timestamp { get; set; }
        public string version { get; set; }
    }

    public class ApiRequestBeanNew : ApiRequestBean
    {
        /// <summary>
        /// If ApiRequestBeanNew itself is passed as T to PackReflectionEntity, a non-empty sign
        /// would be included in the content; a null or "" sign is skipped.
        /// </summary>
        public string sign { get; set; }
    }

    public class WeChatPayQueryRequest
    {
        public string WIDout_trade_no { get; set; }
        public string Amount { get; set; }
        public string Random { get; set; }
    }

    public static class RequestClient
    {
        /// <summary>
        /// POST JSON 串，返回应答文本
        /// </summary>
        public static string Post(string url, string body)
        {
            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                // WebClient throws WebException for an error HTTP status, so callers receive an
                // exception rather than the error body.
                return client.UploadString(url, "POST", body);
            }
        }
    }

    public static class LFTPayDoing
    {
        public static object Json2Dictionary(string json)
        {
            // Nested JSON objects and arrays come back as JToken values.
            return JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
        }
    }

    /// <summary>
    /// 实体按属性名排序拼成待签名串 name=value&amp;...
    /// </summary>
    public static class PackReflectionEntity<T>
    {
        public static string GetEntityToString(T entity)
        {
            // Uses typeof(T), not the runtime type, so only properties declared on T or its base
            // classes are signed.
            return RSAUtil.GetSignContent(typeof(T).GetProperties().ToDictionary(p => p.Name, p => p.GetValue(entity)));
        }
    }

    /// <summary>
    /// SHA1withRSA 签名与验签
    /// </summary>
    public static class RSAUtil
    {
        /// <summary>
        /// 按键名排序，跳过空值，对象值写成紧凑 JSON，拼成 key=value&amp;...
        /// </summary>
        public static string GetSignContent(IDictionary<string, object> data)
        {
            var parts = new List<string>();
            // Ordinal ordering compares character codes, so uppercase keys sort before lowercase
            // ones ("Z" before "a").
            foreach (var key in data.Keys.OrderBy(k => k, StringComparer.Ordinal))
            {
                object value = data[key];
                // Strings are used as is, JTokens as compact JSON, and other objects are
                // serialised, so an int 5 gives "5" and a dictionary gives {"k":1}.
                string text = value is string s ? s
                    : value is JToken t ? t.ToString(Formatting.None)
                    : value == null ? "" : JsonConvert.SerializeObject(value);
                // Empty and null values are left out entirely; for example {b:"2", a:"1", c:""}
                // gives "a=1&b=2".
                if (text != "") parts.Add(key + "=" + text);
            }
            return string.Join("&", parts);
        }

        public static string RSASign(string data, string privKey)
        {
            var signer = SignerUtilities.GetSigner("SHA1withRSA");
            // The private key must be Base64 PKCS#8; bad Base64 throws FormatException.
            signer.Init(true, PrivateKeyFactory.CreateKey(Convert.FromBase64String(privKey)));
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            return Convert.ToBase64String(signer.GenerateSignature());
        }

        public static bool Verify(string data, string sign, string pubKey)
        {
            var signer = SignerUtilities.GetSigner("SHA1withRSA");
            // The public key must be Base64 X.509 SubjectPublicKeyInfo.
            signer.Init(false, PublicKeyFactory.CreateKey(Convert.FromBase64String(pubKey)));
            byte[] bytes = Encoding.UTF8.GetBytes(data);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            // Signs and checks the same UTF-8 bytes, so the content string must match RSASign's
            // input exactly, character for character.
            return signer.VerifySignature(Convert.FromBase64String(sign));
        }
    }
}

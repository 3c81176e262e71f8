/*
 * Exchanges a mini-program login code for the user's session data by calling WeChat's
 * jscode2session endpoint and returning the parsed JSON. The query string is built by
 * WeChatData.ToUrl, so parameters appear in key order, and an empty one, such as a blank code, is
 * dropped rather than sent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace WelleNex.BLL
{
    public class WxService
    {
        public static JObject GetOpenIdByCode(string code, string appid, string secret)
        {
            var dataRequest = new BLL.WeChatData();
            dataRequest.SetValue("appid", appid);
            dataRequest.SetValue("secret", secret);
            dataRequest.SetValue("js_code", code);
            dataRequest.SetValue("grant_type", "authorization_code");

            string url = (System.Configuration.ConfigurationManager.AppSettings["WeixinApiUrl"] ?? "https://api.weixin.qq.com") + "/sns/jscode2session?" + dataRequest.ToUrl();

            string response = HttpService.Get(url);
            // JObject.Parse throws if the response is not a JSON object, and any JSON object,
            // including one that carries an error code, is returned as it is.
            var res = Newtonsoft.Json.Linq.JObject.Parse(response);
            return res;
        }
    }
}

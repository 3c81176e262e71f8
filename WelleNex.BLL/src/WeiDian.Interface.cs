/*
 * Talks to the Weidian OAuth endpoints with a fixed app key and secret. It builds the authorize
 * URL a merchant is sent to, then trades the returned code, or later a refresh token, for a token
 * response. The OAuth host comes from the WeiDianOAuthUrl app setting when it is present. Both
 * token calls post an empty JSON object with all inputs in the query string, deserialize the body
 * into WeiDianAccessTokenResp, and return null when the HTTP request fails.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Threading.Tasks;
using WelleNex.Model;

namespace WelleNex.BLL
{
    public class WeiDianService
    {
        public static string APPKEY = "YOUR_WEIDIAN_APPKEY";
        public static string Secret = "YOUR_WEIDIAN_SECRET";

        public static string REDIRECT_URI = "https://erp.shopserver.example/weidian/callback";

        public static string GenWeiDianAuthUrl()
        {
            string state = "333";
            // The redirect URI and the state are appended as they are, without URL escaping.
            string url = (System.Configuration.ConfigurationManager.AppSettings["WeiDianOAuthUrl"] ?? "https://oauth.open.weidian.com") + "/oauth2/authorize?appkey=" + APPKEY + "&redirect_uri=" + REDIRECT_URI + "&response_type=code&state=" + state + "";

            return url;
        }

        //https://oauth.open.weidian.com/oauth2/access_token?appkey=请求方appkey&secret=请求方secret&code=微店返回code&grant_type=authorization_code
        public static async Task<WeiDianAccessTokenResp> GetWeiDianAccessToken(string code)
        {
            string url = (System.Configuration.ConfigurationManager.AppSettings["WeiDianOAuthUrl"] ?? "https://oauth.open.weidian.com") + "/oauth2/access_token?appkey=" + APPKEY + "&secret=" + Secret + "&code=" + code + "&grant_type=authorization_code";
            WeiDianAccessTokenResp res = null;
            using (var httpClient = new HttpClient())
            {
                try
                {
                    // The endpoint reads its inputs from the URL, so the body is only the
                    // serialized empty object {}.
                    HttpContent httpContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { }));
                    httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    httpContent.Headers.ContentType.CharSet = "utf-8";
                    var response = await httpClient.PostAsync(url, httpContent);
                    // A non-success status throws HttpRequestException here and lands in the
                    // catch, so it is logged and returns null just like a network failure.
                    response.EnsureSuccessStatusCode();
                    var dt = await response.Content.ReadAsStringAsync();
                    // A deserialization error is not an HttpRequestException, so it propagates to
                    // the caller.
                    res = Newtonsoft.Json.JsonConvert.DeserializeObject<WeiDianAccessTokenResp>(dt);
                }
                catch (HttpRequestException ex)
                {
                    // The failure is written to the service log on the master connection as well
                    // as to the console.
                    BLL.SystemInfo.writeServiceLog("GetWeiDianAccessToken", ex.Message, "1WD", "1A", DBHelper.ConnMaster);
                    Console.WriteLine(ex.Message);
                }
            }

            // Null means the exchange failed, while any 2xx body is returned as parsed whatever it
            // contains.
            return res;
        }

        //https://oauth.open.weidian.com/oauth2/refresh_token?appkey=请求方appkey&secret=请求方secret&grant_type=refresh_token&refresh_token=access_token
        public static async Task<WeiDianAccessTokenResp> RefreshWeiDianTokenAsync(string refresh_token)
        {
            // The refresh token is appended to the query string without escaping.
            string url = (System.Configuration.ConfigurationManager.AppSettings["WeiDianOAuthUrl"] ?? "https://oauth.open.weidian.com") + "/oauth2/refresh_token?appkey=" + APPKEY + "&secret=" + Secret + "&grant_type=refresh_token&refresh_token=" + refresh_token;
            WeiDianAccessTokenResp res = null;
            using (var httpClient = new HttpClient())
            {
                try
                {
                    HttpContent httpContent = new StringContent(Newtonsoft.Json.JsonConvert.SerializeObject(new { }));
                    httpContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    httpContent.Headers.ContentType.CharSet = "utf-8";
                    var response = await httpClient.PostAsync(url, httpContent);
                    response.EnsureSuccessStatusCode();
                    var dt = await response.Content.ReadAsStringAsync();
                    res = Newtonsoft.Json.JsonConvert.DeserializeObject<WeiDianAccessTokenResp>(dt);
                }
                catch (HttpRequestException ex)
                {
                    // Unlike the code exchange, a failed refresh goes only to the console and not
                    // to the service log.
                    Console.WriteLine(ex.Message);
                }
            }

            return res;
        }
    }
}

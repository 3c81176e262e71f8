/*
 * Drives the WeChat Open Platform third-party authorization flow for the mall.
 * MallWxThirdPartyConfig holds process-wide static settings read once from app settings, along
 * with the latest component verify ticket and access token. GenAuthorUrl runs the steps in a fixed
 * order: it exchanges the stored ticket for a component access token, keeps that token in the
 * static config, requests a pre-authorization code with it, and builds the binding link a merchant
 * opens. Both API calls post JSON through Flurl and return the reply as a dictionary.
 */
using Flurl.Http;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelleNex.BLL.WxThirdParty
{
    public class MallWxThirdPartyConfig
    {

        /// <summary>
        /// This is read once when the class is first used, so a later change to the config file
        /// does not update it.
        /// </summary>
        public static string ComponentAppid = System.Configuration.ConfigurationManager.AppSettings["ComponentAppid"] ?? "YOUR_COMPONENT_APPID";
        public static string ComponentAppsecret = System.Configuration.ConfigurationManager.AppSettings["ComponentAppsecret"] ?? "YOUR_COMPONENT_APPSECRET";
        /// <summary>
        /// With the empty fallback, GenAuthorUrl sends an empty redirect_uri.
        /// </summary>
        public static string ComponentRedirectUri = System.Configuration.ConfigurationManager.AppSettings["ComponentRedirectUri"] ?? "";

        /// <summary>
        /// Every request in the process shares this value, and each GenAuthorUrl call overwrites
        /// it.
        /// </summary>
        public static string ComponentAccessToken {
            get;
            set;
        }
        /// <summary>
        /// This must hold a ticket before GenAuthorUrl runs, because the token request sends
        /// whatever is stored here.
        /// </summary>
        public static string ComponentVerifyTicket
        {
            get;
            set;
        }

     

        public static string JiaMiToken = "YOUR_ENCRYPT_TOKEN";
        public static string JieMiKey = "YOUR_DECRYPT_KEY";

    }

    public class ThirdPartyService
    {

        /// <summary>
        /// The access token goes in the query string and is also repeated in the JSON body next to
        /// component_appid.
        /// </summary>
        public static async Task<Dictionary<string, dynamic>> CreatePreauthcode(string component_appid, string component_access_token)
        {
            //POST https://api.weixin.qq.com/cgi-bin/component/api_create_preauthcode?component_access_token=XXXXX
            /*
                component_access_token	接口调用凭证，该参数为URL参数，非Body参数。使用令牌获取（effective at 2018/05/25 00:00:00）时返回的接口调用凭证
                Body参数说明
                component_appid	服务方的appid
             */
            //该api用于获取预授权码。预授权码用于公众号或小程序授权时的第三方平台方安全验证。
            var res = await ((System.Configuration.ConfigurationManager.AppSettings["WeixinApiUrl"] ?? "https://api.weixin.qq.com") + $"/cgi-bin/component/api_create_preauthcode?component_access_token={component_access_token}")
             .PostJsonAsync(new
             {
                 component_appid,
                 component_access_token,
             }).ReceiveJson<Dictionary<string, dynamic>>();

            // The raw reply is returned as is. A failing HTTP status makes Flurl throw before this
            // point, but a reply without pre_auth_code is only noticed by the caller.
            return res;
        }



            /// <summary>
            /// Posts the app ID, the secret and the verify ticket as JSON, and the reply dictionary
            /// is read for component_access_token.
            /// </summary>
            public static async Task<Dictionary<string, dynamic>> GetComponentToken(string component_appid, string component_appsecret, string component_verify_ticket)
        {
            //该API用于获取第三方平台的component_access_token
            var res = await ((System.Configuration.ConfigurationManager.AppSettings["WeixinApiUrl"] ?? "https://api.weixin.qq.com") + "/cgi-bin/component/api_component_token")
                .PostJsonAsync(new
                {
                    component_appid,
                    component_appsecret,
                    component_verify_ticket
                }).ReceiveJson<Dictionary<string, dynamic>>();

            // Nothing is checked here, so the caller gets the raw reply.
            return res;
        }




        /// <summary>
        /// Blocks on both calls with Task.Run(...).Result, so any failure reaches the caller
        /// wrapped in an AggregateException.
        /// </summary>
        public static string GenAuthorUrl(int type)
        {
            /*
             * 必填
                商家助手小程序appid为YOUR_MINIPROGRAM_APPID
                赋权url（需要编码）https://open.weixin.qq.com/wxaopen/safe/bindcomponent?action=bindcomponent&no_scan=1&component_appid=xxxx&pre_auth_code=xxxxx&redirect_uri=xxxx&auth_type=xxx&biz_appid=xxxx#wechat_redirect
                component_appid	服务商appid
                pre_auth_code	预授权码（这个参数具有时效性，需要在后台提供接口进行获取后再拼接）
                redirect_uri	回调URI
                auth_type	要授权的帐号类型: 1 则商户点击链接后，手机端仅展示公众号、2 表示仅展示小程序，3 表示公众号和小程序都展示。如果为未指定，则默认小程序和公众号都展示。第三方平台开发者可以使用本字段来控制授权的帐号类型。
                biz_appid	指定授权唯一的小程序或公众号
             */
            // 组件令牌用微信最近推送到 Mall/CallBack 的票据换取
            var token = Task.Run(() => GetComponentToken(MallWxThirdPartyConfig.ComponentAppid, MallWxThirdPartyConfig.ComponentAppsecret, MallWxThirdPartyConfig.ComponentVerifyTicket)).Result;
            // Indexing a missing key throws KeyNotFoundException, so a token reply without
            // component_access_token stops the method here.
            MallWxThirdPartyConfig.ComponentAccessToken = Convert.ToString(token["component_access_token"]);
            // Uses the token that was just stored, so the pre-auth code is requested with a
            // freshly issued token.
            var preauth = Task.Run(() => CreatePreauthcode(MallWxThirdPartyConfig.ComponentAppid, MallWxThirdPartyConfig.ComponentAccessToken)).Result;
            // Only the redirect URI is escaped; the app ID and the pre-auth code are inserted as
            // they are, and type is written as its integer value with no range check.
            var link = "https://open.weixin.qq.com/wxaopen/safe/bindcomponent?action=bindcomponent&no_scan=1&component_appid=" + MallWxThirdPartyConfig.ComponentAppid
                + "&pre_auth_code=" + Convert.ToString(preauth["pre_auth_code"]) + "&redirect_uri=" + Uri.EscapeDataString(MallWxThirdPartyConfig.ComponentRedirectUri) + "&auth_type=" + type + "#wechat_redirect";
            return link;
        }
        public static string Commit()
        {
            // Returns a constant URL without making any API call or reading any configuration.
            return "https://open.weixin.qq.com/wxaopen/safe/bindcomponent?action=bindcomponent&no_scan=1&component_appid=xxxx&pre_auth_code=xxxxx&redirect_uri=xxxx&auth_type=xxx&biz_appid=xxxx#wechat_redirect";
        }
    }
}

/*
 * Exposes the WeiDian authorization steps as endpoints. These build an authorization URL, receive
 * a callback with code and state, exchange a code for an access token and refresh a token. Each
 * endpoint passes the WeiDianService result through as Result_Model data.
 */
using System;
using System.Web.Http;
using WelleNex.Model;
using WelleNex.BLL;
using System.Threading.Tasks;


namespace WelleNex.API.Controllers
{
    public class WeiDianController:ApiController
    {
        [HttpPost, HttpGet, ActionName("GenWeiDianAuthUrl")]
        public Result_Model GenWeiDianAuthUrl()
        {
            string msg = "操作成功!";
            int status = 0;
            string resp = WeiDianService.GenWeiDianAuthUrl();
            status = 1;
            return new Result_Model(status, msg, resp);
        }

        [HttpPost, HttpGet, ActionName("Callback")]
        public Result_Model Callback(string code = "", string state = "" )
        {
            string msg = "操作成功!";
            int status = 0;
            // An empty code is treated as a refusal. The message changes and status stays 0, but
            // the call is still logged and echoed back.
            if (string.IsNullOrWhiteSpace(code))
            {
                msg = "用户拒绝授权";
            }
            // The log entry is written for both outcomes and holds the raw code and state.
            SystemInfo.writeServiceLog("WeiDianCallBack", "code=" + code + ",state=" + state, "1", "1A", DBHelper.ConnMaster);
            status = string.IsNullOrWhiteSpace(code) ? 0 : 1;
            return new Result_Model(status, msg, new { code, state });
        }

        [HttpPost, HttpGet, ActionName("GetWeiDianAccessToken")]
        public async Task<Result_Model> GetWeiDianToken()
        {
            string m_code = System.Web.HttpContext.Current.Request["code"].ConvertToString();
            string msg = "操作成功!";
            int status = 0;
            var resp = await WeiDianService.GetWeiDianAccessToken(m_code);

            status = 1;
            return new Result_Model(status, msg, resp);
        }

        [HttpPost, HttpGet, ActionName("RefreshWeiDianToken")]
        public async Task<Result_Model> RefreshWeiDianToken()
        {
            // The refresh token is read from the request's "refresh_token" parameter, and the
            // service response is returned as data.
            string m_refreshToken = System.Web.HttpContext.Current.Request["refresh_token"].ConvertToString();
            string msg = "登录异常!";
            var resp = await WeiDianService.RefreshWeiDianTokenAsync(m_refreshToken);
            int status = 0;
            return new Result_Model(status, msg, resp);
        }
    }
}

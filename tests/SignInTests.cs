/*
 * Exercises the sign-in endpoints end to end through the Api helpers. A static constructor seeds
 * one mini-program setting, two companies (one licensed until 2099, one that ended in 2020) and
 * one user in each. The tests then post forms or JSON to controller actions and check the Status,
 * Message and Data fields of the JSON that comes back. The Login helper picks a different action
 * per controller, so one test covers both the Business and the Shop login.
 */
using System;
using Newtonsoft.Json.Linq;
using WelleNex.BLL;
using Xunit;
using static WelleNex.Tests.Api;

namespace WelleNex.Tests
{
    /// <summary>Staff login, the app secret and WeiDian authorisation, through the WeChat and WeiDian stand-ins.</summary>
    public class SignInTests
    {
        static SignInTests()
        {
            Sql(@"insert into t_MiniSetting values ('wxshop1','secret1');
                insert into t_Corpration(FItemID,FParentID,FStockID,FName,FEndTime) values (601,0,6010,N'一号店','2099-01-01'),(602,0,6020,N'过期店','2020-01-01');
                insert into t_User(FItemID,FCorpID,FNumber,FName,FTelephone,FPassword) values
                    (61,601,'boss',N'老板','13800000061',@p0),(62,602,'late',N'过期','13800000062',@p0)", Security.Encrypt("123456"));
        }

        /// <summary>
        /// Shop logs in through DecryptPhoneNumber and any other controller through OnUserLogin;
        /// appid is always wxshop1, matching the seeded t_MiniSetting row.
        /// </summary>
        static JObject Login(string controller, string usercode, string password, string code) =>
            Call(controller + "/" + (controller == "Shop" ? "DecryptPhoneNumber" : "OnUserLogin"), null,
                Form("usercode", usercode, "password", password, "appid", "wxshop1", "code", code));

        [Fact]
        public void StaffLogInWithAWeChatCodeAndGetTheirToken()
        {
            foreach (var controller in new[] { "Business", "Shop" })
            {
                // The same credentials and code request are used for both controllers, so both
                // must return user 61.
                var result = Login(controller, "boss", "123456", StubCode("stub/wx/code?appid=wxshop1&user=boss-phone"));
                Assert.Equal(1, (int)result["Status"]);
                var row = result["Data"][0];
                Assert.Equal(61, (int)row["FUserID"]);
                // SystemInfo recovers the company 601, stock 6010 and host IP from the token in
                // shop_appid, matching the seeded rows.
                string token = (string)row["shop_appid"];
                Assert.Equal(601, SystemInfo.GetSystemAppID(token, SystemAppID.CorpID));
                Assert.Equal(6010, SystemInfo.GetSystemAppID(token, SystemAppID.StockID));
                Assert.Equal("127.0.0.1", SystemInfo.GetClusterHostIP(token));
            }
            // The openid is now bound to the account, so a code alone logs the same user in.
            var bound = Login("Business", "", "", StubCode("stub/wx/code?appid=wxshop1&user=boss-phone"));
            Assert.Equal(61, (int)bound["Data"][0]["FUserID"]);
        }

        [Fact]
        public void LoginIsRefusedForAWrongPasswordAnUnknownCodeAndAnExpiredLicence()
        {
            var wrong = Login("Business", "boss", "654321", StubCode("stub/wx/code?appid=wxshop1&user=boss-phone"));
            Assert.Equal(0, (int)wrong["Status"]);
            Assert.Equal("用户名或密码错误", (string)wrong["Message"]);

            string used = StubCode("stub/wx/code?appid=wxshop1&user=boss-phone");
            // The first call uses the code up; the second call with the same code is expected to
            // fail with a null Data.
            Login("Shop", "boss", "123456", used);
            var unknown = Login("Shop", "boss", "123456", used);
            Assert.Equal(0, (int)unknown["Status"]);
            Assert.Equal("code解析失败", (string)unknown["Message"]);
            Assert.Equal(JTokenType.Null, unknown["Data"].Type);

            // The credentials are correct here, so only company 602's 2020 end date can cause this
            // refusal.
            var expired = Login("Business", "late", "123456", StubCode("stub/wx/code?appid=wxshop1&user=late-phone"));
            Assert.Equal(0, (int)expired["Status"]);
            Assert.Equal("软件授权已到期，请续费", (string)expired["Message"]);
        }

        [Fact]
        public void TheAppSecretIsFetchedForAnAppId()
        {
            // This action takes a JSON body rather than a form and returns the FAppSecret seeded
            // for wxshop1.
            var result = Call("Shop/OnLogin", null, body: "{\"code\":\"c\",\"appid\":\"wxshop1\"}");
            Assert.Equal("获取成功", (string)result["Message"]);
            Assert.Equal("secret1", (string)result["Data"][0]["FAppSecret"]);
        }

        [Fact]
        public void AWeiDianShopIsAuthorisedAndItsTokenFetched()
        {
            var url = Call("WeiDian/GenWeiDianAuthUrl", null);
            Assert.Equal(1, (int)url["Status"]);
            Assert.Contains("/oauth2/authorize?appkey=", (string)url["Data"]);
            // The URL must end with state 333, which the callback below echoes back.
            Assert.EndsWith("&response_type=code&state=333", (string)url["Data"]);

            string code = StubCode("stub/weidian/code?shop=shop-wd1");
            var callback = Call("WeiDian/Callback?code=" + code + "&state=333", null);
            Assert.Equal(code, (string)callback["Data"]["code"]);
            // Each callback writes one t_WebServiceLog row whose result joins the code and state
            // as code=...,state=333.
            Assert.Equal(1L, Convert.ToInt64(Scalar("select count(*) from t_WebServiceLog where FSendStr = 'WeiDianCallBack' and FResultStr = @p0", "code=" + code + ",state=333")));
            // With no code at all, the callback answers with the refusal message instead of
            // echoing data.
            Assert.Equal("用户拒绝授权", (string)Call("WeiDian/Callback", null)["Message"]);

            var token = Call("WeiDian/GetWeiDianAccessToken", null, Form("code", code));
            Assert.Equal(0, (int)token["Data"]["status"]["status_code"]);
            Assert.Equal("shop-wd1", (string)token["Data"]["result"]["shop_name"]);
            string accessToken = (string)token["Data"]["result"]["access_token"];
            Assert.False(string.IsNullOrEmpty(accessToken));

            // The shop's refresh token gives it a new access token.
            var refresh = Call("WeiDian/RefreshWeiDianToken", null, Form("refresh_token", (string)token["Data"]["result"]["refresh_token"]))["Data"];
            Assert.Equal(0, (int)refresh["status"]["status_code"]);
            Assert.Equal("shop-wd1", (string)refresh["result"]["shop_name"]);
            // The refreshed token must differ from the first one yet still belong to the same
            // shop.
            Assert.NotEqual(accessToken, (string)refresh["result"]["access_token"]);
        }
    }
}

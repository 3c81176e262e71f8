using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using WelleNex.BLL;
using WelleNex.Model;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace WelleNex.Tests
{
    /// <summary>Calls the started program over HTTP, as its users do (WELLENEX_URL, from run.sh test).</summary>
    public static class Api
    {
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("WELLENEX_URL") ?? "http://127.0.0.1:8080/";
        public static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromSeconds(120) };

        /// <summary>The SQL Server stand-in the program uses.</summary>
        public const string Db = "Data Source=127.0.0.1,14330;Initial Catalog=KingCloudShop;User ID=sa;Password=WelleNex;Encrypt=false";

        /// <summary>A shop_appid as the login job makes it, for a corp on this machine's cluster.</summary>
        public static string ShopToken(int corpId, int userId, int parentId = 0, long stockId = 0) =>
            SystemInfo.SetSystemAppID(new SystemAppModel { FUserID = userId, FCorpID = corpId, FParentID = parentId, FHostIP = "127.0.0.1", FDbSplit = "", FStockID = stockId });

        public static void Sql(string sql)
        {
            using (var conn = new SqlConnection(Db))
            {
                conn.Open();
                new SqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql)
        {
            using (var conn = new SqlConnection(Db))
            {
                conn.Open();
                return new SqlCommand(sql, conn).ExecuteScalar();
            }
        }

        /// <summary>Calls a route with the shop_appid header and form fields; the JSON envelope it answers.</summary>
        public static JObject Call(string route, string token, Dictionary<string, string> form = null, string body = null)
        {
            var request = new HttpRequestMessage(form == null && body == null ? HttpMethod.Get : HttpMethod.Post, route);
            if (token != null) request.Headers.Add("shop_appid", token);
            if (body != null) request.Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");
            else if (form != null) request.Content = new FormUrlEncodedContent(form);
            var response = Client.SendAsync(request).Result;
            string text = response.Content.ReadAsStringAsync().Result;
            if (!response.IsSuccessStatusCode) throw new Exception(route + ": " + (int)response.StatusCode + " " + text);
            return JObject.Parse(text);
        }

        /// <summary>The service stand-in: a code as wx.login or a WeiDian authorisation gives it.</summary>
        public static string StubCode(string path) =>
            (string)JObject.Parse(Client.GetStringAsync("http://127.0.0.1:8091/" + path).Result)["code"];

        public static Dictionary<string, string> Form(params string[] pairs)
        {
            var form = new Dictionary<string, string>();
            for (int i = 0; i + 1 < pairs.Length; i += 2) form[pairs[i]] = pairs[i + 1];
            return form;
        }
    }
}

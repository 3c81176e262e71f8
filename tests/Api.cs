using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Http;
using Newtonsoft.Json.Linq;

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

        /// <summary>Runs SQL with its values as parameters @p0, @p1, ...</summary>
        public static void Sql(string sql, params object[] values)
        {
            using (var conn = new SqlConnection(Db))
            {
                conn.Open();
                Command(sql, conn, values).ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (var conn = new SqlConnection(Db))
            {
                conn.Open();
                return Command(sql, conn, values).ExecuteScalar();
            }
        }

        static SqlCommand Command(string sql, SqlConnection conn, object[] values)
        {
            var command = new SqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
            return command;
        }

        /// <summary>A staff member's shop_appid from a login job (MiniManage or Business/OnUserLogin), signed in through wx.login on the stand-in.</summary>
        public static string StaffLogin(string appid, string usercode, string password, string controller = "MiniManage") =>
            (string)Call(controller + "/OnUserLogin", null, Form("usercode", usercode, "password", password, "appid", appid,
                "code", StubCode("stub/wx/code?appid=" + appid + "&user=" + usercode)))["Data"][0]["shop_appid"];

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

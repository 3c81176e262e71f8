using System;
using System.Net.Http;

namespace WelleNex.Tests
{
    /// <summary>Calls the started program over HTTP, as its users do (WELLENEX_URL, from run.sh test).</summary>
    public static class Api
    {
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("WELLENEX_URL") ?? "http://127.0.0.1:8080/";
        public static readonly HttpClient Client = new HttpClient { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromSeconds(120) };
    }
}

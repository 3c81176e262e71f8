// Stand-in for WeChat's and WeiDian's sign-in services (part of the service stand-in, Program.cs).
// A code comes from /stub/wx/code (what wx.login gives the mini-program on a phone) or
// /stub/weidian/code (a shop owner authorising on WeiDian's page); ids and tokens are derived from
// what was signed in, and an unknown code answers the service's error form.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json.Linq;

namespace ServicesStandIn
{
    /// <summary>
    /// Answers like WeChat's sign-in and token services but checks less: any non-empty secret
    /// passes, tokens never expire here although 7200 seconds are reported, and a code stays good
    /// until it is used, where WeChat's sign-in codes lapse after five minutes.
    /// </summary>
    static class WeChat
    {
        static readonly ConcurrentDictionary<string, (string appid, string user, bool unionid)> codes = new ConcurrentDictionary<string, (string, string, bool)>();
        static readonly ConcurrentDictionary<string, (string appid, string phone)> phoneCodes = new ConcurrentDictionary<string, (string, string)>();
        static readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

        static Response Error(int code, string msg) => Response.Json(new { errcode = code, errmsg = msg });

        public static Response Handle(Request r)
        {
            JObject body = r.Method == "POST" && r.Body.Length > 0 && r.Text.TrimStart().StartsWith("{") ? JObject.Parse(r.Text) : new JObject();
            switch (r.Path)
            {
                case "/stub/wx/code":
                {
                    string code = Program.NewId("wxc");
                    // unionid=0: a mini-program bound to no open platform account, whose sign-in gives no unionid
                    codes[code] = (r["appid"], r["user"], r["unionid"] != "0");
                    return Response.Json(new { code });
                }
                case "/stub/wx/phonecode":
                {
                    string code = Program.NewId("wxp");
                    phoneCodes[code] = (r["appid"], r["phone"]);
                    return Response.Json(new { code });
                }
                case "/sns/jscode2session":
                {
                    if (string.IsNullOrEmpty(r["secret"])) return Error(40125, "invalid appsecret");
                    string code = r["js_code"] ?? "";
                    if (!codes.TryRemove(code, out var who) || who.appid != r["appid"]) return Error(40029, "invalid code");
                    return Response.Json(new { openid = Program.Id("o", who.appid + "|" + who.user), session_key = Program.Id("", code), unionid = who.unionid ? Program.Id("u", who.user) : null });
                }
                case "/cgi-bin/token":
                {
                    if (string.IsNullOrEmpty(r["appid"]) || string.IsNullOrEmpty(r["secret"])) return Error(40013, "invalid appid");
                    string token = Program.NewId("AT");
                    tokens[token] = r["appid"];
                    return Response.Json(new { access_token = token, expires_in = 7200 });
                }
                case "/wxa/business/getuserphonenumber":
                {
                    if (!tokens.TryGetValue(r["access_token"] ?? "", out var appid)) return Error(40001, "invalid credential, access_token is invalid or not latest");
                    if (!phoneCodes.TryRemove((string)body["code"] ?? "", out var who) || who.appid != appid) return Error(40029, "invalid code");
                    // countryCode is always 86 here, whatever number was registered.
                    return Response.Json(new { errcode = 0, errmsg = "ok", phone_info = new { phoneNumber = who.phone, purePhoneNumber = who.phone, countryCode = "86" } });
                }
                case "/wxa/getwxacodeunlimit":
                {
                    if (!tokens.ContainsKey(r["access_token"] ?? "")) return Error(40001, "invalid credential, access_token is invalid or not latest");
                    // WeChat answers with a scannable mini-program code image; this stub gives a
                    // small 21-pixel image that only stays the same for the same scene and page.
                    return new Response { ContentType = "image/png", Body = Png.Make((string)body["scene"] + "|" + (string)body["page"]) };
                }
                case "/cgi-bin/component/api_component_token":
                {
                    // WeChat also requires component_appsecret for this call; this stub never
                    // reads it.
                    if (string.IsNullOrEmpty((string)body["component_appid"]) || string.IsNullOrEmpty((string)body["component_verify_ticket"])) return Error(61004, "access clientip is not registered or ticket is empty");
                    string token = Program.NewId("CT");
                    tokens[token] = (string)body["component_appid"];
                    return Response.Json(new { component_access_token = token, expires_in = 7200 });
                }
                case "/cgi-bin/component/api_create_preauthcode":
                {
                    if (!tokens.ContainsKey(r["component_access_token"] ?? "")) return Error(40001, "invalid credential, access_token is invalid or not latest");
                    return Response.Json(new { pre_auth_code = Program.NewId("preauthcode@@@"), expires_in = 1800 });
                }
            }
            return null;
        }
    }

    /// <summary>A small grey PNG whose pixels come from the text it stands for (the mini-program code).</summary>
    static class Png
    {
        public static byte[] Make(string text)
        {
            const int size = 21;
            var seed = Encoding.UTF8.GetBytes(Program.Id("", text));
            var raw = new MemoryStream();
            for (int y = 0; y < size; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < size; x++) raw.WriteByte((seed[(x * 7 + y * 13) % seed.Length] & 1) == 0 ? (byte)0 : (byte)255);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var ihdr = new byte[13];
            ihdr[3] = size; ihdr[7] = size; ihdr[8] = 8;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", Zlib(raw.ToArray()));
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] Zlib(byte[] data)
        {
            var ms = new MemoryStream();
            ms.WriteByte(0x78); ms.WriteByte(0x9C);
            using (var z = new DeflateStream(ms, CompressionLevel.Optimal, true)) z.Write(data, 0, data.Length);
            uint a = 1, b = 0;
            foreach (byte d in data) { a = (a + d) % 65521; b = (b + a) % 65521; }
            Big(ms, (b << 16) | a);
            return ms.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            Big(s, (uint)data.Length);
            var td = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(td, 0);
            data.CopyTo(td, 4);
            s.Write(td, 0, td.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte x in td)
            {
                crc ^= x;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            Big(s, ~crc);
        }

        static void Big(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v);
        }
    }

    static class WeiDian
    {
        static readonly ConcurrentDictionary<string, string> codes = new ConcurrentDictionary<string, string>();
        static readonly ConcurrentDictionary<string, string> refreshTokens = new ConcurrentDictionary<string, string>();

        static Response Status(int code, string reason) => Response.Json(new { result = (object)null, status = new { status_code = code, status_reason = reason } });

        static Response Token(string shop)
        {
            string refresh = Program.NewId("r");
            refreshTokens[refresh] = shop;
            return Response.Json(new
            {
                result = new
                {
                    access_token = Program.NewId("wd"), expire_in = 90000, refresh_token = refresh,
                    refreshExpireTime = DateTime.Now.AddDays(30).ToString("yyyy-MM-dd HH:mm:ss"),
                    openid = Program.Id("", shop), shop_name = shop, scope = 1, shop_logo = "",
                },
                status = new { status_code = 0, status_reason = "success" },
            });
        }

        public static Response Handle(Request r)
        {
            switch (r.Path)
            {
                case "/stub/weidian/code":
                {
                    string code = Program.NewId("c");
                    codes[code] = r["shop"];
                    return Response.Json(new { code });
                }
                case "/oauth2/access_token":
                    if (string.IsNullOrEmpty(r["appkey"]) || string.IsNullOrEmpty(r["secret"])) return Status(10001, "appkey or secret is empty");
                    if (r["grant_type"] != "authorization_code") return Status(10002, "grant_type must be authorization_code");
                    return codes.TryRemove(r["code"] ?? "", out var shop) ? Token(shop) : Status(10003, "invalid code");
                case "/oauth2/refresh_token":
                    if (string.IsNullOrEmpty(r["appkey"]) || string.IsNullOrEmpty(r["secret"])) return Status(10001, "appkey or secret is empty");
                    return refreshTokens.TryRemove(r["refresh_token"] ?? "", out var owner) ? Token(owner) : Status(10004, "invalid refresh_token");
            }
            return null;
        }
    }
}

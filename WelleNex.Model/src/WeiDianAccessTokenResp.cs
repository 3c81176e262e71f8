/*
 * Response shape for an access-token call: a result holding the access and refresh tokens, their
 * expiries, an id, shop name and logo and a scope, plus a separate status with a numeric code and
 * a reason.
 */
namespace WelleNex.Model
{
    public class WeiDianAccessTokenResp
    {
        public Result result { get; set; }
        public Status status { get; set; }
        /// <summary>
        /// result
        /// </summary>
        public class Result
        {
            public string access_token { get; set; }
            /// <summary>
            /// The access expiry is an int while the refresh expiry is a string, so the two arrive
            /// in different forms.
            /// </summary>
            public int expire_in { get; set; }
            public string refresh_token { get; set; }
            public string refreshExpireTime { get; set; }
            public string openid { get; set; }
            public string shop_name { get; set; }
            public int scope { get; set; }
            public string shop_logo { get; set; }
        }

        /// <summary>
        /// status
        /// </summary>
        public class Status
        {
            public int status_code { get; set; }
            public string status_reason { get; set; }
        }
    }
}

/*
 * Defines two request shapes. One carries encryptedData with its iv. The other carries a code, a
 * mobile number and optional password, nickname and avatar. Both share sessionAuthId, appid,
 * invitecode and shareCode. The initializers make omitted optional fields read as 0 or an empty
 * string rather than null.
 */
using System.ComponentModel.DataAnnotations;

namespace WelleNex.Model
{
    // 创建微信会员信息
    public class FMDecryptPhoneNumber
    {
        public string encryptedData { get; set; }

        public string iv { get; set; }

        public string sessionAuthId { get; set; }

        /// <summary>
        /// appid is the only required field in this class, so a null, empty or whitespace value
        /// fails validation with this message.
        /// </summary>
        [Required(ErrorMessage = "请提交合法数据")]
        public string appid { get; set; }

        public int invitecode { get; set; } = 0;

        public string shareCode { get; set; } = "";
    }

    public class FMWxAccountCreate
    {
        public string code { get; set; }

        public string mobile { get; set; }

        public string sessionAuthId { get; set; }

        public int platform { get; set; }

        public string appid { get; set; }

        public string password { get; set; } = "";

        public string nickname { get; set; } = "";

        public string avatar { get; set; } = "";

        public int invitecode { get; set; } = 0;

        public string shareCode { get; set; } = "";
    }
}

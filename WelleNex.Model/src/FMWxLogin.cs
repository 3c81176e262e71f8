/*
 * Both code and appid are required; a null, empty or whitespace value fails validation.
 */
using System.ComponentModel.DataAnnotations;

namespace WelleNex.Model
{
    public class FMWxLogin
    {
        [Required(ErrorMessage = "请提交合法数据")]
        public string code { get; set; }

        [Required(ErrorMessage = "请提交合法数据")]
        public string appid { get; set; }
    }
}

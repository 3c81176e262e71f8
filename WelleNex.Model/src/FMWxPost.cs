/*
 * Carries one required code; a null, empty or whitespace value fails validation.
 */
using System.ComponentModel.DataAnnotations;

namespace WelleNex.Model
{
    public class FMWxPost
    {
        [Required(ErrorMessage = "请提交合法数据")]
        public string code { get; set; }
    }
}

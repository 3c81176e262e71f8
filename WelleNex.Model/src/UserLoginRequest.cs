/*
 * Request with one required DataInfo string; a missing or empty value fails validation.
 */
using System.ComponentModel.DataAnnotations;

namespace WelleNex.Model
{
    public class UserLoginRequest
    {
        [Required(ErrorMessage = "请填写参数集")]
        [System.ComponentModel.DisplayName("参数集")]
        public string DataInfo { get; set; }

    }
}

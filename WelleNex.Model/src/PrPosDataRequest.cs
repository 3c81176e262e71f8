/*
 * Request with two required strings, UserId and DataInfo. A null, empty or whitespace value fails
 * validation with the message given.
 */
using System.ComponentModel.DataAnnotations;

namespace WelleNex.Model
{
    public class PrPosDataRequest
    {
        [Required(ErrorMessage = "请填写用户id")]
        [System.ComponentModel.DisplayName("用户id")]
        public string UserId { get; set; }


        [Required(ErrorMessage = "请填写参数集")]
        [System.ComponentModel.DisplayName("参数集")]
        public string DataInfo { get; set; }

    }
}

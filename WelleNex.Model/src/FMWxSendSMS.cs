using System.ComponentModel.DataAnnotations;

namespace WelleNex.Model
{
    /// <summary>
    /// None of the fields is required, so callers must check that mobile and method are not empty.
    /// </summary>
    public class FMWxSendSMS
    {
        /// <summary>
        /// 代码
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// 手机号
        /// </summary>
        public string mobile { get; set; }

        /// <summary>
        /// 方法
        /// </summary>
        public string method { get; set; }
    }
}

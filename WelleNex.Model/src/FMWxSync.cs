/*
 * Mirrors client profile fields as plain properties. gender is an int. No defaults are set, so any
 * string that is not sent stays null.
 */
using System.ComponentModel.DataAnnotations;

namespace WelleNex.Model
{
    // 同步客户端信息
    public class FMWxSync
    {
        public string avatarUrl { get; set; }

        public string city { get; set; }

        public string country { get; set; }

        public int gender { get; set; }

        public string language { get; set; }

        public string nickName { get; set; }

        public string province { get; set; }
    }
}

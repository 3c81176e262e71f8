/*
 * Lenient conversions that never throw: every converter passes through ConvertTo, which maps null,
 * DBNull and any conversion exception to a fixed empty value. The derived helpers (date string,
 * boolean text, int/bool mapping) are built on top of those converters, so they inherit the same
 * fallbacks. There are also a JObject field reader and a Unix time-stamp helper.
 */
using System;
using Newtonsoft.Json.Linq;

namespace WelleNex.BLL
{
    /// <summary>
    /// 常用转换函数：NULL、DBNull 和无法转换的值返回空值（""、0、false）
    /// </summary>
    public static class CommonFun
    {
        /// <summary>
        /// 报表每页行数
        /// </summary>
        public static int mRptPageSize = 20;

        /// <summary>
        /// NULL、DBNull 和转换失败返回 empty
        /// </summary>
        private static T ConvertTo<T>(object obj, Func<object, T> convert, T empty)
        {
            // Catches every exception from convert, so a FormatException, InvalidCastException or
            // OverflowException all yield the empty value; for example ConvertToInt("abc") and
            // ConvertToInt(3e10) both give 0.
            try
            {
                // Database reads hand over DBNull.Value rather than null, which is why both are
                // checked.
                if (obj == null || obj == DBNull.Value) return empty;
                return convert(obj);
            }
            catch (Exception)
            {
                return empty;
            }
        }
        /// <summary>
        ///  转换为字符串，NULL转换为""
        /// </summary>
        public static string ConvertToString(this object obj) => ConvertTo(obj, Convert.ToString, "");
        /// <summary>
        /// 转换为整型，NULL转换为0（四舍五入）
        /// </summary>
        public static int ConvertToInt(this object obj) => ConvertTo(obj, Convert.ToInt32, 0);
        /// <summary>
        /// 转换为长整型，NULL转换为0
        /// </summary>
        public static long ConvertToBigInt(object obj) => ConvertTo(obj, Convert.ToInt64, 0L);
        /// <summary>
        /// 转换为decimal，NULL转换为0
        /// </summary>
        public static decimal ConvertToDecimal(object obj) => ConvertTo(obj, Convert.ToDecimal, 0m);
        /// <summary>
        /// 转换为double，NULL转换为0
        /// </summary>
        public static double ConvertToDouble(object obj) => ConvertTo(obj, Convert.ToDouble, 0d);
        /// <summary>
        /// 转换为日期时间，NULL和无效值转换为DateTime.MinValue
        /// </summary>
        public static DateTime ConvertToDateTime(object obj) => ConvertTo(obj, Convert.ToDateTime, DateTime.MinValue);
        /// <summary>
        /// 转换为日期串 yyyy-MM-dd，NULL和无效值转换为""
        /// </summary>
        public static string ConvertToDate(object obj)
        {
            // Invalid dates fall back to DateTime.MinValue, which the next line uses to produce
            // "".
            DateTime date = ConvertToDateTime(obj);
            // A real stored value equal to DateTime.MinValue is indistinguishable from a missing
            // one and also yields "".
            return date == DateTime.MinValue ? "" : date.ToString("yyyy-MM-dd");
        }
        /// <summary>
        /// 转换为布尔值（true/"true"/非0数值为真）
        /// </summary>
        public static bool ConvertToBoolean(object obj) => ConvertTo(obj, Convert.ToBoolean, false);
        /// <summary>
        /// 转换为 "true"/"false"
        /// </summary>
        public static string ConvertToBooleanStr(object obj)
        {
            // Convert.ToBoolean accepts only "true"/"false" strings, case-insensitive; a string
            // such as "1" throws and so yields false, while the number 1 yields true.
            return ConvertToBoolean(obj) ? "true" : "false";
        }
        /// <summary>
        /// 整型转换为布尔值：非0为真
        /// </summary>
        public static bool ConvertIntToBoolean(object obj)
        {
            // Goes through Convert.ToInt32, which rounds doubles with ties to even: 0.4 gives 0
            // and so false, 1.5 gives 2 and so true, and 0.5 gives 0 and so false.
            return ConvertToInt(obj) != 0;
        }
        /// <summary>
        /// 布尔值转换为整型：真为1
        /// </summary>
        public static int ConvertBooleanToInt(object obj)
        {
            return ConvertToBoolean(obj) ? 1 : 0;
        }
        /// <summary>
        /// 取JObject的字段值，没有时返回""
        /// </summary>
        public static string GetJObjectValue(JObject obj, string key)
        {
            if (obj == null) return "";
            return ConvertToString(obj[key]);
        }
        /// <summary>
        /// 见 Common.GetValidJson
        /// </summary>
        public static string GetValidJson(string json)
        {
            return Common.GetValidJson(json);
        }
        /// <summary>
        /// 当前时间戳（秒）
        /// </summary>
        public static string GetTimeStamp()
        {
            // Whole seconds since the Unix epoch in UTC; the cast to long truncates the fraction,
            // so 1.9 seconds past a boundary still counts as 1.
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
        }
    }
}

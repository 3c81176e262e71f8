/*
 * Holds one member's card data as plain settable properties; GetMemberData fills a list of them by
 * a JSON round trip from database rows, so property names must match the result column names.
 */
namespace WelleNex.BLL
{
    public class MemberDataResponse
    {
        public long MemberId { get; set; }
        /// <summary>
        ///     账套编码
        /// </summary>
        public string CorpName { get; set; }

        /// <summary>
        ///     会员等级
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        ///     会员名
        /// </summary>
        public string NiName { get; set; }

        /// <summary>
        ///     会员卡号
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        ///     积分
        /// </summary>
        public int Ponit { get; set; }

        /// <summary>
        ///     余额
        /// </summary>
        public decimal Amount { get; set; }
        
        
        
        /// <summary>
        /// Properties with no matching key in a row are left at their defaults, 0 or null, after
        /// deserialization.
        /// </summary>
        public int cardNumber { get; set; }
        public int couponNumber { get; set; }
        public int FSex { get; set; }
        public string FBirthday { get; set; }
        public int FTypeID { get; set; }
        public decimal FDiscount { get; set; }
        public string FEmail { get; set; }
        public string FAddress { get; set; }
        public string FEndTime { get; set; }
        public string FPhone { get; set; }
    }
}

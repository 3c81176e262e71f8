namespace WelleNex.Model
{
    /// <summary>
    /// Province, city and area IDs are strings, kept alongside the combined FPrCityArea text.
    /// </summary>
    public class t_MemberWeixinInfo
    {
        /// <summary>
        /// 内码
        /// </summary>
        public long FEntryID { get; set; }

        /// <summary>
        /// 微信用户ID
        /// </summary>
        public long? FWeixinID { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string FPhone { get; set; }

        /// <summary>
        /// 省市
        /// </summary>
        public string FPrCityArea { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string FAddress { get; set; }

        /// <summary>
        /// 邮编
        /// </summary>
        public string FZipcode { get; set; }

        /// <summary>
        /// 收货人
        /// </summary>
        public string FConsignee { get; set; }

        public string FPrvID { get; set; }

        public string FCityID { get; set; }

        public string FAreaID { get; set; }
    }
}

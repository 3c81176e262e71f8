namespace WelleNex.Model
{
    /// <summary>
    /// FDefault is a string flag rather than a bool.
    /// </summary>
    public class t_WxUserAddress
    {
        /// <summary>
        /// 内码
        /// </summary>
        public long FItemID { get; set; }

        /// <summary>
        /// 微信用户ID
        /// </summary>
        public long? FWeixinID { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string FPhone { get; set; }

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

        /// <summary>
        /// 省市
        /// </summary>
        public string FPrCityArea { get; set; }

        public string FPrvID { get; set; }

        public string FCityID { get; set; }

        public string FAreaID { get; set; }

        /// <summary>
        /// 默认地址
        /// </summary>
        public string FDefault { get; set; }
    }
}

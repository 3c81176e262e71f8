namespace WelleNex.Model
{
    /// <summary>
    /// Dates are strings; FBillType 0 means all, and FPayType 0 means unpaid.
    /// </summary>
    public class T_OrderList
    {
        /// <summary>
        /// 订单状态
        /// </summary>
        public int StateID { get; set; }
        /// <summary>
        /// 开始日期
        /// </summary>
        public string BgDate { get; set; }
        /// <summary>
        /// 结束日期
        /// </summary>
        public string EnDate { get; set; }
        /// <summary>
        /// 商品ID
        /// </summary>
        public int GoodsID { get; set; }
        /// <summary>
        /// 0：所有 1：直接下单 2：活动下单
        /// </summary>
        public int FBillType { get; set; }
        /// <summary>
        /// 支付类型 0：未支付 1:已支付
        /// </summary>
        public int FPayType { get; set; }
        /// <summary>
        /// PageInde
        /// </summary>
        public int PageIndex { get; set; }
    }
}

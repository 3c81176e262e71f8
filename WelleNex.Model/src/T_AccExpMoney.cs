namespace WelleNex.Model
{
    /// <summary>
    /// FQty is an int while Weight and Bulk are decimal.
    /// </summary>
    public class T_AccExpMoney
    {
        /// <summary>
        /// 门店ID
        /// </summary>
        public string FCmpID { get; set; }

        /// <summary>
        /// App码
        /// </summary>
        public string Pid { get; set; }

        /// <summary>
        /// 客户端码
        /// </summary>
        public string Cid { get; set; }

        /// <summary>
        /// 交易流水号
        /// </summary>
        public string ArID { get; set; }

        /// <summary>
        /// 重量
        /// </summary>
        public decimal Weight { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public int FQty { get; set; }

        /// <summary>
        /// 开锁标示
        /// </summary>
        public int ImportFlag { get; set; }

        /// <summary>
        /// 体积
        /// </summary>
        public decimal Bulk { get; set; }
    }
}

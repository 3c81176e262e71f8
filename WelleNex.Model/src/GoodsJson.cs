using System.Collections.Generic;

namespace WelleNex.Model
{
    /// <summary>
    /// Every field is a string, including prices and quantities, so callers must parse them;
    /// numeric fields default to "0", text fields to "".
    /// </summary>
    public class GoodsJson
    {
        /// <summary>
        /// 图片连接
        /// </summary>
        public string href { get; set; } = "";

        /// <summary>
        /// 图片连接
        /// </summary>
        public string img { get; set; } = "";

        /// <summary>
        /// 商品名称
        /// </summary>
        public string title { get; set; } = "";

        /// <summary>
        /// 商品价格
        /// </summary>
        public string price { get; set; } = "0";

        /// <summary>
        /// 商品价格
        /// </summary>
        public string orgprice { get; set; } = "0";

        /// <summary>
        /// 商品ID
        /// </summary>
        public string id { get; set; } = "0";

        /// <summary>
        /// 商品数量
        /// </summary>
        public string qty { get; set; } = "0";

        /// <summary>
        /// 商品行ID
        /// </summary>
        public string entryid { get; set; } = "0";

        /// <summary>
        /// 商品货号
        /// </summary>
        public string number { get; set; } = "";

        /// <summary>
        /// 支付类型
        /// </summary>
        public string paytype { get; set; } = "0";

        /// <summary>
        /// 支付ID
        /// </summary>
        public string payid { get; set; } = "0";

        /// <summary>
        /// 支付名称
        /// </summary>
        public string payname { get; set; } = "0";

        /// <summary>
        /// 支付连接
        /// </summary>
        public string url { get; set; } = "0";

        /// <summary>
        /// 份数
        /// </summary>
        public string piece { get; set; } = "0";

        /// <summary>
        /// 商品金额合计
        /// </summary>
        public string total { get; set; } = "0";

        /// <summary>
        /// 订单状态ID
        /// </summary>
        public string StateId { get; set; } = "";

        /// <summary>
        /// 订单状态
        /// </summary>
        public string StateName { get; set; } = "";

        /// <summary>
        /// 商品单位
        /// </summary>
        public string UnitName { get; set; } = "";

        /// <summary>
        /// 行编号
        /// </summary>
        public string rowId { get; set; }

        /// <summary>
        /// 扫码数量
        /// </summary>
        public string RowCount { get; set; } = "0";

        /// <summary>
        /// 扫码明细
        /// </summary>
        public List<GoodsJson> data { get; set; }
    }
}

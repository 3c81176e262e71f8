namespace WelleNex.Model
{
    /// <summary>
    /// Outlet record; nullable ints and longs let unset columns read as null rather than zero.
    /// </summary>
    public class StockModel
    {
        /// <summary>
        /// 内码
        /// </summary>
        public long FItemID { get; set; }
        /// <summary>
        /// 所属公司
        /// </summary>
        public int? FCorpID { get; set; }
        /// <summary>
        /// 网点编码
        /// </summary>
        public string FNumber { get; set; }
        /// <summary>
        /// 网点名称
        /// </summary>
        public string FName { get; set; }
        /// <summary>
        /// 删除算是
        /// </summary>
        public int? FDeleted { get; set; }
        /// <summary>
        /// 时间戳
        /// </summary>
        public long? FModifyTime { get; set; }
        /// <summary>
        /// 商家地址
        /// </summary>
        public string FAddress { get; set; }
        /// <summary>
        /// 店长
        /// </summary>
        public string FManage { get; set; }
        /// <summary>
        /// 联系电话
        /// </summary>
        public string FTelephone { get; set; }
        /// <summary>
        /// 店铺面积
        /// </summary>
        public string FAcreage { get; set; }
        /// <summary>
        /// 聊天室ID
        /// </summary>
        public string FChat { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string FRemark { get; set; }
        /// <summary>
        /// 分部ID
        /// </summary>
        public int? FSubItemID { get; set; }
        /// <summary>
        /// 纬度
        /// </summary>
        public string FLat { get; set; }
        /// <summary>
        /// 精度
        /// </summary>
        public string FLon { get; set; }

        /// <summary>
        /// FCorpName
        /// </summary>
        public string FCorpName { get; set; }

        /// <summary>
        /// 打烊状态
        /// </summary>
        public string FStatus { get; set; }
    }
}

using System.ComponentModel.DataAnnotations;

namespace WelleNex.Model
{
    /// <summary>
    /// FItemType 1 is a goods category, 2 is material and 3 is a pay-code category; defaults are
    /// zero and "".
    /// </summary>
    public class GoodsTypeModel
    {
        /// <summary>
        /// 父级编码
        /// </summary>
        public string FClassNumber { get; set; }
        /// <summary>
        /// 父级名称
        /// </summary>
        public string FGoodsClassName { get; set; }
        /// <summary>
        /// 分类编码
        /// </summary>
        public string FNumber { get; set; }
        /// <summary>
        /// 分类名称
        /// </summary>
        public string FName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string FRemark { get; set; }
        /// <summary>
        /// 是否称量
        /// </summary>
        public int FFreshType { get; set; }
        /// <summary>
        /// 类型（1：商品分类、2：物料分类、3：付费代码分类）
        /// </summary>
        public int FItemType { get; set; }
        /// <summary>
        /// 图标
        /// </summary>
        public string FIcon{ get; set; }
        /// <summary>
        /// 内码
        /// </summary>
        public long FItemID { get; set; }
        public GoodsTypeModel()
        {
            FClassNumber = "";
            FGoodsClassName = "";
            FNumber = "";
            FName = "";
            FFreshType = 0;
            FItemType = 0;
            FItemID = 0;
            FRemark = "";
            FIcon = "";
        }
    }
}

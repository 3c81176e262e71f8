using System;

namespace WelleNex.Model
{
    /// <summary>
    /// Every column except FItemID is nullable, so an unset field reads as null, not zero.
    /// </summary>
    public class t_MemberDepositGive
    {
        /// <summary>
        /// 内码
        /// </summary>
        public long FItemID { get; set; }

        /// <summary>
        /// 所属公司
        /// </summary>
        public long? FCorpID { get; set; }

        /// <summary>
        /// 所属分类
        /// </summary>
        public long? FClassID { get; set; }

        /// <summary>
        /// 赠送类型
        /// </summary>
        public short? FDataType { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal? FAmount { get; set; }

        /// <summary>
        /// 享受折扣
        /// </summary>
        public decimal? FGiveAmt { get; set; }

        /// <summary>
        /// 开始日期
        /// </summary>
        public DateTime? FBeginTime { get; set; }

        /// <summary>
        /// 结束日期
        /// </summary>
        public DateTime? FEndTime { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        public short? FState { get; set; }

        /// <summary>
        /// 赠送时叠加
        /// </summary>
        public short? FAddingFlag { get; set; }

        /// <summary>
        /// 备注信息
        /// </summary>
        public string FRemark { get; set; }

        /// <summary>
        /// 是否删除
        /// </summary>
        public short? FDeleted { get; set; }



        /// <summary>
        /// 时间戳
        /// </summary>
        public long? FModifyTime { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal? FGivePoint { get; set; }
    }
}

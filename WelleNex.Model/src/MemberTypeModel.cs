using System.ComponentModel.DataAnnotations;

namespace WelleNex.Model
{
    /// <summary>
    /// Flag fields are strings that default to "", not to "false".
    /// </summary>
    public class MemberTypeModel
    {
        /// <summary>
        /// 类别编码
        /// </summary>
        public string FNumber { get; set; }

        /// <summary>
        /// 类别名称
        /// </summary>
        public string FName { get; set; }

        /// <summary>
        /// 流水折扣
        /// </summary>
        public decimal FDiscount { get; set; }

        /// <summary>
        /// 会员类型（1：充次、2：充时、3：充值、4：记名）
        /// </summary>
        public int FTypeID { get; set; }

        /// <summary>
        /// 会员卡类型（1：储值卡（可支持金额 积分分开））
        /// </summary>
        public int FCardTypeID { get; set; }

        /// <summary>
        /// 省额赠送
        /// </summary>
        public decimal FSheAmount { get; set; }

        /// <summary>
        /// 金额参与流水折扣
        /// </summary>
        public string FAmountFlag { get; set; }

        /// <summary>
        /// 积分参与流水折扣
        /// </summary>
        public string FPointFlag { get; set; }

        /// <summary>
        /// 是否默认
        /// </summary>
        public string FDefault { get; set; }

        /// <summary>
        /// 省额赠送启用
        /// </summary>
        public string FSheFlag { get; set; }

        /// <summary>
        /// 自动升级
        /// </summary>
        public string FAuto { get; set; }

        /// <summary>
        /// 升级方式（0：充值金额、1：充值次数、2：实消金额、3：实消会员）
        /// </summary>
        public int FType { get; set; }

        /// <summary>
        /// 升级依据
        /// </summary>
        public string FUpdateValue { get; set; }

        /// <summary>
        /// 内码
        /// </summary>
        public long FItemID { get; set; }

        /// <summary>
        /// FDiscount starts at 0 here, whereas MemberModel starts it at 1.
        /// </summary>
        public MemberTypeModel()
        {
            FNumber = "";
            FName = "";
            FDiscount = 0;
            FTypeID = 0;
            FCardTypeID = 0;
            FSheAmount = 0;
            FAmountFlag = "";
            FPointFlag = "";
            FDefault = "";
            FSheFlag = "";
            FAuto = "";
            FType = 0;
            FUpdateValue = "";
            FItemID = 0;
        }
    }
}

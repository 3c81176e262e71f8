namespace WelleNex.Model
{
    /// <summary>
    /// Member record whose constructor sets values ready for a new card.
    /// </summary>
    public class MemberModel
    {
        /// <summary>
        /// 会员分类
        /// </summary>
        public long FMembersClassID { get; set; }
        /// <summary>
        /// 会员分类名称
        /// </summary>
        public string FMembersClassName { get; set; }
        /// <summary>
        /// 性别
        /// </summary>
        public int FSex { get; set; }
        /// <summary>
        /// 级别
        /// </summary>
        public long FMemberRankID { get; set; }
        /// <summary>
        /// 级别名称
        /// </summary>
        public string FMemberRankName { get; set; }

        /// <summary>
        /// 积分
        /// </summary>
        public decimal FPoint { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string FNumber { get; set; }
        /// <summary>
        /// 会员余额
        /// </summary>
        public decimal FAmount { get; set; }
        /// <summary>
        /// 开卡人名称
        /// </summary>
        public string FName { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal FDiscount { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public string FCreateTime { get; set; }
        /// <summary>
        /// 手机
        /// </summary>
        public string FPhone { get; set; }
        public string FStartTime { get; set; }
        public string FAddress { get; set; }
        /// <summary>
        /// 过期时间
        /// </summary>
        public string FEndTime { get; set; }
        public string FEmail { get; set; }
        /// <summary>
        /// 生日
        /// </summary>
        public string FBirthday { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string FRemark { get; set; }
        /// <summary>
        /// 其否停用
        /// </summary>
        public int FDeleted { get; set; }
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string FMemberNumber { get; set; }
        /// <summary>
        /// 会员卡名称
        /// </summary>
        public string FMemberName { get; set; }
        /// <summary>
        /// 状态赠送
        /// </summary>
        public decimal FSheAmount { get; set; }
        /// <summary>
        /// 系统用户ID
        /// </summary>
        public long fk_users_id { get; set; }
        /// <summary>
        /// 内码
        /// </summary>
        public long FItemID { get; set; }
        /// <summary>
        /// 金额参与折扣
        /// </summary>
        public string FAmountFlag { get; set; }
        /// <summary>
        /// 积分参与折扣
        /// </summary>
        public string FPointFlag { get; set; }
        /// <summary>
        /// 省额赠送
        /// </summary>
        public string FSheFlag { get; set; }

        public MemberModel()
        {
            FMembersClassID = 0;
            FMembersClassName = "";
            FSex = 0;
            FMemberRankID = 0;
            FMemberRankName = "";
            FPoint = 0;
            FNumber = "";
            FAmount = 0;
            FName = "";
            // A discount of 1 leaves the price unchanged; 0.9, for example, takes 10% off.
            FDiscount = 1;
            FCreateTime = "";
            FPhone = "";
            // Validity dates are strings; the defaults span 2020-01-01 to 2099-01-01.
            FStartTime = "2020-01-01";
            FAddress = "";
            FEndTime = "2099-01-01";
            FEmail = "";
            FBirthday = "";
            FRemark = "";
            // FDeleted starts at 1.
            FDeleted = 1;
            FMemberNumber = "";
            FMemberName = "";
            FSheAmount = 0;
            fk_users_id = 0;
            FItemID = 0;
            // Amount and points take part in the discount by default, while the savings bonus is
            // off.
            FAmountFlag = "true";
            FPointFlag = "true";
            FSheFlag = "false";
        }
    }
}

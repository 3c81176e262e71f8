namespace WelleNex.Model
{
    /// <summary>
    /// Time-plan record; the constructor sets every field so no string is ever null on creation.
    /// </summary>
    public class TimeInfoModel
    {
        /// <summary>
        /// 内码
        /// </summary>
        public long FItemID { get; set; }

        /// <summary>
        /// 父级ID
        /// </summary>
        public long FTimeClassID { get; set; }
        /// <summary>
        /// 计费方案编号
        /// </summary>
        public string FNumber { get; set; }
        /// <summary>
        /// 计费方案名称
        /// </summary>
        public string FName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string FRemark { get; set; }

        /// <summary>
        /// 计费方式
        /// </summary>
        public int FCardType { get; set; }

        /// <summary>
        /// 所属网点
        /// </summary>
        public long FStockID { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal FAmount { get; set; }

        /// <summary>
        /// 时长
        /// </summary>
        public int FTime { get; set; }

        /// <summary>
        /// 有效天数
        /// </summary>
        public int FEffectDays { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int FState { get; set; }
        /// <summary>
        /// 时段开始
        /// </summary>
        public string FDate1 { get; set; }
        /// <summary>
        /// 时段结束
        /// </summary>
        public string FDate2 { get; set; }

        /// <summary>
        /// 赠送类型
        /// </summary>
        public int FType { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public int FGoodCount { get; set; }

        /// <summary>
        /// 赠送起始数量
        /// </summary>
        public int FGoodSend { get; set; }

        /// <summary>
        /// 赠送方式
        /// </summary>
        public int FSendType { get; set; }

        /// <summary>
        /// FIntegral
        /// </summary>
        public int FIntegral { get; set; }

        /// <summary>
        /// FIntType
        /// </summary>
        public int FIntType { get; set; }

        /// <summary>
        /// Strings start as "" rather than null, so they serialize as empty values.
        /// </summary>
        public TimeInfoModel()
        {
            this.FTimeClassID = 0;
            this.FNumber = "";
            this.FName = "";
            this.FItemID = 0;
            this.FRemark = "";
            this.FCardType = 0;
            this.FStockID = 0;
            this.FAmount = 0;
            this.FTime = 0;
            this.FEffectDays = 0;
            this.FState = 0;
            this.FDate1 = "";
            this.FDate2 = "";


            this.FType = 0;
            this.FGoodCount = 0;
            this.FGoodSend = 0;
            this.FSendType = 0;
            this.FIntegral = 0;
            this.FIntType = 0;
        }
    }
}

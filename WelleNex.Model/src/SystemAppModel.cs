namespace WelleNex.Model
{
    /// <summary>
    /// Session context for a logged-in user; FStockID and FWeixinID are 64-bit while the other IDs
    /// are int.
    /// </summary>
    public class SystemAppModel
    {
        /// <summary>
        /// 公司ID
        /// </summary>
        public int FCorpID { get; set; }

        /// <summary>
        /// 用户ID
        /// </summary>
        public int FUserID { get; set; }

        /// <summary>
        /// 网点ID
        /// </summary>
        public long FStockID { get; set; }

        /// <summary>
        /// FOwnerID
        /// </summary>
        public int FOwnerID { get; set; }

        /// <summary>
        /// FParentID
        /// </summary>
        public int FParentID { get; set; }

        /// <summary>
        /// FHostIP
        /// </summary>
        public string FHostIP { get; set; }

        /// <summary>
        /// FMasterFlag
        /// </summary>
        public int FMasterFlag { get; set; }

        /// <summary>
        /// FDbSplit
        /// </summary>
        public string FDbSplit { get; set; }

        /// <summary>
        /// FDtSplit
        /// </summary>
        public string FDtSplit { get; set; }
         
        /// <summary>
        /// 微信用户ID
        /// </summary>
        public long FWeixinID { get; set; }

        /// <summary>
        /// 会员ID
        /// </summary>
        public long FMemberID { get; set; }
    }
}

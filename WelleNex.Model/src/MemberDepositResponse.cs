/*
 * Flat result row for a deposit record: entry and bill identifiers, company, store, date, user,
 * amounts and points. It also carries a billing plan's class name, plan name, amount, remark and
 * duration. No defaults are set, so strings start null and numbers start at zero.
 */
using System;

namespace WelleNex.Model
{
    public class MemberDepositResponse
    {
        public long FEntryID { get; set; }
        public string FBillNo { get; set; }
        public int FCorpID { get; set; }
        public long FStockID { get; set; }
        public string StockName { get; set; }
        public DateTime FDate { get; set; }
        public long FUserID { get; set; }
        public int FDataType { get; set; }
        public long FPayItemID { get; set; }
        public decimal FAmount { get; set; }
        public decimal FSetAmount { get; set; }
        public string FRemark { get; set; }
        public decimal FLastAmount { get; set; }
        /// <summary>
        /// Nullable, unlike the other IDs here, so a row can carry no value for it.
        /// </summary>
        public long? FMemberTimeID { get; set; }
        public decimal FQty { get; set; }
        /// <summary>
        /// 所属分类
        /// </summary>
        public string TimeClassName { get; set; }
        /// <summary>
        /// 计费方案
        /// </summary>
        public string MemberTimeName { get; set; }
        /// <summary>
        /// 计费金额
        /// </summary>
        public decimal MemberTimeAmt { get; set; }
        /// <summary>
        /// 计费备注
        /// </summary>
        public string MemberTimeRmk { get; set; }
        /// <summary>
        /// 计费时长
        /// </summary>
        public int MemberTime { get; set; }
        public int FRowCount { get; set; }
        public decimal FPoint { get; set; }
        /// <summary>
        /// AmTotal
        /// </summary>
        public decimal mFAmount { get; set; }
        /// <summary>
        /// Typed string, unlike the decimal amount fields around it, so it holds whatever text is
        /// assigned rather than a number.
        /// </summary>
        public string DiscAmt { get; set; }

    }
}

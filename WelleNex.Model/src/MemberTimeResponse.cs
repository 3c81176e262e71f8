/*
 * Describes a billing-plan entry: company, class, store, name, amount, quantity, time, card type,
 * validity dates, and gift and integral settings. Display fields such as StockName, TotalId,
 * LiveTime and StatusDesc are added on top. Copy is the only method. It builds a separate instance
 * carrying the same values.
 */
using System;

namespace WelleNex.Model
{
    public class MemberTimeResponse
    {

        public long FItemID { get; set; }
        public int FCorpID { get; set; }
        public long FClassID { get; set; }
        public long FStockID { get; set; }
        public string FName { get; set; }
        public decimal FAmount { get; set; }
        public decimal FSetQty { get; set; }
        public int FTime { get; set; }
        public int FCardType { get; set; }
        public string FCardTypeDesc { get; set; }
        public int FEffectDays { get; set; }
        /// <summary>
        /// Non-nullable DateTime, so an unset start or end date reads as DateTime.MinValue rather
        /// than null.
        /// </summary>
        public DateTime FStartDate { get; set; }
        public DateTime FEndDate { get; set; }
        public string FRemark { get; set; }
        public int FType { get; set; }
        public int FGoodCount { get; set; }
        public int FGoodSend { get; set; }
        public int FSendType { get; set; }
        public decimal FIntegral { get; set; }
        public int FIntType { get; set; }
        public string StockName { get; set; }
        /// <summary>
        /// TotalId
        /// </summary>
        public long TotalId { get; set; }
        /// <summary>
        /// LiveTime
        /// </summary>
        public decimal LiveTime { get; set; }
        /// <summary>
        /// StatusDesc
        /// </summary>
        public string StatusDesc { get; set; }
        public DateTime FDate { get; set; }

        /// <summary>
        /// 复制值
        /// </summary>
        /// <returns></returns>
        public MemberTimeResponse Copy()
        {
            // Assigns all 25 properties one by one. Each is a value type or an immutable string,
            // so the copy shares no mutable state with the source. Any property added later must
            // also be assigned here, or the copy leaves it at its default.
            MemberTimeResponse model = new MemberTimeResponse();
            model.FAmount = this.FAmount;
            model.FCardType = this.FCardType;
            model.FCardTypeDesc = this.FCardTypeDesc;
            model.FClassID = this.FClassID;
            model.FCorpID = this.FCorpID;
            model.FDate = this.FDate;
            model.FEffectDays = this.FEffectDays;
            model.FEndDate = this.FEndDate;
            model.FGoodCount = this.FGoodCount;
            model.FGoodSend = this.FGoodSend;
            model.FIntegral = this.FIntegral;
            model.FIntType = this.FIntType;
            model.FItemID = this.FItemID;
            model.FName = this.FName;
            model.FRemark = this.FRemark;
            model.FSendType = this.FSendType;
            model.FSetQty = this.FSetQty;
            model.FStartDate = this.FStartDate;
            model.FStockID = this.FStockID;
            model.FTime = this.FTime;
            model.FType = this.FType;
            model.LiveTime = this.LiveTime;
            model.StatusDesc = this.StatusDesc;
            model.StockName = this.StockName;
            model.TotalId = this.TotalId;

            // The source instance is left unchanged; only the new object is returned.
            return model;
        }
    }
}

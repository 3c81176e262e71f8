namespace WelleNex.BLL
{
    /// <summary>
    /// Plain data holder with no validation. Unset numbers stay 0 and unset strings stay null, so
    /// readers must handle null text fields.
    /// </summary>
    public class y_Mall_Shopping
    {
        /// <summary>
        /// FEntryID
        /// </summary>		
        public long FEntryID
        {
            get; set;
        }
        /// <summary>
        /// FCorpID
        /// </summary>		
        public int FCorpID
        {
            get; set;
        }
        /// <summary>
        /// FWeixinID
        /// </summary>		
        public long FWeixinID
        {
            get; set;
        }
        /// <summary>
        /// FDate
        /// </summary>		
        public string FDate
        {
            // Held as text, so no date format is enforced. Comparing or sorting these values as
            // strings matches time order only if every writer uses one fixed-width format.
            get; set;
        }
        /// <summary>
        /// FGoodsID
        /// </summary>		
        public long FGoodsID
        {
            get; set;
        }
        /// <summary>
        /// FQty
        /// </summary>		
        public decimal FQty
        {
            // Decimal keeps base-10 fractions exact: 0.1m * 3 equals 0.3m, where double would give
            // 0.30000000000000004. The same holds for the other decimal members.
            get; set;
        }
        /// <summary>
        /// FPrice
        /// </summary>		
        public decimal FPrice
        {
            get; set;
        }
        /// <summary>
        /// FCheckFlag
        /// </summary>		
        public int FCheckFlag
        {
            get; set;
        }
        /// <summary>
        /// FIntegral
        /// </summary>		
        public decimal FIntegral
        {
            get; set;
        }
        /// <summary>
        /// FImportsFlag
        /// </summary>		
        public int FImportsFlag
        {
            get; set;
        }
        /// <summary>
        /// FTelephone
        /// </summary>		
        public string FTelephone
        {
            get; set;
        }
        /// <summary>
        /// FAddress
        /// </summary>		
        public string FAddress
        {
            get; set;
        }
        /// <summary>
        /// FConsignee
        /// </summary>		
        public string FConsignee
        {
            get; set;
        }
        /// <summary>
        /// FMessage
        /// </summary>		
        public string FMessage
        {
            get; set;
        }
        /// <summary>
        /// FShippingID
        /// </summary>		
        public int FShippingID
        {
            get; set;
        }
        /// <summary>
        /// FShippingAmt
        /// </summary>		
        public decimal FShippingAmt
        {
            get; set;
        }
        /// <summary>
        /// FBillFlag
        /// </summary>		
        public int FBillFlag
        {
            get; set;
        }
        /// <summary>
        /// FPayID
        /// </summary>		
        public int FPayID
        {
            get; set;
        }
        /// <summary>
        /// FCutIntegral
        /// </summary>		
        public decimal FCutIntegral
        {
            get; set;
        }
        /// <summary>
        /// FCouponMoney
        /// </summary>		
        public decimal FCouponMoney
        {
            get; set;
        }
        /// <summary>
        /// FCouponID
        /// </summary>		
        public long FCouponID
        {
            get; set;
        }
        /// <summary>
        /// FPrvID
        /// </summary>		
        public int FPrvID
        {
            get; set;
        }
        /// <summary>
        /// FCityID
        /// </summary>		
        public int FCityID
        {
            get; set;
        }
        /// <summary>
        /// FAreaID
        /// </summary>		
        public int FAreaID
        {
            get; set;
        }
        /// <summary>
        /// Unlike the F-prefixed members, this one is lowercase, so any lookup by member name must
        /// use exactly "type".
        /// </summary>
        public string type { get; set; }
    }
}

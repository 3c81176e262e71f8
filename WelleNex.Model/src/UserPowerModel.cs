/*
 * Holds one user's set of switches, tied to FUserID. It has 29 string flags and two decimal
 * values. The constructor sets every flag to "true" and both decimals to 0. A new instance
 * therefore starts with every flag at "true" until a caller assigns otherwise.
 */
namespace WelleNex.Model
{
    public class UserPowerModel
    {
        public long FUserID { get; set; }

        /// <summary>
        /// The flags are typed string, not bool, so any text can be stored, including values other
        /// than "true" or "false".
        /// </summary>
        public string mChanegelsj { get; set; }

        public string mClearMoney { get; set; }

        public string mReturnPrs { get; set; }

        public string mOpenMoneyBox { get; set; }

        public string mOnePr_Agio { get; set; }

        public string mCancelOrder { get; set; }

        public string mPrinBjMore { get; set; }

        public string mSystemSetup { get; set; }

        public string mDeleteARow { get; set; }

        public string mHanguppOrder { get; set; }

        public string mPreferential { get; set; }

        public string mOrderAgio { get; set; }

        public string mPr_Largess { get; set; }

        public string mChangeDjBz { get; set; }

        public string mPrinDataBz { get; set; }

        public string mUserKey_Bz { get; set; }

        public string mPosOrderBz { get; set; }

        /// <summary>
        /// mField_01 through mField_08 are generic slots. They get the same "true" default as the
        /// named flags.
        /// </summary>
        public string mField_01 { get; set; }

        public string mField_02 { get; set; }

        public string mField_03 { get; set; }

        public string mField_04 { get; set; }

        public string mField_05 { get; set; }

        public string mField_06 { get; set; }

        public string mField_07 { get; set; }

        public string mField_08 { get; set; }

        public string mPurAmount { get; set; }

        public string mDepositRet { get; set; }

        public string mFSeeStc { get; set; }

        public string mDepositeTime { get; set; }

        /// <summary>
        /// These two decimals are the only numeric settings besides FUserID, and they default to 0
        /// rather than to a flag value.
        /// </summary>
        public decimal mMaxPr_Agio { get; set; }

        public decimal mMaxOrderJe { get; set; }

        /// <summary>
        /// Runs before any object-initializer assignments, so values set in an initializer override
        /// these defaults.
        /// </summary>
        public UserPowerModel()
        {
            this.FUserID = 0;
            this.mChanegelsj = "true";
            this.mClearMoney = "true";
            this.mReturnPrs = "true";
            this.mOpenMoneyBox = "true";
            this.mOnePr_Agio = "true";
            this.mCancelOrder = "true";
            this.mPrinBjMore = "true";
            this.mSystemSetup = "true";
            this.mDeleteARow = "true";
            this.mHanguppOrder = "true";
            this.mPreferential = "true";
            this.mOrderAgio = "true";
            this.mPr_Largess = "true";
            this.mChangeDjBz = "true";
            this.mPrinDataBz = "true";
            this.mUserKey_Bz = "true";
            this.mPosOrderBz = "true";
            this.mField_01 = "true";
            this.mField_02 = "true";
            this.mField_03 = "true";
            this.mField_04 = "true";
            this.mField_05 = "true";
            this.mField_06 = "true";
            this.mField_07 = "true";
            this.mField_08 = "true";
            this.mPurAmount = "true";
            this.mDepositRet = "true";
            this.mFSeeStc = "true";
            this.mDepositeTime = "true";
            this.mMaxPr_Agio = 0;
            this.mMaxOrderJe = 0;
        }
    }
}

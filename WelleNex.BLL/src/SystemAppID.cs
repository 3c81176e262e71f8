namespace WelleNex.BLL
{
    /// <summary>
    /// shop_appid 串各段的位置（SystemInfo.SetSystemAppID 写入的顺序）
    /// </summary>
    public enum SystemAppID
    {
        UserID = 0,
        CorpID = 1,
        OwnerID = 2,
        /// <summary>上级（平台）公司：FParentID 段</summary>
        TopCorpID = 3,
        HostID = 4,
        DbSplitID = 5,
        /// <summary>
        /// Index 6 holds FDtSplit, which has no member here.
        /// </summary>
        StockID = 7,
        /// <summary>
        /// Aliases share indexes: GroupID reads the CorpID segment and UnitGroupID reads the UserID
        /// segment.
        /// </summary>
        m_UserID = UserID,
        m_CorpID = CorpID,
        m_PtCorpID = TopCorpID,
        PtCorpID = TopCorpID,
        m_StockID = StockID,
        FStockID = StockID,
        m_WeixinID = 8,
        GroupID = CorpID,
        UnitGroupID = UserID,
        司令WMS = CorpID,
    }

    /// <summary>
    /// 会员小程序 system_appid 串各段的位置（WxSystemInfo.SetSystemAppID 写入的顺序）
    /// </summary>
    public enum WxSystemAppID
    {
        HostID = 0,
        CorpID = 1,
        ShopID = 2,
        WeixinID = 3,
        MemberID = 4,
    }
}

using WelleNex.BLL;
using WelleNex.Model;
using Xunit;

namespace WelleNex.Tests
{
    /// <summary>The shop_appid and member-card tokens every job reads its ids from.</summary>
    public class TokenTests
    {
        [Fact]
        public void ShopTokenReadsBackEachSlot()
        {
            string token = SystemInfo.SetSystemAppID(new SystemAppModel
            {
                FUserID = 11, FCorpID = 22, FOwnerID = 33, FParentID = 44, FHostIP = "127.0.0.1", FDbSplit = "_2", FStockID = 66, FWeixinID = 77
            });
            Assert.Equal(11, SystemInfo.GetSystemAppID(token, SystemAppID.UserID));
            Assert.Equal(22, SystemInfo.GetSystemAppID(token, SystemAppID.CorpID));
            Assert.Equal(33, SystemInfo.GetSystemAppID(token, SystemAppID.OwnerID));
            Assert.Equal(44, SystemInfo.GetSystemAppID(token, SystemAppID.TopCorpID));
            Assert.Equal(66, SystemInfo.GetSystemAppID(token, SystemAppID.StockID));
            Assert.Equal(77, SystemInfo.GetSystemAppID(token, SystemAppID.m_WeixinID));
            Assert.Equal("_2", SystemInfo.GetSystemAppStr(token, SystemAppID.DbSplitID));
            Assert.Equal("127.0.0.1", SystemInfo.GetClusterHostIP(token));
            // A token read from a query string has its '+' turned into spaces.
            Assert.Equal(22, SystemInfo.GetSystemAppID(token.Replace('+', ' '), SystemAppID.CorpID));
            Assert.Equal(0, SystemInfo.GetSystemAppID("not-a-token", SystemAppID.CorpID));
        }

        [Fact]
        public void MemberCardTokenReadsBackEachSlot()
        {
            string token = WxSystemInfo.SetSystemAppID(5, 22, 66, 77, 88, "127.0.0.1");
            Assert.Equal(5, token.GetSystemAppID(WxSystemAppID.HostID));
            Assert.Equal(22, token.GetSystemAppID(WxSystemAppID.CorpID));
            Assert.Equal(66, token.GetSystemAppID(WxSystemAppID.ShopID));
            Assert.Equal(77, token.GetSystemAppID(WxSystemAppID.WeixinID));
            Assert.Equal(88, token.GetSystemAppID(WxSystemAppID.MemberID));
            Assert.Equal("127.0.0.1", WxSystemInfo.GetClusterHostIP(token, 22));
            Assert.Equal(0, "not-a-token".GetSystemAppID(WxSystemAppID.CorpID));
        }
    }
}

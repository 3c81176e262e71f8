using System.Linq;
using Newtonsoft.Json.Linq;
using WelleNex.BLL;
using Xunit;
using static WelleNex.Tests.Api;

namespace WelleNex.Tests
{
    /// <summary>The shopper's mall mini-program (Mall controller).</summary>
    public class MallTests
    {
        static MallTests()
        {
            Sql(@"insert into t_MiniSetting values ('wxmall','secret3');
                insert into t_Corpration(FItemID,FParentID,FStockID,FNumber,FName,FEndTime) values (801,0,8010,'S801',N'商城店','2099-01-01');
                insert into t_Stock(FItemID,FCorpID,FName) values (8010,801,N'商城店')");
        }

        static JObject Login(string user) => Call("Mall/OnUserLogin", null, Form("appid", "wxmall", "code", StubCode("stub/wx/code?appid=wxmall&user=" + user),
            "CorpId", "801", "FStockID", "8010", "FParentID", "0"));

        [Fact]
        public void AShopperLogsInAndKeepsTheirWeChatIdentity()
        {
            var first = Login("shopper-1");
            Assert.Equal(1, (int)first["Status"]);
            string token = (string)first["Data"][0]["systemAppId"];
            long weixinId = (long)first["Data"][0]["userInfo"]["FWeixinID"];
            Assert.Equal(801, SystemInfo.GetSystemAppID(token, SystemAppID.m_CorpID));
            Assert.Equal(weixinId, SystemInfo.GetSystemAppID(token, SystemAppID.m_WeixinID));
            Assert.Equal("商城店", (string)first["Data"][0]["stock"]["FName"]);
            Assert.Equal(weixinId, (long)Login("shopper-1")["Data"][0]["userInfo"]["FWeixinID"]);
            Assert.NotEqual(weixinId, (long)Login("shopper-2")["Data"][0]["userInfo"]["FWeixinID"]);
            Assert.Equal("code解析失败", (string)Call("Mall/OnUserLogin", null, Form("appid", "wxmall", "code", "no-such-code", "CorpId", "801"))["Message"]);
        }

        [Fact]
        public void AddressesAreSavedListedMadeDefaultAndDeleted()
        {
            string token = (string)Login("shopper-3")["Data"][0]["systemAppId"];
            string Address(string name, string isDefault) => "{\"FItemID\":0,\"FConsignee\":\"" + name + "\",\"FPhone\":\"13600000001\",\"FPrCityArea\":\"上海 浦东\",\"FAddress\":\"世纪大道1号\",\"FZipcode\":\"200120\",\"FPrvID\":\"31\",\"FCityID\":\"3101\",\"FAreaID\":\"310115\",\"FDefault\":\"" + isDefault + "\"}";
            Assert.True((bool)Call("Mall/SaveAddress", token, Form("json", Address("甲", "1")))["Data"]);
            Call("Mall/SaveAddress", token, Form("json", Address("乙", "0")));
            var list = (JArray)Call("Mall/GetAddressList", token)["Data"];
            Assert.Equal(new[] { "甲", "乙" }, list.Select(a => (string)a["FConsignee"]));
            long second = (long)list[1]["FItemID"];

            Assert.True((bool)Call("Mall/SetDefaultAddress", token, Form("id", second.ToString()))["Data"]);
            list = (JArray)Call("Mall/GetAddressList", token)["Data"];
            Assert.Equal("1", (string)list.Single(a => (long)a["FItemID"] == second)["FDefault"]);
            Assert.Equal("0", (string)list.Single(a => (long)a["FItemID"] != second)["FDefault"]);
            Assert.Equal("乙", (string)Call("Mall/GetAddressById", token, Form("id", second.ToString()))["Data"]["FConsignee"]);

            Assert.True((bool)Call("Mall/DelAddress", token, Form("id", second.ToString()))["Data"]);
            Assert.Single((JArray)Call("Mall/GetAddressList", token)["Data"]);
            Assert.Equal(0, (int)Call("Mall/GetAddressList", null)["Status"]);
        }
    }
}

/*
 * Seeds one head office with one branch shop, their stocks, two goods and three POS sale lines,
 * logs a staff user in once, then reads the Visualization dashboards through Board. The static
 * constructor runs before either test, so both tests share the seeded rows and the saved Token.
 * One test checks how sales and stock are totalled per goods, shop, month and stock value. The
 * other checks that an empty Token header yields empty data.
 */
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using WelleNex.BLL;
using Xunit;
using static WelleNex.Tests.Api;

namespace WelleNex.Tests
{
    /// <summary>Visualization: the dashboards of a corp and its shops, read with the Token header.</summary>
    public class DashboardTests
    {
        /// <summary>
        /// Set once in the static constructor, after the rows exist; Board sends it unless a caller
        /// passes its own token.
        /// </summary>
        static readonly string Token;

        static DashboardTests()
        {
            // @p0 in the batch takes Security.Encrypt("pw"), so the stored password is the
            // encrypted form of the one StaffLogin sends below.
            Sql(@"insert into t_MiniSetting values ('wxboard','secret9');
                insert into t_User(FItemID,FCorpID,FNumber,FName,FPassword) values (91,901,'board',N'老板',@p0);
                insert into t_Corpration(FItemID,FParentID,FStockID,FName,FAddress,FEndTime) values (901,0,9010,N'总部',N'北路1号','2099-01-01'),(902,901,9020,N'东店',N'东路2号','2099-01-01');
                insert into t_Stock(FItemID,FCorpID,FName) values (9010,901,N'总部仓'),(9020,902,N'东店仓');
                insert into t_GoodsClass(FItemID,FCorpID,FParentID,FName) values (9501,901,0,N'饮品');
                insert into t_Goods(FItemID,FCorpID,FClassID,FName,FPurPrice) values (9601,901,9501,N'咖啡',10),(9602,901,9501,N'茶',4);
                insert into t_StockQty(FCorpID,FStockID,FGoodsID,FQty) values (901,9010,9601,5),(902,9020,9602,10);
                insert into t_CloudPos_Master(KInterID,FBillNo,FCorpID,FStockID,FDate) values (9701,'P1',901,9010,'2026-11-05 10:00:00'),(9702,'P2',902,9020,'2026-12-01 09:00:00');
                insert into t_CloudPos_Detail(MInterID,FGoodsID,mFQty,mFAmount,mFActualAmount) values (9701,9601,2,60,57),(9702,9602,3,15,15),(9702,9601,1,30,28.5)", Security.Encrypt("pw"));
            Token = StaffLogin("wxboard", "board", "pw");
        }

        static JObject Board(string action, string query = "", string token = null)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, "Visualization/" + action + query);
            // token ?? Token only falls back on null; an empty string is sent as an empty Token
            // header, which is how the second test reads without a token.
            request.Headers.Add("Token", token ?? Token);
            return JObject.Parse(Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void TheDashboardsSumSalesAndStockOverTheShops()
        {
            var goods = Board("GetDataByRequire", "?pageIndex=1&pageSize=1");
            Assert.Equal(2, (int)goods["Count"]);
            // A page of size 1 holds one row while Count is 2 for the two goods sold; 85.5 is the
            // coffee's actual amounts 57 + 28.5, not its list amounts 60 + 30.
            Assert.Equal(85.5m, (decimal)goods["Data"].Single()["FAmount"]);

            var stores = (JArray)Board("GetDataByStock", "?pageIndex=1&pageSize=10")["Data"];
            Assert.Equal(new[] { 5m, 10m }, stores.Select(s => (decimal)s["FStockQty"]));
            // The east shop sold tea for 15 and coffee for 28.5, giving 43.5.
            Assert.Equal(43.5m, (decimal)stores[1]["FSaleAmount"]);

            var months = (JArray)Board("GetDataByMonth")["Data"];
            Assert.Equal(new[] { "2026-11", "2026-12" }, months.Select(m => (string)m["FMonth"]));
            Assert.Equal(new[] { 57m, 43.5m }, months.Select(m => (decimal)m["FAmount"]));
            // 90 is stock at purchase price: 5 coffees at 10 plus 10 teas at 4.
            Assert.Equal(90m, (decimal)((JArray)Board("GetStockAnalysis")["Data"]).Single()["FAmount"]);
            var map = Board("GetMapByStock")["Data"][1];
            Assert.Equal("东路2号", (string)map["FAddress"]);
            Assert.Equal(43.5m, (decimal)map["FSaleAmount"]);
        }

        [Fact]
        public void WithoutATokenNoCorpsSalesOrShopsAreShown()
        {
            Assert.Empty((JArray)Board("GetDataByRequire", "?pageIndex=1&pageSize=10", "")["Data"]);
            Assert.Empty((JArray)Board("GetMapByStock", "", "")["Data"]);
            Assert.Empty((JArray)Call("MiniManage/GetShopList", null, Form("page_index", "1", "page_size", "10"))["Data"]);
        }
    }
}

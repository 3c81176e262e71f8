/*
 * Drives the shop ordering endpoints on the Business and Shop controllers, and loops over both
 * where they should answer alike. The static constructor seeds several corps, including the
 * parent-child pairs 300/301 and 3500/351, plus staff users that all share one password. Each test
 * signs in through Staff to get a shop token and then passes it to Call, with either form fields
 * or a JSON body. Tests mostly use their own staff user and corp, so their seeded rows rarely
 * meet. Assertions read the JSON reply and, for orders and cart rows, query the database with
 * Scalar.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using WelleNex.BLL;
using Xunit;
using static WelleNex.Tests.Api;

namespace WelleNex.Tests
{
    /// <summary>The shop ordering mini-program (Business and Shop controllers).</summary>
    public class ShopTests
    {
        /// <summary>
        /// Corp 301 is a child of 300, and corp 351 is a child of 3500. Corp 303 gets no
        /// categories, and corp 361 is the one given a manager and an address. Users 31–34 all
        /// belong to corp 301, and every password is "pw" stored through Security.Encrypt.
        /// </summary>
        static ShopTests()
        {
            Sql(@"insert into t_MiniSetting values ('wxshop3','secret5');
                insert into t_Corpration(FItemID,FParentID,FStockID,FName,FManager,FAddress,FEndTime) values
                    (300,0,3000,N'平台',null,null,'2099-01-01'),(301,300,3010,N'一号店',null,null,'2099-01-01'),(303,0,3030,N'空店',null,null,'2099-01-01'),
                    (3500,0,35000,N'总部',null,null,'2099-01-01'),(351,3500,3510,N'加盟店',null,null,'2099-01-01'),
                    (361,0,3610,N'二号店',N'李',N'中山路2号','2099-01-01'),(371,0,3710,N'三号店',null,null,'2099-01-01');
                insert into t_User(FItemID,FCorpID,FNumber,FName,FPassword) values
                    (31,301,'s31',N'店员',@p0),(32,301,'s32',N'店员',@p0),(33,301,'s33',N'店员',@p0),(34,301,'s34',N'店员',@p0),
                    (30,303,'s30',N'店员',@p0),(35,351,'s35',N'店员',@p0),(36,361,'s36',N'店员',@p0),(37,371,'s37',N'店员',@p0)", Security.Encrypt("pw"));
        }

        /// <summary>The shop_appid of a shop's staff member, from Business/OnUserLogin.</summary>
        static string Staff(string usercode) => StaffLogin("wxshop3", usercode, "pw", "Business");

        [Fact]
        public void CategoriesComeAsATwoLevelTreeOnBothControllers()
        {
            // Corp 301 gets root 3101 with child 3102, and root 3103 with no children. Its other
            // categories are 3104, with FDeleted 0, and 3105, which belongs to corp 302. 3106
            // belongs to the parent corp 300. The expected roots are 3101, 3103 and 3106.
            Sql(@"insert into t_GoodsClass(FItemID,FCorpID,FParentID,FName,FIcon,FDeleted) values
                (3101,301,0,N'饮料','d.png',1),(3102,301,3101,N'可乐','c.png',1),(3103,301,0,N'零食','',1),
                (3104,301,0,N'停用',null,0),(3105,302,0,N'别家',null,1),(3106,300,0,N'平台',null,1)");
            string token = Staff("s31");
            foreach (var controller in new[] { "Business", "Shop" })
            {
                var result = Call(controller + "/GetGoodClassList", token);
                Assert.Equal(1, (int)result["Status"]);
                var roots = (JArray)result["Data"];
                // The ids are sorted before the comparison, so the order the roots come back in is
                // not part of the check.
                Assert.Equal(new long[] { 3101, 3103, 3106 }, roots.Select(r => (long)r["FItemID"]).OrderBy(x => x));
                var drinks = roots.First(r => (long)r["FItemID"] == 3101);
                Assert.Equal("饮料", (string)drinks["FName"]);
                Assert.Equal(new long[] { 3102 }, ((JArray)drinks["children"]).Select(c => (long)c["FItemID"]));
                Assert.Empty((JArray)roots.First(r => (long)r["FItemID"] == 3103)["children"]);
            }
            // A corp without categories gets no tree at all.
            var empty = Call("Business/GetGoodClassList", Staff("s30"));
            // Corp 303 has no categories, and Data is null rather than an empty array.
            Assert.Equal(JTokenType.Null, empty["Data"].Type);
        }

        [Fact]
        public void CartQuantitiesAreSetReadAndRemoved()
        {
            // 3201 is priced at 3.5 and 3202 at 3. Their images go into t_GoodsDetail, which the
            // cart reply joins in.
            Sql(@"insert into t_Goods(FItemID,FCorpID,FName,FCode,FSpec,FUnitName,FSelPrice) values (3201,301,N'可乐','6901','500ml',N'瓶',3.5),(3202,301,N'雪碧','6902','500ml',N'瓶',3);
                insert into t_GoodsDetail(FItemID,FGoodImg) values (3201,'/img/3201.png'),(3202,'/img/3202.png')");
            string token = Staff("s32");
            // The calls switch between the Business and Shop controllers, but the cart read
            // afterwards holds both goods, so they write one cart.
            Call("Business/SetShoppingCart", token, Form("goods_id", "3201", "qty", "2"));
            Call("Shop/SetShoppingCart", token, Form("goods_id", "3202", "qty", "1"));
            // This second set for 3201 replaces the quantity of 2 with 5 rather than adding to it,
            // as the check of FQty shows.
            Call("Business/SetShoppingCart", token, Form("goods_id", "3201", "qty", "5"));
            var cart = (JArray)Call("Shop/GetShoppingCart", token)["Data"];
            var cola = cart.Single(l => (long)l["FItemID"] == 3201);
            Assert.Equal(5m, (decimal)cola["FQty"]);
            Assert.Equal(3.5m, (decimal)cola["FPrice"]);
            Assert.Equal("/img/3201.png", (string)cola["FGoodImg"]);
            Assert.Equal(2, cart.Count);

            // Quantity 0 removes the line.
            Call("Business/SetShoppingCart", token, Form("goods_id", "3202", "qty", "0"));
            // After quantity 0 on 3202, only the 3201 line is left.
            Assert.Single((JArray)Call("Business/GetShoppingCart", token)["Data"]);

            // DelShoppingCart takes a JSON array body of {FGoodsID} objects.
            var deleted = Call("Business/DelShoppingCart", token, body: "[{\"FGoodsID\":3201}]");
            Assert.Equal(1, (int)deleted["Status"]);
            Assert.Empty((JArray)Call("Business/GetShoppingCart", token)["Data"]);
        }

        [Fact]
        public void AFailedCartDeleteIsRolledBack()
        {
            string token = Staff("s33");
            // 3301 has no t_Goods row, yet the count query below shows that its cart line exists.
            Call("Shop/SetShoppingCart", token, Form("goods_id", "3301", "qty", "1"));
            // The second entry's FGoodsID is not a number, and the call fails with Status 0. The
            // count staying at 1 shows that the delete of 3301 was undone too.
            var failed = Call("Shop/DelShoppingCart", token, body: "[{\"FGoodsID\":3301},{\"FGoodsID\":\"not-a-goods-id\"}]");
            Assert.Equal(0, (int)failed["Status"]);
            Assert.Equal(1L, System.Convert.ToInt64(Scalar("select count(*) from t_UserShopping where FUserID = 33 and FGoodsID = 3301")));
        }

        [Fact]
        public void SystemTextIsReadByType()
        {
            // All existing rows are removed first, so the single inserted row is the one read
            // back.
            Sql("delete from t_SystemInfo; insert into t_SystemInfo(privacy,about_us,contact) values (N'隐私条款',N'关于我们',N'电话 123')");
            string token = Staff("s31");
            // Types 1, 2 and 3 select the privacy, about_us and contact columns in turn.
            var expected = new[] { ("1", "privacy", "隐私条款"), ("2", "about_us", "关于我们"), ("3", "contact", "电话 123") };
            foreach (var controller in new[] { "Business", "Shop" })
                foreach (var (type, field, text) in expected)
                {
                    var result = Call(controller + "/GetSystemInfo", token, Form("type", type));
                    Assert.Equal(1, (int)result["Status"]);
                    Assert.Equal(text, (string)result["Data"][field]);
                }
            // Type 4 selects no column, and the reply carries Status 0, that message and null
            // Data.
            var unknown = Call("Business/GetSystemInfo", token, Form("type", "4"));
            Assert.Equal(0, (int)unknown["Status"]);
            Assert.Equal("保存失败", (string)unknown["Message"]);
            Assert.Equal(JTokenType.Null, unknown["Data"].Type);
        }

        [Fact]
        public void AnOrderFromTheCartIsPostedToTheErp()
        {
            string token = Staff("s34");
            // The line amount checked below is 2 × 3.5 = 7. s34's corp is 301, whose stock is
            // 3010.
            var order = Call("Business/AddOrderPay", token, body: "{\"FPayType\":1,\"FAmount\":7,\"FRemark\":\"下午送\",\"detail\":[{\"FItemID\":3201,\"FQty\":2,\"FPrice\":3.5}]}");
            Assert.Equal(1, (int)order["Status"]);
            long id = (long)order["Data"]["id"];
            // The order is stored as a y_Pra_Master row with FDataType 10, under the user's corp
            // and stock, and it keeps the remark.
            Assert.Equal("下午送", (string)Scalar("select FRemark from y_Pra_Master where KInterID = @p0 and FCorpID = 301 and FRStockID = 3010 and FDataType = 10", id));
            Assert.Equal(7m, System.Convert.ToDecimal(Scalar("select sum(mFAmount) from y_Pra_Detail where mFInterID = @p0 and mFGoodID = 3201", id)));

            // The ERP refuses a bill without lines, and its reason is the answer.
            var empty = Call("Shop/AddOrderPay", token, body: "{\"FPayType\":1,\"FAmount\":0,\"FRemark\":\"\",\"detail\":[]}");
            // With an empty detail list, Status is 0 and the message is the refusal text.
            Assert.Equal(0, (int)empty["Status"]);
            Assert.Equal("单据明细不能为空", (string)empty["Message"]);
        }

        [Fact]
        public void GoodsArePagedAndFilteredByClassAndName()
        {
            // Of the goods, 3511 to 3513 are corp 351's and 3514 is the parent corp 3500's. 3515
            // has FDeleted 0 and 3516 belongs to corp 352. That leaves four visible goods.
            Sql(@"insert into t_GoodsClass(FItemID,FCorpID,FParentID,FName,FDeleted) values (3501,351,0,N'饮料',1),(3502,351,3501,N'汽水',1);
                insert into t_Goods(FItemID,FCorpID,FClassID,FCode,FName,FSelPrice,FDeleted) values
                    (3511,351,3501,'6935001',N'果汁',5,1),(3512,351,3502,'6935002',N'可乐',3,1),(3513,351,3599,'6935003',N'矿泉水',2,1),
                    (3514,3500,3599,'6935004',N'平台茶',4,1),(3515,351,3501,'6935005',N'停售',1,0),(3516,352,3501,'6935006',N'别家',1,1)");
            string token = Staff("s35");
            var page = Call("Business/GetGoodsList", token, Form("page_index", "2", "page_size", "3"));
            // Four goods at page size 3 make ceil(4/3) = 2 pages, and page 2 holds only 3514.
            Assert.Equal(2, (int)page["Page_Count"]);
            Assert.Equal(new long[] { 3514 }, ((JArray)page["Data"]).Select(g => (long)g["FItemID"]));
            // FRowCount carries the total of 4, not the count on the page.
            Assert.Equal(4, (int)page["Data"][0]["FRowCount"]);

            // class_id 3501 also returns 3512 from its child class 3502. 3515, though in 3501, is
            // left out.
            var drinks = (JArray)Call("Shop/GetGoodsList", token, Form("page_index", "1", "page_size", "10", "class_id", "3501"))["Data"];
            Assert.Equal(new long[] { 3511, 3512 }, drinks.Select(g => (long)g["FItemID"]));
            // The name "矿泉" matches part of 3513's name, which identifies it by its code.
            var water = (JArray)Call("Shop/GetGoodsList", token, Form("page_index", "1", "page_size", "10", "name", "矿泉"))["Data"];
            Assert.Equal("6935003", (string)water.Single()["FCode"]);
        }

        [Fact]
        public void AGoodsItemAndTheShopAreShown()
        {
            // Goods 3602 belongs to corp 362, not the user's corp 361. FProImage stores two paths
            // joined by "$$".
            Sql(@"insert into t_Goods(FItemID,FCorpID,FName,FSelPrice,FDeleted) values (3601,361,N'蛋糕',28,1),(3602,362,N'别家蛋糕',30,1);
                insert into t_GoodsDetail(FItemID,FGoodImg,FProImage) values (3601,'/img/3601.png','/img/a.png$$/img/b.png')");
            string token = Staff("s36");
            var goods = Call("Business/GetGoodsDetail", token, Form("goods_id", "3601"))["Data"];
            Assert.Equal(28m, (decimal)goods["FPrice"]);
            // The "$$"-joined FProImage string comes back as one entry per path, and FSelPrice 28
            // comes back as FPrice.
            Assert.Equal(new[] { "/img/a.png", "/img/b.png" }, ((JArray)goods["FProImage"]).Select(i => (string)i["FGoodImg"]));
            // Another corp's goods are not shown.
            Assert.Empty((JObject)Call("Business/GetGoodsDetail", token, Form("goods_id", "3602"))["Data"]);
            // GetShopInfo returns s36's own corp, 361, with the manager-free address seeded for
            // it.
            var shop = Call("Shop/GetShopInfo", token)["Data"];
            Assert.Equal("二号店", (string)shop["FName"]);
            Assert.Equal("中山路2号", (string)shop["FAddress"]);
        }

        [Fact]
        public void OrdersAreListedWithTheirLinesByState()
        {
            Sql(@"insert into t_Goods(FItemID,FCorpID,FName,FSelPrice) values (3701,371,N'面包',6); insert into t_GoodsDetail(FItemID,FGoodImg) values (3701,'/img/3701.png')");
            string token = Staff("s37");
            // The first order is qty 1 at 6 and the second is qty 3 at 6, so the second line's
            // amount is 18.
            long first = (long)Call("Business/AddOrderPay", token, body: "{\"detail\":[{\"FItemID\":3701,\"FQty\":1,\"FPrice\":6}]}")["Data"]["id"];
            long second = (long)Call("Business/AddOrderPay", token, body: "{\"detail\":[{\"FItemID\":3701,\"FQty\":3,\"FPrice\":6}]}")["Data"]["id"];
            // Marking only the second order as checked makes it the one state_type 2 returns.
            Sql("update y_Pra_Master set FCheckFlag = 1 where KInterID = @p0", second);
            string today = System.DateTime.Now.ToString("yyyy-MM-dd");
            var all = Call("Shop/GetOrderList", token, Form("page_index", "1", "page_size", "10", "star_date", today, "end_date", today));
            var orders = (JArray)all["Data"];
            // Both orders fall on today, and they are listed newest first, second before first.
            Assert.Equal(new[] { second, first }, orders.Select(o => (long)o["KInterID"]));
            Assert.Equal(18m, (decimal)orders[0]["detail"][0]["mFAmount"]);
            Assert.Equal("面包", (string)orders[0]["detail"][0]["FName"]);
            var toReceive = (JArray)Call("Business/GetOrderList", token, Form("page_index", "1", "page_size", "10", "state_type", "2"))["Data"];
            Assert.Equal(second, (long)toReceive.Single()["KInterID"]);
        }
    }
}

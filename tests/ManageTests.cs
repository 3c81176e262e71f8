/*
 * Exercises the MiniManage routes of the running service end to end over HTTP, using helpers from
 * the statically imported Api class: Sql and Scalar touch the database directly, Form builds
 * request fields, and Call posts to a route with a caller token. One seed of shops, stocks and
 * users is written once for the whole class. Each test then creates its own rows with distinct ids
 * and checks the JSON envelope (Status, Message, Data, Page_Count) or the tables behind it. All
 * tests share one database and may run in any order, so checks use Contains, Single on filtered
 * results, or guarded inserts rather than exact table contents.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using WelleNex.BLL;
using Xunit;
using static WelleNex.Tests.Api;

namespace WelleNex.Tests
{
    /// <summary>The shop manager's mini-program (MiniManage controller).</summary>
    public class ManageTests
    {
        /// <summary>
        /// Session token from StaffLogin for the 'owner' user of shop 701. Every test passes it to
        /// Call as the caller, and the upload helper sends it as the shop_appid header.
        /// </summary>
        static readonly string Owner;

        static ManageTests()
        {
            Sql(@"insert into t_MiniSetting values ('wxmanage','secret2');
                insert into t_Corpration(FItemID,FParentID,FStockID,FName,FManager,FAddress,FEndTime) values
                    (701,0,7010,N'总店',N'张',N'一路1号','2099-01-01'),(702,701,7020,N'分店',N'赵',N'二路2号','2099-01-01'),(703,0,7030,N'别家',N'钱',N'三路3号','2099-01-01');
                insert into t_Stock(FItemID,FCorpID,FName) values (7010,701,N'总店'),(7020,702,N'分店');
                insert into t_User(FItemID,FCorpID,FNumber,FName,FPassword) values (71,701,'owner',N'店主',@p0),(72,702,'clerk',N'店员',@p0)", Security.Encrypt("pw"));
            // Must come after the inserts above, since the login looks up the 'owner' user row
            // they create.
            Owner = StaffLogin("wxmanage", "owner", "pw");
        }

        [Fact]
        public void TheOwnerSeesTheirShopsEachWithItsOwnToken()
        {
            var shops = (JArray)Call("MiniManage/GetShopList", Owner, Form("page_index", "1", "page_size", "10"))["Data"];
            // 703 is missing because its FParentID is 0 rather than 701, so only the owner's shop
            // and its child shop are listed.
            Assert.Equal(new long[] { 701, 702 }, shops.Select(s => (long)s["FItemID"]));
            // Each listed shop carries its own token. The branch's token resolves to shop 702, the
            // clerk 72 who works there, and stock 7020, not to the owner's user 71.
            string branch = (string)shops[1]["shop_appid"];
            Assert.Equal(702, SystemInfo.GetSystemAppID(branch, SystemAppID.CorpID));
            Assert.Equal(72, SystemInfo.GetSystemAppID(branch, SystemAppID.UserID));
            Assert.Equal(7020, SystemInfo.GetSystemAppID(branch, SystemAppID.StockID));
            // The branch token alone, with no owner token, is enough to read the branch's profile.
            Assert.Equal("分店", (string)Call("MiniManage/GetShopInfo", branch)["Data"]["FName"]);
        }

        [Fact]
        public void TheShopProfileIsSavedToTheShopAndItsStock()
        {
            // Renames the caller's shop 701. The last assert checks that the new name is copied
            // onto stock 7010 as well.
            var saved = Call("MiniManage/SetShopInfo", Owner, Form("FName", "总店(新)", "FManager", "孙", "FAddress", "新路8号"));
            Assert.Equal(1, (int)saved["Status"]);
            var info = Call("MiniManage/GetShopInfo", Owner)["Data"];
            Assert.Equal("孙", (string)info["FManager"]);
            Assert.Equal("总店(新)", (string)Scalar("select FName from t_Stock where FItemID = 7010"));
        }

        [Fact]
        public void AMemberIsSavedThroughTheErpThenListedAndShown()
        {
            // FItemID 0 asks for a new member. The new key comes back in Data.id and is used by
            // the list and detail calls below.
            var saved = Call("MiniManage/SetMemberInfo", Owner, Form("FItemID", "0", "FNumber", "M001", "FName", "会员甲", "FPhone", "13900000071",
                "FDiscount", "0.9", "FBirthday", "1990-05-06", "FSheFlag", "true", "FSheAmount", "100", "FSex", "1"));
            Assert.Equal(1, (int)saved["Status"]);
            long id = (long)saved["Data"]["id"];

            // "name" matches part of a name: searching for one character finds the member, and one
            // row on a page of 10 gives Page_Count 1.
            var list = Call("MiniManage/GetMemberList", Owner, Form("name", "甲", "page_index", "1", "page_size", "10"));
            Assert.Equal(id, (long)((JArray)list["Data"]).Single()["FItemID"]);
            Assert.Equal(1, (int)list["Page_Count"]);

            var member = Call("MiniManage/GetMemberInfo", Owner, Form("item_id", id.ToString()))["Data"];
            Assert.Equal("13900000071", (string)member["FPhone"]);
            // The detail call must hand back typed values: a decimal discount, a boolean flag and
            // a date, not just echoed strings.
            Assert.Equal(0.9m, (decimal)member["FDiscount"]);
            Assert.True((bool)member["FSheFlag"]);
            Assert.Equal(new DateTime(1990, 5, 6), (DateTime)member["FBirthday"]);
        }

        [Fact]
        public void SystemTextIsReadForTheManager()
        {
            // Clears the table first so exactly one row exists. The request with type 3 is
            // expected to return that row's contact field.
            Sql("delete from t_SystemInfo; insert into t_SystemInfo(privacy,about_us,contact) values (N'隐私',N'关于',N'联系')");
            Assert.Equal("联系", (string)Call("MiniManage/GetSystemInfo", Owner, Form("type", "3"))["Data"]["contact"]);
        }

        [Fact]
        public void AGoodsImageIsUploadedAndTheGoodsSavedListedAndShown()
        {
            // Uploads the same seven fixed bytes once for each file name given.
            JObject Upload(string route, params string[] names) => UploadBytes(route, new byte[] { 137, 80, 78, 71, 1, 2, 3 }, names);
            // Builds the multipart body by hand because Call only sends forms and JSON. Each name
            // becomes its own "file" part, and "catalog" names the target folder. The body is
            // posted straight through Client, with the owner's token in the shop_appid header.
            JObject UploadBytes(string route, byte[] bytes, params string[] names)
            {
                var form = new MultipartFormDataContent();
                foreach (var name in names) form.Add(new ByteArrayContent(bytes), "file", name);
                form.Add(new StringContent("/Upload/goods"), "catalog");
                var request = new HttpRequestMessage(HttpMethod.Post, "MiniManage/" + route) { Content = form };
                request.Headers.Add("shop_appid", Owner);
                return JObject.Parse(Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
            }
            // Uploads leave no connection to the ERP open: the saves after them go through.
            Upload("UploadFile", "cake.png");
            Upload("UploadFile", "cake.png");
            // Only this third response is checked. The first two uploads are there so that any
            // connection left open by an upload would show up as failures in the saves later in
            // the test.
            var upload = Upload("UploadFile", "cake.png");
            Assert.Equal(1, (int)upload["Status"]);
            string url = (string)upload["Data"]["url"];
            // The returned url is fetched back through the same Client and must yield exactly the
            // bytes sent.
            Assert.Equal(new byte[] { 137, 80, 78, 71, 1, 2, 3 }, Client.GetByteArrayAsync(url).Result);
            // Images uploaded at the same time each keep their own bytes.
            var images = Enumerable.Range(0, 6).Select(i => new byte[] { 137, 80, 78, 71, (byte)i }).ToArray();
            // Six uploads run on pool threads, each with a different last byte (0 to 5). Select
            // keeps order, so sent[i] belongs to images[i]. If two uploads shared a file name or
            // buffer, one url would return the other's bytes.
            var sent = images.Select(b => System.Threading.Tasks.Task.Run(() => (string)UploadBytes("UploadFile", b, "cake.png")["Data"]["url"])).ToArray();
            for (int i = 0; i < images.Length; i++) Assert.Equal(images[i], Client.GetByteArrayAsync(sent[i].Result).Result);

            // FGoodsImgList is sent as a comma-separated string (see the join further down); here
            // it holds the single uploaded url.
            var saved = Call("MiniManage/SetGoodsInfo", Owner, Form("FItemID", "0", "FNumber", "G001", "FCode", "6970001", "FName", "芝士蛋糕",
                "FUnitName", "个", "FPosPrice", "25", "FSelPrice", "28", "FDeleted", "1", "FGoodsImgList", url));
            Assert.Equal(1, (int)saved["Status"]);
            long id = (long)saved["Data"]["id"];

            // The barcode is passed in "name", so the goods search matches FCode too.
            var list = (JArray)Call("MiniManage/GetGoodsList", Owner, Form("name", "6970001", "page_index", "1", "page_size", "10"))["Data"];
            Assert.Equal(id, (long)list.Single()["FItemID"]);
            var goods = Call("MiniManage/GetGoodsInfo", Owner, Form("item_id", id.ToString()))["Data"];
            Assert.Equal(28m, (decimal)goods["FSelPrice"]);
            // The stored list comes back as a JSON array, not as the comma-separated string that
            // was sent.
            Assert.Equal(new[] { url }, ((JArray)goods["FGoodsImgList"]).Select(u => (string)u));
            // Seven images are all kept, in order.
            var seven = Enumerable.Range(1, 7).Select(i => url.Replace(".png", "-" + i + ".png")).ToArray();
            // Passing the existing id updates the goods record instead of creating a second one.
            Call("MiniManage/SetGoodsInfo", Owner, Form("FItemID", id.ToString(), "FNumber", "G001", "FCode", "6970001", "FName", "芝士蛋糕",
                "FUnitName", "个", "FPosPrice", "25", "FSelPrice", "28", "FDeleted", "1", "FGoodsImgList", string.Join(",", seven)));
            Assert.Equal(seven, ((JArray)Call("MiniManage/GetGoodsInfo", Owner, Form("item_id", id.ToString()))["Data"]["FGoodsImgList"]).Select(u => (string)u));

            // Several files are saved at once, each under its own path.
            var paths = ((JArray)Upload("UploadFiles", "a.png", "b.jpg")["Data"]).Select(p => (string)p).ToArray();
            Assert.Equal(2, paths.Distinct().Count());
            Assert.All(paths, p => Assert.StartsWith("/Upload/goods/", p));
            // Paths start with '/', so it is trimmed to resolve against Client's base address.
            // Both parts carried the same bytes, so the second file must hold them too.
            Assert.Equal(new byte[] { 137, 80, 78, 71, 1, 2, 3 }, Client.GetByteArrayAsync(paths[1].TrimStart('/')).Result);
        }

        [Fact]
        public void ABarcodeIsLookedUpInTheGoodsLibrary()
        {
            // Seeds the shared goods library, which GetSysGoodByCode looks up by exact barcode.
            Sql("insert into t_SysGoods(FCode,FName,FSpec,FUnitName,FPrice) values ('6901234567892',N'矿泉水','550ml',N'瓶',2)");
            var found = Call("MiniManage/GetSysGoodByCode", Owner, Form("code", "6901234567892"));
            Assert.Equal(1, (int)found["Status"]);
            Assert.Equal("矿泉水", (string)found["Data"]["FName"]);
        }

        [Fact]
        public void SuppliersAreSavedListedShownAndDeleted()
        {
            var saved = Call("MiniManage/SetSupplier", Owner, Form("FItemID", "0", "FName", "鲜奶供应", "FPhone", "021-1234", "FContacts", "周", "FAddress", "牧场路"));
            long id = (long)saved["Data"]["id"];
            Assert.Equal("周", (string)Call("MiniManage/GetSupplierInfo", Owner, Form("item_id", id.ToString()))["Data"]["FContacts"]);
            var list = Call("MiniManage/GetSupplierList", Owner, Form("name", "鲜奶", "page_index", "1", "page_size", "5"));
            Assert.Equal(id, (long)((JArray)list["Data"]).Single()["FItemID"]);

            // Type 3 on DeleteInfo deletes from the supplier table, as the empty list after it
            // confirms.
            var deleted = Call("MiniManage/DeleteInfo", Owner, Form("item_id", id.ToString(), "type", "3"));
            Assert.Equal(1, (int)deleted["Status"]);
            Assert.Empty((JArray)Call("MiniManage/GetSupplierList", Owner, Form("name", "鲜奶", "page_index", "1", "page_size", "5"))["Data"]);
            // Deleting it again finds nothing to delete, and the ERP's reason is the message.
            var again = Call("MiniManage/DeleteInfo", Owner, Form("item_id", id.ToString(), "type", "3"));
            Assert.Equal(0, (int)again["Status"]);
            Assert.Equal("记录不存在", (string)again["Message"]);
        }

        [Fact]
        public void BaseDataIsSavedThenListedPickedAndShown()
        {
            // Posts the given field pairs to a MiniManage save route and returns the new key from
            // Data.id.
            long Saved(string route, params string[] fields) => (long)Call("MiniManage/" + route, Owner, Form(fields))["Data"]["id"];
            long memberClass = Saved("SetMemberType", "FItemID", "0", "FName", "金卡", "FDiscount", "0.8", "FTypeID", "1");
            long goodsClass = Saved("SetGoodsType", "FItemID", "0", "FName", "烘焙", "FTypeID", "2");
            long rank = Saved("SetMemberRank", "FItemID", "0", "FName", "钻石");
            long timeClass = Saved("SetTimeType", "FItemID", "0", "FName", "洗车");
            // Sent as a JSON body. FClassID ties the card to the time class just saved, which
            // SelectItems uses below as parent_id.
            var card = Call("MiniManage/SetTimeInfo", Owner, body: "{\"FItemID\":0,\"FClassID\":" + timeClass + ",\"FNumber\":\"T01\",\"FName\":\"洗车十次卡\",\"FAmount\":200,\"FTime\":10,\"FDate1\":\"2026-01-01\",\"FDate2\":\"2026-12-31\",\"FState\":1}");
            Assert.Equal(1, (int)card["Status"]);

            // Maps each GetBaseItemList type code to the record saved above: 2 member class, 1
            // goods class, 4 rank, 7 time class. Contains is used because other tests may add rows
            // of the same kind.
            foreach (var (type, id, name) in new[] { ("2", memberClass, "金卡"), ("1", goodsClass, "烘焙"), ("4", rank, "钻石"), ("7", timeClass, "洗车") })
            {
                var list = (JArray)Call("MiniManage/GetBaseItemList?type=" + type + "&page_index=1&page_size=10", Owner)["Data"];
                Assert.Contains(list, r => (long)r["FItemID"] == id && (string)r["FName"] == name);
            }
            Assert.Equal(0.8m, (decimal)Call("MiniManage/GetBaseItemInfo", Owner, Form("item_id", memberClass.ToString(), "type", "2"))["Data"]["FDiscount"]);
            // Type 11 lists the cards under parent_id, here the single card filed under timeClass.
            var cards = (JArray)Call("MiniManage/SelectItems", Owner, Form("type", "11", "parent_id", timeClass.ToString(), "page_index", "1", "page_size", "10"))["Data"];
            long cardId = (long)cards.Single()["FItemID"];
            var shown = Call("MiniManage/GetBaseItemInfo", Owner, Form("item_id", cardId.ToString(), "type", "11"))["Data"];
            Assert.Equal(10, (int)shown["FTime"]);
            // The body gave no stock, yet the card is stored with 7010, the stock of the caller's
            // shop.
            Assert.Equal(7010L, (long)shown["FStockID"]);
            // A pick-list with nothing in it gives no list.
            Assert.Equal(JTokenType.Null, Call("MiniManage/SelectItems", Owner, Form("type", "11", "parent_id", "999", "page_index", "1", "page_size", "10"))["Data"].Type);
        }

        [Fact]
        public void StaffAreSavedAndANewUserLogsInWithTheirRights()
        {
            // An empty FItemID string, like 0 elsewhere, creates a new user.
            var user = Call("MiniManage/SetUserInfo", Owner, body: "{\"FItemID\":\"\",\"FName\":\"收银员\",\"FType\":1,\"FPassword\":\"pw9\",\"FTelephone\":\"13700000079\"}");
            Assert.Equal(1, (int)user["Status"]);
            long userId = (long)user["Data"]["id"];
            // No token is passed: the login itself takes the phone number as usercode, the
            // password, and a code obtained from the stub service for app 'wxmanage'.
            var login = Call("MiniManage/OnUserLogin", null, Form("usercode", "13700000079", "password", "pw9", "appid", "wxmanage",
                "code", StubCode("stub/wx/code?appid=wxmanage&user=cashier-phone")));
            // Data is an array; its first entry must be the user just created.
            Assert.Equal(userId, (long)login["Data"][0]["FUserID"]);

            // FUserID links the new employee to the user created above, and type 8 on
            // GetBaseItemInfo reads that link back.
            var employee = Call("MiniManage/SetEmployeeInfo", Owner, body: "{\"FItemID\":0,\"FName\":\"导购\",\"FTelephone\":\"13700000080\",\"FSalePer\":0.05,\"FUserID\":" + userId + "}");
            long employeeId = (long)employee["Data"]["id"];
            Assert.Equal(userId, (long)Call("MiniManage/GetBaseItemInfo", Owner, Form("item_id", employeeId.ToString(), "type", "8"))["Data"]["FUserID"]);

            var rights = Call("MiniManage/SetCashierAuthority", Owner, body: "{\"FUserID\":" + userId + ",\"mClearMoney\":true,\"mReturnPrs\":false,\"mMaxPr_Agio\":0.7}");
            Assert.Equal(1, (int)rights["Status"]);
            // The flag is stored in t_UserPower as the text "true", not as a bit.
            Assert.Equal("true", (string)Scalar("select mClearMoney from t_UserPower where FUserID = @p0", userId));
        }

        /// <summary>Pays the newest order of a type through the billing stand-in (the test's own call) and waits for the poll to settle it.</summary>
        static string PayNewestOrder(int type)
        {
            // The query sorts by FItemID descending so the latest bill of that type for shop 701
            // comes first.
            string billNo = (string)Scalar("select FBillNo from y_iPay where FCorpID = 701 and FType = @p0 order by FItemID desc", type);
            // Tells the payment stub on port 8091 that the bill was paid. The service only learns
            // of it by polling.
            Client.GetStringAsync("http://127.0.0.1:8091/stub/sxf/pay?ordNo=" + billNo).Wait();
            // Waits up to 60 × 500 ms, about 30 seconds, for FPay to leave 0. It returns either
            // way, so a payment that never settles fails the caller's asserts instead of hanging.
            for (int i = 0; i < 60 && Convert.ToInt32(Scalar("select FPay from y_iPay where FBillNo = @p0", billNo)) == 0; i++) System.Threading.Thread.Sleep(500);
            return billNo;
        }

        [Fact]
        public void APaidRenewalExtendsTheLicenceAndAnUnpaidOneNothing()
        {
            // A merchant record for shop 701 (provider 3) is needed before renewal orders can be
            // paid.
            Sql("insert into t_ShouKuanElfin(FCorpID,FProvider,FMerchantCode) values (701,3,'MNO701')");
            var products = (JArray)Call("MiniManage/GetRenewals", Owner)["Data"];
            // Product 1 comes back pre-checked in the renewal list, while product 6 does not.
            Assert.True((bool)products.Single(p => (long)p["FItemID"] == 1)["checked"]);
            Assert.False((bool)products.Single(p => (long)p["FItemID"] == 6)["checked"]);

            // One year of product 1 for 980, sent identically twice below.
            string order = "{\"openid\":\"o-owner\",\"total_fee\":980,\"years\":1,\"detaileds\":[{\"FItemID\":1,\"checked\":true}]}";
            var pay = Call("MiniManage/SetRenewalsPay", Owner, body: order);
            Assert.Equal(1, (int)pay["Status"]);
            Assert.Equal("0000", (string)pay["Data"]["code"]);
            // Read while only the first order exists, so no ordering is needed to pick it.
            string unpaid = (string)Scalar("select FBillNo from y_iPay where FCorpID = 701 and FType = 0");
            Call("MiniManage/SetRenewalsPay", Owner, body: order);

            // Pays the newest bill, the second order, and leaves the first unpaid.
            string paid = PayNewestOrder(0);
            // years = 1 moves the seeded end date of 2099-01-01 forward by one year, for both the
            // shop and product 1.
            Assert.Equal(new DateTime(2100, 1, 1), Convert.ToDateTime(Scalar("select FEndTime from t_Corpration where FItemID = 701")));
            Assert.Equal(new DateTime(2100, 1, 1), Convert.ToDateTime(Scalar("select FEndDate from t_CorpProduct where FCorpID = 701 and FProductID = 1")));
            // Exactly one product detail row is linked to the paid bill; the last check shows the
            // first bill still has FPay 0.
            Assert.Equal(1L, Convert.ToInt64(Scalar("select count(*) from t_CorpProductDetail d join y_iPay p on p.FItemID = d.FPayID where p.FBillNo = @p0", paid)));
            Assert.Equal(0, Convert.ToInt32(Scalar("select FPay from y_iPay where FBillNo = @p0", unpaid)));
        }

        [Fact]
        public void SmsCreditIsBoughtAndTheSignatureSet()
        {
            // Guarded because the renewal test inserts the same row and the two may run in either
            // order against one database.
            Sql("insert into t_ShouKuanElfin(FCorpID,FProvider,FMerchantCode) select 701,3,'MNO701' where not exists (select 1 from t_ShouKuanElfin where FCorpID = 701)");
            var account = Call("MiniManage/GetSmsData", Owner)["Data"];
            Assert.Equal(0, (int)account["FQty"]);
            // The fresh account has no credit yet, and its detail array has three entries.
            Assert.Equal(3, ((JArray)account["detail"]).Count);
            Call("MiniManage/SetSmsSignInfo", Owner, Form("FSmsSign", "【总店】"));

            var pay = Call("MiniManage/SetSmsOrderPay", Owner, body: "{\"openid\":\"o-owner\",\"total_fee\":100,\"total_qty\":1250}");
            Assert.Equal(1, (int)pay["Status"]);
            // SMS orders are stored as y_iPay type 2, so this pays the order just placed.
            PayNewestOrder(2);
            account = Call("MiniManage/GetSmsData", Owner)["Data"];
            // Paying adds the ordered total_qty of 1250 to the balance, and the signature set
            // earlier is kept.
            Assert.Equal(1250, (int)account["FQty"]);
            Assert.Equal("【总店】", (string)account["FSmsSign"]);
        }

        [Fact]
        public void ThePlatformSeesTheOrdersOfItsShopsByState()
        {
            Sql("insert into t_Goods(FItemID,FCorpID,FName,FSelPrice) values (7101,701,N'牛奶',5)");
            // The clerk logs in through the Business app, so the orders below belong to branch
            // 702.
            string branch = StaffLogin("wxmanage", "clerk", "pw", "Business");
            // Two orders of goods 7101 at price 5: 4 units (20) and 1 unit (5).
            long first = (long)Call("Business/AddOrderPay", branch, body: "{\"detail\":[{\"FItemID\":7101,\"FQty\":4,\"FPrice\":5}]}")["Data"]["id"];
            long second = (long)Call("Business/AddOrderPay", branch, body: "{\"detail\":[{\"FItemID\":7101,\"FQty\":1,\"FPrice\":5}]}")["Data"]["id"];
            // Moves only the second order to FCheckFlag 2 so the state filter has something to
            // exclude.
            Sql("update y_Pra_Master set FCheckFlag = 2 where KInterID = @p0", second);
            // Orders are dated now, so the report range is today only.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            JArray Orders(string state) => (JArray)Call("MiniManage/GetMallOrderList", Owner, Form("bill_type", "10", "bill_state", state,
                "star_date", today, "end_date", today, "page_index", "1", "page_size", "10"))["Data"];
            var all = Orders("-1");
            // State -1 lists both orders, newest first, each named by the shop that placed it,
            // although the owner asked at shop 701.
            Assert.Equal(new[] { second, first }, all.Select(o => (long)o["KInterID"]));
            Assert.Equal("分店", (string)all[0]["FCorpName"]);
            // State 0 leaves out the second order, whose FCheckFlag was set to 2.
            Assert.Equal(first, (long)Orders("0").Single()["KInterID"]);
        }

        [Fact]
        public void WarehouseBillsAreSavedListedAuditedOnceAndBookedOnStock()
        {
            Sql("insert into t_Goods(FItemID,FCorpID,FNumber,FName,FPurPrice,FDeleted) values (7201,701,'W01',N'面粉',2,1)");
            // Saves a bill of type 1 or 2 for goods 7201 at price 2. KInterID 0 means a new bill.
            long Bill(int type, int qty) => (long)Call("MiniManage/AddWarehous", Owner,
                body: "{\"FSupplierID\":0,\"FDataType\":" + type + ",\"KInterID\":0,\"FRemark\":\"进货\",\"detail\":[{\"FGoodsID\":7201,\"FQty\":" + qty + ",\"FPrice\":2}]}")["Data"]["id"];
            long billIn = Bill(1, 10);
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            var list = (JArray)Call("MiniManage/GetWarehousList", Owner, Form("star_date", today, "end_date", today, "checkflag", "-1", "data_type", "1", "page_index", "1", "page_size", "10"))["Data"];
            // The amount is quantity times price: 10 × 2 = 20.
            Assert.Equal(20m, (decimal)list.Single(b => (long)b["KInterID"] == billIn)["FAmount"]);
            var data = Call("MiniManage/GetBillData", Owner, Form("bill_type", "1", "bill_id", billIn.ToString()))["Data"];
            Assert.Equal(10m, (decimal)data["detail"][0]["mFQty"]);

            var audit = Call("MiniManage/SetBillAudit", Owner, Form("bill_id", billIn.ToString(), "bill_type", "1"));
            Assert.Equal(1, (int)audit["Status"]);
            // A second audit of the same bill is refused with the message shown, and an audit with
            // no bill_id returns Status 0.
            Assert.Equal("单据已审核", (string)Call("MiniManage/SetBillAudit", Owner, Form("bill_id", billIn.ToString(), "bill_type", "1"))["Message"]);
            Assert.Equal(0, (int)Call("MiniManage/SetBillAudit", Owner, Form("bill_type", "1"))["Status"]);
            // An audited type 2 bill of 3 units brings the stock down.
            Call("MiniManage/SetBillAudit", Owner, Form("bill_id", Bill(2, 3).ToString(), "bill_type", "2"));

            decimal Stock() => (decimal)((JArray)Call("MiniManage/GetStockTotal", Owner, Form("name", "W01", "page_index", "1", "page_size", "10"))["Data"]).Single()["FQty"];
            // 10 in minus 3 out leaves 7. GetBillGoods reports the same 7 as FStockQty.
            Assert.Equal(7m, Stock());
            Assert.Equal(7m, (decimal)((JArray)Call("MiniManage/GetBillGoods", Owner, Form("name", "面粉", "type", "1", "page_index", "1", "page_size", "10"))["Data"]).Single()["FStockQty"]);

            // A stock count sets what was counted.
            var count = Call("MiniManage/AddInventory", Owner, body: "{\"KInterID\":0,\"FRemark\":\"月末盘点\",\"detail\":[{\"FGoodsID\":7201,\"FQty\":5}]}");
            Assert.Equal(1, (int)count["Status"]);
            JArray Counts() => (JArray)Call("MiniManage/GetInventoryList", Owner, Form("star_date", today, "end_date", today, "checkflag", "-1", "page_index", "1", "page_size", "10"))["Data"];
            Assert.Equal(0, (int)Counts().Single()["FCheckFlag"]);
            // Finishing the count sets stock to the counted 5, replacing the 7 rather than adding
            // to it.
            Assert.Equal(1, (int)Call("MiniManage/SetInventoryAudit", Owner, Form("type", "false"))["Status"]);
            Assert.Equal(5m, Stock());
            Assert.Equal(1, (int)Counts().Single()["FCheckFlag"]);
            // The second call finds no pending count and returns the message shown.
            Assert.Equal("没有可完成的盘点数据。", (string)Call("MiniManage/SetInventoryAudit", Owner, Form("type", "false"))["Message"]);
        }

        [Fact]
        public void MemberReportsListRechargesAndTimeCardBalances()
        {
            // Seeds member 7501 with three deposits, R7501 (type 2, 2 May), C7501 (type 1, 3 May)
            // and R7502 (type 2, 1 June), plus two time cards with balances 8 and 5.
            Sql(@"insert into t_Member(FItemID,FCorpID,FClassID,FPhone,FNumber,FName) values (7501,701,0,'13500000001','M7501',N'会员丙');
                insert into t_MemberDeposit(FBillNo,FCorpID,FMemberID,FStockID,FDate,FDataType,FAmount,FLastAmount) values
                    ('R7501',0,7501,7010,'2026-05-02 10:00:00',2,100,100),('C7501',701,7501,7010,'2026-05-03 10:00:00',1,-30,70),('R7502',701,7501,7010,'2026-06-01 10:00:00',2,50,120);
                insert into t_MemberTime(FItemID,FCorpID,FStockID,FNumber,FName,FDeleted) values (7601,701,7010,'T7601',N'十次卡',1),(7602,701,7010,'T7602',N'五次卡',1);
                insert into t_MemberTimeDetail(FDetailID,FMemberID,FDate,FStartDate,FEndDate) values (7611,7501,'2026-05-02','2026-05-02','2026-12-31');
                insert into t_MemberTimeTotal(FMemberTimeID,FDetailID,FStockID,FQty,FPrice) values (7601,7611,7010,8,20),(7602,7611,7010,5,30)");
            var recharges = Call("MiniManage/RptRechargeRecord", Owner, Form("page_index", "1", "page_size", "10", "shop_id", "7010", "type", "2", "star_date", "2026-05-01", "end_date", "2026-05-31"));
            // Only R7501 matches type 2 in May. C7501 has type 1 and R7502 is in June. R7501 is
            // listed although its FCorpID is 0, with stock 7010 and the dates selecting it.
            Assert.Equal("R7501", (string)((JArray)recharges["Data"]).Single()["FBillNo"]);
            Assert.Equal("会员丙", (string)recharges["Data"][0]["FMemberName"]);

            var cards = Call("MiniManage/RptTimeInventory", Owner, Form("page_index", "1", "page_size", "1", "member_id", "7501"));
            // Page size 1 over the member's two cards gives two pages; page one holds the
            // five-time card.
            Assert.Equal(2, (int)cards["Page_Count"]);
            Assert.Equal("五次卡", (string)((JArray)cards["Data"]).Single()["FName"]);
            // Filtering by time_id returns card 7601 alone with its balance of 8.
            Assert.Equal(8, (int)((JArray)Call("MiniManage/RptTimeInventory", Owner, Form("page_index", "1", "page_size", "10", "time_id", "7601"))["Data"]).Single()["FQty"]);
        }

        [Fact]
        public void ClerkReportsGiveEachClerksCommissionOrOnlyMine()
        {
            // 7701 is the owner's own employee (user 71) at FSalePer 10, FPerType 1. 7702 is at 2,
            // FPerType 0. 7703 has FState 0. Bill 7802 is dated March.
            Sql(@"insert into t_Employee(FItemID,FCorpID,FUserID,FNumber,FName,FSalePer,FPerType,FState) values
                    (7701,701,71,'E1',N'店主本人',10,1,1),(7702,701,0,'E2',N'导购甲',2,0,1),(7703,701,0,'E3',N'不计',5,0,0);
                insert into t_CloudPos_Master(KInterID,FBillNo,FCorpID,FStockID,FDate) values (7801,'P7801',701,7010,'2026-04-10 10:00:00'),(7802,'P7802',701,7010,'2026-03-01 10:00:00');
                insert into t_CloudPos_Detail(MInterID,FGoodsID,mFQty,mFActualAmount,mFEmpID) values (7801,0,1,12,7701),(7801,0,2,24,7701),(7801,0,3,30,7702),(7801,0,1,50,7703),(7802,0,1,999,7701)");
            string[] april = { "page_index", "1", "page_size", "10", "shop_id", "7010", "star_date", "2026-04-01", "end_date", "2026-04-30" };
            var all = Call("MiniManage/RptDawEmploy", Owner, Form(april.Concat(new[] { "type", "0" }).ToArray()))["Data"];
            // 7703 (FState 0) and March bill 7802 drop out. 7701 earns 10% of 12 + 24 = 3.6, while
            // 7702 earns 2 per unit × 3 = 6, so FPerType 1 is a rate on the amount and 0 a sum per
            // unit.
            Assert.Equal(new long[] { 7701, 7702 }, all["detail"].Select(r => (long)r["FEmpID"]));
            Assert.Equal(new[] { 3.6, 6 }, all["detail"].Select(r => (double)r["FDawAmount"]));
            Assert.Equal(2, ((JArray)all["dchart"]).Count);

            var mine = Call("MiniManage/RptDawEmpDetail", Owner, Form(april.Concat(new[] { "type", "1" }).ToArray()))["Data"];
            // Type 1 keeps only the caller's employee 7701, one row per line: 10% of 12 = 1.2 and
            // of 24 = 2.4. They are sorted because row order is not asserted.
            Assert.Equal(new[] { "P7801", "P7801" }, mine.Select(r => (string)r["FBillNo"]));
            Assert.Equal(new[] { 1.2, 2.4 }, mine.Select(r => (double)r["FDawAmount"]).OrderBy(x => x));
        }

        [Fact]
        public void AnalysisReportsSumPosSalesByGoodsClassDayHourAndStore()
        {
            // Four February bills: 7821 to 7823 at shop 701, and 7824 at branch 702 on stock 7020.
            // Only biscuits (7912) have a stock row, 40.
            Sql(@"insert into t_GoodsClass(FItemID,FCorpID,FName) values (7901,701,N'饮品'),(7902,701,N'零食');
                insert into t_Goods(FItemID,FCorpID,FClassID,FNumber,FName) values (7911,701,7901,'G7911',N'咖啡'),(7912,701,7902,'G7912',N'饼干');
                insert into t_StockQty(FCorpID,FStockID,FGoodsID,FQty) values (701,7010,7912,40);
                insert into t_CloudPos_Master(KInterID,FBillNo,FCorpID,FStockID,FDate) values
                    (7821,'P7821',701,7010,'2026-02-03 09:15:00'),(7822,'P7822',701,7010,'2026-02-03 18:40:00'),(7823,'P7823',701,7010,'2026-02-05 09:30:00'),(7824,'P7824',702,7020,'2026-02-05 12:00:00');
                insert into t_CloudPos_Detail(MInterID,FGoodsID,mFQty,mFActualAmount) values
                    (7821,7911,2,30),(7821,7912,1,10),(7822,7911,1,15),(7823,7912,3,30),(7824,7911,4,60)");
            // shop_id 0 leaves the shop open, as the market report below lists both 7010 and 7020.
            var february = Form("page_index", "1", "page_size", "10", "shop_id", "0", "star_date", "2026-02-01", "end_date", "2026-02-28");

            var stock = (JArray)Call("MiniManage/RptStockAnalysis", Owner, february)["Data"];
            Assert.Equal(new[] { "饼干", "咖啡" }, stock.Select(r => (string)r["FName"]));
            Assert.Equal(40m, (decimal)stock[0]["FStockQty"]);
            // Biscuits sold 1 in P7821 and 3 in P7823, so 4.
            Assert.Equal(4m, (decimal)stock[0]["FSaleQty"]);

            var buying = Call("MiniManage/RptBuyingAnalysis", Owner, february)["Data"];
            Assert.Equal(new[] { "饮品", "零食" }, buying["detail"].Select(r => (string)r["FClassName"]));
            Assert.Equal(new[] { "2026-02-03", "2026-02-05" }, buying["dchart"].Select(r => (string)r["FDate"]));
            // Three bills, not four: branch bill 7824 is left out. The average is (40 + 15 + 30) /
            // 3 = 85 / 3, compared to 2 places.
            Assert.Equal(3, (int)buying["total"]["FBillCount"]);
            Assert.Equal(85m / 3, (decimal)buying["total"]["FAvgAmount"], 2);

            var flow = (JArray)Call("MiniManage/RptBuyingFlow", Owner, february)["Data"];
            // The totals match shop 701's day sums: 3 Feb is 40 + 15 = 55 and 5 Feb is 30, without
            // the branch's 60.
            Assert.Equal(new[] { 30m, 55m }, flow.Select(r => (decimal)r["FAmount"]));
            var hours = (JArray)Call("MiniManage/RptAnalysisTime", Owner, february)["Data"];
            Assert.Equal(new[] { 9, 18 }, hours.Select(r => (int)r["FHour"]));
            // Hour 9 holds P7821 and P7823, and hour 18 holds P7822. Branch bill 7824 at 12:00
            // adds no hour.
            Assert.Equal(2, (int)hours[0]["FBillCount"]);

            var market = Call("MiniManage/RptMarketAnalysis", Owner, february)["Data"];
            Assert.Equal(new long[] { 7010, 7020 }, market["detail"].Select(r => (long)r["FStockID"]));
            Assert.Equal("分店", (string)market["dchart"][1]["FStockName"]);
        }

        [Fact]
        public void SalesReportsSumPosBillsByGoodsBillPayMethodAndDay()
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // Bill 7833 is dated today at 08:00 via @p0, which keeps it out of the January range
            // but puts it in the daily report.
            Sql(@"insert into t_GoodsClass(FItemID,FCorpID,FNumber,FName) values (7931,701,'C1',N'茶饮'),(7932,701,'C2',N'膨化');
                insert into t_Goods(FItemID,FCorpID,FClassID,FNumber,FName) values (7921,701,7931,'G7921',N'红茶'),(7922,701,7932,'G7922',N'薯片');
                insert into t_Payment(FItemID,FCorpID,FClassID,FName) values (1,701,1,N'现金'),(2,701,2,N'微信');
                insert into t_CloudPos_Master(KInterID,FBillNo,FCorpID,FStockID,FDate) values
                    (7831,'P7831',701,7010,'2026-01-10 10:00:00'),(7832,'P7832',701,7010,'2026-01-11 15:00:00'),(7833,'P7833',701,7010,@p0);
                insert into t_CloudPos_Detail(MInterID,FGoodsID,mFQty,mFActualAmount) values (7831,7921,2,20),(7831,7922,1,8),(7832,7921,1,10),(7833,7922,5,40);
                insert into t_CloudPos_Pay(MInterID,FPayID,mFPayAmount) values (7831,1,28),(7832,2,10),(7833,1,40)", today + " 08:00:00");
            string[] january = { "page_index", "1", "page_size", "10", "shop_id", "7010", "star_date", "2026-01-01", "end_date", "2026-01-31" };
            JToken Report(string route, params string[] more) => Call("MiniManage/" + route, Owner, Form(january.Concat(more).ToArray()))["Data"];

            Assert.Equal(new[] { "红茶", "薯片" }, Report("RptGoodsSort", "type", "0", "name", "").Select(r => (string)r["FName"]));
            // The name filter matches part of a name; only the January crisps line of 8 counts,
            // not today's 40.
            Assert.Equal(8m, (decimal)Report("RptGoodsSort", "type", "0", "name", "薯").Single()["FAmount"]);
            Assert.Equal(new[] { "茶饮", "膨化" }, Report("RptGoodsSort", "type", "1", "name", "").Select(r => (string)r["FName"]));

            // Cash detail lists January bills newest first, and "7831" matches part of a bill
            // number.
            Assert.Equal(new[] { "P7832", "P7831" }, Report("RptCashDetail", "bill_no", "").Select(r => (string)r["FBillNo"]));
            Assert.Equal(28m, (decimal)Report("RptCashDetail", "bill_no", "7831").Single()["FPayAmount"]);
            Assert.Equal(new[] { "现金", "微信" }, Report("RptPayAnalysis").Select(r => (string)r["FPayName"]));

            // No dates are given: today's total is bill 7833's 40, and the week series ends with
            // today.
            var daily = Call("MiniManage/RptBusinessDaily", Owner, Form("shop_id", "7010"))["Data"];
            Assert.Equal(40m, (decimal)daily["data_today"]["FAmount"]);
            Assert.Equal(today, (string)daily["data_week"].Last()["FDate"]);
        }

        [Fact]
        public void TheCashSummaryListsEachShiftsTakingsPerPaymentClass()
        {
            // Shift 7841 has two bills paying 30 + 10 in cash and 12.5 by coupon. Shift 7842 has
            // no bills. Shift 7843 has one bill paying 28 in cash.
            Sql(@"insert into t_PaymentClass(FItemID,FName,FieldName) values (1,N'现金','FPayAmount1'),(2,N'移动支付','FPayAmount2'),(20,N'其它','FPayAmount20');
                insert into t_Payment(FItemID,FCorpID,FClassID,FName) values (11,701,1,N'现金'),(12,701,20,N'团购券');
                insert into t_CloudPos_Class(KInterID,FBillNo,FCorpID,FStockID,FUserID,FBeginTime,FEndTime) values
                    (7841,'B7841',701,7010,71,'2025-12-01 08:00:00','2025-12-01 20:00:00'),(7842,'B7842',701,7010,71,'2025-12-02 08:00:00','2025-12-02 20:00:00'),
                    (7843,'B7843',701,7010,71,'2025-12-03 08:00:00','2025-12-03 20:00:00');
                insert into t_CloudPos_Master(KInterID,FBillNo,FCorpID,FStockID,FClassID,FDate) values
                    (7851,'P7851',701,7010,7841,'2025-12-01 09:00:00'),(7852,'P7852',701,7010,7841,'2025-12-01 10:00:00'),(7853,'P7853',701,7010,7843,'2025-12-03 10:00:00');
                insert into t_CloudPos_Pay(MInterID,FPayID,mFPayAmount) values (7851,11,30),(7851,12,12.5),(7852,11,10),(7853,11,28)");
            var shifts = (JArray)Call("MiniManage/RptCashSummary", Owner, Form("page_index", "1", "page_size", "10", "shop_id", "7010", "bill_no", "", "star_date", "2025-12-01", "end_date", "2025-12-31"))["Data"];
            // The shift without takings is left out; one with cash only is kept.
            Assert.Equal(new[] { "B7843", "B7841" }, shifts.Select(s => (string)s["FClassNo"]));
            // Amounts come back with two decimals, and shift 7841 sums its cash over both bills to
            // 40.00.
            Assert.Equal(new[] { "现金 28.00" }, shifts[0]["FPayList"].Select(p => p["FPayName"] + " " + p["FAmount"]));
            Assert.Equal(new[] { "现金 40.00", "团购券 12.50" }, shifts[1]["FPayList"].Select(p => p["FPayName"] + " " + p["FAmount"]));
        }
    }
}

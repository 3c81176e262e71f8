/*
 * Drives the CloudPos terminal routes as a logged-in terminal of corp 1201 and checks the results
 * in answers, reports and the database. The static constructor seeds the corps, users and goods
 * and logs in once. The helpers then wrap each request as Base64 JSON in DataInfo and add the
 * terminal's corp, stock and user ids taken from that login. All tests share one database, so one
 * test's sales and stock moves can appear in another's reports. That is why some asserts check a
 * lower bound or a before-and-after difference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WelleNex.BLL;
using Xunit;
using static WelleNex.Tests.Api;

namespace WelleNex.Tests
{
    /// <summary>The POS terminals (CloudPos controller): a terminal of store 12010 (corp 1201) that logged in.</summary>
    public class CloudPosTests
    {
        /// <summary>
        /// Holds the first row of the login answer. Row reads FCorpID, FStockID and FUserID from
        /// it, so the login must succeed before any test can build a request.
        /// </summary>
        static readonly JToken Terminal;

        static CloudPosTests()
        {
            // Corp 1202's licence end date is already past, which drives the expired-login case.
            // Both users store the password in the form Security.Encrypt produces, passed as @p0.
            // Coffee 12101 sells at 12 with a cost of 5, which the profit check relies on.
            Sql(@"insert into t_MiniSetting values ('wxpos','secret12');
                insert into t_Corpration(FItemID,FParentID,FStockID,FName,FEndTime) values (1201,0,12010,N'收银店','2099-01-01'),(1202,0,12020,N'过期收银店','2020-01-01');
                insert into t_Stock(FItemID,FCorpID,FName) values (12010,1201,N'收银店');
                insert into t_User(FItemID,FCorpID,FNumber,FName,FPassword) values (121,1201,'pos1',N'收银员',@p0),(122,1202,'pos2',N'过期',@p0);
                insert into t_GoodsClass(FItemID,FCorpID,FNumber,FName) values (12001,1201,'C1',N'饮品');
                insert into t_Goods(FItemID,FCorpID,FClassID,FNumber,FName,FPosPrice,FPurPrice,FDeleted) values
                    (12101,1201,12001,'P1',N'咖啡',12,5,1),(12102,1201,12001,'P2',N'可可',8,3,1)", Security.Encrypt("pw"));
            Terminal = Pos("UserLogin", new { user_no = "pos1", user_password = "pw" })["Data"][0];
        }

        /// <summary>Calls a POS route with DataInfo, Base64 of a JSON array of the row (none for null), as a terminal sends it.</summary>
        static JObject Pos(string route, object row)
        {
            // A null row sends an empty array, which SetBillData answers with Status 0.
            string dataInfo = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(row == null ? new object[0] : new[] { row })));
            // UserId is always 121, and no shop_appid token is sent.
            return Call("CloudPos/" + route, null, Form("UserId", "121", "DataInfo", dataInfo));
        }

        /// <summary>The terminal's ids with more fields.</summary>
        static Dictionary<string, object> Row(params object[] pairs)
        {
            // Pairs are written after these keys, so a pair with the same name replaces the
            // terminal's id.
            var row = new Dictionary<string, object> { ["FCorpID"] = (int)Terminal["FCorpID"], ["FStockID"] = (long)Terminal["FStockID"], ["FUserID"] = (int)Terminal["FUserID"] };
            for (int i = 0; i + 1 < pairs.Length; i += 2) row[(string)pairs[i]] = pairs[i + 1];
            return row;
        }

        /// <summary>The rows of a list or report answer (FResultValue, Base64 of their JSON).</summary>
        static JArray Rows(JObject report) => JArray.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)report["FResultValue"])));

        /// <summary>
        /// Posts one sale of goods 12101, with master, detail and payment rows each serialized to a
        /// JSON string inside the row. The unit price is amount / qty, e.g. 36 / 3 = 12. Resending
        /// the same key and local id returns the bill already saved.
        /// </summary>
        static JObject Sale(string key, int localId, decimal qty, decimal amount, int payId = 1, long memberId = 0) => Pos("SetPosBillData", new
        {
            PosMaster = JsonConvert.SerializeObject(new[] { Row("FBillKey", key, "FBillNo", "L" + localId, "FDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "FMemberID", memberId,
                "FQty", qty, "FAmount", amount, "FRealAmount", amount, "FCostAmount", 0, "KInterID", localId, "FPoint", 0, "FEmItemID", 0, "FClassID", 0) }),
            PosDetail = JsonConvert.SerializeObject(new[] { new { FGoodsID = 12101, FQty = qty, FPrice = amount / qty, FActualPrice = amount / qty, FAmount = amount, FActualAmount = amount, FDataType = 0, FEmItemID = 0 } }),
            PosPay = JsonConvert.SerializeObject(new[] { new { FPayID = payId, FAmount = amount, FPayAmount = amount } }),
        });

        /// <summary>
        /// Posts a warehouse or stock-count bill whose lines are priced at 2, so 10 and 5 units
        /// make 30. A repeated FTimestamp returns the existing bill, so each test uses its own
        /// timestamp.
        /// </summary>
        static JObject Bill(long timestamp, int type, params (int goods, decimal qty)[] lines) => Pos("SetBillData", Row("FTimestamp", timestamp, "FObjectID", 0, "FDataType", type,
            "DataDetail", JsonConvert.SerializeObject(lines.Select(l => new { FItemID = l.goods, FQty = l.qty, FPrice = 2, FAmount = l.qty * 2 }))));

        /// <summary>
        /// Reads the full stock list for the terminal's store and takes the FQty of one goods id.
        /// Single throws if that goods has no row.
        /// </summary>
        static decimal Stock(long goodsId) => (decimal)Rows(Pos("GetStockTotal", Row("FNumber", "", "FClassID", 0))).Single(r => (long)r["FItemID"] == goodsId)["FQty"];

        [Fact]
        public void ATerminalLogsInOnlyWithItsPasswordAndARunningLicenceAndGetsItsErpUrl()
        {
            Assert.Equal(121, (int)Terminal["FUserID"]);
            // The login row carries the password as plain "pw", not in the encrypted form it was
            // stored in.
            Assert.Equal("pw", (string)Terminal["FPassword"]);
            Assert.Equal("用户名或密码错误", (string)Pos("UserLogin", new { user_no = "pos1", user_password = "pw9" })["Message"]);
            // pos2 gives the right password, so this message comes from corp 1202's expired
            // licence.
            Assert.Equal("软件授权已到期，请续费", (string)Pos("UserLogin", new { user_no = "pos2", user_password = "pw" })["Message"]);

            string url = (string)Pos("GetMainWebUrl", Row("FPassword", "pw"))["Data"];
            // The URL comes back wrapped twice: Base64 on the outside, and inside it text that
            // Security.Decrypt turns into a one-row JSON array.
            var decoded = JArray.Parse(Security.Decrypt(Encoding.UTF8.GetString(Convert.FromBase64String(url))));
            Assert.Equal("http://127.0.0.1:8091/erp", (string)decoded.Single()["FMainWebService"]);
            // A wrong password gets Status 0 instead of the URL.
            Assert.Equal(0, (int)Pos("GetMainWebUrl", Row("FPassword", "pw9"))["Status"]);
        }

        [Fact]
        public void BaseDataIsDownloadedByKindAndPage()
        {
            // FLastID pages past a given id. Starting after 12101, the first goods row is 12102,
            // and Count matches the number of rows returned.
            var goods = Pos("GetPosBaseInfo", Row("FDatatype", 1, "FPageIndex", 0, "FLastID", 12101));
            Assert.Equal(12102L, (long)goods["Data"]["rows"][0]["FItemID"]);
            Assert.Equal((int)goods["Count"], ((JArray)goods["Data"]["rows"]).Count);
            Assert.Empty((JArray)Pos("GetPosBaseInfo", Row("FDatatype", 1, "FPageIndex", 1))["Data"]["rows"]);
            // Kind 3 lists the corp's users, here only user 121, with its password readable.
            Assert.Equal("pw", (string)Pos("GetPosBaseInfo", Row("FDatatype", 3, "FPageIndex", 0))["Data"]["rows"].Single()["FPassword"]);
            Assert.Contains(Pos("GetBaseInfo", Row("FDataType", "1", "FNumber", "", "FPageIndex", 0))["Data"], c => (string)c["FName"] == "饮品");
        }

        [Fact]
        public void AShiftIsOpenedTakesTheSalesAndIsHandedOver()
        {
            // FClassID 0 asks for the open shift. It opens one when none exists, and a second call
            // returns the same shift, as the next two asserts show.
            long shift = (long)Pos("SetPosClass", Row("FClassID", 0))["Data"]["KInterID"];
            Assert.Equal(shift, (long)Pos("GetPosClass", Row("FClassID", 0))["Data"]["KInterID"]);
            Assert.Equal(shift, (long)Pos("SetPosClass", Row("FClassID", 0))["Data"]["KInterID"]);
            Sale("shift-1", 1, 1, 12);
            Sale("shift-2", 2, 2, 24);
            // The two sales above give 2 bills totalling 12 + 24 = 36.
            var listed = Pos("GetPosClassList", Row("FClassID", shift))["Data"].Single();
            Assert.Equal(2, (int)listed["FBillCount"]);
            Assert.Equal(36m, (decimal)listed["FAmount"]);

            // Passing the shift's own id hands it over. Afterwards no open shift is found (Status
            // 0), and the listed shift has an end time.
            Pos("SetPosClass", Row("FClassID", shift));
            Assert.Equal(0, (int)Pos("GetPosClass", Row("FClassID", 0))["Status"]);
            Assert.NotEqual(JTokenType.Null, Pos("GetPosClassList", Row("FClassID", shift))["Data"][0]["FEndTime"].Type);
        }

        [Fact]
        public void SalesBillsAreSavedOnceEachWithTheirLinesAndShowInTheReports()
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            var first = Sale("sale-1", 11, 3, 36);
            long firstId = (long)first["Data"]["FBillID"];
            long second = (long)Sale("sale-2", 12, 1, 12)["Data"]["FBillID"];
            Assert.NotEqual(firstId, second);
            // Resending sale-1 returns its first id and does not add its lines again, so the
            // detail quantity stays 3, not 6.
            Assert.Equal(firstId, (long)Sale("sale-1", 11, 3, 36)["Data"]["FBillID"]);
            Assert.Equal(3m, Convert.ToDecimal(Scalar("select sum(mFQty) from t_CloudPos_Detail where MInterID = @p0", firstId)));
            // sThreadID is the bill key and the local bill number joined by an underscore, and
            // FCBillID returns the local id 11.
            var check = Call("CloudPos/CheckPosBill", null, Form("sThreadID", "sale-1_L11", "mCorpID", "1201"));
            Assert.Equal(11L, (long)check["Data"]["FCBillID"]);
            Assert.Equal("单据不存在", (string)Call("CloudPos/CheckPosBill", null, Form("sThreadID", "no-such-key", "mCorpID", "1201"))["Message"]);
            var orderNo = Pos("GetBillOrderNo", Row())["Data"];
            // Order numbers begin with 5 followed by today's date, and each call yields a new
            // KInterID.
            Assert.StartsWith("5" + DateTime.Now.ToString("yyyyMMdd"), (string)orderNo["FBillNo"]);
            Assert.NotEqual((long)orderNo["KInterID"], (long)Pos("GetBillOrderNo", Row())["Data"]["KInterID"]);

            // The POS profit report and the manager's goods report read the same sales.
            var coffee = Rows(Pos("GetPosDataSum", Row("FDate1", today, "FDate2", today, "FPageIndex", 0))).Single(r => (long)r["FItemID"] == 12101);
            // Other tests may also sell coffee today, so the quantity is at least the 3 + 1 sold
            // here. Profit per unit is price 12 minus cost 5, which is 7.
            Assert.True((decimal)coffee["FQty"] >= 4);
            Assert.Equal((decimal)coffee["FQty"] * 7, (decimal)coffee["FProfit"]);
            // The manager report needs a staff token from a login through the wxpos setting seeded
            // above, and it is filtered to store 12010 and the coffee's name.
            var sorted = (JArray)Call("MiniManage/RptGoodsSort", StaffLogin("wxpos", "pos1", "pw"), Form("page_index", "1", "page_size", "10", "shop_id", "12010",
                "star_date", today, "end_date", today, "type", "0", "name", "咖啡"))["Data"];
            Assert.Equal((decimal)coffee["FAmount"], (decimal)sorted.Single()["FAmount"]);
        }

        [Fact]
        public void AStockCountIsListedThenEndedOnceAndSetsTheCountedStock()
        {
            // Type 4 is a stock count. Its two lines for 12102 (6 and 1) are listed as entries of
            // that count, in the order they were sent.
            long count = (long)Bill(7001, 4, (12102, 6), (12102, 1))["Data"]["KInterID"];
            var counts = Pos("GetPosDataList", Row("FDataType", 3, "FNumber", "", "FEntryID", count, "FPageIndex", 0));
            Assert.Equal(new[] { 6m, 1m }, Rows(counts).Select(r => (decimal)r["mFQty"]));
            Assert.Equal(1, (int)Pos("SetStockCheckEnd", Row("FDataType", 0))["Status"]);
            // Ending the count sets the stock of 12102 to the counted 6 + 1 = 7.
            Assert.Equal(7m, Stock(12102));
            // A second end finds no open count and answers with a message instead.
            Assert.Equal("没有可完成的盘点数据", (string)Pos("SetStockCheckEnd", Row("FDataType", 0))["Message"]);
            // Listing kind 1 answers with a result field of "fail".
            Assert.Equal("fail", (string)Pos("GetPosDataList", Row("FDataType", 1, "FNumber", "", "FPageIndex", 0))["result"]);
        }

        [Fact]
        public void WarehouseBillsAreSavedOnceAuditedOnceAndBookedOnStock()
        {
            // The stock of 12101 depends on earlier tests, so only the change is checked.
            decimal before = Stock(12101);
            long bill = (long)Bill(7101, 1, (12101, 10), (12101, 5))["Data"]["KInterID"];
            // The same timestamp returns the existing bill rather than creating a second one.
            Assert.Equal(bill, (long)Bill(7101, 1, (12101, 10), (12101, 5))["Data"]["KInterID"]);
            Assert.Equal(0, (int)Pos("SetBillData", null)["Status"]);
            var listed = Rows(Pos("GetBillDataList", Row("FDate1", "", "FDate2", "", "FCheckFlag", 0, "FBillType", 1, "FBillNo", "", "FPageIndex", 0)));
            // Both lines are priced at 2: (10 + 5) * 2 = 30.
            Assert.Equal(30m, (decimal)listed.Single(r => (long)r["KInterID"] == bill)["FAmount"]);

            Assert.Equal(1, (int)Pos("SetBillCheck", Row("KInterID", bill, "FDataType", 1))["Status"]);
            // A second audit of the same bill gets Status 0, so the stock is booked only once:
            // before + 15.
            Assert.Equal(0, (int)Pos("SetBillCheck", Row("KInterID", bill, "FDataType", 1))["Status"]);
            Assert.Equal(before + 15, Stock(12101));
        }

        [Fact]
        public void MembersAreCreatedOnceThroughTheMemberHostAndFoundByCard()
        {
            var created = Pos("SetMemberInfo", Row("FClassID", 0, "FNumber", "VIP1201", "FName", "王五", "FPhone", "13900012010", "FDiscount", 0.95, "FSex", 1));
            Assert.Equal(1, (int)created["Status"]);
            Assert.Equal(1L, Convert.ToInt64(Scalar("select count(*) from t_Member where FCorpID = 1201 and FNumber = 'VIP1201' and FName = N'王五'")));
            // The same card number again finds that member here rather than asking the member host for a second one.
            var again = Pos("SetMemberInfo", Row("FClassID", 0, "FNumber", "VIP1201", "FName", "王五"));
            Assert.Equal((long)created["Data"][0]["FItemID"], (long)again["Data"][0]["FItemID"]);
            // After the second call there is still one row for the card.
            Assert.Equal(1L, Convert.ToInt64(Scalar("select count(*) from t_Member where FCorpID = 1201 and FNumber = 'VIP1201'")));

            // The lookup by FNumber also matches the phone number given when the member was
            // created.
            Assert.Equal("王五", (string)Pos("GetMemberInfo_Api", Row("FNumber", "13900012010"))["Data"].Single()["FName"]);
            Assert.Equal("会员不存在", (string)Pos("GetMemberInfo_Api", Row("FNumber", "VIP9999"))["Message"]);
        }

        [Fact]
        public void DepositsWithTheirGiftPayForSalesAndAreRefundedOnce()
        {
            Sql("insert into t_Member(FItemID,FCorpID,FClassID,FNumber,FName,FAmount) values (12501,1201,0,'VIP12501',N'赵六',0)");
            // The gift is added to the balance: 100 + 10 = 110.
            var deposit = Pos("SetMemberDeposit", Row("FMemberID", 12501, "FPayID", 1, "FAmount", 100, "FGiveAmt", 10, "FDataType", 0));
            Assert.Equal(110m, (decimal)deposit["Data"]["FAmount"]);
            // An unknown member id fails with a message about the order status.
            Assert.Equal("获取订单状态失败", (string)Pos("SetMemberDeposit", Row("FMemberID", 99999, "FPayID", 1, "FAmount", 100, "FDataType", 0))["Message"]);
            // The deposit's FDataType 2 row supplies the bill number that the refund takes as
            // FBillID.
            string billNo = (string)Scalar("select FBillNo from t_MemberDeposit where FMemberID = 12501 and FDataType = 2");

            // The refund takes back the deposit together with its gift, leaving 110 - 110 = 0. The
            // next call refuses to refund the same deposit again.
            Assert.Equal(0m, (decimal)Pos("SetMemberRefund", Row("FBillID", long.Parse(billNo)))["Data"]["FAmount"]);
            Assert.Equal("该充值已退款", (string)Pos("SetMemberRefund", Row("FBillID", long.Parse(billNo)))["Message"]);

            Pos("SetMemberDeposit", Row("FMemberID", 12501, "FPayID", 1, "FAmount", 50, "FGiveAmt", 0, "FDataType", 0));
            // Pay id 2 pays from the member balance, leaving 50 - 24 = 26.
            Assert.Equal(26m, (decimal)Sale("member-1", 21, 2, 24, payId: 2, memberId: 12501)["Data"]["FMemberAmt"]);
            // 36 is more than the 26 left, so this sale is refused.
            Assert.Equal("会员余额不足", (string)Sale("member-2", 22, 3, 36, payId: 2, memberId: 12501)["Message"]);
            // The manager's member report lists the two recharges, the refund and the spending.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            var records = (JArray)Call("MiniManage/RptRechargeRecord", StaffLogin("wxpos", "pos1", "pw"), Form("page_index", "1", "page_size", "20", "shop_id", "12010",
                "type", "0", "star_date", today, "end_date", today))["Data"];
            // Only this member's rows are compared, and their types are sorted, so the report's
            // row order does not matter.
            Assert.Equal(new[] { 1, 2, 2, 3 }, records.Where(r => (long)r["FMemberID"] == 12501).Select(r => (int)r["FDataType"]).OrderBy(t => t));
        }

        [Fact]
        public void GoodsAndTheirClassesAreSavedAndBarcodesFoundInTheLibrary()
        {
            Sql("insert into t_SysGoods(FCode,FName,FSpec,FUnitName,FPrice) values ('6912010000001',N'苏打水','330ml',N'罐',4)");
            // The barcode is looked up in t_SysGoods, not in corp 1201's goods, and this call
            // sends no terminal ids.
            Assert.Equal("苏打水", (string)Pos("GetSysGoodsInfo", new { FCode = "6912010000001" })["Data"].Single()["FName"]);
            Assert.Equal("商品库中没有此条码", (string)Pos("GetSysGoodsInfo", new { FCode = "6912010000009" })["Message"]);

            var type = Pos("SetGoodsTypeInfo", Row("FItemID", 0, "FParentID", 0, "FNumber", "C9", "FName", "汽水", "FFreshType", 0));
            long classId = (long)type["Data"].Single()["FItemID"];
            // A second class with the number C9 is refused with Status 0.
            Assert.Equal(0, (int)Pos("SetGoodsTypeInfo", Row("FItemID", 0, "FParentID", 0, "FNumber", "C9", "FName", "重复", "FFreshType", 0))["Status"]);

            // SetGoodsInfo takes its row as a JSON body rather than Base64 DataInfo, so the ids
            // are set by hand. ImagFile0 comes back as the goods image.
            var goods = Call("CloudPos/SetGoodsInfo", null, body: JsonConvert.SerializeObject(new { FItemID = 0, FCorpID = 1201, FUserID = 121, FClassID = classId, FCode = "6912010000001",
                FNumber = "P9", FName = "苏打水", FPosPrice = 4.5m, ImagFile0 = "/img/soda.png" }));
            Assert.Equal("/img/soda.png", (string)goods["Data"].Single()["FGoodImg"]);
            Assert.Equal(4.5m, Convert.ToDecimal(Scalar("select FPosPrice from t_Goods where FCorpID = 1201 and FNumber = 'P9'")));
        }
    }
}

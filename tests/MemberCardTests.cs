/*
 * Drives the member-card and member-shop HTTP endpoints end to end against corp 811, whose rows
 * are seeded once in the static constructor. Most tests sign in through CardLogin, which first
 * runs the mall login for a stub WeChat user and then trades a second stub code at
 * MemberCard/OnLogin for the mSystemAppID token; member, corp and shop ids are read back out of
 * that token with GetSystemAppID. Card posts a form to a MemberCard route with that token in a
 * header and parses the JSON reply. Tests seed or change rows with Sql, check the reply, and read
 * the database back with Scalar where the reply alone proves too little. The seed and database are
 * shared, so each test uses its own user names and item ids.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using WelleNex.BLL;
using WelleNex.Model;
using Xunit;
using static WelleNex.Tests.Api;

namespace WelleNex.Tests
{
    /// <summary>The member-card mini-program (MemberCard and MemberShop controllers), on store 811 (bk811).</summary>
    public class MemberCardTests
    {
        /// <summary>
        /// Runs once, before the first use of the class. It seeds the app id, corp 811 with stock
        /// 8110 and its business key, the corp's system parameters, and two mall goods. Goods 8701
        /// has a product image and 8702 has an empty one. It also seeds staff user 8120, whose
        /// password is stored through Security.Encrypt so that StaffLogin can sign in with "pw".
        /// </summary>
        static MemberCardTests()
        {
            Sql(@"insert into t_MiniSetting values ('wxcard','secret4');
                insert into t_Corpration(FItemID,FParentID,FStockID,FNumber,FName,FBusinessKey,FEndTime) values (811,0,8110,'S811',N'会员店','bk811','2099-01-01');
                insert into t_Stock(FItemID,FCorpID,FName) values (8110,811,N'会员店');
                insert into t_SystemPara(FCorpID,FMiniProgramName,FMiniBGK) values (811,N'会员小程序','/bg/811.png');
                insert into t_Goods(FItemID,FCorpID,FClassID,FName,FPosPrice,FDeleted) values (8701,811,0,N'积分杯',100,1),(8702,811,0,N'积分伞',200,1);
                insert into t_GoodsDetail(FItemID,FGoodImg,FProImage) values (8701,'/g/cup.png','/g/cup.png'),(8702,'/g/umb.png','');
                insert into t_GoodsMall(FGoodsID,FCorpID,FMallFlag) values (8701,811,1),(8702,811,1);
                insert into t_User(FItemID,FCorpID,FNumber,FName,FPassword) values (8120,811,'card-staff',N'店员',@p0)", Security.Encrypt("pw"));
        }

        /// <summary>A shopper who came through the mall, then opened the member card at store bk811.</summary>
        static string CardLogin(string user)
        {
            // The mall login runs first and binds this WeChat user to corp 811 and stock 8110. The
            // card login below builds its code from the same user string.
            Call("Mall/OnUserLogin", null, Form("appid", "wxcard", "code", StubCode("stub/wx/code?appid=wxcard&user=" + user), "CorpId", "811", "FStockID", "8110"));
            // The scene carries bk811, the business key seeded for corp 811. The token from this
            // login is later checked to hold CorpID 811.
            var login = Call("MemberCard/OnLogin", null, Form("appid", "wxcard", "code", StubCode("stub/wx/code?appid=wxcard&user=" + user), "scene", "bk811"));
            Assert.Equal("登录成功", (string)login["Message"]);
            // Later calls send this token in the mSystemAppID header, and tests decode the member,
            // corp and shop ids from it.
            return (string)login["Data"]["mSystemAppID"];
        }

        /// <summary>
        /// form is a flat list of name, value pairs passed on to Form. The request is posted to
        /// MemberCard/route with the token in the mSystemAppID header, and the test blocks on
        /// .Result until the reply comes back. If the body is not JSON, JObject.Parse throws and
        /// the test fails.
        /// </summary>
        static JObject Card(string route, string token, params string[] form)
        {
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, "MemberCard/" + route) { Content = new System.Net.Http.FormUrlEncodedContent(Form(form)) };
            request.Headers.Add("mSystemAppID", token);
            return JObject.Parse(Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void AMemberLogsInSeesAndEditsTheirCard()
        {
            string token = CardLogin("member-1");
            // A non-zero MemberID shows that the login resolved the user to a member row.
            int memberId = token.GetSystemAppID(WxSystemAppID.MemberID);
            Assert.NotEqual(0, memberId);
            Assert.Equal(811, token.GetSystemAppID(WxSystemAppID.CorpID));
            // The next login finds the same member.
            Assert.Equal(memberId, CardLogin("member-1").GetSystemAppID(WxSystemAppID.MemberID));
            // A sign-in that gives no unionid is refused rather than taken for someone's.
            JObject OnLogin(string user) => Call("MemberCard/OnLogin", null, Form("appid", "wxcard", "code", StubCode("stub/wx/code?appid=wxcard&user=" + user), "scene", "bk811"));
            // The unionid=0 parameter rides inside the stub code URL. The expected reply is the
            // code-failure message, not a token.
            Assert.Equal("code解析失败", (string)OnLogin("member-21&unionid=0")["Message"]);
            // A user of a store that is gone has no member: the login says so.
            long gone = (long)Call("Mall/OnUserLogin", null, Form("appid", "wxcard", "code", StubCode("stub/wx/code?appid=wxcard&user=member-22"), "CorpId", "811", "FStockID", "8110"))["Data"][0]["userInfo"]["FWeixinID"];
            // This moves member-22's WeChat binding to stock 8119, which no seeded row defines.
            // The next card login for that user then finds no member and returns the
            // missing-member message.
            Sql("update t_UserWeixin set FStockID = 8119 where FItemID = @p0", gone);
            Assert.Equal("会员信息不存在", (string)OnLogin("member-22")["Message"]);

            var data = Card("GetMemberData", token);
            // Status 1 marks success, and the returned MemberId must equal the one decoded from
            // the token.
            Assert.Equal(1, (int)data["Status"]);
            Assert.Equal(memberId, (long)data["Data"][0]["MemberId"]);

            // The reply echoes the stored member. Name comes back as NiName and Birthday as
            // FBirthday, in the same yyyy-MM-dd form it was sent in.
            var edited = Card("EditDetail", token, "Name", "会员乙", "Sex", "2", "Birthday", "1995-03-04", "Email", "b@example.com", "Address", "南路3号");
            Assert.Equal("会员乙", (string)edited["Data"][0]["NiName"]);
            Assert.Equal("1995-03-04", (string)edited["Data"][0]["FBirthday"]);
            // SystemParam answers with the t_SystemPara values of the token's corp.
            Assert.Equal("会员小程序", (string)Card("SystemParam", token)["Data"]["FMiniProgramName"]);
            // Without a background, or without the corp's parameters, the rest still answers.
            Sql("update t_SystemPara set FMiniBGK = null where FCorpID = 811");
            // A null background column is returned as an empty string, not as null.
            Assert.Equal("", (string)Card("SystemParam", token)["Data"]["FMiniBGK"]);
            Sql("delete from t_SystemPara where FCorpID = 811");
            // With the corp's parameter row gone, Data still comes back and holds the corp id as
            // the string "811".
            Assert.Equal("811", (string)Card("SystemParam", token)["Data"]["corpid"]);
            // This puts the row back, because the static seed is shared by every test in the class
            // and they may run in any order.
            Sql("insert into t_SystemPara(FCorpID,FMiniProgramName,FMiniBGK) values (811,N'会员小程序','/bg/811.png')");

            // The shop program reads the member of the shop token's user id.
            Sql("insert into t_Member(FItemID,FCorpID,FClassID,FNumber,FName) values (8120,811,0,'M8120',N'店员会员')");
            // MemberShop is called with GET, and its reply uses a lowercase "data" key. The staff
            // token is for user 8120, the same id as the member row inserted just above.
            var shop = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, "MemberShop/GetMemberData");
            shop.Headers.Add("mSystemAppID", StaffLogin("wxcard", "card-staff", "pw"));
            Assert.Equal("店员会员", (string)JObject.Parse(Client.SendAsync(shop).Result.Content.ReadAsStringAsync().Result)["data"][0]["NiName"]);
        }

        [Fact]
        public void AWeChatUserFirstSeenByTheMemberCardBecomesAMember()
        {
            // No mall login comes first here, so this WeChat user is unknown before the card
            // login, yet the login is still expected to succeed.
            var login = Call("MemberCard/OnLogin", null, Form("appid", "wxcard", "code", StubCode("stub/wx/code?appid=wxcard&user=card-only"), "scene", "bk811"));
            Assert.Equal("登录成功", (string)login["Message"]);
            string token = (string)login["Data"]["mSystemAppID"];
            // 8110 is the FStockID seeded for corp 811, so the token's ShopID comes from the corp
            // the scene selected.
            Assert.Equal(8110, token.GetSystemAppID(WxSystemAppID.ShopID));
            // Status 1 from GetMemberData shows that the first login left a member row behind.
            Assert.Equal(1, (int)Card("GetMemberData", token)["Status"]);
        }

        [Fact]
        public void AMembersCouponsAndAddressesAreTheirs()
        {
            string token = CardLogin("member-2");
            int memberId = token.GetSystemAppID(WxSystemAppID.MemberID);
            // This seeds coupon 8601 and one send of it to this member with FStatus 0. CouponList
            // with type 0 must then return exactly that coupon, since Single fails on zero entries
            // or on several.
            Sql(@"insert into t_Coupon(FItemID,FCorpID,FClassID,FName,FValue,FDeleted) values (8601,811,1,N'会员券',8,1);
                insert into y_CouponSend(FCorpID,FCouponID,FMemberID,FStatus,FEndTime,FDeleted) values (811,8601,@p0,0,'2099-01-01',1)", memberId);
            Assert.Equal(8601L, (long)Card("CouponList", token, "type", "0")["Data"].Single()["FCouponID"]);
            Assert.Equal("会员券", (string)Card("GetCouponById", token, "id", "8601")["Data"]["FName"]);

            // The address is saved with FItemID 0. The list read afterwards holds exactly one
            // entry, whose generated FItemID is then used.
            Card("SaveAddress", token, "json", "{\"FItemID\":0,\"FConsignee\":\"戊\",\"FPhone\":\"13400000001\",\"FAddress\":\"西路4号\",\"FPrvID\":\"31\",\"FCityID\":\"3101\",\"FAreaID\":\"310101\",\"FDefault\":\"0\"}");
            var addresses = (JArray)Card("GetAddressList", token)["Data"];
            long id = (long)addresses.Single()["FItemID"];
            // SetDefaultAddress returns true in Data. The same address, saved with FDefault "0",
            // then lists with FDefault "1".
            Assert.True((bool)Card("SetDefaultAddress", token, "id", id.ToString())["Data"]);
            Assert.Equal("1", (string)((JArray)Card("GetAddressList", token)["Data"]).Single()["FDefault"]);
        }

        [Fact]
        public void PointsGoodsAreListedCountedAndShown()
        {
            string token = CardLogin("member-3");
            // page_size 1 returns a single row while Count stays 2, the total across both mall
            // goods. With order_type 2, that row is 8702.
            var list = Card("GetGoodsList", token, "page_index", "1", "page_size", "1", "order_type", "2");
            Assert.Equal(2, (int)list["Count"]);
            Assert.Equal(8702L, (long)list["Data"].Single()["FItemID"]);
            var cup = Card("GetGoodsDetails", token, "goods_id", "8701")["Data"];
            Assert.Equal("积分杯", (string)cup["FName"]);
            // FProImage comes back as an array of objects that each hold FGoodImg. For 8701, the
            // first entry is the stored image path.
            Assert.Equal("/g/cup.png", (string)cup["FProImage"][0]["FGoodImg"]);
        }

        [Fact]
        public void PointsHistoryIsPagedNewestFirst()
        {
            string token = CardLogin("member-4");
            int memberId = token.GetSystemAppID(WxSystemAppID.MemberID);
            // This seeds three point rows, ordered X1, X2, X3 by date. Newest first at page size
            // 2, page 1 is X3 and X2, and page 2 holds only X1.
            Sql(@"insert into t_MemberDpPoint(FCorpID,FMemberID,FStockID,FUserID,FBillNo,FDate,FDataType,FPoint,FSetPoint,FRemark) values
                (811,@p0,8110,1,'X1','2026-12-01',1,10,10,N'消费'),(811,@p0,8110,1,'X2','2026-12-02',1,5,15,N'消费'),(811,@p0,8110,1,'X3','2026-12-03',2,-3,12,N'兑换')", memberId);
            var page = (JArray)Card("GetMemberPoint", token, "PageIndex", "1", "PageSize", "2")["Data"];
            Assert.Equal("X3", (string)page[0]["FBillNo"]);
            // FRowCount is the total number of matching rows, here 3, repeated on each row rather
            // than the page size.
            Assert.Equal(3, (int)page[0]["FRowCount"]);
            // StockName is the name of stock 8110, which the point row refers to.
            Assert.Equal("会员店", (string)page[0]["StockName"]);
            Assert.Equal("X1", (string)((JArray)Card("GetMemberPoint", token, "PageIndex", "2", "PageSize", "2")["Data"]).Single()["FBillNo"]);
        }

        [Fact]
        public void AnOrderPaidFromTheMemberCardIsMarkedPaid()
        {
            // This seeds a payment provider row for corp 811 and an unpaid mall order 8801, with
            // amount 30 and state 0.
            Sql(@"insert into t_ShouKuanElfin(FCorpID,FProvider,FMerchantCode) values (811,3,'MNO811');
                insert into y_Mall_Master(KInterID,FBillNo,FCorpID,FWeixinID,FRealAmount,FStateID) values (8801,'MC8801',811,0,30,0)");
            // detaileds is a JSON array in which each item names a mall order by FItemID and bill
            // number. total_fee 30 matches the order's FRealAmount.
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, "MemberCard/SetRenewalsPay")
            { Content = new System.Net.Http.FormUrlEncodedContent(Form("openid", "o-member", "total_fee", "30", "detaileds", "[{\"FItemID\":8801,\"number\":\"MC8801\"}]")) };
            // This endpoint reads its token from a shop_appid header. The token comes from the
            // systemAppId of a fresh mall login.
            request.Headers.Add("shop_appid", (string)Call("Mall/OnUserLogin", null, Form("appid", "wxcard", "code", StubCode("stub/wx/code?appid=wxcard&user=payer"), "CorpId", "811", "FStockID", "8110"))["Data"][0]["systemAppId"]);
            // A Data.code of "0000" is what the test takes as an accepted payment request.
            Assert.Equal("0000", (string)JObject.Parse(Client.SendAsync(request).Result.Content.ReadAsStringAsync().Result)["Data"]["code"]);

            // SetRenewalsPay is expected to have written a pay order for mall order 8801. Its bill
            // number is the ordNo given to the payment stub.
            string payOrder = (string)Scalar("select FBillNo from y_Mall_PayOrder where MInterID = 8801");
            Client.GetStringAsync("http://127.0.0.1:8091/stub/sxf/pay?ordNo=" + payOrder).Wait();
            // The paid flag is polled up to 60 times at 500 ms, about 30 seconds. The loop stops
            // as soon as FPayFlag leaves 0, because the flag is not yet set when the stub call
            // returns.
            for (int i = 0; i < 60 && System.Convert.ToInt32(Scalar("select FPayFlag from y_Mall_Master where KInterID = 8801")) == 0; i++) System.Threading.Thread.Sleep(500);
            // Once paid, the order's FStateID is expected to have moved from 0 to 1.
            Assert.Equal(1, System.Convert.ToInt32(Scalar("select FStateID from y_Mall_Master where KInterID = 8801")));
        }

        [Fact]
        public void TimeCardsOnSaleAreListedWithTheirTerms()
        {
            string token = CardLogin("member-5");
            // Card 8901 is on sale. Card 8902 has FState 1, and card 8903's sale period has ended.
            // Only 8901 is expected in the list.
            Sql(@"insert into t_MemberTime(FItemID,FCorpID,FStockID,FName,FCardType,FEffectDays,FAmount,FTime,FStartDate,FEndDate,FState,FDeleted) values
                (8901,811,8110,N'十次洗车',1,90,200,10,'2026-01-01','2099-12-31',0,1),(8902,811,8110,N'停售卡',0,0,100,5,'2026-01-01','2099-12-31',1,1),
                (8903,811,8110,N'过期卡',2,0,50,3,'2020-01-01','2020-12-31',0,1)");
            var onSale = (JArray)Card("GetMemberTime", token)["Data"];
            // For card type 1 with FEffectDays 90, the description text names the 90 days counted
            // from purchase.
            Assert.Equal("自购买之日起90天内有效", (string)onSale.Single()["FCardTypeDesc"]);
            Assert.Equal("会员店", (string)onSale[0]["StockName"]);
        }

        [Fact]
        public void RechargeOffersAndTheMembersDepositsAreListed()
        {
            string token = CardLogin("member-6");
            int memberId = token.GetSystemAppID(WxSystemAppID.MemberID);
            // The deposit dates are computed from now, yesterday and two days ago, so that they
            // stay recent whenever the test runs.
            string yesterday = System.DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");
            // Offer 8951 is current with FState 1, 8952's period has ended, and 8953 has FState 0,
            // so only 8951's give amount of 10 is expected. Of the deposits, R1 and R0 have
            // FDataType 2 and C1 has FDataType 1.
            Sql(@"insert into t_MemberDepositGive(FItemID,FCorpID,FClassID,FDataType,FAmount,FGiveAmt,FGivePoint,FBeginTime,FEndTime,FState,FDeleted) values
                    (8951,811,0,0,100,10,0,'2026-01-01','2099-12-31',1,1),(8952,811,0,0,200,30,0,'2020-01-01','2020-12-31',1,1),(8953,811,0,0,500,80,0,'2026-01-01','2099-12-31',0,1);
                insert into t_MemberDeposit(FBillNo,FCorpID,FMemberID,FDate,FDataType,FAmount,FLastAmount) values ('R1',811,@p0,@p1,2,100,110),('C1',811,@p0,@p1,1,-20,90),('R0',811,@p0,@p2,2,10,10)",
                memberId, yesterday, System.DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd"));
            var offers = (JArray)Card("DepositGiveData", token)["Data"];
            Assert.Equal(10m, (decimal)offers.Single()["FGiveAmt"]);
            // The member's recharges of this corp, newest first, a page at a time.
            var recharges = (JArray)Card("GetMemberDeposit", token, "PageIndex", "1", "PageSize", "1", "DataType", "2")["Data"];
            // Filtered to DataType 2 at page size 1, R1 comes first because it is dated after R0,
            // and C1 is left out.
            Assert.Equal("R1", (string)recharges.Single()["FBillNo"]);
            // FLastAmount is returned as stored, 110 for R1.
            Assert.Equal(110m, (decimal)recharges[0]["FLastAmount"]);
            // Page 2 at size 1 holds the older recharge, R0.
            Assert.Equal("R0", (string)((JArray)Card("GetMemberDeposit", token, "PageIndex", "2", "PageSize", "1", "DataType", "2")["Data"]).Single()["FBillNo"]);
        }

        [Fact]
        public void PointsGoodsAreExchangedForAnOrderThatIsListedAndShown()
        {
            string token = CardLogin("member-7");
            int memberId = token.GetSystemAppID(WxSystemAppID.MemberID);
            // Goods 8703 costs 120 points, and the member is set to 100 points.
            Sql(@"insert into t_Goods(FItemID,FCorpID,FClassID,FName,FPosPrice,FPoint,FDeleted) values (8703,811,0,N'积分壶',50,120,1);
                update t_Member set FPoint = 100 where FItemID = @p0", memberId);
            string[] order = { "GoodsID", "8703", "J_Pid", "31", "J_Cid", "3101", "J_PayID", "1", "J_FConsignee", "己", "J_FPrCityArea", "上海", "J_FAddress", "东路7号", "J_FPhone", "13400000007", "J_FCutIntegral", "120", "J_FMessage", "" };
            // 100 points are fewer than the 120 the order cuts, so the submission is refused.
            Assert.Equal("积分不足!", (string)Card("OrderSubmit", token, order)["Message"]);
            // With no address fields, the address error is returned even though points are also
            // short, so the address check answers first.
            Assert.Equal("收货地址无效", (string)Card("OrderSubmit", token, "GoodsID", "8703", "J_PayID", "1")["Message"]);

            // At 150 points the same order can go through.
            Sql("update t_Member set FPoint = 150 where FItemID = @p0", memberId);
            var submitted = Card("OrderSubmit", token, order);
            Assert.Equal("兑换成功!", (string)submitted["Message"]);
            long id = (long)submitted["Data"]["id"];
            // The points are cut and written to the history; what is left buys no second one.
            Assert.Equal(30m, System.Convert.ToDecimal(Scalar("select FPoint from t_Member where FItemID = @p0", memberId)));
            var history = ((JArray)Card("GetMemberPoint", token, "PageIndex", "1", "PageSize", "10")["Data"]).Single();
            // The single history row records the cut as −120 and the balance after it, FSetPoint,
            // as 30.
            Assert.Equal(-120m, (decimal)history["FPoint"]);
            Assert.Equal(30m, (decimal)history["FSetPoint"]);
            // The history is paged, newest first: two of three on the first page, the exchange on the second.
            Sql("insert into t_MemberDpPoint(FCorpID,FMemberID,FStockID,FDate,FPoint,FSetPoint) values (811,@p0,8110,'2026-01-01',10,150),(811,@p0,8110,'2026-01-02',20,170)", memberId);
            // Three rows now exist, so page 1 at size 2 must hold exactly two.
            Assert.Equal(2, ((JArray)Card("GetMemberPoint", token, "PageIndex", "1", "PageSize", "2")["Data"]).Count);
            Assert.Equal(-120m, (decimal)((JArray)Card("GetMemberPoint", token, "PageIndex", "2", "PageSize", "2")["Data"]).Single()["FPoint"]);
            // Only 30 points remain, short of 120, so both OrderSubmit and ExchangeGood refuse a
            // second order.
            Assert.Equal("积分不足!", (string)Card("OrderSubmit", token, order)["Message"]);
            Assert.Equal("积分不足!", (string)Card("ExchangeGood", token, order)["Message"]);

            // StateID and FBillType are −1 in strJson. The list is expected to hold just this
            // member's one exchange order, whose entryid is the id as a string.
            var list = Card("GetOrderList", token, "strJson", "{\"StateID\":-1,\"FBillType\":-1,\"PageIndex\":0}");
            Assert.Equal(1, (int)list["Count"]);
            Assert.Equal(id.ToString(), (string)list["Data"].Single()["entryid"]);
            Assert.Equal("积分壶", (string)list["Data"][0]["data"].Single()["title"]);

            // Setting the line's real amount to 2.5 shows that OrderDetail's Goods total comes
            // from mFRealAmount.
            Sql("update y_Mall_Detail set mFRealAmount = 2.5 where MInterID = @p0", id);
            var detail = Card("OrderDetail", token, "orderId", id.ToString())["Data"];
            // FAddress joins the J_FPrCityArea text with J_FAddress, "上海" plus "东路7号".
            Assert.Equal("上海东路7号", (string)detail["Order"].Single()["FAddress"]);
            Assert.Equal("积分壶", (string)detail["Goods"].Single()["title"]);
            Assert.Equal(2.5m, (decimal)detail["Goods"][0]["total"]);
            // Another member sees none of it.
            Assert.Empty((JArray)Card("OrderDetail", CardLogin("member-20"), "orderId", id.ToString())["Data"]["Order"]);
        }

        [Fact]
        public void AMembersTimeCardsAreListedUsableThenExpiredWithTheirDetail()
        {
            string token = CardLogin("member-8");
            int memberId = token.GetSystemAppID(WxSystemAppID.MemberID);
            // Time card 8904 has two purchases. Detail 8911 runs on with 3 uses left, and detail
            // 8912 ended long ago with 1.
            Sql(@"insert into t_MemberTime(FItemID,FCorpID,FStockID,FNumber,FName,FCardType,FEffectDays,FTime,FStartDate,FEndDate,FDeleted) values (8904,811,8110,'T8904',N'五次护理',1,30,5,'2026-01-01','2099-12-31',1);
                insert into t_MemberTimeDetail(FDetailID,FMemberID,FDate,FStartDate,FEndDate) values (8911,@p0,'2026-02-01','2026-02-01','2099-03-03'),(8912,@p0,'2020-01-01','2020-01-01','2020-01-31');
                insert into t_MemberTimeTotal(FMemberTimeID,FDetailID,FStockID,FQty,FPrice) values (8904,8912,8110,1,40),(8904,8911,8110,3,40)", memberId);
            var cards = (JArray)Card("MemberTimeList", token)["Data"];
            // The usable purchase, 8911, is listed before the expired one, 8912, and its LiveTime
            // equals its FQty of 3.
            Assert.Equal(new[] { "可使用", "已过期" }, cards.Select(c => (string)c["StatusDesc"]));
            Assert.Equal(3m, (decimal)cards[0]["LiveTime"]);
            // The TotalId of the first listed card selects its detail. The detail must carry
            // 8911's end date and the name of stock 8110.
            var detail = Card("MemberTimeDtl", token, "id", (string)cards[0]["TotalId"])["Data"].Single();
            Assert.Equal("2099-03-03", (string)detail["FEndDate"]);
            Assert.Equal("会员店", (string)detail["FStockName"]);
        }
    }
}

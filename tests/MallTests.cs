/*
 * Drives the shopper's mall over HTTP. The static constructor seeds corp 801 with its stock,
 * payment methods, a shipping rule, adverts, a three-level class tree and four goods, and the
 * tests that log in use distinct shopper names so carts, addresses and orders don't collide. Login
 * and PhoneLogin turn a per-user code into the systemAppId token that later calls carry.
 * OrderToPay builds on PhoneLogin by ordering from the cart and starting an SxfPay payment order.
 * The tests cover catalogue filtering, cart pricing, checkout, cancel and receipt, seckill pricing
 * and stock, and how polling and notices mark an order paid.
 */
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
            // Rule 8501 charges 6 for the first piece and 2 for each further one; the checkout
            // test toggles its FIsPinkage flag. Orders below use payment methods 1 and 6.
            Sql(@"insert into t_MiniSetting values ('wxmall','secret3');
                insert into t_Corpration(FItemID,FParentID,FStockID,FNumber,FName,FBusinessKey,FAdvUrl,FEndTime) values (801,0,8010,'S801',N'商城店','bk801','/adv/801.png','2099-01-01');
                insert into t_Stock(FItemID,FCorpID,FName) values (8010,801,N'商城店');
                insert into t_Payment_Mall(FItemID,FName,FStatus) values (1,N'微信支付',1),(6,N'货到付款',1);
                insert into t_ShouKuanElfin(FCorpID,FProvider,FMerchantCode) values (801,3,'MNO801');
                insert into t_Logistical(FItemID,FCorpID,FName,FCalculateType,FIsPinkage,FBaseQty,FFreight,FOthQty,FOthMoney,FMin,FMax,FDeleted) values (8501,801,N'快递',0,1,1,6,1,2,50,12,1)");
            // Goods 8301 sits two levels below class 8201, 8303 points at class 8299, which has no
            // row, and 8304 has FMallFlag 0; the catalogue test relies on all three. The adverts
            // differ in FDataType, which decides the home list each lands in. 8301's FProImage
            // joins two images with '$'.
            Sql(@"insert into t_Advertise(FItemID,FCorpID,FDataType,FName,FImgUrl,FUrlType,FGoodsID,FOrder,FSendFlag) values
                    (8101,801,0,N'轮播','/ad/a.png',0,8301,1,1),(8102,801,2,N'位置','/ad/b.png',0,8301,1,1),(8103,801,1,N'导航','/ad/c.png',1,0,1,1);
                insert into t_GoodsClass(FItemID,FCorpID,FParentID,FName,FDeleted) values (8201,801,0,N'食品',1),(8202,801,8201,N'饼干',1),(8203,801,8202,N'夹心',1);
                insert into t_Goods(FItemID,FCorpID,FClassID,FName,FPosPrice,FDeleted) values
                    (8301,801,8203,N'夹心饼干',6,1),(8302,801,8201,N'面包',4,1),(8303,801,8299,N'毛巾',9,1),(8304,801,8201,N'不上架',1,1);
                insert into t_GoodsDetail(FItemID,FGoodImg,FProImage) values (8301,'/g/1.png','/g/1.png$/g/1b.png'),(8302,'/g/2.png',''),(8303,'/g/3.png',''),(8304,'/g/4.png','');
                insert into t_GoodsMall(FGoodsID,FCorpID,FMallFlag) values (8301,801,1),(8302,801,1),(8303,801,1),(8304,801,0)");
        }

        /// <summary>
        /// Logging in again with the same user name returns the same FWeixinID, and a different
        /// name gets a new one, as the first test checks.
        /// </summary>
        static JObject Login(string user) => Call("Mall/OnUserLogin", null, Form("appid", "wxmall", "code", StubCode("stub/wx/code?appid=wxmall&user=" + user),
            "CorpId", "801", "FStockID", "8010", "FParentID", "0"));

        [Fact]
        public void AShopperLogsInAndKeepsTheirWeChatIdentity()
        {
            var first = Login("shopper-1");
            Assert.Equal(1, (int)first["Status"]);
            // systemAppId is the token that later calls send; SystemInfo.GetSystemAppID reads the
            // corp and WeChat ids back out of it.
            string token = (string)first["Data"][0]["systemAppId"];
            long weixinId = (long)first["Data"][0]["userInfo"]["FWeixinID"];
            Assert.Equal(801, SystemInfo.GetSystemAppID(token, SystemAppID.m_CorpID));
            Assert.Equal(weixinId, SystemInfo.GetSystemAppID(token, SystemAppID.m_WeixinID));
            Assert.Equal("商城店", (string)first["Data"][0]["stock"]["FName"]);
            Assert.Equal(weixinId, (long)Login("shopper-1")["Data"][0]["userInfo"]["FWeixinID"]);
            Assert.NotEqual(weixinId, (long)Login("shopper-2")["Data"][0]["userInfo"]["FWeixinID"]);
            // A code that StubCode never issued is refused with the parse-failure message.
            Assert.Equal("code解析失败", (string)Call("Mall/OnUserLogin", null, Form("appid", "wxmall", "code", "no-such-code", "CorpId", "801"))["Message"]);
        }

        [Fact]
        public void AddressesAreSavedListedMadeDefaultAndDeleted()
        {
            string token = (string)Login("shopper-3")["Data"][0]["systemAppId"];
            // Builds the JSON body for SaveAddress; FItemID 0 adds a new row, and the
            // cross-shopper check below reuses it with FItemID swapped for an existing id.
            string Address(string name, string isDefault) => "{\"FItemID\":0,\"FConsignee\":\"" + name + "\",\"FPhone\":\"13600000001\",\"FPrCityArea\":\"上海 浦东\",\"FAddress\":\"世纪大道1号\",\"FZipcode\":\"200120\",\"FPrvID\":\"31\",\"FCityID\":\"3101\",\"FAreaID\":\"310115\",\"FDefault\":\"" + isDefault + "\"}";
            Assert.True((bool)Call("Mall/SaveAddress", token, Form("json", Address("甲", "1")))["Data"]);
            Call("Mall/SaveAddress", token, Form("json", Address("乙", "0")));
            var list = (JArray)Call("Mall/GetAddressList", token)["Data"];
            Assert.Equal(new[] { "甲", "乙" }, list.Select(a => (string)a["FConsignee"]));
            long second = (long)list[1]["FItemID"];

            // Making the second address default clears the first one's flag, so only one address
            // in the list is default at a time.
            Assert.True((bool)Call("Mall/SetDefaultAddress", token, Form("id", second.ToString()))["Data"]);
            list = (JArray)Call("Mall/GetAddressList", token)["Data"];
            Assert.Equal("1", (string)list.Single(a => (long)a["FItemID"] == second)["FDefault"]);
            Assert.Equal("0", (string)list.Single(a => (long)a["FItemID"] != second)["FDefault"]);
            // Another shopper neither reads, changes nor deletes them.
            string other = (string)Login("shopper-15")["Data"][0]["systemAppId"];
            // The id points at a real row, so the false Data comes from the row belonging to
            // another shopper.
            Assert.False((bool)Call("Mall/SaveAddress", other, Form("json", Address("丙", "0").Replace("\"FItemID\":0", "\"FItemID\":" + second)))["Data"]);
            Assert.Equal(0, (int)Call("Mall/GetAddressById", other, Form("id", second.ToString()))["Status"]);
            Assert.False((bool)Call("Mall/DelAddress", other, Form("id", second.ToString()))["Data"]);
            // Confirms that the refused save changed nothing: the consignee is still 乙.
            Assert.Equal("乙", (string)Call("Mall/GetAddressById", token, Form("id", second.ToString()))["Data"]["FConsignee"]);

            Assert.True((bool)Call("Mall/DelAddress", token, Form("id", second.ToString()))["Data"]);
            Assert.Single((JArray)Call("Mall/GetAddressList", token)["Data"]);
            // Without a token the list call answers Status 0 rather than an empty list.
            Assert.Equal(0, (int)Call("Mall/GetAddressList", null)["Status"]);
        }

        [Fact]
        public void TheCatalogueShowsAdvertsGoodsByClassAndTheirDetail()
        {
            string token = (string)Login("shopper-4")["Data"][0]["systemAppId"];
            var home = Call("Mall/GetHomeData", token)["Data"];
            // Only FDataType 0 goes to AdvCar and only 1 goes to ClassNav; 8102, with type 2,
            // appears in neither.
            Assert.Equal(8101L, (long)home["AdvCar"].Single()["FItemID"]);
            Assert.Equal(8103L, (long)home["ClassNav"].Single()["FItemID"]);

            var food = Call("Mall/GetGoodsList", token, Form("page_index", "1", "page_size", "10", "class_id", "8201", "order_type", "2"));
            // Class 8201 includes 8301 from its grandchild class 8203 as well as 8302 directly;
            // FMallFlag 0 keeps 8304 out, and 8303's class keeps it out.
            Assert.Equal(new long[] { 8301, 8302 }, ((JArray)food["Data"]).Select(g => (long)g["FItemID"]));
            Assert.Equal(2, (int)food["Count"]);
            Sql("update t_Goods set FBrandItemID = 8601 where FItemID = 8302");
            var brand = Call("Mall/GetGoodsList", token, Form("page_index", "1", "page_size", "10", "brand_id", "8601"));
            Assert.Equal(8302L, (long)((JArray)brand["Data"]).Single()["FItemID"]);
            Assert.Equal(1, (int)brand["Count"]);
            // condition matches by name: 8303 is found although its class 8299 has no row, so
            // search does not go through the class tree.
            var towel = Call("Mall/GetGoodsList", token, Form("page_index", "1", "page_size", "10", "condition", "毛巾"));
            Assert.Equal(8303L, (long)((JArray)towel["Data"]).Single()["FItemID"]);

            var detail = Call("Mall/GetGoodsDetails", token, Form("goods_id", "8301"))["Data"];
            // '/g/1.png$/g/1b.png' comes back split on '$', as one object per image.
            Assert.Equal(new[] { "/g/1.png", "/g/1b.png" }, ((JArray)detail["FProImage"]).Select(i => (string)i["FGoodImg"]));
            var tree = (JArray)Call("Mall/GetGoodClassList", token)["Data"];
            // One root, 8201, whose only child is 8202; the check stops one level down.
            Assert.Equal(8202L, (long)tree.Single()["children"].Single()["FItemID"]);
        }

        [Fact]
        public void TheCartTakesGoodsAtTheirPriceAndChangesAndEmpties()
        {
            string token = (string)Login("shopper-5")["Data"][0]["systemAppId"];
            Call("Mall/AddCart", token, Form("goods_id", "8301", "qty", "2", "price", "1"));
            // A second add of the same goods merges into the existing line, taking FQty from 2 to
            // 3.
            Call("Mall/AddCart", token, Form("goods_id", "8301", "qty", "1", "price", "1"));
            Call("Mall/AddCart", token, Form("goods_id", "8302", "qty", "1", "price", "1"));
            JArray Cart() => (JArray)Call("Mall/GetShopCart", token)["Data"];
            var biscuits = Cart().Single(l => (long)l["FGoodsID"] == 8301);
            Assert.Equal(3.0, (double)biscuits["FQty"]);
            // The posted price 1 gives way to 8301's FPosPrice 6, so RealMoney is 3 × 6 = 18.
            Assert.Equal(6m, (decimal)biscuits["FPrice"]);
            Assert.Equal(18m, (decimal)biscuits["RealMoney"]);
            // The thumbnail is the goods detail's FGoodImg.
            Assert.Equal("/g/1.png", (string)biscuits["FThumbImage"]);

            // UpCart sets the quantity to 5 rather than adding 5 to the 3 already there.
            Call("Mall/UpCart", token, Form("goods_id", "8301", "qty", "5"));
            Assert.Equal(5.0, (double)Cart().Single(l => (long)l["FGoodsID"] == 8301)["FQty"]);
            // Lines are deleted by the FEntryID read back from the cart, not by goods id.
            Call("Mall/DelCartGoods", token, Form("FEntryID", ((long)Cart().Single(l => (long)l["FGoodsID"] == 8302)["FEntryID"]).ToString()));
            Assert.Single(Cart());
            Assert.True((bool)Call("Mall/DelCart", token)["Data"]);
            Assert.Empty(Cart());
            // DelShoppingCart takes a JSON array in the body; with an empty array it still answers
            // Status 1.
            Assert.Equal(1, (int)Call("Mall/DelShoppingCart", token, body: "[]")["Status"]);
            // A goods without a POS price keeps the price given, cents and all.
            Sql("insert into t_Goods(FItemID,FCorpID,FName,FDeleted) values (8305,899,N'散装糖',1)");
            // 8305 belongs to corp 899 and has no FPosPrice, yet it enters this shopper's cart as
            // the only line after DelCart.
            Call("Mall/AddCart", token, Form("goods_id", "8305", "qty", "1", "price", "2.5"));
            Assert.Equal(2.5m, (decimal)Cart().Single()["FPrice"]);
        }

        [Fact]
        public void AStoreQrCodeIsMadeAndItsSceneLeadsBackToTheStore()
        {
            // Adds a t_MiniSetting row under this app id before the code is made; the seed holds
            // only 'wxmall'.
            Sql("insert into t_MiniSetting values ('YOUR_WECHAT_APP_ID','secret-mall')");
            var made = Call("Mall/GenQRCode", null, body: "{\"CorpID\":\"801\"}");
            Assert.Equal(1, (int)made["Status"]);
            string url = (string)made["Data"]["url"];
            // The image is named after corp 801's FBusinessKey, bk801.
            Assert.Equal("/Upload/weChat/bk801.png", url);
            // The URL starts at the site root, so its leading slash is trimmed before fetching
            // through Client; then the file's first four bytes are compared.
            var png = Client.GetByteArrayAsync(url.TrimStart('/')).Result;
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));

            // The scene is that same FBusinessKey, and it maps back to the corp's id and name.
            var store = Call("Mall/GetStoreInfoByScene", null, Form("scene", "bk801"))["Data"];
            Assert.Equal(801, (int)store["CorpId"]);
            Assert.Equal("商城店", (string)store["StoreName"]);
        }

        [Fact]
        public void AScannedStoreIsBoundToTheShoppersWeChat()
        {
            // BindStore runs without a token, from the corp id, app id and a code alone.
            var bound = Call("Mall/BindStore", null, Form("CorpId", "801", "appId", "wxmall", "code", StubCode("stub/wx/code?appid=wxmall&user=scanner")));
            Assert.Equal(1, (int)bound["Status"]);
            // Exactly one row for corp 801 has an openid starting with 'o' and no union id, so the
            // binding stores the openid without a union id.
            Assert.Equal(1L, System.Convert.ToInt64(Scalar("select count(*) from t_UserWeixin where FCorpID = 801 and FOpenID like 'o%' and FUnionID is null")));
            // A code that StubCode never issued gives no openId, and BindStore answers with that
            // message.
            Assert.Equal("openId获取失败", (string)Call("Mall/BindStore", null, Form("CorpId", "801", "appId", "wxmall", "code", "used"))["Message"]);
        }

        [Fact]
        public void TheThirdPartyCallbacksAndAuthorisationLinkAnswer()
        {
            // The callback path carries 7, and the body is a component_verify_ticket push; its
            // response is disposed unchecked, and only its effect shows in the link below.
            var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, "Mall/7/CallBack")
            { Content = new System.Net.Http.StringContent("{\"AppId\":\"wx1\",\"CreateTime\":1700000000,\"InfoType\":\"component_verify_ticket\",\"ComponentVerifyTicket\":\"t\"}", System.Text.Encoding.UTF8, "application/json") };
            Client.SendAsync(request).Result.Dispose();
            // The link carries the platform's appid and a pre-authorisation code made from the pushed ticket.
            string link = (string)Call("Mall/GenAuthUrl", null, Form("type", "2"))["Data"];
            Assert.StartsWith("https://open.weixin.qq.com/wxaopen/safe/bindcomponent?action=bindcomponent&no_scan=1&component_appid=wxcomponent0000001&pre_auth_code=preauthcode@@@", link);
            // type 2 from the request comes out as auth_type=2, and the redirect target is escaped
            // with Uri.EscapeDataString.
            Assert.EndsWith("&redirect_uri=" + System.Uri.EscapeDataString("http://127.0.0.1:8080/Mall/WXVerityCallBack") + "&auth_type=2#wechat_redirect", link);
        }

        /// <summary>A shopper who logged in, then gave their phone number: now a member with a user id.</summary>
        static string PhoneLogin(string user, string phone)
        {
            var login = Login(user)["Data"][0];
            // The plain login's token and unionid go into the phone login, which gets a phone code
            // for the given number.
            var phoneLogin = Call("Mall/LoginByPhoneOneKey", (string)login["systemAppId"], Form("code", StubCode("stub/wx/phonecode?appid=wxmall&phone=" + phone),
                "unionId", (string)login["userInfo"]["unionid"], "appId", "wxmall", "CorpId", "801", "FStockID", "8010"));
            Assert.Equal("登录成功！", (string)phoneLogin["Message"]);
            // The returned systemAppId replaces the first token; it is the one that carries the
            // user id.
            return (string)phoneLogin["Data"][0]["systemAppId"];
        }

        [Fact]
        public void AShopperGivingTheirPhoneIsLinkedToTheMemberWithThatPhone()
        {
            // Member 8351 already holds the phone that this shopper's phone login will give.
            Sql("insert into t_Member(FItemID,FCorpID,FClassID,FPhone,FNumber,FName) values (8351,801,0,'13500000012','M8351',N'老会员')");
            PhoneLogin("shopper-12", "13500000012");
            // A later plain login reports member 8351, so the link is stored rather than returned
            // only once.
            Assert.Equal(8351L, (long)Login("shopper-12")["Data"][0]["member"]["MemberId"]);
        }

        [Fact]
        public void AShopPayingThroughTheDefaultProviderGetsItsPaymentOrder()
        {
            // Corp 803 uses FProvider 0 and has an unpaid order 8831 of 12 with FWeixinID 0,
            // inserted directly rather than checked out.
            Sql(@"insert into t_Corpration(FItemID,FParentID,FStockID,FNumber,FName,FEndTime) values (803,0,8030,'S803',N'默认支付店','2099-01-01');
                insert into t_Stock(FItemID,FCorpID,FName) values (8030,803,N'默认支付店');
                insert into t_ShouKuanElfin(FCorpID,FProvider,FMerchantCode) values (803,0,'MNO803');
                insert into y_Mall_Master(KInterID,FBillNo,FCorpID,FWeixinID,FRealAmount,FStateID) values (8831,'ML8831',803,0,12,0)");
            // The login names corp 803, so the token's corp is the one with provider 0.
            string token = (string)Call("Mall/OnUserLogin", null, Form("appid", "wxmall", "code", StubCode("stub/wx/code?appid=wxmall&user=shopper-13"), "CorpId", "803", "FStockID", "8030"))["Data"][0]["systemAppId"];
            var pay = Call("Mall/SetRenewalsPay", token, Form("openid", "o-shopper", "total_fee", "12", "detaileds", "[{\"FItemID\":8831,\"number\":\"ML8831\"}]"));
            // Success is read as Data.code "0000", as in OrderToPay.
            Assert.Equal("0000", (string)pay["Data"]["code"]);
        }

        [Fact]
        public void AShopperGivingTheirPhoneBecomesAMemberWithWelcomeCoupons()
        {
            // Coupon 8401 has FAutoSendFlag 1 and 8402 has 0; the phone login below hands out only
            // 8401.
            Sql(@"insert into t_CouponClass(FItemID,FName) values (1,N'满减券');
                insert into t_Coupon(FItemID,FCorpID,FClassID,FName,FValue,FMinValue,FDateType,FDays,FAutoSendFlag,FDeleted) values
                    (8401,801,1,N'新人券',10,50,1,30,1,1),(8402,801,1,N'手动券',5,20,1,30,0,1)");
            string token = PhoneLogin("shopper-7", "13500000007");
            // The phone login's token carries a nonzero user id, and that user row holds the phone
            // as FTelephone.
            int userId = SystemInfo.GetSystemAppID(token, SystemAppID.m_UserID);
            Assert.NotEqual(0, userId);
            Assert.Equal("13500000007", (string)Scalar("select FTelephone from t_User where FItemID = @p0", userId));
            // The member is found by corp 801 and the phone that the login gave.
            long memberId = System.Convert.ToInt64(Scalar("select FItemID from t_Member where FCorpID = 801 and FPhone = '13500000007'"));

            // type 0 lists the welcome coupon and type 1 lists nothing for the new member;
            // GetCouponById fetches that coupon by its id 8401.
            var coupons = (JArray)Call("Mall/GetCouponList", token, Form("MemberId", memberId.ToString(), "type", "0"))["Data"];
            Assert.Equal(8401L, (long)coupons.Single()["FCouponID"]);
            Assert.Equal("新人券", (string)Call("Mall/GetCouponById", token, Form("MemberId", memberId.ToString(), "id", "8401"))["Data"]["FName"]);
            Assert.Empty((JArray)Call("Mall/GetCouponList", token, Form("MemberId", memberId.ToString(), "type", "1"))["Data"]);
        }

        [Fact]
        public void AnOrderIsCheckedOutFromTheCartListedShownAndReceived()
        {
            string token = PhoneLogin("shopper-8", "13500000008");
            // Payment method 6, used for the first and third orders, is among the methods offered.
            Assert.Contains((JArray)Call("Mall/GetPay", token)["Data"], p => (int)p["FItemID"] == 6);
            Call("Mall/AddCart", token, Form("goods_id", "8302", "qty", "2", "price", "0"));
            // Two breads under rule 8501 with FIsPinkage 1 come to 12; after the next check the
            // flag is set back, which leaves the seeded rule for later calls.
            Assert.Equal(12m, (decimal)Call("Mall/AccExpMoney", token, Form("strJson", "{\"FCmpID\":8501,\"Pid\":31,\"Cid\":3101,\"ArID\":310115,\"ImportFlag\":0}"))["Data"]);
            // Without free shipping the rule charges per piece: 6 for the first, 2 for the next.
            Sql("update t_Logistical set FIsPinkage = 0 where FItemID = 8501");
            Assert.Equal(8m, (decimal)Call("Mall/AccExpMoney", token, Form("strJson", "{\"FCmpID\":8501,\"Pid\":31,\"Cid\":3101,\"ArID\":310115,\"ImportFlag\":0}"))["Data"]);
            Sql("update t_Logistical set FIsPinkage = 1 where FItemID = 8501");

            // Submits with J_ExpMoney 0 and id 0, which takes the lines from the cart; pay becomes
            // J_PayID.
            JObject Submit(string pay) => Call("Mall/OrderSubmit", token, Form("J_Pid", "31", "J_Cid", "3101", "J_Arid", "310115", "J_CmpID", "8501", "J_PayID", pay,
                "J_ExpMoney", "0", "J_FImportFlag", "0", "J_FConsignee", "丙", "J_FPrCityArea", "上海浦东", "J_FAddress", "世纪大道2号", "J_FPhone", "13500000008", "J_FMessage", "放门口", "id", "0"));
            var order = Submit("6");
            Assert.Equal(1, (int)order["Status"]);
            long id = (long)order["Data"]["J_KInterID"];
            Assert.Empty((JArray)Call("Mall/GetShopCart", token)["Data"]);
            // A second submit, with the cart now empty, is refused with the invalid-cart message.
            Assert.Equal("购物车商品无效，请重新下单！", (string)Submit("6")["Message"]);

            var payment = Call("Mall/GetMallPayment", token, Form("KInterID", id.ToString()))["Data"][0];
            // 8 is two breads at 4; freight was posted as 0.
            Assert.Equal(8m, (decimal)payment["FPayRealAmount"]);
            Assert.Equal("货到付款", (string)payment["PayName"]);

            // With these filters this shopper's list holds only the one order.
            var orders = Call("Mall/GetOrderList", token, Form("strJson", "{\"StateID\":-1,\"PageIndex\":0,\"FBillType\":-1,\"GoodsID\":0}"));
            Assert.Equal(1, (int)orders["Count"]);
            var detail = Call("Mall/OrderDetail", token, Form("orderId", id.ToString()))["Data"];
            // For pay method 6 the state name is the payment method's name until receipt.
            Assert.Equal("货到付款", (string)detail["Order"][0]["FStateName"]);
            Assert.Equal("面包", (string)detail["Goods"][0]["title"]);

            // Another shopper, or no one, neither sees nor receives the order.
            string other = (string)Login("shopper-14")["Data"][0]["systemAppId"];
            // Another token gets an empty Order array rather than an error.
            Assert.Empty((JArray)Call("Mall/OrderDetail", other, Form("orderId", id.ToString()))["Data"]["Order"]);
            Assert.Equal(0, (int)Call("Mall/ConfirmReceipt", other, Form("orderId", id.ToString()))["Status"]);
            Assert.Equal(0, (int)Call("Mall/ConfirmReceipt", null, Form("orderId", id.ToString()))["Status"]);
            // The owner still sees the unreceived state, so the refused receipts changed nothing.
            Assert.Equal("货到付款", (string)Call("Mall/OrderDetail", token, Form("orderId", id.ToString()))["Data"]["Order"][0]["FStateName"]);
            Assert.Equal(1, (int)Call("Mall/ConfirmReceipt", token, Form("orderId", id.ToString()))["Status"]);
            Assert.Equal("已完成", (string)Call("Mall/OrderDetail", token, Form("orderId", id.ToString()))["Data"]["Order"][0]["FStateName"]);

            // An order not yet audited can be cancelled.
            Call("Mall/AddCart", token, Form("goods_id", "8302", "qty", "1", "price", "0"));
            // This second order uses pay method 1 and stays unaudited.
            long second = (long)Submit("1")["Data"]["J_KInterID"];
            Assert.Equal(0, (int)Call("Mall/CancelOrder", other, Form("id", second.ToString()))["Status"]);
            // The other shopper's refused cancel leaves the row in place; the owner's cancel
            // deletes it from y_Mall_Master.
            Assert.Equal(1L, System.Convert.ToInt64(Scalar("select count(*) from y_Mall_Master where KInterID = @p0", second)));
            Assert.Equal(1, (int)Call("Mall/CancelOrder", token, Form("id", second.ToString()))["Status"]);
            Assert.Equal(0L, System.Convert.ToInt64(Scalar("select count(*) from y_Mall_Master where KInterID = @p0", second)));
            // The next order takes a new id and shows only its own lines.
            Call("Mall/AddCart", token, Form("goods_id", "8301", "qty", "1", "price", "0"));
            long third = (long)Submit("6")["Data"]["J_KInterID"];
            // The third order gets a new id, and its detail holds only the biscuit line, not lines
            // from earlier orders.
            Assert.NotEqual(second, third);
            Assert.Equal("夹心饼干", (string)Call("Mall/OrderDetail", token, Form("orderId", third.ToString()))["Data"]["Goods"].Single()["title"]);
            // An audited order is refused.
            Sql("update y_Mall_Master set FCheckFlag = 1 where KInterID = @p0", third);
            // FCheckFlag 1 makes CancelOrder refuse with the audited message.
            Assert.Equal("订单已审核,不能取消!", (string)Call("Mall/CancelOrder", token, Form("id", third.ToString()))["Message"]);
        }

        [Fact]
        public void ALiveSeckillPricesTheCartAndTheOrderAlike()
        {
            // Seckill 8901 runs from 2020 to 2099 and prices 8303 at 2.25, with 10 left.
            Sql(@"insert into t_GoodsSeckill(FItemID,FCorpID,FStartDate,FEndDate,FCreateDate,FDelete) values (8901,801,'2020-01-01','2099-01-01','2026-01-01',1);
                insert into t_GoodsSeckillDetail(FItemID,FSeckillID,FGoodsID,FQty,FSeckillPrce) values (8911,8901,8303,10,2.25)");
            string token = PhoneLogin("shopper-11", "13500000011");
            // The same shopper's cart at another corp stays when this one's is ordered.
            Sql("insert into y_Mall_Shopping(FCorpID,FWeixinID,FGoodsID,FQty,FPrice,FImportsFlag) values (899,@p0,8302,1,4,0)", SystemInfo.GetSystemAppID(token, SystemAppID.m_WeixinID));
            // The y_Mall_Shopping row written above belongs to this shopper's WeChat id at corp
            // 899, so it shares the shopper but not the corp with this cart.
            Call("Mall/AddCart", token, Form("goods_id", "8303", "qty", "2", "price", "9"));
            // The posted 9 and 8303's POS price 9 both give way to the live seckill price 2.25.
            Assert.Equal(2.25m, (decimal)((JArray)Call("Mall/GetShopCart", token)["Data"]).Single()["FPrice"]);
            long id = (long)Call("Mall/OrderSubmit", token, Form("J_Pid", "31", "J_Cid", "3101", "J_Arid", "310115", "J_PayID", "6", "J_FImportFlag", "0",
                "J_FConsignee", "戊", "J_FPhone", "13500000011", "J_FMessage", "", "id", "0"))["Data"]["J_KInterID"];
            var line = Call("Mall/OrderDetail", token, Form("orderId", id.ToString()))["Data"]["Goods"].Single();
            Assert.Equal(2.25m, (decimal)line["price"]);
            // total 4.5 = 2 × 2.25, and checkout lowers the seckill quantity from 10 to 8.
            Assert.Equal(4.5m, (decimal)line["total"]);
            Assert.Equal(8m, System.Convert.ToDecimal(Scalar("select FQty from t_GoodsSeckillDetail where FItemID = 8911")));
            // Checkout emptied only corp 801's cart; the corp 899 row is still there.
            Assert.Equal(1L, System.Convert.ToInt64(Scalar("select count(*) from y_Mall_Shopping where FCorpID = 899")));

            // A flash-sale buy of the last piece writes its line and leaves the cart alone.
            Sql("update t_GoodsSeckillDetail set FQty = 1 where FItemID = 8911");
            // With the seckill quantity now 1, a cart line for 8301 is added first so the end of
            // the test can show that the flash buy left it.
            Call("Mall/AddCart", token, Form("goods_id", "8301", "qty", "1", "price", "0"));
            // id 1 with FSckillDetailID 8911 orders from the seckill detail instead of the cart.
            long flash = (long)Call("Mall/OrderSubmit", token, Form("J_Pid", "31", "J_Cid", "3101", "J_Arid", "310115", "J_PayID", "6", "J_FImportFlag", "0",
                "J_FConsignee", "戊", "J_FPhone", "13500000011", "J_FMessage", "", "id", "1", "FSckillDetailID", "8911"))["Data"]["J_KInterID"];
            Assert.Equal(2.25m, (decimal)Call("Mall/OrderDetail", token, Form("orderId", flash.ToString()))["Data"]["Goods"].Single()["price"]);
            // The one remaining piece is taken, leaving 0.
            Assert.Equal(0m, System.Convert.ToDecimal(Scalar("select FQty from t_GoodsSeckillDetail where FItemID = 8911")));
            Assert.Equal(8301L, (long)((JArray)Call("Mall/GetShopCart", token)["Data"]).Single()["FGoodsID"]);
        }

        /// <summary>An order from the cart paid by WeChat (pay method 1), and its SxfPay payment order started.</summary>
        static (long order, string payOrder) OrderToPay(string token, string phone)
        {
            // One biscuit at FPosPrice 6, matching total_fee 6 sent below.
            Call("Mall/AddCart", token, Form("goods_id", "8301", "qty", "1", "price", "0"));
            long id = (long)Call("Mall/OrderSubmit", token, Form("J_Pid", "31", "J_Cid", "3101", "J_Arid", "310115", "J_PayID", "1", "J_FImportFlag", "0",
                "J_FConsignee", "丁", "J_FPhone", phone, "id", "0"))["Data"]["J_KInterID"];
            // The bill number read back from y_Mall_Master goes into detaileds together with the
            // id.
            string billNo = (string)Scalar("select FBillNo from y_Mall_Master where KInterID = @p0", id);
            var pay = Call("Mall/SetRenewalsPay", token, Form("openid", "o-shopper", "total_fee", "6", "years", "1", "detaileds", "[{\"FItemID\":" + id + ",\"number\":\"" + billNo + "\"}]"));
            Assert.Equal("0000", (string)pay["Data"]["code"]);
            // The payment order links to the mall order through MInterID; its FBillNo is what the
            // tests send as ordNo.
            return (id, (string)Scalar("select FBillNo from y_Mall_PayOrder where MInterID = @p0", id));
        }

        [Fact]
        public void AnOrderPaidThroughSxfPayIsMarkedPaidByThePoll()
        {
            var (id, payOrder) = OrderToPay(PhoneLogin("shopper-9", "13500000009"), "13500000009");
            // State 0 before any payment.
            Assert.Equal(0, System.Convert.ToInt32(Scalar("select FStateID from y_Mall_Master where KInterID = @p0", id)));
            // Marks the payment order paid on the SxfPay side; the order should then change
            // through the poll, not through a notice.
            Client.GetStringAsync("http://127.0.0.1:8091/stub/sxf/pay?ordNo=" + payOrder).Wait();
            // Checks FPayFlag every 500 ms, up to 60 times (30 s), and stops as soon as it is
            // nonzero; if it never changes, the asserts below fail.
            for (int i = 0; i < 60 && System.Convert.ToInt32(Scalar("select FPayFlag from y_Mall_Master where KInterID = @p0", id)) == 0; i++) System.Threading.Thread.Sleep(500);
            Assert.Equal(1, System.Convert.ToInt32(Scalar("select FStateID from y_Mall_Master where KInterID = @p0", id)));
            // Both the order's FStateID and the payment order's FPayState become 1.
            Assert.Equal(1, System.Convert.ToInt32(Scalar("select FPayState from y_Mall_PayOrder where FBillNo = @p0", payOrder)));
        }

        [Fact]
        public void SxfPaysNoticeMarksTheOrderPaid()
        {
            var (id, payOrder) = OrderToPay(PhoneLogin("shopper-10", "13500000010"), "13500000010");
            // Posts a raw JSON notice to Mall/SxfPayNotify and returns the response body.
            string Notify(string body) => Client.SendAsync(new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, "Mall/SxfPayNotify")
            { Content = new System.Net.Http.StringContent(body, System.Text.Encoding.UTF8, "application/json") }).Result.Content.ReadAsStringAsync().Result;
            int State() => System.Convert.ToInt32(Scalar("select FStateID from y_Mall_Master where KInterID = @p0", id));
            // A notice SxfPay did not sign, or for another amount than the payment order's, pays nothing.
            Notify("{\"ordNo\":\"" + payOrder + "\",\"amt\":\"6\",\"bizCode\":\"0000\",\"payTime\":\"20261213120000\"}");
            Assert.Equal(0, State());
            // This notice comes from the SxfPay side for this payment order, unlike the hand-built
            // one above.
            string notice = (string)JObject.Parse(Client.GetStringAsync("http://127.0.0.1:8091/stub/sxf/pay?ordNo=" + payOrder).Result)["notice"];
            // Raising FMoney to 7 makes the notice's amount disagree with the payment order, so it
            // is ignored; restoring 6 lets the same notice through.
            Sql("update y_Mall_PayOrder set FMoney = 7 where FBillNo = @p0", payOrder);
            Notify(notice);
            Assert.Equal(0, State());
            Sql("update y_Mall_PayOrder set FMoney = 6 where FBillNo = @p0", payOrder);
            // The accepted notice answers with code "success" and moves the order to state 1.
            Assert.Equal("success", (string)JObject.Parse(Notify(notice))["code"]);
            Assert.Equal(1, State());

            // The other notice form logs a successful payment notice.
            long Logged() => System.Convert.ToInt64(Scalar("select count(*) from t_WebServiceLog where FSendStr = 'SxfPayNotify' and FResultStr = 'OK'"));
            // Log rows are counted before and after, since other notices may already be logged.
            long before = Logged();
            // SxfPay_Notify takes respData as a JSON string nested inside the JSON body.
            var other = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, "Mall/SxfPay_Notify")
            { Content = new System.Net.Http.StringContent("{\"code\":\"0000\",\"respData\":\"{\\\"bizCode\\\":\\\"0000\\\"}\"}", System.Text.Encoding.UTF8, "application/json") };
            Client.SendAsync(other).Result.EnsureSuccessStatusCode();
            Assert.Equal(before + 1, Logged());
        }
    }
}

/*
 * Exposes the member-card mini-program endpoints (login, member data, coupons, balance, timed
 * cards, points, goods, addresses, point-exchange orders, order lists and renewal payment) as
 * ASP.NET Web API actions. Most actions read the "mSystemAppID" header and decode the store
 * (CorpID), member, WeChat user or shop id from it through the GetSystemAppID extension, then hand
 * off to MemberCardService, MallService, ShopCartBill or DBHelper. LoginByPhoneOneKey and
 * SetRenewalsPay instead resolve ids from the "shop_appid" header through SystemInfo. Each result
 * is wrapped in a Result_Model whose status is 1 on success and 0 on failure, except
 * SetRenewalsPay, which uses 2 for failure. The controller holds no fields, so each request is
 * handled only from its own HttpContext.Current values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using WelleNex.BLL;
using WelleNex.Model;
using SystemAppID = WelleNex.BLL.SystemAppID;
using SystemInfo = WelleNex.BLL.SystemInfo;

namespace WelleNex.API.Controllers
{

    /// <summary>
    /// Every action reads its inputs from HttpContext.Current.Request instead of bound parameters,
    /// so a value may come from the query string or the posted form alike.
    /// </summary>
    public class MemberCardController : ApiController
    {

        /// <summary>
        /// 会员小程序登录会员信息返回
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("OnLogin")]
        public Result_Model OnLogin()
        {
            // These defaults are what the client receives if MemberCardService.OnLogin leaves the
            // ref arguments unchanged: a login-error message with status 0.
            string mMsg = "登录异常!";
            int mStatus = 0;
            string appID = CommonFun.ConvertToString(HttpContext.Current.Request["appid"]);
            string code = CommonFun.ConvertToString(HttpContext.Current.Request["code"]);
            // "scene" is forwarded untouched to the service, so its meaning is decided there; the
            // trailing comment marks it as the store id.
            string scene = CommonFun.ConvertToString(HttpContext.Current.Request["scene"]);//门店id
            // The service reports its outcome only through mMsg and mStatus; the returned data is
            // passed through whether or not login succeeded.
            var data = MemberCardService.OnLogin(appID, code, scene, ref mMsg, ref mStatus);
            return new Result_Model(mStatus, mMsg, data);
        }

        /// <summary>
        /// 会员相关信息(卡类型，二维码，余额不足时...)
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetMemberData")]
        public Result_Model GetMemberData()
        {
            string mMsg = "";
            int mStatus = 0;
            // A missing header becomes whatever CommonFun.ConvertToString yields for null, and the
            // service receives that value.
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);

            var memberDatas = MemberCardService.GetMemberData(mSystemAppID);
            // Both a null result and an empty list count as "no member yet", so the client gets
            // status 0 together with a prompt to create the membership.
            if (memberDatas == null || memberDatas.Count == 0)
            {
                mStatus = 0;
                mMsg = "会员信息不存在，请创建";
            }
            else
            {
                mStatus = 1;
            }


            return new Result_Model(mStatus, mMsg, memberDatas);
        }

        /// <summary>
        /// 获取系统常用参数
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SystemParam")]
        public Result_Model SystemParam()
        {
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            // GetSystemAppID returns an int here, so ToString gives its decimal form and a store
            // that cannot be resolved shows up as the string "0" checked below.
            string corpid = mSystemAppID.GetSystemAppID(WxSystemAppID.CorpID).ToString();
            String mSAHostID = mSystemAppID.GetSystemAppID(WxSystemAppID.HostID).ToString();
            string mMsg = "";
            Hashtable param = new Hashtable();
            bool isValid = false;
            Hashtable sysParam = new Hashtable();
            // Without a resolved store the service is not called and the response carries an empty
            // Hashtable with status 0.
            if (corpid == "0")
                mMsg = "分店定位信息错误";
            else
            {
                sysParam = MemberCardService.SystemParam(mSAHostID, corpid);
                if (sysParam != null)
                {
                    // corpid and hostid are added to the service's table, so the client receives
                    // the ids it was resolved against alongside the parameters.
                    sysParam["corpid"] = corpid;
                    sysParam["hostid"] = mSAHostID;
                    param = sysParam;
                    isValid = true;
                }
            }
            // isValid becomes true only when the service returned a table; a null table leaves
            // status 0 with an empty message.
            return new Result_Model(isValid ? 1 : 0, mMsg, param);
        }


        /// <summary>
        /// 优惠券列表
        /// </summary>
        [HttpPost, ActionName("CouponList")]
        public Result_Model CouponList()
        {
            int mStatus = 0;
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            int corpId = mSystemAppID.GetSystemAppID(WxSystemAppID.CorpID);
            int mMemberId = mSystemAppID.GetSystemAppID(WxSystemAppID.MemberID);
            //1表示未使用 2表示已使用 3表示已失效
            var type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            ArrayList list = MallService.GetCouponList(corpId, mMemberId, type);
            // Status is 1 whatever the list holds, so an empty coupon list is still reported as
            // success.
            mStatus = 1;
            return new Result_Model(mStatus, "获取成功！", list);
        }

        /// <summary>
        /// 获取优惠券详情
        /// </summary>
        [HttpPost, HttpGet, ActionName("GetCouponById")]
        public async Task<Result_Model> GetCouponById()
        {
            int mStatus = 0;
            long id = CommonFun.ConvertToBigInt(HttpContext.Current.Request["id"]);
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            int corpId = mSystemAppID.GetSystemAppID(WxSystemAppID.CorpID);
            int mMemberId = mSystemAppID.GetSystemAppID(WxSystemAppID.MemberID);
            // The coupon lookup is scoped by store and member as well as by id, so the same coupon
            // id asked for by another member goes through a different query.
            var res = MallService.GetCouponById(corpId, mMemberId, id);
            mStatus = 1;
            // Only the first element of the result is returned; a null result yields null data
            // through the ?. operator while status stays 1.
            return new Result_Model(mStatus, "获取成功！", res?[0]);
        }

        [HttpPost, ActionName("DepositGiveData")]
        public Result_Model DepositGiveData()
        {
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            int corpId = mSystemAppID.GetSystemAppID(WxSystemAppID.CorpID);
            int mMemberId = mSystemAppID.GetSystemAppID(WxSystemAppID.MemberID);
            // The zero and "0" arguments are fixed here, so this endpoint always asks the service
            // for the same variant of the deposit-give data for the caller's store and member.
            List<t_MemberDepositGive> data = MemberCardService.DepositGiveData(corpId, mMemberId, mSystemAppID, 0, "0");
            return new Result_Model(1, "获取成功!", data);
        }


        /// <summary>
        /// 会员余额明细
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("GetMemberDeposit")]
        public Result_Model GetMemberDeposit()
        {
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            // The member id is widened to long here because the deposit query takes a long, while
            // the decoder yields an int.
            long memberId = mSystemAppID.GetSystemAppID(WxSystemAppID.MemberID);
            // The client sends a 1-based page number and the service expects it 0-based:
            // PageIndex=1 becomes page 0 and PageIndex=3 becomes page 2.
            int page = CommonFun.ConvertToInt(HttpContext.Current.Request["PageIndex"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["PageSize"]);
            int dataType = CommonFun.ConvertToInt(HttpContext.Current.Request["DataType"]);//-1=赠送 1=消费 2=充值
            string dateStar = CommonFun.ConvertToString(HttpContext.Current.Request["DateStar"]);
            string dateEnd = CommonFun.ConvertToString(HttpContext.Current.Request["DateEnd"]);
            // When no start date is sent the range starts 30 days before today, formatted as
            // yyyy-MM-dd.
            if (string.IsNullOrEmpty(dateStar))
            {
                dateStar = DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd");
            }
            // A missing end date defaults to today, so a request with neither date covers the last
            // 30 days up to today.
            if (string.IsNullOrEmpty(dateEnd))
            {
                dateEnd = DateTime.Now.ToString("yyyy-MM-dd");
            }
            var data = MemberCardService.GetMemberDeposit(memberId, dataType, dateStar, dateEnd, page, pageSize, mSystemAppID);
            return new Result_Model(1, "获取成功!", data);
        }
        /// <summary>
        /// 会员次卡
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("GetMemberTime")]
        public Result_Model GetMemberTime()
        {
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            int corpId = mSystemAppID.GetSystemAppID(WxSystemAppID.CorpID);
            // The host id for timed cards is taken from the ShopID slot of the header, not the
            // HostID slot used by SystemParam and GetMemberPoint.
            int hostId = mSystemAppID.GetSystemAppID(WxSystemAppID.ShopID);
            var data = MemberCardService.GetMemberTime(hostId, corpId, mSystemAppID);
            return new Result_Model(1, "获取成功!", data);
        }

        /// <summary>
        /// 会员积分
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("GetMemberPoint")]
        public Result_Model GetMemberPoint()
        {
            // PageIndex and PageSize are passed to the service as raw strings, so parsing and
            // defaults for them are handled there.
            string pageIndex = HttpContext.Current.Request["PageIndex"];
            string pageSize = HttpContext.Current.Request["PageSize"];
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            string memberId = mSystemAppID.GetSystemAppID(WxSystemAppID.MemberID).ToString();
            // The HostID decoded from the header is turned into a string and passed as the
            // service's appid argument.
            string appid = mSystemAppID.GetSystemAppID(WxSystemAppID.HostID).ToString();
            string mid = memberId;
            if (string.IsNullOrEmpty(mid))
            {
                mid = HttpContext.Current.Request["MemberId"];
            }
            ArrayList data = MemberCardService.GetMemberPoint(appid, mid, pageIndex, pageSize, mSystemAppID);
            return new Result_Model(1, "获取成功!", data);
        }

        /// <summary>
        /// 会员修改个人信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("EditDetail")]
        public Result_Model EditDetail()
        {
            // Fields are read as raw strings and passed to UpdateMemberData unparsed; only Sex is
            // converted, to an int.
            string name = HttpContext.Current.Request["Name"];
            int sex = CommonFun.ConvertToInt(HttpContext.Current.Request["Sex"]);
            string birthday = HttpContext.Current.Request["Birthday"];
            string email = HttpContext.Current.Request["Email"];
            string address = HttpContext.Current.Request["Address"];
            string phone = HttpContext.Current.Request["phone"];
            string mMsg;
            int mStatus = 0;
            dynamic member = null;

            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);

            try
            {
                int corpId = mSystemAppID.GetSystemAppID(WxSystemAppID.CorpID);
                long mMemberId = mSystemAppID.GetSystemAppID(WxSystemAppID.MemberID);
                // The store is checked before the member, so a request that has neither gets the
                // store-location message.
                if (!(corpId > 0))
                {
                    mMsg = "门店定位错误";

                }
                else if (!(mMemberId > 0))
                {
                    mMsg = "未绑定会员";

                }
                else
                {
                    // The update is keyed by member id and store id, while the phone and profile
                    // fields are the values written.
                    if (MemberCardService.UpdateMemberData(mMemberId, phone, corpId, name, sex, birthday,
                                                           email, address))
                    {
                        mStatus = 1;
                        mMsg = "修改成功";
                        // After a successful update the member is re-read, so the response
                        // reflects what was stored rather than echoing the request.
                        member = MemberCardService.GetMemberDataByID(mMemberId, corpId, mSystemAppID);
                    }
                    else
                    {
                        mStatus = 0;
                        mMsg = "修改失败";
                    }
                }
            }
            catch
            {
                // Any exception, including one from decoding the header or re-reading the member,
                // is turned into a plain failure with no data.
                return new Result_Model(0, "修改失败");
            }
            return new Result_Model(mStatus, mMsg, member);
        }


        /// <summary>
        /// 会员次卡列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("MemberTimeList")]
        public Result_Model MemberTimeList()
        {
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            long memberId = mSystemAppID.GetSystemAppID(WxSystemAppID.MemberID);
            int corpId = mSystemAppID.GetSystemAppID(WxSystemAppID.CorpID);
            int hostId = mSystemAppID.GetSystemAppID(WxSystemAppID.ShopID);
            // Only the shop id is checked; the member and store ids go to the service as decoded,
            // even if zero.
            if (hostId <= 0)
            {
                return new Result_Model(0, "未定位门店");
            }
            List<MemberTimeResponse> list = MemberCardService.MemberTimeList(corpId, hostId, memberId);
            return new Result_Model(1, "获取成功!", list);
        }
        /// <summary>
        /// 会员次卡详情
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("MemberTimeDtl")]
        public Result_Model MemberTimeDtl()
        {
            // Request["id"] is the timed card's own id; a missing or zero id is rejected before
            // the stock query runs.
            long id = CommonFun.ConvertToBigInt(HttpContext.Current.Request["id"]);//次卡id
            if (id <= 0)
            {
                return new Result_Model(0, "请输入次卡Id");
            }
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            // The stock list is looked up by the card id alone.
            List<MemberTimeStockResponse> list = MemberCardService.GetMemberTimeStock(id);
            return new Result_Model(1, "获取成功!", list);
        }

        /// <summary>
        /// 获取积分列表页
        /// </summary>
        /// <returns></returns>
        [ActionName("GetGoodsList"), HttpGet,HttpPost]
        public Result_Model GetGoodsList()
        {
            string appID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            int corpId = appID.GetSystemAppID(WxSystemAppID.CorpID);
            // page_index is 1-based from the client and turned 0-based here, the same way as in
            // GetMemberDeposit.
            int page_index = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;      //页码索引
            int pagesize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);               //偏移量，每页数
            int class_id = CommonFun.ConvertToInt(HttpContext.Current.Request["class_id"]);                //分类id
            int brand_id = CommonFun.ConvertToInt(HttpContext.Current.Request["brand_id"]);                //品牌id
            int order_type = CommonFun.ConvertToInt(HttpContext.Current.Request["order_type"]);            //排序类型
            string condition = CommonFun.ConvertToString(HttpContext.Current.Request["condition"]);        //筛选条件

            int code = 0;
            string mMsg = "获取成功";

            code = 1;
            // The page of goods and the total count come from two separate calls that share the
            // same filters and sort type; the count ignores paging so the client can compute the
            // number of pages.
            ArrayList goodsList = MallService.GetGoodsList(corpId, page_index, pagesize, class_id, brand_id, condition, order_type);

            int goodsCount = MemberCardService.GetGoodsListCount(corpId, class_id, brand_id, condition, order_type);
            // The four-argument Result_Model carries the total count next to the page of goods.
            return new Result_Model(code, mMsg, goodsList, goodsCount);

        }
        /// <summary>
        /// 获取商品详情
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetGoodsDetails")]
        public Result_Model GetGoodsDetails()
        {
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            long goodsId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["goods_id"]);
            // The header string itself, not decoded ids, is handed to the service along with the
            // goods id.
            Hashtable data = MemberCardService.GetGoodsDetail(mSystemAppID, goodsId);
            return new Result_Model(1, "获取成功", data);
        }

        /// <summary>
        /// 获取收货地址
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetAddressList")]
        public async Task<Result_Model> GetAddressList()
        {
            int status = 0;
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            long m_WeixinID = mSystemAppID.GetSystemAppID(WxSystemAppID.WeixinID);
            // Addresses belong to the WeChat user rather than the member, so a missing WeixinID
            // means the user has to log in again.
            if (m_WeixinID > 0)
            {
                System.Text.StringBuilder strSql = new System.Text.StringBuilder();
                List<System.Data.SqlClient.SqlParameter> ltpara = new List<System.Data.SqlClient.SqlParameter>();
                ltpara.Add(new System.Data.SqlClient.SqlParameter("@FWeixinID", m_WeixinID));
                // The WeixinID is bound as the @FWeixinID parameter, and only that user's rows are
                // returned, with all columns, from the master connection.
                strSql.Append("select *  from t_WxUserAddress     where FWeixinID= @FWeixinID   ");

                System.Collections.ArrayList retu_json = DBHelper.Select(strSql.ToString(), ltpara.ToArray(), DBHelper.ConnMaster);
                status = 1;
                return new Model.Result_Model(status, "获取成功！", retu_json);
            }
            else
            {
                // The failure result uses the two-argument constructor, so no data is attached.
                return new Model.Result_Model(status, "WeixinID 为空,请重新登录");
            }
        }

        /// <summary>
        /// 审核账号功能
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("LoginByPhoneOneKey")]
        public async Task<Result_Model> LoginByPhoneOneKey()
        {
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // All three ids are resolved from the shop_appid header; CorpID and StockID fall back
            // to request values below when they resolve to zero.
            long m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            long m_PtCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.PtCorpID);
            long m_StockID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.StockID);
            string m_code = CommonFun.ConvertToString(HttpContext.Current.Request["code"]);
            string m_openId = CommonFun.ConvertToString(HttpContext.Current.Request["openId"]);
            string m_appId = CommonFun.ConvertToString(HttpContext.Current.Request["appId"]);
            int CorpId = CommonFun.ConvertToInt(HttpContext.Current.Request["CorpId"]);
            // A header that yields no store lets the CorpId request parameter supply it instead.
            if (m_CorpID == 0)
            {
                m_CorpID = CorpId;
            }
            long FStockID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FStockID"]);
            // Likewise, FStockID from the request is used only when the header yields no stock id.
            if (m_StockID == 0)
            {
                m_StockID = FStockID;
            }
            int FParentID = CommonFun.ConvertToInt(HttpContext.Current.Request["FParentID"]);
            // The store id is narrowed back to int for the service call, and the service builds
            // the whole Result_Model that is returned.
            return await MallService.LoginByPhoneOneKey((int)m_CorpID, m_code, m_openId, m_StockID, m_appId, FParentID);
        }


        /// <summary>
        /// 设置默认收货地址
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetDefaultAddress")]
        public Result_Model SetDefaultAddress()
        {
            int status = 0;
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            long addressId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["id"]);
            long weixinId = mSystemAppID.GetSystemAppID(WxSystemAppID.WeixinID);
            // Both the address id and the WeChat user are required; either one at zero fails
            // before the service is called.
            if (weixinId == 0 || addressId == 0)
            {
                return new Model.Result_Model(status, "设置失败,id为空或用户为登录!");
            }
            else
            {
                bool flag = MallService.SetDefaultAddress(addressId, weixinId);
                // The boolean outcome drives the status and message and is also sent back as the
                // data.
                return new Model.Result_Model(flag ? 1 : 0, flag ? "设置成功！" : "设置失败!", flag);
            }
        }

        /// <summary>
        /// 保存地址
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SaveAddress")]
        public Result_Model SaveAddress()
        {
            int status = 0;
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            string json = CommonFun.ConvertToString(HttpContext.Current.Request["json"]);
            long weixinId = mSystemAppID.GetSystemAppID(WxSystemAppID.WeixinID);
            // The whole address arrives as one JSON string and its parsing, together with any
            // insert-or-update choice, happens inside MallService.SaveAddress.
            bool flag = MallService.SaveAddress(json, weixinId);
            status = flag ? 1 : 0;
            return new Model.Result_Model(status, flag ? "编辑成功！" : "编辑失败！", flag);
        }




        /// <summary>
        /// 积分兑换商品
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("ExchangeGood")]
        public Result_Model ExchangeGood()
        {
            // Point exchange has no logic of its own; it runs the same order submission, reading
            // the same request fields.
            return OrderSubmit();
        }


        /// <summary>
        /// 提交订单
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("OrderSubmit")]
        public Result_Model OrderSubmit()
        {
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            int m_CorpID = mSystemAppID.GetSystemAppID(WxSystemAppID.CorpID);
            // The WeChat user id becomes the order's owner below, while the member id is what the
            // point balance is checked against.
            int m_WeixinID = mSystemAppID.GetSystemAppID(WxSystemAppID.WeixinID);
            int memberId = mSystemAppID.GetSystemAppID(WxSystemAppID.MemberID);
            try
            {
                var model = new y_Mall_Shopping();

                Hashtable result = new Hashtable();

                // result holds the default failure that is returned when GenOrder reports false;
                // early exits reuse its status and message.
                result["status"] = 0;
                result["msg"] = "提交订单失败";
                // A missing member is rejected before any form field is parsed.
                if (memberId == 0)
                {
                    result["status"] = 0;
                    result["msg"] = "请先登录，才允许提交订单！";
                    return new Result_Model((int)result["status"], (string)result["msg"], result);

                }
                // Each numeric field becomes 0 when missing or blank; a non-numeric value makes
                // Convert throw and the catch below turns that into a failure carrying the
                // exception message.
                model.FPrvID = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_Pid"]) ? 0 : Convert.ToInt32(HttpContext.Current.Request["J_Pid"]);
                model.FCityID = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_Cid"]) ? 0 : Convert.ToInt32(HttpContext.Current.Request["J_Cid"]);
                model.FAreaID = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_Arid"]) ? 0 : Convert.ToInt32(HttpContext.Current.Request["J_Arid"]);
                model.FShippingID = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_CmpID"]) ? 0 : Convert.ToInt32(HttpContext.Current.Request["J_CmpID"]);
                model.FPayID = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_PayID"]) ? 0 : Convert.ToInt32(HttpContext.Current.Request["J_PayID"]);
                model.FCouponID = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_FCouponID"]) ? 0 : Convert.ToInt32(HttpContext.Current.Request["J_FCouponID"]);
                model.FCouponMoney = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_FCouponMoney"]) ? 0 : Convert.ToDecimal(HttpContext.Current.Request["J_FCouponMoney"]);

                model.FShippingAmt = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_ExpMoney"]) ? 0 : Convert.ToDecimal(HttpContext.Current.Request["J_ExpMoney"]);
                // The import flag defaults to -1 rather than 0, so "not sent" can be told apart
                // from an explicit 0.
                model.FImportsFlag = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_FImportFlag"]) ? -1 : Convert.ToInt32(HttpContext.Current.Request["J_FImportFlag"]);
                // Only the literal "on", as sent by a checked HTML checkbox, sets the bill flag;
                // any other value, or none, gives 0.
                model.FBillFlag = HttpContext.Current.Request["J_FBillFlag"] == "on" ? 1 : 0;
                model.FConsignee = HttpContext.Current.Request["J_FConsignee"];
                // The address stored is the province/city/area text joined directly to the street
                // text with no separator, and a missing part adds nothing.
                model.FAddress = HttpContext.Current.Request["J_FPrCityArea"] + HttpContext.Current.Request["J_FAddress"];
                model.FTelephone = HttpContext.Current.Request["J_FPhone"];
                model.FMessage = HttpContext.Current.Request["J_FMessage"];
                model.type = HttpContext.Current.Request["id"];
                model.FGoodsID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["GoodsID"]);
                model.FCutIntegral = CommonFun.ConvertToDecimal(HttpContext.Current.Request["J_FCutIntegral"]);
                model.FWeixinID = m_WeixinID;
                // Each submission orders a single unit of one goods item.
                model.FQty = 1;
                string mFSckillDetailID = HttpContext.Current.Request["FSckillDetailID"];
                long customerId = m_CorpID;
                // Province and city must both be set; an area id of 0 is still accepted.
                if (model.FPrvID <= 0 || model.FCityID <= 0)
                {
                    result["msg"] = "收货地址无效";
                    return new Result_Model((int)result["status"], (string)result["msg"], result);

                }
                if (model.FPayID <= 0)
                {
                    result["msg"] = "请选择支付方式";
                    return new Result_Model((int)result["status"], (string)result["msg"], result);

                }
                // The member's point balance is read straight from t_Member on the master
                // connection, not through the service layer.
                var list = DBHelper.Select("SELECT * FROM [dbo].[t_Member] where FItemID=@memberId", new List<System.Data.SqlClient.SqlParameter>() { new System.Data.SqlClient.SqlParameter("@memberId", memberId) }.ToArray(), DBHelper.ConnMaster);
                //判断积分是否足额
                if (list.Count == 0)
                {
                    return new Result_Model(0, "会员不存在!");
                }
                // Only the first matching member row is used; FPoint is converted to an int.
                int memberPoint = CommonFun.ConvertToInt((list[0] as Hashtable)["FPoint"]);
                var goodsinfo = DBHelper.Select("SELECT * FROM [dbo].[t_Goods] where FItemID=@goodId", new List<System.Data.SqlClient.SqlParameter>() { new System.Data.SqlClient.SqlParameter("@goodId", model.FGoodsID) }.ToArray(), DBHelper.ConnMaster);
                if (goodsinfo.Count == 0)
                {
                    return new Result_Model(0, "商品不存在!");
                }
                // The goods' point price is compared with the balance; equal values pass, so a
                // member with 500 points can exchange an item priced at 500.
                int goodPoint = CommonFun.ConvertToInt((goodsinfo[0] as Hashtable)["FPoint"]);
                if (goodPoint > memberPoint)
                {
                    return new Result_Model(0, "积分不足!");
                }
                long orderId = 0;
                // The point price is passed to GenOrder, which fills orderId through ref when it
                // succeeds.
                bool flag = MemberCardService.GenOrder(model, m_WeixinID, customerId, ref orderId, goodPoint);
                if (flag)
                {
                    // On success only the new order id is returned, wrapped in an anonymous
                    // object.
                    return new Result_Model(1, "兑换成功!", new { id = orderId });
                }
                // A false return from GenOrder falls back to the default "submit failed" result
                // built at the top.
                return new Result_Model((int)result["status"], (string)result["msg"], result);

            }
            catch (Exception e)
            {
                // The exception is written to the console only; the client receives its message
                // with status 0.
                Console.WriteLine(e.Message);
                Console.WriteLine(e.ToString());
                return new Result_Model(0, e.Message, null);


            }

        }




        /// <summary>
        /// 获取订单列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetOrderList")]
        public Result_Model GetOrderList()
        {
            // The Hashtable gathers the status, message, list and count that are unpacked into the
            // Result_Model at the end.
            Hashtable result = new Hashtable();
            result["status"] = 0;
            result["msg"] = "载入订单数据失败！";
            result["count"] = 0;
            string strJson = CommonFun.ConvertToString(HttpContext.Current.Request["strJson"]);
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            int corpId = mSystemAppID.GetSystemAppID(WxSystemAppID.CorpID);
            int weixinId = mSystemAppID.GetSystemAppID(WxSystemAppID.WeixinID);
            if (weixinId > 0)
            {
                // strJson carries the filter and the page index; the page size is fixed at 10 here
                // whatever the client sends.
                var model = Newtonsoft.Json.JsonConvert.DeserializeObject<T_OrderList>(strJson);
                int pagesize = 10;
                // The final empty-string argument is a fixed value passed to the service.
                var dt = MemberCardService.Get_Order_Payment(weixinId, corpId, model.PageIndex, pagesize, model, "");
                if (dt != null && dt.Rows.Count > 0)
                {
                    List<GoodsJson> data = RegroupOrderList(corpId, dt);
                    result["status"] = 1;
                    result["list"] = data;
                    result["msg"] = "数据加载完毕！";
                    // Every row carries the total row count in FRowCount, so reading it from the
                    // first row gives the overall total for paging.
                    result["count"] = dt.Rows[0]["FRowCount"];
                }
                else if (dt == null || dt.Rows.Count == 0)
                {
                    result["status"] = 1;
                    result["list"] = new List<GoodsJson>();
                    result["msg"] = "数据加载完毕！";
                    result["count"] = 0;
                }

                return new Result_Model((int)result["status"], (string)result["msg"], result["list"], (int)result["count"]);

            }
            else
            {
                result["status"] = 0;
                result["msg"] = "载入数据失败，请先登录！";

                // When not logged in, "list" was never set, so the data passed is null with a
                // count of 0.
                return new Result_Model((int)result["status"], (string)result["msg"], result["list"], (int)result["count"]);

            }
        }

        /// <summary>
        /// 订单详情
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("OrderDetail")]
        public Result_Model OrderDetail()
        {
            int status = 0;
            string mSystemAppID = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["mSystemAppID"]);
            int m_CorpID = mSystemAppID.GetSystemAppID(WxSystemAppID.CorpID);
            int weixinId = mSystemAppID.GetSystemAppID(WxSystemAppID.WeixinID);
            // Only the login is checked; the order lookup below is also keyed by the WeChat user
            // id and the store.
            if (weixinId == 0)
            {
                return new Result_Model(status, "请先登录~");
            }

            // A missing orderId becomes whatever ConvertToBigInt gives and is then passed on as a
            // string.
            long orderId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["orderId"]);

            var orderData = ShopCartBill.GetOrderDetail(m_CorpID, orderId.ToString(), weixinId);

            List<GoodsJson> goodsData = new List<GoodsJson>();
            if (orderData != null && orderData.Rows.Count > 0)
            {

                // Goods lines are fetched by the KInterID of the first order row, so only one
                // order's items are listed.
                foreach (DataRow goods in ShopCartBill.Get_Mall_Detail(Convert.ToInt64(orderData.Rows[0]["KInterID"])).Rows)
                {
                    GoodsJson item = new GoodsJson();
                    item.id = goods["mFGoodID"].ToString();
                    if (!string.IsNullOrEmpty(goods["FThumbImage"].ToString()))
                    {
                        // Unlike RegroupOrderList, the thumbnail path here is returned as stored,
                        // without the ImgSaveUrl prefix.
                        item.img = goods["FThumbImage"].ToString();
                    }
                    item.title = goods["FName"].ToString();
                    item.price = CommonFun.ConvertToDecimal(goods["mFActualPrice"]).ToString();
                    item.qty = CommonFun.ConvertToBigInt(goods["mFQty"]).ToString();
                    item.total = CommonFun.ConvertToDecimal(goods["mFRealAmount"]).ToString();
                    goodsData.Add(item);
                }
            }
            // Status is 1 even when no order matched; the client then gets the order table as
            // returned and an empty goods list.
            status = 1;

            return new Result_Model(status, "获取成功！", new Dictionary<string, object>()
            {
                {"Order",orderData },
                {"Goods",goodsData }
            });

        }

        /// <summary>
        /// Turns each order row of a paged order table into a GoodsJson holding the order's header
        /// fields plus its goods lines, and sets the order's qty to the sum of its line quantities.
        /// </summary>
        public List<GoodsJson> RegroupOrderList(long corpId, DataTable dt)
        {
            List<GoodsJson> list = new List<GoodsJson>();
            foreach (DataRow item in dt.Rows)
            {
                GoodsJson obj = new GoodsJson();
                obj.data = new List<GoodsJson>();

                obj.entryid = item["MInterID"].ToString();
                obj.number = item["FBillNo"].ToString();
                obj.payname = item["PayName"].ToString();
                obj.piece = item["FPiece"].ToString();
                obj.payid = item["FPayID"].ToString();
                obj.paytype = item["FPayType"].ToString();
                // The pay link is built from the order's MInterID, for example
                // "/Order/OrderPayOauth/123" for order 123.
                obj.url = string.Format("/Order/OrderPayOauth/{0}", item["MInterID"]);
                obj.total = CommonFun.ConvertToDecimal(item["FPayRealAmount"]).ToString();
                obj.StateId = item["FStateID"].ToString();
                obj.StateName = item["FStateName"].ToString();
                obj.rowId = item["FRowId"].ToString();
                obj.RowCount = item["FRowCount"].ToString();
                decimal qty = 0;
                // Goods lines are loaded with one Get_Mall_Detail call per order row, so a page of
                // 10 orders makes 10 detail queries.
                foreach (DataRow goods in ShopCartBill.Get_Mall_Detail(Convert.ToInt64(item["MInterID"].ToString())).Rows)
                {
                    GoodsJson g = new GoodsJson();
                    g.href = string.Format("/OrderDetail/{0}/{1}.html", corpId, item["MInterID"]);
                    if (!string.IsNullOrEmpty(goods["FThumbImage"].ToString()))
                    {
                        // Thumbnails are made absolute by prefixing the ImgSaveUrl app setting; an
                        // empty FThumbImage leaves img unset.
                        g.img = System.Configuration.ConfigurationManager.AppSettings["ImgSaveUrl"] + goods["FThumbImage"]?.ToString();
                    }
                    g.title = goods["FName"].ToString();
                    g.price = CommonFun.ConvertToDecimal(goods["mFActualPrice"].ToString()).ToString();
                    g.qty = CommonFun.ConvertToDecimal(goods["mFQty"].ToString()).ToString();
                    g.total = CommonFun.ConvertToDecimal(goods["mFRealAmount"].ToString()).ToString();
                    // The line quantities are added up as decimals, so lines of 2 and 3 units give
                    // the order qty "5".
                    qty += CommonFun.ConvertToDecimal(goods["mFQty"]);

                    obj.data.Add(g);
                }
                obj.qty = qty.ToString();

                list.Add(obj);
            }
            return list;
        }


        /// <summary>
        /// Creates a renewal order and then a payment order for it; the two steps must run in this
        /// order because the payment order needs the bill number from the first.
        /// </summary>
        [HttpPost, ActionName("SetRenewalsPay")]
        public Result_Model SetRenewalsPay()
        {
            string msg = "";
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string openid = CommonFun.ConvertToString(HttpContext.Current.Request["openid"]);
            decimal price = CommonFun.ConvertToDecimal(HttpContext.Current.Request["total_fee"]);
            // A years value of 0 is treated as one year, so a missing value still renews for a
            // year.
            int years = CommonFun.ConvertToInt(HttpContext.Current.Request["years"]);
            if (years == 0) years = 1;
            // detaileds must be a JSON array; only its first element is used below.
            var dataList = Newtonsoft.Json.JsonConvert.DeserializeObject<ArrayList>(CommonFun.ConvertToString(HttpContext.Current.Request["detaileds"]));
            int corpId = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            int hostid = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.HostID);

            int ObjectId = 0;

            // The first element is serialized and parsed again to turn the loosely typed JSON
            // object into a Dictionary<string, object> for the order builder.
            var d = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(Newtonsoft.Json.JsonConvert.SerializeObject(dataList[0]));

            var Fbillno = MallCommon.SaveRenewalsOrder(corpId, hostid, price, years, ref msg, ObjectId, shop_appid, d);
            // An empty bill number means the order was not created; the service's message is used
            // when it set one, else a generic one, with status 2.
            if (Fbillno == "") return new Result_Model(2, !string.IsNullOrEmpty(msg) ? msg : "生成订单失败");
            var data = new Dictionary<string, object>();
            //生成订单后，调支付系统下单。
            var isflag = SxfPayCommon.GetCreateOrderPay(corpId, openid, price, Fbillno, ref msg, ref data, true);
            if (!isflag) return new Result_Model(2, !string.IsNullOrEmpty(msg) ? msg : "获取失败");

            //生成续费查询记录
            MemberCardService.SetRepeatQueryPay(dataList, Fbillno, corpId, years, ObjectId, shop_appid);

            return new Result_Model(1, "获取成功", data);
        }

    }
}

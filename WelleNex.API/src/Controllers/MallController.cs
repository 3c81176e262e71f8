/*
 * Serves the shop's mini-program HTTP endpoints for login, addresses, goods and home data, the
 * shopping cart, freight calculation, order submission, order listing, cancellation and receipt,
 * coupons, store lookup and binding, renewal payments and payment notifications. Most actions read
 * a shop_appid header and pass it to SystemInfo.GetSystemAppID to get the caller's corp, user and
 * Weixin IDs. They then send those IDs, with query or form values, to MallService, MallCommon or
 * ShopCartBill and wrap the outcome in a Result_Model whose first argument is the status flag. A
 * typical purchase runs AddCart, AccExpMoney, OrderSubmit and GetMallPayment, and then the payment
 * provider posts to SxfPayNotify, which marks the pay record and the order master as paid. The
 * class holds no fields. The only state written across requests is the static
 * ComponentVerifyTicket, and every action reads HttpContext.Current, so the actions only work
 * inside an ASP.NET request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PluSoft.Utils;
using WelleNex.BLL;
using WelleNex.BLL.SxfPay;
using WelleNex.BLL.WxThirdParty;
using WelleNex.Model;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace WelleNex.API.Controllers
{
    /// <summary>
    /// A Web API controller with no instance state. Each action reads its inputs straight from the
    /// current request rather than from bound parameters, except CallBack and GenQRCode, which take
    /// a body.
    /// </summary>
    public class MallController : ApiController
    {
        #region 小程序 三方

       

        /// <summary>
        /// 三方回调审核添加 
        /// </summary>        
        [Route("{id}/{action}")]
        [ActionName("CallBack")]
        [HttpPost]
        [HttpGet]
        public Object CallBack(string id, [FromBody] Hashtable ht)
        {
            // The posted body is bound to a Hashtable, so each field is read by key, and a missing
            // key gives null rather than throwing.
            string AppId = ht["AppId"] as string;
            long CreateTime = CommonFun.ConvertToBigInt(ht["CreateTime"]);
            string InfoType = ht["InfoType"] as string;
            string ComponentVerifyTicket = ht["ComponentVerifyTicket"] as string;
            // Only a non-empty ticket overwrites the stored value, so a notification without the
            // field leaves the last ticket in place. The value is static, so every request in the
            // process sees the latest one.
            if (!string.IsNullOrEmpty(ComponentVerifyTicket)) MallWxThirdPartyConfig.ComponentVerifyTicket = ComponentVerifyTicket;

            // The literal success reply goes back whatever the payload held, including when no
            // ticket was present.
            return "success";

        }


        #endregion

      


        /// <summary>
        /// 获取微信WXVerityCallBack回调
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HttpGet]
        [ActionName("WXVerityCallBack")]
        public Result_Model WXVerityCallBack()
        {
            // Answers every GET or POST with a fixed status-1 result and reads nothing from the
            // request.
            return new Result_Model(1, "WXVerityCallBack获取成功");
        }


        /// <summary>
        /// 获取商品列表
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("GetGoodsDetails")]
        public Result_Model GetGoodsDetails()
        {
            // The app id comes from the shop_appid header, while goods_id comes through the
            // Request indexer, which searches the query string, form, cookies and server variables
            // in turn.
            string App_Id = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            long FGoodsID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["goods_id"]);
            Hashtable GoodsDetail = MallCommon.GetGoodsDetail(App_Id, FGoodsID);
            // Status is 1 whatever the lookup returned, so the client must inspect the data
            // itself.
            return new Result_Model(1, "获取成功", GoodsDetail);
        }

        /// <summary>
        /// 获取用户登录信息
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("OnUserLogin")]
        public Result_Model OnUserLogin()
        {
            // Unlike most actions, this one takes the app id from the request values rather than
            // from the shop_appid header, because the caller has no session yet.
            string App_Id = CommonFun.ConvertToString(HttpContext.Current.Request["appid"]);
            string code = CommonFun.ConvertToString(HttpContext.Current.Request["code"]);
            int CorpId = CommonFun.ConvertToInt(HttpContext.Current.Request["CorpId"]);
            long FStockID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FStockID"]);
            int FParentID = CommonFun.ConvertToInt(HttpContext.Current.Request["FParentID"]);

            // status and msg start as defaults and are passed by ref, so MallCommon.OnUserLogin
            // can overwrite both.
            int status = 0;
            string msg = "获取成功";
            ArrayList dt = MallCommon.OnUserLogin(App_Id, code, ref status, ref msg,CorpId,FStockID,FParentID);
            // A null or empty result forces status to 0, even if the service had set it to 1. msg
            // keeps whatever value the call left.
            if (dt == null || dt.Count == 0)
            {
                status = 0;
            }

            return new Result_Model(status, msg, dt);
        }

        /// <summary>
        /// 一键登录云商城
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HttpGet]
        [ActionName("LoginByPhoneOneKey")]
        public async Task<Result_Model> LoginByPhoneOneKey()
        {
            // The header decides the shop. The three IDs looked up from it take precedence over
            // the values the client sends.
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            long m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            long m_PtCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_PtCorpID); //商城公众号绑定的appId
            long m_StockID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_StockID);//绑定的门店
            string m_code = CommonFun.ConvertToString(HttpContext.Current.Request["code"]);
            string m_unionid = CommonFun.ConvertToString(HttpContext.Current.Request["unionId"]);          
            string m_appId = CommonFun.ConvertToString(HttpContext.Current.Request["appId"]);


            int CorpId = CommonFun.ConvertToInt(HttpContext.Current.Request["CorpId"]);
            // The request's CorpId is only a fallback. If shop_appid resolves to corp 12, then 12
            // is used even when CorpId=5 is sent. If the lookup gives 0, then 5 is used.
            if (m_CorpID == 0) m_CorpID = CorpId;

            long FStockID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FStockID"]);
            // Same fallback rule for the store: a stock ID bound to the app wins over FStockID
            // from the request.
            if (m_StockID == 0) m_StockID = FStockID;

            int FParentID = CommonFun.ConvertToInt(HttpContext.Current.Request["FParentID"]);
            // The service result is returned as is, so its status and message reach the client
            // unchanged.
            return await MallService.LoginByPhoneOneKey((int)m_CorpID, m_code, m_unionid,m_StockID, m_appId,FParentID);
        }


        /// <summary>
        /// 获取地址列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HttpGet]
        [ActionName("GetAddressList")]
        public async Task<Result_Model> GetAddressList()
        {
            // Status stays 0 unless the caller has a resolved Weixin ID, which is the login check
            // used by the address actions.
            int status = 0;
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            long m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);

            // A Weixin ID of 0 means shop_appid did not map to a logged-in user, so the list is
            // not queried at all.
            if (m_WeixinID > 0)
            {
                ArrayList dt = MallService.GetAddressList(m_WeixinID);
                status = 1;
                return new Result_Model(status, "获取成功！", dt);
            }
            else
            {
                return new Result_Model(status, "WeixinID 为空,请重新登录");
            }
        }


        /// <summary>
        /// Returns one address of the caller. Both the address id and the caller's Weixin ID go to
        /// the service.
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("GetAddressById")]
        public async Task<Result_Model> GetAddressById()
        {
            int status = 0;
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // A missing or unparseable id converts to 0 here, and that value is passed on
            // unchanged.
            long id = CommonFun.ConvertToBigInt(HttpContext.Current.Request["id"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_UserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_UserID);
            long m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);
            ArrayList dt = MallService.GetAddressById(id, m_WeixinID);
            // An empty result yields status 0 with a failure message. This covers an unknown id
            // and an id not found for this Weixin ID.
            if (dt.Count == 0) return new Result_Model(status, "获取失败！");
            status = 1;
            // Only the first row is returned, as a single object rather than a list.
            return new Result_Model(status, "获取成功！", dt[0]);
        }


        /// <summary>
        /// Lists the available payment methods. The call takes no shop or user arguments, so every
        /// caller gets the same list.
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("GetPay")]
        public Result_Model GetPay()
        {
            int status = 0;
            ArrayList dt = MallService.GetPay();
            status = 1;
            return new Result_Model(status, "获取成功！", dt);
        }

        /// <summary>
        /// Deletes one address for the caller, by address id and Weixin ID.
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("DelAddress")]
        public Result_Model DelAddress()
        {
            int status = 0;
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            long id = CommonFun.ConvertToBigInt(HttpContext.Current.Request["id"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_UserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_UserID);
            long m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);
            bool IsSucceed = MallService.DelAddress(id, m_WeixinID);

            // Status is 1 whatever the outcome. The message and the boolean in the data say
            // whether the row was deleted.
            status = 1;
            return new Result_Model(status, IsSucceed ? "删除成功！" : "删除失败！", IsSucceed);
        }


        /// <summary>
        /// Creates or edits an address from the raw "json" request value, which goes to the service
        /// as a string.
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("SaveAddress")]
        public Result_Model SaveAddress()
        {
            int status = 0;
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string Info = CommonFun.ConvertToString(HttpContext.Current.Request["json"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_UserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_UserID);
            long m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);

            bool IsSucceed = MallService.SaveAddress(Info, m_WeixinID);
            // Here, unlike DelAddress, the status itself follows the outcome: 1 on success, 0 on
            // failure.
            status = IsSucceed ? 1 : 0;
            return new Result_Model(status, IsSucceed ? "编辑成功！" : "编辑失败！", IsSucceed);
        }

        /// <summary>
        /// Marks one of the caller's addresses as the default.
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("SetDefaultAddress")]
        public Result_Model SetDefaultAddress()
        {
            int status = 0;
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            long id = CommonFun.ConvertToBigInt(HttpContext.Current.Request["id"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_UserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_UserID);
            long m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);
            // A zero Weixin ID (no login) or a zero id (missing or unparseable) returns status 0
            // before the service is called.
            if (m_WeixinID == 0 || id == 0)
            {
                return new Result_Model(status, "设置失败,id为空或用户为登录!");
            }

            bool IsSucceed = MallService.SetDefaultAddress(id, m_WeixinID);
            return new Result_Model(IsSucceed ? 1 : 0, IsSucceed ? "设置成功！" : "设置失败!", IsSucceed);
        }

        /// <summary>
        /// 获取首页数据
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("GetHomeData")]
        public Result_Model GetHomeData()
        {
            // The home page data is scoped only by corp, so every user of the same shop gets the
            // same result.
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_PtCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_PtCorpID);
            int status = 0;
            string msg = "获取成功";

            // The first argument to GetAdvList picks the group: 0 fills AdvCar, 2 fills AdvPosit
            // and 1 fills ClassNav. The other two arguments are the same in all three calls.
            ArrayList AdvCar = MallService.GetAdvList(0, m_CorpID, 4);
            ArrayList AdvPosit = MallService.GetAdvList(2, m_CorpID, 4);
            ArrayList ClassNav = MallService.GetAdvList(1, m_CorpID, 4);
            // The three lists are keyed by name so the client can read each block separately, and
            // an empty group still appears as a key.
            Dictionary<string, object> dt = new Dictionary<string, object>
            {
                {"AdvCar", AdvCar},
                {"AdvPosit", AdvPosit},
                {"ClassNav", ClassNav},
            };

            status = 1;
            return new Result_Model(status, msg, dt);
        }

        /// <summary>
        /// 获取商品列表
        /// </summary>
        [HttpPost, HttpGet]
        [ActionName("GetGoodsList")]
        public Result_Model GetGoodsList()
        {
            // Goods are listed per corp from the header. The appid request value is read, but it
            // is not passed to either query.
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string App_Id = CommonFun.ConvertToString(HttpContext.Current.Request["appid"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            // The client sends a 1-based page number, and the service receives it 0-based: a
            // request for page 3 is passed on as 2.
            int page_index = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int page_size = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int class_id = CommonFun.ConvertToInt(HttpContext.Current.Request["class_id"]);
            int brand_id = CommonFun.ConvertToInt(HttpContext.Current.Request["brand_id"]);
            int order_type = CommonFun.ConvertToInt(HttpContext.Current.Request["order_type"]);
            string condition = CommonFun.ConvertToString(HttpContext.Current.Request["condition"]);
            int status = 0;
            string msg = "获取成功";
            status = 1;
            //获取分页
            ArrayList dt = MallService.GetGoodsList(m_CorpID, page_index, page_size, class_id, brand_id, condition, order_type);
            // The total without paging goes back as the fourth Result_Model argument, so the
            // client can work out the number of pages.
            int nums = MallService.GetGoodsListCount(m_CorpID, class_id, brand_id, condition, order_type);
            return new Result_Model(status, msg, dt, nums);
        }


        /// <summary>
        /// 获取商城运费
        /// </summary>
        [HttpGet,HttpPost]
        [ActionName("AccExpMoney")]
        public Result_Model AccExpMoney()
        {
            // The hashtable starts with failure values, status 0 and ExpMoney "0", which are what
            // the method returns if anything throws before a success path.
            Hashtable ht=new Hashtable();
            ht["status"] = 0;
            ht["msg"] = "计算运费失败！";
            ht["ExpMoney"] = "0";
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string strJson = CommonFun.ConvertToString(HttpContext.Current.Request["strJson"]);

            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);            
            long m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);

            try
            {
                decimal ExpMoney = 0;
                long DefaultUserID = 0; //系统设置用户,如OA
                int QtyNum = 0;//商品定制需求
                decimal FWeightTotal = 0;
                decimal FBulkTotal = 0;
                // Malformed strJson throws here or at the next line, and the catch then hands back
                // the failure defaults.
                T_AccExpMoney T_ExpMoney_Data = Newtonsoft.Json.JsonConvert.DeserializeObject<T_AccExpMoney>(strJson);
                // ImportFlag 1 switches the owner ID to the fixed value 1, and any other flag uses
                // the caller's corp. This ID scopes both the cart read and the freight rules.
                DefaultUserID = (T_ExpMoney_Data.ImportFlag == 1) ? 1 : m_CorpID;
                //1.获取购物车(获取符合条件的运费规则)
                DataTable dt_cart = ShopCartBill.GetShopCart(m_WeixinID, DefaultUserID, T_ExpMoney_Data.ImportFlag);

                //2.层层算法
                DataTable dt_rule = ShopCartBill.AccExpMoney(T_ExpMoney_Data.FCmpID, T_ExpMoney_Data.Pid, T_ExpMoney_Data.Cid, T_ExpMoney_Data.ArID, DefaultUserID);
                // In the free-shipping branch, the cart's RealMoney values are summed and compared
                // with the rule's FMin. For example, rows of 80 and 30 total 110: with FMin 99 the
                // freight is 0, and with FMin 200 the freight is the rule's FMax.
                if (ShopCartBill.IsPinkage(DefaultUserID))
                {
                    // This branch reads dt_cart and dt_rule.Rows[0] directly, so a null cart or an
                    // empty rule table throws, and the request ends with the failure defaults.
                    foreach (DataRow dr in dt_cart.Rows)
                    {
                        ExpMoney += string.IsNullOrWhiteSpace(dr["RealMoney"].ToString()) ? 0 : Convert.ToDecimal(dr["RealMoney"].ToString());
                    }
                    ExpMoney = ExpMoney >= Convert.ToDecimal(dt_rule.Rows[0]["FMin"].ToString()) ? 0 : Convert.ToDecimal(dt_rule.Rows[0]["FMax"].ToString());
                    ht["status"] = 1;
                    ht["msg"] = "计算运费成功！";
                    ht["ExpMoney"] = ExpMoney;
                    // Returns at once, so the rule-based calculation below runs only when
                    // IsPinkage is false.
                    return new Result_Model((int)ht["status"], (string)ht["msg"], ht["ExpMoney"]);
                }
                // Totals the quantity, weight and bulk across the cart rows, counting a blank cell
                // as 0. An empty or null cart leaves all three at 0.
                if (dt_cart != null && dt_cart.Rows.Count > 0)
                {

                    foreach (DataRow dr in dt_cart.Rows)
                    {
                        QtyNum += string.IsNullOrWhiteSpace(dr["FQty"].ToString()) ? 0 : Convert.ToInt32(dr["FQty"].ToString());
                        FWeightTotal += string.IsNullOrWhiteSpace(dr["FWeight"].ToString()) ? 0 : Convert.ToDecimal(dr["FWeight"].ToString());
                        FBulkTotal += string.IsNullOrWhiteSpace(dr["FBulk"].ToString()) ? 0 : Convert.ToDecimal(dr["FBulk"].ToString());
                    }
                }
                if (dt_rule != null && dt_rule.Rows.Count > 0)
                {
                    // All freight parameters come from the first matching rule row, and any
                    // further rows are ignored.
                    decimal FBaseQty = Convert.ToDecimal(dt_rule.Rows[0]["FBaseQty"].ToString()); //基础重量
                    decimal FFreight = Convert.ToDecimal(dt_rule.Rows[0]["FFreight"].ToString()); //基础运费
                    decimal FOthQty = Convert.ToDecimal(dt_rule.Rows[0]["FOthQty"].ToString()); //超重每几公斤加费
                    decimal FOthMoney = Convert.ToDecimal(dt_rule.Rows[0]["FOthMoney"].ToString()); //超重加收运费
                    decimal FCalculateType = Convert.ToDecimal(dt_rule.Rows[0]["FCalculateType"].ToString());//计算方式(0:计件 1:按重量 2:按体积)

                    //0:计件 1:按重量 2:按体积
                    if (FCalculateType == 0)
                    {
                        // A step of 0 is replaced by 1 so that the division below cannot throw
                        // DivideByZeroException.
                        if (FOthQty == 0) FOthQty = 1;
                        // Per-piece pricing: each started step beyond the base quantity adds
                        // FOthMoney. With QtyNum 7, FBaseQty 3 and FOthQty 2, the value is
                        // ceil(4/2) = 2, so FFreight 10 and FOthMoney 5 give 10 + 2*5 = 20.
                        decimal over_num = Math.Ceiling((QtyNum - FBaseQty) / FOthQty);
                        // When the cart is under the base quantity, the result is negative, for
                        // example (1-5)/2 = -2. Clamping it to 0 leaves only the base freight.
                        if (over_num < 0) { over_num = 0; }
                        ExpMoney = FFreight + (over_num * FOthMoney);
                    }
                    else if (FCalculateType == 1)
                    {
                        if (FOthQty == 0) FOthQty = 1;
                        // Weight pricing multiplies the difference between total quantity and base
                        // quantity by the summed FWeight column. With QtyNum 4, FBaseQty 2,
                        // FWeightTotal 1.5 and FOthQty 1, this gives ceil(6 - 3) = 3 extra steps.
                        decimal over_num = Math.Ceiling((QtyNum * FWeightTotal - FBaseQty * FWeightTotal) / FOthQty);
                        if (over_num < 0) { over_num = 0; }
                        ExpMoney = FFreight + (over_num * FOthMoney);
                    }
                    else if (FCalculateType == 2)
                    {
                        if (FOthQty == 0) FOthQty = 1;
                        // Volume pricing uses the same formula as the weight branch, but with the
                        // summed FBulk column.
                        decimal over_num = Math.Ceiling((QtyNum * FBulkTotal - FBaseQty * FBulkTotal) / FOthQty);
                        if (over_num < 0) { over_num = 0; }
                        ExpMoney = FFreight + (over_num * FOthMoney);
                    }
                    // Success is reported for every rule row. A FCalculateType other than 0, 1 or
                    // 2 skips all three branches, so ExpMoney stays 0.
                    ht["status"] = 1;
                    ht["msg"] = "计算运费成功！";
                    ht["ExpMoney"] = ExpMoney;
                }
                else
                {
                    // When no rule matches, the method still reports success, with zero freight.
                    ht["status"] = 1;
                    ht["msg"] = "计算运费成功！";
                    ht["ExpMoney"] = 0;
                }
                return new Result_Model((int)ht["status"], (string)ht["msg"], ht["ExpMoney"]);
            }
            catch (System.Exception ex)
            {
                // The exception goes only to the console. Execution then falls through to the
                // return below with the failure defaults.
                Console.WriteLine(ex.Message);
            }
            return new Result_Model((int)ht["status"], (string)ht["msg"], ht["ExpMoney"]);
        }

        /// <summary>
        /// 获取购物车
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("GetShopCart")]
        public Result_Model GetShopCart()
        {
            // Returns the caller's cart for corp and Weixin ID, with import flag 0.
            int status = 0;

            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string Info = CommonFun.ConvertToString(HttpContext.Current.Request["json"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_UserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_UserID);
            int m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);
            // The cart DataTable is turned into a list of rows so that it serialises as a JSON
            // array.
            ArrayList FData = DBHelper.DataTable2ArrayList(ShopCartBill.GetShopCart(m_WeixinID, m_CorpID, 0));
            // Status is always 1 here, and the message text is the same one the edit actions use.
            status = 1;
            return new Result_Model(status, "编辑成功！", FData);
        }

        /// <summary>
        /// 加入购物车
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("AddCart")]
        public Result_Model AddCart()
        {
            int status = 0;
            // Adds goods to the caller's cart. The goods id, quantity and price all come from the
            // request, and the corp and Weixin IDs come from the header.
            long FGoodsid = CommonFun.ConvertToBigInt(HttpContext.Current.Request["goods_id"]);
            // The quantity is parsed with the big-integer converter and then held as a decimal for
            // the cart call.
            decimal FQty = CommonFun.ConvertToBigInt(HttpContext.Current.Request["qty"]);
            decimal FPrice = CommonFun.ConvertToDecimal(HttpContext.Current.Request["price"]);
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_UserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_UserID);
            int m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);
            bool flag = ShopCartBill.AddCart(FGoodsid, FQty, FPrice, m_CorpID, m_WeixinID, 0);
            // Status is 1 whatever AddCart returns, and the boolean in the data carries the
            // outcome.
            status = 1;
            return new Result_Model(status, "编辑成功！", flag);
        }

        /// <summary>
        /// 删除购物车商品
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("DelCartGoods")]
        public Result_Model DelCartGoods()
        {
            int status = 0;
            // The cart line is identified only by its FEntryID.
            long FEntryID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FEntryID"]);

            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // The delete receives the entry ID alone. The header value read above is not passed to
            // it.
            bool flag = ShopCartBill.DelCartGoods(FEntryID);
            // As with AddCart, status is fixed at 1, and the flag in the data tells whether the
            // line was removed.
            status = 1;
            return new Result_Model(status, "编辑成功！", flag);
        }

        /// <summary>
        /// 修改购物车数量
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("UpCart")]
        public Result_Model UpCart()
        {
            int status = 0;
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            long FGoodsid = CommonFun.ConvertToBigInt(HttpContext.Current.Request["goods_id"]);
            decimal FQty = CommonFun.ConvertToBigInt(HttpContext.Current.Request["qty"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);
            // Sets the quantity of one goods id in the cart of this Weixin ID and corp. The corp
            // and Weixin arguments come in the opposite order from AddCart.
            bool flag = ShopCartBill.UpCart(FGoodsid, FQty, m_WeixinID, m_CorpID);
            // Status is 1 whatever the update returns, and the flag in the data holds the result.
            status = 1;
            return new Result_Model(status, "编辑成功！", flag);
        }

        /// <summary>
        /// 获取付款信息
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("GetMallPayment")]
        public Result_Model GetMallPayment()
        {
            int status = 0;
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // KInterID is the order key that OrderSubmit returns as J_KInterID.
            long KInterID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["KInterID"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);
            // The payment record is looked up by order key alone, and the corp and Weixin IDs
            // resolved above are not used in the query.
            DataTable dt = ShopCartBill.Get_Mall_Payment(KInterID);
            ArrayList data = DBHelper.DataTable2ArrayList(dt);
            // Status and message both depend only on whether any payment row came back.
            status = (data.Count > 0) ? 1 : 0;
            string msg = (data.Count > 0) ? "获取成功！" : "无此数据！";
            return new Result_Model(status, msg, data);
        }

        /// <summary>
        /// 购物车订单生成
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("OrderSubmit")]
        public Result_Model OrderSubmit()
        {
            // Turns the caller's cart, or a single seckill item, into a saved order, then decides
            // between immediate settlement and the payment page.
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);
            int m_UserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_UserID);

            // Everything runs inside one try. Any exception, including a FormatException from a
            // non-numeric field below, returns status 0 with the exception message.
            try
            {
                y_Mall_Shopping y_Mall_Shopping_Data = new y_Mall_Shopping();
                Hashtable ht = new Hashtable();
                ht["status"] = 0;
                ht["msg"] = "提交订单失败";
                //判断登录              
                if (m_UserID == 0)
                {
                    ht["status"] = 0;
                    ht["msg"] = "请先登录，才允许提交订单！";
                    return new Result_Model((int)ht["status"], (string)ht["msg"], ht);
                }
                // The Weixin ID is the owner under which the cart is read and the order saved.
                long DefaultUserID = m_WeixinID;

                // Each numeric field follows the same rule: blank gives 0, and a number is parsed
                // with Convert, which throws on any other text.
                y_Mall_Shopping_Data.FPrvID = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_Pid"]) ? 0 : Convert.ToInt32(HttpContext.Current.Request["J_Pid"]);
                y_Mall_Shopping_Data.FCityID = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_Cid"]) ? 0 : Convert.ToInt32(HttpContext.Current.Request["J_Cid"]);
                y_Mall_Shopping_Data.FAreaID = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_Arid"]) ? 0 : Convert.ToInt32(HttpContext.Current.Request["J_Arid"]);
                y_Mall_Shopping_Data.FShippingID = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_CmpID"]) ? 0 : Convert.ToInt32(HttpContext.Current.Request["J_CmpID"]);
                y_Mall_Shopping_Data.FPayID = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_PayID"]) ? 0 : Convert.ToInt32(HttpContext.Current.Request["J_PayID"]);

                y_Mall_Shopping_Data.FCouponID = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_FCouponID"]) ? 0 : Convert.ToInt32(HttpContext.Current.Request["J_FCouponID"]);
                y_Mall_Shopping_Data.FCouponMoney = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_FCouponMoney"]) ? 0 : Convert.ToDecimal(HttpContext.Current.Request["J_FCouponMoney"]);

                y_Mall_Shopping_Data.FShippingAmt = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_ExpMoney"]) ? 0 : Convert.ToDecimal(HttpContext.Current.Request["J_ExpMoney"]);
                // A blank import flag becomes -1, which the check further down rejects.
                y_Mall_Shopping_Data.FImportsFlag = string.IsNullOrWhiteSpace(HttpContext.Current.Request["J_FImportFlag"]) ? -1 : Convert.ToInt32(HttpContext.Current.Request["J_FImportFlag"]); //1-进口商品 0-国内商品  -1 非法参数
                // Only the exact value "on", as a checkbox posts it, asks for an invoice. Any
                // other value, or none, gives 0.
                y_Mall_Shopping_Data.FBillFlag = (HttpContext.Current.Request["J_FBillFlag"] == "on") ? 1 : 0; //是否开发票
                y_Mall_Shopping_Data.FConsignee = HttpContext.Current.Request["J_FConsignee"];
                // The stored address is the region text joined directly to the street detail, with
                // no separator.
                y_Mall_Shopping_Data.FAddress = HttpContext.Current.Request["J_FPrCityArea"] + HttpContext.Current.Request["J_FAddress"];
                y_Mall_Shopping_Data.FTelephone = HttpContext.Current.Request["J_FPhone"];
                y_Mall_Shopping_Data.FMessage = HttpContext.Current.Request["J_FMessage"];
                y_Mall_Shopping_Data.type = HttpContext.Current.Request["id"];

                string FSckillDetailID = HttpContext.Current.Request["FSckillDetailID"];
                // The corp ID is used as the stock ID for both the cart read and the save.
                long m_StockID = m_CorpID;

                // The cart must be non-empty unless type is "1" and FSckillDetailID is given. For
                // example, type "1" with detail "88" skips the check, while type "1" without a
                // detail still needs cart rows.
                if (!(y_Mall_Shopping_Data.type == "1" && !string.IsNullOrEmpty(FSckillDetailID)))
                {
                    DataTable dt_Cart = ShopCartBill.GetShopCart(DefaultUserID, m_StockID, y_Mall_Shopping_Data.FImportsFlag);
                    if (dt_Cart.Rows.Count <= 0)
                    {
                        ht["msg"] = "购物车商品无效，请重新下单！";
                        return new Result_Model((int)ht["status"], (string)ht["msg"], ht);
                    }
                }
                // Province and city must both be set, but the area may be 0.
                if (!(y_Mall_Shopping_Data.FPrvID > 0 && y_Mall_Shopping_Data.FCityID > 0))
                {
                    ht["msg"] = "收货地址无效";
                    return new Result_Model((int)ht["status"], (string)ht["msg"], ht);
                }
                if (!(y_Mall_Shopping_Data.FPayID > 0))
                {
                    ht["msg"] = "请选择支付方式";
                    return new Result_Model((int)ht["status"], (string)ht["msg"], ht);
                }
                if (y_Mall_Shopping_Data.FImportsFlag < 0)
                {
                    ht["msg"] = "商品型定义无效";
                    return new Result_Model((int)ht["status"], (string)ht["msg"], ht);
                }
                // SaveOrder writes the new order's KInterID into BillID by ref, and the payment
                // lookup and the redirect depend on that value.
                long BillID = 0;//订单KInterID
                bool bo = ShopCartBill.SaveOrder(y_Mall_Shopping_Data, DefaultUserID, m_StockID, FSckillDetailID, ref BillID);
                if (bo)
                {
                    // The amount actually payable is read back from the saved order's payment
                    // record. No row counts as 0, which then counts as nothing left to pay.
                    DataTable dt_pay = ShopCartBill.Get_Mall_Payment(BillID);
                    decimal FPayRealAmount = dt_pay.Rows.Count > 0 ? Convert.ToDecimal(dt_pay.Rows[0]["FPayRealAmount"].ToString()) : 0;
                    ht["status"] = 1;
                    ht["J_KInterID"] = BillID;
                    ht["msg"] = "恭喜您，保存订单成功！";

                    //货到付款，尊享会员订单 无需支付
                    if (y_Mall_Shopping_Data.FPayID == 6 || FPayRealAmount <= 0)
                    {
                        //直接更新为已支付
                        ShopCartBill.UpdateOrderState(BillID.ToString(), "6");

                        // Pay method 6 or a non-positive amount sets order state "6" right away
                        // and sends the client to the member page, so no payment step follows.
                        ht["href"] = "/member.html";
                    }
                    else
                    {
                        // Every other order goes to the payment page for this bill.
                        ht["href"] = string.Format("/Order/OrderPayOauth/{0}", BillID);
                    }
                }
                // When SaveOrder returns false, ht still holds status 0 and the default failure
                // message.
                return new Result_Model((int)ht["status"], (string)ht["msg"], ht);
            }
            catch (System.Exception ex)
            {
                // Both the message and the full trace are written to the console before the
                // failure result is built.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.ToString());
                return new Result_Model(0, ex.Message, null);
            }

        }


        /// <summary>
        /// 获取优惠券列表
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HttpGet]
        [ActionName("GetCouponList")]
        public async Task<Result_Model> GetCouponList()
        {
            // Lists coupons for a member of the shop, with the member ID and the list type both
            // coming from the request.
            int status = 0;
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            long m_MemberId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["MemberId"]);
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_UserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_UserID);
            long m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);

            // Only the corp, member and type reach the service. The user and Weixin IDs resolved
            // above are not passed on.
            ArrayList dt = MallService.GetCouponList(m_CorpID, m_MemberId, type);
            status = 1;
            return new Result_Model(status, "获取成功！", dt);
        }


        [HttpPost]
        [HttpGet]
        [ActionName("GetCouponById")]
        public async Task<Result_Model> GetCouponById()
        {
            // Returns one coupon by id for a member of the shop.
            int status = 0;
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            long m_MemberId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["MemberId"]);
            long id = CommonFun.ConvertToBigInt(HttpContext.Current.Request["id"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_UserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_UserID);
            long m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);

            ArrayList dt = MallService.GetCouponById(m_CorpID, m_MemberId, id);
            status = 1;
            // The null-conditional gives null data when the service returns null. A non-null empty
            // list still makes the indexer throw.
            return new Result_Model(status, "获取成功！", dt?[0]);
        }


        /// <summary>
        /// 获取订单列表
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("GetOrderList")]
        public Result_Model GetOrderList()
        {
            // ht starts with status 0, count 0 and no "list" key, so paths that never set the list
            // send null data.
            Hashtable ht = new Hashtable();
            ht["status"] = 0;
            ht["msg"] = "载入订单数据失败！";
            ht["count"] = 0;
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string strJson = CommonFun.ConvertToString(HttpContext.Current.Request["strJson"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);
            // Orders are listed only when shop_appid resolves to a Weixin ID. Otherwise the else
            // branch answers with a login message.
            if (m_WeixinID > 0)
            {
                long DefaultUserID = m_CorpID;
                // strJson supplies both the page index and the filter object, and the page size is
                // fixed at 10.
                T_OrderList T_OrderList_Data = Newtonsoft.Json.JsonConvert.DeserializeObject<T_OrderList>(strJson);
                int pagesize = 10;
                DataTable OrderList = ShopCartBill.Get_Order_Payment(m_WeixinID, DefaultUserID, T_OrderList_Data.PageIndex, pagesize, T_OrderList_Data,"");
                //重聚数据
                if (OrderList != null && OrderList.Rows.Count > 0)
                {
                    // Each order row is expanded with its detail lines before it is returned.
                    List<GoodsJson> list = RegroupOrderList(DefaultUserID, OrderList);
                    ht["status"] = 1;
                    ht["list"] = list;
                    ht["msg"] = "数据加载完毕！";
                    // FRowCount on the first row is the total number of matching orders across all
                    // pages, not the size of this page.
                    ht["count"] = OrderList.Rows[0]["FRowCount"];
                }
                else if (OrderList == null || OrderList.Rows.Count == 0)
                {
                    // An empty page is still a success, with an empty list and count 0, so the
                    // client can tell "no orders" apart from "not logged in".
                    ht["status"] = 1;
                    ht["list"] = new List<GoodsJson>();
                    ht["msg"] = "数据加载完毕！";
                    ht["count"] = 0;
                }
                return new Result_Model((int)ht["status"], (string)ht["msg"], ht["list"], (int)ht["count"]);
            }
            else
            {
                // The not-logged-in reply leaves ht["list"] unset, so its data is null.
                ht["status"] = 0;
                ht["msg"] = "载入数据失败，请先登录！";
                return new Result_Model((int)ht["status"], (string)ht["msg"], ht["list"], (int)ht["count"]);
            }
        }

        /// <summary>
        /// 取消订单
        /// </summary>
        [HttpPost]
        public Result_Model CancelOrder()
        {
            // Cancels an order the caller owns and returns the number of orders on the refreshed
            // first page.
            Hashtable ht = new Hashtable();
            ht["status"] = 0;
            ht["msg"] = "取消订单失败";
            ht["count"] = 0;
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);
            long KInterID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["id"]);
            // Ownership check: the order must return detail rows for this corp, order id and
            // Weixin ID, and a zero Weixin ID fails before the query runs.
            if (m_WeixinID > 0 && ShopCartBill.GetOrderDetail(m_CorpID, KInterID.ToString(), m_WeixinID).Rows.Count > 0)
            {
                //判断是否可取消
                if (!ShopCartBill.IsCanCancelOrder(KInterID))
                {
                    // Cancellation goes ahead only when IsCanCancelOrder returns false. A true
                    // result leads to the "already audited" message.
                    bool bo = ShopCartBill.CancelOrder(KInterID);
                    if (bo)
                    {
                        T_OrderList T_OrderList_Data = new T_OrderList();
                        T_OrderList_Data.StateID = 0;
                        T_OrderList_Data.FBillType = -1; //全部
                        T_OrderList_Data.GoodsID = -1; //全部
                        // After a successful cancel, the first page (index 0, size 10) is reloaded
                        // with StateID 0 and every bill type and goods, so the count is at most
                        // 10.
                        DataTable OrderList = ShopCartBill.Get_Order_Payment(m_WeixinID, m_CorpID, 0, 10, T_OrderList_Data, "");
                        ht["status"] = 1;
                        ht["msg"] = "取消订单成功";
                        ht["count"] = OrderList.Rows.Count > 0 ? OrderList.Rows.Count : 0;
                    }
                }
                else
                {
                    ht["msg"] = "订单已审核,不能取消!";
                }
            }
            else
            {
                // The same message covers a missing login and an order not found for this caller.
                ht["msg"] = "没有权限取消，请先登录！";
            }
            // The count is sent both as the data and as the count field.
            return new Result_Model((int)ht["status"], (string)ht["msg"], ht["count"], (int)ht["count"]);
        }


        /// <summary>
        /// Returns the header and lines of one order of the caller.
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("OrderDetail")]
        public Result_Model OrderDetail()
        {
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int status = 0;
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);
            // Without a Weixin ID, the reply comes before any order lookup.
            if (m_WeixinID == 0)
            {
                return new Result_Model(status, "请先登录~");
            }
            long orderId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["orderId"]);

            //订单头信息
            DataTable order = ShopCartBill.GetOrderDetail(m_CorpID, orderId.ToString(), m_WeixinID);


            List<GoodsJson> goods = new List<GoodsJson>();
            if (order != null && order.Rows.Count > 0)
            {
                // The key for the line query is taken from the header row that matched, not from
                // the request.
                long KInterID = Convert.ToInt64(order.Rows[0]["KInterID"]);
                //订单体信息
                DataTable dt = ShopCartBill.Get_Mall_Detail(KInterID);
                foreach (DataRow R in dt.Rows)
                {
                    var good = new GoodsJson()
                    {
                        id = R["mFGoodID"].ToString(),
                        title = R["FName"].ToString(),
                    };
                    
                    // The thumbnail path is used as stored, without the ImgSaveUrl prefix that
                    // RegroupOrderList adds.
                    if (!string.IsNullOrEmpty(R["FThumbImage"].ToString()))
                    {
                        good.img = R["FThumbImage"].ToString();
                    }
                    good.price = CommonFun.ConvertToDecimal(R["mFActualPrice"]).ToString();
                    good.qty = CommonFun.ConvertToBigInt(R["mFQty"]).ToString();
                    good.total = CommonFun.ConvertToDecimal(R["mFRealAmount"]).ToString() ;

                    goods.Add(good);
                }
            }

            // The header goes back as the raw DataTable, so its columns serialise as they come
            // from the query.
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                {"Order", order},
                {"Goods", goods},
            };
            // Status is 1 even when no order matched. An empty Order table and an empty Goods list
            // are the only signs of that.
            status = 1;
            return new Result_Model(status, "获取成功！", data);
        }

        /// <summary>
        ///  确认收货
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        [HttpGet]
        [ActionName("ConfirmReceipt")]
        public Result_Model ConfirmReceipt()
        {
            // Sets an order of the caller to the received state.
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int status = 0;
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);
            long orderId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["orderId"]);

            // The login check comes after the order id is read, but before any database call.
            if (m_WeixinID == 0)
            {
                return new Result_Model(status, "请先登录~");
            }

            string message = "收货失败!";
            // The && short-circuits, so the state update to "9" runs only when the order belongs
            // to this corp and Weixin ID.
            bool result = ShopCartBill.GetOrderDetail(m_CorpID, orderId.ToString(), m_WeixinID).Rows.Count > 0 && ShopCartBill.UpdateOrderState(orderId.ToString(),"9");
            // Status becomes 1 only when the ownership check and the update both succeed.
            if (result)
            {
                status = 1;
                message = "收货成功!";
            }

            return new Result_Model(status, message);
        }

        /// <summary>
        /// Turns the master rows of one page of orders into GoodsJson items, with each item's data
        /// holding its lines. This runs one Get_Mall_Detail query per order.
        /// </summary>
        public List<GoodsJson> RegroupOrderList(long corpId, DataTable dt)
        {
            List<GoodsJson> list = new List<GoodsJson>();
            {
                foreach (DataRow R in dt.Rows)
                {
                    var item = new GoodsJson();
                    item.data = new List<GoodsJson>();
                    item.entryid = R["MInterID"].ToString();
                    item.number = R["FBillNo"].ToString();
                    item.payname = R["PayName"].ToString();
                    item.piece = R["FPiece"].ToString();
                    item.payid = R["FPayID"].ToString();
                    item.paytype = R["FPayType"].ToString();
                    // The pay link uses the master key, matching the href OrderSubmit builds for
                    // unpaid orders.
                    item.url = string.Format("/Order/OrderPayOauth/{0}", R["MInterID"] );
                    item.total = CommonFun.ConvertToDecimal(R["FPayRealAmount"]).ToString();
                    item.StateId = R["FStateID"].ToString();
                    item.StateName = R["FStateName"].ToString();
                    // FRowId and FRowCount are copied as text, giving each item its position and
                    // the overall total.
                    item.rowId = R["FRowId"].ToString();
                    item.RowCount = R["FRowCount"].ToString();
                    // total collects the quantity of the lines, not money. Lines of 2 and 3 pieces
                    // give an order qty of "5".
                    decimal total = 0;

                    // The lines are fetched by the master key of the current row.
                    DataTable orders = ShopCartBill.Get_Mall_Detail(Convert.ToInt64(R["MInterID"].ToString()));

                    foreach (DataRow r in orders.Rows)
                    {
                        var good = new GoodsJson();
                        // Every line links to the order detail page, built from the corpId
                        // argument and the master key.
                        good.href = string.Format("/OrderDetail/{0}/{1}.html", corpId,R["MInterID"]);
                        if (!string.IsNullOrEmpty(r["FThumbImage"].ToString()))
                        {
                            // A stored thumbnail path is prefixed with the ImgSaveUrl app setting,
                            // and lines without a thumbnail leave img unset.
                            good.img =  System.Configuration.ConfigurationManager.AppSettings["ImgSaveUrl"] + r["FThumbImage"]?.ToString();
                        }
                        good.title = r["FName"].ToString();
                        good.price = CommonFun.ConvertToDecimal(r["mFActualPrice"].ToString()).ToString();
                        good.qty = CommonFun.ConvertToDecimal(r["mFQty"].ToString()).ToString();
                        good.total = CommonFun.ConvertToDecimal(r["mFRealAmount"].ToString()).ToString();
                        // The raw mFQty cell is converted again here so that it can be added to
                        // the running total.
                        total += CommonFun.ConvertToDecimal(r["mFQty"]);
                        item.data.Add(good);
                    }

                    // The summed quantity is stored once per order, after all its lines have been
                    // added.
                    item.qty = total.ToString();
                    list.Add(item);
                }
                return list;
            }

        }


        /// <summary>
        /// 支付异步通知
        /// </summary>
        /// <returns></returns>
        public string SxfPay_Notify()
        {
            // Reads the raw notification body, logs it, and parses the nested JSON. Apart from the
            // log rows, it changes no data.
            try
            {
                Stream stream = HttpContext.Current.Request.InputStream;
                int byteread = 0;
                byte[] buffer = new byte[1024];
                StringBuilder sb = new StringBuilder();

                // The body is read in 1024-byte chunks, and each chunk is decoded as UTF-8 and
                // appended.
                while ((byteread = stream.Read(buffer, 0, 1024)) > 0)
                {
                    sb.Append(Encoding.UTF8.GetString(buffer, 0, byteread));
                }
                stream.Flush();
                stream.Close();
                stream.Dispose();

                // The full body is written to the service log before any parsing, so even
                // unparseable notifications are recorded.
                SystemInfo.writeServiceLog("SxfPayNotify", sb.ToString(),"1","1A", DBHelper.ConnMaster);
                string jsonStr = sb.ToString();
                //解析通知的内容可以自行定义后端逻辑
                SystemInfo.writeServiceLog("SxfPayNotify", jsonStr, "1", "1A", DBHelper.ConnMaster);

                var notifyMsg = JsonConvert.DeserializeObject<Hashtable>(jsonStr);
                // The outer code must be "0000" before respData is parsed. respData is itself a
                // JSON string, so it is deserialised a second time.
                if (notifyMsg != null && CommonFun.ConvertToString(notifyMsg["code"]) == "0000")
                {

                    var msgData = JsonConvert.DeserializeObject<Hashtable>(CommonFun.ConvertToString(notifyMsg["respData"]));
                    // Only a bizCode of "0000" inside respData adds the extra "OK" log row.
                    if (msgData != null && CommonFun.ConvertToString(msgData["bizCode"]) == "0000")
                    {
                        SystemInfo.writeServiceLog("SxfPayNotify", "OK", "1", "2B", DBHelper.ConnMaster);
                    }
                }

            }
            catch
            {

            }
            // The success JSON is returned on every path, including after an exception, because
            // the catch is empty.
            return "{\"code\":\"success\",\"msg\":\"成功\"}";
        }

        /// <summary>
        /// 支付结果通知 
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("SxfPayNotify")]
        public NotifyResultModel SxfPayNotify()
        {
            // Settles a payment from the provider's callback: it checks the signature and bizCode,
            // matches the pay record and amount, and then marks the pay record and the order
            // master as paid.
            try
            {
                Stream stream = HttpContext.Current.Request.InputStream;
                StreamReader sr = new StreamReader(stream);
                // The body is read once as text, and the same string then feeds both the typed
                // model and the dictionary used for signing.
                string reqBody = sr.ReadToEnd();

                // The raw callback is logged before any check, so rejected notifications are also
                // kept.
                SystemInfo.writeServiceLog("SxfPayNotify", reqBody, "1", "1A", DBHelper.ConnMaster);

                NotifyModel notifyModel = (NotifyModel)JsonConvert.DeserializeObject(reqBody,typeof(NotifyModel));
                //验签，且只认支付成功的通知
                var notice = JsonConvert.DeserializeObject<Dictionary<string, object>>(reqBody);
                // The signature is taken out of the field set because it is not part of the signed
                // content. GetSignContent then builds the signed text from the remaining fields.
                string sign = CommonFun.ConvertToString(notice["sign"]);
                notice.Remove("sign");
                // Both conditions must pass: bizCode "0000" and a valid RSA signature against
                // SxfConfig.PublicKey. Either failure ends with a log row and a null reply.
                if (notifyModel.bizCode != "0000" || !RSAUtil.Verify(RSAUtil.GetSignContent(notice), sign, SxfConfig.PublicKey))
                {
                    SystemInfo.writeServiceLog("SxfPayNotify", "jsonStr", "sign or bizCode", "1F", DBHelper.ConnMaster);
                    return null;
                }

                // The pay record is found by the provider's order number ordNo, using a
                // parameterised query.
                string m_sql = @"select * from y_Mall_PayOrder where FBillNo=@BillNo";
                List<SqlParameter> parm = new List<SqlParameter>
                {
                    new SqlParameter{ ParameterName = "@BillNo",Value = notifyModel.ordNo},
                };
                ArrayList arrayList = DBHelper.Select(m_sql, parm.ToArray(), DBHelper.ConnMaster);
                // An unknown order number stops processing before any update.
                if (arrayList.Count == 0)
                {
                    SystemInfo.writeServiceLog("SxfPayNotify", "jsonStr", "arrayList.Count is 0", "1B", DBHelper.ConnMaster);
                    return null;
                }

                Hashtable ht_ypay = arrayList[0] as Hashtable;
                // The amounts are compared as decimals, so "10.00" from the provider matches a
                // stored 10. Any difference rejects the callback without changing the record.
                if (CommonFun.ConvertToDecimal(ht_ypay["FMoney"]) != CommonFun.ConvertToDecimal(notifyModel.amt))
                {
                    SystemInfo.writeServiceLog("SxfPayNotify", "jsonStr", "amt", "1G", DBHelper.ConnMaster);
                    return null;
                }

                //更新ypay 设置已支付
                m_sql = @"UPDATE y_Mall_PayOrder  Set  FPayState=1,FPayTime=@FPayTime where FBillNo = @BillNo ";
                parm = new List<SqlParameter>
                {
                    new SqlParameter{ ParameterName = "@BillNo",Value = notifyModel.ordNo},
                    new SqlParameter{ ParameterName = "@FPayTime",Value = notifyModel.payTime},
                };
                DBHelper.ExeSQL(m_sql, parm.ToArray(), DBHelper.ConnMaster);
                SystemInfo.writeServiceLog("SxfPayNotify", "jsonStr", "m_sql_update_ypay", "1C", DBHelper.ConnMaster);
                // MInterID links the pay record to its order master, and a value of 0 leaves the
                // master untouched.
                long MInterID = CommonFun.ConvertToBigInt(ht_ypay["MInterID"]);
                //更新订单支付状态
                if (MInterID > 0)
                {
                    // The order master gets FPayFlag, FStateID and FPayType all set to 1. A
                    // repeated callback writes the same values again.
                    m_sql = @"UPDATE y_Mall_Master  Set  FPayFlag=1,FStateID=1,FPayType=1 where KInterID = @KInterID ";
                    parm = new List<SqlParameter>
                    {
                        new SqlParameter{ ParameterName = "@KInterID",Value = MInterID},
                    };
                    DBHelper.ExeSQL(m_sql, parm.ToArray(), DBHelper.ConnMaster);
                    SystemInfo.writeServiceLog("SxfPayNotify", "jsonStr", "update_mall_master", "1D", DBHelper.ConnMaster);
                    // An empty NotifyResultModel is returned only on this fully settled path.
                    // Every other outcome returns null.
                    return new NotifyResultModel() ;
                }
                else
                {
                    SystemInfo.writeServiceLog("SxfPayNotify", "nothing", "update_mall_master", "1E", DBHelper.ConnMaster);
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any exception, such as a body without a sign field, is written to the console
                // and answered with null.
                Console.WriteLine(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Generates a QR code from the business key stored for the store given in the posted body.
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("GenQRCode")]
        public async Task<Result_Model> GenQRCode(Hashtable dic)
        {
            //确定门店的支付口令
            string m_CorpID = dic["CorpID"] as string;
            // CorpID must arrive as a JSON string, because the as-cast above gives null for any
            // other value type. Its FBusinessKey is then read from t_Corpration.
            ArrayList arr = DBHelper.Select("select FBusinessKey from  t_Corpration where FItemID=@CorpID",
                    new List<SqlParameter>()
                    {
                      new SqlParameter ("@CorpID",m_CorpID) ,
                     }.ToArray(), DBHelper.ConnMaster);
            if (arr.Count > 0)
            {
                Hashtable ht = arr[0] as Hashtable;
                string m_FBusinessKey = ht["FBusinessKey"] as string;
           
                // The store's business key goes to the QR service, and the service's result is
                // returned directly.
                return await MallService.GetQrCode(m_FBusinessKey);
            }
            // An unknown CorpID returns status 0 with 0 as the data.
            return new Result_Model(0, "获取失败！", 0);


        }
        

        /// <summary>
        /// 根据场景值获取获取门店信息
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("GetStoreInfoByScene")]
        public Result_Model GetStoreInfoByScene()
        {
            int status = 0;
            string scene = CommonFun.ConvertToString(HttpContext.Current.Request["scene"]);
            // The scene is matched against FBusinessKey, the same column GenQRCode reads, so a
            // code made from a store's key leads back to that store here. The aliases CorpId and
            // StoreName set the JSON names.
            ArrayList arr = DBHelper.Select("select FItemID as CorpId,FStockID,FParentID,FName as StoreName,FAdvUrl       " +
                                            "from  t_Corpration where FBusinessKey=@scene", new List<SqlParameter>()
            {
                new SqlParameter ("@scene",scene) ,
            }.ToArray(), DBHelper.ConnMaster);
            if (arr.Count > 0)
            {
                Hashtable ht = arr[0] as Hashtable;
                status = 1;
                // When several stores share a key, only the first row is returned.
                return new Result_Model(status, "获取成功！", ht);
            }
            else
                return new Result_Model(status, "获取失败！", 0);
        }


        [HttpPost]
        [HttpGet]
        [ActionName("BindStore")]
        public Result_Model BindStore()
        {
            int status = 0;
            int CorpId = CommonFun.ConvertToInt(HttpContext.Current.Request["CorpId"]);
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request["appId"]);
            string code = CommonFun.ConvertToString(HttpContext.Current.Request["code"]);
            // The secret is looked up per appId, and an empty result stops the action before the
            // code exchange.
            string secret = MallCommon.GetAppSecret(appId);
            string msg;
            if (string.IsNullOrEmpty(secret))
            {
                msg = "secret不能为空";
                return new Result_Model(status, msg);
            }

            // The login code is exchanged for the user's openid and unionid. A missing openid
            // fails the bind.
            var jObj = WxService.GetOpenIdByCode(code, appId, secret);
            string unionId = CommonFun.GetJObjectValue(jObj, "unionid");
            string openId = CommonFun.GetJObjectValue(jObj, "openid");

            if (string.IsNullOrWhiteSpace(openId))
            {
                msg = "openId获取失败";
                return new Result_Model(status, msg);
            }

            // An existing binding is looked up by the pair of corp and openid.
            ArrayList arr = DBHelper.Select("select  * from  t_UserWeixin where FCorpId =@CorpId  and FOpenID=@FOpenID", new List<SqlParameter>()
            {
                new SqlParameter ("@CorpId",CorpId) ,
                new SqlParameter ("@FOpenID",openId) ,
            }.ToArray(), DBHelper.ConnMaster);

            //扫码点击事件，绑定用户账户
            if (arr.Count == 0)
            {
                // A row is inserted only when that pair is not yet bound, so binding again to the
                // same store adds nothing.
                string m_sql = @"insert into t_UserWeixin(FOpenID,FCreateTime,FNiName,FCorpID) values(@FOpenID,@FCreateTime,0,@FCorpID)";
                SqlParameterList xParam = new SqlParameterList();
                xParam.Add("@FOpenID", SqlDbType.VarChar, openId);
                xParam.Add("@FCorpID", SqlDbType.VarChar, CorpId);
                xParam.Add("@FCreateTime", SqlDbType.DateTime2, DateTime.Now);
                xParam.Add("@FNiName", SqlDbType.VarChar, "李");
                DBHelper.ExeSQL(m_sql, xParam.Get_List(), DBHelper.ConnMaster);
            }
            // Success is reported both when a row was inserted and when one already existed.
            status = 1;
            msg = "绑定成功！";
            return new Result_Model(status, msg, "dt");
        }


        /// <summary>
        /// 删除多个购物车商品
        /// </summary>
        [HttpPost]
        [ActionName("DelShoppingCart")]
        public Result_Model DelShoppingCart()
        {
            try
            {
                string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
                // The request body is read as text and decoded with PluSoft's JSON decoder.
                Stream stream = System.Web.HttpContext.Current.Request.InputStream;
                StreamReader streamReader = new StreamReader(stream);
                string reqBody = streamReader.ReadToEnd();
                // The cast requires the body to be a JSON array. Any other shape throws
                // InvalidCastException, and the catch returns its message.
                ArrayList p = (ArrayList)PluSoft.Utils.JSON.Decode(reqBody);
                string msg = "删除失败";
                // MallCommon decides both the status and, through ref, the message, starting from
                // "删除失败".
                int status = MallCommon.DelShoppingCart(shop_appid, p, ref msg);
                return new Result_Model(status, msg, null);
            }
            catch (Exception ex)
            {
                return new Result_Model(0, ex.Message, null);
            }
        }

        /// <summary>
        /// 清空购物车
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("DelCart")]
        public Result_Model DelCart()
        {
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_UserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_UserID);
            long m_WeixinID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_WeixinID);
            // Both the corp and the Weixin ID must resolve, or the cart is not touched.
            if (m_CorpID == 0 || m_WeixinID == 0)
            {
                return new Result_Model(0, "缺少参数");
            }

            // All cart rows of this Weixin ID in this corp are passed to MallCommon.DelCart in one
            // call.
            bool flag = MallCommon.DelCart(m_WeixinID, m_CorpID);
            return new Result_Model(flag ? 1 : 0, flag ? "清空成功" : "清空失败", flag);
        }


        /// <summary>
        /// 获取商品分类列表
        /// </summary>
        [HttpPost]
        [HttpGet]
        [ActionName("GetGoodClassList")]
        public Result_Model GetGoodClassList()
        {
            string App_Id = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // Classes are looked up from the header's app id alone, and status is always 1.
            ArrayList arr = MallCommon.GetGoodClassList(App_Id);
            return new Result_Model(1, "获取成功", arr);
        }

        /// <summary>
        /// 获取生成授权链接
        /// </summary>
        [HttpPost]
        [HttpGet]
        public Result_Model GenAuthUrl()
        {

            // The type request value picks which authorisation URL ThirdPartyService builds. The
            // shop header is read, but it does not affect the URL.
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            string authUrl = ThirdPartyService.GenAuthorUrl(type);

            // The URL is returned as the data, with status 1 whatever ThirdPartyService produced.
            return new Result_Model(1, "获取成功",authUrl);
        }



        /// <summary>
        /// 续费-保证金
        /// </summary>
        /// <returns>PrepareId预约单ID、OrderId续费单ID、PayCount多次支付</returns>
        [HttpPost]
        [ActionName("SetRenewalsPay")]
        public Result_Model SetRenewalsPay()
        {       
            // Creates a renewal order, starts a payment with the store's configured provider, and
            // registers the order for repeated payment queries.
            string msg = "";
            string shop_appid = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string openid = CommonFun.ConvertToString(HttpContext.Current.Request["openid"]);
            decimal total_fee = CommonFun.ConvertToDecimal(HttpContext.Current.Request["total_fee"]);
            int years = CommonFun.ConvertToInt(HttpContext.Current.Request["years"]);
            // A missing or zero years value counts as one year.
            if (years == 0) years = 1;

            // detaileds is a JSON array of line items. The whole array is passed to
            // SetRepeatQueryPay at the end.
            ArrayList arr = JsonConvert.DeserializeObject<ArrayList>(CommonFun.ConvertToString(HttpContext.Current.Request["detaileds"]));

           
            int m_CorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_CorpID);
            int m_UserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.m_UserID); //y_ShouKuan's FItemID
            int status = 0;
            // Only the first item is used to build the order. A serialise-then-deserialise round
            // trip turns it into a string-keyed dictionary, and an empty array makes arr[0] throw.
            var Item = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(arr[0]));
            // status is passed by value and stays 0. Any message from the save comes back through
            // msg.
            string KInterID = MallCommon.SaveRenewalsOrder(m_CorpID,  m_UserID, total_fee, years, ref msg, status, shop_appid, Item);
            // An empty KInterID means the order was not created, and status 2 carries either the
            // service message or a default.
            if (KInterID == "") return new Result_Model(2, string .IsNullOrEmpty(msg)?"生成订单失败":msg);

            Dictionary<string, object> result = new Dictionary<string, object>();//返回数据

            int FProvider = 3;
            bool flag = false;
            // The payment provider is read from the store's t_ShouKuanElfin row, and a store
            // without one stops here with status 2.
            ArrayList arrPay = DBHelper.Select("select  FProvider from t_ShouKuanElfin where FCorpID=@shopID", new List<SqlParameter>()
            {
                new SqlParameter("@shopID",m_CorpID),
            }.ToArray(), DBHelper.ConnMaster);
            if (arrPay.Count == 0)
            {
                return new Result_Model(2, "未查到商户配置信息", result);
            }

            Hashtable htPay = arrPay[0] as Hashtable;
            int dbFProvider = CommonFun.ConvertToInt(htPay["FProvider"]);
            // A provider value of 0, or one that cannot be read, falls back to the default of 3.
            if (dbFProvider == 0){
                FProvider = 3;
            }
            else{
                FProvider = dbFProvider;
            }
             
            // Provider 3 creates the payment for the user's openid, while provider 4 uses the
            // applet scan pre-order call. Any other provider leaves flag false, so the request
            // fails below.
            if (FProvider == 3)
            {
                flag = SxfPayCommon.GetCreateOrderPay(m_CorpID, openid, total_fee, KInterID, ref msg, ref result, true);
            }
            else if (FProvider == 4)   
            {
                flag = SxfPayCommon.GetCreateOrderPayAppletScanPre(m_CorpID, total_fee, KInterID, ref msg, ref result);
            }
            
            // A failed payment creation returns status 2 and skips SetRepeatQueryPay, so only
            // orders with a created payment are queried later.
            if (!flag) return new Result_Model(2, !string.IsNullOrEmpty(msg) ? msg : "获取失败");

            // The full item array, the order key, the corp, the years and the shop id go to
            // MallCommon for its follow-up payment queries.
            MallCommon.SetRepeatQueryPay(arr, KInterID, m_CorpID, years, status, shop_appid);          
            
            // result is the dictionary that the chosen provider call filled through ref, and it is
            // returned to the client as the data.
            return new Result_Model(1, "获取成功", result);
        }
    }
}

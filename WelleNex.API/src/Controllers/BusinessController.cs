/*
 * Exposes the shop mini-program's login, catalogue, cart, order and system-info actions over Web
 * API, and most of them accept either GET or POST. Each action reads the tenant key from the
 * shop_appid header plus request values and converts them with CommonFun. It passes them to a
 * static or instance method of BusinessCommon or MiniMngCommon and wraps what comes back in a
 * Result_Model. Paged actions shift the client's page number to zero-based and report a null flag
 * and a total count. Only the two actions that decode a JSON body catch exceptions, and they turn
 * any failure into state 0 carrying the exception message.
 */
using Newtonsoft.Json;
using PluSoft.Utils;
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.Http;
using WelleNex.BLL;
using WelleNex.Model;

namespace WelleNex.API.Controllers
{
    /// <summary>
    /// 商城版小程序常用方法（需要租户ID支持）
    /// </summary>
    public class BusinessController : ApiController
    {
        /// <summary>
        /// 三方小程序用户登录
        /// </summary>
        [HttpGet, HttpPost]
        [ActionName("OnUserLogin")]
        public Result_Model OnUserLogin()
        {
            // The HttpRequest indexer searches the query string, form, cookies and server
            // variables, so these values arrive the same way for GET and POST.
            string usercode = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request["usercode"]);
            string password = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request["password"]);
            string wx_appid = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request["appid"]);
            string code = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request["code"]);

            // state starts at 0 and msg at a success text, and both go by ref to OnUserLogin,
            // which decides what the client finally receives.
            int state = 0;
            string msg = "获取成功";
            ArrayList dt = MiniMngCommon.OnUserLogin(wx_appid, code, usercode, password, ref state, ref msg);
            return new Result_Model(state, msg, dt);
        }

        /// <summary>
        /// 获取商城分类
        /// </summary>
        [HttpGet, HttpPost]
        [ActionName("GetGoodClassList")]
        public Result_Model GetGoodClassList()
        {
            // The shop_appid header picks the tenant, and every action in this controller reads it
            // this way and hands it to the BLL unchanged.
            string sub_appid = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request.Headers["shop_appid"]);
            ArrayList dt = BusinessCommon.GetGoodClassList(sub_appid);
            return new Result_Model(1, "获取成功", dt);
        }

        /// <summary>
        /// 获取商城商品列表
        /// </summary>
        [HttpGet, HttpPost]
        [ActionName("GetGoodsList")]
        public Result_Model GetGoodsList()
        {
            string sub_appid = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request.Headers["shop_appid"]);
            string strTitle = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request["name"]);
            long intClassID = CommonFun.ConvertToBigInt(System.Web.HttpContext.Current.Request["class_id"]);
            // The client sends a one-based page number and the BLL gets it zero-based, e.g.
            // page_index=3 is passed as 2.
            int page_index = CommonFun.ConvertToInt(System.Web.HttpContext.Current.Request["page_index"]) - 1;
            int page_size = CommonFun.ConvertToInt(System.Web.HttpContext.Current.Request["page_size"]);

            int recordCount = 0;
            // GetGoodsList fills recordCount with the total number of matches, separate from the
            // rows in the returned page.
            ArrayList dt = BusinessCommon.GetGoodsList(sub_appid, strTitle, intClassID, page_index, page_size, out recordCount);
            // The argument after dt is 0 only when the BLL returned null, so an empty list still
            // reports 1. It is followed by the total count.
            return new Result_Model(1, "获取成功", dt, dt == null ? 0 : 1, recordCount);

        }

        /// <summary>
        /// 获取商品详情
        /// </summary>
        [HttpGet, HttpPost]
        [ActionName("GetGoodsDetail")]
        public Result_Model GetGoodsDetail()
        {
            string sub_appid = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request.Headers["shop_appid"]);
            long intGoodsID = CommonFun.ConvertToBigInt(System.Web.HttpContext.Current.Request["goods_id"]);

            Hashtable dt = BusinessCommon.GetGoodsDetail(sub_appid, intGoodsID);
            return new Result_Model(1, "获取成功", dt);
        }

        [HttpGet, HttpPost]
        [ActionName("GetShopInfo")]
        public Result_Model GetShopInfo()
        {
            string sub_appid = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request.Headers["shop_appid"]);
            // The tenant's stock ID is looked up from its stored app settings first, because
            // GetBaseItemInfo needs it alongside the tenant key.
            long intStockID = SystemInfo.GetSystemAppID(sub_appid, SystemAppID.FStockID);
            Hashtable dt = MiniMngCommon.GetBaseItemInfo(sub_appid, intStockID, 10);
            return new Result_Model(1, "获取成功", dt);
        }

        /// <summary>
        /// 更新购物车
        /// </summary>
        /// <returns></returns>
        [HttpGet, HttpPost]
        [ActionName("SetShoppingCart")]
        public Result_Model SetShoppingCart()
        {
            string sub_appid = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request.Headers["shop_appid"]);
            long intGoodsID = CommonFun.ConvertToBigInt(System.Web.HttpContext.Current.Request["goods_id"]);
            // The quantity goes through ConvertToBigInt, so it is read as a whole number and then
            // widened to decimal for SetShoppingCart.
            decimal intQty = CommonFun.ConvertToBigInt(System.Web.HttpContext.Current.Request["qty"]);

            // SetShoppingCart is an instance method, so a new BusinessCommon is created per
            // request, unlike the static calls elsewhere.
            BusinessCommon service = new BusinessCommon();
            object dt = service.SetShoppingCart(sub_appid, intGoodsID, intQty);
            // The reply is always state 1 with the success text, and whatever SetShoppingCart
            // returns is passed through as the payload.
            return new Result_Model(1, "获取成功", dt);
        }

        /// <summary>
        /// 获取所有购物车
        /// </summary>
        [HttpGet, HttpPost]
        [ActionName("GetShoppingCart")]
        public Result_Model GetShoppingCart()
        {
            string sub_appid = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request.Headers["shop_appid"]);

            ArrayList dt = BusinessCommon.GetShoppingCart(sub_appid);
            return new Result_Model(1, "获取成功", dt);
        }

        /// <summary>
        /// 订单付款
        /// </summary>
        [HttpPost]
        [ActionName("AddOrderPay")]
        public Result_Model AddOrderPay()
        {
            // Reading and decoding the body sit inside the try, so a malformed body or a BLL
            // exception returns state 0 with the exception text instead of an HTTP error.
            try
            {
                string sub_appid = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request.Headers["shop_appid"]);
                //获取postdata
                Stream stream = System.Web.HttpContext.Current.Request.InputStream;  //获取post流
                StreamReader sr = new StreamReader(stream);                          //读取流
                // The whole post body is read to its end as one string before decoding.
                string reqBody = sr.ReadToEnd();

                // The cast needs the top-level JSON to be an object. An array or scalar throws
                // here and lands in the catch.
                Hashtable hashTable = (Hashtable)(JSON.Decode(reqBody));

                int payType = CommonFun.ConvertToInt(hashTable["FPayType"]); //付款方式
                decimal dblAmount = CommonFun.ConvertToDecimal(hashTable["FAmount"]); //付款金额
                string remark = CommonFun.ConvertToString(hashTable["FRemark"]); //备注
                // `as` leaves detailArr null when detail is missing or not an array, and that null
                // is passed on to AddOrderPay.
                ArrayList detailArr = hashTable["detail"] as ArrayList;

                int state = 0;
                // These failure defaults reach the client unless AddOrderPay replaces them through
                // ref.
                string msg = "保存失败";
                Hashtable dt = BusinessCommon.AddOrderPay(sub_appid, dblAmount, payType, remark, detailArr, ref state, ref msg);
                return new Result_Model(state, msg, dt);
            }
            catch (Exception ex)
            {
                // The exception message goes back to the client as the reply text, with no
                // payload.
                return new Result_Model(0, ex.Message, null);
            }
        }

        /// <summary>
        /// 获取订单列表
        /// </summary>
        [HttpGet, HttpPost]
        [ActionName("GetOrderList")]
        public Result_Model GetOrderList()
        {
            string sub_appid = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request.Headers["shop_appid"]);
            string strTitle = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request["name"]);
            // This uses the same one-based to zero-based page shift as GetGoodsList.
            int page_index = CommonFun.ConvertToInt(System.Web.HttpContext.Current.Request["page_index"]) - 1;
            int page_size = CommonFun.ConvertToInt(System.Web.HttpContext.Current.Request["page_size"]);
            // The date bounds stay raw strings, and no parsing or range check happens in this
            // action.
            string star_date = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request["star_date"]);
            string end_date = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request["end_date"]);
            int state_type = CommonFun.ConvertToInt(System.Web.HttpContext.Current.Request["state_type"]); //1：待发货，2：待收货，3：已完成

            int recordCount = 0;
            ArrayList dt = BusinessCommon.GetOrderList(sub_appid, strTitle, page_index, page_size, star_date, end_date, state_type, out recordCount);
            // A null list gives a flag of 0. Otherwise the flag is 1, and recordCount carries the
            // total number of orders matching the filters.
            return new Result_Model(1, "获取成功", dt, dt == null ? 0 : 1, recordCount);
        }

        /// <summary>
        /// 获取系统信息
        /// </summary>
        [HttpGet, HttpPost]
        [ActionName("GetSystemInfo")]
        public Result_Model GetSystemInfo()
        {
            string sub_appid = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request.Headers["shop_appid"]);
            int type = CommonFun.ConvertToInt(System.Web.HttpContext.Current.Request["type"]);
            int state = 0;
            // If GetSystemInfo does not set state and msg, the reply carries state 0 and the
            // save-failed text.
            string msg = "保存失败";

            Hashtable dt = MiniMngCommon.GetSystemInfo(sub_appid, type, ref state, ref msg);
            return new Result_Model(state, msg, dt);
        }

        /// <summary>
        /// 删除购物车商品
        /// </summary>
        [HttpPost]
        [ActionName("DelShoppingCart")]
        public Result_Model DelShoppingCart()
        {
            try
            {
                string sub_appid = CommonFun.ConvertToString(System.Web.HttpContext.Current.Request.Headers["shop_appid"]);
                //获取postdata
                Stream stream = System.Web.HttpContext.Current.Request.InputStream;  //获取post流
                StreamReader sr = new StreamReader(stream);                          //读取流
                string reqBody = sr.ReadToEnd();

                // The body must decode to a top-level JSON array, and its items are passed to
                // DelShoppingCart unchecked.
                ArrayList dataList = (ArrayList)(JSON.Decode(reqBody));

                string msg = "删除失败";

                BusinessCommon service = new BusinessCommon();
                int ret = service.DelShoppingCart(sub_appid, dataList, ref msg);
                // The integer DelShoppingCart returns becomes the reply state directly, and msg is
                // whatever text it left in the ref argument.
                return new Result_Model(ret, msg, null);
            }
            catch (Exception ex)
            {
                return new Result_Model(0, ex.Message, null);
            }
        }
    }

}

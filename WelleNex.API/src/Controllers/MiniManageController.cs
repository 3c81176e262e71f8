/*
 * Exposes the management endpoints of a mini-program as Web API actions. Each action reads request
 * values, converts them with the CommonFun helpers, hands them to one or more MiniMngCommon
 * business methods and wraps what comes back in a Result_Model. OnUserLogin takes its app id from
 * the request parameters; every other action scopes its work by the shop_appid request header.
 * List and report actions turn the one-based page_index into a zero-based index and get the full
 * row count back through an out parameter, while save actions seed a failure code and message that
 * the business layer can overwrite by ref. Several actions read a raw JSON body instead of form
 * fields, and the two payment actions save an order, create a payment for that order's code and
 * then register a follow-up query, stopping at the first step that fails.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;
using WelleNex.BLL;
using WelleNex.Model;

namespace WelleNex.API.Controllers
{
    //微信小程序管理端
    public class MiniManageController : ApiController
    {
        #region  小程序管理端

        /// <summary>
        /// 登录验证
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("OnUserLogin")]
        public Result_Model OnUserLogin()
        {
            // All four values go through HttpRequest's indexer, which searches the query string,
            // form, cookies and server variables. A GET or a form POST therefore both work, and
            // the app id comes from these parameters rather than from the shop_appid header the
            // other actions use.
            string userCode = CommonFun.ConvertToString(HttpContext.Current.Request["usercode"]);
            string passWord = CommonFun.ConvertToString(HttpContext.Current.Request["password"]);
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request["appid"]);
            string code = CommonFun.ConvertToString(HttpContext.Current.Request["code"]);
            // result and message are only starting values. OnUserLogin receives both by ref, and
            // whatever it leaves in them is returned to the client together with the list it
            // produces.
            int result = 0;
            string message = "获取成功";
            // The code from the mini-program login and the user's credentials are checked together
            // in one business call. This action never decides success itself.
            ArrayList list = MiniMngCommon.OnUserLogin(appId, code, userCode, passWord, ref result, ref message);
            return new Result_Model(result, message, list);
        }

        /// <summary>
        /// 获取会员列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetMemberList")]
        public Result_Model GetMemberList()
        {
            // The header value identifies the shop for the query. What appId becomes when the
            // header is absent is decided by CommonFun.ConvertToString, not here.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string name = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            // The client counts pages from 1 and the business layer counts from 0, so page_index 3
            // becomes 2 here. A page_index that converts to 0 becomes -1.
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            // totalRecord is an out parameter, so the call must assign it. It carries the total
            // number of matches for paging, not the row count of this page.
            ArrayList list = MiniMngCommon.GetMemberList(appId, name, pageIndex, pageSize, out totalRecord);
            // The code and text are fixed at success. The fourth value is 1 when a list came back
            // and 0 when the call returned null, and the fifth is the total count used for client
            // paging.
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 获取商品列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetGoodsList")]
        public Result_Model GetGoodsList()
        {
            // Goods are listed with the same header shop id, optional name filter and one-based
            // page number as members.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string name = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            ArrayList list = MiniMngCommon.GetGoodsList(appId, name, pageIndex, pageSize, out totalRecord);
            // As in GetMemberList, the response code does not depend on the result; only the list
            // flag and the total count vary.
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 获取库存统计
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetStockTotal")]
        public Result_Model GetStockTotal()
        {
            // Stock totals are paged and filtered by name in exactly the same way as the member
            // and goods lists; only the business call differs.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string name = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            // The out count from GetStockTotal is passed straight to the response, so its meaning
            // is whatever that method counts.
            ArrayList list = MiniMngCommon.GetStockTotal(appId, name, pageIndex, pageSize, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }

        /// <summary>
        /// 获取会员信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetMemberInfo")]
        public Result_Model GetMemberInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // item_id is converted to a 64-bit id. Together with the shop id from the header, it
            // selects one member record, which is returned as a Hashtable.
            long itemId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["item_id"]);
            Hashtable hs = MiniMngCommon.GetMemberInfo(appId, itemId);
            // hs is not checked here, so the result code stays 1 whatever GetMemberInfo returns
            // for the id.
            return new Result_Model(1, "获取成功", hs);
        }
        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetGoodsInfo")]
        public Result_Model GetGoodsInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // Reads a single goods record by shop id and item_id, in the same way GetMemberInfo
            // reads a member.
            long itemId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["item_id"]);
            Hashtable hs = MiniMngCommon.GetGoodsInfo(appId, itemId);
            return new Result_Model(1, "获取成功", hs);
        }
        /// <summary>
        /// 保存商品信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetGoodsInfo")]
        public Result_Model SetGoodsInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);

            // The goods model is filled from request fields whose keys match the model properties.
            // Ids go through ConvertToBigInt, the prices and points through ConvertToDecimal, and
            // the remaining flags and counts through ConvertToInt.
            GoodsModel model = new GoodsModel();
            model.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            model.FNumber = CommonFun.ConvertToString(HttpContext.Current.Request["FNumber"]);
            model.FCode = CommonFun.ConvertToString(HttpContext.Current.Request["FCode"]);
            model.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            model.FSpec = CommonFun.ConvertToString(HttpContext.Current.Request["FSpec"]);
            model.FUnitName = CommonFun.ConvertToString(HttpContext.Current.Request["FUnitName"]);
            model.FClassID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FClassID"]);
            model.FPurPrice = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FPurPrice"]);
            model.FPosPrice = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FPosPrice"]);
            model.FSelPrice = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FSelPrice"]);
            model.FVipPrice = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FVipPrice"]);
            model.FMallPrice = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FMallPrice"]);
            model.FRmoPrice = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FRmoPrice"]);
            model.FPoint = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FPoint"]);
            model.FPriceType = CommonFun.ConvertToInt(HttpContext.Current.Request["FPriceType"]);
            // The request key is FSupplierID while the model property is FSupplyItemID, so clients
            // must send the key name, not the property name.
            model.FSupplyItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FSupplierID"]);
            model.FHome = CommonFun.ConvertToString(HttpContext.Current.Request["FHome"]);
            model.FLife = CommonFun.ConvertToInt(HttpContext.Current.Request["FLife"]);
            model.FDeleted = CommonFun.ConvertToInt(HttpContext.Current.Request["FDeleted"]);
            model.FWeighPlu = CommonFun.ConvertToInt(HttpContext.Current.Request["FWeighPlu"]);

            // FGoodsImgList arrives as a single string and is handed unparsed to SetGoodsImg.
            string imgXml = CommonFun.ConvertToString(HttpContext.Current.Request["FGoodsImgList"]);
            // This call must run before SetGoodsInfo. The model is passed by ref, so whatever
            // SetGoodsImg writes into it, or any model it assigns in its place, is what gets saved
            // next.
            MiniMngCommon.SetGoodsImg(appId, imgXml, ref model);
            int result = 0;
            // result starts at 0 with a failure text. The pair reaches the client unchanged unless
            // SetGoodsInfo overwrites it.
            string message = "保存失败";            
            // The shop id is passed after the model here, the reverse of the read actions, which
            // pass appId first.
            Hashtable hs = MiniMngCommon.SetGoodsInfo(model, appId, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        /// <summary>
        /// 保存会员信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetMemberInfo")]
        public Result_Model SetMemberInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // The member model is built from form fields. The request key FClassID fills the
            // FMembersClassID property.
            MemberModel model = new MemberModel();
            model.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            model.FNumber = CommonFun.ConvertToString(HttpContext.Current.Request["FNumber"]);
            model.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            model.FMembersClassID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FClassID"]);
            model.FMemberRankID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FMemberRankID"]);
            model.FDiscount = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FDiscount"]);
            model.FPhone = CommonFun.ConvertToString(HttpContext.Current.Request["FPhone"]);
            model.FAddress = CommonFun.ConvertToString(HttpContext.Current.Request["FAddress"]);
            model.FEmail = CommonFun.ConvertToString(HttpContext.Current.Request["FEmail"]);
            // The birthday is parsed to a DateTime and reformatted as a four-digit year, two-digit
            // month and two-digit day joined by hyphens. Any time part the client sends is
            // dropped, and the model stores a string, not a date.
            model.FBirthday = CommonFun.ConvertToDateTime(HttpContext.Current.Request["FBirthday"]).ToString("yyyy-MM-dd");
            model.FRemark = CommonFun.ConvertToString(HttpContext.Current.Request["FRemark"]);

            // FSheAmount is read as a decimal, FSheFlag stays a string and FSex becomes an int,
            // using the same converters as the fields above.
            model.FSheAmount = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FSheAmount"]);
            model.FSheFlag = CommonFun.ConvertToString(HttpContext.Current.Request["FSheFlag"]);
            model.FSex = CommonFun.ConvertToInt(HttpContext.Current.Request["FSex"]);

            int result = 0;
            string message = "保存失败";
            // The save outcome comes back through result and message. The returned Hashtable is
            // passed to the client as data.
            Hashtable hs = MiniMngCommon.SetMemberInfo(model, appId, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        /// <summary>
        /// 选择基础资料列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SelectItems")]
        public Result_Model SelectItems()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // type is kept as a string here. parent_id is converted to an int and passed along
            // with it to choose what base data to offer.
            string type = CommonFun.ConvertToString(HttpContext.Current.Request["type"]);
            string name = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int parentId = CommonFun.ConvertToInt(HttpContext.Current.Request["parent_id"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            // The argument order differs from the other list calls: type and parentId come before
            // the name filter.
            ArrayList list = MiniMngCommon.SelectItems(appId, type, parentId, name, pageIndex, pageSize, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 保存会员类型
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetMemberType")]
        public Result_Model SetMemberType()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            MemberTypeModel model = new MemberTypeModel();
            // The member type carries an id, a name, a decimal discount and an int type read from
            // FTypeID.
            model.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            model.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            model.FDiscount = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FDiscount"]);
            model.FTypeID = CommonFun.ConvertToInt(HttpContext.Current.Request["FTypeID"]);            
            int result = 0;
            string message = "保存失败";
            // As in the other save actions, result 0 and the failure text are returned unless
            // SetMemberType replaces them.
            Hashtable hs = MiniMngCommon.SetMemberType(model, appId, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        /// <summary>
        /// 保存商品类型
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetGoodsType")]
        public Result_Model SetGoodsType()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            GoodsTypeModel model = new GoodsTypeModel();
            model.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            model.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            // For goods types, the request key FTypeID fills the FFreshType property. The same key
            // therefore lands in different properties in SetMemberType and SetGoodsType.
            model.FFreshType = CommonFun.ConvertToInt(HttpContext.Current.Request["FTypeID"]);
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetGoodsType(model, appId, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        /// <summary>
        /// 保存供应商信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetSupplier")]
        public Result_Model SetSupplier()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // Every supplier field is a string except the id, which goes through ConvertToBigInt.
            SupplierModel model = new SupplierModel();
            model.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            model.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            model.FPhone = CommonFun.ConvertToString(HttpContext.Current.Request["FPhone"]);
            model.FContacts = CommonFun.ConvertToString(HttpContext.Current.Request["FContacts"]);
            model.FAddress = CommonFun.ConvertToString(HttpContext.Current.Request["FAddress"]);
            int result = 0;
            string message = "保存失败";
            // SetSupplier receives the model and shop id and reports its outcome through the ref
            // pair.
            Hashtable hs = MiniMngCommon.SetSupplier(model, appId, ref result, ref message);

            return new Result_Model(result, message, hs);
        }


        /// <summary>
        /// 获取供应商信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetSupplierInfo")]
        public Result_Model GetSupplierInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            long itemId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["item_id"]);
            // The supplier detail comes from the generic GetInfo lookup, which is steered by the
            // table name passed as a literal rather than by a supplier-specific method.
            Hashtable hs = MiniMngCommon.GetInfo(appId, itemId,"t_Supplier");
            return new Result_Model(1, "获取成功", hs);
        }
        /// <summary>
        /// 获取供应商列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetSupplierList")]
        public Result_Model GetSupplierList()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string name = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            // Supplier lists use the same one-based to zero-based page conversion and name filter
            // as the other lists.
            ArrayList list = MiniMngCommon.GetSupplierList(appId, name, pageIndex, pageSize, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 商品选择
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetBillGoods")]
        public Result_Model GetBillGoods()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string name = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            // type and item_id go with the name filter to select goods for a bill.
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            long itemId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["item_id"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            // GetBillGoods takes the name before itemId and type, which is not the order they are
            // read in above.
            ArrayList list = MiniMngCommon.GetBillGoods(appId, name, itemId, type, pageIndex, pageSize, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 入库
        /// </summary>
        /// <returns></returns>
        [HttpPost,  ActionName("AddWarehous")]
        public Result_Model AddWarehous()
        {
            // The whole body runs inside try. Reading or decoding the request, a body that is not
            // a JSON object, or an exception from the business layer all come back as result 0
            // with the exception's message and no data, rather than escaping the action.
            try
            {
                string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);

                // The bill is posted as a raw JSON body, so it is read from InputStream instead of
                // through Request[...].
                System.IO.Stream stream = HttpContext.Current.Request.InputStream;
                System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
                string reqBody = streamReader.ReadToEnd();

                // The direct cast needs the decoded top-level value to be a JSON object. An array
                // or scalar body makes the cast throw, and the catch below reports it.
                Hashtable hashTable = (Hashtable)PluSoft.Utils.JSON.Decode(reqBody);
                int SupplierID = CommonFun.ConvertToInt(hashTable["FSupplierID"]);
                int dataType = CommonFun.ConvertToInt(hashTable["FDataType"]);
                long billId = CommonFun.ConvertToInt(hashTable["KInterID"]);
                string FRemark = CommonFun.ConvertToString(hashTable["FRemark"]);

                // The as-cast leaves oDetail null when detail is missing or is not a JSON array.
                // That null is passed on to AddWarehous, not rejected here.
                System.Collections.ArrayList oDetail = hashTable["detail"] as System.Collections.ArrayList;

                int result = 0;
                string message = "保存失败";
                // dataType, read from FDataType, travels with the bill id, supplier id, remark and
                // detail rows. GetWarehousList filters by a value of the same kind through
                // data_type.
                Hashtable hs = MiniMngCommon.AddWarehous(appId, billId, SupplierID, FRemark, dataType, oDetail, ref result, ref message);
                return new Result_Model(result, message, hs);
            }
            catch (Exception err)
            {
                // Only err.Message is returned, with null data, so callers see the message but no
                // stack trace.
                return new Result_Model(0, err.Message,null);
            }
        }


        /// <summary>
        /// 获取入库列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetWarehousList")]
        public Result_Model GetWarehousList()
        {
            // The warehouse bill list adds a date range taken as raw strings, a checkflag state
            // and data_type on top of the usual name filter and paging.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string name = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            // The start-date key is spelled star_date here and in every report below, so clients
            // must send that exact name.
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int state = CommonFun.ConvertToInt(HttpContext.Current.Request["checkflag"]);
            int dataType = CommonFun.ConvertToInt(HttpContext.Current.Request["data_type"]);            
            int totalRecord;
            // dataType is passed before state, which is the opposite of the order they are read
            // in.
            ArrayList list = MiniMngCommon.GetWarehousList(appId, name, pageIndex, pageSize,  sdate, edate, dataType, state, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }


        /// <summary>
        /// 获取基础资料列表
        /// </summary>
        /// <returns></returns>
        [HttpGet, ActionName("GetBaseItemList")]
        public Result_Model GetBaseItemList()
        {
            // This action accepts GET only. It lists base items of the requested type with the
            // same paging conversion.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string type = CommonFun.ConvertToString(HttpContext.Current.Request["type"]);
            string name = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            // GetBaseItemList takes type before name, just as SelectItems does, but it has no
            // parent filter.
            ArrayList list = MiniMngCommon.GetBaseItemList(appId, type, name, pageIndex, pageSize, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }



        /// <summary>
        /// 单据审核
        /// </summary>
        /// <returns></returns>
        [HttpPost,  ActionName("SetBillAudit")]
        public Result_Model SetBillAudit()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // bill_id is a 64-bit id and bill_type selects the kind of bill. Both go with the shop
            // id to SetBillAudit.
            long billId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["bill_id"]);
            int billType = CommonFun.ConvertToInt(HttpContext.Current.Request["bill_type"]);

            int result = 0;
            // The seeded text is the audit-specific failure message. It is returned if
            // SetBillAudit leaves message untouched.
            string message = "审核失败";
            Hashtable hs = MiniMngCommon.SetBillAudit(appId, billId, billType, ref result, ref message);
            return new Result_Model(result, message, hs);
        }

        /// <summary>
        /// 保存会员等级
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetMemberRank")]
        public Result_Model SetMemberRank()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // A member rank carries only an id and a name, so it is saved through the shared
            // BaseInfoModel.
            BaseInfoModel model = new BaseInfoModel();
            model.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            model.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetMemberRank(model, appId, ref result, ref message);
            return new Result_Model(result, message, hs);
        }

        /// <summary>
        /// 根据类型删除基础数据
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("DeleteInfo")]
        public Result_Model DeleteInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // type tells DeleteInfo which kind of base record item_id refers to. The delete
            // outcome comes back through result and message.
            long itemId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["item_id"]);
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            int result = 0;
            string message = "删除失败";
            Hashtable hs = MiniMngCommon.DeleteInfo(appId, itemId, type, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        /// <summary>
        /// 商品分类报表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptGoodsSort")]
        public Result_Model RptGoodsSort()
        {
            // From here on, the report actions add shop_id and a date range to the usual paging.
            // This one also passes a name filter and a type.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string name = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            int totalRecord;
            // shopId is passed before name even though it is read after it, and type is passed
            // last, just before the out count.
            ArrayList list = MiniMngCommon.RptGoodsSort(appId, shopId, name, pageIndex, pageSize, sdate, edate, type, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 订单汇总表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptCashSummary")]
        public Result_Model RptCashSummary()
        {
            // The cash summary can be narrowed to one bill number through bill_no, in addition to
            // shop and date range.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            string billNo = CommonFun.ConvertToString(HttpContext.Current.Request["bill_no"]);
            int totalRecord;
            // billNo sits between shopId and the paging values in the call, not where it is read.
            ArrayList list = MiniMngCommon.RptCashSummary(appId, shopId, billNo, pageIndex, pageSize, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 充值记录
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptRechargeRecord")]
        public Result_Model RptRechargeRecord()
        {
            // Recharge records can be filtered by type and by phone, besides shop, date range and
            // paging.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            string phone = CommonFun.ConvertToString(HttpContext.Current.Request["phone"]);
            int totalRecord;
            // The call order is shop, type, phone, paging, then dates.
            ArrayList list = MiniMngCommon.RptRechargeRecord(appId, shopId, type, phone, pageIndex, pageSize, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("UploadFile")]
        public Result_Model UploadFile()
        {
            try
            {
                string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
                // The file must be posted as a multipart part named file. If no such part exists,
                // upPic is null, the ContentLength access throws, and the catch turns that into a
                // code-2 response.
                HttpPostedFile upPic = HttpContext.Current.Request.Files["file"];
                // A zero-length part is answered with code 2 and a prompt to upload, before any
                // path is built.
                if (upPic.ContentLength == 0) return new Result_Model(2, "请上传文件");
                string basePath = "/Upload/proImage/";
                // The extension is lowercased, so PHOTO.JPG passes as .jpg. Only the last
                // extension counts, so a.png.gz is checked as .gz and rejected.
                string fileExtName = Path.GetExtension(upPic.FileName).ToLower();
                // Six extensions are accepted: .jpg, .jpeg, .png, .gif, .mp4 and .mp3. Anything
                // else goes to the code-2 reselect message.
                if (fileExtName == ".jpg" || fileExtName == ".jpeg" || fileExtName == ".png" || fileExtName == ".mp4" || fileExtName == ".gif" || fileExtName == ".mp3")
                {
                    // The file name is a fixed prefix, the value from Utils.GetGuidIntID and the
                    // lowercased extension, so two uploads get distinct names whenever those
                    // values differ.
                    string fileName = "goodsimg_tmp" + Utils.GetGuidIntID() + fileExtName;
                    // filePath is the site-relative path that HostingEnvironment.MapPath turns
                    // into the save location. filePath2 reaches the same folder through
                    // Server.MapPath plus the name, and that physical path is what UploadImage
                    // reads.
                    string filePath = basePath + fileName;
                    string filePath2 = HttpContext.Current.Server.MapPath(basePath) + fileName;
                    // No folder is created before SaveAs, unlike in UploadFiles, so the upload
                    // folder must already exist or SaveAs throws into the catch.
                    upPic.SaveAs(System.Web.Hosting.HostingEnvironment.MapPath(filePath));
                    int result = 0;
                    string message = "上传失败";
                    // UploadImage receives the local physical path and the literal "upload", and
                    // it fills result by ref.
                    Hashtable hs = MiniMngCommon.UploadImage(appId, filePath2, "upload", ref result, ref message);
                    // The local copy is deleted as soon as UploadImage returns, so that call has
                    // to finish reading the file before returning.
                    File.Delete(filePath2);
                    return new Result_Model(result, "文件上传成功", hs);
                }
                else
                {
                    // A file with a disallowed extension is never saved; it only gets this code-2
                    // message.
                    return new Result_Model(2, "请重新选择上传文件");
                }

            }
            catch (Exception err)
            {
                // Any failure, including a missing file part or a save error, comes back as code 2
                // with the exception's full string form as data.
                return new Result_Model(2, "出错了", err.ToString());
            }
        }
        /// <summary>
        /// 文件上传
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("UploadFiles")]
        public Result_Model UploadFiles()
        {
            try
            {
                string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
                // catalog and account are read raw, without the CommonFun converters. catalog
                // becomes the virtual folder that every file in this request is saved under.
                string catalog = System.Web.HttpContext.Current.Request["catalog"];
                string account = System.Web.HttpContext.Current.Request["account"];
                HttpFileCollection filelist = System.Web.HttpContext.Current.Request.Files;
                // A request with no files at all is answered with code 2 before any other work.
                if (filelist == null || filelist.Count <= 0) return new Result_Model(2, "请上传文件");
                List<string> strlist = new List<string>();
                // Files are handled in posting order, one list entry each.
                for (int iFile = 0; iFile < filelist.Count; iFile++)
                {
                    //用户上传文件
                    HttpPostedFile myfile = filelist[iFile];
                    // An empty part still gets an entry, an empty string, so position i in the
                    // returned list always matches the i-th posted file.
                    if (myfile.ContentLength <= 0)
                    {
                        strlist.Add("");
                        continue;
                    }
                    else
                    {
                        // The stored name is the first 14 characters of the GetGuidIntID value's
                        // string form. If that string is shorter than 14 characters, Substring
                        // throws and the catch reports it.
                        string _day = Utils.GetGuidIntID().ToString().Substring(0, 14);
                        // The dot is inserted here, and the result of Utils.GetFileExt is appended
                        // after it.
                        string filepatch = catalog + "/" + _day + "." + Utils.GetFileExt(myfile.FileName);
                        string savePath = System.Web.Hosting.HostingEnvironment.MapPath(filepatch);
                        // CreateDirectory makes any missing folders along the path and does
                        // nothing when they already exist, so a new catalog value needs no setup.
                        Directory.CreateDirectory(Path.GetDirectoryName(savePath));
                        myfile.SaveAs(savePath);
                        // The virtual path, not the physical one, is returned to the client for
                        // each saved file.
                        strlist.Add(filepatch);
                    }
                }

                // The count is the number of list entries, and that includes the empty
                // placeholders for zero-length parts.
                return new Result_Model(1, "上传成功", strlist, strlist.Count);
            }
            catch (Exception err)
            {
                return new Result_Model(2, "出错了", err.ToString());
            }

        }
        /// <summary>
        /// 获取单据数据
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetBillData")]
        public Result_Model GetBillData()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // bill_type picks the bill kind and bill_id picks the bill. Both are needed to load
            // its data.
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["bill_type"]);
            long billId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["bill_id"]);
            Hashtable hs = MiniMngCommon.GetBillData(appId, type, billId);
            // The code is always 1. Whether the bill exists is visible only in the returned table.
            return new Result_Model(1, "获取成功", hs);
        }
        /// <summary>
        /// 商品销量分析
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptStockAnalysis")]
        public Result_Model RptStockAnalysis()
        {
            // Sales volume analysis takes shop, date range and paging, and it returns a list with
            // a total count.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int totalRecord;
            ArrayList list = MiniMngCommon.RptStockAnalysis(appId, shopId, pageIndex, pageSize, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 营业日报
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptBusinessDaily")]
        public Result_Model RptBusinessDaily()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // The business daily report needs only the shop id; this action sends no date range.
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            Hashtable hs = MiniMngCommon.RptBusinessDaily(appId,  shopId);
            return new Result_Model(1, "获取成功", hs);
        }
        /// <summary>
        /// 获取商城订单列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetMallOrderList")]
        public Result_Model GetMallOrderList()
        {
            // Mall orders can be filtered by name, date range, bill_type, bill_state and shop,
            // with bill_state held in state.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string name = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int billType = CommonFun.ConvertToInt(HttpContext.Current.Request["bill_type"]);
            int state = CommonFun.ConvertToInt(HttpContext.Current.Request["bill_state"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            int totalRecord;
            // shopId is passed second, before the name, and billType comes before state.
            ArrayList list = MiniMngCommon.GetMallOrderList(appId, shopId, name, pageIndex, pageSize, sdate,edate, billType, state , out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }

        /// <summary>
        /// 获取基础信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetBaseItemInfo")]
        public Result_Model GetBaseItemInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            long itemId = CommonFun.ConvertToBigInt(HttpContext.Current.Request["item_id"]);           
            // type tells GetBaseItemInfo which kind of base item item_id refers to. GetShopInfo
            // below uses the same call with a fixed type.
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);                
            Hashtable hs = MiniMngCommon.GetBaseItemInfo(appId, itemId,type);
            return new Result_Model(1, "获取成功", hs);
        }
        /// <summary>
        /// 进销存统计表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptBuyingAnalysis")]
        public Result_Model RptBuyingAnalysis()
        {
            // Unlike most paged reports, this one returns a Hashtable. The fourth response value
            // reflects whether that table is null.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int totalRecord;
            Hashtable hs = MiniMngCommon.RptBuyingAnalysis(appId, shopId, pageIndex, pageSize, sdate, edate, out totalRecord);
            // totalRecord is passed out alongside the table, so paging still works even though the
            // data is not a plain list.
            return new Result_Model(1, "获取成功", hs, hs!=null?1:0, totalRecord);
        }
        /// <summary>
        /// 销售流水表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptBuyingFlow")]
        public Result_Model RptBuyingFlow()
        {
            // The sales flow report takes the same inputs as RptStockAnalysis and returns a paged
            // list with a total count.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int totalRecord;
            ArrayList list = MiniMngCommon.RptBuyingFlow(appId, shopId, pageIndex, pageSize, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }

        /// <summary>
        /// 销售时间段分析
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptAnalysisTime")]
        public Result_Model RptAnalysisTime()
        {
            // The time-slot analysis is not paged, so no total count is produced and the response
            // carries only the list.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);          
            ArrayList list = MiniMngCommon.RptAnalysisTime(appId, shopId, sdate, edate);
            return new Result_Model(1, "获取成功", list);
        }

        /// <summary>
        /// 销售市场分析
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptMarketAnalysis")]
        public Result_Model RptMarketAnalysis()
        {
            // Like RptBuyingAnalysis, the market analysis returns a Hashtable together with a
            // total count.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int totalRecord;
            Hashtable hs = MiniMngCommon.RptMarketAnalysis(appId, shopId, pageIndex, pageSize, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", hs, hs != null ? 1 : 0, totalRecord);
        }

        /// <summary>
        /// 每日营业员销售汇总表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptDawEmploy")]
        public Result_Model RptDawEmploy()
        {
            // type goes with shop, paging and dates. The result is a Hashtable with a total count,
            // flagged by whether it is null.
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);         
            int totalRecord;
            Hashtable hs = MiniMngCommon.RptDawEmploy(appId, shopId, type, pageIndex, pageSize, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", hs, hs != null ? 1 : 0, totalRecord);
        }



        /// <summary>
        /// 商品盘点
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("AddInventory")]
        public Result_Model AddInventory()
        {
            // Stock-taking bills follow the same body-reading and error pattern as AddWarehous:
            // any exception becomes result 0 with its message.
            try
            {
                string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);

                System.IO.Stream stream = HttpContext.Current.Request.InputStream;
                System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
                string reqBody = streamReader.ReadToEnd();

                // The body must decode to a JSON object, otherwise the cast throws into the catch.
                Hashtable hashTable = (Hashtable)PluSoft.Utils.JSON.Decode(reqBody);

                long billId = CommonFun.ConvertToInt(hashTable["KInterID"]);
                string FRemark = CommonFun.ConvertToString(hashTable["FRemark"]);
                // detail becomes null when it is missing or not an array. A stock-taking bill
                // carries only its id, a remark and these rows, with no supplier or data type.
                System.Collections.ArrayList oDetail = hashTable["detail"] as System.Collections.ArrayList;

                int result = 0;
                string message = "保存失败";
                Hashtable hs = MiniMngCommon.AddInventory(appId, billId, FRemark, oDetail, ref result, ref message);
                return new Result_Model(result, message, hs);
            }
            catch (Exception err)
            {
                // As in AddWarehous, only the message is returned and the data is null.
                return new Result_Model(0, err.Message, null);
            }
        }
        /// <summary>
        /// 获取库存盘点列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetInventoryList")]
        public Result_Model GetInventoryList()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // Stock-taking bills are listed by name, date range and checkflag, with the same page
            // conversion.
            string name = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int state = CommonFun.ConvertToInt(HttpContext.Current.Request["checkflag"]);
            int totalRecord;
            ArrayList list = MiniMngCommon.GetInventoryList(appId, name, pageIndex, pageSize, sdate, edate,  state, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 完成盘点
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("SetInventoryAudit")]
        public Result_Model SetInventoryAudit()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // type goes through ConvertBooleanToInt, unlike every other type parameter in this
            // controller, which uses ConvertToInt.
            int type = CommonFun.ConvertBooleanToInt(HttpContext.Current.Request["type"]);
            
           
            int result = 0;
            string message = "完成盘点失败";
            // Completing a stock-take takes no bill id. SetInventoryAudit works from the shop id
            // and this flag alone.
            Hashtable hs = MiniMngCommon.SetInventoryAudit(appId, type, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        /// <summary>
        /// 获取门店信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetShopInfo")]
        public Result_Model GetShopInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // The shop's own record is found without any client-supplied id: the group id is
            // looked up for the app id through SystemInfo and then used as the item id.
            long corpId = SystemInfo.GetSystemAppID(appId, SystemAppID.GroupID);
            // The literal 10 is the type passed to GetBaseItemInfo. The same method serves
            // GetBaseItemInfo above, where the client supplies the type.
            Hashtable hs = MiniMngCommon.GetBaseItemInfo(appId, corpId, 10);
            return new Result_Model(1, "获取成功", hs);
        }
        /// <summary>
        /// 修改门店信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetShopInfo")]
        public Result_Model SetShopInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);            
            // Only name, manager and address can be changed here. They are passed as separate
            // strings rather than as a model.
            string name = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            string fmanager = CommonFun.ConvertToString(HttpContext.Current.Request["FManager"]);
            string faddress = CommonFun.ConvertToString(HttpContext.Current.Request["FAddress"]);           
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetShopInfo(appId, name,  fmanager, faddress, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        /// <summary>
        /// 获取系统参数
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetSystemInfo")]
        public Result_Model GetSystemInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // type selects which system parameters are returned. The result code and message come
            // from GetSystemInfo by ref.
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.GetSystemInfo(appId, type, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        /// <summary>
        /// 保存用户信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetUserInfo")]
        public Result_Model SetUserInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            

            // User data is posted as JSON, and the decoded Hashtable is handed over whole, so
            // which keys are required is decided by SetUserInfo.
            System.IO.Stream stream = HttpContext.Current.Request.InputStream;
            System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
            string reqBody = streamReader.ReadToEnd();

            // This action has no try/catch, so a body that is not a JSON object makes the cast
            // throw out of the action instead of becoming a Result_Model.
            Hashtable hashTable = (Hashtable)PluSoft.Utils.JSON.Decode(reqBody);
            
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetUserInfo(hashTable,  appId,  ref result, ref message);
            return new Result_Model(result, message, hs);
        }

        /// <summary>
        /// 保存员工信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetEmployeeInfo")]
        public Result_Model SetEmployeeInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);


            // Employee data takes the same raw-JSON route as SetUserInfo, and the whole decoded
            // table is passed on.
            System.IO.Stream stream = HttpContext.Current.Request.InputStream;
            System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
            string reqBody = streamReader.ReadToEnd();

            Hashtable hashTable = (Hashtable)PluSoft.Utils.JSON.Decode(reqBody);

            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetEmployeeInfo(hashTable, appId, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        /// <summary>
        /// 保存时段类型
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetTimeType")]
        public Result_Model SetTimeType()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            BaseInfoModel model = new BaseInfoModel();
            // A time type, like a member rank, is saved as a BaseInfoModel holding just an id and
            // a name.
            model.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            model.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);            
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetTimeType(model,  appId, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        /// <summary>
        /// 保存时段信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetTimeInfo")]
        public Result_Model SetTimeInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);


            // Time-slot details are posted as JSON and forwarded as a Hashtable. As in
            // SetUserInfo, there is no try/catch around the decode.
            System.IO.Stream stream = HttpContext.Current.Request.InputStream;
            System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
            string reqBody = streamReader.ReadToEnd();

            Hashtable hashTable = (Hashtable)PluSoft.Utils.JSON.Decode(reqBody);
            
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetTimeInfo(hashTable, appId, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        /// <summary>
        /// 获取标准商品信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetSysGoodByCode")]
        public Result_Model GetSysGoodByCode()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);

            // code is passed exactly as read to look up standard goods data. The response code
            // comes from GetSysGoodByCode, starting from 0 and a fetch-failure text.
            string code = CommonFun.ConvertToString(HttpContext.Current.Request["code"]);

            int result = 0;
            string message = "获取失败";
            Hashtable hs = MiniMngCommon.GetSysGoodByCode(appId, code, ref result, ref message);
            return new Result_Model(result, message, hs);
        }        

        /// <summary>
        /// 收银员授权
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetCashierAuthority")]
        public Result_Model SetCashierAuthority()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);


            // Cashier authority settings are posted as JSON, and the decoded table goes to
            // SetCashierAuthority unchanged.
            System.IO.Stream stream = HttpContext.Current.Request.InputStream;
            System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
            string reqBody = streamReader.ReadToEnd();

            Hashtable hashTable = (Hashtable)PluSoft.Utils.JSON.Decode(reqBody);
            
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetCashierAuthority(hashTable, appId, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        

        /// <summary>
        /// 获取时段盘点列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptTimeInventory")]
        public Result_Model RptTimeInventory()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // time_id and member_id narrow the stock-taking report together with the usual paging.
            long timeId = CommonFun.ConvertToInt(HttpContext.Current.Request["time_id"]);
            long memberid = CommonFun.ConvertToInt(HttpContext.Current.Request["member_id"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
           
            int totalRecord;
            ArrayList list = MiniMngCommon.RptTimeInventory(appId, timeId, memberid,  pageIndex, pageSize, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 获取续费列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetRenewals")]
        public Result_Model GetRenewals()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // The renewal options depend only on the shop, so nothing but the header is read.
            ArrayList list = MiniMngCommon.GetRenewals(appId);
            return new Result_Model(1, "获取成功", list);
        }

        /// <summary>
        /// 门店续费订单支付
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("SetRenewalsPay")]
        public Result_Model SetRenewalsPay()
        {
            // errText is shared by the order and payment calls below through ref. When it is
            // non-empty, its text replaces the default error message in either failure response.
            string errText = "";
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);

            // The payment request is a JSON body carrying openid, total_fee, years and the
            // detaileds list. There is no try/catch, so a body that is not an object throws out of
            // the action.
            System.IO.Stream stream = HttpContext.Current.Request.InputStream;
            System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
            string reqBody = streamReader.ReadToEnd();
            Hashtable hashTable = (Hashtable)PluSoft.Utils.JSON.Decode(reqBody);

            string openid = CommonFun.ConvertToString(hashTable["openid"]);
            decimal totalFee = CommonFun.ConvertToDecimal(hashTable["total_fee"]);
            
            int years = CommonFun.ConvertToInt(hashTable["years"]);
            // A years value of 0 is replaced by 1 before it reaches the order and the follow-up
            // query.
            if(years == 0) years = 1;
            // detaileds becomes null if it is absent or not an array. It is used only after
            // payment creation succeeds.
            ArrayList arrRenewals = hashTable["detaileds"] as System.Collections.ArrayList;

            //获取中心APPID
            int CenterKeyId = SystemInfo.GetSystemAppID(appId, SystemAppID.GroupID);
            //获取门店ID
            int StoreID = SystemInfo.GetSystemAppID(appId, SystemAppID.UnitGroupID);

            // type 0 is passed to both SaveRenewalsOrder and SetRepeatQueryPay. SetSmsOrderPay
            // passes 2 to the same two methods.
            int type = 0;
            // The order is saved first because its code becomes the order number of the payment
            // request. An empty code means the save failed.
            string orderCode = MiniMngCommon.SaveRenewalsOrder(CenterKeyId, StoreID, totalFee, years, ref errText, type, appId);
            // On failure, the response is code 2 with errText if the save set one, otherwise the
            // generic order-failure text, and no payment is attempted.
            if (orderCode == "")return new Result_Model(2, !string.IsNullOrEmpty(errText) ? errText : "生成订单失败");


            Dictionary<string, Object> dict = new Dictionary<string, Object>();
            // GetCreateOrderPay fills dict and may set errText. The group id, openid, amount and
            // the just-saved order code identify the payment.
            bool flag = SxfPayCommon.GetCreateOrderPay(CenterKeyId, openid, totalFee, orderCode, ref errText, ref dict, true);
            // If payment creation fails, the response is code 2 with errText or the generic
            // failure text. Nothing here undoes the saved order.
            if (!flag) return new Result_Model(2, !string.IsNullOrEmpty(errText) ? errText : "获取失败");

            //操作成功：支付次数查询并保存返回History
            MiniMngCommon.SetRepeatQueryPay(arrRenewals, orderCode, CenterKeyId, years, type, appId);
            // The follow-up query is registered just above, and only after payment creation
            // succeeded. The dict from GetCreateOrderPay is what the client receives.
            return new Result_Model(1, "获取成功", dict);
        }

        /// <summary>
        /// 获取门店列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetShopList")]
        public Result_Model GetShopList()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // The shop list is paged but returns no total count, so the response carries only the
            // list.
            string name = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            ArrayList list = MiniMngCommon.GetShopList(appId, name, pageIndex, pageSize);
            return new Result_Model(1, "获取成功", list);
        }
        /// <summary>
        /// 待收款统计表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptPayAnalysis")]
        public Result_Model RptPayAnalysis()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
           
            // The pending-payment statistics take shop and date range only, with no paging.
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            ArrayList list = MiniMngCommon.RptPayAnalysis(appId, shopId, sdate, edate);
            return new Result_Model(1, "获取成功", list);
        }
        /// <summary>
        /// 获取短信
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetSmsData")]
        public Result_Model GetSmsData()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // SMS data depends only on the shop from the header.
            Hashtable hs = MiniMngCommon.GetSmsData(appId);
            return new Result_Model(1, "获取成功", hs);
        }

        /// <summary>
        /// 短信充值订单支付
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("SetSmsOrderPay")]
        public Result_Model SetSmsOrderPay()
        {
            string errText = "";
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);

            // The SMS recharge order is read from a raw JSON body, the same way as the renewal
            // payment.
            System.IO.Stream stream = HttpContext.Current.Request.InputStream;
            System.IO.StreamReader streamReader = new System.IO.StreamReader(stream);
            string reqBody = streamReader.ReadToEnd();
            Hashtable hashTable = (Hashtable)PluSoft.Utils.JSON.Decode(reqBody);

            string openid = CommonFun.ConvertToString(hashTable["openid"]);
            decimal totalFee = CommonFun.ConvertToDecimal(hashTable["total_fee"]);
            // total_qty takes the place that years has in SetRenewalsPay, in both
            // SaveRenewalsOrder and SetRepeatQueryPay. Unlike years, no default is applied when it
            // is 0.
            int totalQty = CommonFun.ConvertToInt(hashTable["total_qty"]);
                     

            //获取中心APPID
            int CenterKeyId = SystemInfo.GetSystemAppID(appId, SystemAppID.GroupID);
            //获取门店ID
            int StoreID = SystemInfo.GetSystemAppID(appId, SystemAppID.UnitGroupID);
            // For group ids below 20 or equal to 44, the client's total_fee is replaced by 0.01.
            // That replaced amount is what both the saved order and the payment request carry.
            if (CenterKeyId < 20 || CenterKeyId == 44) totalFee = CommonFun.ConvertToDecimal(0.01);

            // type 2 is passed to SaveRenewalsOrder and SetRepeatQueryPay for this flow.
            int type = 2;
            // An empty order code stops the flow before any payment is created, as in
            // SetRenewalsPay.
            string orderCode = MiniMngCommon.SaveRenewalsOrder(CenterKeyId, StoreID, totalFee, totalQty, ref errText, type, appId);
            if (orderCode == "") return new Result_Model(2, !string.IsNullOrEmpty(errText) ? errText : "生成订单失败");


            Dictionary<string, Object> dict = new Dictionary<string, Object>();
            // The payment is created for the group id and the saved order code. errText and dict
            // are filled by ref.
            bool flag = SxfPayCommon.GetCreateOrderPay(CenterKeyId, openid, totalFee, orderCode, ref errText, ref dict, true);
            if (!flag) return new Result_Model(2, !string.IsNullOrEmpty(errText) ? errText : "获取失败");

            //操作成功：短信充值查询并保存返回History
            MiniMngCommon.SetRepeatQueryPay(null, orderCode, CenterKeyId, totalQty, type, appId);
            // The follow-up query just above receives null in place of a detail list, and the
            // client receives the payment dict.
            return new Result_Model(1, "获取成功", dict);
        }

        /// <summary>
        /// 保存短信签名
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetSmsSignInfo")]
        public Result_Model SetSmsSignInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            // Only the signature text is read and saved for the shop. The outcome comes back
            // through the ref pair.
            string FSmsSign = CommonFun.ConvertToString(HttpContext.Current.Request["FSmsSign"]);

            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetSmsSignInfo(appId, FSmsSign, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        /// <summary>
        /// 营业员销售明细
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptDawEmpDetail")]
        public Result_Model RptDawEmpDetail()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            // The salesperson detail report takes type, shop, paging and dates, like RptDawEmploy,
            // but returns a list rather than a Hashtable.
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int totalRecord;
            // shopId and type are passed ahead of the paging values, and the dates come last
            // before the out count.
            ArrayList list = MiniMngCommon.RptDawEmpDetail(appId, shopId, type, pageIndex, pageSize, sdate,  edate, out totalRecord);
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }

        /// <summary>
        /// 获取订单明细表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptCashDetail")]
        public Result_Model RptCashDetail()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int pageIndex = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int pageSize = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            // The order detail report takes the same inputs as RptCashSummary, including the
            // bill_no filter.
            string billNo = CommonFun.ConvertToString(HttpContext.Current.Request["bill_no"]);
            int totalRecord;
            ArrayList list = MiniMngCommon.RptCashDetail(appId, shopId, billNo, pageIndex, pageSize, sdate, edate, out totalRecord);
            // As with the other paged lists, the code is fixed at 1, and only the list flag and
            // total count vary.
            return new Result_Model(1, "获取成功", list, list != null ? 1 : 0, totalRecord);
        }
        #endregion

       
    }
}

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
            string userCode = CommonFun.ConvertToString(HttpContext.Current.Request["usercode"]);
            string passWord = CommonFun.ConvertToString(HttpContext.Current.Request["password"]);
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request["appid"]);
            string code = CommonFun.ConvertToString(HttpContext.Current.Request["code"]);
            int result = 0;
            string message = "获取成功";
            ArrayList lstmsg = MiniMngCommon.OnUserLogin(appId, code, userCode, passWord, ref result, ref message);
            return new Result_Model(result, message, lstmsg);
        }

        /// <summary>
        /// 获取会员列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetMemberList")]
        public Result_Model GetMemberList()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string ftName = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.GetMemberList(appId, ftName, indexPage, sizePage, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 获取商品列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetGoodsList")]
        public Result_Model GetGoodsList()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string ftName = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.GetGoodsList(appId, ftName, indexPage, sizePage, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 获取库存统计
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetStockTotal")]
        public Result_Model GetStockTotal()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string ftNumber = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.GetStockTotal(appId, ftNumber, indexPage, sizePage, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }

        /// <summary>
        /// 获取会员信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetMemberInfo")]
        public Result_Model GetMemberInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            long auid = CommonFun.ConvertToBigInt(HttpContext.Current.Request["item_id"]);
            Hashtable hs = MiniMngCommon.GetMemberInfo(appId, auid);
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
            long auid = CommonFun.ConvertToBigInt(HttpContext.Current.Request["item_id"]);
            Hashtable hs = MiniMngCommon.GetGoodsInfo(appId, auid);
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

            GoodsModel mm = new GoodsModel();
            mm.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            mm.FNumber = CommonFun.ConvertToString(HttpContext.Current.Request["FNumber"]);
            mm.FCode = CommonFun.ConvertToString(HttpContext.Current.Request["FCode"]);
            mm.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            mm.FSpec = CommonFun.ConvertToString(HttpContext.Current.Request["FSpec"]);
            mm.FUnitName = CommonFun.ConvertToString(HttpContext.Current.Request["FUnitName"]);
            mm.FClassID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FClassID"]);
            mm.FPurPrice = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FPurPrice"]);
            mm.FPosPrice = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FPosPrice"]);
            mm.FSelPrice = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FSelPrice"]);
            mm.FVipPrice = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FVipPrice"]);
            mm.FMallPrice = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FMallPrice"]);
            mm.FRmoPrice = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FRmoPrice"]);
            mm.FPoint = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FPoint"]);
            mm.FPriceType = CommonFun.ConvertToInt(HttpContext.Current.Request["FPriceType"]);
            mm.FSupplyItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FSupplierID"]);
            mm.FHome = CommonFun.ConvertToString(HttpContext.Current.Request["FHome"]);
            mm.FLife = CommonFun.ConvertToInt(HttpContext.Current.Request["FLife"]);
            mm.FDeleted = CommonFun.ConvertToInt(HttpContext.Current.Request["FDeleted"]);
            mm.FWeighPlu = CommonFun.ConvertToInt(HttpContext.Current.Request["FWeighPlu"]);

            string imgXml = CommonFun.ConvertToString(HttpContext.Current.Request["FGoodsImgList"]);
            MiniMngCommon.SetGoodsImg(appId, imgXml, ref mm);
            int result = 0;
            string message = "保存失败";            
            Hashtable hs = MiniMngCommon.SetGoodsInfo(mm, appId, ref result, ref message);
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
            MemberModel mm = new MemberModel();
            mm.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            mm.FNumber = CommonFun.ConvertToString(HttpContext.Current.Request["FNumber"]);
            mm.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            mm.FMembersClassID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FClassID"]);
            mm.FMemberRankID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FMemberRankID"]);
            mm.FDiscount = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FDiscount"]);
            mm.FPhone = CommonFun.ConvertToString(HttpContext.Current.Request["FPhone"]);
            mm.FAddress = CommonFun.ConvertToString(HttpContext.Current.Request["FAddress"]);
            mm.FEmail = CommonFun.ConvertToString(HttpContext.Current.Request["FEmail"]);
            mm.FBirthday = CommonFun.ConvertToDateTime(HttpContext.Current.Request["FBirthday"]).ToString("yyyy-MM-dd");
            mm.FRemark = CommonFun.ConvertToString(HttpContext.Current.Request["FRemark"]);

            mm.FSheAmount = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FSheAmount"]);
            mm.FSheFlag = CommonFun.ConvertToString(HttpContext.Current.Request["FSheFlag"]);
            mm.FSex = CommonFun.ConvertToInt(HttpContext.Current.Request["FSex"]);

            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetMemberInfo(mm, appId, ref result, ref message);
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
            string bitType = CommonFun.ConvertToString(HttpContext.Current.Request["type"]);
            string ftName = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int parentId = CommonFun.ConvertToInt(HttpContext.Current.Request["parent_id"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.SelectItems(appId, bitType, parentId, ftName, indexPage, sizePage, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 保存会员类型
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("SetMemberType")]
        public Result_Model SetMemberType()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            MemberTypeModel mm = new MemberTypeModel();
            mm.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            mm.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            mm.FDiscount = CommonFun.ConvertToDecimal(HttpContext.Current.Request["FDiscount"]);
            mm.FTypeID = CommonFun.ConvertToInt(HttpContext.Current.Request["FTypeID"]);            
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetMemberType(mm, appId, ref result, ref message);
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
            GoodsTypeModel mm = new GoodsTypeModel();
            mm.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            mm.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            mm.FFreshType = CommonFun.ConvertToInt(HttpContext.Current.Request["FTypeID"]);
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetGoodsType(mm, appId, ref result, ref message);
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
            SupplierModel mm = new SupplierModel();
            mm.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            mm.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            mm.FPhone = CommonFun.ConvertToString(HttpContext.Current.Request["FPhone"]);
            mm.FContacts = CommonFun.ConvertToString(HttpContext.Current.Request["FContacts"]);
            mm.FAddress = CommonFun.ConvertToString(HttpContext.Current.Request["FAddress"]);
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetSupplier(mm, appId, ref result, ref message);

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
            long auid = CommonFun.ConvertToBigInt(HttpContext.Current.Request["item_id"]);
            Hashtable hs = MiniMngCommon.GetInfo(appId, auid,"t_Supplier");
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
            string ftName = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.GetSupplierList(appId, ftName, indexPage, sizePage, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 商品选择
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetBillGoods")]
        public Result_Model GetBillGoods()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string ftName = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            long auid = CommonFun.ConvertToBigInt(HttpContext.Current.Request["item_id"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.GetBillGoods(appId, ftName, auid, type, indexPage, sizePage, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 入库
        /// </summary>
        /// <returns></returns>
        [HttpPost,  ActionName("AddWarehous")]
        public Result_Model AddWarehous()
        {
            try
            {
                string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);

                System.IO.Stream str = HttpContext.Current.Request.InputStream;
                System.IO.StreamReader strread = new System.IO.StreamReader(str);
                string strHTML = strread.ReadToEnd();

                Hashtable hss = (Hashtable)PluSoft.Utils.JSON.Decode(strHTML);
                int SupplierID = CommonFun.ConvertToInt(hss["FSupplierID"]);
                int LineType = CommonFun.ConvertToInt(hss["FDataType"]);
                long IDS = CommonFun.ConvertToInt(hss["KInterID"]);
                string FRemark = CommonFun.ConvertToString(hss["FRemark"]);

                System.Collections.ArrayList oDetail = hss["detail"] as System.Collections.ArrayList;

                int result = 0;
                string message = "保存失败";
                Hashtable hs = MiniMngCommon.AddWarehous(appId, IDS, SupplierID, FRemark, LineType, oDetail, ref result, ref message);
                return new Result_Model(result, message, hs);
            }
            catch (Exception err)
            {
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
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string ftName = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int state = CommonFun.ConvertToInt(HttpContext.Current.Request["checkflag"]);
            int dataType = CommonFun.ConvertToInt(HttpContext.Current.Request["data_type"]);            
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.GetWarehousList(appId, ftName, indexPage, sizePage,  sdate, edate, dataType, state, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }


        /// <summary>
        /// 获取基础资料列表
        /// </summary>
        /// <returns></returns>
        [HttpGet, ActionName("GetBaseItemList")]
        public Result_Model GetBaseItemList()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string itype = CommonFun.ConvertToString(HttpContext.Current.Request["type"]);
            string ftName = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.GetBaseItemList(appId, itype, ftName, indexPage, sizePage, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }



        /// <summary>
        /// 单据审核
        /// </summary>
        /// <returns></returns>
        [HttpPost,  ActionName("SetBillAudit")]
        public Result_Model SetBillAudit()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            long iauid = CommonFun.ConvertToBigInt(HttpContext.Current.Request["bill_id"]);
            int ibiltype = CommonFun.ConvertToInt(HttpContext.Current.Request["bill_type"]);

            int result = 0;
            string message = "审核失败";
            Hashtable hs = MiniMngCommon.SetBillAudit(appId, iauid, ibiltype, ref result, ref message);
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
            BaseInfoModel mm = new BaseInfoModel();
            mm.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            mm.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetMemberRank(mm, appId, ref result, ref message);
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
            long auid = CommonFun.ConvertToBigInt(HttpContext.Current.Request["item_id"]);
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            int result = 0;
            string message = "删除失败";
            Hashtable hs = MiniMngCommon.DeleteInfo(appId, auid, type, ref result, ref message);
            return new Result_Model(result, message, hs);
        }
        /// <summary>
        /// 商品分类报表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptGoodsSort")]
        public Result_Model RptGoodsSort()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string ftName = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.RptGoodsSort(appId, shopId, ftName, indexPage, sizePage, sdate, edate, type, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 订单汇总表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptCashSummary")]
        public Result_Model RptCashSummary()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            string billNo = CommonFun.ConvertToString(HttpContext.Current.Request["bill_no"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.RptCashSummary(appId, shopId, billNo, indexPage, sizePage, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 充值记录
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptRechargeRecord")]
        public Result_Model RptRechargeRecord()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            string phone = CommonFun.ConvertToString(HttpContext.Current.Request["phone"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.RptRechargeRecord(appId, shopId, type, phone, indexPage, sizePage, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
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
                HttpPostedFile upPic = HttpContext.Current.Request.Files["file"];
                if (upPic.ContentLength == 0) return new Result_Model(2, "请上传文件");
                string basePath = "/Upload/proImage/";
                string fileExtName = Path.GetExtension(upPic.FileName).ToLower();
                if (fileExtName == ".jpg" || fileExtName == ".jpeg" || fileExtName == ".png" || fileExtName == ".mp4" || fileExtName == ".gif" || fileExtName == ".mp3")
                {
                    string fileName = "goodsimg_tmp" + Utils.GetGuidIntID() + fileExtName;
                    string filePath = basePath + fileName;
                    string filePath2 = HttpContext.Current.Server.MapPath(basePath) + fileName;
                    upPic.SaveAs(System.Web.Hosting.HostingEnvironment.MapPath(filePath));
                    int result = 0;
                    string message = "上传失败";
                    Hashtable hs = MiniMngCommon.UploadImage(appId, filePath2, "upload", ref result, ref message);
                    File.Delete(filePath2);
                    return new Result_Model(result, "文件上传成功", hs);
                }
                else
                {
                    return new Result_Model(2, "请重新选择上传文件");
                }

            }
            catch (Exception err)
            {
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
                string catalog = System.Web.HttpContext.Current.Request["catalog"];
                string account = System.Web.HttpContext.Current.Request["account"];
                HttpFileCollection filelist = System.Web.HttpContext.Current.Request.Files;
                if (filelist == null || filelist.Count <= 0) return new Result_Model(2, "请上传文件");
                List<string> strlist = new List<string>();
                for (int iFile = 0; iFile < filelist.Count; iFile++)
                {
                    //用户上传文件
                    HttpPostedFile myfile = filelist[iFile];
                    if (myfile.ContentLength <= 0)
                    {
                        strlist.Add("");
                        continue;
                    }
                    else
                    {
                        string _day = Utils.GetGuidIntID().ToString().Substring(0, 14);
                        string filepatch = catalog + "/" + _day + "." + Utils.GetFileExt(myfile.FileName);
                        string savePath = System.Web.Hosting.HostingEnvironment.MapPath(filepatch);
                        Directory.CreateDirectory(Path.GetDirectoryName(savePath));
                        myfile.SaveAs(savePath);
                        strlist.Add(filepatch);
                    }
                }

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
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["bill_type"]);
            long auid = CommonFun.ConvertToBigInt(HttpContext.Current.Request["bill_id"]);
            Hashtable hs = MiniMngCommon.GetBillData(appId, type, auid);
            return new Result_Model(1, "获取成功", hs);
        }
        /// <summary>
        /// 商品销量分析
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptStockAnalysis")]
        public Result_Model RptStockAnalysis()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.RptStockAnalysis(appId, shopId, indexPage, sizePage, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 营业日报
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptBusinessDaily")]
        public Result_Model RptBusinessDaily()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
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
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            string ftName = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int billType = CommonFun.ConvertToInt(HttpContext.Current.Request["bill_type"]);
            int state = CommonFun.ConvertToInt(HttpContext.Current.Request["bill_state"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.GetMallOrderList(appId, shopId, ftName, indexPage, sizePage, sdate,edate, billType, state , out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }

        /// <summary>
        /// 获取基础信息
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetBaseItemInfo")]
        public Result_Model GetBaseItemInfo()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            long auid = CommonFun.ConvertToBigInt(HttpContext.Current.Request["item_id"]);           
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);                
            Hashtable hs = MiniMngCommon.GetBaseItemInfo(appId, auid,type);
            return new Result_Model(1, "获取成功", hs);
        }
        /// <summary>
        /// 进销存统计表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptBuyingAnalysis")]
        public Result_Model RptBuyingAnalysis()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int totalRecord;
            Hashtable hs = MiniMngCommon.RptBuyingAnalysis(appId, shopId, indexPage, sizePage, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", hs, hs!=null?1:0, totalRecord);
        }
        /// <summary>
        /// 销售流水表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptBuyingFlow")]
        public Result_Model RptBuyingFlow()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.RptBuyingFlow(appId, shopId, indexPage, sizePage, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }

        /// <summary>
        /// 销售时间段分析
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptAnalysisTime")]
        public Result_Model RptAnalysisTime()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);          
            ArrayList lstMsg = MiniMngCommon.RptAnalysisTime(appId, shopId, sdate, edate);
            return new Result_Model(1, "获取成功", lstMsg);
        }

        /// <summary>
        /// 销售市场分析
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptMarketAnalysis")]
        public Result_Model RptMarketAnalysis()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int totalRecord;
            Hashtable lstMsg = MiniMngCommon.RptMarketAnalysis(appId, shopId, indexPage, sizePage, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }

        /// <summary>
        /// 每日营业员销售汇总表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptDawEmploy")]
        public Result_Model RptDawEmploy()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);         
            int totalRecord;
            Hashtable lstMsg = MiniMngCommon.RptDawEmploy(appId, shopId, type, indexPage, sizePage, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }



        /// <summary>
        /// 商品盘点
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("AddInventory")]
        public Result_Model AddInventory()
        {
            try
            {
                string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);

                System.IO.Stream str = HttpContext.Current.Request.InputStream;
                System.IO.StreamReader strread = new System.IO.StreamReader(str);
                string strHTML = strread.ReadToEnd();

                Hashtable hss = (Hashtable)PluSoft.Utils.JSON.Decode(strHTML);

                long iDs = CommonFun.ConvertToInt(hss["KInterID"]);
                string FRemark = CommonFun.ConvertToString(hss["FRemark"]);
                System.Collections.ArrayList oDetail = hss["detail"] as System.Collections.ArrayList;

                int result = 0;
                string message = "保存失败";
                Hashtable hs = MiniMngCommon.AddInventory(appId, iDs, FRemark, oDetail, ref result, ref message);
                return new Result_Model(result, message, hs);
            }
            catch (Exception err)
            {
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
            string ftName = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int state = CommonFun.ConvertToInt(HttpContext.Current.Request["checkflag"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.GetInventoryList(appId, ftName, indexPage, sizePage, sdate, edate,  state, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 完成盘点
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("SetInventoryAudit")]
        public Result_Model SetInventoryAudit()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int type = CommonFun.ConvertBooleanToInt(HttpContext.Current.Request["type"]);
            
           
            int result = 0;
            string message = "完成盘点失败";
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
            long auid = SystemInfo.GetSystemAppID(appId, SystemAppID.GroupID);
            Hashtable hs = MiniMngCommon.GetBaseItemInfo(appId, auid, 10);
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
            string ftName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);
            string fmanager = CommonFun.ConvertToString(HttpContext.Current.Request["FManager"]);
            string faddress = CommonFun.ConvertToString(HttpContext.Current.Request["FAddress"]);           
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetShopInfo(appId, ftName,  fmanager, faddress, ref result, ref message);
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
            

            System.IO.Stream str = HttpContext.Current.Request.InputStream;
            System.IO.StreamReader strread = new System.IO.StreamReader(str);
            string strHTML = strread.ReadToEnd();

            Hashtable hss = (Hashtable)PluSoft.Utils.JSON.Decode(strHTML);
            
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetUserInfo(hss,  appId,  ref result, ref message);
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


            System.IO.Stream str = HttpContext.Current.Request.InputStream;
            System.IO.StreamReader strread = new System.IO.StreamReader(str);
            string strHTML = strread.ReadToEnd();

            Hashtable hss = (Hashtable)PluSoft.Utils.JSON.Decode(strHTML);

            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetEmployeeInfo(hss, appId, ref result, ref message);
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
            BaseInfoModel mm = new BaseInfoModel();
            mm.FItemID = CommonFun.ConvertToBigInt(HttpContext.Current.Request["FItemID"]);
            mm.FName = CommonFun.ConvertToString(HttpContext.Current.Request["FName"]);            
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetTimeType(mm,  appId, ref result, ref message);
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


            System.IO.Stream str = HttpContext.Current.Request.InputStream;
            System.IO.StreamReader strread = new System.IO.StreamReader(str);
            string strHTML = strread.ReadToEnd();

            Hashtable hss = (Hashtable)PluSoft.Utils.JSON.Decode(strHTML);
            
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetTimeInfo(hss, appId, ref result, ref message);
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


            System.IO.Stream str = HttpContext.Current.Request.InputStream;
            System.IO.StreamReader strread = new System.IO.StreamReader(str);
            string strHTML = strread.ReadToEnd();

            Hashtable hss = (Hashtable)PluSoft.Utils.JSON.Decode(strHTML);
            
            int result = 0;
            string message = "保存失败";
            Hashtable hs = MiniMngCommon.SetCashierAuthority(hss, appId, ref result, ref message);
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
            long timeId = CommonFun.ConvertToInt(HttpContext.Current.Request["time_id"]);
            long memberid = CommonFun.ConvertToInt(HttpContext.Current.Request["member_id"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
           
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.RptTimeInventory(appId, timeId, memberid,  indexPage, sizePage, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }
        /// <summary>
        /// 获取续费列表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetRenewals")]
        public Result_Model GetRenewals()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            ArrayList lstMsg = MiniMngCommon.GetRenewals(appId);
            return new Result_Model(1, "获取成功", lstMsg);
        }

        /// <summary>
        /// 门店续费订单支付
        /// </summary>
        /// <returns></returns>
        [HttpPost, ActionName("SetRenewalsPay")]
        public Result_Model SetRenewalsPay()
        {
            string errText = "";
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);

            System.IO.Stream str = HttpContext.Current.Request.InputStream;
            System.IO.StreamReader strread = new System.IO.StreamReader(str);
            string strHTML = strread.ReadToEnd();
            Hashtable hss = (Hashtable)PluSoft.Utils.JSON.Decode(strHTML);

            string openid = CommonFun.ConvertToString(hss["openid"]);
            decimal totalFee = CommonFun.ConvertToDecimal(hss["total_fee"]);
            
            int years = CommonFun.ConvertToInt(hss["years"]);
            if(years == 0) years = 1;
            ArrayList arrRenewals = hss["detaileds"] as System.Collections.ArrayList;

            //获取中心APPID
            int CenterKeyId = SystemInfo.GetSystemAppID(appId, SystemAppID.GroupID);
            //获取门店ID
            int StoreID = SystemInfo.GetSystemAppID(appId, SystemAppID.UnitGroupID);

            int type = 0;
            string orderCode = MiniMngCommon.SaveRenewalsOrder(CenterKeyId, StoreID, totalFee, years, ref errText, type, appId);
            if (orderCode == "")return new Result_Model(2, !string.IsNullOrEmpty(errText) ? errText : "生成订单失败");


            Dictionary<string, Object> dict = new Dictionary<string, Object>();
            bool bl = SxfPayCommon.GetCreateOrderPay(CenterKeyId, openid, totalFee, orderCode, ref errText, ref dict, true);
            if (!bl) return new Result_Model(2, !string.IsNullOrEmpty(errText) ? errText : "获取失败");

            //操作成功：支付次数查询并保存返回History
            MiniMngCommon.SetRepeatQueryPay(arrRenewals, orderCode, CenterKeyId, years, type, appId);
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
            string ftName = CommonFun.ConvertToString(HttpContext.Current.Request["name"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            ArrayList lstMsg = MiniMngCommon.GetShopList(appId, ftName, indexPage, sizePage);
            return new Result_Model(1, "获取成功", lstMsg);
        }
        /// <summary>
        /// 待收款统计表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptPayAnalysis")]
        public Result_Model RptPayAnalysis()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
           
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            ArrayList lstMsg = MiniMngCommon.RptPayAnalysis(appId, shopId, sdate, edate);
            return new Result_Model(1, "获取成功", lstMsg);
        }
        /// <summary>
        /// 获取短信
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("GetSmsData")]
        public Result_Model GetSmsData()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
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

            System.IO.Stream str = HttpContext.Current.Request.InputStream;
            System.IO.StreamReader strread = new System.IO.StreamReader(str);
            string strHTML = strread.ReadToEnd();
            Hashtable hss = (Hashtable)PluSoft.Utils.JSON.Decode(strHTML);

            string openid = CommonFun.ConvertToString(hss["openid"]);
            decimal totalFee = CommonFun.ConvertToDecimal(hss["total_fee"]);
            int totalQty = CommonFun.ConvertToInt(hss["total_qty"]);
                     

            //获取中心APPID
            int CenterKeyId = SystemInfo.GetSystemAppID(appId, SystemAppID.GroupID);
            //获取门店ID
            int StoreID = SystemInfo.GetSystemAppID(appId, SystemAppID.UnitGroupID);
            if (CenterKeyId < 20 || CenterKeyId == 44) totalFee = CommonFun.ConvertToDecimal(0.01);

            int type = 2;
            string orderCode = MiniMngCommon.SaveRenewalsOrder(CenterKeyId, StoreID, totalFee, totalQty, ref errText, type, appId);
            if (orderCode == "") return new Result_Model(2, !string.IsNullOrEmpty(errText) ? errText : "生成订单失败");


            Dictionary<string, Object> dict = new Dictionary<string, Object>();
            bool bl = SxfPayCommon.GetCreateOrderPay(CenterKeyId, openid, totalFee, orderCode, ref errText, ref dict, true);
            if (!bl) return new Result_Model(2, !string.IsNullOrEmpty(errText) ? errText : "获取失败");

            //操作成功：短信充值查询并保存返回History
            MiniMngCommon.SetRepeatQueryPay(null, orderCode, CenterKeyId, totalQty, type, appId);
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
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            int type = CommonFun.ConvertToInt(HttpContext.Current.Request["type"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.RptDawEmpDetail(appId, shopId, type, indexPage, sizePage, sdate,  edate, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }

        /// <summary>
        /// 获取订单明细表
        /// </summary>
        /// <returns></returns>
        [HttpPost, HttpGet, ActionName("RptCashDetail")]
        public Result_Model RptCashDetail()
        {
            string appId = CommonFun.ConvertToString(HttpContext.Current.Request.Headers["shop_appid"]);
            int indexPage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_index"]) - 1;
            int sizePage = CommonFun.ConvertToInt(HttpContext.Current.Request["page_size"]);
            int shopId = CommonFun.ConvertToInt(HttpContext.Current.Request["shop_id"]);
            string sdate = CommonFun.ConvertToString(HttpContext.Current.Request["star_date"]);
            string edate = CommonFun.ConvertToString(HttpContext.Current.Request["end_date"]);
            string billNo = CommonFun.ConvertToString(HttpContext.Current.Request["bill_no"]);
            int totalRecord;
            ArrayList lstMsg = MiniMngCommon.RptCashDetail(appId, shopId, billNo, indexPage, sizePage, sdate, edate, out totalRecord);
            return new Result_Model(1, "获取成功", lstMsg, lstMsg != null ? 1 : 0, totalRecord);
        }
        #endregion

       
    }
}

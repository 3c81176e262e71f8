/*
 * Exposes the POS front-end actions as Web API endpoints, each a thin wrapper over one
 * CloudPosService call. Most actions create an empty model and pass it by ref, often with a bool,
 * so the service fills both. The outcome then becomes a Result_Model whose first argument is 1 for
 * success and 0 for failure, with a fixed or service-supplied message and the model or rows as
 * data. Success is read either as a true flag or as a returned id greater than zero. The four
 * report actions at the end return the Data of a ResultService result instead of a Result_Model.
 */
using System.Collections;
using System.Web;
using System.Web.Http;
using WelleNex.BLL;
using WelleNex.Model;

namespace WelleNex.API.Controllers
{
    /// <summary>
    /// 云POS前台接口（参数集 DataInfo 为 JSON 数组的 Base64 串）
    /// </summary>
    public class CloudPosController : ApiController
    {
        /// <summary>
        /// Instance field, so its lifetime is that of the controller; under Web API's default
        /// activator a new controller, and so a new service, is created for each request.
        /// </summary>
        CloudPosService service = new CloudPosService();

        /// <summary>
        /// POS用户登录
        /// </summary>
        [HttpPost, ActionName("UserLogin")]
        public Result_Model UserLogin(UserLoginRequest request)
        {
            // Only the first row decides the outcome, but on success the whole list is returned as
            // data.
            ArrayList rows = service.UserLogin(request);
            // The "as" cast yields null when the first element is not a Hashtable, which is then
            // treated the same as an empty result.
            Hashtable row = rows.Count > 0 ? rows[0] as Hashtable : null;
            // ConvertToInt maps a missing, DBNull or non-numeric retvalue to 0, so any of these
            // counts as a failed login; for example retvalue 1 succeeds while 0 or -1 returns that
            // row's msg column.
            if (row == null || CommonFun.ConvertToInt(row["retvalue"]) <= 0)
                return new Result_Model(0, row == null ? "用户名或密码错误" : CommonFun.ConvertToString(row["msg"]));
            // Status 1 only after the row check above passed.
            return new Result_Model(1, "登录成功", rows);
        }

        /// <summary>
        /// 获取主站地址（加密）
        /// </summary>
        [HttpPost, ActionName("GetMainWebUrl")]
        public Result_Model GetMainWebUrl(PrPosDataRequest request)
        {
            bool mResult = false;
            // The service reports success through the ref flag; the returned string is passed back
            // as data even when the flag stays false.
            string data = service.GetMainWebUrl(request, ref mResult);
            return new Result_Model(mResult ? 1 : 0, mResult ? "获取成功" : "获取失败", data);
        }

        /// <summary>
        /// 下载基础资料
        /// </summary>
        [HttpPost, ActionName("GetPosBaseInfo")]
        public Result_Model GetPosBaseInfo(PrPosDataRequest request)
        {
            // Filled by the service with the row and page totals used below.
            CountPosDataModel count = new CountPosDataModel();
            ArrayList rows = service.GetPosBaseInfo(request, ref count);
            // Always reports success, even with zero rows; rows and count travel together in one
            // Hashtable, and frowcount/fpagecount are also passed to Result_Model as separate
            // arguments.
            return new Result_Model(1, "获取成功", new Hashtable { ["rows"] = rows, ["count"] = count }, count.frowcount, count.fpagecount);
        }

        /// <summary>
        /// 基础资料选择列表
        /// </summary>
        [HttpPost, ActionName("GetBaseInfo")]
        public Result_Model GetBaseInfo(PrPosDataRequest request)
        {
            bool bResult = false;
            ArrayList rows = service.GetBaseInfo(request, ref bResult);
            return new Result_Model(bResult ? 1 : 0, bResult ? "获取成功" : "没有数据", rows);
        }

        /// <summary>
        /// 上传POS销售单
        /// </summary>
        [HttpPost, ActionName("SetPosBillData")]
        public Result_Model SetPosBillData(PrPosDataRequest request)
        {
            CloudPosDataModel mResult = new CloudPosDataModel();
            // On failure the service is expected to put the reason in mResult.FMessage, which
            // becomes the response message.
            bool bResult = service.SetPosBillData(request, ref mResult);
            return new Result_Model(bResult ? 1 : 0, bResult ? "保存成功" : mResult.FMessage, mResult);
        }

        /// <summary>
        /// 检查POS销售单是否已上传
        /// </summary>
        [HttpPost, HttpGet, ActionName("CheckPosBill")]
        public Result_Model CheckPosBill()
        {
            // Unlike the other actions there is no bound body: HttpRequest's indexer looks the
            // names up in the query string, form, cookies and server variables in turn. A missing
            // mCorpID converts to 0.
            string sThreadID = CommonFun.ConvertToString(HttpContext.Current.Request["sThreadID"]);
            int mCorpID = CommonFun.ConvertToInt(HttpContext.Current.Request["mCorpID"]);
            CloudPosDataModel mResult = new CloudPosDataModel();
            // A true result means the bill was found, so the success message here is that the bill
            // is already uploaded.
            bool bResult = service.CheckPosBill(sThreadID, ref mResult, mCorpID);
            return new Result_Model(bResult ? 1 : 0, bResult ? "单据已上传" : "单据不存在", mResult);
        }

        /// <summary>
        /// 获取单据号
        /// </summary>
        [HttpPost, ActionName("GetBillOrderNo")]
        public Result_Model GetBillOrderNo(PrPosDataRequest request)
        {
            BillOrderModel mBillOrder = new BillOrderModel();
            // The returned id is the success signal: any value of 0 or below maps to status 0, but
            // mBillOrder is returned either way.
            long id = service.GetBillOrderNo(request, ref mBillOrder);
            return new Result_Model(id > 0 ? 1 : 0, id > 0 ? "获取成功" : "获取失败", mBillOrder);
        }

        /// <summary>
        /// 获取当前班次
        /// </summary>
        [HttpPost, ActionName("GetPosClass")]
        public Result_Model GetPosClass(PrPosDataRequest request)
        {
            PosClassModel mPosClass = new PosClassModel();
            long id = service.GetPosClass(request, ref mPosClass);
            return new Result_Model(id > 0 ? 1 : 0, id > 0 ? "获取成功" : "没有当班班次", mPosClass);
        }

        /// <summary>
        /// 开班（FClassID 为 0）或交班
        /// </summary>
        [HttpPost, ActionName("SetPosClass")]
        public Result_Model SetPosClass(PrPosDataRequest request)
        {
            PosClassModel mPosClass = new PosClassModel();
            // Same id-greater-than-zero rule as GetPosClass; the service decides from the request
            // whether to open or hand over a shift.
            long id = service.SetPosClass(request, ref mPosClass);
            return new Result_Model(id > 0 ? 1 : 0, id > 0 ? "保存成功" : "保存失败", mPosClass);
        }

        /// <summary>
        /// 班次列表
        /// </summary>
        [HttpPost, ActionName("GetPosClassList")]
        public Result_Model GetPosClassList(PrPosDataRequest request)
        {
            bool bResult = false;
            ArrayList rows = service.GetPosClassList(request, ref bResult);
            return new Result_Model(bResult ? 1 : 0, bResult ? "获取成功" : "没有数据", rows);
        }

        /// <summary>
        /// 盘点结束
        /// </summary>
        [HttpPost, ActionName("SetStockCheckEnd")]
        public Result_Model SetStockCheckEnd(PrPosDataRequest request)
        {
            PosClassModel mPosClass = new PosClassModel();
            long id = service.SetStockCheckEnd(request, ref mPosClass);
            return new Result_Model(id > 0 ? 1 : 0, id > 0 ? "盘点完成" : "没有可完成的盘点数据", mPosClass);
        }

        /// <summary>
        /// 新建会员
        /// </summary>
        [HttpPost, ActionName("SetMemberInfo")]
        public Result_Model SetMemberInfo(PrPosDataRequest request)
        {
            bool bResult = false;
            // Default failure text that the service may replace through the ref argument before it
            // is used below.
            string msg = "保存失败";
            ArrayList rows = service.SetMemberInfo(request, ref bResult, ref msg);
            return new Result_Model(bResult ? 1 : 0, bResult ? "保存成功" : msg, rows);
        }

        /// <summary>
        /// 查询会员
        /// </summary>
        [HttpPost, ActionName("GetMemberInfo_Api")]
        public Result_Model GetMemberInfo_Api(PrPosDataRequest request)
        {
            bool bResult = false;
            ArrayList rows = service.GetMemberInfo_Api(request, ref bResult);
            return new Result_Model(bResult ? 1 : 0, bResult ? "获取成功" : "会员不存在", rows);
        }

        /// <summary>
        /// 会员储值、次卡充值
        /// </summary>
        [HttpPost, ActionName("SetMemberDeposit")]
        public Result_Model SetMemberDeposit(PrPosDataRequest request)
        {
            MemberResultModel mResult = new MemberResultModel();
            bool bResult = service.SetMemberDeposit(request, ref mResult);
            return new Result_Model(bResult ? 1 : 0, bResult ? "充值成功" : mResult.FMessage, mResult);
        }

        /// <summary>
        /// 会员储值退款
        /// </summary>
        [HttpPost, ActionName("SetMemberRefund")]
        public Result_Model SetMemberRefund(PrPosDataRequest request)
        {
            MemberResultModel mResult = new MemberResultModel();
            bool bResult = service.SetMemberRefund(request, ref mResult);
            return new Result_Model(bResult ? 1 : 0, bResult ? "退款成功" : mResult.FMessage, mResult);
        }

        /// <summary>
        /// 保存商品（图片地址为 ImagFile0）
        /// </summary>
        [HttpPost, ActionName("SetGoodsInfo")]
        public Result_Model SetGoodsInfo(GoodsModel row)
        {
            bool bResult = false;
            // Binds a GoodsModel directly instead of a PrPosDataRequest, and passes its image
            // field as a separate argument.
            ArrayList rows = service.SetGoodsInfo(row, row.ImagFile0, ref bResult);
            return new Result_Model(bResult ? 1 : 0, bResult ? "保存成功" : "保存失败", rows);
        }

        /// <summary>
        /// 保存商品类别
        /// </summary>
        [HttpPost, ActionName("SetGoodsTypeInfo")]
        public Result_Model SetGoodsTypeInfo(PrPosDataRequest request)
        {
            bool bResult = false;
            string msg = "保存失败";
            ArrayList rows = service.SetGoodsTypeInfo(request, ref bResult, ref msg);
            return new Result_Model(bResult ? 1 : 0, bResult ? "保存成功" : msg, rows);
        }

        /// <summary>
        /// 商品库条码查询
        /// </summary>
        [HttpPost, ActionName("GetSysGoodsInfo")]
        public Result_Model GetSysGoodsInfo(PrPosDataRequest request)
        {
            bool bResult = false;
            ArrayList rows = service.GetSysGoodsInfo(request, ref bResult);
            return new Result_Model(bResult ? 1 : 0, bResult ? "获取成功" : "商品库中没有此条码", rows);
        }

        /// <summary>
        /// 上传出入库、盘点、要货单
        /// </summary>
        [HttpPost, ActionName("SetBillData")]
        public Result_Model SetBillData(PrPosDataRequest request)
        {
            BillOrderModel mBillOrder = new BillOrderModel();
            long id = service.SetBillData(request, ref mBillOrder);
            return new Result_Model(id > 0 ? 1 : 0, id > 0 ? "保存成功" : "没有可保存的数据！", mBillOrder);
        }

        /// <summary>
        /// 单据审核
        /// </summary>
        [HttpPost, ActionName("SetBillCheck")]
        public Result_Model SetBillCheck(PrPosDataRequest request)
        {
            BillOrderModel mBillOrder = new BillOrderModel();
            long id = service.SetBillCheck(request, ref mBillOrder);
            return new Result_Model(id > 0 ? 1 : 0, id > 0 ? "单据审核成功!" : "单据审核失败", mBillOrder);
        }

        /// <summary>
        /// POS单据列表
        /// </summary>
        [HttpPost, ActionName("GetPosDataList")]
        public object GetPosDataList(PrPosDataRequest request)
        {
            bool bResult = false;
            ArrayList rows = service.GetPosDataList(request, ref bResult);
            // Returns the Data of the report result rather than a Result_Model, so report clients
            // get a different response shape from the other actions.
            return bResult ? ResultService.GetReportResult(rows).Data : ResultService.GetReportResultErr().Data;
        }

        /// <summary>
        /// 库存查询
        /// </summary>
        [HttpPost, ActionName("GetStockTotal")]
        public object GetStockTotal(PrPosDataRequest request)
        {
            bool bResult = false;
            ArrayList rows = service.GetStockTotal(request, ref bResult);
            return bResult ? ResultService.GetReportResult(rows).Data : ResultService.GetReportResultErr().Data;
        }

        /// <summary>
        /// 销售毛利汇总
        /// </summary>
        [HttpPost, ActionName("GetPosDataSum")]
        public object GetPosDataSum(PrPosDataRequest request)
        {
            bool bResult = false;
            int sPageIndex = 0;
            // The service fills sPageIndex by ref, but the value is not used in the response.
            ArrayList rows = service.GetPosDataSum(request, ref bResult, ref sPageIndex);
            return bResult ? ResultService.GetReportResult(rows).Data : ResultService.GetReportResultErr().Data;
        }

        /// <summary>
        /// 单据列表
        /// </summary>
        [HttpPost, ActionName("GetBillDataList")]
        public object GetBillDataList(PrPosDataRequest request)
        {
            bool bResult = false;
            int sPageIndex = 0;
            ArrayList rows = service.GetBillDataList(request, ref bResult, ref sPageIndex);
            return bResult ? ResultService.GetReportResult(rows).Data : ResultService.GetReportResultErr().Data;
        }
    }
}

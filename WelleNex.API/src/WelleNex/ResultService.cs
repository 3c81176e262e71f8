/*
 * Builds the JSON envelopes returned to API callers: a fixed failure envelope, and a success
 * envelope carrying paging totals and the rows as base64 text. Both share the fields result,
 * FRowCount, PageSize, FPageCount, FPageIndex and FResultValue, so clients read either shape the
 * same way.
 */
using PluSoft.Utils;
using System.Collections;
using System.Web.Mvc;
using WelleNex.BLL;
using WelleNex.BLL.SxfPay;

namespace WelleNex
{
    public class ResultService
    {
        /// <summary>
        /// 向客户端API调用程序返回JSON结果
        /// </summary>
        /// <returns></returns>
        public static JsonResult GetReportResultErr()
        {
            string jsonData = "";

            // In the failure shape all counts are zero and FResultValue is empty, but PageSize
            // still reports the configured report page size.
            var queryResult = new
            {
                result = "fail",
                FRowCount = 0,
                PageSize = CommonFun.mRptPageSize,
                FPageCount = 0,
                FPageIndex = 0,
                FResultValue = jsonData
            };

            JsonResult result = new JsonResult();
            result.Data = queryResult;
            // MVC refuses to write a JsonResult for a GET request unless AllowGet is set.
            result.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
            return result;
        }

        /// <summary>
        /// 向客户端API调用程序返回JSON结果
        /// </summary>
        /// <returns></returns>
        public static JsonResult GetReportResult(ArrayList mdata)
        {
            try
            {
                string jsonData = JSON.Encode(mdata);

                int FRowCount = 0;
                int FPageCount = 0;
                int FPageIndex = 0;
                string result = "success";
                // An empty list skips the counting and still reports success with zero totals.
                if (mdata.Count > 0)
                {
                    // The total is read only from the FRowCount entry of the first row; if that
                    // row is not a Hashtable, ht is null and the read throws into the catch.
                    Hashtable ht = mdata[0] as Hashtable;

                    FRowCount = CommonFun.ConvertToInt(ht["FRowCount"]);
                    // For example, 31 rows with a page size of 15 give Ceiling(2.07) = 3 pages.
                    double pageCount = System.Math.Ceiling(CommonFun.ConvertToDouble(FRowCount) / CommonFun.ConvertToDouble(CommonFun.mRptPageSize));
                    FPageCount = System.Convert.ToInt32(pageCount);
                    result = "success";
                }
                // FResultValue is SerializerHelper's output passed through
                // Common.ConvertToBase64String, so clients decode it before parsing; FPageIndex is
                // always 0 here.
                var tmpResult = SerializerHelper.SerializeToString(mdata);
                var base64Result = Common.ConvertToBase64String(tmpResult);
                var queryResult = new
                {
                    result = result,
                    FRowCount = FRowCount,
                    PageSize = CommonFun.mRptPageSize,
                    FPageCount = FPageCount,
                    FPageIndex = FPageIndex,
                    FResultValue = base64Result
                };

                JsonResult jsonResult = new JsonResult();
                jsonResult.Data = queryResult;
                jsonResult.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
                return jsonResult;
            }
            catch (System.Exception ex)
            {
                // Any exception, including one from a null list, yields null Data instead of the
                // failure envelope.
                JsonResult result = new JsonResult();
                result.Data = null;
                result.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
                return result;
            }
        }
    }
}

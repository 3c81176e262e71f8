/*
 * Exposes five read endpoints that take the caller's "Token" header and pass it to
 * VisualizationService. Each endpoint sends the returned rows through SetResultList, which takes
 * the total row count from the first row's FRowCount column. The two paged endpoints convert the
 * client's 1-based page number to the 0-based index the service receives.
 */
using System.Collections;
using System.Web.Http;
using WelleNex.BLL;
using WelleNex.Model;

namespace WelleNex.API.Controllers
{
    public class VisualizationController : ApiController
    {
        [HttpPost, HttpGet, ActionName("GetDataByRequire")]
        public Result_Model GetDataByRequire()
        {
            string m_token = System.Web.HttpContext.Current.Request.Headers["Token"].ConvertToString();
            // The client sends 1-based pages, so pageIndex=1 is passed to the service as 0.
            int m_pageIndex = System.Web.HttpContext.Current.Request["pageIndex"].ConvertToInt() - 1;
            int m_pageSize = System.Web.HttpContext.Current.Request["pageSize"].ConvertToInt();
            int m_rowCount = 0;
            // m_rowCount is filled through ref and sent as the total in Result_Model.
            ArrayList m_json = SetResultList(VisualizationService.GetDataByRequire(m_token, m_pageIndex, m_pageSize), ref m_rowCount);
            return new Result_Model(1, "获取成功", m_json, m_rowCount);
        }

        [HttpPost, HttpGet, ActionName("GetDataByStock")]
        public Result_Model GetDataByStock()
        {
            string m_token = System.Web.HttpContext.Current.Request.Headers["Token"].ConvertToString();
            int m_pageIndex = System.Web.HttpContext.Current.Request["pageIndex"].ConvertToInt() - 1;
            int m_pageSize = System.Web.HttpContext.Current.Request["pageSize"].ConvertToInt();
            int m_rowCount = 0;
            ArrayList m_json = SetResultList(VisualizationService.GetDataByStock(m_token, m_pageIndex, m_pageSize), ref m_rowCount);
            return new Result_Model(1, "获取成功", m_json, m_rowCount);
        }

        [HttpPost, HttpGet, ActionName("GetDataByMonth")]
        public Result_Model GetDataByMonth()
        {
            string m_token = System.Web.HttpContext.Current.Request.Headers["Token"].ConvertToString();
            int m_rowCount = 0;
            // This endpoint is unpaged, yet its count still comes from FRowCount in the first row.
            ArrayList m_json = SetResultList(VisualizationService.GetDataByMonth(m_token), ref m_rowCount);
            return new Result_Model(1, "获取成功", m_json, m_rowCount);
        }

        [HttpPost, HttpGet, ActionName("GetStockAnalysis")]
        public Result_Model GetStockAnalysis()
        {
            string m_token = System.Web.HttpContext.Current.Request.Headers["Token"].ConvertToString();
            int m_rowCount = 0;
            ArrayList m_json = SetResultList(VisualizationService.GetStockAnalysis(m_token), ref m_rowCount);
            return new Result_Model(1, "获取成功", m_json, m_rowCount);
        }

        [HttpPost, HttpGet, ActionName("GetMapByStock")]
        public Result_Model GetMapByStock()
        {
            string m_token = System.Web.HttpContext.Current.Request.Headers["Token"].ConvertToString();
            int m_rowCount = 0;
            ArrayList m_json = SetResultList(VisualizationService.GetMapByStock(m_token), ref m_rowCount);
            return new Result_Model(1, "获取成功", m_json, m_rowCount);
        }

        /// <summary>
        /// Only the first row's FRowCount is read. An empty list leaves count at the caller's 0.
        /// The rows are returned unchanged, so each one still carries its FRowCount column.
        /// </summary>
        public ArrayList SetResultList(ArrayList json, ref int count)
        {
            if (json.Count > 0)
            {
                Hashtable ht = json[0] as Hashtable;
                count = ht["FRowCount"].ConvertToInt();
            }
            return json;
        }
    }
}

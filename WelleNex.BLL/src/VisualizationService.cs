/*
 * Serves dashboard statistics by running one stored procedure per report against the tenant's
 * database and handing back the rows as an ArrayList. Each public method follows the same path: it
 * resolves the corp ID and the cluster connection string from the app ID through SystemInfo,
 * builds typed parameters with SqlParameterList, and passes the exec text and parameters to
 * DBHelper.Select. Two reports page their results by page size and page index, while the other
 * three take only the corp ID. No state is kept between calls, and any exception inside the query
 * block makes the method return null instead of throwing.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;

namespace WelleNex.BLL
{
    public class VisualizationService
    {
        /// <summary>
        /// 商品销售统计
        /// </summary>
        /// <param name="mSystemAppID"></param>
        /// <param name="ipageIndex"></param>
        /// <param name="ipageSize"></param>
        /// <returns></returns>
        public static ArrayList GetDataByRequire(string mSystemAppID, int ipageIndex, int ipageSize)
        {
            // These lookups sit outside the try block, so a failure while resolving the app ID or
            // the connection string reaches the caller as an exception rather than as null.
            int mUserID = SystemInfo.GetSystemAppID(mSystemAppID, SystemAppID.UserID);
            int mCorpID = SystemInfo.GetSystemAppID(mSystemAppID, SystemAppID.CorpID);
            string connMaster = SystemInfo.GetClusterConn(mSystemAppID);

            try
            {
                // Page size is the first argument and page index the second in this exec text,
                // while the method takes them as index then size. Swapping them at either end
                // silently returns a different page instead of raising an error.
                string sql = "exec pr_Vis_GetDataByRequire @mPageSize,@mPageIndex,@mCorpID";
                SqlParameterList sp = new SqlParameterList();
                sp.Add("@mCorpID", System.Data.SqlDbType.Int, mCorpID);
                sp.Add("@mPageSize", System.Data.SqlDbType.Int, 4, ipageSize);
                sp.Add("@mPageIndex", System.Data.SqlDbType.Int, 4, ipageIndex);
                var alParas = sp.Get_List();

                // DBHelper.Select returns the rows as an ArrayList, and an empty result is passed
                // on as it comes back, which keeps it distinct from the null produced by the catch
                // below.
                ArrayList alsql = DBHelper.Select(sql, alParas, connMaster);

                return alsql;
            }
            catch (Exception e)
            {
                // Any exception from building the parameters or running the query ends here and is
                // discarded, so callers must treat null as a failure with no detail available.
                return null;
            }
        }

        /// <summary>
        /// 总库存在录和总销售金额
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="ipageIndex"></param>
        /// <param name="ipageSize"></param>
        /// <returns></returns>
        public static ArrayList GetDataByStock(string shop_appid, int ipageIndex, int ipageSize)
        {
            int mUserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.UserID);
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string connMaster = SystemInfo.GetClusterConn(shop_appid);

            try
            {
                // This uses the same paging contract as the sales statistics query: size comes
                // first and index second in the exec text.
                string sql = "exec pr_Vis_GetDataByStock @mPageSize,@mPageIndex,@mCorpID";
                SqlParameterList sp = new SqlParameterList();
                sp.Add("@mCorpID", System.Data.SqlDbType.Int, mCorpID);
                sp.Add("@mPageSize", System.Data.SqlDbType.Int, 4, ipageSize);
                sp.Add("@mPageIndex", System.Data.SqlDbType.Int, 4, ipageIndex);
                var alParas = sp.Get_List();

                ArrayList alsql = DBHelper.Select(sql, alParas, connMaster);

                return alsql;
            }
            catch (Exception e)
            {
                return null;
            }
        }


        /// <summary>
        /// 月交易统计
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <returns></returns>
        public static ArrayList GetDataByMonth(string shop_appid)
        {
            int mUserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.UserID);
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string connMaster = SystemInfo.GetClusterConn(shop_appid);

            try
            {
                // Monthly figures are not paged, so the whole result set for the corp is returned
                // in one call.
                string sql = "exec pr_Vis_GetDataByMonth @mCorpID";
                SqlParameterList sp = new SqlParameterList();
                sp.Add("@mCorpID", System.Data.SqlDbType.Int, mCorpID);
                var alParas = sp.Get_List();

                ArrayList alsql = DBHelper.Select(sql, alParas, connMaster);

                return alsql;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// 库存分析表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <returns></returns>
        public static ArrayList GetStockAnalysis(string shop_appid)
        {
            int mUserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.UserID);
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string connMaster = SystemInfo.GetClusterConn(shop_appid);

            try
            {
                // Like the monthly report, this takes only the corp ID and returns every row the
                // procedure yields.
                string sql = "exec pr_Vis_GetStockAnalysis @mCorpID";
                SqlParameterList sp = new SqlParameterList();
                sp.Add("@mCorpID", System.Data.SqlDbType.Int, mCorpID);
                var alParas = sp.Get_List();

                ArrayList alsql = DBHelper.Select(sql, alParas, connMaster);

                return alsql;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// 地图市场分析
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <returns></returns>
        public static ArrayList GetMapByStock(string shop_appid)
        {
            // Unlike the other reports, this one resolves only the corp ID and the connection
            // string, and not the user ID.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string connMaster = SystemInfo.GetClusterConn(shop_appid);

            try
            {
                string sql = "exec pr_Vis_GetMapByStock @mCorpID";
                SqlParameterList sp = new SqlParameterList();
                sp.Add("@mCorpID", System.Data.SqlDbType.Int, mCorpID);
                var alParas = sp.Get_List();

                ArrayList alsql = DBHelper.Select(sql, alParas, connMaster);

                return alsql;
            }
            catch (Exception e)
            {
                // As in the other reports, an exception here is swallowed and null stands for
                // failure.
                return null;
            }
        }

    }
}

/*
 * Reads and writes mall data for a shop identified by an encrypted shop app ID. Most public
 * methods first resolve corp, top corp, member or stock IDs and a connection string from that
 * token through SystemInfo. They then run SQL or stored procedures through DBHelper and return
 * rows as ArrayLists of Hashtables. The class, detail and order readers reshape flat rows into
 * nested lists. Cart changes go straight to t_UserShopping, while AddOrderPay posts a JSON bill to
 * the cluster host over HTTP instead of writing it here.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Data.SqlClient;

using PluSoft.Utils;
using WelleNex.Model;

namespace WelleNex.BLL
{
    /// <summary>
    /// 商城通用业务
    /// </summary>
    public class BusinessCommon
    {
        #region 获取商品分类
        //获取商品分类
        public static DataTable GetGoodClassData(int mCorpID, int mPtCorpID, string connstr)
        {
            // Rows come from the shop's own corp, plus the parent corp's when mPtCorpID is above
            // 0. For example, mCorpID 12 with mPtCorpID 3 returns classes of both, while mPtCorpID
            // 0 returns only those of 12. Only rows with FDeleted above 0 are kept.
            string sTempSQL = "SELECT FItemID, FName, FIcon, FParentID FROM  dbo.t_GoodsClass where (FCorpID = @mCorpID or (FCorpID = @mParentID and @mParentID > 0)) and FDeleted  > 0";

            SqlParameterList Sqlpar = new SqlParameterList();
            Sqlpar.Add("@mParentID", SqlDbType.Int, mPtCorpID);
            Sqlpar.Add("@mCorpID", SqlDbType.BigInt, mCorpID);

            DataTable dt = DBHelper.GetDataTable(sTempSQL, Sqlpar.Get_List(), connstr);
            return dt;
        }

        /// <summary>
        /// 获取商品分类
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <returns></returns>
        public static ArrayList GetGoodClassList(string shop_appid)
        {
            // Builds a two-level tree in memory from one query. Rows with FParentID 0 become
            // roots, and rows whose FParentID equals a root's FItemID become that root's
            // "children" list. Rows below a child are not attached anywhere.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            int mPtCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.TopCorpID);
            string strconn = SystemInfo.GetClusterConn(shop_appid);

            DataTable dataTable= GetGoodClassData(mCorpID, mPtCorpID, SystemInfo.GetClusterConn(shop_appid));
            string sqlfilter = "FParentID = 0";

            DataRow[] FParentDr = dataTable.Select(sqlfilter);//找出FParentDr = 0下的所有子记录
            // CopyToDataTable throws on an empty row set, so having no top-level class (including
            // an empty table) returns null rather than an empty list.
            if (FParentDr.Length == 0) return null;

            DataTable FParent = FParentDr.CopyToDataTable();
            ArrayList Tree = DBHelper.DataTable2ArrayList(FParent);

            ArrayList dataTableList = new ArrayList();
            foreach (Hashtable FParentRow in Tree)
            {
                // The parent ID goes into the DataTable filter expression as a number; for
                // example, FItemID 5 gives "FParentID = 5".
                sqlfilter = string.Format("FParentID = {0}", CommonFun.ConvertToBigInt(FParentRow["FItemID"]));
                DataRow[] dr = dataTable.Select(sqlfilter);
                ArrayList Child = new ArrayList();
                // Same empty-set guard as above. A root with no children gets an empty list, so
                // the "children" key is always present.
                if (dr.Length > 0)
                {
                    DataTable dtChild = dr.CopyToDataTable();
                    Child = DBHelper.DataTable2ArrayList(dtChild);
                }
                // Writes into the Hashtables taken from Tree, so the returned roots are those same
                // objects with the extra "children" entry.
                FParentRow["children"] = Child;
                dataTableList.Add(FParentRow);
            }
            return dataTableList;
        }
        #endregion 商品分类

        #region 商品列表  --获取商品列表
        /// <summary>
        /// 获取商品列表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="name">商品名称</param>
        /// <param name="class_id">分类ID</param>
        /// <param name="page_index">当前页</param>
        /// <param name="page_size">每页记录数量</param>
        /// <param name="page_count">总页数（out）</param>
        /// <returns></returns>
        public static ArrayList GetGoodsList(string shop_appid, string name, long class_id, int page_index, int page_size, out int page_count)
        {
            // page_count stays 0 when the procedure returns no rows.
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            long FTopCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.TopCorpID);
            long FMemberID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.UserID);
            string strconn = SystemInfo.GetClusterConn(shop_appid);

            // Paging and the name filter are handled inside pr_wap_dh_GetGoodsList. The trailing
            // literal 0 is passed as its last argument.
            string strsql = "EXEC pr_wap_dh_GetGoodsList @mPageSize,@mPageIndex,@mCorpID,@mTopCorpID,@mUserID,@mClassID,@mNumber,0";

            SqlParameterList Sqlpar = new SqlParameterList();
            Sqlpar.Add("@mPageSize", SqlDbType.Int, page_size);
            Sqlpar.Add("@mPageIndex", SqlDbType.Int, page_index);
            Sqlpar.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            Sqlpar.Add("@mTopCorpID", SqlDbType.BigInt, FTopCorpID);
            Sqlpar.Add("@mUserID", SqlDbType.BigInt, FMemberID);
            Sqlpar.Add("@mClassID", SqlDbType.BigInt, class_id);
            Sqlpar.Add("@mNumber", SqlDbType.VarChar, name);
            var lst = DBHelper.Select(strsql, Sqlpar.Get_List(), strconn);

            if (lst != null && lst.Count > 0)
            {
                Hashtable row = lst[0] as Hashtable;
                // The total row count is read from FRowCount on the first returned row, so the
                // procedure must carry the overall count on its page rows. Utils.GetPageCount
                // turns that count and page_size into page_count.
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return lst;
        }
        #endregion 商品列表  --获取商品列表

        #region 购物车 
        /// <summary>
        /// 获取购物车商品
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <returns></returns>
        public static ArrayList GetShoppingCart(string shop_appid)
        {
            long MemberID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.UserID);
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string strconn = SystemInfo.GetClusterConn(shop_appid);

            // Only cart lines with a positive quantity are returned. The inner join to
            // t_GoodsDetail drops goods that have no detail row. The price is the goods' current
            // FSelPrice, exposed as FPrice.
            string strsql = @"SELECT b.FItemID, b.FName, b.FCode, b.FSpec, b.FUnitName, b.FSelPrice AS FPrice, 
                                a.FQty, c.FGoodImg FROM dbo.t_UserShopping AS a INNER JOIN dbo.t_Goods AS b ON a.FGoodsID = b.FItemID 
                                INNER JOIN dbo.t_GoodsDetail AS c ON b.FItemID = c.FItemID 
                                where a.FUserID = @mUserID and a.FQty > 0";

            SqlParameterList Sqlpar = new SqlParameterList();
            Sqlpar.Add("@mUserID", SqlDbType.BigInt,MemberID);
            var lst = DBHelper.Select(strsql, Sqlpar.Get_List(), strconn);
            return lst;
        }
        #endregion 购物车 

        #region 商品详情  --获取商品详情
        /// <summary>
        /// 获取商品详情
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="goods_id"></param>
        /// <returns></returns>
        public static Hashtable GetGoodsDetail(string shop_appid, long goods_id)
        {
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            long MemberID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.UserID);
            string strconn = SystemInfo.GetClusterConn(shop_appid);

            string strsql = "EXEC pr_wap_dh_GetGoodsDetail @mCorpID,@mUserID,@mGoodsID";
            SqlParameterList Sqlpar = new SqlParameterList();
            Sqlpar.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            Sqlpar.Add("@mUserID", SqlDbType.BigInt, MemberID);
            Sqlpar.Add("@mGoodsID", SqlDbType.BigInt, goods_id);
            var lst = DBHelper.Select(strsql, Sqlpar.Get_List(), strconn);
            // An empty Hashtable, not null, is returned when the procedure yields no row for the
            // goods ID.
            Hashtable FProImageRow = new Hashtable();
            if (lst != null && lst.Count > 0)
            {
                FProImageRow = lst[0] as Hashtable;
                string sProImage = CommonFun.ConvertToString(FProImageRow["FProImage"]);
                ArrayList FProImage = new ArrayList();
                if (!string.IsNullOrWhiteSpace(sProImage))
                {
                    // FProImage holds image names joined by '$'. A doubled "$$" is collapsed first
                    // and blank pieces are skipped. For example, "a.jpg$$b.jpg$" becomes
                    // "a.jpg$b.jpg$", splits into "a.jpg", "b.jpg" and "", and yields two entries.
                    string[] Fimgs = sProImage.Replace("$$", "$").Split('$');
                    foreach (string Fimg in Fimgs)
                    {
                        if (!string.IsNullOrWhiteSpace(Fimg))
                        {
                            Hashtable img = new Hashtable();
                            img["FGoodImg"] = Fimg;
                            FProImage.Add(img);
                        }
                    }
                }
                // The string column is replaced by a list of Hashtables, each holding one FGoodImg
                // key.
                FProImageRow["FProImage"] = FProImage;
            }
            return FProImageRow;
        }
        #endregion 商品详情  --获取商品详情

        #region 保存购物车 
        /// <summary>
        /// 保存购物车商品数量
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="goods_id">商品ID</param>
        /// <param name="qty">数量</param>
        /// <returns></returns>
        public bool SetShoppingCart(string shop_appid, long goods_id, decimal qty)
        {
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            long MemberID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.UserID);
            string strconn = SystemInfo.GetClusterConn(shop_appid);

            // One batch updates the line if the user already has this goods ID, otherwise inserts
            // it, then deletes it when the stored quantity is 0 or less. So passing qty 0 or below
            // removes the goods from the cart instead of leaving an empty line.
            string sTempSQL = @"if exists(Select FUserID From t_UserShopping where FUserID = @mUserID and FGoodsID = @mGoodsID)
                begin
	                Update t_UserShopping set FQty = @mQty 
                    where FUserID = @mUserID and FGoodsID = @mGoodsID
                end else begin
	                Insert into t_UserShopping(FUserID,FGoodsID,FQty)values(@mUserID,@mGoodsID,@mQty)
                end Delete t_UserShopping where FUserID = @mUserID and FGoodsID = @mGoodsID and FQty <= 0";

            SqlParameterList hash = new SqlParameterList();
            hash.Add("@mGoodsID", SqlDbType.BigInt, goods_id);
            hash.Add("@mUserID", SqlDbType.BigInt, MemberID);
            hash.Add("@mQty", SqlDbType.Decimal, qty);

            string bl = DBHelper.ExeSQL(sTempSQL, hash.Get_List(), strconn);
            return true;
        }
        //删除购物车商品
        public int DelShoppingCart(string shop_appid, ArrayList detailed, ref string msg)
        {
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            long MemberID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.UserID);
            string strconn = SystemInfo.GetClusterConn(shop_appid);

            // Each entry in detailed deletes one cart line. All deletions share one transaction,
            // so either every line is removed or none is.
            string sTempSQL = @"Delete t_UserShopping where FUserID = @mUserID and FGoodsID = @FGoodsID";
            SqlConnection conn = new SqlConnection(strconn);
            conn.Open();
            SqlTransaction myTrans = conn.BeginTransaction();
            try
            {
                foreach (Hashtable htDetailn in detailed)
                {
                    // The member ID from the token is written into each entry, overwriting any
                    // caller value, so the caller's Hashtables are changed. Each entry is then
                    // bound to the statement through DBHelper.SetArgs and must supply the goods
                    // ID.
                    htDetailn["mUserID"] = MemberID;

                    SqlCommand mycmd = new SqlCommand(sTempSQL, conn);
                    mycmd.Connection = conn;
                    mycmd.Transaction = myTrans;
                    mycmd.Parameters.Clear();
                    if (htDetailn != null)
                        DBHelper.SetArgs(sTempSQL, htDetailn, mycmd);
                    mycmd.ExecuteNonQuery();
                }

                myTrans.Commit();
                msg = "删除成功";
            }
            catch (SqlException e)
            {
                // Only a SqlException rolls back and returns 0, with line breaks stripped from the
                // message. Other exceptions pass to the caller after the finally block closes the
                // connection.
                myTrans.Rollback();
                msg = e.Message.Replace("\r\n", "");
                return 0;
            }
            finally
            {
                conn.Close();
                conn = null;
            }
            // A return of 1 means the transaction committed. An empty list also commits and
            // returns 1.
            return 1;
        }
        #endregion 保存购物车 

        #region 库房

        /// <summary>
        /// 取公司上级对应库房  如无上级，返回自己库房
        /// </summary>
        /// <param name="mCorpID"></param>
        /// <param name="sStockID"></param>
        /// <returns></returns>
        public static long GetParentStockID(int mCorpID, long sStockID)
        {
            // Looks up the corp's own FStockID. A result that converts to 0 falls back to
            // sStockID.
            string strconn = SystemInfo.GetClusterConn(mCorpID);

            //查询送往库房
            string strsql = string.Format("select FStockID FROM t_Corpration where FItemID = {0}", mCorpID);
            long pStockID = CommonFun.ConvertToBigInt(DBHelper.GetValue(strsql, strconn));

            if (pStockID == 0) pStockID = sStockID;
            return pStockID;
        }
        #endregion

        #region 下单 

        /// <summary>
        /// Builds a goods-request bill and submits it to the cluster host over HTTP. mResult is set
        /// to 1 only when the reply's id is above 0. On any other reply, mResult keeps the caller's
        /// value, msg holds the reply's Status and null is returned.
        /// </summary>
        public static Hashtable AddOrderPay(string shop_appid, decimal mAmount, int mPayType, string remark, ArrayList detailed, ref int mResult, ref string msg)
        {
            // A null list returns null before msg or mResult are touched.
            if (detailed == null) return null;
            long mStockID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.StockID); // 库房ID   
            int mPtCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.TopCorpID); // 平台公司

            Hashtable htMaster = new System.Collections.Hashtable();
            htMaster["KInterID"] = 0;
            htMaster["FBillNo"] = "";
            htMaster["FSystemAppID"] = shop_appid;
            htMaster["FRStockID"] = mStockID;
            // The source stock is the top corp's FStockID, or the shop's own stock when that
            // lookup yields 0.
            htMaster["FStockID"] = GetParentStockID(mPtCorpID, mStockID);
            htMaster["FDataType"] = 10;   //10: 网上约货 
            htMaster["FPlatformID"] = 1;  //0平台，1微商城
            // The bill date is the server's local date.
            htMaster["FDate"] = DateTime.Now.ToString("yyyy-MM-dd");
            htMaster["FRemark"] = remark;

            ArrayList goods_list = new ArrayList();
            {
                foreach (Hashtable htDetailn in detailed)
                {
                    decimal mFQty = CommonFun.ConvertToDecimal(htDetailn["FQty"]);
                    decimal mFPrice = CommonFun.ConvertToDecimal(htDetailn["FPrice"]);
                    // The line amount is quantity times price, taken from the caller's entry; for
                    // example, FQty 3 and FPrice 2.50 give 7.50. Prices are not re-read from
                    // t_Goods here.
                    decimal mFAmount = mFQty * mFPrice;

                    Hashtable oneDetail = new Hashtable();
                    // mFInterID and mFRowNo are sent as 0 on every line.
                    oneDetail["mFInterID"] = 0;
                    oneDetail["mFRowNo"] = 0;
                    oneDetail["mFItemID"] = CommonFun.ConvertToInt(htDetailn["FItemID"]);
                    oneDetail["mFQty"] = CommonFun.ConvertToDecimal(htDetailn["FQty"]);
                    oneDetail["mFPrice"] = CommonFun.ConvertToDecimal(htDetailn["FPrice"]);
                    oneDetail["mFAmount"] = mFQty * mFPrice;
                    oneDetail["mFRemark"] = "";
                    goods_list.Add(oneDetail);
                }
            }
            htMaster["goods_list"]= goods_list;

            try
            {
                var url = SystemInfo.GetClusterHostUrl(shop_appid);
                string urlstr = url + @"/Delivery/SaveBillData_RGoods";
                string postdata = "mdatajson={0}";
                // The master Hashtable, with its goods_list, is JSON-encoded, passed through
                // CommonFun.GetValidJson, and sent as the form field mdatajson.
                var data_json= CommonFun.GetValidJson(PluSoft.Utils.JSON.Encode(htMaster));
                postdata = string.Format(postdata,data_json, shop_appid);
                string json_result = MniMngService.HttpPostData(urlstr, postdata);
                // The reply is cast straight to Hashtable. A reply that is not a JSON object
                // throws and lands in the catch below.
                Hashtable ret = (Hashtable)PluSoft.Utils.JSON.Decode(json_result);
                msg = CommonFun.ConvertToString(ret["Status"]);
                if (CommonFun.ConvertToInt(ret["id"]) > 0)
                {
                    mResult = 1; //正常下单
                    return ret;
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as an HTTP or decode failure, returns null with msg holding
                // the exception message.
                msg = ex.Message;
                return null;
            }
            return null;
        }
        #endregion 下单 

        #region 订单列表

        /// <summary>
        /// 获取订单商品列表
        /// </summary>
        /// <param name="sBillID">订单ID</param>
        /// <returns></returns>
        public static ArrayList GetOrderDetail(long sBillID, string connstr)
        {
            // Reads detail lines with NOLOCK, so rows from uncommitted transactions can appear.
            // The inner joins drop lines whose goods lack a t_Goods or t_GoodsDetail row.
            string sql = @"SELECT g.FItemID, g.FName, g.FCode, g.FSpec, g.FUnitName, 
                            a.mFQty, a.mFPrice, a.mFAmount, d.FGoodImg
                            FROM dbo.y_Pra_Detail AS a with(NOLOCK) INNER JOIN
	                            dbo.t_Goods AS g with(NOLOCK) ON a.mFGoodID = g.FItemID INNER JOIN
	                            dbo.t_GoodsDetail AS d with(NOLOCK) ON g.FItemID = d.FItemID
                            where a.mFInterID = @mBillID";
            SqlParameterList Sqlpar = new SqlParameterList();
            Sqlpar.Add("@mBillID", SqlDbType.Int,sBillID);
            return DBHelper.Select(sql, Sqlpar.Get_List(), connstr);
        }
        /// <summary>
        /// 获取订单列表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="name">订单号</param>
        /// <param name="page_index">当前页</param>
        /// <param name="page_size">每页显示数量</param>
        /// <param name="star_date">开始日期</param>
        /// <param name="end_date">结束日期</param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList GetOrderList(string shop_appid, string name, int page_index, int page_size,
            string star_date, string end_date, int state_type, out int page_count)
        {
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            long mStockID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.StockID); // 库房ID
            string strconn = SystemInfo.GetClusterConn(shop_appid);

            // Filtering by bill number, date range, state and stock happens in
            // pr_Rpt_GetBllList_Require. The object ID and check flag are fixed at 0.
            string strsql = "EXEC pr_Rpt_GetBllList_Require @mPageSize,@mPageIndex,@mDate1,@mDate2,@mCorpID,@mCheckFlag,@mStockID,@mObjectID,@mBillNo,@mDataType";

            SqlParameterList Sqlpar = new SqlParameterList();
            Sqlpar.Add("@mPageSize", SqlDbType.Int, page_size);
            Sqlpar.Add("@mPageIndex", SqlDbType.Int, page_index);
            // Both dates pass through CommonFun.ConvertToDate and are bound as VarChar.
            Sqlpar.Add("@mDate1", SqlDbType.VarChar, CommonFun.ConvertToDate(star_date));
            Sqlpar.Add("@mDate2", SqlDbType.VarChar, CommonFun.ConvertToDate(end_date));
            Sqlpar.Add("@mObjectID", SqlDbType.Int, 0);
            Sqlpar.Add("@mCheckFlag", SqlDbType.Int, 0);
            Sqlpar.Add("@mDataType", SqlDbType.Int, state_type);
            Sqlpar.Add("@mStockID", SqlDbType.Int, mStockID);
            Sqlpar.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            Sqlpar.Add("@mBillNo", SqlDbType.VarChar, name);

            ArrayList lst = DBHelper.Select(strsql, Sqlpar.Get_List(), strconn);
            if (lst != null && lst.Count > 0)
            {
                ArrayList listAll = new ArrayList();
                foreach (Hashtable htitem in lst)
                {
                    // Runs one detail query per order row on the same connection string, so a page
                    // of N orders costs N+1 queries. KInterID links an order to its y_Pra_Detail
                    // lines through mFInterID.
                    ArrayList list = GetOrderDetail(CommonFun.ConvertToBigInt(htitem["KInterID"]), strconn);
                    // The detail list is attached to the row object itself, so the returned lst
                    // carries it.
                    htitem["detail"] = list;
                    listAll.Add(htitem);

                }
                Hashtable row = lst[0] as Hashtable;
                // The page count comes from FRowCount on the first row, as in GetGoodsList.
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return lst;
        }

        #endregion
    }
}

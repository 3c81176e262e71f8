/*
 * Serves the store-management mini-program backend in three ways: chat-code login,
 * stored-procedure reads against each corp's cluster database, and saves or deletes posted as
 * forms to the cluster host's web endpoints. Login searches the master database and then each
 * split master host for the encrypted credentials, resolves the chat code, and packs the session
 * into a shop_appid token. Nearly every later method starts from that token, and SystemInfo
 * derives the corp, stock, user, host URL and cluster connection from it. Paged reads take
 * FRowCount from the first returned row to compute page_count. Payment runs in order:
 * SaveRenewalsOrder writes an unpaid y_iPay row, SetRepeatQueryPay polls on a separate thread, and
 * a successful query hands off to PaySMS or SetSoftwareService, where ExistsNoPayItem allows a
 * single settlement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using WelleNex.Model;

namespace WelleNex.BLL
{
    /// <summary>
    /// Holds static methods and one static field only, so nothing is kept between calls except
    /// AlmeBexUrl. All per-user context comes in through arguments, mostly the shop_appid token.
    /// Read methods return ArrayList or Hashtable rows whose keys are the database column names.
    /// Save methods report through ref mResult and msg, and return the decoded server reply or
    /// null.
    /// </summary>
    public class MiniMngCommon
    {
        /// <summary>
        /// 根据微信APPID获取SECRET
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static string GetAppSecret(string appid)
        {
            // Secrets are looked up on the master database by chat app id. An unknown app id gives
            // an empty string, and GetUserInfo rejects that.
            string sqlstr = "select FAppSecret from t_MiniSetting where FAppID=@FAppID";
            // The app id is bound as a varchar parameter, so any text in it is only compared with
            // FAppID and never becomes part of the SQL.
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@FAppID", SqlDbType.VarChar, appid);
            // DBHelper.ConnMaster is used here because the mini-program settings live on the
            // master database, not on a corp cluster. The login flow calls this before any cluster
            // is known.
            DataTable dt = DBHelper.GetDataTable(sqlstr, pList.Get_List(), DBHelper.ConnMaster);
            if (dt.Rows.Count > 0)
            {
                DataRow row = dt.Rows[0];
                // If several settings rows share one app id, only the first row returned is used.
                // No order is given, so which row that is depends on the database.
                return CommonFun.ConvertToString(row["FAppSecret"]);
            }
            return "";
        }

        /// <summary>
        /// 根据code获取用户编码和密码
        /// </summary>
        /// <param name="code"></param>
        /// <param name="usercode"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public static bool GetUserInfo(string appid, string code, ref string usercode, ref string password,ref string openId,ref string message,string connstr)
        {
            // Exceptions from the secret lookup, the chat-platform call or the binding query all
            // end in the catch below. Its text goes into message and the result is false. The ref
            // outputs can be partly set by then, for example openId after the exchange has
            // succeeded.
            try
            {
                // Without a secret the code cannot be exchanged, so the method stops here and
                // makes no network call.
                string secret = GetAppSecret(appid);
                if (string.IsNullOrEmpty(secret))
                {
                    message = "secret不能为空";
                    return false;
                }
                // The one-time login code is exchanged with the chat platform using the app id and
                // its secret. The returned JSON object is read by key through
                // CommonFun.GetJObjectValue.
                Newtonsoft.Json.Linq.JObject user = WxService.GetOpenIdByCode(code,appid,secret);
                // unionid is read only for the emptiness check below. Nothing else in this method
                // uses it.
                string unionId = CommonFun.GetJObjectValue(user, "unionid");
                openId = CommonFun.GetJObjectValue(user, "openid");
                // Login proceeds when either id is returned. The binding lookup below, however,
                // uses only the openid.
                if (string.IsNullOrEmpty(unionId) && string.IsNullOrEmpty(openId))
                {
                    message = "code解析失败";
                    return false;
                }
                // With a user code supplied, the code only has to resolve to an openid or unionid.
                // The caller's credentials are kept and no lookup is made.
                if (!string.IsNullOrEmpty(usercode)) return true;
                // The binding table links an openid to a t_User row. The user's number and stored
                // password are taken from that linked row, so a bound account can log in without
                // typing credentials.
                string sqlstr = @"SELECT b.FNumber, b.FPassword FROM dbo.t_UserWeixin AS a INNER JOIN
                      dbo.t_User AS b ON a.FUserID = b.FItemID where a.FOpenID=@FOpenID";
                SqlParameterList pList = new SqlParameterList();
                pList.Add("@FOpenID", SqlDbType.VarChar, openId);
                // connstr is the cluster connection OnUserLogin built from the routing result. The
                // binding lookup therefore runs on the database that routing picked for the typed
                // user code, or on the master host when nothing was typed.
                DataTable dt = DBHelper.GetDataTable(sqlstr, pList.Get_List(), connstr);
                if (dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];
                    // usercode and password are replaced only when a binding row is found.
                    // FPassword comes back in its stored form, which is the same encrypted form
                    // OnUserLogin passes on to pr_min_UserLogin.
                    usercode = CommonFun.ConvertToString(row["FNumber"]);
                    password = CommonFun.ConvertToString(row["FPassword"]);
                    return true;
                }
                // No binding for this openid gives false. message keeps whatever it held before,
                // and OnUserLogin then replaces it with its own failure text.
                return false;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 获取登录IP
        /// </summary>
        /// <param name="usercode"></param>
        /// <param name="password"></param>
        /// <param name="sMasterFlag"></param>
        /// <returns></returns>
        public static string GetLoginClusterIP(string usercode, string password,
            ref int sMasterFlag, ref string DbSplit)
        {
            // Returns the host address that login should use. sMasterFlag is set to 0 when the
            // account is found on a split host and left at 1 for the master host. DbSplit tells
            // the caller which database name to put into DBHelper.ConnCluster.
            try
            {
                // The flag is reset at the start, so every path except the split-host success
                // reports the master host. This includes the exception path.
                sMasterFlag = 1;
                // The telephone number is accepted as a login name only when it is 11 characters
                // long. The trailing condition stops an empty user code from matching any row.
                string sqlstr = @"select FItemID,FCorpID from t_User 
			        where ((FNumber = @usercode) or ((FTelephone = @usercode) 
                    and (LEN(@usercode) = 11))) and (FPassword=@userpwd) and (@usercode <> '')";
                SqlParameterList pList = new SqlParameterList();
                pList.Add("@usercode", SqlDbType.VarChar, usercode);
                pList.Add("@userpwd", SqlDbType.VarChar, password);
                // The password compared here is the encrypted value from OnUserLogin, because
                // stored passwords are held in encrypted form. A plain password would match no
                // row.
                DataTable dt = DBHelper.GetDataTable(sqlstr, pList.Get_List(), DBHelper.ConnMaster);
                // Accounts found on the master database log in there, and sMasterFlag stays 1.
                if (dt.Rows.Count > 0)
                    return DBHelper.HostMaster;
                // The master host address is kept as the fallback result for the case where no
                // split host knows the account.
                string mHostIP = DBHelper.HostMaster;
                // Otherwise each split master host is searched in turn for the same credentials.
                // The first host that knows the user wins.
                string hostSql = "Select * from t_CorpHost where FMasterSplit = 1";
                // This list of split hosts is read from the master database without parameters.
                // Hosts are tried in the order the rows come back.
                DataTable dtIp = DBHelper.GetDataTable(hostSql, DBHelper.ConnMaster);
                foreach (DataRow rowIp in dtIp.Rows)
                {
                    string connIp = CommonFun.ConvertToString(rowIp["FDbHostIP"]);
                    // In debug mode the network address column is used in place of the internal
                    // host address.
                    if (DBHelper.DebugFlag) connIp = CommonFun.ConvertToString(rowIp["FDbHostNetIP"]);
                    DbSplit = CommonFun.ConvertToString(rowIp["FDbSplit"]);
                    // DBHelper.ConnCluster is a format string filled with the host address as {0}
                    // and the split database name as {1}. This gives a connection to that host's
                    // master split database.
                    string clusterMasterConn = string.Format(DBHelper.ConnCluster, connIp, DbSplit);
                    SqlParameterList pList1 = new SqlParameterList();
                    pList1.Add("@usercode", SqlDbType.VarChar, usercode);
                    pList1.Add("@userpwd", SqlDbType.VarChar, password);
                    // The same credential query text is reused against the split host with a fresh
                    // parameter list holding the same two values.
                    DataTable dt1 = DBHelper.GetDataTable(sqlstr, pList1.Get_List(), clusterMasterConn);
                    if (dt1 != null && dt1.Rows.Count > 0)
                    {
                        // The corp id of the first matching user decides which host range row
                        // applies. If several users match, the rest are not looked at.
                        int mCorpID = CommonFun.ConvertToInt(dt1.Rows[0]["FCorpID"]);
                        // The corp id is formatted as an integer straight into the query. It picks
                        // the host row whose corp id range contains the corp.
                        hostSql = @"Select * from t_CorpHost where FMinCorpID <= {0} and FMaxCorpID >= {0}";
                        hostSql = string.Format(hostSql, mCorpID);
                        // The range query is run on the split host's own database. It has no @
                        // placeholders, so the parameter list passed with it binds nothing.
                        DataTable dt2 = DBHelper.GetDataTable(hostSql, pList1.Get_List(), clusterMasterConn);
                        if (dt2 != null && dt2.Rows.Count > 0)
                        {
                            // Finding both the user and a range row moves login onto this split
                            // host. sMasterFlag 0 tells the caller the account is not on the
                            // master.
                            sMasterFlag = 0;
                            DbSplit = CommonFun.ConvertToString(dt2.Rows[0]["FDbSplit"]);
                            // The range row's FDbSplit replaces the split name from the host list,
                            // so the caller connects to the corp's own split database on this
                            // host.
                            return connIp;
                        }
                    }
                }
                // When no split host knows the user, or none has a matching range row, login stays
                // on the master host address.
                return mHostIP;
            }
            catch (Exception)
            {
                // Any failure falls back to the master host.
                return DBHelper.HostMaster;
            }
        }
        /// <summary>
        /// 用户登录
        /// </summary>
        /// <param name="usercode"></param>
        /// <param name="password"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public static ArrayList OnUserLogin(string appid, string code, string usercode, string password, ref int status, ref string message)
        {
            // Login runs in three steps. The first routes the typed credentials to a host. The
            // second resolves the chat code, and can swap in the account bound to the openid. The
            // third calls pr_min_UserLogin on the routed cluster and, on success, builds the
            // shop_appid token. status is changed only when the procedure returns a row.
            int sMasterFlag = 1;
            SystemAppModel sysModel = new SystemAppModel();
            // Stored passwords are compared in encrypted form, so the plain password is encrypted
            // once here and reused for every lookup.
            string epassword = Security.Encrypt(password);
            string DbSplit = "";
            // Routing uses the typed user code. With an empty user code the query's @usercode <>
            // '' condition matches nothing on every host, so the master host is returned. The
            // later binding lookup then runs there.
            sysModel.FHostIP = GetLoginClusterIP(usercode, epassword, ref sMasterFlag, ref DbSplit);
            // The cluster connection for the rest of the login comes from the routed host and
            // split. GetUserInfo reads the openid binding through it.
            string clusterConn = string.Format(DBHelper.ConnCluster, sysModel.FHostIP, DbSplit);
            string openId = "";
            // GetUserInfo can replace usercode and the encrypted password with the account bound
            // to this chat openid. Any failure is reported as a code failure, and that replaces
            // the detailed message.
            if (!GetUserInfo(appid, code, ref usercode, ref epassword, ref openId, ref message, clusterConn))
            {
                // Every failure of GetUserInfo, including a missing secret, is reported with this
                // one message, and no token is created.
                message = "code解析失败";
                return null;
            }
            // The procedure gets the openid as well, and a positive retvalue means success.
            // Otherwise msg holds the reason shown to the user.
            string sqlstr = @"Exec pr_min_UserLogin @phone,@userpwd,@openID";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@phone", SqlDbType.VarChar, usercode);
            // epassword may now be the stored password of the account bound to the openid, rather
            // than the encrypted typed password.
            pList.Add("@userpwd", SqlDbType.VarChar, epassword);
            pList.Add("@openID", SqlDbType.VarChar, openId);

            // DBHelper.Select returns the procedure's rows as Hashtables keyed by column name.
            // Only the first row is read.
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                if (CommonFun.ConvertToInt(row["retvalue"]) > 0)
                {
                    status = 1;
                    message = "登录成功";
                    // These ids come from the procedure's row and become part of the session
                    // token. Later methods take the corp, user and stock ids from the token rather
                    // than from request arguments.
                    sysModel.FCorpID = CommonFun.ConvertToInt(row["FCorpID"]);
                    sysModel.FUserID = CommonFun.ConvertToInt(row["FUserID"]);
                    sysModel.FStockID = CommonFun.ConvertToBigInt(row["FStockID"]);
                    sysModel.FOwnerID = CommonFun.ConvertToInt(row["FOwnerID"]);
                    sysModel.FParentID = CommonFun.ConvertToInt(row["FParentID"]);
                    // The host is looked up again on the master database by corp id range. This
                    // can replace the host chosen during routing, and it sets the split that later
                    // cluster connections use.
                    sqlstr = @"SELECT FDbHostIP,FDbSplit,FDbHostNetIP FROM t_CorpHost
                                    where FMinCorpID <= {0} and FMaxCorpID >= {0}";
                    // A branch shop with a parent corp is routed by the parent's id, so it uses
                    // the parent's database host.
                    if (sysModel.FParentID > 0)
                        sqlstr = string.Format(sqlstr, sysModel.FParentID);
                    else
                        sqlstr = string.Format(sqlstr, sysModel.FCorpID);
                    ArrayList list1 = DBHelper.Select(sqlstr, DBHelper.ConnMaster);
                    // With no range row, the token keeps FHostIP from GetLoginClusterIP and
                    // FDbSplit is not assigned here.
                    if (list1.Count > 0)
                    {
                        Hashtable hashtable = (Hashtable)list1[0];
                        //获取分布式数据库连接
                        sysModel.FHostIP = CommonFun.ConvertToString(hashtable["FDbHostIP"]);
                        sysModel.FDbSplit = CommonFun.ConvertToString(hashtable["FDbSplit"]);
                        if (DBHelper.DebugFlag) sysModel.FHostIP = CommonFun.ConvertToString(hashtable["FDbHostNetIP"]);
                    }
                    // The session fields are packed into a shop_appid token. Every later call
                    // recovers the corp, user, stock and cluster from that token.
                    string sMsg = SystemInfo.SetSystemAppID(sysModel);
                    // The token is added to the procedure's own row, so the client gets every
                    // column the procedure returned plus shop_appid.
                    row["shop_appid"] = sMsg;
                    return Utils.HashtableToArrayList(row);
                }
                else
                {
                    status = 0;
                    // A zero or negative retvalue leaves status 0, and the procedure's msg text
                    // becomes the message shown to the user.
                    message = CommonFun.ConvertToString(row["msg"]);
                    return null;
                }
            }
            // No row from the procedure returns null, and status is left as the caller passed it.
            return null;
        }

        /// <summary>
        /// 获取员工列表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="page_index"></param>
        /// <param name="name"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList GetMemberList(string shop_appid, string name, int page_index, int page_size, out int page_count)
        {
            // page_count starts at 0, so an empty or null result gives 0 pages and the caller does
            // not have to test the list first.
            page_count = 0;
            // The corp id always comes from the token, so the list is limited to the logged-in
            // corp whatever the request sends.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // The procedure's trailing arguments are fixed literals, and only page size, page
            // index, class, search text and corp come from this method.
            string sqlstr = @"EXEC pr_bi_GetMemberList @mPageSize,@mPageIndex,@mClassID,@mNumber,@mCorpID,0,0,0,'','',0,''";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            // Class id 0 is passed, so the list is not limited to one member class here.
            pList.Add("@mClassID", SqlDbType.BigInt, 0);
            pList.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            pList.Add("@mNumber", SqlDbType.VarChar, name);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                // Each row carries the same FRowCount total, so reading it from the first row is
                // enough. Utils.GetPageCount turns that total and page_size into the number of
                // pages.
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 获取会员详情
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="item_id"></param>
        /// <returns></returns>
        public static Hashtable GetMemberInfo(string shop_appid, long item_id)
        {
            // The corp id from the token is passed together with the item id, so the procedure
            // receives the logged-in corp as well as the member to read.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = "EXEC pr_bi_GetMemberInfo @FCorpID,@FItemID";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@FCorpID", SqlDbType.BigInt, mCorpID);
            pList.Add("@FItemID", SqlDbType.BigInt, item_id);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                // FSheFlag is replaced in place by its boolean form from ConvertIntToBoolean
                // before the row goes back to the caller.
                row["FSheFlag"] = CommonFun.ConvertIntToBoolean(row["FSheFlag"]);
                return row;
            }
            // An unknown item id gives null, not an empty row.
            return null;
        }

        /// <summary>
        /// 获取基础资料
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="item_id"></param>
        /// <returns></returns>
        public static Hashtable GetInfo(string shop_appid, long item_id, string tablename)
        {
            // Any exception, including a failing SQL statement, returns null, so callers cannot
            // tell a missing row from an error.
            try
            {
                int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
                string clusterConn = SystemInfo.GetClusterConn(shop_appid);
                // The table name is joined into the SQL text, so only word characters and dots are
                // allowed through. Anything else, or null, returns null without running a query.
                if (!System.Text.RegularExpressions.Regex.IsMatch(tablename ?? "", @"^[\w\.]+$"))
                    return null;
                // The FItemID value is a bound parameter. Only the table name is joined into the
                // text, after the check above.
                string sqlstr = "select a.* from " + tablename + " a where a.FItemID=@FItemID";
                SqlParameterList pList = new SqlParameterList();
                pList.Add("@FItemID", SqlDbType.BigInt, item_id);
                ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
                if (list.Count > 0)
                {
                    // Only the first matching row is returned, with every column of the table
                    // keyed by name.
                    return list[0] as Hashtable;
                }
                return null;
            }
            catch (Exception)
            {

                return null;
            }
        }

        /// <summary>
        /// 获取商品列表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="name"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList GetGoodsList(string shop_appid, string name, int page_index, int page_size, out int page_count)
        {
            // Same paging pattern as GetMemberList: page_count is 0 unless at least one row comes
            // back.
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = @"EXEC pr_bi_GetGoodsList @mPageSize,@mPageIndex,@mCorpID,@mClassID,@mNumber,0,@mName";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            pList.Add("@mClassID", SqlDbType.BigInt, 0);
            pList.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            pList.Add("@mNumber", SqlDbType.VarChar, name);
            // The search text is bound to both @mNumber and @mName, so one search box can match a
            // goods code or a goods name.
            pList.Add("@mName", SqlDbType.VarChar, name);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        #region 报表管理
        /// <summary>
        /// 商品销售
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <param name="name"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <param name="type"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList RptGoodsSort(string shop_appid, int shop_id, string name, int page_index,
            int page_size, string star_date, string end_date, int type, out int page_count)
        {
            // page_count stays 0 when the procedure returns no rows or null.
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // The six zero literals and the sort argument fill the procedure's fixed positions.
            // Only dates, corp, stock, search text and sort come from the caller.
            string sqlstr = @"EXEC dbo.pr_Rpt_Pos_GetGoodsSum_Ex @mPageSize,@mPageIndex,@mDateTime1,@mDateTime2,@mCorpID,@mStockID,0,0,0,0,0,0,@mNumber,@mSort";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            // The range runs from 00:00:01 of the start date to 23:59:59 of the end date. Records
            // stamped at exactly midnight fall outside it.
            pList.Add("@mDateTime1", SqlDbType.VarChar, CommonFun.ConvertToDate(star_date) + " 00:00:01");
            pList.Add("@mDateTime2", SqlDbType.VarChar, CommonFun.ConvertToDate(end_date) + " 23:59:59");
            pList.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            // shop_id is the store (stock) id to report on. Its value is passed as given, and it
            // is not checked against the token.
            pList.Add("@mStockID", SqlDbType.Int, shop_id);
            pList.Add("@mNumber", SqlDbType.VarChar, name);
            // type is passed straight through as the procedure's sort selector.
            pList.Add("@mSort", SqlDbType.Int, type);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 收款汇总表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <param name="bill_no"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList RptCashSummary(string shop_appid, int shop_id, string bill_no, int page_index,
            int page_size, string star_date, string end_date, out int page_count)
        {
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // The procedure returns one row per cash shift, with a payment column per payment
            // class. GetCashSummary then turns those columns into a payment list.
            string sqlstr = @"EXEC dbo.pr_Pos_GetClassDataSum @mPageSize,@mPageIndex,@mDateTime1,@mDateTime2,@mCorpID,@mStockID,0,@mBillNo";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            pList.Add("@mDateTime1", SqlDbType.VarChar, CommonFun.ConvertToDate(star_date) + " 00:00:01");
            pList.Add("@mDateTime2", SqlDbType.VarChar, CommonFun.ConvertToDate(end_date) + " 23:59:59");
            pList.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            pList.Add("@mStockID", SqlDbType.Int, shop_id);
            // bill_no is bound as text, so an empty string is passed as empty text, not as NULL.
            pList.Add("@mBillNo", SqlDbType.VarChar, bill_no);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            // The raw rows are reshaped. Each kept shift gives FClassNo, FBeginTime, FEndTime and
            // FPayList, and the other columns are dropped.
            return GetCashSummary(list, mCorpID);
        }

        /// <summary>
        /// 收款明细表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <param name="bill_no"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList RptCashDetail(string shop_appid, int shop_id, string bill_no, int page_index,
            int page_size, string star_date, string end_date, out int page_count)
        {
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // This procedure gets 0 in the stock position, and shop_id is not bound to any
            // parameter in this method.
            string sqlstr = @"EXEC dbo.pr_Rpt_GetBllDetail_Pos @mPageSize,@mPageIndex,@mDateTime1,@mDateTime2,@mCorpID,0,0,0,0,0,0,'',@mBillNo,0";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            pList.Add("@mDateTime1", SqlDbType.VarChar, CommonFun.ConvertToDate(star_date) + " 00:00:01");
            pList.Add("@mDateTime2", SqlDbType.VarChar, CommonFun.ConvertToDate(end_date) + " 23:59:59");
            pList.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            // The bill number is the only filter besides dates and corp.
            pList.Add("@mBillNo", SqlDbType.VarChar, bill_no);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 获取收款汇总明细（过滤）
        /// </summary>
        /// <param name="datalist"></param>
        /// <param name="mCorpID"></param>
        /// <returns></returns>
        public static ArrayList GetCashSummary(ArrayList datalist, int mCorpID)
        {
            // A shift row is kept only when its payments sum to non-zero. Empty shifts therefore
            // disappear from the page, even though page_count was computed from the unfiltered
            // total.
            bool bAmountFlag = false;
            // The cluster connection is derived from the corp id here, because this method gets no
            // token.
            string clusterConn = SystemInfo.GetClusterConn(mCorpID);
            ArrayList list = new ArrayList();
            // Each row from the summary report becomes one output row with a fresh flag. The flag
            // is reset for every shift, so a non-zero earlier shift does not keep a later empty
            // one.
            foreach (Hashtable row in datalist)
            {
                bAmountFlag = false;
                Hashtable mRow = new Hashtable();
                mRow["FClassNo"] = CommonFun.ConvertToString(row["FClassNo"]);
                mRow["FBeginTime"] = CommonFun.ConvertToString(row["FBeginTime"]);
                mRow["FEndTime"] = CommonFun.ConvertToString(row["FEndTime"]);
                // clusterConn is handed to GetCashSummaryPay in its parameter named shop_appid,
                // which that method then uses as the connection string.
                mRow["FPayList"] = GetCashSummaryPay(row, mCorpID, ref bAmountFlag, clusterConn);
                if (bAmountFlag)
                    list.Add(mRow);
            }
            return list;
        }

        /// <summary>
        /// 支付信息
        /// </summary>
        /// <param name="row"></param>
        /// <param name="mCorpID"></param>
        /// <returns></returns>
        public static ArrayList GetCashSummaryPay(Hashtable row, int mCorpID, ref bool bAmountFlag, string shop_appid)
        {
            ArrayList dataList = new ArrayList();
            // The argument already holds a connection string when it comes from GetCashSummary, so
            // it is used directly without a token lookup.
            string clusterConn = shop_appid;
            // The payment classes are read with the corp's own name for class 20. FPayAmount6
            // appears only under item 6.
            string sqlstr = @"Declare @FName20 varchar(50)
                select @FName20 = FName from t_Payment where FClassID = 20 and FCorpID = {0}
                select FItemID,FName,FieldName,@FName20 as FName20 from t_PaymentClass 
                where FieldName <> 'FPayAmount6' or FItemID = 6 order by FItemID";
            // mCorpID is an int, so formatting it into the text gives only digits.
            sqlstr = string.Format(sqlstr, mCorpID);
            // The payment class list is fetched again for every shift row that GetCashSummary
            // passes in.
            ArrayList payList = DBHelper.Select(sqlstr, clusterConn);
            // mAmount sums only the non-zero payment columns that were added to the output list.
            decimal mAmount = 0;
            foreach (Hashtable payRow in payList)
            {
                // FieldName names the column of the report row that holds this payment class's
                // amount, for example a name like FPayAmount6.
                string fInfo = CommonFun.ConvertToString(payRow["FieldName"]);
                string fName = CommonFun.ConvertToString(payRow["FName"]);
                // A payment field shows up only when the report row has that column and its value
                // is non-zero.
                if (row.Contains(fInfo) && CommonFun.ConvertToDecimal(row[fInfo]) != 0)
                {
                    // Item 20 is shown under the corp's own name for that payment when one is set.
                    if (CommonFun.ConvertToInt(payRow["FItemID"]) == 20)
                    {
                        string fName20 = CommonFun.ConvertToString(payRow["FName20"]);
                        if (!string.IsNullOrEmpty(fName20))
                            fName = fName20;
                    }
                    Hashtable mRow = new Hashtable();
                    mRow.Add("FPayName", fName);
                    // The amount is formatted with two decimals: 5 becomes "5.00" and 0.5 becomes
                    // "0.50".
                    mRow.Add("FAmount", CommonFun.ConvertToDecimal(row[fInfo]).ToString("#0.00"));
                    dataList.Add(mRow);
                    // The same decimal conversion as the displayed amount is used, so the flag
                    // agrees with what is shown.
                    mAmount += CommonFun.ConvertToDecimal(row[fInfo]);
                }
            }
            // The sum is signed, so +10 and -10 on the same shift add to 0. GetCashSummary then
            // drops that shift.
            if (mAmount != 0)
                bAmountFlag = true;
            // The list can be empty, for example when every column is zero or missing.
            return dataList;
        }

        /// <summary>
        /// 充值记录
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <param name="type"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList RptRechargeRecord(string shop_appid, int shop_id, int type, string phone,
            int page_index, int page_size, string star_date, string end_date, out int page_count)
        {
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // Of the thirteen arguments, only page, corp, store, date range and data type come
            // from the caller. The rest are fixed to "all" style values below.
            string sqlstr = @"exec dbo.pr_Rpt_GetMemberAccAmt @mPageSize,@mPageIndex,@mCorpID,@FStockID,@FPayID,@FBillNo,@FMemberItemID,@FUserID,@FMemberTimeID,@FDate1,@FDate2,@FDataType,@FClassType";
            SqlParameterList pList = new SqlParameterList();
            // The extra 4 is a size argument passed to SqlParameterList.Add for the integer
            // parameters.
            pList.Add("@mPageSize", SqlDbType.Int, 4, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, 4, page_index);
            pList.Add("@mCorpID", SqlDbType.Int, mCorpID);
            pList.Add("@FStockID", SqlDbType.BigInt, shop_id);
            // -1 is passed as the pay id filter, and the remaining id filters get 0 and the bill
            // number an empty string.
            pList.Add("@FPayID", SqlDbType.Int, -1);
            pList.Add("@FBillNo", SqlDbType.VarChar, "");
            pList.Add("@FMemberItemID", SqlDbType.BigInt, 0);
            pList.Add("@FUserID", SqlDbType.BigInt, 0);
            pList.Add("@FMemberTimeID", SqlDbType.BigInt, 0);
            // Here the dates are appended as given, without ConvertToDate normalising them first.
            pList.Add("@FDate1", SqlDbType.VarChar, star_date + " 00:00:01");
            pList.Add("@FDate2", SqlDbType.VarChar, end_date + " 23:59:59");
            // type is passed as @FDataType, the only report option the caller controls.
            pList.Add("@FDataType", SqlDbType.Int, type);
            pList.Add("@FClassType", SqlDbType.Int, 0);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 库存分析
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList RptStockAnalysis(string shop_appid, int shop_id, int page_index,
            int page_size, string star_date, string end_date, out int page_count)
        {
            // Same paging pattern as the other reports. The dates get fixed times appended, but
            // they are not normalised by ConvertToDate.
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // The procedure takes page size and index first, then the dates, corp and store.
            string sqlstr = @"exec dbo.pr_Rpt_StockAnalysis @mPageSize,@mPageIndex,@mDate1,@mDate2,@mCorpID,@mStockID";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, 4, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, 4, page_index);
            pList.Add("@mCorpID", SqlDbType.Int, mCorpID);
            pList.Add("@mStockID", SqlDbType.BigInt, shop_id);
            // Start and end times are added as text, so the procedure receives varchar values and
            // does its own conversion.
            pList.Add("@mDate1", SqlDbType.VarChar, star_date + " 00:00:01");
            pList.Add("@mDate2", SqlDbType.VarChar, end_date + " 23:59:59");
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 支付方式分析
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <returns></returns>
        public static ArrayList RptPayAnalysis(string shop_appid, int shop_id, string star_date, string end_date)
        {
            // No paging here. The whole analysis for the range is returned as one list.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = @"exec dbo.pr_Rpt_GetPayAnalysis @mDate1,@mDate2,@mStockID,@mCorpID";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mCorpID", SqlDbType.Int, mCorpID);
            pList.Add("@mStockID", SqlDbType.BigInt, shop_id);
            pList.Add("@mDate1", SqlDbType.VarChar, star_date + " 00:00:01");
            pList.Add("@mDate2", SqlDbType.VarChar, end_date + " 23:59:59");
            // The rows are returned unchanged, with no page count.
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            return list;
        }

        /// <summary>
        /// 购物分析
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static Hashtable RptBuyingAnalysis(string shop_appid, int shop_id, int page_index,
            int page_size, string star_date, string end_date, out int page_count)
        {
            // page_count is never set beyond 0 in this method, even though paging arguments are
            // passed to the procedure.
            page_count = 0;
            Hashtable mhashTable = new Hashtable();
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = @"exec dbo.pr_Rpt_min_GetBuyingAnalysis @mPageSize,@mPageIndex,@mDate1,@mDate2,@mCorpID,@mStockID";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, 4, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, 4, page_index);
            pList.Add("@mCorpID", SqlDbType.Int, mCorpID);
            pList.Add("@mStockID", SqlDbType.BigInt, shop_id);
            // These dates go to the procedure unchanged, with no time of day added.
            pList.Add("@mDate1", SqlDbType.VarChar, star_date);
            pList.Add("@mDate2", SqlDbType.VarChar, end_date);
            // GetDataSet is used because this procedure returns several result sets.
            DataSet ds = DBHelper.GetDataSet(sqlstr, pList.Get_List(), clusterConn);
            // The procedure returns detail rows, chart rows and a totals row as three result sets.
            if (ds != null && ds.Tables.Count < 2) return null;
            // detail and dchart are copied as lists of row Hashtables. total is a single row or
            // null.
            ArrayList detaillist = DBHelper.DataTable2ArrayList(ds.Tables[0]);
            mhashTable["detail"] = detaillist;
            ArrayList dchartlist = DBHelper.DataTable2ArrayList(ds.Tables[1]);
            mhashTable["dchart"] = dchartlist;
            DataTable dt2 = ds.Tables[2];
            // An empty totals set is returned as a null total instead of an empty list.
            if (dt2.Rows.Count > 0)
            {
                ArrayList totallist = DBHelper.DataTable2ArrayList(ds.Tables[2]);
                // Only the first totals row is kept.
                mhashTable["total"] = totallist[0] as Hashtable;
            }
            else
                mhashTable["total"] = null;
            return mhashTable;
        }

        /// <summary>
        /// 市场分析
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static Hashtable RptMarketAnalysis(string shop_appid, int shop_id, int page_index,
            int page_size, string star_date, string end_date, out int page_count)
        {
            // Unlike RptBuyingAnalysis, page_count here is taken from the detail rows' FRowCount.
            page_count = 0;
            Hashtable mhashTable = new Hashtable();
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // @mChartFlag asks the procedure for the chart result set as well. The code reads set
            // 0 as detail and set 1 as chart.
            string sqlstr = @"exec dbo.pr_Rpt_Pos_GetStockSort @mPageSize,@mPageIndex,@mDateTime1,@mDateTime2,@mCorpID,@mStockID,@mChartFlag";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, 4, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, 4, page_index);
            pList.Add("@mCorpID", SqlDbType.Int, mCorpID);
            pList.Add("@mStockID", SqlDbType.BigInt, shop_id);
            pList.Add("@mDateTime1", SqlDbType.VarChar, star_date);
            pList.Add("@mDateTime2", SqlDbType.VarChar, end_date);
            // The chart flag is always 1 from here, so the second result set is expected on every
            // call.
            pList.Add("@mChartFlag", SqlDbType.Int, 1);
            DataSet ds = DBHelper.GetDataSet(sqlstr, pList.Get_List(), clusterConn);
            if (ds != null && ds.Tables.Count < 2) return null;
            ArrayList detaillist = DBHelper.DataTable2ArrayList(ds.Tables[0]);
            mhashTable["detail"] = detaillist;
            ArrayList dchartlist = DBHelper.DataTable2ArrayList(ds.Tables[1]);
            mhashTable["dchart"] = dchartlist;
            // The page count is worked out from detail rows only. An empty detail set leaves 0.
            if (detaillist != null && detaillist.Count > 0)
            {
                Hashtable row = detaillist[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return mhashTable;
        }

        /// <summary>
        /// 当日营业分析
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <param name="type"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static Hashtable RptDawEmploy(string shop_appid, int shop_id, int type,int page_index,
            int page_size, string star_date, string end_date, out int page_count)
        {
            // Returns a Hashtable with detail and dchart lists, and page_count comes from the
            // first detail row.
            page_count = 0;
            Hashtable mhashTable = new Hashtable();
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // mEmpID 0 means no employee filter unless type is 1.
            long mEmpID = 0;
            // Type 1 limits the report to the employee linked to the logged-in user. Otherwise 0
            // is passed for all employees.
            if (type == 1) mEmpID = MniMngService.GetEmployeeID(shop_appid);
            string sqlstr = @"EXEC dbo.pr_Rpt_GetDawEmploy @mPageSize,@mPageIndex,@FDate1,@FDate2,@FCorpID,@FStockID,@FEmpID,@mChartFlag";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, 4, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, 4, page_index);
            pList.Add("@FCorpID", SqlDbType.Int, mCorpID);
            pList.Add("@FStockID", SqlDbType.BigInt, shop_id);
            pList.Add("@FDate1", SqlDbType.VarChar, star_date);
            pList.Add("@FDate2", SqlDbType.VarChar, end_date);
            // The employee id is a long but is bound as Int, matching how the procedure takes it.
            pList.Add("@FEmpID", SqlDbType.Int, mEmpID);
            pList.Add("@mChartFlag", SqlDbType.Int, 1);
            DataSet ds = DBHelper.GetDataSet(sqlstr, pList.Get_List(), clusterConn);
            if (ds != null && ds.Tables.Count < 2) return null;
            ArrayList detaillist = DBHelper.DataTable2ArrayList(ds.Tables[0]);
            mhashTable["detail"] = detaillist;
            ArrayList dchartlist = DBHelper.DataTable2ArrayList(ds.Tables[1]);
            mhashTable["dchart"] = dchartlist;
            if (detaillist != null && detaillist.Count > 0)
            {
                Hashtable row = detaillist[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return mhashTable;
        }

        /// <summary>
        /// 营业员明细
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <param name="type"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList RptDawEmpDetail(string shop_appid, int shop_id, int type, int page_index,
            int page_size, string star_date, string end_date, out int page_count)
        {
            // Same employee filter rule as RptDawEmploy: type 1 limits the report to the logged-in
            // user's employee, and any other type passes 0.
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            long mEmpID = 0;
            if (type == 1) mEmpID = MniMngService.GetEmployeeID(shop_appid);
            // @mDataType is bound to 0 below, and the last two procedure arguments are fixed
            // zeros.
            string sqlstr = @"EXEC dbo.pr_Rpt_GetDawEmpDetail @mPageSize,@mPageIndex,@mDate1,@mDate2,@mDataType,@mCorpID,@mStockID,@FEmpID,0,0";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, 4, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, 4, page_index);
            pList.Add("@mCorpID", SqlDbType.Int, mCorpID);
            pList.Add("@mStockID", SqlDbType.BigInt, shop_id);
            pList.Add("@mDate1", SqlDbType.VarChar, star_date);
            pList.Add("@mDate2", SqlDbType.VarChar, end_date);
            pList.Add("@FEmpID", SqlDbType.Int, mEmpID);
            pList.Add("@mDataType", SqlDbType.Int, 0);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            // list.Count is read without a null test here, unlike most list methods in this class.
            if (list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 获取交易流水
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList RptBuyingFlow(string shop_appid, int shop_id, int page_index,
            int page_size, string star_date, string end_date, out int page_count)
        {
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // The procedure takes page size first, while the parameters are added in a different
            // order. Binding is by name, so the order of Add calls does not matter.
            string sqlstr = @"EXEC dbo.pr_Rpt_Flow @PageSize,@PageIndex,@FCorpID,@FStockID,@StartDate,@EndDate,@DayOrMonth";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@FCorpID", SqlDbType.Int, mCorpID);
            pList.Add("@StartDate", SqlDbType.VarChar, star_date);
            pList.Add("@EndDate", SqlDbType.VarChar, end_date);
            pList.Add("@PageIndex", SqlDbType.Int, page_index);
            pList.Add("@PageSize", SqlDbType.Int, page_size);
            pList.Add("@FStockID", SqlDbType.Int, shop_id);
            // @DayOrMonth is always sent as 10 from this method.
            pList.Add("@DayOrMonth", SqlDbType.Int, 10);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                // page_count comes from FRowCount on the first row, as in the other paged reports.
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 店内时段分析
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <returns></returns>
        public static ArrayList RptAnalysisTime(string shop_appid, int shop_id,string star_date, string end_date)
        {
            // No paging. The time-slot rows for the date range are returned as they come.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = @"EXEC pr_Rpt_Pos_GetAnalysisTime @mDateTime1,@mDateTime2,@mCorpID,@mStockID";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mCorpID", SqlDbType.Int, mCorpID);
            pList.Add("@mDateTime1", SqlDbType.VarChar, star_date);
            pList.Add("@mDateTime2", SqlDbType.VarChar, end_date);
            pList.Add("@mStockID", SqlDbType.Int, shop_id);
            // Dates are passed as given, with no time of day added.
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            return list;
        }

        /// <summary>
        /// 日报表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <returns></returns>
        public static Hashtable RptBusinessDaily(string shop_appid, int shop_id)
        {
            // Takes only the token and store, so the procedure itself decides which day counts as
            // today.
            Hashtable mhashTable = new Hashtable();
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = @"EXEC dbo.pr_min_GetBusinessDaily @mCorpID,@mStockID";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mCorpID", SqlDbType.Int, mCorpID);
            pList.Add("@mStockID", SqlDbType.BigInt, shop_id);
            // GetDataSet is needed because today's figures and the week series come back as two
            // result sets.
            DataSet ds = DBHelper.GetDataSet(sqlstr, pList.Get_List(), clusterConn);
            // Result set 0 holds today's figures and set 1 the weekly series.
            if (ds != null && ds.Tables.Count < 2) return null;
            DataTable dt1 = ds.Tables[0];
            if (dt1.Rows.Count > 0)
            {
                ArrayList list = DBHelper.DataTable2ArrayList(ds.Tables[0]);
                // Only the first row of today's set is kept, as a single Hashtable.
                mhashTable["data_today"] = list[0] as Hashtable;
            }
            else
                mhashTable["data_today"] = null;
            // The week list is returned as is, even when empty.
            ArrayList weeklist = DBHelper.DataTable2ArrayList(ds.Tables[1]);
            mhashTable["data_week"] = weeklist;
            return mhashTable;
        }
        #endregion

        #region 出入库管理
        /// <summary>
        /// 出入库单据列表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="name"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <param name="datatype"></param>
        /// <param name="checkflag"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList GetWarehousList(string shop_appid, string name, int page_index, int page_size,
            string star_date, string end_date, int datatype, int checkflag, out int page_count)
        {
            // The dates are normalised by ConvertToDate, but no time of day is appended, unlike
            // the sales and cash reports.
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // This is the bill list for in and out documents. Two fixed zeros sit between the bill
            // type and the bill number.
            string sqlstr = @"EXEC pr_Rpt_GetBllList_Ins @mPageSize,@mPageIndex,@mDate1,@mDate2,@mCorpID,@mCheckFlag,@mBillType,0,0,@mBillNo";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            pList.Add("@mDate1", SqlDbType.VarChar, CommonFun.ConvertToDate(star_date));
            pList.Add("@mDate2", SqlDbType.VarChar, CommonFun.ConvertToDate(end_date));
            // checkflag and datatype come straight from the caller. datatype selects the bill
            // type.
            pList.Add("@mCheckFlag", SqlDbType.Int, checkflag);
            pList.Add("@mBillType", SqlDbType.Int, datatype);
            pList.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            pList.Add("@mBillNo", SqlDbType.VarChar, name);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 盘点单据列表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="name"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <param name="checkflag"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList GetInventoryList(string shop_appid, string name, int page_index, int page_size,
            string star_date, string end_date,int checkflag, out int page_count)
        {
            // Same structure as GetWarehousList but for stock-count bills.
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // Remark, content and bill number are bound to empty strings below, and the store to
            // 0, so only dates, corp and check state filter this list.
            string sqlstr = @"EXEC pr_Rpt_GetBllList_Stc @mPageSize,@mPageIndex,@mDate1,@mDate2,@mCorpID,@mCheckFlag,@mStockID,@mRemark,@mContent,@mBillNo";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            pList.Add("@mDate1", SqlDbType.VarChar, CommonFun.ConvertToDate(star_date));
            pList.Add("@mDate2", SqlDbType.VarChar, CommonFun.ConvertToDate(end_date));
            pList.Add("@mCheckFlag", SqlDbType.Int, checkflag);
            pList.Add("@mStockID", SqlDbType.Int, 0);
            pList.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            pList.Add("@mRemark", SqlDbType.VarChar, "");
            pList.Add("@mContent", SqlDbType.VarChar, "");
            // The name argument is not bound here, so the bill number filter is always empty.
            pList.Add("@mBillNo", SqlDbType.VarChar, "");
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 销售申请单单据列表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="shop_id"></param>
        /// <param name="name"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="star_date"></param>
        /// <param name="end_date"></param>
        /// <param name="bill_type">10:销售出库申请 25:调拨申请</param>
        /// <param name="bill_state"> -1全部 0拟稿 1审核通过 2订单完成 98审核驳回 99作废</param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList GetMallOrderList(string shop_appid, int shop_id, string name, int page_index, 
            int page_size, string star_date, string end_date, int bill_type, int bill_state, out int page_count)
        {
            // bill_type and bill_state use the codes listed in the parameter comments above and
            // are passed through unchanged.
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = @"EXEC pr_Rpt_GetBllList_MallOd @mPageSize,@mPageIndex,@mDate1,@mDate2,@mCorpID,@mCheckFlag,@mBillType,@mStockID,@mObjectID,@mBillNo,@mBillStateID";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            // The full day range is covered here by appending start and end times to the
            // normalised dates.
            pList.Add("@mDate1", SqlDbType.VarChar, CommonFun.ConvertToDate(star_date) + " 00:00:01");
            pList.Add("@mDate2", SqlDbType.VarChar, CommonFun.ConvertToDate(end_date) + " 23:59:59");
            pList.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            // Check flag and object id are fixed to 0, so only bill state and bill type narrow the
            // list.
            pList.Add("@mCheckFlag", SqlDbType.Int, 0);
            pList.Add("@mBillType", SqlDbType.Int, bill_type);
            pList.Add("@mStockID", SqlDbType.Int, shop_id);
            pList.Add("@mObjectID", SqlDbType.Int, 0);
            pList.Add("@mBillStateID", SqlDbType.Int, bill_state);
            pList.Add("@mBillNo", SqlDbType.VarChar, name);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 获取供应商列表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="name"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList GetSupplierList(string shop_appid, string name, int page_index, int page_size, out int page_count)
        {
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // Supplier names are matched by the procedure using the search text, with paging
            // applied there.
            string sqlstr = @"EXEC pr_bi_GetSupplierList @mPageSize,@mPageIndex,@mCorpID,@mName";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            pList.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            pList.Add("@mName", SqlDbType.VarChar, name);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 获取单据中商品
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="name"></param>
        /// <param name="item_id"></param>
        /// <param name="type"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList GetBillGoods(string shop_appid, string name, long item_id, int type,
            int page_index, int page_size, out int page_count)
        {
            // type is the bill type and item_id the bill whose goods are listed.
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // The tab after the procedure name only separates it from the arguments. FromType 2 is
            // fixed for calls from here.
            string sqlstr = "EXEC pr_ic_GetBillGoods\t@mPageSize,@mPageIndex,@mCorpID,0,@mBillType,0,@mNumber,-1,0,@mFItemID,@mFromType";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            pList.Add("@mCorpID", SqlDbType.Int, mCorpID);
            pList.Add("@mBillType", SqlDbType.Int, type);
            // The search text is bound as @mNumber. -1 and the zeros in the text fill the
            // procedure's other filter positions.
            pList.Add("@mNumber", SqlDbType.VarChar, name);
            pList.Add("@mFItemID", SqlDbType.BigInt, item_id);
            pList.Add("@mFromType", SqlDbType.Int, 2);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 库存总览
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="name"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList GetStockTotal(string shop_appid, string name, int page_index, int page_size, out int page_count)
        {
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // Store and class filters are fixed to 0. Only the search text and the data type come
            // in as parameters.
            string sqlstr = @"EXEC pr_Rpt_GetStockTotal @mPageSize,@mPageIndex,@mCorpID,0,0,0,@mNumber,@mDataType,0";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            pList.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            pList.Add("@mNumber", SqlDbType.VarChar, name);
            // -1 is always sent as the data type.
            pList.Add("@mDataType", SqlDbType.Int, -1);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 获取时间库存
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="time_id"></param>
        /// <param name="member_id"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList RptTimeInventory(string shop_appid, long time_id, long member_id, int page_index
            ,int page_size, out int page_count)
        {
            // Lists the remaining time or count balances for one member and one time card type
            // across the corp.
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = @"EXEC pr_Rpt_GetMemberTimeTotal @mPageSize,@mPageIndex,@mCorpID,@mStockID,@mMemberID,@mMemberTimeID,@mDataType";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            pList.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            // Store 0 is passed, so the report is not limited to the logged-in store.
            pList.Add("@mStockID", SqlDbType.BigInt, 0);
            pList.Add("@mMemberID", SqlDbType.BigInt, member_id);
            // time_id and member_id come from the caller and are bound as BigInt.
            pList.Add("@mMemberTimeID", SqlDbType.BigInt, time_id);
            // The data type is sent as varchar 0.
            pList.Add("@mDataType", SqlDbType.VarChar, 0);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }
        #endregion

        #region 保存方法
        /// <summary>
        /// 保存商品资料
        /// </summary>
        /// <param name="goodsModel"></param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable SetGoodsInfo(GoodsModel goodsModel, string shop_appid, ref int mResult, ref string msg)
        {
            // The save methods in this region share one pattern. Each builds the cluster host URL
            // plus an endpoint, posts form fields json and mSystemAppID (the token) through
            // MniMngService.HttpPostData, decodes the JSON reply, sets msg from it, and returns
            // the reply only when status is 1.
            try
            {
                // The save goes through the cluster web application rather than straight SQL, so
                // that host's own validation applies.
                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/Goods/SaveGoodsInfo";
                // The spec, colour and price lists are posted empty, so only the main goods record
                // is saved.
                string postData = @"json={0}&specjson=&colorjson=&pricejson=&mSystemAppID={1}";
                // The model is turned into JSON by MniMngService.GoodsModelToStr. That JSON and
                // the token are placed into the form body by string.Format.
                string goodsjson = MniMngService.GoodsModelToStr(goodsModel);
                postData = string.Format(postData, goodsjson, shop_appid);
                string result = MniMngService.HttpPostData(url, postData);
                // The server answers with JSON that carries status and msg. Only status 1 counts
                // as saved. Any exception, including a reply that is not JSON, returns null and
                // leaves mResult unchanged.
                Hashtable row = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // msg is taken from the reply before status is checked, so a rejected save still
                // passes the server's explanation back.
                msg = CommonFun.ConvertToString(row["msg"]);
                if (CommonFun.ConvertToInt(row["status"]) == 1)
                {
                    mResult = 1;
                    // On success the whole decoded reply is returned, so the caller can read any
                    // ids the server adds.
                    return row;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 保存会员资料
        /// </summary>
        /// <param name="memberModel"></param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable SetMemberInfo(MemberModel memberModel, string shop_appid, ref int mResult, ref string msg)
        {
            // Member save: the same post-and-decode pattern as SetGoodsInfo, with the member model
            // JSON posted to /Member/SaveInfo.
            try
            {
                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/Member/SaveInfo";
                string postData = @"json={0}&mSystemAppID={1}";
                string memberjson = MniMngService.MemberModelToStr(memberModel);
                postData = string.Format(postData, memberjson, shop_appid);
                string result = MniMngService.HttpPostData(url, postData);
                // A reply that is not a JSON object makes the cast fail. The exception is
                // swallowed and the method returns null.
                Hashtable row = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                msg = CommonFun.ConvertToString(row["msg"]);
                if (CommonFun.ConvertToInt(row["status"]) == 1)
                {
                    mResult = 1;
                    return row;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 保存会员类型
        /// </summary>
        /// <param name="mtypeModel"></param>
        /// <returns></returns>
        public static Hashtable SetMemberType(MemberTypeModel mtypeModel,string shop_appid, ref int mResult, ref string msg)
        {
            // Member class save: the JSON comes from MemberTypeModelToStr and goes to
            // /MemberClass/SaveInfo.
            try
            {
                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/MemberClass/SaveInfo";
                string postData = @"json={0}&mSystemAppID={1}";
                string membertypejson = MniMngService.MemberTypeModelToStr(mtypeModel);
                postData = string.Format(postData, membertypejson, shop_appid);
                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // The server's msg is copied even on failure, and mResult is set only on status 1.
                msg = CommonFun.ConvertToString(row["msg"]);
                if (CommonFun.ConvertToInt(row["status"]) == 1)
                {
                    mResult = 1;
                    return row;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 保存商品类型
        /// </summary>
        /// <param name="gtypeModel"></param>
        /// <returns></returns>
        public static Hashtable SetGoodsType(GoodsTypeModel gtypeModel, string shop_appid, ref int mResult, ref string msg)
        {
            // Goods class save: GoodsTypeModelToStr is called with 0 as its second argument, and
            // the result goes to /GoodClass/saveGoodClass.
            try
            {
                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/GoodClass/saveGoodClass";
                string postData = @"json={0}&mSystemAppID={1}";
                string membertypejson = MniMngService.GoodsTypeModelToStr(gtypeModel,0);
                postData = string.Format(postData, membertypejson, shop_appid);
                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // Only status 1 counts as saved. Any other value returns null with msg set.
                msg = CommonFun.ConvertToString(row["msg"]);
                if (CommonFun.ConvertToInt(row["status"]) == 1)
                {
                    mResult = 1;
                    return row;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 保存员工账号
        /// </summary>
        /// <param name="row"></param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable SetUserInfo(Hashtable row, string shop_appid, ref int mResult, ref string msg)
        {
            // Builds a UserModel from the request row, then posts it to /User/SaveUserInfo in the
            // usual json plus token form.
            try
            {
                // ConvertToBigInt turns a missing or non-numeric FItemID into a number, and the
                // check below treats values of 0 or less as new users.
                long mItemID = CommonFun.ConvertToBigInt(row["FItemID"]);
                UserModel user = new UserModel();
                // A zero or negative id leaves FItemID unset, and the remote side treats that
                // record as new.
                if (mItemID > 0) user.FItemID = CommonFun.ConvertToString(mItemID);
                user.FName = CommonFun.ConvertToString(row["FName"]);
                user.FType = CommonFun.ConvertToInt(row["FType"]);
                // The password is forwarded as given in the row. No encryption is applied in this
                // method.
                user.FPassword = CommonFun.ConvertToString(row["FPassword"]);
                user.FTelephone = CommonFun.ConvertToString(row["FTelephone"]);

                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/User/SaveUserInfo";
                string postData = @"json={0}&mSystemAppID={1}";
                string userjson = MniMngService.UserModelToStr(user);
                postData = string.Format(postData, userjson, shop_appid);
                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row1 = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // The reply is decoded into row1, so the request row passed in is never changed.
                msg = CommonFun.ConvertToString(row1["msg"]);
                if (CommonFun.ConvertToInt(row1["status"]) == 1)
                {
                    mResult = 1;
                    return row1;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 设置收银员权限
        /// </summary>
        /// <param name="row"></param>
        /// <param name="shop_appid"></param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable SetCashierAuthority(Hashtable row, string shop_appid, ref int mResult, ref string msg)
        {
            // Turns each permission key of the request row into the string form from
            // ConvertToBooleanStr, and the two limits into decimals. It then posts the result to
            // /Power/SavePowerInfo.
            try
            {
                UserPowerModel userModel = new UserPowerModel();
                userModel.FUserID = CommonFun.ConvertToBigInt(row["FUserID"]);
                userModel.mChanegelsj = CommonFun.ConvertToBooleanStr(row["mChanegelsj"]);
                userModel.mClearMoney = CommonFun.ConvertToBooleanStr(row["mClearMoney"]);
                userModel.mReturnPrs = CommonFun.ConvertToBooleanStr(row["mReturnPrs"]);
                userModel.mOpenMoneyBox = CommonFun.ConvertToBooleanStr(row["mOpenMoneyBox"]);
                userModel.mOnePr_Agio = CommonFun.ConvertToBooleanStr(row["mOnePr_Agio"]);
                userModel.mCancelOrder = CommonFun.ConvertToBooleanStr(row["mCancelOrder"]);
                userModel.mPrinBjMore = CommonFun.ConvertToBooleanStr(row["mPrinBjMore"]);
                userModel.mSystemSetup = CommonFun.ConvertToBooleanStr(row["mSystemSetup"]);
                userModel.mDeleteARow = CommonFun.ConvertToBooleanStr(row["mDeleteARow"]);
                userModel.mHanguppOrder = CommonFun.ConvertToBooleanStr(row["mHanguppOrder"]);
                userModel.mPreferential = CommonFun.ConvertToBooleanStr(row["mPreferential"]);
                userModel.mOrderAgio = CommonFun.ConvertToBooleanStr(row["mOrderAgio"]);
                userModel.mPr_Largess = CommonFun.ConvertToBooleanStr(row["mPr_Largess"]);
                userModel.mChangeDjBz = CommonFun.ConvertToBooleanStr(row["mChangeDjBz"]);
                userModel.mPrinDataBz = CommonFun.ConvertToBooleanStr(row["mPrinDataBz"]);
                userModel.mUserKey_Bz = CommonFun.ConvertToBooleanStr(row["mUserKey_Bz"]);
                userModel.mPosOrderBz = CommonFun.ConvertToBooleanStr(row["mPosOrderBz"]);
                userModel.mField_01 = CommonFun.ConvertToBooleanStr(row["mField_01"]);
                userModel.mField_02 = CommonFun.ConvertToBooleanStr(row["mField_02"]);
                userModel.mField_03 = CommonFun.ConvertToBooleanStr(row["mField_03"]);
                userModel.mField_04 = CommonFun.ConvertToBooleanStr(row["mField_04"]);
                userModel.mField_05 = CommonFun.ConvertToBooleanStr(row["mField_05"]);
                userModel.mField_06 = CommonFun.ConvertToBooleanStr(row["mField_06"]);
                userModel.mField_07 = CommonFun.ConvertToBooleanStr(row["mField_07"]);
                userModel.mField_08 = CommonFun.ConvertToBooleanStr(row["mField_08"]);
                userModel.mPurAmount = CommonFun.ConvertToBooleanStr(row["mPurAmount"]);
                userModel.mDepositRet = CommonFun.ConvertToBooleanStr(row["mDepositRet"]);
                userModel.mFSeeStc = CommonFun.ConvertToBooleanStr(row["mFSeeStc"]);
                userModel.mDepositeTime = CommonFun.ConvertToBooleanStr(row["mDepositeTime"]);
                // The two limits are decimals, not flags. They are converted with
                // ConvertToDecimal, so a missing key gives whatever that method returns for null.
                userModel.mMaxPr_Agio = CommonFun.ConvertToDecimal(row["mMaxPr_Agio"]);
                userModel.mMaxOrderJe = CommonFun.ConvertToDecimal(row["mMaxOrderJe"]);

                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/Power/SavePowerInfo";
                // This endpoint takes the JSON in the field mjson, not json.
                string postData = @"mjson={0}&mSystemAppID={1}";
                string powerjson = MniMngService.UserPowerModelToStr(userModel);
                // The save endpoint takes a list of users. The power JSON is decoded, a users
                // array holding this one user is attached, and it is encoded again.
                ArrayList rows = new ArrayList();
                Hashtable row1 = new Hashtable();
                // The user list entry is keyed FItemID but holds the request's FUserID, the same
                // id put into the power model.
                row1.Add("FItemID", CommonFun.ConvertToBigInt(row["FUserID"]));
                rows.Add(row1);
                Hashtable mrow = (Hashtable)PluSoft.Utils.JSON.Decode(powerjson);
                mrow["users"] = rows;
                // The JSON is encoded again after users is added, so the posted document holds
                // both the power fields and the user list.
                powerjson = PluSoft.Utils.JSON.Encode(mrow);
                postData = string.Format(postData, powerjson, shop_appid);
                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row2 = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // msg and status come from the server's reply, as in the other save methods.
                msg = CommonFun.ConvertToString(row2["msg"]);
                if (CommonFun.ConvertToInt(row2["status"]) == 1)
                {
                    mResult = 1;
                    return row2;
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// 保存导购员资料
        /// </summary>
        /// <param name="row"></param>
        /// <param name="shop_appid"></param>
        /// <returns></returns>
        public static Hashtable SetEmployeeInfo(Hashtable row, string shop_appid, ref int mResult, ref string msg)
        {
            // Copies the employee fields from the request row into EmployeeModel and posts to
            // /Employee/SaveInfo.
            try
            {
                EmployeeModel employee = new EmployeeModel();
                // Unlike SetUserInfo, FItemID is copied whatever its value, including 0.
                employee.FItemID = CommonFun.ConvertToBigInt(row["FItemID"]);
                employee.FName = CommonFun.ConvertToString(row["FName"]);
                employee.FTelephone = CommonFun.ConvertToString(row["FTelephone"]);
                employee.FPerType = CommonFun.ConvertToInt(row["FPerType"]);
                employee.FRecPerType = CommonFun.ConvertToInt(row["FRecPerType"]);
                employee.FTimePerType = CommonFun.ConvertToInt(row["FTimePerType"]);
                // The three rates are decimals, and the matching type fields above pick how each
                // rate is applied by the server.
                employee.FSalePer = CommonFun.ConvertToDecimal(row["FSalePer"]);
                employee.FRecPer = CommonFun.ConvertToDecimal(row["FRecPer"]);
                employee.FTimePer = CommonFun.ConvertToDecimal(row["FTimePer"]);
                employee.FState = CommonFun.ConvertToInt(row["FState"]);
                // FUserID links the employee to a login user. MniMngService.GetEmployeeID is used
                // elsewhere to find the employee for the logged-in user.
                employee.FUserID = CommonFun.ConvertToInt(row["FUserID"]);

                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/Employee/SaveInfo";
                string postData = @"json={0}&mSystemAppID={1}";
                string userjson = MniMngService.EmployeeModelToStr(employee);
                postData = string.Format(postData, userjson, shop_appid);
                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row1 = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // msg is taken from the reply whatever its status.
                msg = CommonFun.ConvertToString(row1["msg"]);
                if (CommonFun.ConvertToInt(row1["status"]) == 1)
                {
                    mResult = 1;
                    return row1;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 获取删除接口地址
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string GetErpController(int type)
        {
            // These are the delete endpoints by record type. Types that are not listed give null.
            switch (type)
            {
                // Type 1 deletes a goods class.
                case 1: return "/GoodClass/delGoodClass";
                // Type 2 deletes a member class.
                case 2: return "/Member/RemoveMemberClass";
                // Type 3 deletes a supplier.
                case 3: return "/Supply/RemoveSupplyInfo";
                // Type 4 deletes a member rank.
                case 4: return "/Member/RemoveRank";
                // Type 5 deletes goods rows.
                case 5: return "/Goods/RemoveGoodRows";
                // Type 6 deletes a member.
                case 6: return "/Member/removeInfo";
                // Type 8 deletes an employee.
                case 8: return "/Employee/RemoveInfo";
                // Type 9 deletes a login user.
                case 9: return "/User/RemoveUserInfo";
                // Type 11 deletes time card rows. Types 7 and 10 have no entry.
                case 11: return "/Member/RemoveTimeRows";
            }
            // The null result means the type has no delete endpoint.
            return null;

        }

        /// <summary>
        /// 删除基础资料
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="mFItemID"></param>
        /// <param name="type"></param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable DeleteInfo(string shop_appid, long mFItemID, int type, ref int mResult, ref string msg)
        {
            // Deletes one record by id. type picks the endpoint through GetErpController.
            try
            {
                string url = SystemInfo.GetClusterHostUrl(shop_appid) + GetErpController(type);
                string postData = @"json={0}&mSystemAppID={1}";
                Hashtable row = new Hashtable();
                // Only the id is sent. The server finds the corp from the token in mSystemAppID.
                row.Add("FItemID", mFItemID);
                string delJson = PluSoft.Utils.JSON.Encode(row);
                postData = string.Format(postData, delJson, shop_appid);

                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row2 = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // msg is set from the reply first and may be replaced below by a non-empty error
                // field.
                msg = CommonFun.ConvertToString(row2["msg"]);
                if (CommonFun.ConvertToInt(row2["status"]) == 1)
                {
                    mResult = 1;
                    return row2;
                }
                // A failed delete may explain itself in "error" rather than "msg". A non-empty
                // error replaces msg.
                string msg1 = CommonFun.ConvertToString(row2["error"]);
                // The empty-string test works because ConvertToString is used for the missing-key
                // case as well.
                if (msg1 != "")
                    msg = msg1;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 保存会员级别
        /// </summary>
        /// <param name="baseInfoModel"></param>
        /// <returns></returns>
        public static Hashtable SetMemberRank(BaseInfoModel baseInfoModel, string shop_appid, ref int mResult, ref string msg)
        {
            // Saves a member rank from BaseInfoModel. BaseInfoModelToStr is called with 0 as its
            // second argument.
            try
            {
                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/Member/SaveRankInfo";
                string postData = @"json={0}&mSystemAppID={1}";
                string memberjson = MniMngService.BaseInfoModelToStr(baseInfoModel,0);
                postData = string.Format(postData, memberjson, shop_appid);

                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // Reply handling is the same as the other save methods: msg always, mResult 1 and
                // the reply only when status is 1.
                msg = CommonFun.ConvertToString(row["msg"]);
                if (CommonFun.ConvertToInt(row["status"]) == 1)
                {
                    mResult = 1;
                    return row;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 保存会员时间卡类型
        /// </summary>
        /// <param name="baseInfoModel"></param>
        /// <param name="shop_appid"></param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable SetTimeType(BaseInfoModel baseInfoModel, string shop_appid, ref int mResult, ref string msg)
        {
            // Saves a time card class. It uses the same BaseInfoModel conversion as SetMemberRank,
            // but posts to /Member/SaveTimeClass.
            try
            {
                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/Member/SaveTimeClass";
                string postData = @"json={0}&mSystemAppID={1}";
                string memberjson = MniMngService.BaseInfoModelToStr(baseInfoModel,0);
                postData = string.Format(postData, memberjson, shop_appid);

                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // A rejected save returns null with the server's msg.
                msg = CommonFun.ConvertToString(row["msg"]);
                if (CommonFun.ConvertToInt(row["status"]) == 1)
                {
                    mResult = 1;
                    return row;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 保存次卡/充值卡
        /// </summary>
        /// <param name="row"></param>
        /// <param name="shop_appid"></param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable SetTimeInfo(Hashtable row, string shop_appid, ref int mResult, ref string msg)
        {
            // Builds a TimeInfoModel from the request row, adds empty goods and gift lists, and
            // posts it to /Member/SaveTimeInfo with an empty jsongive field.
            try
            {
                // The card is always tied to the logged-in store taken from the token, whatever
                // the request sends.
                long stockId = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.StockID);
                TimeInfoModel timeInfoModel = new TimeInfoModel();
                timeInfoModel.FItemID = CommonFun.ConvertToBigInt(row["FItemID"]);
                // The request row's FClassID becomes FTimeClassID, the class the card belongs to.
                timeInfoModel.FTimeClassID = CommonFun.ConvertToBigInt(row["FClassID"]);
                timeInfoModel.FNumber = CommonFun.ConvertToString(row["FNumber"]);
                timeInfoModel.FName = CommonFun.ConvertToString(row["FName"]);
                timeInfoModel.FRemark = CommonFun.ConvertToString(row["FRemark"]);
                timeInfoModel.FCardType = CommonFun.ConvertToInt(row["FCardType"]);
                timeInfoModel.FStockID = stockId;
                // FAmount, FTime and FEffectDays are converted to decimal and int, so non-numeric
                // input becomes whatever those converters return.
                timeInfoModel.FAmount = CommonFun.ConvertToDecimal(row["FAmount"]);
                timeInfoModel.FTime = CommonFun.ConvertToInt(row["FTime"]);
                timeInfoModel.FEffectDays = CommonFun.ConvertToInt(row["FEffectDays"]);
                timeInfoModel.FState = CommonFun.ConvertToInt(row["FState"]);
                // Both dates pass through ConvertToDate, and the result's ToString is what gets
                // stored in the model.
                timeInfoModel.FDate1 = CommonFun.ConvertToDate(row["FDate1"]).ToString();
                timeInfoModel.FDate2 = CommonFun.ConvertToDate(row["FDate2"]).ToString();
                timeInfoModel.FType = CommonFun.ConvertToInt(row["FType"]);

                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/Member/SaveTimeInfo";
                string postData = @"json={0}&mSystemAppID={1}&jsongive={2}";
                string timeinfojson = MniMngService.TimeInfoModelToStr(timeInfoModel);
                // The model JSON is decoded and encoded again so the two lists can be attached
                // before posting.
                Hashtable timeinfo = (Hashtable)PluSoft.Utils.JSON.Decode(timeinfojson);
                // The card is saved with no goods or gift rows, and jsongive is posted empty.
                timeinfo["goodsRows"] = new ArrayList();
                timeinfo["giveRows"] = new ArrayList();
                timeinfojson = PluSoft.Utils.JSON.Encode(timeinfo);
                // The third format argument fills jsongive with an empty string.
                postData = string.Format(postData, timeinfojson, shop_appid, "");
                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row1 = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                msg = CommonFun.ConvertToString(row1["msg"]);
                if (CommonFun.ConvertToInt(row1["status"]) == 1)
                {
                    mResult = 1;
                    return row1;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 保存供应商资料
        /// </summary>
        /// <param name="supplierModel"></param>
        /// <returns></returns>
        public static Hashtable SetSupplier(SupplierModel supplierModel, string shop_appid, ref int mResult, ref string msg)
        {
            // Saves a supplier. The model JSON comes from MniMngService.SupplierModelToStr and
            // goes to /Supply/SaveSupplyInfo.
            try
            {
                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/Supply/SaveSupplyInfo";
                string postData = @"json={0}&mSystemAppID={1}";
                string supplierjson = MniMngService.SupplierModelToStr(supplierModel);
                postData = string.Format(postData, supplierjson, shop_appid);

                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // msg is copied from the server reply before status decides the outcome.
                msg = CommonFun.ConvertToString(row["msg"]);
                if (CommonFun.ConvertToInt(row["status"]) == 1)
                {
                    mResult = 1;
                    return row;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 获取商品明细
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="item_id"></param>
        /// <returns></returns>
        public static Hashtable GetGoodsInfo(string shop_appid, long item_id)
        {
            // Reads goods detail through a procedure, then adds FGoodsImgList with full image
            // URLs.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = "EXEC pr_bi_GetGoodsInfo @FCorpID,@FItemID";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@FCorpID", SqlDbType.BigInt, mCorpID);
            pList.Add("@FItemID", SqlDbType.BigInt, item_id);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            // list is used without a null test, and an empty result returns null.
            if (list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                List<string> goodsImgList = new List<string>();
                // Stored images are one '$'-separated string. Blank parts are skipped, and each
                // path is turned into a full URL on the cluster host.
                string[] GoodsImgList = CommonFun.ConvertToString(row["FProImage"]).Split('$');
                foreach (string goodimg in GoodsImgList)
                {
                    if (!string.IsNullOrWhiteSpace(goodimg))
                    {
                        // GetClusterHostUrl is called once per image, and its result is joined
                        // directly in front of the stored path.
                        goodsImgList.Add(SystemInfo.GetClusterHostUrl(shop_appid) + goodimg);
                    }
                }
                row["FGoodsImgList"] = goodsImgList;
                return row;
            }
            return null;
        }
        
        /// <summary>
        /// 图片装换
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="sGoodsImgList"></param>
        /// <param name="goodsModel"></param>
        /// <returns></returns>
        public static bool SetGoodsImg(string shop_appid,string sGoodsImgList,ref GoodsModel goodsModel)
        {
            try
            {
                // Splitting by comma keeps empty entries. They are skipped below and do not take
                // up a slot.
                string[] GoodsImgList = sGoodsImgList.Split(',');
                if (GoodsImgList.Count()>0)
                {
                    // index counts only non-blank entries, so "H/a.jpg,,H/b.jpg" with host URL H
                    // puts "/a.jpg" in ImagFile0 and "/b.jpg" in ImagFile1.
                    int index = -1;
                    foreach (string goodimg in GoodsImgList)
                    {
                        if(!string.IsNullOrWhiteSpace(goodimg))
                        {
                            index++;
                            string fileName = goodimg.Replace(SystemInfo.GetClusterHostUrl(shop_appid), "").Replace("http://", "");
                            if (index == 0) goodsModel.ImagFile0 = fileName;
                            if (index == 1) goodsModel.ImagFile1 = fileName;
                            if (index == 2) goodsModel.ImagFile2 = fileName;
                            if (index == 3) goodsModel.ImagFile3 = fileName;
                            if (index == 4) goodsModel.ImagFile4 = fileName;
                            if (index == 5) goodsModel.ImagFile5 = fileName;
                            // Entries after the seventh non-blank one are read but not stored
                            // anywhere.
                            if (index == 6) goodsModel.ImagFile6 = fileName;
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(sGoodsImgList))
                        goodsModel.ImagFile0 = sGoodsImgList.Replace(SystemInfo.GetClusterHostUrl(shop_appid), "").Replace("http://", "");
                }
            }
            catch { }
            // true is returned in every case, including when an exception such as a null list was
            // swallowed.
            return true;
        }

        /// <summary>
        /// 获取基础资料明细
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="item_id"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Hashtable GetBaseItemInfo(string shop_appid, long item_id,int type)
        {
            // The base item type is sent as text because the procedure's @FItemType is bound as
            // varchar here.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = "EXEC pr_bi_GetBaseItemInfo @FItemID,@FItemType";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@FItemID", SqlDbType.BigInt, item_id);
            pList.Add("@FItemType", SqlDbType.VarChar, type.ToString());
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list.Count > 0)
            {
                // Only the first row is returned, and an empty result gives null.
                return list[0] as Hashtable;
            }
            return null;
        }
        
        /// <summary>
        /// 更新商家资料
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="FName"></param>
        /// <param name="FManager"></param>
        /// <param name="FAddress"></param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable SetShopInfo(string shop_appid,string FName, string FManager, string FAddress,
    ref int mResult, ref string msg)
        {
            // Updates the corp's name, manager and address, renames all its stores to the same
            // name, and reads the saved row back, all in one batch on the cluster.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // The corp rename is copied to every store of the corp. The final select returns the
            // saved row, and it also confirms success.
            string sqlstr = @"Update t_Corpration set FName = @FName,FManager = @FManager,
                            FAddress = @FAddress where FItemID = @FItemID
                            Update t_Stock set FName = @FName where FCorpID = @FItemID
                            Select FItemID,FName from t_Corpration where FItemID = @FItemID";
            SqlParameterList pList = new SqlParameterList();
            // The corp id comes from the token, so only the logged-in corp can be changed by this
            // method.
            pList.Add("@FItemID", SqlDbType.BigInt, mCorpID);
            pList.Add("@FName", SqlDbType.VarChar, FName);
            pList.Add("@FManager", SqlDbType.VarChar, FManager);
            pList.Add("@FAddress", SqlDbType.VarChar, FAddress);
            // Select runs the whole batch. The rows it returns come from the final select, and
            // they are used to confirm the save.
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list.Count > 0)
            {
                mResult = 1;
                msg = "保存成功。";
                return list[0] as Hashtable;
            }
            // No row back returns null, leaving mResult and msg as the caller set them.
            return null;
        }

        /// <summary>
        /// 更新短信签名
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="FSmsSign"></param>
        public static Hashtable SetSmsSignInfo(string shop_appid, string FSmsSign,
    ref int mResult, ref string msg)
        {
            // The corp id for the update comes from the token.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = @"update t_CorpSMS set FSmsSign=@FSmsSign where FCorpID=@FCorpID";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@FCorpID", SqlDbType.BigInt, mCorpID);
            pList.Add("@FSmsSign", SqlDbType.VarChar, FSmsSign);
            // The update result is not checked. Success is reported even when no SMS row exists
            // for the corp.
            DBHelper.ExeSQL(sqlstr, pList.Get_List(), clusterConn);
            mResult = 1;
            msg = "保存成功。";
            // null is returned even after the update, so callers read mResult and msg instead.
            return null;
        }

        /// <summary>
        /// 获取隐私协议、关于我们、联系我们
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="type">1：隐私协议 2：关于我们 3：联系我们</param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable GetSystemInfo(string shop_appid,int type,ref int mResult, ref string msg)
        {
            // The token is read outside the try block, so a failure there is not caught by the
            // catch below.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            try
            {
                // The type picks which column to read: 1 for privacy, 2 for about us, 3 for
                // contact.
                string sqlstr = "Select {0} from t_SystemInfo";
                // A type other than 1, 2 or 3 leaves "{0}" in the text, and the query fails and is
                // caught, returning null.
                switch (type)
                {
                    case 1: sqlstr = string.Format(sqlstr, "privacy"); break;
                    case 2: sqlstr = string.Format(sqlstr, "about_us"); break;
                    case 3: sqlstr = string.Format(sqlstr, "contact"); break;
                }
                // t_SystemInfo is read without a corp filter, and only its first row is used.
                ArrayList list = DBHelper.Select(sqlstr, clusterConn);
                if (list != null && list.Count > 0)
                {
                    mResult = 1;
                    msg = "获取成功";
                    Hashtable row = list[0] as Hashtable;
                    return row;
                }
            }
            catch { }
            return null;
        }
        #endregion

        /// <summary>
        /// 弹出选项列表
        /// </summary>
        /// <param name="type"></param>
        /// <param name="mClassID"></param>
        /// <param name="name"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList SelectItems(string shop_appid,string type, int mClassID, 
            string name, int page_index, int page_size, out int page_count)
        {
            // Unlike most list methods here, this one returns null and sets page_count to 0 when
            // nothing comes back.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = @"exec pr_ic_SelectItems @mPageSize,@mPageIndex,@mCorpID,@mBillType,@mName,@mClassID";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            pList.Add("@mName", SqlDbType.VarChar, name);
            // The item kind is text and is passed as @mBillType. The procedure decides which table
            // it lists from.
            pList.Add("@mBillType", SqlDbType.VarChar, type);
            pList.Add("@mCorpID", SqlDbType.Int, mCorpID);
            pList.Add("@mClassID", SqlDbType.Int, mClassID);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                // page_count is set in both branches, as the out parameter requires.
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
                return list;
            }
            else
            {
                page_count = 0;
                return null;
            }
        }

        /// <summary>
        /// 获取基础资料选择项
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="type"></param>
        /// <param name="name"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <param name="page_count"></param>
        /// <returns></returns>
        public static ArrayList GetBaseItemList(string shop_appid, string type, string name, int page_index,
            int page_size, out int page_count)
        {
            // Same paging as SelectItems, but the class filter is always 0 and an empty result
            // returns the list as is.
            page_count = 0;
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = @"Exec pr_bi_GetBaseItemList @mPageSize,@mPageIndex,@mCorpID,@mBillType,@mName,@mClassID";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            pList.Add("@mName", SqlDbType.VarChar, name);
            // type is passed as text in @mBillType, as in SelectItems.
            pList.Add("@mBillType", SqlDbType.VarChar, type);
            pList.Add("@mCorpID", SqlDbType.Int, mCorpID);
            pList.Add("@mClassID", SqlDbType.Int, 0);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                page_count = Utils.GetPageCount(CommonFun.ConvertToInt(row["FRowCount"]), page_size);
            }
            return list;
        }

        /// <summary>
        /// 获取名下商铺
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="name"></param>
        /// <param name="page_index"></param>
        /// <param name="page_size"></param>
        /// <returns></returns>
        public static ArrayList GetShopList(string shop_appid,string name, int page_index,int page_size)
        {
            // The token's owner, host and split are kept. Each shop row then overwrites the corp,
            // user, stock and parent fields before a token is built for that shop.
            SystemAppModel sysmodel = new SystemAppModel();
            // Owner and corp come from the token. The corp is used only to work out the split
            // before being replaced per row.
            sysmodel.FOwnerID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.OwnerID);
            sysmodel.FCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            sysmodel.FHostIP = SystemInfo.GetClusterHostIP(shop_appid);
            // The split is derived from the logged-in corp, so every shop token built below shares
            // this split and host.
            sysmodel.FDbSplit = SystemInfo.GetClusterSplit(sysmodel.FCorpID);
            // FDtSplit is set to an empty string for every token made here.
            sysmodel.FDtSplit = "";
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // The procedure lists shops under the owner and filters by name, one page at a time.
            string sqlstr = @"Exec pr_bi_GetShopList @mOwnerID,@mName,@mPageSize,@mPageIndex";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mPageSize", SqlDbType.Int, page_size);
            pList.Add("@mPageIndex", SqlDbType.Int, page_index);
            pList.Add("@mName", SqlDbType.VarChar, name);
            pList.Add("@mOwnerID", SqlDbType.Int, sysmodel.FOwnerID);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            ArrayList tempList = new ArrayList();
            foreach(Hashtable row in list)
            {
                // The same model object is reused for every row. Only the fields set here change
                // between tokens.
                sysmodel.FCorpID = CommonFun.ConvertToInt(row["FItemID"]);
                sysmodel.FUserID = CommonFun.ConvertToInt(row["FUserID"]);
                sysmodel.FStockID = CommonFun.ConvertToBigInt(row["FStockID"]);
                sysmodel.FParentID = CommonFun.ConvertToInt(row["FParentID"]);
                // SetSystemAppID is called after each row's fields are set, so each token reflects
                // that row's corp, user, stock and parent.
                string str1 = SystemInfo.SetSystemAppID(sysmodel);
                row["shop_appid"] = str1;
                // The procedure's row itself is returned with the added shop_appid key.
                tempList.Add(row);
            }
            return tempList;
        }

        /// <summary>
        /// 添加出入库单据
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="mKinterID"></param>
        /// <param name="sSupplierID"></param>
        /// <param name="remark"></param>
        /// <param name="mDatatype"></param>
        /// <param name="detailed"></param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable AddWarehous(string shop_appid, long mKinterID, int sSupplierID, string remark,
            int mDatatype, ArrayList detailed,ref int mResult, ref string msg)
        {
            // A null detail list returns null before anything is posted.
            if (detailed == null) return null;
            // The document is built as a Hashtable and posted as JSON in the field mdatajson.
            Hashtable mjson = new Hashtable();
            // mKinterID is the document id passed by the caller.
            mjson["KInterID"] = mKinterID;
            mjson["FBillNo"] = "";
            // The token is placed inside the JSON as FSystemAppID, because this endpoint takes
            // only mdatajson.
            mjson["FSystemAppID"] = shop_appid;
            mjson["FSupplyID"] = sSupplierID;
            // The store is sent as 0 here, while AddInventory sends the token's store.
            mjson["FStockID"] = 0;
            mjson["KInterID_Pur"] = 0;
            // Purchase link fields are zeroed, so the document is not tied to a purchase bill.
            mjson["FBillNO_Pur"] = 0;
            // The document date is today's server-local date.
            mjson["FDate"] = DateTime.Now.ToString("yyyy-MM-dd");
            // mDatatype is the caller's bill type, the same code GetWarehousList filters on.
            mjson["FDataType"] = mDatatype;
            mjson["FRemark"] = remark;
            ArrayList goodrows = new ArrayList();
            foreach (Hashtable row in detailed)
            {
                Hashtable rowjson = new Hashtable();
                // Each detail row must carry FGoodsID, FQty and FPrice. Missing keys become
                // whatever the converters return for null.
                rowjson["mFItemID"] = CommonFun.ConvertToInt(row["FGoodsID"]);
                rowjson["mFQty"] = CommonFun.ConvertToDecimal(row["FQty"]);
                // The set quantity and every purchase or batch field of the row are sent empty or
                // zero.
                rowjson["mFSetQty"] = 0;
                rowjson["mFPrice"] = CommonFun.ConvertToDecimal(row["FPrice"]);
                // The line amount is price times quantity, so 2.5 × 4 gives 10.
                rowjson["mFAmount"] = CommonFun.ConvertToDecimal(row["FPrice"])
                    *CommonFun.ConvertToDecimal(row["FQty"]);
                rowjson["mFRemark"] = "";
                rowjson["mFEntryID_Pur"] = 0;
                rowjson["mFInterID_Pur"] = 0;
                rowjson["mFBillNo_Pur"] = "";
                rowjson["mFBatchNumber"] = "";
                rowjson["mFQty_Pur"] = 0;
                rowjson["mFWarranty"] = "";
                rowjson["mFMakedate"] = "";
                goodrows.Add(rowjson);
            }
            mjson["goods_list"] = goodrows;
            try
            {
                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/Bill/SaveBillData_Ins";
                string postData = @"mdatajson={0}";
                string json = PluSoft.Utils.JSON.Encode(mjson);
                // The encoded JSON is passed through CommonFun.GetValidJson before posting.
                json = CommonFun.GetValidJson(json);
                // The format string has only {0}, so the extra shop_appid argument has no effect.
                // The token already travels inside the JSON.
                postData = string.Format(postData, json, shop_appid);

                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row1 = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // This endpoint reports its text in "Status" and marks success with a positive
                // "id", unlike the save endpoints.
                msg = CommonFun.ConvertToString(row1["Status"]);
                if (CommonFun.ConvertToInt(row1["id"]) > 0)
                {
                    mResult = 1;
                    return row1;
                }
            }
            catch (Exception ex)
            {
                // A failure such as a network error or a reply that is not JSON puts the exception
                // text into msg.
                msg = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// 添加盘点单据
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="mKinterID"></param>
        /// <param name="remark"></param>
        /// <param name="detailed"></param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable AddInventory(string shop_appid, long mKinterID, string remark, 
            ArrayList detailed, ref int mResult, ref string msg)
        {
            // Returns null for a null detail list before anything is read from the token.
            if (detailed == null) return null;
            long FStockID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.StockID);
            // The user id from the token becomes FBillerID, so the count is recorded against the
            // logged-in user.
            long userID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.UserID);
            Hashtable mjson = new Hashtable();
            mjson["KInterID"] = mKinterID;
            mjson["FBillNo"] = "";
            mjson["FSystemAppID"] = shop_appid;
            mjson["FBillerID"] = userID;
            mjson["FStockID"] = FStockID;
            // Stock-count documents are always type 4, in the logged-in store, with the current
            // user as biller.
            mjson["FDataType"] = 4;
            mjson["FDate"] = DateTime.Now.ToString("yyyy-MM-dd");
            mjson["FRemark"] = remark;
            mjson["FContent"] = "";
            ArrayList goodrows = new ArrayList();
            foreach (Hashtable row in detailed)
            {
                Hashtable rowjson = new Hashtable();
                // Row ids and row numbers are sent as 0, and the server assigns them.
                rowjson["mFInterID"] = 0;
                rowjson["mFRowNo"] = 0;
                rowjson["mFItemID"] = CommonFun.ConvertToInt(row["FGoodsID"]);
                rowjson["mFQty"] = CommonFun.ConvertToDecimal(row["FQty"]);
                // Price and amount are zero because a stock count records quantities only.
                rowjson["mFPrice"] = 0;
                rowjson["mFAmount"] = 0;
                rowjson["mFRemark"] = "";
                goodrows.Add(rowjson);
            }
            mjson["goods_list"] = goodrows;
            try
            {
                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/Bill/SaveBillData_Stc";
                string postData = @"mdatajson={0}";
                string json = PluSoft.Utils.JSON.Encode(mjson);
                // The JSON is cleaned by GetValidJson, as in AddWarehous.
                json = CommonFun.GetValidJson(json);
                postData = string.Format(postData, json, shop_appid);

                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row1 = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // Success uses the same Status text and positive id rule as AddWarehous.
                msg = CommonFun.ConvertToString(row1["Status"]);
                if (CommonFun.ConvertToInt(row1["id"]) > 0)
                {
                    mResult = 1;
                    return row1;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported through msg, and the method returns null.
                msg = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="imgPath"></param>
        /// <param name="fPara"></param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable UploadImage(string shop_appid, string imgPath, string fPara, ref int mResult, ref string msg)
        {
            // Posts one local file as multipart form data to the cluster's upload endpoint and
            // returns the decoded reply.
            try
            {
                // The token goes in the query string because the body carries only the file part.
                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/Upload/UploadFile?mSystemAppID=" + shop_appid;
                HttpWebRequest httpRequest = WebRequest.Create(url) as HttpWebRequest;

                httpRequest.AllowAutoRedirect = true;
                httpRequest.Method = "POST";
                // The boundary is the current tick count in hex, so each upload gets a new one.
                string strBoundary = DateTime.Now.Ticks.ToString("X");
                httpRequest.ContentType = "multipart/form-data;charset=utf-8;boundary=" + strBoundary;

                // The body opens with a line break before the first boundary, and the closing
                // boundary ends with "--" as multipart requires.
                byte[] ipBeforeBoundaryByte = Encoding.UTF8.GetBytes("\r\n--" + strBoundary + "\r\n");
                byte[] ipEndBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + strBoundary + "--\r\n");

                //请求头部信息 
                int intIndex = imgPath.LastIndexOf("/");
                // Only the part after the last '/' is sent as the file name.
                string strFileName = imgPath.Substring(intIndex + 1);
                // fPara names the form field the server reads the file from. The content type is
                // always sent as application/octet-stream.
                StringBuilder sbHeader = new StringBuilder(string.Format("Content-Disposition:form-data;name=\"" + fPara + "\";filename=\"{0}\"\r\nContent-Type:application/octet-stream\r\n\r\n", strFileName));
                byte[] postHeaderBytes = Encoding.UTF8.GetBytes(sbHeader.ToString());
                // imgPath is a path on this server's disk, and opening it fails when the file is
                // absent, ending in the catch below.
                FileStream fs = new FileStream(imgPath, FileMode.Open, FileAccess.Read);
                // The whole file is read into memory before it is posted.
                byte[] bArr = new byte[fs.Length];
                fs.Read(bArr, 0, bArr.Length);
                fs.Close();
                // Getting the request stream starts the connection. The whole body is written
                // before GetResponse is called.
                Stream postStream = httpRequest.GetRequestStream();//准备POST
                postStream.Write(ipBeforeBoundaryByte, 0, ipBeforeBoundaryByte.Length);
                postStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);
                postStream.Write(bArr, 0, bArr.Length);
                postStream.Write(ipEndBoundaryBytes, 0, ipEndBoundaryBytes.Length);
                postStream.Close();

                //获取响应流
                HttpWebResponse httpWebResponse = httpRequest.GetResponse() as HttpWebResponse;
                Stream resStream = httpWebResponse.GetResponseStream();
                StreamReader sr = new StreamReader(resStream, System.Text.Encoding.UTF8);

                string response = sr.ReadToEnd();
                sr.Close();
                httpWebResponse.Close();
                // The reply must be a JSON object. Anything else fails the cast and returns null.
                Hashtable row = (Hashtable)PluSoft.Utils.JSON.Decode(response);
                if (CommonFun.ConvertToInt(row["status"]) > 0)
                {
                    mResult = 1;
                    msg = "文件上传成功";
                }
                // The parsed reply is returned even when its status is not positive. mResult shows
                // which case applies.
                return row;
            }
            catch (Exception)
            {
                // On any exception mResult and msg are left as the caller passed them.
                return null;
            }
        }

        /// <summary>
        /// 出入库单据审核
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="bill_id"></param>
        /// <param name="bill_type"></param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable SetBillAudit(string shop_appid, long bill_id, int bill_type, ref int mResult, ref string msg)
        {
            // Audits a bill through pr_ic_CheckBillData, recording the logged-in user as the
            // auditor.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            long userID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.UserID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr = @"exec pr_ic_CheckBillData @mKInterID,@mUserID,@mCoprID,@mDataType";
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@mKInterID", SqlDbType.BigInt, bill_id);
            pList.Add("@mUserID", SqlDbType.BigInt, userID);
            pList.Add("@mCoprID", SqlDbType.Int, mCorpID);
            // The bill type is bound as varchar, even though it is an int here.
            pList.Add("@mDataType", SqlDbType.VarChar, bill_type);
            ArrayList list = DBHelper.Select(sqlstr, pList.Get_List(), clusterConn);
            if (list != null && list.Count > 0)
            {
                Hashtable row = list[0] as Hashtable;
                // The returned KInterID is compared with the requested bill id to decide success.
                long ID = CommonFun.ConvertToInt(row["KInterID"]);
                // The procedure echoes the bill id when the audit succeeds. Any other id means
                // FStatus holds the reason.
                if (ID == bill_id)
                {
                    mResult = 1;
                    msg = "单据审核成功!";
                }
                else
                {
                    mResult = 0;
                    msg = CommonFun.ConvertToString(row["FStatus"]);
                }
                // The procedure's row is returned in both cases, so the caller gets FStatus on
                // failure as well.
                return list[0] as Hashtable;
            }
            return null;
        }

        /// <summary>
        /// 获取单据详情
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="bill_type"></param>
        /// <param name="bill_id"></param>
        /// <returns></returns>
        public static Hashtable GetBillData(string shop_appid, int bill_type, long bill_id)
        {
            try
            {
                // Reads a bill's full data through the cluster web application instead of a
                // procedure.
                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/Bill/GetBillData";
                string postData = @"mSystemAppID={0}&mBillID={1}&mDataType={2}";
                // All three values are written straight into the form text by string.Format.
                postData = string.Format(postData, shop_appid, bill_id, bill_type);
                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // The decoded reply is returned without a status check, so the caller has to read
                // it.
                return row;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 获取条码商品资料
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="mCode"></param>
        /// <returns></returns>
        public static Hashtable GetSysGoodByCode(string shop_appid, string mCode, ref int mResult, ref string msg)
        {
            try
            {
                // The barcode service address comes from the BarcodeUrl application setting, with
                // a fixed fallback when the setting is missing.
                string url = (System.Configuration.ConfigurationManager.AppSettings["BarcodeUrl"] ?? "http://barcode.example") + "/Home/GetSysGoodByCode";
                string postData = @"mSystemAppID={0}&mCode={1}";
                // The token and the barcode are sent as form fields mSystemAppID and mCode.
                postData = string.Format(postData, shop_appid, mCode);
                string result = MniMngService.HttpPostData(url, postData);
                // Any non-empty reply counts as success before it is parsed. A parse failure still
                // returns null.
                if (!string.IsNullOrEmpty(result))
                {
                    mResult = 1;
                    msg = "获取成功";
                }
                // The reply is returned as decoded, and no status field is checked.
                Hashtable row = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                return row;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 盘点审核
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="type">1：仓库实盘 2：商品实盘 3：按仓库设定日期自动</param>
        /// <param name="mResult"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public static Hashtable SetInventoryAudit(string shop_appid, int type,ref int mResult, ref string msg)
        {
            try
            {
                // The cluster connection is needed by MniMngService.GetCheckBillJson, which builds
                // the count document for the chosen type.
                int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
                string clusterConn = SystemInfo.GetClusterConn(shop_appid);
                string url = SystemInfo.GetClusterHostUrl(shop_appid) + "/Bill/CheckStockBill";
                string postData = @"mdatajson={0}";
                // type follows the parameter comment above: 1 for a store count, 2 for a goods
                // count, 3 for the automatic count by store settings date.
                string json = MniMngService.GetCheckBillJson(shop_appid, type, clusterConn);
                // An empty document from GetCheckBillJson means there is no stock count to finish.
                if (json == "")
                {
                    msg = "没有可完成的盘点数据。";
                    mResult = 0;
                    return null;
                }
                // Only mdatajson is posted. The token is expected inside the JSON built by
                // GetCheckBillJson.
                postData = string.Format(postData, json);
                string result = MniMngService.HttpPostData(url, postData);
                Hashtable row1 = (Hashtable)PluSoft.Utils.JSON.Decode(result);
                // As with AddWarehous, Status holds the text and a positive id means success.
                msg = CommonFun.ConvertToString(row1["Status"]);
                if (CommonFun.ConvertToInt(row1["id"]) > 0)
                {
                    mResult = 1;
                    return row1;
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// 下单
        /// </summary>
        /// <param name="FCorpID"></param>
        /// <param name="FUserID"></param>
        /// <param name="Money"></param>
        /// <param name="mYears"></param>
        /// <param name="msg"></param>
        /// <param name="type"></param>
        public static string SaveRenewalsOrder(int FCorpID, int FUserID, decimal Money, int mYears, ref string msg,int type
            ,string shop_appid)
        {
            try
            {
                // The token is read for the top corp and the cluster connection. The corp and user
                // to bill come from the arguments.
                int mTopCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.TopCorpID);
                string clusterConn = SystemInfo.GetClusterConn(shop_appid);
                //获取订单编号
                string sqlstr = string.Format(@"exec Pr_GetBillOrderNoMore 5,{0},{1}", FCorpID, FUserID);
                DataTable ctable = DBHelper.GetDataTable(sqlstr, clusterConn);
                if (ctable == null || ctable.Rows.Count == 0)
                {
                    msg = "充值生成订单失败";
                    return "";
                }
                // type 2 gives an SMS service name. For example Money 100 and mYears 1250 name the
                // order as 100 yuan for 1250 messages.
                string Name = "小程序商户续费";
                // For SMS orders, Money is the price in yuan and mYears is the number of messages.
                if (type == 2) Name = string.Format("短信服务费:{0}元,{1}条短信", Money, mYears);
                // The bill number is read from the procedure's first row and becomes the order
                // number used in every later payment step.
                string BillNo = CommonFun.ConvertToString(ctable.Rows[0]["FBillNo"]);
                int pos = 1;//扩展商家
                //保存订单信息
                sqlstr = @"insert into y_iPay(FCorpID,FBillNo,FMoney,FProductName,FYear,FPay,FCreateTime,FPos,FBServer,FTrade_no,FUserID,FAssType,FCartJson,FType,FMall)
                            values(@CorpID,@BillNo,@Money,@Name,@Year,@FPay,getdate(),@Pos,@server,@tradeNo,@UserID,@AssType,@cartJson,@FType,1)";
                SqlParameterList pList = new SqlParameterList();
                pList.Add("@BillNo", SqlDbType.VarChar, BillNo);
                pList.Add("@Money", SqlDbType.Decimal, Money);
                pList.Add("@Name", SqlDbType.VarChar, Name);
                pList.Add("@Year", SqlDbType.Int, mYears);
                pList.Add("@FPay", SqlDbType.Int, 0);
                pList.Add("@CorpID", SqlDbType.Int, FCorpID);
                pList.Add("@UserID", SqlDbType.BigInt, FUserID);
                pList.Add("@Pos", SqlDbType.Int, pos);
                pList.Add("@server", SqlDbType.Int, 1);
                pList.Add("@tradeNo", SqlDbType.VarChar, "");
                pList.Add("@AssType", SqlDbType.Int, 0);
                pList.Add("@cartJson", SqlDbType.VarChar, "");
                // FType keeps the order kind, the same type that SetRepeatQueryPay_Thread checks
                // later.
                pList.Add("@FType", SqlDbType.Int, type);
                DBHelper.ExeSQL(sqlstr, pList.Get_List(), clusterConn);
                // The bill number is returned only after the insert has run. An exception on the
                // insert returns an empty string with msg set.
                return BillNo;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return "";
            }
        }

        /// <summary>
        /// 获取续费列表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <returns></returns>
        public static ArrayList GetRenewals(string shop_appid) 
        {
            // Lists the corp's app centre products and marks each one as checked or not for the
            // renewal screen.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            // The corp's products are refreshed before the app centre list is read.
            string sqlstr1 = string.Format(@"exec pr_bi_SetCorpProdcutAuto {0} exec pr_bi_GetCorpAppCenter {0},'',1", mCorpID);
            ArrayList list = DBHelper.Select(sqlstr1, clusterConn);
            ArrayList resultList = new ArrayList();
            foreach(Hashtable pro in list)
            {
                bool isChecked = false;
                // Products with FAppType 0 start checked, and all others start unchecked.
                if (CommonFun.ConvertToInt(pro["FAppType"]) == 0) isChecked = true;
                pro["checked"] = isChecked;
                resultList.Add(pro);
            }
            return resultList;
        }

        /// <summary>
        /// 获取短信续费列表
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <returns></returns>
        public static Hashtable GetSmsData(string shop_appid)
        {
            // Returns the corp's SMS row with three fixed bundles attached under detail.
            int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string clusterConn = SystemInfo.GetClusterConn(shop_appid);
            string sqlstr1 = string.Format(@"exec pr_bi_GetCorpSMS {0}", mCorpID);
            ArrayList list = DBHelper.Select(sqlstr1,clusterConn);
            // A corp without an SMS row gets null and no bundle list.
            if (list.Count == 0) return null;
            Hashtable corpsms = list[0] as Hashtable;
            ArrayList details = new ArrayList();
            // The bundles are fixed here. FQty and FExplain are separate values and are shown
            // exactly as given.
            details.Add(GetSmsDetail(1, "100元", 1250, 100, "1000条"));
            details.Add(GetSmsDetail(2, "200元", 2600, 200, "2500条+赠送100条"));
            details.Add(GetSmsDetail(3, "300元", 3900, 300, "3750条+赠送150条"));
            corpsms["detail"] = details;
            return corpsms;
        }
        /// <summary>
        /// Builds one SMS bundle row with the given id, display name, message count, price and
        /// explanation.
        /// </summary>
        public static Hashtable GetSmsDetail(int FItemID,string FName,int FQty,int FAmount,string FExplain)
        {
            // Hashtable.Add throws on a duplicate key, but each key here is added once.
            Hashtable row = new Hashtable();
            row.Add("FItemID", FItemID);
            row.Add("FName", FName);
            row.Add("FQty",FQty);
            row.Add("FAmount", FAmount);
            row.Add("FExplain", FExplain);
            return row;
        }

        /// <summary>
        /// Starts the payment poll and returns at once. The thread is a foreground thread by
        /// default, so it keeps the process alive until the poll ends. The lambda captures rows, so
        /// the thread uses the caller's list object.
        /// </summary>
        public static void SetRepeatQueryPay(ArrayList rows, string order_no,int business_id,int FYears,int type, string shop_appid)
        {
            // The poll runs on its own thread with a 512 KB stack, so the request returns at once.
            // The thread is named after the order number, which makes it identifiable in a
            // debugger.
            Thread thread = new Thread(() => SetRepeatQueryPay_Thread(rows, order_no, business_id, FYears, type, shop_appid), 1024 * 512);
            thread.Name = string.Format("Thread{0}", order_no);
            thread.Start();
        }
        /// <summary>
        /// Background poll for a payment result. It waits 10 s, then queries once per 10 s. It
        /// stops after the first successful query, or after the check made with mCount 13, which is
        /// 14 queries and about 150 s in all. Every exception ends the poll silently, and nothing
        /// is reported back to the caller.
        /// </summary>
        public static void SetRepeatQueryPay_Thread(ArrayList rows, string order_no, int business_id, 
            int FYears, int type, string shop_appid)
        {
            // bFlag ends the loop, either after a successful query or once the count limit is
            // reached.
            bool bFlag = true;
            // Both the first wait and the gap between queries are 10000 ms.
            int sleep = 10 * 1000;
            int mCount = 0;
            try
            {
                Thread.Sleep(sleep);
                while (bFlag)
                {
                    Hashtable rowOrder = new Hashtable();
                    // SxfPayCommon.Query fills rowOrder with the order's data when it returns
                    // true, and the transaction id is read from that.
                    bool bQuery = SxfPayCommon.Query(order_no, business_id, ref rowOrder);
                    if (bQuery)
                    {
                        // The payment transaction id is stored with the settlement, as FPayID for
                        // SMS and FPayID in y_iPay for software.
                        string payID = CommonFun.ConvertToString(rowOrder["transactionId"]);
                        bFlag = false;
                        // Type 2 is an SMS bundle order. Every other type is treated as a software
                        // renewal, and rows carries the products chosen for it.
                        if (type == 2)
                        {
                            // The result of PaySMS is not checked, so a failed recharge ends the
                            // poll the same as a successful one.
                            PaySMS(shop_appid, order_no, payID);
                        }
                        else
                        {
                            // business_id is passed on as the corp id, so the caller must pass the
                            // corp that owns the order.
                            SetSoftwareService(rows, order_no, business_id, payID, FYears);
                        }
                    }
                    // The limit is tested before the increment. Queries therefore run with mCount
                    // 0 through 13, and the loop still sleeps once more after the last query
                    // before it exits.
                    if (mCount > 12) bFlag = false;
                    mCount++;
                    // The sleep after the last pass delays the thread's exit but starts no further
                    // query.
                    Thread.Sleep(sleep);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 短信购买
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <param name="BillNo"></param>
        /// <param name="payID"></param>
        /// <returns></returns>
        public static bool PaySMS(string shop_appid,string BillNo,string payID)
        {
            try
            {
                // The token gives the cluster connection, and the bill number and payment id drive
                // the recharge.
                int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
                string clusterConn = SystemInfo.GetClusterConn(shop_appid);
                // pr_bi_RechargeSMS receives the bill number and the payment id and returns a row
                // with retvalue.
                string sqlstr = "exec pr_bi_RechargeSMS @FBillNo,@FPayID";
                SqlParameterList pList = new SqlParameterList();
                pList.Add("@FBillNo", SqlDbType.VarChar, BillNo);
                pList.Add("@FPayID", SqlDbType.VarChar, payID);
                DataTable dt = DBHelper.GetDataTable(sqlstr, pList.Get_List(), clusterConn);
                // A null table or no row is treated as a failed recharge.
                if (dt == null) return false;
                if (dt.Rows.Count == 0) return false;
                // A positive retvalue from the recharge procedure means the SMS count was added.
                if (CommonFun.ConvertToInt(dt.Rows[0]["retvalue"]) > 0) return true;
                return false;
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 更新软件授权数据
        /// </summary>
        /// <param name="order_no"></param>
        /// <param name="mCorpID"></param>
        /// <param name="transactionId"></param>
        /// <returns></returns>
        public static bool SetSoftwareService(ArrayList rows,string order_no, int mCorpID,string transactionId,int years)
        {
            try
            {
                // fItemID is filled by ExistsNoPayItem with the y_iPay row id that this settlement
                // marks as paid.
                long fItemID=0;
                // Settlement proceeds only when exactly one unpaid y_iPay row matches the bill
                // number and corp. Once that row has FPay=1, a second result for the same order
                // returns false, so time is never added twice.
                if (!ExistsNoPayItem(order_no, mCorpID, ref fItemID)) return false;
                // The connection comes from the corp id, because the polling thread has only the
                // corp and no token.
                string clusterConn = SystemInfo.GetClusterConn(mCorpID);
                List<DBHelper.CommandInfo> cmdList = new List<DBHelper.CommandInfo>();
                // The new end time starts from the later of now and the current FEndTime. A
                // licence that has already expired restarts today. A one-year renewal of a licence
                // with 3 months left ends 15 months from now.
                string sqlstr = string.Format(@"declare @time datetime
                        select @time=case when FEndTime<=getdate() then getdate() else FEndTime end from t_corpration where FItemID={3}
                        update y_iPay set FPay=1,FPayID=@FTransactionID,FPayTime=getdate() where FItemID={0}
                        update t_corpration set FEndTime=dateadd({1},{2},@time) where FItemID={3}
                        ", fItemID, "year", years, mCorpID);
                SqlParameterList payParams = new SqlParameterList();
                // A null transaction id is stored as an empty string.
                payParams.Add("@FTransactionID", SqlDbType.VarChar, transactionId ?? "");
                DBHelper.CommandInfo cmdInfo = new DBHelper.CommandInfo(sqlstr, payParams.Get_List());
                cmdList.Add(cmdInfo);
                // Each product's end date is extended from the later of now and its latest
                // FEndDate, and a detail row is recorded that links it to the y_iPay row. isnull
                // makes a product with no earlier row count from now.
                sqlstr = @"declare @FDetailID bigint  declare @endtime datetime
                        exec dbo.pr_bi_GetMaxAutoID 't_CorpProductDetail','FDetailID',1,@FDetailID out 
                        select @endtime= case when isnull(max(FEndDate),getdate())<=getdate() then getdate() else max(FEndDate) end 
                        from t_CorpProduct where FCorpID=@FCorpID and FProductID=@FProductID 
                        insert into t_CorpProductDetail(FDetailID,FCorpID,FPayID,FProductID,FDate,FEndDate) 
                        values(@FDetailID,@FCorpID,@FPayID,@FProductID,getdate(),dateadd({0},@FTime,@endtime) )                            
                        update t_CorpProduct set FDetailID=@FDetailID,FEndDate=dateadd({0},@FTime,@endtime) 
                        where FCorpID=@FCorpID and FProductID=@FProductID ";
                string sql = "";
                SqlParameterList pList;
                DBHelper.CommandInfo cmd;
                // rows comes from the client and holds the product rows sent with the order.
                foreach (Hashtable row in rows)
                {
                    // Only rows the client marked checked are charged. GetRenewals sets checked
                    // for rows whose FAppType is 0.
                    if (!CommonFun.ConvertToBoolean(row["checked"])) continue;
                    // The product id is the row's FItemID, matching the rows GetRenewals returns.
                    int mFProductID = CommonFun.ConvertToInt(row["FItemID"]);
                    pList = new SqlParameterList();
                    pList.Add("@FCorpID", SqlDbType.Int, mCorpID);
                    pList.Add("@FPayID", SqlDbType.BigInt, fItemID);
                    pList.Add("@FProductID", SqlDbType.BigInt, mFProductID);
                    // @FTime is the number of years added to the product's end date.
                    pList.Add("@FTime", SqlDbType.Int, years);
                    // Only the first pass finds the {0} placeholder. After that the text has no
                    // placeholder left, so later Format calls leave it unchanged.
                    sqlstr = string.Format(sqlstr, "year");
                    cmd = new DBHelper.CommandInfo(sqlstr, pList.Get_List());
                    cmdList.Add(cmd);
                    // Products 1, 2, 4 and 7 each add a terminal record without a terminal number.
                    // It runs for the paid years from today, not from any earlier end date.
                    if (mFProductID == 2 || mFProductID == 1 || mFProductID == 4 || mFProductID == 7)
                    {
                        // The terminal insert for products 1, 2, 4 and 7 sets no terminal number.
                        sql = "insert into t_POSTerminal(FCorpID,FCreateTime,FEndTime) values(@FCorpID,getdate(),dateadd({0},@year,getdate()))";
                        sql = string.Format(sql, "year");
                        pList = new SqlParameterList();
                        pList.Add("@FCorpID", SqlDbType.Int, mCorpID);
                        pList.Add("@year", SqlDbType.Int, years);
                        cmd = new DBHelper.CommandInfo(sql, pList.Get_List());
                        cmdList.Add(cmd);
                    }
                    // Product 6 adds a terminal labelled MobileTerminal for the paid years.
                    if (mFProductID == 6)
                    {
                        sql = @"insert into t_POSTerminal(FCorpID,FCreateTime,FEndTime,FTerminalNo) 
                                        values(@FCorpID,getdate(),dateadd({0},@year,getdate()),'MobileTerminal')";
                        sql = string.Format(sql, "year");
                        pList = new SqlParameterList();
                        pList.Add("@FCorpID", SqlDbType.Int, mCorpID);
                        pList.Add("@year", SqlDbType.Int, years);
                        cmd = new DBHelper.CommandInfo(sql, pList.Get_List());
                        cmdList.Add(cmd);
                    }
                    // Product 24 adds a terminal labelled MarketingTerminal.
                    if (mFProductID == 24)
                    {
                        sql = @"insert into t_POSTerminal(FCorpID,FCreateTime,FEndTime,FTerminalNo) 
                                        values(@FCorpID,getdate(),dateadd({0},@year,getdate()),'MarketingTerminal')";
                        sql = string.Format(sql, "year");
                        pList = new SqlParameterList();
                        pList.Add("@FCorpID", SqlDbType.Int, mCorpID);
                        pList.Add("@year", SqlDbType.Int, years);
                        cmd = new DBHelper.CommandInfo(sql, pList.Get_List());
                        cmdList.Add(cmd);
                    }
                    // Product 25 adds a terminal labelled AndroidTerminal.
                    if (mFProductID == 25)
                    {
                        sql = @"insert into t_POSTerminal(FCorpID,FCreateTime,FEndTime,FTerminalNo) 
                                        values(@FCorpID,getdate(),dateadd({0},@year,getdate()),'AndroidTerminal')";
                        sql = string.Format(sql, "year");
                        pList = new SqlParameterList();
                        pList.Add("@FCorpID", SqlDbType.Int, mCorpID);
                        pList.Add("@year", SqlDbType.Int, years);
                        cmd = new DBHelper.CommandInfo(sql, pList.Get_List());
                        cmdList.Add(cmd);
                    }
                }
                // After the product dates change, pr_bi_SetCorpProdcutAuto is queued last, the
                // same procedure GetRenewals runs before listing products.
                sql = "exec pr_bi_SetCorpProdcutAuto @FCorpID";
                pList = new SqlParameterList();
                pList.Add("@FCorpID", SqlDbType.Int, mCorpID);
                cmd = new DBHelper.CommandInfo(sql, pList.Get_List());
                cmdList.Add(cmd);
                // Every command runs in one transaction on the corp's cluster. The payment flag,
                // the corp end time and the product dates are stored together or not at all.
                DBHelper.ExecuteSqlTran(cmdList, clusterConn);
            }
            catch (Exception)
            {
                // Any exception returns false, and the polling thread ignores the return value.
                return false;
            }
            // true is returned once ExecuteSqlTran completes without throwing.
            return true;
        }

        /// <summary>
        /// 检查是否存在未支付项
        /// </summary>
        /// <param name="order_no"></param>
        /// <param name="mCorpID"></param>
        /// <returns></returns>
        private static bool ExistsNoPayItem(string order_no, int mCorpID,ref long mPayID)
        {
            // The FPay=0 condition is what makes settlement one-time. The count of matching rows
            // must be exactly 1, and zero or several rows both return false.
            string sqlstr = "select FItemID from y_ipay where FBillNo=@FBillNo and FCorpID =@FCorpID and FPay=0";
            // The lookup runs on the corp's cluster, the same connection SaveRenewalsOrder used
            // for the insert.
            string clusterConn = SystemInfo.GetClusterConn(mCorpID);
            SqlParameterList pList = new SqlParameterList();
            pList.Add("@FBillNo", SqlDbType.VarChar, order_no);
            pList.Add("@FCorpID", SqlDbType.Int, mCorpID);
            DataTable dt = DBHelper.GetDataTable(sqlstr, pList.Get_List(), clusterConn);
            if (dt == null || dt.Rows.Count == 0)
                return false;
            else if (dt.Rows.Count == 1)
            {
                // The only unpaid row's FItemID is passed back by ref for the settlement batch to
                // mark.
                mPayID = CommonFun.ConvertToBigInt(dt.Rows[0]["FItemID"]);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// This is read once when the type is loaded. If the key is missing, the first use of this
        /// class fails with a type initializer error.
        /// </summary>
        public static string AlmeBexUrl = System.Configuration.ConfigurationManager.AppSettings["AlmeBexUrl"].ToString();
    }
}

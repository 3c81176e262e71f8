/*
 * Implements the member-facing back end of a mini-program shop on SQL Server, through static
 * methods that mostly query or change rows through DBHelper. OnLogin is the entry point. It
 * resolves a store from a scene key, calls GetUserInfo to swap a login code for openid and unionid
 * and make sure a t_UserWeixin row exists, then runs a login procedure and packs its three result
 * tables with a SystemAppID token built by WxSystemInfo. Later calls pass that token back so that
 * GetMemberData and the deposit queries can read the corp and member ids out of it. Other methods
 * read deposit, point and timed-card records, using GetSelectPageSQL for paging where needed. The
 * rest create zero-amount mall orders that Get_Order_Payment later lists, poll a payment provider
 * on a worker thread, and load goods details.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Threading;
using System.Text;
using WelleNex.Model;
using System.Net.Http;
using System.Net.Http.Headers;

namespace WelleNex.BLL
{
    /// <summary>
    /// Holds no fields, so every method depends only on its arguments and on the connection strings
    /// exposed by DBHelper and SystemInfo.
    /// </summary>
    public class MemberCardService
    {

        /// <summary>
        /// Returns null with status 0 when the scene matches no store, the code cannot be resolved,
        /// or the login procedure returns fewer than three tables or an empty member table. It
        /// returns an empty ArrayList when no t_UserWeixin row matches; in that case status and
        /// message keep whatever values the caller passed in. On success it returns a Hashtable and
        /// sets status to 1.
        /// </summary>
        public static Object OnLogin(String appid, String code, String scene, ref String message, ref int status)
        {
            SystemAppModel info = new SystemAppModel();

            string openId = "";
            string uid = "";
            string unionid = "";
            int CorpId = 0;

            // The scene value is the store's FBusinessKey. Only the first matching row's FItemID
            // is used; its other columns are read and then ignored.
            ArrayList corps = DBHelper.Select("select FItemID as CorpId,FStockID,FParentID,FName as StoreName,FAdvUrl       from  t_Corpration where FBusinessKey=@scene", new List<SqlParameter> { new SqlParameter("@scene", scene) }.ToArray(), DBHelper.ConnMaster);

            if (corps.Count > 0)
            {
                CorpId = CommonFun.ConvertToInt((corps[0] as Hashtable)["CorpId"]);
            }
            else
            {
                status = 0;
                message = "查询不到店铺~";
                return null;
            }
            // GetUserInfo returns the openid through the uid argument. It also inserts a
            // t_UserWeixin row for a unionid it has not seen before, so the select below normally
            // finds a row.
            if (!GetUserInfo(appid, code, ref uid, ref unionid, ref message, CorpId, DBHelper.ConnMaster))
            {
                status = 0;
                message = "code解析失败";
                return null;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT " +
                " [FItemID]" +
                  ",[FOpenID]" +
                  ",[FCorpID]" +
                  ",[FUserID]" +
                  ",[FCreateTime]" +
                  ",[FLoginTime]" +
                  ",[FPhone]" +
                  ",[FUnionID]" +
                  ",[FNiName]" +
                  ",[FGender]" +
                  ",[FCity]" +
                  ",[FProvince]" +
                  ",[FCountry]" +
                  ",[FAvatarUrl]" +
                  ",[FHostID]" +
                  ",[FSettingID]" +
                  ",[FStockID]" +
                  ",[FMemberID] " +
                " FROM [WelbeTor].[dbo].[t_UserWeixin] where [FUnionID] = @FUnionID and  FCorpID>0  ");
            // CorpId is always above zero here, because a failed store lookup has already
            // returned, so the user row must belong to the resolved store.
            if (CorpId > 0)
            {
                sb.Append(" and FCorpID = " + CorpId);
            }

            List<SqlParameter> parameter = new List<SqlParameter> { new SqlParameter("@FUnionID", unionid) };

            ArrayList rows = DBHelper.Select(sb.ToString(), parameter.ToArray(), DBHelper.ConnMaster);

            if (rows.Count == 0)
            {
                return new ArrayList();
            }


            // Only the first matching row is used. Its phone and stock id are passed on to the
            // login procedure.
            Hashtable row = rows[0] as Hashtable;

            String Phone = row["FPhone"] as String;
            int? UserId = row["FUserID"] as int?;
            // FItemID must come back as a boxed long. The later (long) casts on WeixinId and
            // StockID take the nullable values as they are.
            long? WeixinId = row["FItemID"] as long?;

            long? StockID = row["FStockID"] as long?;
            int CorpID = CommonFun.ConvertToInt(row["FCorpID"]);


            Hashtable data = new Hashtable();

            status = 1;
            message = "登录成功";
            info.FCorpID = CorpID;
            info.FUserID = UserId == null ? 0 : (int)UserId;
            info.FOwnerID = 0;
            info.FWeixinID = (long)WeixinId;

            // Picks the database host whose FMinCorpID..FMaxCorpID range contains the parent corp
            // id, or the corp id itself when no parent id is above zero. For example, corp 57
            // matches a row with range 1..100.
            string strSql = @"SELECT FDbHostIP,FDbSplit,FDbHostNetIP FROM t_CorpHost where FMinCorpID <= {0} and FMaxCorpID >= {0}";
            if (info.FParentID > 0)
                strSql = string.Format(strSql, info.FParentID);
            else
                strSql = string.Format(strSql, info.FCorpID);
            ArrayList hosts = DBHelper.Select(strSql, DBHelper.ConnMaster);
            if (hosts.Count > 0)
            {
                Hashtable host = (Hashtable)hosts[0];
                info.FHostIP = CommonFun.ConvertToString(host["FDbHostIP"]);
                info.FDbSplit = CommonFun.ConvertToString(host["FDbSplit"]);
                // With DBHelper.DebugFlag set, the host's network address replaces the internal
                // one.
                if (DBHelper.DebugFlag) info.FHostIP = CommonFun.ConvertToString(host["FDbHostNetIP"]);
            }

            string clientRemoteIP = "";
            // The procedure must return three tables: 0 is the login or user data, 1 is store
            // data, 2 is member data. Only the third must be non-empty for the login to go on.
            string spName = "Exec pr_min_GetMemberLogin @FWxAppID,@FUnionID,@FOpenID,@FPhone,@FAvatarUrl,@FNickName,@FStockID";
            SqlParameterList loginPara = new SqlParameterList();
            loginPara.Add("@FWxAppID", SqlDbType.VarChar, appid);
            loginPara.Add("@FUnionID", SqlDbType.VarChar, unionid);
            loginPara.Add("@FOpenID", SqlDbType.VarChar, uid);
            loginPara.Add("@FPhone", SqlDbType.VarChar, Phone);
            // The avatar argument receives clientRemoteIP, which is an empty string here. The
            // phone number is used both as the phone and as the nickname.
            loginPara.Add("@FAvatarUrl", SqlDbType.VarChar, clientRemoteIP);
            loginPara.Add("@FNickName", SqlDbType.VarChar, Phone);
            loginPara.Add("@FStockID", SqlDbType.BigInt, StockID);

            DataSet ds = DBHelper.GetDataSet(spName, loginPara.Get_List(), DBHelper.ConnMaster);
            if (ds == null || ds.Tables.Count < 3 || ds.Tables[2].Rows.Count == 0)
            {
                status = 0;
                message = "会员信息不存在";
                return null;
            }
            DataTable dt = ds.Tables[0];
            DataTable dt1 = ds.Tables[1];
            DataTable dt2 = ds.Tables[2];
            // The member id is taken from the first row of the member table and is used in both
            // SystemAppID calls below.
            long memberId = CommonFun.ConvertToBigInt(dt2.Rows[0]["MemberId"]);
            info.FMemberID = memberId;
            // 设置SystemAppID
            String newSystemAppID = WxSystemInfo.SetSystemAppID(0, CorpID, (long)StockID, (long)WeixinId, memberId, "");

            // When both the user table and the store table have rows, the token is rebuilt from
            // the first user row's setting, corp, stock and member ids. The WeixinId read earlier
            // is kept in place of that row's FItemID.
            if (dt.Rows.Count > 0 && dt1.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                int settingId = CommonFun.ConvertToInt(dr["FSettingID"]);
                int corpId = CommonFun.ConvertToInt(dr["FCorpID"]);
                long stockId = CommonFun.ConvertToBigInt(dr["FStockID"]);
                long memberidInLogin = CommonFun.ConvertToBigInt(dr["FMemberID"]);
                long weixinId = CommonFun.ConvertToBigInt(dr["FItemID"]);
                newSystemAppID = WxSystemInfo.SetSystemAppID(settingId, corpId, stockId, (long)WeixinId, memberidInLogin, "");
            }

            Hashtable hsResponse = new Hashtable();

            hsResponse["status"] = 1;
            hsResponse["msg"] = "登录成功";

            // The session, token and business-key fields are fixed strings here; only mSystemAppID
            // carries ids that later calls depend on.
            hsResponse["sessionId"] = "<session-token>";

            hsResponse["Token"] = "<session-token>";
            hsResponse["mSystemAppID"] = newSystemAppID;
            hsResponse["business_key"] = "<business-key>";
            // The three procedure tables are returned as lists of rows under data, stockdata and
            // memberdata.
            hsResponse["data"] = DBHelper.DataTable2ArrayList(dt);
            hsResponse["stockdata"] = DBHelper.DataTable2ArrayList(dt1);
            hsResponse["memberdata"] = DBHelper.DataTable2ArrayList(dt2);

            status = 1;
            message = "登录成功";

            return hsResponse;
        }

        /// <summary>
        /// Returns true when the code resolves to both ids, whether the user row already existed or
        /// has just been inserted. On false, message explains why, and any exception is caught and
        /// its text copied into message. Callers receive the openid through the openId argument.
        /// </summary>
        public static bool GetUserInfo(String appid, String code, ref String openId, ref String unionid ,ref String message, int CorpId, String connstr)
        {
            try
            {
                // The secret comes from t_MiniSetting by app id. An empty result stops the process
                // before any outside call is made.
                String secret = GetAppSecret(appid);
                if (string.IsNullOrEmpty(secret))
                {
                    message = "secret不能为空";
                    return false;
                }
                JObject joRespone = WxService.GetOpenIdByCode(code, appid, secret);
                unionid = CommonFun.GetJObjectValue(joRespone, "unionid");
                openId = CommonFun.GetJObjectValue(joRespone, "openid");
                // unionid is the lookup key below, so a reply without one is refused too.
                if (string.IsNullOrEmpty(openId) || string.IsNullOrEmpty(unionid))
                {
                    message = "code解析失败";
                    return false;
                }
                // The existence check looks only at the unionid, so a user already stored under
                // any corp counts as present and nothing is inserted.
                string sql = "SELECT FNiName FROM dbo.t_UserWeixin  where FUnionID=@FUnionID";
                SqlParameterList Parameters = new SqlParameterList();
                Parameters.Add("@FUnionID", SqlDbType.VarChar, unionid);
                DataTable dt = DBHelper.GetDataTable(sql, Parameters.Get_List(), connstr);
                if (dt.Rows.Count > 0)
                {
                    DataRow dr = dt.Rows[0];
                    return true;
                }
                // New users are inserted with FNiName set to the literal 0 and the given corp id,
                // or 52 when CorpId is zero or below.
                sql = "insert into t_UserWeixin(FCreateTime,FNiName,FCorpID,FUnionID) values(@FCreateTime,0,@CorpId,@FUnionID)";
                SqlParameterList Parameters2 = new SqlParameterList();
                Parameters2.Add("@FUnionID", SqlDbType.VarChar, unionid);
                Parameters2.Add("@FCreateTime", SqlDbType.DateTime2, DateTime.Now);
                Parameters2.Add("@FNiName", SqlDbType.VarChar, "李");
                Parameters2.Add("@CorpId", SqlDbType.Int, CorpId> 0 ? CorpId : 52);
                DBHelper.ExeSQL(sql, Parameters2.Get_List(), connstr);
                return true;
            }
            catch (Exception e)
            {
                message = e.Message;
                return false;
            }

        }
        /// <summary>
        /// Returns the first FAppSecret found for the app id, or an empty string when there is
        /// none.
        /// </summary>
        public static string GetAppSecret(String appid)
        {
            String sql = "select FAppSecret from t_MiniSetting where FAppID=@FAppID";
            SqlParameterList Parameters2 = new SqlParameterList();
            Parameters2.Add("@FAppID", SqlDbType.VarChar, appid);
            DataTable dt = DBHelper.GetDataTable(sql, Parameters2.Get_List(), DBHelper.ConnMaster);
            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                return CommonFun.ConvertToString(dr["FAppSecret"]);
            }
            return "";
        }
        /// <summary>
        /// 获取会员公司数据
        /// </summary>
        /// <param name="sSystemAppID"></param>
        /// <returns></returns>
        public static List<MemberDataResponse> GetMemberData(String sSystemAppID)
        {
            // Both ids are read from the SystemAppID token that OnLogin built.
            int mCorpID = WxSystemInfo.GetSystemAppID(sSystemAppID, WxSystemAppID.CorpID);
            int mMemberID = WxSystemInfo.GetSystemAppID(sSystemAppID, WxSystemAppID.MemberID);
            var result = GetMemberDataByID(mMemberID, mCorpID, sSystemAppID);
            return result;
        }
        /// <summary>
        /// Returns the procedure's rows mapped onto MemberDataResponse through a JSON round trip,
        /// or null if anything throws.
        /// </summary>
        public static List<MemberDataResponse> GetMemberDataByID(long mMemberID, int mCorpID, string shop_appid)
        {
            try
            {
                string strConn = SystemInfo.GetClusterConn(shop_appid);
                string spName = "Exec pr_min_GetMemberData @FMemberID,@FCorpID";
                SqlParameterList spParas = new SqlParameterList();
                spParas.Add("@FMemberID", SqlDbType.BigInt, mMemberID);
                spParas.Add("@FCorpID", SqlDbType.Int, mCorpID);

                // The query runs on the master connection. Each row Hashtable is serialized and
                // read back, so columns map to properties by name.
                ArrayList rows = DBHelper.Select(spName, spParas.Get_List(), DBHelper.ConnMaster);
                return JsonConvert.DeserializeObject<List<MemberDataResponse>>(JsonConvert.SerializeObject(rows));
            }
            catch (Exception)
            {

                return null;
            }
        }


        #region "其他功能接口"

        /// <summary>
        /// 获取公司参数
        /// </summary>
        /// <param name="hostid"></param>
        /// <param name="corpid"></param>
        /// <returns></returns>
        public static Hashtable SystemParam(string hostid, string corpid)
        {
            // Returns an empty Hashtable when the corp has no t_SystemPara row; otherwise the
            // table holds the program name and a background image URL.
            int CorpId = CommonFun.ConvertToInt(corpid);
            string strSql = "select FMiniProgramName,FMiniBGK from t_SystemPara where FCorpID=@FItemID";
            ArrayList rows = DBHelper.Select(strSql, new List<SqlParameter> { new SqlParameter("@FItemID", corpid) }.ToArray(),
                 DBHelper.ConnMaster);
            Hashtable ht = rows.Count > 0 ? (Hashtable)rows[0] : null;
            Hashtable hs = new Hashtable();
            if (ht != null)
            {
                hs.Add("FMiniProgramName", ht["FMiniProgramName"]);
                string FMiniBGK = CommonFun.ConvertToString(ht["FMiniBGK"]);
                // Drops everything up to and including the first "..". For example
                // "../upload/bg.png" becomes "/upload/bg.png", and the shop host prefix is then
                // added. An empty value stays empty and gets no prefix.
                if (FMiniBGK.IndexOf("..") >= 0)
                {
                    FMiniBGK = FMiniBGK.Substring(FMiniBGK.IndexOf("..") + 2);
                }
                if (!String.IsNullOrEmpty(FMiniBGK))
                    FMiniBGK = "http://erp.shop-host.example" + FMiniBGK;
                hs.Add("FMiniBGK", FMiniBGK);
            }
            return hs;
        }

        /// <summary>
        /// 预存款设置
        /// </summary>
        /// <param name="corpId"></param>
        /// <param name="sSystemAppID"></param>
        /// <returns></returns>
        public static List<t_MemberDepositGive> DepositGiveData(int corpId, int memberId, string sSystemAppID, int mDatatype = 0, string amount = "0")
        {
            string strSql = @"select FItemID,FAmount,FGiveAmt,FGivePoint
                        from t_MemberDepositGive
                        where FCorpID=@FCorpID and FState = 1 and FDeleted = 1 and FDataType=@FDatatype 
                        and GETDATE() between FBeginTime and FEndTime 
                        and (FClassID=0 or FClassID in (select FClassID from t_Member where FItemID=@FItemID)) ";
            // For data type 1 only the single best rule is returned, among rules whose FAmount
            // does not exceed the paid amount. With FAddingFlag set the gift scales with the
            // amount: a rule of 100 giving 10, paid 300, gives 10*(300/100) = 30. Without the flag
            // it gives 10. Rules are ordered by that gift, largest first.
            if (mDatatype == 1)
            {
                strSql = @"select top 1 FItemID,FAmount,
                            case when isnull(FAddingFlag,0)>0 then isnull(FGiveAmt,0)*(@FAmount/FAmount) else isnull(FGiveAmt,0) end  as FGiveAmt,FGivePoint
                            from t_MemberDepositGive
                            where FCorpID=@FCorpID and FState = 1 and FDeleted = 1 and FDataType=@FDatatype 
                            and GETDATE() between FBeginTime and FEndTime 
                            and (FClassID=0 or FClassID in (select FClassID from t_Member where FItemID=@FItemID)) 
                            and FAmount<=@FAmount
                            order by case when isnull(FAddingFlag,0)>0 then isnull(FGiveAmt,0)*(@FAmount/FAmount) else isnull(FGiveAmt,0) end desc";
            }
            // @FAmount is always bound, even for the plain query that does not use it.
            ArrayList rows = DBHelper.Select(strSql,
                                    new List<SqlParameter>{    new SqlParameter("@FCorpID",corpId),
                                                                new SqlParameter("@FItemID",memberId),
                                                                new SqlParameter("@FDatatype",mDatatype),
                                                                new SqlParameter("@FAmount",amount)
                                    }.ToArray(), DBHelper.ConnMaster);
            return JsonConvert.DeserializeObject<List<t_MemberDepositGive>>(JsonConvert.SerializeObject(rows));
        }


        /// <summary>
        /// 预存款消费
        /// </summary>
        /// <param name="memberId"></param>
        public static List<MemberDepositResponse> GetMemberDeposit(long memberId, int mDataType, String mDateStar, String mDateEnd, int pageIndex, int pageSize, string sSystemAppID)
        {
            // pageIndex is 0-based; GetSelectPageSQL pages from 1.
            int mCorpID = WxSystemInfo.GetSystemAppID(sSystemAppID, WxSystemAppID.CorpID);

            // This fragment must start with FROM, because GetSelectPageSQL puts it after both the
            // count and the field list.
            string strSql = @" FROM t_MemberDeposit where  FCorpID= @mCorpID  and FMemberID = @mMemberID   and FDataType= @mDataType ";
            List<SqlParameter> paras = new List<SqlParameter>{
                                    new SqlParameter("@PageSize",pageSize),
                                    new SqlParameter("@PageIndex",pageIndex + 1),
                                    new SqlParameter("@mCorpID",mCorpID),
                                    new SqlParameter("@mMemberID",memberId),
                                    new SqlParameter("@mDataType",mDataType)
                                    };
            // The date filter applies only when a start is given. The end value is then bound as
            // it stands, and both bounds are inclusive.
            if (mDateStar != null)
            {
                strSql += " and FDate>= @mDate1 and FDate<= @mDate2 ";
                paras.Add(new SqlParameter("@mDate1", mDateStar));
                paras.Add(new SqlParameter("@mDate2", mDateEnd));
            }
            // Rows are numbered by FDate, newest first, and each row also carries FRowId and the
            // total FRowCount.
            ArrayList rows = DBHelper.Select(GetSelectPageSQL("FDate", "*", strSql, false), paras.ToArray(), DBHelper.ConnMaster);
            return JsonConvert.DeserializeObject<List<MemberDepositResponse>>(JsonConvert.SerializeObject(rows));
        }

        /// <summary>
        /// Returns the corp's active, not deleted timed cards whose start-to-end window contains
        /// the present time, each joined to its store name. FSetQty is always 0.
        /// </summary>
        public static List<MemberTimeResponse> GetMemberTime(int stockId, int corpId, string shop_appid)
        {
            //获取取卡信息
            string strConn = SystemInfo.GetClusterConn(shop_appid);
            List<MemberTimeResponse> mtr;

            string strSql = "SELECT a.*, 0 AS FSetQty,s.FName AS StockName FROM dbo.t_MemberTime AS a INNER JOIN\r\n                        dbo.t_Stock AS s ON a.FStockID = s.FItemID where (a.FCorpID = @FCorpID) AND (a.FDeleted = 1) \r\n                        AND (a.FState = 0) AND (GETDATE() BETWEEN a.FStartDate AND a.FEndDate)";
            List<SqlParameter> paras = new List<SqlParameter> { new SqlParameter("@FCorpID", corpId) };

            ArrayList rows = DBHelper.Select(strSql, paras.ToArray(), DBHelper.ConnMaster);
            mtr = JsonConvert.DeserializeObject<List<MemberTimeResponse>>(JsonConvert.SerializeObject(rows));
            if (mtr != null && mtr.Count > 0)
            {
                mtr.ForEach(r =>
                {
                    // Type 0 gets a fixed no-day-limit text, type 1 a text holding FEffectDays,
                    // and type 2 the start and end dates as yyyy-MM-dd. Any other type leaves
                    // FCardTypeDesc unset.
                    switch (r.FCardType)
                    {
                        case 0:
                            r.FCardTypeDesc = "不限制天数";
                            break;
                        case 1:
                            r.FCardTypeDesc = string.Format("自购买之日起{0}天内有效", r.FEffectDays.ToString());
                            break;
                        case 2:
                            r.FCardTypeDesc = string.Format("{0} {1}", r.FStartDate.ToString("yyyy-MM-dd"), r.FEndDate.ToString("yyyy-MM-dd"));
                            break;

                    }
                });
            }
            return mtr;
        }

        /// <summary>
        /// Pages a member's point records, newest FEntryID first, and returns the raw row
        /// Hashtables.
        /// </summary>
        public static ArrayList GetMemberPoint(String hostId, String memberId, String pageIndex, String pageSize, string sSystemAppID)
        {
            // These conversions throw on text that is not numeric, which stops the call before any
            // query runs.
            int pageNum = Convert.ToInt32(pageIndex);
            int rows = Convert.ToInt32(pageSize);
            long mid = Convert.ToInt64(memberId);
            string strDB = DBHelper.ConnMaster;
            string spSql = GetSelectPageSQL("a.FEntryID", @"a.FEntryID, a.FBillNo, a.FCorpID, a.FStockID, b.FName AS StockName, a.FUserID, a.FDataType, a.FDate, a.FPoint, a.FSetPoint, a.FRemark", @" FROM dbo.t_MemberDpPoint AS a with(NOLOCK) INNER JOIN
                      dbo.t_Stock AS b with(NOLOCK) ON a.FStockID = b.FItemID where a.FMemberID=@FMemberID ", false);

            // The page index goes straight into GetSelectPageSQL's @PageIndex, so here it is
            // 1-based.
            ArrayList rs = DBHelper.Select(spSql, new List<SqlParameter> { new SqlParameter("@PageIndex", pageIndex),
                new SqlParameter("@PageSize", pageSize), new SqlParameter("@FMemberID", memberId)
            }.ToArray(), strDB);
            return rs;
        }

        public static string GetSelectPageSQL(string sPrimary, string sFieldList, string sql, bool bAsc = true)
        {
            string sAsc = (bAsc == true) ? "asc" : "desc";
            // The placeholders are: {0} the ordering column, also counted; {1} the field list; {2}
            // the FROM and WHERE fragment; {3} asc or desc.
            string reStr = string.Format(@"Declare @RowCount int 
                    Declare @StartRecord int
                    Declare @EndRecord int 
                    Declare @mPageIndex int 
                    Declare @mPageSize int 
                    
                    select @mPageSize=@PageSize,@mPageIndex=@PageIndex
                    if (@mPageSize = 0) Set @mPageSize = 2
                    set @StartRecord = (@mPageIndex - 1) * @mPageSize + 1 
                    set @EndRecord = @mPageIndex * @mPageSize
                    Select @RowCount=Count({0}) {2}
                    select *,@RowCount as FRowCount from (select row_number() over (order by {0} {3}) as FRowId,
                    {1} {2}) as t where FRowId between @StartRecord and @EndRecord", sPrimary, sFieldList, sql, sAsc);
            return reStr;
        }

        /// <summary>
        /// Returns true once both updates ran, and false if any exception was thrown; the message
        /// is written to the console.
        /// </summary>
        public static bool UpdateMemberData(
            long memberId,
            string phone,
            int corpID,
            string name,
            int sex,
            string birthday,
            string email,
            string address)
        {
            bool flag = false;
            try
            {
                string strDb = DBHelper.ConnMaster;
                // The name is updated only on a t_Member row with FDeleted=1. The detail row is
                // updated by member id alone.
                string strSql = @"update t_Member set FName=@mName where FItemId=@mMemberId and FDeleted=1;
                            update t_MemberDetail set FSex=@mSex,FBirthday=@mBirthday,FEMail=@mEMail,FAddress=@mAddress where FItemId=@mMemberId ";
                // An empty or null birthday swaps the parameter for the literal null, so the
                // column is cleared instead of being bound to an empty string.
                if (birthday == null || birthday == "")
                    strSql = strSql.Replace("@mBirthday", "null");
                DBHelper.ExeSQL(strSql, new List<SqlParameter> {
                                    new SqlParameter("@mMemberId",memberId),
                                    new SqlParameter("@mSex",sex),
                                    new SqlParameter("@mName",name),
                                    new SqlParameter("@mBirthday",birthday),
                                    new SqlParameter("@mEMail",email),
                                    new SqlParameter("@mAddress",address) }.ToArray(), strDb);
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                flag = false;
            }
            return flag;
        }

        #endregion

        /// <summary>
        /// Milliseconds elapsed since the Unix epoch in UTC.
        /// </summary>
        public static long GetTimeStampMS()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds);
        }

        /// <summary>
        /// Builds a client serial number of at most 32 characters from a bill number and a
        /// millisecond timestamp.
        /// </summary>
        public static String GetMobilePayClientSn(string sBillNo)
        {
            string mBillNo = sBillNo + "-" + GetTimeStampMS().ToString();
            // If it is too long, the right-hand 32 characters are kept so that the timestamp
            // survives. A 25-character bill number plus "-" plus 13 digits makes 39 characters, so
            // its first 7 characters are dropped.
            if (mBillNo.Length > 32)
            {
                mBillNo = mBillNo.Substring(mBillNo.Length - 32);
            }
            return mBillNo;
        }

        /// <summary>
        /// Returns at once. Polling runs on a new thread with a 524288-byte stack, named after the
        /// order, which is a foreground thread by default.
        /// </summary>
        public static void SetRepeatQueryPay(ArrayList rows, string order_no, int business_id, int FYears, int type, string shop_appid)
        {
            var sqThread = new Thread(() => SetRepeatQueryPay_Thread(rows, order_no, business_id, FYears, type, shop_appid), 524288);
            sqThread.Name = string.Format("Thread{0}", order_no);
            sqThread.Start(); //线程开始执行
        }
        /// <summary>
        /// Waits 10 seconds, then queries the provider once per round with a 10-second sleep after
        /// each round. The check count &gt; 12 ends it after the round where count is 13, so there
        /// are 14 queries in about 150 seconds.
        /// </summary>
        public static void SetRepeatQueryPay_Thread(ArrayList rows, string order_no, int business_id, int FYears, int type, string shop_appid)
        {

            try
            {
                bool run = true;
                int sleeptime = 10000;
                int count = 0;
                Thread.Sleep(sleeptime);
                while (run)
                {
                    Hashtable result = new Hashtable();
                    // Each successful query updates the order again. The loop does not check
                    // whether an earlier round already succeeded.
                    bool b = SxfPayCommon.Query(order_no, business_id, ref result);
                    if (b)
                    {
                        string strSql1 = "select * from y_Mall_PayOrder where FBillNo= @FBillNo";
                        List<SqlParameter> paras1 = new List<SqlParameter> { new SqlParameter("@FBillNo", order_no) };
                        ArrayList rows1 = DBHelper.Select(strSql1, paras1.ToArray(), DBHelper.ConnMaster);
                        if (rows1.Count > 0)
                        {
                            Hashtable row = rows1[0] as Hashtable;
                            long MInterID = CommonFun.ConvertToBigInt(row["MInterID"]);

                            DateTime dtBizDate;
                            // If payTime does not parse as yyyyMMddHHmmss, dtBizDate keeps
                            // DateTime.MinValue and that value is written.
                            DateTime.TryParseExact(CommonFun.ConvertToString(result["payTime"]), "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dtBizDate);
                            // Marks the pay order paid, then uses its MInterID to mark the
                            // matching y_Mall_Master row paid, with state 1 and pay type 1.
                            strSql1 = "UPDATE [dbo].[y_Mall_PayOrder] SET  [FPayTime] = @FPayTime, [FPayState] = 1 where [FBillNo]= @FBillNo ";
                            paras1 = new List<SqlParameter> { new SqlParameter("@FPayTime", dtBizDate), new SqlParameter("@FBillNo", order_no) };
                            DBHelper.ExeSQL(strSql1, paras1.ToArray(), DBHelper.ConnMaster);
                            strSql1 = "UPDATE [dbo].[y_Mall_Master] SET [FStateID] = 1,[FPayDate]=@FPayDate,[FPayFlag] = 1,[FPayType] = 1 where [KInterID]= @KInterID ";
                            paras1 = new List<SqlParameter> { new SqlParameter("@KInterID", MInterID), new SqlParameter("@FPayDate", dtBizDate) };
                            DBHelper.ExeSQL(strSql1, paras1.ToArray(), DBHelper.ConnMaster);
                        }
                    }

                    if (count > 12)
                        run = false; 

                    count++;
                    Thread.Sleep(sleeptime);
                }
            }
            catch (Exception)
            {

            }
        }
        
        #region "短信相关"

        /// <summary>
        /// Returns true only when the procedure's first row has a retvalue above zero. No table, no
        /// rows or any exception all give false.
        /// </summary>
        public static bool PaySMS(string shop_appid, string BillNo ,string payID)
        {
            
            try
            {
                int CorpId = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
                string sConn = SystemInfo.GetClusterConn(shop_appid);
                string strSql = "exec pr_bi_RechargeSMS @FBillNo,@FPayID";
                SqlParameterList spl = new SqlParameterList();
                spl.Add("@FBillNo", SqlDbType.VarChar, BillNo);
                spl.Add("@FPayID", SqlDbType.VarChar, payID);
                DataTable dt = DBHelper.GetDataTable(strSql, spl.Get_List(), sConn);
                if (dt == null ) return false;
                if (dt.Rows.Count == 0) return false;
                if (CommonFun.ConvertToInt(dt.Rows[0]["retvalue"]) > 0) return true;
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion



        /// <summary>
        /// Combines the member's usable cards (procedure flag 1) and expired cards (flag -1) at the
        /// given store into one list. Each entry is a copy of the card definition from
        /// GetMemberTimeByCorpId, overlaid with the holding's quantity and dates.
        /// </summary>
        public static List<MemberTimeResponse> MemberTimeList(int corpID, int stockID, long memberId)
        {

            String strCon = DBHelper.ConnMaster;
            var stock = GetStockById(stockID).FirstOrDefault();
            var memberTimeList = GetMemberTimeByCorpId(corpID);
            List<MemberTimeResponse> groupResult = new List<MemberTimeResponse>();
            ArrayList mrows = DBHelper.Select("pr_bi_GetMemberTimeInv @stockId,@memberId,1",
                                    new List<SqlParameter>{    new SqlParameter("@stockId",stockID),
                                                                new SqlParameter("@memberId",memberId)
                                    }.ToArray(), strCon);
            var mLiveTimeJson = JsonConvert.SerializeObject(mrows);
            var memberLiveTimeList = JsonConvert.DeserializeObject<List<dynamic>>(mLiveTimeJson);
            if (memberLiveTimeList != null && memberLiveTimeList.Count > 0)
            {
                memberLiveTimeList.ForEach(r =>
                {
                    // Holdings whose FMemberTimeID matches no definition for the corp are skipped
                    // in the usable pass.
                    MemberTimeResponse groupCurrent = memberTimeList.Where(d => d.FItemID == (long)r.FMemberTimeID).FirstOrDefault();
                    MemberTimeResponse group = new MemberTimeResponse();
                    if (groupCurrent != null)
                    {
                        group = groupCurrent.Copy();
                        group.TotalId = r.TotalId;
                        group.LiveTime = r.FQty;
                        group.FStartDate = r.FStartDate;
                        group.FEndDate = r.FEndDate;
                        group.FDate = r.FDate;
                        group.StatusDesc = "可使用";
                        groupResult.Add(group);
                    }
                });
            }
            ArrayList mlrows = DBHelper.Select("pr_bi_GetMemberTimeInv @stockId,@memberId,-1",
                                    new List<SqlParameter>{    new SqlParameter("@stockId",stockID),
                                                                new SqlParameter("@memberId",memberId)
                                    }.ToArray(), strCon);

            var lTimeJson = JsonConvert.SerializeObject(mlrows);
            var lTimeList = JsonConvert.DeserializeObject<List<dynamic>>(lTimeJson);
            if (lTimeList != null && lTimeList.Count > 0)
            {
                lTimeList.ForEach(r =>
                {
                    MemberTimeResponse groupCurrent = memberTimeList.Where(d => d.FItemID == (long)r.FMemberTimeID).FirstOrDefault();
                    MemberTimeResponse group = new MemberTimeResponse();
                    if (groupCurrent != null)
                    {
                        group = groupCurrent.Copy();
                        group.TotalId = r.TotalId;
                        group.LiveTime = r.FQty;
                        group.FStartDate = r.FStartDate;
                        group.FEndDate = r.FEndDate;
                        group.FDate = r.FDate;
                        group.StatusDesc = "已过期";
                    }
                    // In the expired pass an unmatched holding is still added, as an empty
                    // MemberTimeResponse with no status text.
                    groupResult.Add(group);
                });
            }
            return groupResult;
        }

        /// <summary>
        /// A negative corp id loads every card that is not deleted. Otherwise cards come from all
        /// sub-corps grouped with the corp, or only the corp's own cards when it is in no group.
        /// </summary>
        public static List<MemberTimeResponse> GetMemberTimeByCorpId(int corpId)
        {
            int mCorpId = corpId;
            List<MemberTimeResponse> membertimeDatas = null;
            if (mCorpId < 0)
            {
                ArrayList rows = DBHelper.Select("select * from t_MemberTime where FDeleted=1 ", DBHelper.ConnMaster);
                membertimeDatas = JsonConvert.DeserializeObject<List<MemberTimeResponse>>(JsonConvert.SerializeObject(rows));
            }
            else
            {
                // The exists test looks for the corp as an FSubCorpID. The join then gathers every
                // FSubCorpID in groups where the corp appears as FCorpID, and loads those corps'
                // cards.
                ArrayList rows = DBHelper.Select(@"if exists(select FItemID from t_MemberGroupDetail where FSubCorpID=@FCorpID and FDeleted>0)
                            select a.* from t_MemberTime a join (select b.FSubCorpID from t_MemberGroupDetail a 
                            join t_MemberGroupDetail b on a.FGroupID=b.FGroupID where a.FDeleted>0 and b.FDeleted>0 and a.FCorpID=@FCorpID group by b.FSubCorpID) b 
                            on a.FCorpID=b.FSubCorpID where a.FDeleted>0 
                        else
                            select * from t_MemberTime where FCorpID=@FCorpID and FDeleted>0 ", new List<SqlParameter> {
                    new SqlParameter("@FCorpID", corpId)
                }.ToArray(), DBHelper.ConnMaster);
                membertimeDatas = JsonConvert.DeserializeObject<List<MemberTimeResponse>>(JsonConvert.SerializeObject(rows));
            }
            if (membertimeDatas != null && membertimeDatas.Count > 0)
            {
                membertimeDatas.ForEach(r =>
                {
                    // Uses the same card type text rules as GetMemberTime.
                    switch (r.FCardType)
                    {
                        case 0:
                            r.FCardTypeDesc = "不限制天数";
                            break;
                        case 1:
                            r.FCardTypeDesc = string.Format("自购买之日起{0}天内有效", r.FEffectDays.ToString());
                            break;
                        case 2:
                            r.FCardTypeDesc = string.Format("{0} {1}", r.FStartDate.ToString("yyyy-MM-dd"), r.FEndDate.ToString("yyyy-MM-dd"));
                            break;

                    }
                });
            }
            String sql = "select FItemID,FName from t_stock where FDeleted=1";

            List<dynamic> stockRows = JsonConvert.DeserializeObject<List<dynamic>>(JsonConvert.SerializeObject(DBHelper.Select(sql,
                         DBHelper.ConnMaster)));
            // Maps the id of every store not deleted to its name. A card whose store is deleted or
            // missing gets a null StockName.
            var stock = stockRows.ToDictionary(r => (long)r.FItemID, v => (string)v.FName);
            membertimeDatas.ForEach(r => r.StockName = stock.Where(d => d.Key == r.FStockID).Select(d => d.Value).FirstOrDefault());
            return membertimeDatas;

        }

        #region "卡券相关"


        /// <summary>
        /// Returns the store row with its corp's name as FCorpName, or an empty list when the id
        /// matches nothing.
        /// </summary>
        public static List<StockModel> GetStockById(int stockId)
        {
            string strSql = "select a.*,c.FName as FCorpName from t_Stock a inner join t_Corpration c on a.FCorpID = c.FItemID where a.FItemID = @FItemID";
            ArrayList rows = DBHelper.Select(strSql, new List<SqlParameter> { new SqlParameter("@FItemID", stockId) }.ToArray(), DBHelper.ConnMaster);
            return JsonConvert.DeserializeObject<List<StockModel>>(JsonConvert.SerializeObject(rows));
        }
        #endregion



        #region "储值卡相关"
        /// <summary>
        /// Returns the holding row for one entry id, with its card, detail dates and store name.
        /// Dates are cut to yyyy-mm-dd by style 120.
        /// </summary>
        public static List<MemberTimeStockResponse> GetMemberTimeStock(long mEntryID)
        {
            string strCon = DBHelper.ConnMaster;
            string strSql = @"SELECT a.FEntryID, b.FNumber, b.FName, a.FQty, a.FPrice, 
                    CONVERT(varchar(10),c.FStartDate,120) as FStartDate, 
                    CONVERT(varchar(10),c.FEndDate,120) as FEndDate, a.FMemberTimeID, 
                    CONVERT(varchar(10),c.FDate,120) as FDate, d.FName AS FStockName,
                    case b.FCardType when 0 then '不限' else CONVERT(varchar(10),c.FEndDate,120) end as FStatusDesc
                    FROM dbo.t_MemberTimeTotal AS a INNER JOIN
                      dbo.t_MemberTime AS b ON a.FMemberTimeID = b.FItemID INNER JOIN
                      dbo.t_MemberTimeDetail AS c ON a.FDetailID = c.FDetailID INNER JOIN
                      dbo.t_Stock AS d ON a.FStockID = d.FItemID
                    WHERE (a.FEntryID = {0})";
            strSql = string.Format(strSql, mEntryID);
            return JsonConvert.DeserializeObject<List<MemberTimeStockResponse>>(JsonConvert.SerializeObject(DBHelper.Select(strSql, strCon)));
        }
        #endregion


        #region "商城相关"

        /// <summary>
        /// Counts mall goods for the corp that are not deleted, optionally narrowed to the ids
        /// returned by f_GetSonNode for a class and to names containing a search text.
        /// </summary>
        public static int GetGoodsListCount(int mCorpID, int mClassID, int mBrandID, String mConditon, int mOrderType)
        {
            int rCount = 0;
            System.Text.StringBuilder sqlStr = new System.Text.StringBuilder();

            List<SqlParameter> sqlPara = new List<SqlParameter>();

            sqlStr.Append(@"select count(a.FItemID) as count " +
              " FROM dbo.t_GoodsMall AS m INNER JOIN         dbo.t_Goods AS a ON m.FGoodsID = a.FItemID INNER JOIN t_GoodsDetail b on a.FItemID = b.FItemID         where a.FDeleted = 1 and m.FMallFlag = 1 and m.FCorpID =@mCorpID ");
            sqlPara.Add(new SqlParameter("@mCorpID", mCorpID));
            if (mClassID > 0)
            {
                sqlStr.Append(" and a.FClassID in (select FItemID from dbo.f_GetSonNode( @mClassID ))");
                sqlPara.Add(new SqlParameter("@mClassID", mClassID));
            }

            // Only an empty string skips the name filter. A null becomes "%%", which matches every
            // name that is not null.
            if (mConditon != "")
            {
                String strWildcard = "%" + mConditon + "%";
                sqlStr.Append(" and a.FName like @mConditonWithWildcard");
                sqlPara.Add(new SqlParameter("@mConditonWithWildcard", strWildcard));
            }

            // A count query always returns one row, so indexing [0] relies on that. The value
            // comes back as Int32.
            Hashtable rt = (Hashtable)DBHelper.Select(sqlStr.ToString(), sqlPara.ToArray(), DBHelper.ConnMaster)[0];

            rCount = (Int32)rt["count"];



            return rCount;
        }

        /// <summary>
        /// Same as the overload taking a corp id, except that the corp id is read from the
        /// SystemAppID token first.
        /// </summary>
        public static Hashtable GetGoodsDetail(string shop_appid, Int64 goods_id)
        {

            int mCorpID = WxSystemInfo.GetSystemAppID(shop_appid, WxSystemAppID.CorpID);
            string spcmd = "EXEC pr_wap_GetGoodDetail @mCorpID,@FItemID";
            SqlParameterList p0 = new SqlParameterList();
            p0.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            p0.Add("@FItemID", SqlDbType.BigInt, goods_id);

            ArrayList ds = DBHelper.Select(spcmd, p0.Get_List(), DBHelper.ConnMaster);

            Hashtable row = new Hashtable();

            if (ds != null && ds.Count > 0)
            {
                row = ds[0] as Hashtable;
                string imageurl = CommonFun.ConvertToString(row["FProImage"]);
                ArrayList fProImage = new ArrayList();
                if (!string.IsNullOrWhiteSpace(imageurl))
                {
                    // FProImage is a '$'-separated list; "$$" is first collapsed to "$". For
                    // example "a.jpg$$b.jpg$" splits into "a.jpg", "b.jpg" and "", and the empty
                    // piece is dropped, leaving two FGoodImg entries.
                    string[] images = imageurl.Replace("$$", "$").Split('$');
                    foreach (var item in images)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            Hashtable it = new Hashtable();
                            it["FGoodImg"] = item;
                            fProImage.Add(it);
                        }
                    }
                }
                row["FProImage"] = fProImage;
            }

            // Returns an empty Hashtable when the procedure yields no row; otherwise FProImage is
            // replaced by the list of image entries.
            return row;
        }

        /// <summary>
        /// Calls the detail procedure with a known corp id and turns FProImage into a list of
        /// FGoodImg entries, as the other overload does.
        /// </summary>
        public static Hashtable GetGoodsDetail(int mCorpID, Int64 goods_id)
        {

            string spcmd = "EXEC pr_wap_GetGoodDetail @mCorpID,@FItemID";
            SqlParameterList p0 = new SqlParameterList();
            p0.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            p0.Add("@FItemID", SqlDbType.BigInt, goods_id);

            ArrayList ds = DBHelper.Select(spcmd, p0.Get_List(), DBHelper.ConnMaster);

           Hashtable row = new Hashtable();
            if (ds != null && ds.Count > 0)
            {
                row = ds[0] as Hashtable;
                string imageurl = CommonFun.ConvertToString(row["FProImage"]);
                ArrayList fProImage = new ArrayList();
                if (!string.IsNullOrWhiteSpace(imageurl))
                {
                    string[] images = imageurl.Replace("$$", "$").Split('$');
                    foreach (var item in images)
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            Hashtable it = new Hashtable();
                            it["FGoodImg"] = item;
                            fProImage.Add(it);
                        }
                    }
                }
                row["FProImage"] = fProImage;
            }

            return row;
        }


        /// <summary>
        /// Creates one order for one goods item with every amount set to zero. The master, detail
        /// and payment inserts go to BatchExecuteBySql together. On success KInterID holds the new
        /// master id and pr_wap_SetMallBillData is run on it.
        /// </summary>
        public static bool GenOrder(y_Mall_Shopping _model, Int64 FWeixinID, Int64 CorpID, ref Int64 KInterID, int point)
        {
            System.Text.StringBuilder sbuilder = new System.Text.StringBuilder();
            List<SqlParameter> paralist = new List<SqlParameter>();
            List<object> conndition = new List<object>();
            List<object> parameters = new List<object>();
            string FLargessFlag = "0";
            string strCodePwd = "0";
            Int64 FCorpID = CorpID;
            decimal FRealAmount = 0;

            Int64 FGoodsID = _model.FGoodsID;

            paralist = new List<SqlParameter>();
            sbuilder.Append(@"select FStockID from t_Corpration where FItemID = @FCorpID");
            paralist.Add(new SqlParameter("@FCorpID", CorpID));
            // The corp must exist; Rows[0] throws when it does not. Its store id is written to the
            // master row.
            string FStockID = DBHelper.GetDataTable(sbuilder.ToString(), paralist.ToArray(), DBHelper.ConnMaster).Rows[0]["FStockID"].ToString();

            decimal FAmount = 0;

            #region "插入主表和明细" 生成订单

            //生成主表插入SQL 语句
            KInterID = GetMaxAutoID("y_Mall_Master", "KInterID");

            sbuilder = new System.Text.StringBuilder();

            paralist = new List<SqlParameter>();

            // The order and pay dates come from the database server's clock, while the bill number
            // below uses the application server's clock.
            string datetime = Convert.ToDateTime(DBHelper.GetValue("SELECT GETDATE();", DBHelper.ConnMaster)).ToString("yyyy-MM-dd HH:mm:ss");
            // Fixed values written: state 1, data type 5, valid flag 1, pay type 1, pay flag 1,
            // payment id 7 and quantity 1. Get_Order_Payment lists only orders with FPaymentID 7.
            sbuilder.Append(@"INSERT INTO y_Mall_Master (KInterID,FBillNo,FDate,FWeixinID,FCorpID,FAmount,FRealAmount,FTelephone,FAddress,FConsignee,FMessage,FStateID,FShippingID,FShippingAmt,FDataType,FValidFlag,FBillFlag,FBillType,FPiece,FPayType,FOrderCorpID,FStockID,FPrvID,FCityID,FAreaID,FCouponAmt,FPayDate,FPayFlag,FPaymentID,FQty)
                  values (@KInterID,@FBillNo,@FDate,@FWeixinID,@FCorpID,@FAmount,@FRealAmount,@FTelephone,@FAddress,@FConsignee,
                  @FMessage,1,@FShippingID,@FShippingAmt,5,1,@FBillFlag,@FBillType,@FPiece,1,@FOrderCorpID,@FStockID,@FPrvID,@FCityID,@FAreaID,@FCouponAmt,@FPayDate,1,7,1)");

            DateTime DtTimeUL = DateTime.Now;
            paralist.Add(new SqlParameter("@KInterID", KInterID));
            // The bill number joins the two-digit year with month, day, hour and minute, none of
            // them zero-padded, and then KInterID plus 666. Month 3 gives "3", not "03", so bill
            // numbers vary in length; KInterID 1000 ends the number with 1666.
            paralist.Add(new SqlParameter("@FBillNo", string.Format("{0}{1}{2}{3}{4}{5}",
                DtTimeUL.Year.ToString().Substring(2), DtTimeUL.Month, DtTimeUL.Day, DtTimeUL.Hour, DtTimeUL.Minute, KInterID + 666)));
            paralist.Add(new SqlParameter("@FDate", datetime));
            paralist.Add(new SqlParameter("@FPayDate", datetime));
            paralist.Add(new SqlParameter("@FWeixinID", FWeixinID));
            paralist.Add(new SqlParameter("@FCorpID", FCorpID));
            paralist.Add(new SqlParameter("@FAmount", FAmount));
            paralist.Add(new SqlParameter("@FRealAmount", FRealAmount));
            paralist.Add(new SqlParameter("@FTelephone", _model.FTelephone));
            paralist.Add(new SqlParameter("@FAddress", _model.FAddress));
            paralist.Add(new SqlParameter("@FConsignee", _model.FConsignee));
            paralist.Add(new SqlParameter("@FMessage", _model.FMessage));
            paralist.Add(new SqlParameter("@FShippingID", _model.FShippingID));
            paralist.Add(new SqlParameter("@FShippingAmt", _model.FShippingAmt));
            paralist.Add(new SqlParameter("@FBillFlag", _model.FBillFlag));
            paralist.Add(new SqlParameter("@FBillType", _model.FImportsFlag));
            paralist.Add(new SqlParameter("@FPiece", _model.FQty));
            paralist.Add(new SqlParameter("@FOrderCorpID", CorpID));
            paralist.Add(new SqlParameter("@FStockID", FStockID));
            paralist.Add(new SqlParameter("@FCouponAmt", _model.FCouponMoney));
            paralist.Add(new SqlParameter("@FPrvID", _model.FPrvID));
            paralist.Add(new SqlParameter("@FCityID", _model.FCityID));
            paralist.Add(new SqlParameter("@FAreaID", _model.FAreaID));

            conndition.Add(sbuilder);
            parameters.Add(paralist.ToArray());
            //生成主表插入SQL 语句

            int entryNo = 1;

            //订单明细
            sbuilder = new System.Text.StringBuilder();
            paralist = new List<SqlParameter>();
            // The detail row always has quantity 1. FQtySend takes the model's quantity, and every
            // price field is the string "0".
            sbuilder.Append(@"INSERT INTO y_Mall_Detail (MInterID,mEntryNo,mFGoodID,mFSubItemID,mFConvert,mFQty,mFPrice,
                      mFActualPrice,mFDiscount,mFAmount,mFRealAmount,mFCostPrice,mFQtySend,mFLargessFlag) 
                      values (@MInterID,@mEntryNo,@mFGoodID,@mFSubItemID,@mFConvert,1,@mFPrice,@mFActualPrice,@mFDiscount,
                      @mFAmount,@mFRealAmount,@mFCostPrice,@mFQtySend,@mFLargessFlag)");


            paralist.Add(new SqlParameter("@MInterID", KInterID));
            paralist.Add(new SqlParameter("@mEntryNo", entryNo));
            paralist.Add(new SqlParameter("@mFGoodID", FGoodsID));
            paralist.Add(new SqlParameter("@mFSubItemID", strCodePwd));
            paralist.Add(new SqlParameter("@mFConvert", strCodePwd));
            paralist.Add(new SqlParameter("@mFPrice", strCodePwd));

            paralist.Add(new SqlParameter("@mFActualPrice", strCodePwd));
            paralist.Add(new SqlParameter("@mFDiscount", strCodePwd));
            paralist.Add(new SqlParameter("@mFAmount", strCodePwd));

            paralist.Add(new SqlParameter("@mFRealAmount", strCodePwd));
            paralist.Add(new SqlParameter("@mFCostPrice", strCodePwd));
            paralist.Add(new SqlParameter("@mFQtySend", _model.FQty));
            paralist.Add(new SqlParameter("@mFLargessFlag", FLargessFlag));

            entryNo++;

            conndition.Add(sbuilder);
            parameters.Add(paralist.ToArray());
            //订单明细

            //支付订单明细
            sbuilder = new System.Text.StringBuilder();
            paralist = new List<SqlParameter>();

            // The payment row records the model's pay id and deducted points; its amount and
            // coupon fields are all "0".
            sbuilder.Append(@"Insert Into y_Mall_Payment(MInterID,FPayID,FPayAmount,FCutIntegral,FPayRealAmount,FCouponMoney,
                  FCouponID) values (@MInterID,@FPayID,@FPayAmount,@m_FCutIntegral,@FPayRealAmount,@FCouponMoney,@FCouponID)");
            paralist.Add(new SqlParameter("@MInterID", KInterID));
            paralist.Add(new SqlParameter("@FPayID", _model.FPayID));
            paralist.Add(new SqlParameter("@m_FCutIntegral", _model.FCutIntegral));

            paralist.Add(new SqlParameter("@FPayAmount", strCodePwd));
            paralist.Add(new SqlParameter("@FPayRealAmount", strCodePwd));
            paralist.Add(new SqlParameter("@FCouponMoney", strCodePwd));
            paralist.Add(new SqlParameter("@FCouponID", strCodePwd));
            conndition.Add(sbuilder);
            parameters.Add(paralist.ToArray());
            //支付订单明细


            bool result = DBHelper.BatchExecuteBySql(conndition.ToArray(), parameters.ToArray(), DBHelper.ConnMaster);

            if (result)
            {
                sbuilder = new System.Text.StringBuilder();
                sbuilder.AppendFormat("Exec pr_wap_SetMallBillData {0}", KInterID);
                DBHelper.ExeSQL(sbuilder.ToString(), DBHelper.ConnMaster);

                return true;
            }
            else
                return false;

            #endregion
        }

        /// <summary>
        /// Returns the first cell of the procedure's first row as a decimal.
        /// </summary>
        public static decimal GetTotalAmount(string weiXinId, string corpId, string importsFlag)
        {
            System.Text.StringBuilder sbuilder = new System.Text.StringBuilder();
            List<SqlParameter> paralist = new List<SqlParameter>();
            sbuilder.Append("exec pr_wap_GetTotalAmount @FWeixinID,@FCorpID,@FImportFlag");
            paralist.Add(new SqlParameter("@FWeixinID", weiXinId));
            paralist.Add(new SqlParameter("@FCorpID", corpId));
            paralist.Add(new SqlParameter("@FImportFlag", importsFlag));
            System.Data.DataTable dt = DBHelper.GetDataTable(sbuilder.ToString(), paralist.ToArray(), DBHelper.ConnMaster);
            return Convert.ToDecimal(dt.Rows[0][0]);
        }
        /// <summary>
        /// Returns the FLastID of the procedure's first row when it is a long, and 1 otherwise.
        /// </summary>
        public static Int64 GetMaxAutoID(string strTablename, string strFieldname)
        {
            List<SqlParameter> p = new List<SqlParameter> { new SqlParameter("@strTablename", strTablename), new SqlParameter("@strFieldname", strFieldname) };
            Hashtable hash = (Hashtable)DBHelper.Select("exec  pr_bi_GetMaxAutoIDEx @strTablename,@strFieldname", p.ToArray(), DBHelper.ConnMaster)[0];

            long? ret = hash?["FLastID"] as long?;
            return ret == null ? 1 : ret.Value;
        }


      

        /// <summary>
        /// Pages the member's orders by handing a condition string to pr_wap_GetOrderList, which is
        /// why values are formatted into it rather than bound.
        /// </summary>
        public static DataTable Get_Order_Payment(Int64 weiXinId, Int64 fCorpId, int pageIndex, int pageSize, T_OrderList model, string buy = "")
        {

            string conditon = "";
            // A StateID of -1 turns off both the pay-type and the state filters. A value above 0,
            // such as 2, adds FPayType = 1 and FStateID = 2. A value of 0 adds FPayType = 0 and
            // FStateID = 0. A value below -1 adds only FPayType = 0.
            if (model.StateID != -1)
            {
                conditon += string.Format(" and c.FPayType = {0}", (model.StateID > 0) ? "1" : "0");
            }
            if (model.StateID >= 0)
            {
                conditon += string.Format(" and c.FStateID = {0}", model.StateID);
            }
            // When buy is "0", orders in state 0 are left out.
            if (buy == "0")
            {
                conditon += string.Format(" and c.FStateID <> {0}", buy);
            }
            if (model.GoodsID > 0)
            {
                conditon += string.Format(" and a.MInterID in (select MInterID from y_Mall_Detail where mFGoodID = {0})", model.GoodsID);
            }

            if (!string.IsNullOrWhiteSpace(model.BgDate) && !string.IsNullOrWhiteSpace(model.EnDate))
            {
                // Single quotes are doubled because the dates are embedded as literals. The first
                // 10 characters of FDate are compared with both bounds inclusive, so the dates
                // must be given as yyyy-mm-dd.
                conditon += string.Format(" and LEFT(CONVERT(varchar(16),c.FDate,120),10) between '{0}' and '{1}'", model.BgDate.Replace("'", "''"), model.EnDate.Replace("'", "''"));
            }
            if (model.FBillType >= 0)
            {
                conditon += string.Format(" and c.FBillType = {0}", model.FBillType);
            }

             // Keeps only orders created with payment id 7, the value GenOrder writes.
             conditon += "   and   FPaymentID = 7 ";

            List<SqlParameter> p = new List<SqlParameter> { 
            new SqlParameter("@mPageSize",pageSize),
            new SqlParameter("@mPageIndex",pageIndex),
            new SqlParameter("@mWeiXinID",weiXinId),
            new SqlParameter("@mCorpID",fCorpId),
            new SqlParameter("@mConditon",conditon)            
            };
     

            return DBHelper.GetDataTable("pr_wap_GetOrderList @mPageSize ,@mPageIndex ,@mWeiXinID ,@mCorpID,@mConditon", p.ToArray(), DBHelper.ConnMaster);
        }

      
        #endregion

    }

}

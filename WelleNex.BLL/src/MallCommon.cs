/*
 * Serves the mall mini-program back end: reads goods details and the goods class tree, logs a
 * WeChat user in by resolving a login code to openid and unionid, removes cart rows, records
 * renewal pay orders and polls their payment state on a background thread, and applies paid
 * service renewals. Several methods take a shop_appid token and get corp, user and cluster
 * connection from it through SystemInfo, while login builds such a value with
 * SystemInfo.SetSystemAppID. OnUserLogin relies on GetUserInfo having inserted the t_UserWeixin
 * row first, and SaveRenewalsOrder produces the order number that the polling thread later looks
 * up. The class holds no fields, so all shared state lives in the databases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json.Linq;
using WelleNex.Model;

namespace WelleNex.BLL
{
    public static class MallCommon
    {
        /// <summary>
        /// 获取商品详细数据
        /// </summary>
        public static Hashtable GetGoodsDetail(string shop_appid, long goods_id)
        {
            // Resolves the corp from the shop_appid token and runs pr_wap_GetGoodDetail on that
            // corp's cluster database; the first returned row becomes the result.
            var lCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            var lUserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.UserID);
            var cnString = SystemInfo.GetClusterConn(shop_appid);
            var strSql = "EXEC pr_wap_GetGoodDetail @mCorpID,@FItemID";
            var parameterList = new SqlParameterList();
            parameterList.Add("@mCorpID", System.Data.SqlDbType.BigInt, lCorpID);
            parameterList.Add("@FItemID", System.Data.SqlDbType.BigInt, goods_id);
            var sreaderadapter = DBHelper.Select(strSql, parameterList.Get_List(), cnString);
            var ht = new Hashtable();

            // With no rows an empty Hashtable is returned, so callers see no keys at all rather
            // than null.
            if (sreaderadapter != null && sreaderadapter.Count > 0)
            {
                ht = sreaderadapter[0] as Hashtable;
                var imgs = CommonFun.ConvertToString(ht["FProImage"]);
                var arr = new ArrayList();
                if (!string.IsNullOrWhiteSpace(imgs))
                {
                    // FProImage holds image paths joined by $; doubled separators are collapsed
                    // and blank pieces skipped, so "a.jpg$$b.jpg$" becomes "a.jpg$b.jpg$", splits
                    // into a.jpg, b.jpg and an empty piece, and yields two entries.
                    var arrimg = imgs.Replace("$$", "$").Split('$');
                    foreach (var img in arrimg)
                    {
                        if (!string.IsNullOrWhiteSpace(img))
                        {
                            var imghash = new Hashtable();
                            imghash["FGoodImg"] = img;
                            arr.Add(imghash);
                        }

                    }
                }
                // The raw string is replaced by a list of tables each holding one path under
                // FGoodImg, and that list is empty when the column was blank.
                ht["FProImage"] = arr;
            }
            return ht;
        }

        /// <summary>
        ///     获取用户信息
        /// </summary>
        /// <returns></returns>
        public static ArrayList OnUserLogin(string appid, string code, ref int status, ref string message, int CorpId,long FStockID,int FParentID)
        {
            // Login runs in three stages: GetUserInfo turns the code into openid and unionid and
            // inserts a t_UserWeixin row if none exists, the row is read back by unionid and corp,
            // and a system app id is built from it together with the database host for the corp.
            // Returns null when the code cannot be resolved, an empty list when no row is found,
            // and otherwise the converted result table with status set to 1.
            var info = new SystemAppModel();
            var cnn = "";
            var clusterCnn = string.Format(DBHelper.ConnCluster, info.FHostIP, cnn);
            var openId = "";
            // Both ids are filled through ref by GetUserInfo, which is given the master
            // connection, so any row it inserts is the one queried below.
            var unionid = "";
            //解析用户openid信息
            if(!GetUserInfo(appid, code, ref openId, ref unionid, ref message, CorpId, DBHelper.ConnMaster)) {
                // Any more specific message written by GetUserInfo, such as a missing secret or an
                // exception text, is overwritten here.
                message = "code解析失败";
                return null;
            }
            //判断用户是否绑定会员
            var strSql = new StringBuilder();
            strSql.Append(
                "SELECT  [FItemID],[FOpenID],[FCorpID],[FUserID],[FCreateTime],[FLoginTime],[FPhone],[FUnionID],[FNiName],[FGender],[FCity],[FProvince],[FCountry],[FAvatarUrl],[FHostID],[FSettingID],[FStockID],[FMemberID] " +
                " FROM [KingCloudShop].[dbo].[t_UserWeixin] where [FUnionID] = @FUnionID   ");
            // A CorpId of zero or less falls back to 52, the same default GetUserInfo uses when it
            // checks and inserts the row, so the row created there is the one found here.
            if (CorpId > 0)
            {
                strSql.Append(" and FCorpID = "+ CorpId.ToString());
            }
            else
            {
                strSql.Append(" and FCorpID = "+ 52.ToString());
            }
            var parameter = new List<SqlParameter> {
                    new SqlParameter("@FUnionID",unionid)
                    };
            var otable = DBHelper.Select(strSql.ToString(), parameter.ToArray(), DBHelper.ConnMaster);
            // On this path status and message keep the values the caller passed in.
            if (otable.Count == 0)
            {
                return new ArrayList();
            }
            var user = otable[0] as Hashtable;
            var phone = user["FPhone"] as string;
            // FUserID and FItemID are read with as casts, so a column of another type yields null;
            // a null user id is stored as 0 in the model.
            var userId = user["FUserID"] as int?;
            var mWeixinID = user["FItemID"] as long?;
            var CorpID = CommonFun.ConvertToInt(user["FCorpID"]);
            var retVal = new Hashtable();
            //设置system_appid
            status = 1;
            message = "登录成功";
            info.FCorpID = CorpID;
            info.FUserID = userId == null ? 0 : userId.Value;
            info.FStockID = FStockID;
            info.FOwnerID = 0;
            info.FParentID = FParentID;
            info.FWeixinID = mWeixinID.Value;
            // t_CorpHost maps ranges of corp ids to database hosts; for example a row with
            // FMinCorpID 100 and FMaxCorpID 199 serves corp 130. The parent corp id is used when
            // it is positive, so a child corp resolves to its parent's host.
            var hostSql =
                        "SELECT FDbHostIP,FDbSplit,FDbHostNetIP FROM t_CorpHost where FMinCorpID <= {0} and FMaxCorpID >= {0}";
            if (info.FParentID > 0) hostSql = string.Format(hostSql, info.FParentID); else hostSql = string.Format(hostSql, info.FCorpID);
            var items = DBHelper.Select(hostSql, DBHelper.ConnMaster);
            // With no matching row FHostIP and FDbSplit keep their defaults; when
            // DBHelper.DebugFlag is set the FDbHostNetIP column is used as the host instead.
            if (items.Count > 0)
            {
                var item = (Hashtable)items[0];
                info.FHostIP = CommonFun.ConvertToString(item["FDbHostIP"]);
                info.FDbSplit = CommonFun.ConvertToString(item["FDbSplit"]);
                if (DBHelper.DebugFlag) info.FHostIP = CommonFun.ConvertToString(item["FDbHostNetIP"]);
            }
            // The model must be fully populated here, since SetSystemAppID turns it into the
            // systemAppId value returned to the client.
            var systemAppId = SystemInfo.SetSystemAppID(info);
            retVal["shop_appid"] = 12;
            retVal["systemAppId"] = systemAppId;
            //获取用户信息给客户端
            retVal["userInfo"] = new Dictionary<string, object> { { "openId", openId }, { "unionid", unionid },{ "FWeixinID", mWeixinID },{ "phone", phone } };
            retVal["user"] = user;
            // Member and stock details are added only when the user row carries positive ids, and
            // each query takes its first row.
            if (CommonFun.ConvertToBigInt(user["FMemberID"]) > 0)
            {
                // The column aliases match the property names of MemberDataResponse, and style 120
                // formats the dates as yyyy-mm-dd text.
                retVal["member"] = DBHelper.Select(" select a.FItemID as MemberId,b.FNumber +' '+ b.FName as CorpName,c.FName as ClassName,a.FName as NiName,a.FNumber as Number," +
                    "  a.FPoint as Ponit,a.FAmount as Amount,d.FSex as FSex,convert(varchar(10),d.FBirthday,120) as FBirthday, " +
                    " c.FTypeID,a.FDiscount,d.FEmail,convert(varchar(10),d.FEndTime,120) as FEndTime,d.FAddress " +
                    "    from t_Member a left join t_MemberDetail d on d.FItemID=a.FItemID" +
                    " left join  t_MemberClass c on a.FClassID=c.FItemID left join  t_Corpration b on a.FCorpID=b.FItemID " +
                    "   where a.FItemID = @FMemberID", new List<SqlParameter>
                    {
                    new SqlParameter("@FMemberID",user["FMemberID"])
                    }.ToArray(), DBHelper.ConnMaster)[0];
            }
            if (CommonFun.ConvertToBigInt(user["FStockID"]) > 0)
            {
                retVal["stock"]= DBHelper.Select("select a.*,c.FNumber +' '+c.FName as FCorpName,1 as FStatus " +
                    "  from t_Stock a inner join t_Corpration c on a.FCorpID = c.FItemID where a.FItemID = @FStockID",
                    new List<SqlParameter>
                    {
                    new SqlParameter("@FStockID", user["FStockID"])
                    }.ToArray(), DBHelper.ConnMaster)[0];
            }
            return Utils.HashtableToArrayList(retVal);
        }

        /// <summary>
        ///     获取用户信息
        /// </summary>
        /// <returns></returns>
        public static bool GetUserInfo(string appid, string code, ref string openId, ref string unionid, ref string message,int CorpId, string connstr)
        {
            // Steps run in order: read the app secret, exchange the code through
            // WxService.GetOpenIdByCode, then make sure a t_UserWeixin row exists for the unionid
            // and corp. Any exception is caught and reported through message with a false result;
            // true means the row already existed or was inserted.
            try
            {
                //根据appid获取appsecret,这里使用之前微信接口配置的APPID和secret
                string secret = GetAppSecret(appid);
                if (string.IsNullOrEmpty(secret)) { message = "secret不能为空"; return false; }
                JObject o = WxService.GetOpenIdByCode(code, appid, secret);
                unionid = CommonFun.GetJObjectValue(o, "unionid");
                openId = CommonFun.GetJObjectValue(o, "openid");
                // Only openid is required; an empty unionid still passes and is used as the lookup
                // key below.
                if (string.IsNullOrEmpty(openId)) { message = "code解析失败"; return false; }

                /*判断unionid是否存在微信openid表中，不存在就添加*/
                var sqlMobile = @"SELECT FNiName FROM dbo.t_UserWeixin  where FUnionID=@FUnionID and FCorpID=@FCorpID";
                SqlParameterList parasMobile = new SqlParameterList();
                parasMobile.Add("@FUnionID", SqlDbType.VarChar, unionid);
                // As in OnUserLogin, a CorpId of zero or less becomes 52.
                parasMobile.Add("@FCorpID", SqlDbType.VarChar, CorpId>0? CorpId:52);
                var table = DBHelper.GetDataTable(sqlMobile, parasMobile.Get_List(), connstr);
                // An existing row is left unchanged, so later logins do not refresh its openid or
                // stock.
                if (table.Rows.Count > 0)
                {
                    //已关注
                    var row = table.Rows[0];
                    return true;
                }
                else {
                    // The new row takes its FStockID from the corp's t_Corpration row, read from
                    // the master database, while the insert goes to connstr.
                    var ret=DBHelper.Select(@"select * from   t_Corpration where FItemID= @CorpId", new List<SqlParameter> {
                    new SqlParameter("@CorpId", CorpId > 0 ? CorpId : 52)
                    }.ToArray(), DBHelper.ConnMaster);
                    sqlMobile = @"insert into t_UserWeixin(FOpenID,FCreateTime,FNiName,FCorpID,FUnionID,FStockID) values(@FOpenID,@FCreateTime,0,@CorpId,@FUnionID,@FStockID)";
                    SqlParameterList parasOpenid = new SqlParameterList();
                    parasOpenid.Add("@FOpenID", SqlDbType.VarChar, openId);
                    parasOpenid.Add("@FUnionID", SqlDbType.VarChar, unionid);
                    parasOpenid.Add("@FCreateTime", System.Data.SqlDbType.DateTime2, DateTime.Now);
                    parasOpenid.Add("@FNiName", SqlDbType.VarChar,"李");
                    parasOpenid.Add("@CorpId", SqlDbType.Int, CorpId > 0 ? CorpId : 52);
                    parasOpenid.Add("@FStockID", SqlDbType.BigInt, (ret[0] as Hashtable)["FStockID"]);
                    var strSend = DBHelper.ExeSQL(sqlMobile, parasOpenid.Get_List(), connstr);
                }
                return true;
            }
            catch (Exception e)
            {
                message = e.Message;
                return false;
            }
        }

        /// <summary>
        /// 根据appid获取AppSecret
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static string GetAppSecret(string appid)
        {
            // Returns the first FAppSecret stored for the app id in t_MiniSetting, or an empty
            // string when there is none, which GetUserInfo treats as a failure.
            var sqlMobile = @"select FAppSecret from t_MiniSetting where FAppID=@FAppID";
            SqlParameterList parasMobile = new SqlParameterList();
            parasMobile.Add("@FAppID", SqlDbType.VarChar, appid);
            var table = DBHelper.GetDataTable(sqlMobile, parasMobile.Get_List(), DBHelper.ConnMaster);
            if (table.Rows.Count > 0)
            {
                var row = table.Rows[0];
                return CommonFun.ConvertToString(row["FAppSecret"]);

            }
            else { return ""; }
        }

    #region 商城基础信息

    /// <summary>
    /// 根据corpid获取商城基础信息
    /// </summary>
    public static ArrayList GetGoodClassList(string shop_appid)
        {
            // Builds a two-level tree from the classes of the corp and its top corp, read from the
            // master database: each class with FParentID 0 gets a children list of the classes
            // whose FParentID is its FItemID. Classes nested deeper than one level are not
            // attached to any node.
            var lCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            var lPtCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.TopCorpID);
            var cnString = SystemInfo.GetClusterConn(shop_appid);

            var dtbase = GetGoodClassData(lCorpID, lPtCorpID, DBHelper.ConnMaster);//集团级

            var expression = @"FParentID = 0";
            var sReader = dtbase.Select(expression);
            // Returns null, not an empty list, when no top-level class exists.
            if (sReader.Length == 0) return null;
            var selectedDataTable = sReader.CopyToDataTable();
            var bases = DBHelper.DataTable2ArrayList(selectedDataTable);//基础信息集合
            var retdata = new ArrayList();
            foreach (Hashtable item in bases)
            {
                // For example a top class with FItemID 7 selects rows with FParentID = 7 from the
                // same table; when there are none, children is an empty list.
                expression = string.Format(@"FParentID = {0}", CommonFun.ConvertToBigInt(item["FItemID"]));
                var dataRow = dtbase.Select(expression);

                var attrs = new ArrayList() { };
                if (dataRow.Length != 0)
                {
                    DataTable dt = dataRow.CopyToDataTable();
                    attrs = DBHelper.DataTable2ArrayList(dt);//基础信息属性集合
                }
                item["children"] = attrs;
                retdata.Add(item);
            }
            return retdata;
        }

        /// <summary>
        /// 获取基础信息
        /// </summary>
        public static DataTable GetGoodClassData(int mCorpID, int mPtCorpID, string connstr)
        {
            // A class is returned when it belongs to mCorpID, or to mPtCorpID when that is
            // positive, and its FDeleted is above zero; with mPtCorpID 0 only the corp's own
            // classes come back.
            var sql =
                @"SELECT FItemID, FName, FIcon, FParentID FROM  dbo.t_GoodsClass where (FCorpID = @mCorpID or (FCorpID = @mParentID and @mParentID > 0)) and FDeleted  > 0";
            SqlParameterList parasMobile = new SqlParameterList();
            parasMobile.Add("@mParentID", SqlDbType.Int, mPtCorpID);
            parasMobile.Add("@mCorpID", SqlDbType.BigInt, mCorpID);
            DataTable table = DBHelper.GetDataTable(sql, parasMobile.Get_List(), connstr);
            return table;
        }

        #endregion

        #region 购物车记录删除
        /// <summary>
        /// 撤销购物车
        /// </summary>
        /// <param name="detailed"></param>
        /// <returns></returns>
        public static int DelShoppingCart(string shop_appid, System.Collections.ArrayList detailed, ref string msg)
        {
            // Deletes each listed goods id from the current user's t_UserShopping rows inside one
            // transaction, so either all deletes commit or none do. Returns 1 on success and 0
            // after a SqlException, whose text, with line breaks removed, goes to msg.
            var lCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
            var lUserID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.UserID);
            var cnString = SystemInfo.GetClusterConn(shop_appid);
            SqlConnection conn = new SqlConnection(cnString);
            conn.Open();
            //启动一个事务   
            SqlTransaction sqlTrans = conn.BeginTransaction();

            try
            {
                var strSql = "Delete t_UserShopping where FUserID = @mUserID and FGoodsID = @FGoodsID";
                // An empty list commits a transaction with no deletes and still returns 1.
                foreach (Hashtable item in detailed)
                {
                    // The current user id is written into each caller-supplied item under mUserID,
                    // matching the @mUserID name in the SQL, before the item is passed to
                    // DBHelper.SetArgs; the caller's hashtables are modified.
                    item["mUserID"] = lUserID;
                    SqlCommand cmd = new SqlCommand(strSql, conn);
                    cmd.Connection = conn;
                    cmd.Transaction = sqlTrans;
                    cmd.Parameters.Clear();
                    if (item != null)
                        DBHelper.SetArgs(strSql, item, cmd);
                    cmd.ExecuteNonQuery();
                }
                //写入事务完成提交
                sqlTrans.Commit();

                msg = "删除成功";
            }
            catch (SqlException ex)
            {
                //发生异常回滚
                sqlTrans.Rollback();
                msg = ex.Message.Replace("\r\n", "");
                return 0;
            }
            finally
            {
                // Exceptions other than SqlException are not caught; they leave the transaction
                // uncommitted and propagate after the connection is closed here.
                conn.Close();
                conn = null;
            }
            return 1;
        }
        #endregion
        #region 服务续费
        /// <summary>
        /// Records a pay order in y_Mall_PayOrder with state 0 and returns the generated order
        /// number, or an empty string with the exception text in msg. dic must supply FItemID,
        /// stored as MInterID, and number, the bill number the order number is built from; with the
        /// default null dic the lookup throws and lands in that catch.
        /// </summary>
        public static string SaveRenewalsOrder(int FCorpID, int FUserID, decimal Money, int mYears, ref string msg, int type,string shop_appid, Dictionary<string, object> dic=null)
        {
            try
            {
                var mPtCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.TopCorpID);

                long FPayID = CommonFun.ConvertToBigInt(dic["FItemID"]);
                string FBillNo = dic["number"] as string;
                string order_no = GetMobilePayClientSn(FBillNo);
                // FBillNo stores the generated order number, not the bill number itself, and is
                // the key SetRepeatQueryPay_Thread uses to find this row.
                var mSql = "insert into y_Mall_PayOrder(MInterID,FBillNo,FMoney,FProductName,FCreateTime ,FPayState )" +
                    "values(@MInterID,@BillNo,@Money,@FProductName,getdate(),0)";

                SqlParameterList parasOrderInfo = new SqlParameterList();
                parasOrderInfo.Add("@MInterID", SqlDbType.BigInt, FPayID);
                parasOrderInfo.Add("@BillNo", SqlDbType.VarChar, order_no);
                parasOrderInfo.Add("@Money", SqlDbType.Decimal, Money);
                parasOrderInfo.Add("@FProductName", SqlDbType.VarChar, "");
                DBHelper.ExeSQL(mSql, parasOrderInfo.Get_List(), DBHelper.ConnMaster);
                return order_no;
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return "";
            }
        }
        /// <summary>
        /// Milliseconds since the Unix epoch in UTC, rounded to a whole number by Convert.ToInt64.
        /// </summary>
        public static long GetTimeStampMS()
        {
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalMilliseconds);
        }
        /// <summary>
        /// Appends a millisecond timestamp to the bill number and keeps at most the last 32
        /// characters. For example a 5-character bill number plus a dash and a 13-digit timestamp
        /// gives 19 characters and is kept whole; a 25-character bill number gives 39, so its first
        /// 7 characters are cut off while the timestamp survives.
        /// </summary>
        public static string GetMobilePayClientSn(string sBillNo)
        {
            string sResult;
            sResult = sBillNo + "-" + MallCommon.GetTimeStampMS();

            if (sResult.Length > 32)
            {
                sResult = sResult.Substring(sResult.Length - 32);
            }
            return sResult;
        }


        /// <summary>
        /// 开启线程循环轮浏第三方支付单的支付结果
        /// </summary>
        public static void SetRepeatQueryPay(ArrayList rows, string order_no, int business_id, int FYears, int type, string shop_appid)
        {
            // Returns at once; polling runs on a new thread with a 512 KB stack, named after the
            // order number.
            Thread RepeatQueryPay = new Thread(() => SetRepeatQueryPay_Thread(rows, order_no, business_id, FYears, type, shop_appid), 1024 * 512);
            RepeatQueryPay.Name = string.Format("Thread{0}", order_no);
            RepeatQueryPay.Start();

        }
        /// <summary>
        /// Waits 10 seconds, then queries the payment provider through SxfPayCommon.Query every 10
        /// seconds. num is tested before it is incremented, so the loop ends after the query made
        /// while num was 13, giving 14 queries over roughly two and a half minutes. A successful
        /// query does not stop the loop, so later successful queries write the same updates again.
        /// </summary>
        public static void SetRepeatQueryPay_Thread(ArrayList rows, string order_no, int business_id, int FYears, int type, string shop_appid)
        {
            bool isFirst = true;
            int waitTime = 10000;
            int num = 0;
            // An exception in the query or in either update ends the thread through the empty
            // catch, with nothing reported.
            try
            {
                Thread.Sleep(waitTime);
                while (isFirst)
                {
                    var ret = new Hashtable();
                    var b = SxfPayCommon.Query(order_no, business_id, ref ret);
                    if (b)
                    {
                        //更新订单表开始

                        string Sql = "select * from y_Mall_PayOrder where FBillNo= @FBillNo";
                        var parameter = new List<SqlParameter> {
                            new SqlParameter("@FBillNo",order_no)
                        };

                        var ordertable = DBHelper.Select(Sql, parameter.ToArray(), DBHelper.ConnMaster);
                        // The pay order's MInterID links it to the y_Mall_Master row whose
                        // KInterID is updated below.
                        if (ordertable.Count > 0)
                        {

                            var order = ordertable[0] as Hashtable;
                            var mInterID = CommonFun.ConvertToBigInt(order["MInterID"]);
                            // payTime is expected as yyyyMMddHHmmss; when it does not parse, date
                            // stays at default(DateTime).
                            DateTime.TryParseExact(CommonFun.ConvertToString(ret["payTime"]), "yyyyMMddHHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date);
                            Sql = @"UPDATE [dbo].[y_Mall_PayOrder] SET  [FPayTime] = @FPayTime, [FPayState] = 1 where [FBillNo]= @FBillNo ";
                            parameter = new List<SqlParameter> {
                                new SqlParameter("@FPayTime", date),
                                new SqlParameter("@FBillNo",order_no)
                            };
                            // The pay order is marked paid first, then the mall order is set to
                            // state 1 with pay flag and type 1, through two separate ExeSQL calls.
                            DBHelper.ExeSQL(Sql, parameter.ToArray(), DBHelper.ConnMaster);


                            Sql = @"UPDATE [dbo].[y_Mall_Master] SET [FStateID] = 1,[FPayDate]=@FPayDate,[FPayFlag] = 1,[FPayType] = 1 where [KInterID]= @KInterID ";
                            parameter = new List<SqlParameter> {
                                new SqlParameter("@KInterID", mInterID),
                                new SqlParameter("@FPayDate", date)
                            };
                            DBHelper.ExeSQL(Sql, parameter.ToArray(), DBHelper.ConnMaster);

                        }
                        //更新订单表结束
                    }
                       if (num > 12) isFirst = false;
                        num++;
                    Thread.Sleep(waitTime);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Runs pr_bi_RechargeSMS on the shop's cluster database and returns true only when its
        /// first row has a retvalue above zero; a null table, no rows or any exception give false.
        /// </summary>
        public static bool PaySMS(string shop_appid, string BillNo, string payID)
        {
            try
            {
                int mCorpID = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
                var cluster_cnnString = SystemInfo.GetClusterConn(shop_appid);
                var sql = "exec pr_bi_RechargeSMS @FBillNo,@FPayID";

                SqlParameterList p = new SqlParameterList();
                p.Add("@FBillNo", SqlDbType.VarChar, BillNo);
                p.Add("@FPayID", SqlDbType.VarChar, payID);
                DataTable dt = DBHelper.GetDataTable(sql, p.Get_List(), cluster_cnnString);
                if (dt == null) return false;
                if (dt.Rows.Count == 0) return false;
                if (CommonFun.ConvertToInt(dt.Rows[0]["retvalue"]) > 0) return true;
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        #endregion

        #region 购物车商品删除


        /// <summary>
        /// Removes all y_Mall_Shopping rows for the WeChat user in the given corp on the master
        /// database, and returns false instead of throwing when the delete fails.
        /// </summary>
        public static bool DelCart(long FWeixinID,long  FCorpID)
        { 

            System.Text.StringBuilder strLocalSql = new System.Text.StringBuilder();
            var parameters = new List<SqlParameter>();

            strLocalSql.Append("Delete from y_Mall_Shopping where FWeixinID = @FWeixinID and FCorpID = @FCorpID");
            parameters.Add(new SqlParameter("@FWeixinID", FWeixinID));
            parameters.Add(new SqlParameter("@FCorpID", FCorpID));
            try
            {
                DBHelper.ExeSQL(strLocalSql.ToString(), parameters.ToArray(), DBHelper.ConnMaster);
                return true;
            }
            catch (Exception e)
            {
                return false;
            }


        }

        #endregion
        #region 子账套续费逻辑
        /// <summary>
        /// Applies a paid renewal for corp mCorpID: it needs exactly one unpaid y_ipay row for the
        /// order, then queues all changes as commands passed together to DBHelper.ExecuteSqlTran on
        /// the corp's cluster database. Returns false when that row is missing or duplicated or
        /// when anything throws, true otherwise.
        /// </summary>
        public static bool SetSoftwareService(System.Collections.ArrayList rows, string order_no, int mCorpID, string transactionId,int years)
        {
            try
            {
                long FPayID = 0;
                if (!ExistsNoPayItem(order_no, mCorpID, ref FPayID)) return false;
                //先从主库中获取集群数据库连接
                var cnString = SystemInfo.GetClusterConn(mCorpID);

                List<DBHelper.CommandInfo> infos = new List<DBHelper.CommandInfo>();
                // FPayID, the year count and mCorpID are formatted into the text while the
                // transaction id goes in as a parameter. The new corp end time starts from the
                // later of now and the current FEndTime: with years 2, an end time already past
                // becomes now plus 2 years, and one still ahead is pushed 2 years beyond itself.
                var strSql = string.Format(@"declare @time datetime
                        select @time=case when FEndTime<=getdate() then getdate() else FEndTime end from t_corpration where FItemID={4}
                        update y_iPay set FPay=1,FPayID=@FTransactionID,FPayTime=getdate() where FItemID={0}
                        update t_corpration set FEndTime=dateadd({2},{3},@time) where FItemID={4}
                        ",FPayID,transactionId,"year",years, mCorpID);
                SqlParameterList parasTransaction = new SqlParameterList();
                parasTransaction.Add("@FTransactionID", SqlDbType.VarChar, transactionId);
                DBHelper.CommandInfo info = new DBHelper.CommandInfo(strSql, parasTransaction.Get_List());
                infos.Add(info);

                 // Per product, a new detail row gets an id from pr_bi_GetMaxAutoID and an end
                 // date counted from the later of now and the product's latest FEndDate, and
                 // t_CorpProduct is pointed at that detail. A product with no t_CorpProduct rows
                 // or only null end dates starts from now.
                 strSql = @"declare @FDetailID bigint  declare @endtime datetime
                        exec dbo.pr_bi_GetMaxAutoID 't_CorpProductDetail','FDetailID',1,@FDetailID out 
                        select @endtime= case when isnull(max(FEndDate),getdate())<=getdate() then getdate() else max(FEndDate) end 
                        from t_CorpProduct where FCorpID=@FCorpID and FProductID=@FProductID 
                        insert into t_CorpProductDetail(FDetailID,FCorpID,FPayID,FProductID,FDate,FEndDate) 
                        values(@FDetailID,@FCorpID,@FPayID,@FProductID,getdate(),dateadd({0},@FTime,@endtime) )                            
                        update t_CorpProduct set FDetailID=@FDetailID,FEndDate=dateadd({0},@FTime,@endtime) 
                        where FCorpID=@FCorpID and FProductID=@FProductID ";
                string name = "";
                foreach (Hashtable hashtable in rows)
                {
                    // Only rows whose checked value converts to true are renewed; the others add
                    // no commands.
                    if (CommonFun.ConvertToBoolean(hashtable["checked"]))
                    {
                        var FProductID = CommonFun.ConvertToInt(hashtable["FItemID"]);

                        SqlParameterList parasOrderInfo = new SqlParameterList();
                        parasOrderInfo.Add("@FCorpID", SqlDbType.Int, mCorpID);
                        parasOrderInfo.Add("@FPayID", SqlDbType.BigInt, FPayID);
                        parasOrderInfo.Add("@FProductID", SqlDbType.BigInt, FProductID);
                        parasOrderInfo.Add("@FTime", SqlDbType.Int, years);
                        // The first pass replaces {0} with year; after that the text has no
                        // placeholders left, so later Format calls return it unchanged.
                        strSql = string.Format(strSql,"year");
                        DBHelper.CommandInfo info1 = new DBHelper.CommandInfo(strSql, parasOrderInfo.Get_List());
                        infos.Add(info1);
                        // Products 1, 2, 4 and 7 each also add a t_POSTerminal row with no
                        // terminal number, while 6, 24 and 25 add one labelled with their terminal
                        // name; each expires years after now, not after the product's end date.
                        if (FProductID == 2 || FProductID == 1 || FProductID == 4 || FProductID == 7)
                        {
                            name = "insert into t_POSTerminal(FCorpID,FCreateTime,FEndTime) values(@FCorpID,getdate(),dateadd({0},@year,getdate()))";
                            name = string.Format(name, "year");
                            parasOrderInfo = new SqlParameterList();
                            parasOrderInfo.Add("@FCorpID", SqlDbType.Int, mCorpID);
                            parasOrderInfo.Add("@year", SqlDbType.Int, years);
                            info = new DBHelper.CommandInfo(name, parasOrderInfo.Get_List());
                            infos.Add(info);
                        }
                        if (FProductID == 6)
                        {
                            name = string.Format(@"insert into t_POSTerminal(FCorpID,FCreateTime,FEndTime,FTerminalNo) 
                                        values(@FCorpID,getdate(),dateadd({0},@year,getdate()),'MobileTerminal')","year");
                            parasOrderInfo = new SqlParameterList();
                            parasOrderInfo.Add("@FCorpID", SqlDbType.Int, mCorpID);
                            parasOrderInfo.Add("@year", SqlDbType.Int, years);
                            info = new DBHelper.CommandInfo(name, parasOrderInfo.Get_List());
                            infos.Add(info);
                        }
                        if (FProductID == 24)
                        {
                            name = string.Format(@"insert into t_POSTerminal(FCorpID,FCreateTime,FEndTime,FTerminalNo) 
                                        values(@FCorpID,getdate(),dateadd({0},@year,getdate()),'MarketingTerminal')", "year");
                            parasOrderInfo = new SqlParameterList();
                            parasOrderInfo.Add("@FCorpID", SqlDbType.Int, mCorpID);
                            parasOrderInfo.Add("@year", SqlDbType.Int, years);
                            info = new DBHelper.CommandInfo(name, parasOrderInfo.Get_List());
                            infos.Add(info);
                        }
                        if (FProductID == 25)
                        {
                            name = string.Format(@"insert into t_POSTerminal(FCorpID,FCreateTime,FEndTime,FTerminalNo) 
                                        values(@FCorpID,getdate(),dateadd({0},@year,getdate()),'AndroidTerminal')", "year");
                            parasOrderInfo = new SqlParameterList();
                            parasOrderInfo.Add("@FCorpID", SqlDbType.Int, mCorpID);
                            parasOrderInfo.Add("@year", SqlDbType.Int, years);
                            info = new DBHelper.CommandInfo(name, parasOrderInfo.Get_List());
                            infos.Add(info);
                        }
                    }
                }
                // pr_bi_SetCorpProdcutAuto is queued last, after every renewal command, and the
                // whole list is executed in one call.
                name = "exec pr_bi_SetCorpProdcutAuto @FCorpID";
                SqlParameterList orderInfo = new SqlParameterList();
                orderInfo.Add("@FCorpID", SqlDbType.Int, mCorpID);
                DBHelper.CommandInfo CommandInfos = new DBHelper.CommandInfo(name, orderInfo.Get_List());
                infos.Add(CommandInfos);
                DBHelper.ExecuteSqlTran(infos, cnString);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        #endregion

        #region 获取未支付的交易记录
        /// <summary>
        /// Finds the unpaid y_ipay row for the order and corp on the cluster database; only exactly
        /// one match sets mPayID and returns true, while zero or several matches return false and
        /// leave mPayID unchanged.
        /// </summary>
        private static bool ExistsNoPayItem(string order_no, int mCorpID,ref long mPayID)
        {

            String sql = "select FItemID from y_ipay where FBillNo=@FBillNo and FCorpID =@FCorpID and FPay=0";

            //先从主库中获取集群数据库连接
            var cnString = SystemInfo.GetClusterConn(mCorpID);
            SqlParameterList p = new SqlParameterList();
            p.Add("@FBillNo", SqlDbType.VarChar, order_no);
            p.Add("@FCorpID", SqlDbType.Int, mCorpID);
            System.Data.DataTable dt =DBHelper.GetDataTable(sql, p.Get_List(), cnString);
            if (dt == null || dt.Rows.Count == 0) return false;
            else if (dt.Rows.Count == 1) { mPayID = CommonFun.ConvertToBigInt(dt.Rows[0]["FItemID"]); return true; }
            else return false;
        }
        #endregion 
    }
}

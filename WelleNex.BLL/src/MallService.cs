/*
 * Serves a small online shop and its mini-program users from SQL Server: ads, goods lists and
 * counts, payment methods, carts, coupons, shipping addresses, a phone-number login and
 * mini-program code images. Every method is static, runs its SQL through DBHelper on ConnMaster
 * with SqlParameter arrays, and returns DBHelper's rows (an ArrayList of Hashtables or a
 * DataTable) or a Result_Model. The WeChat calls all start in GetAccessTokenAsync, which reads the
 * app secret with GetAppSecret and fetches a token. LoginByPhoneOneKey and GetQrCode then add that
 * token to their own API request. New ids for inserts come from pr_bi_GetMaxAutoIDEx, through
 * GetMaxAutoID or by direct calls to that procedure.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using WelleNex.Model;
using System.Web.Hosting;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Drawing;
using Flurl.Http;

namespace WelleNex.BLL
{
    /// <summary>
    /// 商城服务
    /// </summary>
    public class MallService
    {

        #region 广告
        /// <summary>
        /// 读取商城顶部轮播图
        /// </summary>
        /// <param name="DataType">1-顶部图片 ， 2-小图标菜单</param>
        /// <param name="CorpID">商家ID</param>
        /// <param name="TopNum">限制条数</param>
        /// <returns></returns>
        public static System.Collections.ArrayList GetAdvList(int DataType, Int64 CorpID, int TopNum = 0)
        {
            // Runs pr_wap_GetAdvList for one corporation and data type. The corp and type go in as
            // bound parameters, but TopNum is formatted straight into the command text as the
            // third positional argument, so TopNum 5 gives "Exec pr_wap_GetAdvList
            // @FCorpID,@FDataType,5".
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> Parameter = new List<SqlParameter>();

            strSql.AppendFormat("Exec pr_wap_GetAdvList @FCorpID,@FDataType,{0}", TopNum);

            Parameter.Add(new SqlParameter("@FCorpID", CorpID));
            Parameter.Add(new SqlParameter("@FDataType", DataType));

            string sSql = strSql.ToString();
            // Each row comes back as one Hashtable in the ArrayList that DBHelper.Select returns,
            // so callers index columns by name.
            return DBHelper.Select(sSql, Parameter.ToArray(), DBHelper.ConnMaster);
        }
        #endregion




            #region 商品所有列表

            /// <summary>
            /// 获取商品列表
            /// </summary>
            /// <param name="mCorpID"></param>
            /// <param name="mPageIndex"></param>
            /// <param name="mPageSize"></param>
            /// <param name="mClassID"></param>
            /// <param name="mBrandID"></param>
            /// <param name="mConditon"></param>
            /// <param name="mOrderType"></param>
            /// <returns></returns>
        public static System.Collections.ArrayList GetGoodsList(int mCorpID, int mPageIndex, int mPageSize, int mClassID, int mBrandID, string mConditon, int mOrderType)
        {
            // Returns one page of goods through pr_wap_GetGoodFormClass. The page, class, brand,
            // search text and order type are all passed through unchanged for the procedure to
            // interpret.
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> Parameter = new List<SqlParameter>();

            // The procedure takes positional arguments, so the order of the placeholders in this
            // text decides which procedure argument gets which value. Page size comes first, then
            // page index. The order of the Parameter.Add calls does not matter, because values
            // match placeholders by name. The embedded tab is only whitespace.
            strSql.AppendFormat("Exec pr_wap_GetGoodFormClass  \t@mPageSize ,@mPageIndex,@m_Member_Class_ID ,@mCorpID ,@mBrandID  ,@mOrderType  ,@mConditon");
            Parameter.Add(new SqlParameter("@mPageSize", mPageSize));
            Parameter.Add(new SqlParameter("@mPageIndex", mPageIndex));
            Parameter.Add(new SqlParameter("@m_Member_Class_ID", mClassID));
            Parameter.Add(new SqlParameter("@mCorpID", mCorpID));
            Parameter.Add(new SqlParameter("@mBrandID", mBrandID));
            Parameter.Add(new SqlParameter("@mOrderType", mOrderType));
            Parameter.Add(new SqlParameter("@mConditon", mConditon));

            string sSql = strSql.ToString();
            return DBHelper.Select(sSql, Parameter.ToArray(), DBHelper.ConnMaster);


        }

        #endregion

        #region 微信手机登录公共方法
        /// <summary>
        /// 微信手机号
        /// </summary>
        /// <param name="m_CorpID"></param>
        /// <param name="m_code"></param>
        /// <param name="m_union_id"></param>
        /// <param name="m_stockID"></param>
        /// <param name="appid"></param>
        /// <param name="FParentID"></param>
        /// <returns></returns>
        public static async Task<Model.Result_Model> LoginByPhoneOneKey(int m_CorpID, string m_code, string m_union_id, Int64 m_stockID, string appid, int FParentID)
        {

            // The token comes first because the phone-number request needs it. If the token call
            // failed, m_access_resp is null and the URL below ends with an empty token, but the
            // request is still sent.
            Dictionary<string, object> m_access_resp = await GetAccessTokenAsync(appid);

            int status = 0;
            // Writes only a marker when a token is present. Otherwise it logs the serialized
            // response, which is the text "null" when the token call returned nothing.
            SystemInfo.writeServiceLog("GetAccessTokenAsync", (m_access_resp != null && m_access_resp.ContainsKey("access_token")) ? "access_token ok" : JsonConvert.SerializeObject(m_access_resp), "1", "1A", DBHelper.ConnMaster);

            using (var client = new HttpClient())
            {
                try
                {
                    // The "as string" cast yields null when access_token is missing or not a
                    // string, and concatenating null into the URL gives an empty token.
                    string m_access_token = (m_access_resp != null && m_access_resp.ContainsKey("access_token") ? m_access_resp["access_token"] as string : null);

                    // URL地址
                    var url = (System.Configuration.ConfigurationManager.AppSettings["WeixinApiUrl"] ?? "https://api.weixin.qq.com") + "/wxa/business/getuserphonenumber?access_token=" + m_access_token;


                    // The request body is a JSON object with one field, code, holding the m_code
                    // the caller received.
                    var jsonData = new { code = m_code };
                    string jsonString = JsonConvert.SerializeObject(jsonData);


                    StringContent content = new StringContent(jsonString, Encoding.UTF8, "application/json");

                    // POST请求
                    content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                    HttpResponseMessage response = await client.PostAsync(url, content);
                    // A non-success HTTP status throws HttpRequestException. That is caught below,
                    // and the method then returns the "手机号获取失败" result.
                    response.EnsureSuccessStatusCode();

                    string result = await response.Content.ReadAsStringAsync();
                    var res = JsonConvert.DeserializeObject<Dictionary<string, object>>(result);

                    // errcode is serialized back to JSON text, so a numeric 0 becomes the string
                    // "0" compared below. A missing errcode key throws KeyNotFoundException, which
                    // the HttpRequestException handler does not catch, so it reaches the caller.
                    string m_errcode = JsonConvert.SerializeObject(res["errcode"]);

                    SystemInfo.writeServiceLog("getuserphonenumber", result, "2", "2B", DBHelper.ConnMaster);


                    // Any nonzero errcode skips the whole login block and falls through to the
                    // failure result at the end of the method.
                    if (m_errcode == "0")
                    {
                        Hashtable ht = new Hashtable();
                        // Deserializing to Dictionary<string, object> leaves nested objects as
                        // JObject. Serializing phone_info and deserializing it again turns it into
                        // a plain dictionary, so purePhoneNumber can be read by key.
                        Dictionary<string, object> m_phone_info = JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(res["phone_info"]));
                        string m_phone_number = m_phone_info["purePhoneNumber"] as string;
                        // The Weixin user is found by the caller-supplied union id within this
                        // corporation, not by the phone number the API returned.
                        string sql = "SELECT  [FItemID],[FOpenID],[FCorpID],[FUserID],[FCreateTime],[FLoginTime],[FPhone],[FUnionID],[FNiName],[FGender],[FCity],[FProvince],[FCountry],[FAvatarUrl],[FHostID],[FSettingID],[FStockID],[FMemberID]  FROM [KingCloudShop].[dbo].[t_UserWeixin] where [FUnionID] = @FUnionID  and FCorpID = @FCorpID";
                        List<SqlParameter> ltpara = new List<SqlParameter>()
                            {
                                new SqlParameter("@FUnionID",m_union_id),
                                 new SqlParameter("@FCorpID",m_CorpID)
                            };

                        System.Collections.ArrayList userWx = DBHelper.Select(sql, ltpara.ToArray(), DBHelper.ConnMaster);

                        // With no matching Weixin row, the method returns status 0 and writes
                        // nothing to the database.
                        if (userWx.Count == 0)
                        {
                            return new Result_Model(status, "用户不存在！", "");
                        }
                        SystemInfo.writeServiceLog("queryUserWx", "用户不存在！", "3", "3C", DBHelper.ConnMaster);

                        // Only the first matching row is used. The "as" casts give null when a
                        // column is DBNull or has a different CLR type, such as an int column read
                        // as long?. m_FWeixinId.Value below then throws.
                        Hashtable userWxInfo = userWx[0] as Hashtable;
                        string m_FPhone = userWxInfo["FPhone"] as string;
                        int? m_FUserID = userWxInfo["FUserID"] as int?;
                        long? m_FWeixinId = userWxInfo["FItemID"] as long?;






                        // A null phone number skips the block, and the method returns the failure
                        // result after the catch.
                        if (m_phone_number != null)
                        {

                            string m_sql = "Select * from t_UserWeixin where FUnionID = @FUnionID and FCorpID = @FCorpID";

                            // now is captured once so the member's start and create dates and the
                            // login time all get the same value.
                            DateTime now = DateTime.Now;


                            // Takes the corporation's member classes with FDeleted = 1, the same
                            // value the inserts below write. FDefault descending puts a
                            // default-flagged class first, and that first row becomes the new
                            // member's class.
                            m_sql = "Select * from t_MemberClass  where FCorpID = @mCorpId and FDeleted = 1  order by FDefault desc";
                            ArrayList m_Member_Class_List = DBHelper.Select(m_sql, new List<SqlParameter>() { new SqlParameter("@mCorpId", m_CorpID) }.ToArray(), DBHelper.ConnMaster);
                            // Ticks are 100-nanosecond units, so dividing by 10000 twice gives
                            // units of 10 seconds. For example, 25 seconds is 250,000,000 ticks,
                            // which gives 2. The value written to FModifyTime and FLastTime
                            // therefore rises by 1 every 10 seconds.
                            long timeStamp = DateTime.Now.Ticks / 10000 / 10000;
                            long m_Member_Class_ID = 0;
                            long m_member_ID = 0;

                            if (m_Member_Class_List.Count > 0)
                            {
                                m_Member_Class_ID = CommonFun.ConvertToBigInt((m_Member_Class_List[0] as Hashtable)["FItemID"]);
                            }
                            else
                            {
                                // With no class, a new id is allocated and a class named "会员分类" is
                                // created with discount 1 and FNumber equal to its id. The same
                                // batch records that id and timestamp in t_DataExchangeList for
                                // data type 8.
                                m_Member_Class_ID = GetMaxAutoID("t_MemberClass", "FItemID");
                                m_sql = "Insert Into dbo.t_MemberClass(FItemID, FParentID, FCorpID, FNumber, FName, FTypeID," +
                                                        " FDiscount, FPointFlag, FAmountFlag, FDeleted, FModifyTime, FCreateTime,FCardType)" +
                                                        " Values(@mClassID, 0, @mCorpId, @mClassID, '会员分类', 0,"
                                                      + "1, 1, 1, 1, @Timestamp, Getdate(),0); update t_DataExchangeList " +
                                                        " set FLastID=@mClassID,FLastTime=@Timestamp where FCorpID=@mCorpId and FDatatype=8";
                                DBHelper.ExeSQL(m_sql, new List<SqlParameter>() {
																			new SqlParameter("@mCorpId", m_CorpID),
																			new SqlParameter("@mClassID", m_Member_Class_ID),                                                                   
																			new SqlParameter("@Timestamp", timeStamp)                                                                   
                                                                                }.ToArray(), DBHelper.ConnMaster);
                            }


                            // The member is matched by phone within the corporation. A phone
                            // already registered there reuses that member, so no duplicate member
                            // is created for it.
                            m_sql = "select * from t_Member where FCorpId=@mCorpId and FPhone=@mPhone and FDeleted=1";
                            System.Collections.ArrayList m_member_list = DBHelper.Select(m_sql,
                                new List<SqlParameter>() {
														new SqlParameter("@mCorpId", m_CorpID) ,
														new SqlParameter("@mPhone", m_phone_number) }.ToArray(), DBHelper.ConnMaster);
                            if (m_member_list.Count > 0)
                            {
                                m_member_ID = CommonFun.ConvertToBigInt((m_member_list[0] as Hashtable)["FItemID"]);
                            }
                            else
                            {
                                // A new member gets an allocated id, with the phone used as both
                                // number and name. The batch adds the t_MemberDetail row, runs
                                // pr_bi_CouponGive for the new member, and records the id in
                                // t_DataExchangeList for data type 9.
                                m_member_ID = GetMaxAutoID("t_Member", "FItemID");
                                //主单
                                m_sql = @"insert into t_Member(FItemID,FCorpID,FClassID,FPhone,FNumber,FName,FDiscount,FPoint  
		                 ,FPointFlag,FAmount,FAmountFlag,FPassword,FDeleted,FModifyTime,FQty)  
		                 values (@iMaxNo,@mCorpId,@m_Member_Class_ID,@mPhone,@mPhone,@mName,@Discount,0,  
		                 1,0,1,'IKh5dDSp8GJIN2z+h+2Hrg==',1,@Timestamp,0);

		                 insert into t_MemberDetail(FItemID,Fsex,FStartTime,FEndTime,FCreateTime,FAmount,FSheFlag,
		                 FSheAmount,FParentID,FSourceType,fk_users_id)  
		                 values (@iMaxNo,0,@date,@endDate,@date,0,0,0,0,2,0);
                         exec pr_bi_CouponGive @mCorpId,@iMaxNo,'';
		                update t_DataExchangeList set FLastID=@iMaxNo,FLastTime=@Timestamp where FCorpID=@mCorpId and FDataType=9
";
                                // The membership end date is set 100 years after now.
                                DateTime endDate = now.AddYears(100);
                                // @Discount copies the chosen class's FDiscount when a class
                                // already existed. Otherwise it is 1, the discount the class
                                // created above received.
                                DBHelper.ExeSQL(m_sql, new List<SqlParameter>() {
																new SqlParameter("@iMaxNo",m_member_ID),
																new SqlParameter("@mCorpId",m_CorpID) ,
																new SqlParameter("@m_Member_Class_ID",m_Member_Class_ID),
																new SqlParameter("@mPhone",m_phone_number) ,
																new SqlParameter("@mName",m_phone_number) ,
																new SqlParameter("@Discount",m_Member_Class_List.Count > 0 ?  (m_Member_Class_List[0] as Hashtable)["FDiscount"]:1) ,
																new SqlParameter("@Timestamp", timeStamp),
																new SqlParameter("@date", now),   
                                                                new SqlParameter("@endDate", endDate),
                                                                
                                                                }.ToArray(), DBHelper.ConnMaster);

                            }
                            // Links the Weixin row(s) for this union id and corporation to the
                            // member found or created above. This runs for every successful phone
                            // fetch, before the phone-binding check further down.
                            m_sql = "update t_UserWeixin set FMemberID = @FMemberID where FUnionID = @FUnionID and FCorpID = @FCorpID";
                            DBHelper.ExeSQL(m_sql, new List<SqlParameter>() { 
                                                 new SqlParameter("@FMemberID", m_member_ID),
                                                 new SqlParameter("@FUnionID", (userWx[0] as Hashtable)["FUnionID"]),
                                                new SqlParameter("@FCorpID",m_CorpID) }.ToArray(), DBHelper.ConnMaster);





                            // Stamps the login time on the Weixin row and appends a row to
                            // t_UserWeixinLogin. Both writes happen before the branch below, so
                            // they also happen when the login is later refused.
                            m_sql = @"Update dbo.t_UserWeixin Set FCorpID = @FCorpID, FLoginTime = @FLoginTime where FItemID = @FWeixinID;  
                Insert into t_UserWeixinLogin(FWeixinID,FCorpID,FloginTime) values(@FWeixinID,@FCorpID,@FloginTime)";

                            DBHelper.ExeSQL(m_sql, new List<SqlParameter>() {
													new SqlParameter("@FCorpID", m_CorpID),
                                                    new SqlParameter("@FloginTime", now),
													new SqlParameter("@FWeixinID", (userWx[0] as Hashtable)["FItemID"])
												}.ToArray(), DBHelper.ConnMaster);

                            // Indexing [0] is safe here because this row was read above. The
                            // re-read picks up the FMemberID and FLoginTime just written.
                            ht["dt_user"] = DBHelper.Select("select * from t_UserWeixin where FItemID = @FWeixinID", new List<SqlParameter>()
                {
                    new SqlParameter("@FWeixinID", (userWx[0] as Hashtable)["FItemID"])
                }.ToArray(), DBHelper.ConnMaster)[0];

                            // The stock row is looked up by the FStockID stored on the Weixin row,
                            // not by the m_stockID argument. Indexing [0] throws
                            // ArgumentOutOfRangeException if that stock or its corporation row is
                            // missing.
                            ht["dt_stock"] = DBHelper.Select("select a.*,c.FNumber +' '+c.FName as FCorpName,1 as FStatus   from t_Stock a inner join t_Corpration c on a.FCorpID = c.FItemID where a.FItemID = @FStockID", new List<SqlParameter>()
                {
                    new SqlParameter("@FStockID", (userWx[0] as Hashtable)["FStockID"]),
                }.ToArray(), DBHelper.ConnMaster)[0];



                            // Builds the member summary from the member, its detail, its class and
                            // its corporation, with aliases such as Ponit kept exactly as the
                            // client reads them.
                            ht["dt_member"] = DBHelper.Select(@" select a.FItemID as MemberId,b.FNumber +' '+ b.FName as CorpName,c.FName as ClassName,a.FName as NiName,a.FNumber as Number,
                   a.FPoint as Ponit,a.FAmount as Amount,d.FSex as FSex,convert(varchar(10),d.FBirthday,120) as FBirthday, c.FTypeID,a.FDiscount,d.FEmail,convert(varchar(10),d.FEndTime,120) as FEndTime,d.FAddress
     from t_Member a left join t_MemberDetail d on d.FItemID=a.FItemID left join  t_MemberClass c on a.FClassID=c.FItemID
left join  t_Corpration b on a.FCorpID=b.FItemID
    where a.FItemID = @FMemberID", new List<SqlParameter>() {
                                            new SqlParameter("@FMemberID",m_member_ID)
                                            }.ToArray(), DBHelper.ConnMaster)[0];


                            // The stored phone picks one of three paths. Null means a first
                            // binding, so a t_User is created. The same number means a returning
                            // login. A different number means the login is refused.
                            if (m_FPhone == null)
                            {
                                // Allocates the t_User id with the same procedure as GetMaxAutoID,
                                // and the same fallback: FLastID when it is read as a long,
                                // otherwise 1.
                                Hashtable iMaxHT = (DBHelper.Select("exec  pr_bi_GetMaxAutoIDEx 't_User','FItemID'", DBHelper.ConnMaster)[0] as Hashtable);
                                long m_NewIdentity = 1;
                                long? iMax = (iMaxHT?["FLastID"]) as long?;
                                m_NewIdentity = iMax == null ? 1 : iMax.Value;
                                string isql = @" 
                                    INSERT INTO [dbo].[t_User] (  [FItemID], [FCorpID], [FClassID], [FNumber], [FName],  [FTelephone], [FPassword],  [FDeleted], [FUses_name],  [FCreatDate],  [FType]) VALUES  (@FItemID, @FCorpID, @FClassID, @FNumber, @FName,  @FTelephone,@FPassword,  @FDeleted, @FUses_name,  @FCreatDate,  @FType);
                                    ";
                                // classId 0 is written to both FClassID and FType of the new
                                // t_User.
                                int classId = 0;
                                ltpara = new List<System.Data.SqlClient.SqlParameter>()
                                {
                                    new SqlParameter("@FItemID", m_NewIdentity),
                                        new SqlParameter("@FCorpID", m_CorpID),
                                        new SqlParameter("@FClassID", classId),
                                        new SqlParameter("@FNumber",m_phone_number),
                                    new SqlParameter("@FName", m_phone_number),
                                    new SqlParameter("@FTelephone", m_phone_number),
                                    new SqlParameter("@FPassword", "Ux/1bMzAovKmoO4aRnhWJf=="),
                                    new SqlParameter("@FDeleted", 1),
                                    new SqlParameter("@FUses_name",m_phone_number),
                                        new SqlParameter("@FCreatDate", DateTime.Now),
                                        new SqlParameter("@FType", classId) };

                                DBHelper.ExeSQL(isql, ltpara.ToArray(), DBHelper.ConnMaster);


                                // Saves the phone and new user id on the Weixin row(s), so the
                                // next login for this union id takes the matching-phone branch
                                // instead.
                                string msql = @"
                                        Update t_UserWeixin set FPhone = @FPhone ,FUserID=@FUserID
                                        where  FUnionID= @FUnionID and  FCorpID=@FCorpID;
                                        ";
                                DBHelper.ExeSQL(msql, new List<SqlParameter> { new SqlParameter("@FPhone", m_phone_number), new SqlParameter("@FUserID", m_NewIdentity),
                                    new SqlParameter("@FUnionID", (userWx[0] as Hashtable)["FUnionID"]),new SqlParameter("@FCorpID", m_CorpID) }.ToArray(), DBHelper.ConnMaster);




                                SystemAppModel appModel = new SystemAppModel();

                                status = 1;
                                appModel.FCorpID = m_CorpID;
                                // The new id is cast to int in the default unchecked context, so
                                // an id above int.MaxValue would wrap to a negative value.
                                appModel.FUserID = (int)m_NewIdentity;
                                appModel.FStockID = m_stockID;
                                appModel.FOwnerID = 0;
                                appModel.FParentID = FParentID;
                                // Throws InvalidOperationException when the FItemID read earlier
                                // was not a long.
                                appModel.FWeixinID = m_FWeixinId.Value;

                                // Picks the database host whose corp id range contains the parent
                                // corporation when FParentID > 0, otherwise the corporation
                                // itself. With FParentID 12, the row where FMinCorpID <= 12 <=
                                // FMaxCorpID is used. The ids are formatted into the text as
                                // integers.
                                msql = "SELECT FDbHostIP,FDbSplit,FDbHostNetIP FROM t_CorpHost where FMinCorpID <= {0} and FMaxCorpID >= {0}";
                                if (appModel.FParentID > 0) msql = string.Format(msql, appModel.FParentID); else msql = string.Format(msql, appModel.FCorpID);
                                ArrayList dataAll = DBHelper.Select(msql, DBHelper.ConnMaster);
                                if (dataAll.Count > 0)
                                {
                                    Hashtable record = (Hashtable)dataAll[0];

                                    appModel.FHostIP = CommonFun.ConvertToString(record["FDbHostIP"]);
                                    appModel.FDbSplit = CommonFun.ConvertToString(record["FDbSplit"]);

                                    // When DBHelper.DebugFlag is set, FDbHostNetIP replaces
                                    // FDbHostIP as the host.
                                    if (DBHelper.DebugFlag) appModel.FHostIP = CommonFun.ConvertToString(record["FDbHostNetIP"]);
                                }
                                // SetSystemAppID turns the filled model into the string that the
                                // client gets back as systemAppId.
                                string sSystemAppID = SystemInfo.SetSystemAppID(appModel);

                                // The first-binding result holds dt_user, dt_stock, dt_member,
                                // systemAppId and userInfo, converted to an ArrayList by
                                // Utils.HashtableToArrayList.
                                ht["systemAppId"] = sSystemAppID;
                                ht["userInfo"] = new Dictionary<string, object>()
                {
                    {"unionid", m_union_id},
                    {"openId", (userWx[0] as Hashtable)["FOpenID"]},
                    {"hasLogin",true},
                    {"FWeixinID",m_FWeixinId},
                    {"phone",m_phone_number}
                };
                                ArrayList reslist = Utils.HashtableToArrayList(ht);

                                return new Result_Model(status, "登录成功！", reslist);
                            }

                            // Ordinal string equality, so the stored phone must match the API's
                            // purePhoneNumber character for character.
                            if (m_FPhone == m_phone_number)
                            {
                                SystemAppModel appModel = new SystemAppModel();
                                status = 1;
                                appModel.FCorpID = m_CorpID;
                                // Convert.ToInt32 on a null boxed int? returns 0, so a Weixin row
                                // with no FUserID produces FUserID 0 instead of throwing.
                                appModel.FUserID = Convert.ToInt32(m_FUserID);
                                appModel.FStockID = m_stockID;
                                appModel.FOwnerID = 0;
                                appModel.FParentID = FParentID;
                                appModel.FWeixinID = m_FWeixinId.Value;

                                string msql = "SELECT FDbHostIP,FDbSplit,FDbHostNetIP FROM t_CorpHost where FMinCorpID <= {0} and FMaxCorpID >= {0}";
                                if (appModel.FParentID > 0) msql = string.Format(msql, appModel.FParentID); else msql = string.Format(msql, appModel.FCorpID);
                                ArrayList dataAll = DBHelper.Select(msql, DBHelper.ConnMaster);
                                if (dataAll.Count > 0)
                                {
                                    Hashtable record = (Hashtable)dataAll[0];

                                    appModel.FHostIP = CommonFun.ConvertToString(record["FDbHostIP"]);
                                    appModel.FDbSplit = CommonFun.ConvertToString(record["FDbSplit"]);

                                    if (DBHelper.DebugFlag) appModel.FHostIP = CommonFun.ConvertToString(record["FDbHostNetIP"]);
                                }
                                string sSystemAppID = SystemInfo.SetSystemAppID(appModel);

                                ht["systemAppId"] = sSystemAppID;
                                // The returning-login result adds userWeixin, where loginByPhone
                                // is the string "true". It also adds a store block echoing the
                                // corp, stock and parent arguments.
                                ht["userWeixin"] = new Dictionary<string, object>()
                {
                    {"unionid", m_union_id},
                    {"openId", (userWx[0] as Hashtable)["FOpenID"]},
                    {"hasLogin",true},
                    {"loginByPhone","true"},
                    {"phone",m_phone_number}
                };
                                ht["userInfo"] = new Dictionary<string, object>()
                {
                    {"unionid", m_union_id},
                    {"openId", (userWx[0] as Hashtable)["FOpenID"]},
                    {"hasLogin",true},
                    {"FWeixinID",m_FWeixinId},
                    {"phone",m_FPhone}
                };
                                ht["store"] = new Dictionary<string, object>()
                {
                    {"FCorpID", m_CorpID},
                    {"FStockID", m_stockID},
                    {"FParentID", FParentID}
                };
                                ArrayList reslist = Utils.HashtableToArrayList(ht);

                                return new Result_Model(status, "登录成功！", reslist);
                            }
                            else
                            {
                                // A mismatched phone returns status 0 with no data. The member
                                // link and login stamp written above stay in the database.
                                SystemInfo.writeServiceLog("该微信已绑定其他号码", "6", "6", "6F", DBHelper.ConnMaster);

                                return new Result_Model(status, "该微信已绑定其他号码！");
                            }

                        }



                    }
                }
                catch (HttpRequestException e)
                {
                    // Only HTTP failures are caught here. They are written to the console, then
                    // the method falls through to the failure log and result.
                    Console.WriteLine(e.Message);
                }
                // Reached after a failed HTTP call, a nonzero errcode or a null phone number. Each
                // of these returns status 0.
                SystemInfo.writeServiceLog("result", "手机号获取失败", "5", "5B", DBHelper.ConnMaster);
                return new Result_Model(status, "手机号获取失败！");
            }

        }
        #endregion

        #region 我的收货地址
        /// <summary>
        /// 获取我的收货地址
        /// </summary>
        /// <param name="m_CorpID">商家ID</param>
        /// <param name="m_UserID">当前登录微信ID</param>
        /// <returns></returns>
        public static System.Collections.ArrayList GetAddressList(int m_CorpID, int m_UserID)
        {
            // Reads t_MemberWeixinInfo rows for the Weixin accounts whose FUserID matches. The
            // WHERE on u.FUserID drops unmatched rows, so the LEFT JOIN behaves like an inner
            // join.
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> Parameter = new List<SqlParameter>();

            strSql.Append("select a.*,u.FUserID from t_MemberWeixinInfo a  left  join  t_UserWeixin  u  on  a.FWeixinID=u.FItemID    where u.FUserID = @FUserID   ");

            Parameter.Add(new SqlParameter("@FUserID", m_UserID));

            return DBHelper.Select(strSql.ToString(), Parameter.ToArray(), DBHelper.ConnMaster);
        }
        /// <summary>
        /// 获取我的收货地址
        /// </summary>
        /// <param name="m_WeixinId">当前登录微信ID</param>
        /// <returns></returns>
        public static System.Collections.ArrayList GetAddressList(Int64 m_WeixinId)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> Parameter = new List<SqlParameter>();

            // This overload reads t_WxUserAddress, the table that SaveAddress, DelAddress and
            // SetDefaultAddress change, rather than t_MemberWeixinInfo.
            strSql.Append("select *  from t_WxUserAddress     where FWeixinID= @FWeixinID   ");

            Parameter.Add(new SqlParameter("@FWeixinID", m_WeixinId));

            return DBHelper.Select(strSql.ToString(), Parameter.ToArray(), DBHelper.ConnMaster);
        }
        /// <summary>
        /// 根据ID获取收货地址
        /// </summary>
        /// <param name="id">收货地址表ID</param>
        /// <returns></returns>
        public static System.Collections.ArrayList GetAddressById(Int64 id, Int64 m_WeixinID)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> Parameter = new List<SqlParameter>();

            // Matching on both the address id and the Weixin id returns an empty list when the
            // address belongs to another user.
            strSql.Append("select *  from t_WxUserAddress    where FItemID = @FEntryID and FWeixinID = @FWeixinID");

            Parameter.Add(new SqlParameter("@FEntryID", id));
            Parameter.Add(new SqlParameter("@FWeixinID", m_WeixinID));

            return DBHelper.Select(strSql.ToString(), Parameter.ToArray(), DBHelper.ConnMaster);
        }
        /// <summary>
        /// 保存收货地址
        /// </summary>
        /// <param name="strJson">JSON</param>
        /// <returns></returns>
        public static bool SaveAddress(string strJson, Int64 m_WeixinID)
        {

            
            // Returns false, without parsing the JSON, when no Weixin user has this id.
            ArrayList userInfo = DBHelper.Select("SELECT * FROM  t_UserWeixin where FItemID =@FItemID", new List<SqlParameter>() {
																new SqlParameter("@FItemID", m_WeixinID )                                                      
                                                                }.ToArray(), DBHelper.ConnMaster);
            if(userInfo.Count==0)
                return false;

            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> Parameter = new List<SqlParameter>();

            //将json字符串转为对象
            t_WxUserAddress model = JsonConvert.DeserializeObject<t_WxUserAddress>(strJson);
            // Whatever FWeixinID the JSON carried is replaced by the argument, so the address is
            // always saved under this user.
            model.FWeixinID = m_WeixinID;


            // Counts the user's existing addresses before the change. The default rules below
            // depend on this count.
            int addressNum = DBHelper.Select("select  FItemID   from  t_WxUserAddress where FWeixinID=@FWeixinID", 
                new List<SqlParameter>() { new SqlParameter("@FWeixinID", model.FWeixinID) }.ToArray(),
                DBHelper.ConnMaster).Count;
            //新增
            if (model.FItemID <= 0)
            {
                // FItemID is not in the column list, so the row's id is not taken from the model.
                strSql.Append(@"Insert Into t_WxUserAddress(FWeixinID,FPhone,FAddress,FZipcode,FConsignee,FPrCityArea,FPrvID,FCityID,FAreaID,FDefault)
                            values (@FWeixinID,@FPhone,@FAddress,@FZipcode,@FConsignee,@FPrCityArea,@FPrvID,@FCityID,@FAreaID,@FDefault)");

                Hashtable iMaxHT = (DBHelper.Select("exec  pr_bi_GetMaxAutoIDEx 't_MemberWeixinInfo','FItemID'", DBHelper.ConnMaster)[0] as Hashtable);
                long? iMax = (iMaxHT?["FLastID"]) as long?;
                long m_NewIdentity = iMax == null ? 1 : iMax.Value;

                // The first address always becomes the default, so addressNum 0 with FDefault "0"
                // is stored as "1". When others exist and this one asks to be default, every
                // existing default is cleared first, leaving one default.
                if (addressNum == 0)
                {
                    model.FDefault = "1";
                }
                else if (model.FDefault == "1")
                {
                    DBHelper.ExeSQL("update t_WxUserAddress set  FDefault='0'  where FWeixinID=@FWeixinID ", new List<SqlParameter> { new SqlParameter("@FWeixinID", model.FWeixinID) }.ToArray(), DBHelper.ConnMaster);
                }
                // The insert's result is not checked, and the method returns true after it.
                Parameter.Add(new SqlParameter("@FWeixinID", model.FWeixinID));
                Parameter.Add(new SqlParameter("@FPhone", model.FPhone));
                Parameter.Add(new SqlParameter("@FAddress", model.FAddress));
                Parameter.Add(new SqlParameter("@FZipcode", model.FZipcode));
                Parameter.Add(new SqlParameter("@FConsignee", model.FConsignee));
                Parameter.Add(new SqlParameter("@FPrCityArea", model.FPrCityArea));
                Parameter.Add(new SqlParameter("@FPrvID", model.FPrvID));
                Parameter.Add(new SqlParameter("@FCityID", model.FCityID));
                Parameter.Add(new SqlParameter("@FAreaID", model.FAreaID));
                Parameter.Add(new SqlParameter("@FDefault", model.FDefault));
                DBHelper.ExeSQL(strSql.ToString(), Parameter.ToArray(), DBHelper.ConnMaster);
            }
            else
            {
                //修改
               
                if(addressNum == 1)
                {
                    // When the user has exactly one address, an edit keeps it as the default even
                    // if the request sent FDefault "0".
                    model.FDefault = "1";
                }
                strSql.Append(@"Update t_WxUserAddress set FPhone = @FPhone,FAddress = @FAddress,FZipcode = @FZipcode,FConsignee = @FConsignee,
                  FPrvID = @FPrvID,FCityID = @FCityID,FAreaID = @FAreaID,FPrCityArea = @FPrCityArea,FDefault=@FDefault where FItemID = @FItemID and FWeixinID = @FWeixinID");
                Parameter.Add(new SqlParameter("@FPhone", model.FPhone));
                Parameter.Add(new SqlParameter("@FAddress", model.FAddress));
                Parameter.Add(new SqlParameter("@FZipcode", model.FZipcode));
                Parameter.Add(new SqlParameter("@FConsignee", model.FConsignee));
                Parameter.Add(new SqlParameter("@FPrvID", model.FPrvID));
                Parameter.Add(new SqlParameter("@FCityID", model.FCityID));
                Parameter.Add(new SqlParameter("@FAreaID", model.FAreaID));
                Parameter.Add(new SqlParameter("@FPrCityArea", model.FPrCityArea));
                Parameter.Add(new SqlParameter("@FItemID", model.FItemID));
                Parameter.Add(new SqlParameter("@FDefault", model.FDefault));
                Parameter.Add(new SqlParameter("@FWeixinID", model.FWeixinID));

                // Defaults are cleared for all of the user's addresses, including this one, before
                // the update sets this row to "1". Running the clear after the update would leave
                // no default.
                if (addressNum > 1 && model.FDefault == "1")
                {
                    DBHelper.ExeSQL("update t_WxUserAddress set  FDefault='0'  where FWeixinID=@FWeixinID ", new List<SqlParameter> { new SqlParameter("@FWeixinID", model.FWeixinID) }.ToArray(), DBHelper.ConnMaster);
                }
                // An ExeSQL result of the string "0" makes the method return false, for example
                // when the update's WHERE matches no row of this user.
                if (DBHelper.ExeSQL(strSql.ToString(), Parameter.ToArray(), DBHelper.ConnMaster) == "0") return false;
            }
            return true;

        }

        /// <summary>
        /// 删除收货地址
        /// </summary>
        /// <param name="FEntryID">收货地址ID</param>
        /// <returns></returns>
        public static bool DelAddress(Int64 FEntryID, Int64 m_WeixinID)
        {
            // Deletes only if the address belongs to this Weixin user. The follow-up check then
            // looks the id up without the user filter and returns true only when no row with that
            // id remains.
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> Parameter = new List<SqlParameter>();

            strSql.Append("delete from t_WxUserAddress where FItemID = @FItemID and FWeixinID = @FWeixinID");

            Parameter.Add(new SqlParameter("@FItemID", FEntryID));
            Parameter.Add(new SqlParameter("@FWeixinID", m_WeixinID));

            DBHelper.ExeSQL(strSql.ToString(), Parameter.ToArray(), DBHelper.ConnMaster);

            List<SqlParameter> Parameter2 = new List<SqlParameter>();

            Parameter2.Add(new SqlParameter("@FItemID", FEntryID));

            string strSql2 = "select * from t_WxUserAddress where FItemID = @FItemID";

            ArrayList alist = DBHelper.Select(strSql2, Parameter2.ToArray(), DBHelper.ConnMaster);

            // An id owned by someone else is not deleted, and the check finds it, so the result is
            // false. An id that never existed gives true.
            return (alist.Count <= 0);
        }

        #endregion

        #region 在线支付

        /// <summary>
        /// 获得所有在线支付方式
        /// </summary>
        /// <returns></returns>
        public static System.Collections.ArrayList GetPay()
        {
            // Returns only payment methods with FStatus = 1.
            return DBHelper.Select("select * from t_Payment_Mall where FStatus = 1", DBHelper.ConnMaster);
        }

        #endregion

        #region 购物车
        /// <summary>
        /// 获取购物车
        /// </summary>
        /// <param name="FWeixinID">用户ID</param>
        /// <param name="FCorpID">店铺ID</param>
        /// <returns></returns>
        public static DataTable GetShopCart(long FWeixinID, long FCorpID, int FImportFlag = -1)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> Parameter = new List<SqlParameter>();

            // Quantity is returned as float, and prices and RealMoney (quantity times price) as
            // numeric(18,2). FWeight is 0 when no detail row exists. FThumbImage is one value from
            // dbo.f_split over FProImage with '$', with "/1/" replaced by "/1/Thumb/":
            // "img/1/a.jpg" becomes "img/1/Thumb/a.jpg".
            strSql.Append(@"select a.FEntryID,a.FCorpID,a.FGoodsID,b.FName,b.FSpec,CONVERT(float,a.FQty) as FQty,a.FIntegral,
            CONVERT(numeric(18,2),a.FPrice) as FPrice,CONVERT(numeric(18,2),b.FPosPrice) as FPosPrice,c.FBulk,
            CONVERT(numeric(18,2),a.FQty * a.FPrice) as RealMoney,b.FImportFlag,isnull(c.FWeight,0) as FWeight,
            (select top 1 REPLACE(col,'/'+CAST(1 as varchar)+'/','/'+CAST(1 as varchar)+'/Thumb/') as tcol from dbo.f_split(c.FProImage,'$')) as FThumbImage
            from y_Mall_Shopping a inner join t_Goods b on a.FGoodsID = b.FItemID left join t_GoodsDetail c on b.FItemID = c.FItemID
            where a.FWeixinID = @FWeixinID and a.FCorpID = @FCorpID");

            Parameter.Add(new SqlParameter("@FWeixinID", FWeixinID));
            Parameter.Add(new SqlParameter("@FCorpID", FCorpID));

            // The default -1 leaves out the import-flag filter. Any value of 0 or more restricts
            // the cart to goods with that FImportFlag.
            if (FImportFlag >= 0)
            {
                strSql.Append(" and b.FImportFlag = @FImportFlag");
                Parameter.Add(new SqlParameter("@FImportFlag", FImportFlag));
            }
            // Unlike the other readers in this class, this one returns a DataTable.
            return DBHelper.GetDataTable(strSql.ToString(), Parameter.ToArray(), DBHelper.ConnMaster);

        }

        #endregion



        #region 获取商品个数
        /// <summary>
        /// 获取商品个数
        /// </summary>
        /// <param name="mCorpID"></param>
        /// <param name="mClassID"></param>
        /// <param name="mBrandID"></param>
        /// <param name="mConditon"></param>
        /// <param name="mOrderType"></param>
        /// <returns></returns>
        public static int GetGoodsListCount(int mCorpID, int mClassID, int mBrandID, string mConditon, int mOrderType)
        {
            int iGoodsCount = 0;
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> Parameter = new List<SqlParameter>();

            // Counts goods listed in this corporation's mall (FMallFlag = 1) with FDeleted = 1.
            // The class, brand and name filters below are appended only when their arguments ask
            // for them.
            strSql.Append(@"select count(a.FItemID) as count  FROM dbo.t_GoodsMall AS m INNER JOIN         dbo.t_Goods AS a ON m.FGoodsID = a.FItemID INNER JOIN t_GoodsDetail b on a.FItemID = b.FItemID         where a.FDeleted = 1 and m.FMallFlag = 1 and m.FCorpID =@mCorpID ");
            Parameter.Add(new SqlParameter("@mCorpID", mCorpID));
            if (mClassID > 0)
            {
                // Restricts the count to the class ids returned by dbo.f_GetSonNode for mClassID.
                // A class id of 0 or less adds no class filter.
                strSql.Append(" and a.FClassID in (select FItemID from dbo.f_GetSonNode( @m_Member_Class_ID ))");
                Parameter.Add(new SqlParameter("@m_Member_Class_ID", mClassID));
            }
            if (mBrandID > 0)
            {
                strSql.Append(" and a.FBrandItemID = @mBrandID");
                Parameter.Add(new SqlParameter("@mBrandID", mBrandID));
            }
            // Only the empty string skips the name filter. A null mConditon gives the pattern
            // "%%", which matches every non-null name.
            if (mConditon != "")
            {
                // The wildcards are added in C# so the search text stays a bound parameter. Any %
                // or _ the user types still acts as a LIKE wildcard.
                string mConditonWithWildcard = "%" + mConditon + "%";
                strSql.Append(" and a.FName like @mConditonWithWildcard");
                Parameter.Add(new SqlParameter("@mConditonWithWildcard", mConditonWithWildcard));
            }
            Hashtable ht = (DBHelper.Select(strSql.ToString(), Parameter.ToArray(), DBHelper.ConnMaster)[0] as Hashtable);
            // The unboxing cast needs the count column as Int32, which is what SQL COUNT returns.
            iGoodsCount = (int)ht["count"];
            return iGoodsCount;

        }
        #endregion

        #region 优惠券列表
        /// <summary>
        /// 优惠卷
        /// </summary>
        /// <param name="m_CorpID"></param>
        /// <param name="type">0未领取 1已领取 2已过期</param>
        /// <returns></returns>
        public static System.Collections.ArrayList GetCouponList(int m_CorpID, Int64 m_MemberId, int type)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> Parameter = new List<SqlParameter>();
            strSql.Append(@"SELECT     c.FClassID,c.FName,c.FValue,c.FMinValue,c.FMaxValue,c.FDeleted,c.FRemark,c.FModifyTime,c.FCreateTime,c.FLogoUrl,c.FNotice,c.FDescription,c.FCardID,c.FAutoSendFlag,c.FDateType,c.FStartDate,c.FEndDate,c.FDays,c.FStoreFlag,c.FOnlineFlag,c.FMaxCount,c.FUsedCount,c.FActiveStartDate,c.FActiveEndDate,c.FSelectType,
s.FItemID,s.FCorpID, s.FCouponID, s.FNumber, s.FSendUserID,s.FMemberID,s.FSendTime,s.FStartTime,s.FEndTime,s.FPassword,s.FStatus,s.FAmount,s.FDeleted,s.FBillNo,s.FUseTime,s.FRemark,s.FCreateDate,s.FBatchID,s.FIntegral,s.FromBillNo,s.FActStartTime,s.FActEndTime,s.FCouponType, cl.FName as FClassName
      FROM y_CouponSend s 
      LEFT OUTER JOIN t_Coupon c on c.FItemID=s.FCouponID 
      LEFT OUTER JOIN t_CouponClass cl on c.FClassID=cl.FItemID 
      WHERE FMemberID=@FMemberID and  s.FCorpID=@FCorpID  ");
            // Type 0 means unused and not expired. Type 1 means used, whatever the date. Type 2
            // means unused and expired, since the end time is at or before now. Any other type
            // adds no status filter.
            switch (type)
            {
                case 0:
                    strSql.Append(@"  and s.FStatus=0   and s.FEndTime > GETDATE() ");
                    break;
                case 1:
                    strSql.Append(@"  and s.FStatus=1   ");
                    break;
                case 2:
                    strSql.Append(@"  and s.FStatus=0   and s.FEndTime <= GETDATE() ");
                    break;
                default:
                    break;
            }


            Parameter.Add(new SqlParameter("@FMemberID", m_MemberId));
            Parameter.Add(new SqlParameter("@FCorpID", m_CorpID));
            ArrayList memberList = DBHelper.Select(strSql.ToString(), Parameter.ToArray(), DBHelper.ConnMaster);

            // Runs one more query per coupon row and stores the linked goods under "goodsList" in
            // that row's Hashtable. The returned rows carry their goods lists with them.
            foreach (var item in memberList)
            {
                Hashtable couponInfo = (Hashtable)item;
                // The unboxing cast requires FCouponID to be a non-null bigint, or it throws
                // InvalidCastException or NullReferenceException.
                long couponId = (Int64)couponInfo["FCouponID"];

                List<SqlParameter> Parameter2 = new List<SqlParameter>();
                Parameter2.Add(new SqlParameter("@FCorpID", m_CorpID));
                Parameter2.Add(new SqlParameter("@FCouponID", couponId));
                string sSql = "SELECT cg.FGoodID,cg.FCouponID,g.* FROM t_CouponGoods cg LEFT JOIN  t_Goods  g ON  g.FItemID=cg.FGoodID WHERE cg.FCorpID=@FCorpID  and cg.FCouponID=@FCouponID";

                couponInfo["goodsList"] = DBHelper.Select(sSql, Parameter2.ToArray(), DBHelper.ConnMaster);
            }

            return memberList;
        }

        /// <summary>
        /// 优惠卷
        /// </summary>
        /// <param name="m_CorpID"></param>
        /// <param name="m_MemberId"></param>
        /// <param name="id">优惠券ID</param>
        /// <returns></returns>
        public static System.Collections.ArrayList GetCouponById(int m_CorpID, Int64 m_MemberId, Int64 id)
        {
            // Filters on s.FCouponID, the coupon id, not the send record's FItemID. A member who
            // received the same coupon several times gets several rows.
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> Parameter = new List<SqlParameter>();
            strSql.Append(@"SELECT     c.FClassID,c.FName,c.FValue,c.FMinValue,c.FMaxValue,c.FDeleted,c.FRemark,c.FModifyTime,c.FCreateTime,c.FLogoUrl,c.FNotice,c.FDescription,c.FCardID,c.FAutoSendFlag,c.FDateType,c.FStartDate,c.FEndDate,c.FDays,c.FStoreFlag,c.FOnlineFlag,c.FMaxCount,c.FUsedCount,c.FActiveStartDate,c.FActiveEndDate,c.FSelectType,
s.FItemID,s.FCorpID, s.FCouponID, s.FNumber, s.FSendUserID,s.FMemberID,s.FSendTime,s.FStartTime,s.FEndTime,s.FPassword,s.FStatus,s.FAmount,s.FDeleted,s.FBillNo,s.FUseTime,s.FRemark,s.FCreateDate,s.FBatchID,s.FIntegral,s.FromBillNo,s.FActStartTime,s.FActEndTime,s.FCouponType, cl.FName as FClassName
      FROM y_CouponSend s 
      LEFT OUTER JOIN t_Coupon c on c.FItemID=s.FCouponID 
      LEFT OUTER JOIN t_CouponClass cl on c.FClassID=cl.FItemID 
      WHERE FMemberID=@FMemberID and  s.FCorpID=@FCorpID and  s.FCouponID=@FCouponID");


            Parameter.Add(new SqlParameter("@FMemberID", m_MemberId));
            Parameter.Add(new SqlParameter("@FCorpID", m_CorpID));
            Parameter.Add(new SqlParameter("@FCouponID", id));
            ArrayList memberList = DBHelper.Select(strSql.ToString(), Parameter.ToArray(), DBHelper.ConnMaster);

            foreach (var item in memberList)
            {
                Hashtable couponInfo = (Hashtable)item;
                long couponId = (Int64)couponInfo["FCouponID"];

                List<SqlParameter> Parameter2 = new List<SqlParameter>();
                Parameter2.Add(new SqlParameter("@FCorpID", m_CorpID));
                Parameter2.Add(new SqlParameter("@FCouponID", couponId));
                string sSql = "SELECT cg.FGoodID,cg.FCouponID,g.* FROM t_CouponGoods cg LEFT JOIN  t_Goods  g ON  g.FItemID=cg.FGoodID WHERE cg.FCorpID=@FCorpID  and cg.FCouponID=@FCouponID";

                // Each returned row gets its own goodsList, the same way GetCouponList fills it.
                couponInfo["goodsList"] = DBHelper.Select(sSql, Parameter2.ToArray(), DBHelper.ConnMaster);
            }

            return memberList;
        }
        #endregion

        #region 获取图片
        /// <summary>
        /// base64转指定格式图片保存在指定目录下
        /// </summary>
        /// <param name="strbase64">base64格式的图片数据</param>
        /// <param name="path">保存的png图片完整路径</param>
        public static void Base64StringToImage(string strbase64, string path)
        {
            try
            {
                // Invalid base64 throws FormatException, and bytes that are not an image make the
                // Bitmap constructor throw ArgumentException. Either goes back to the caller. GDI+
                // needs the stream open while the Bitmap lives, which is why the bitmap is
                // disposed before the stream is closed.
                byte[] arr = Convert.FromBase64String(strbase64);
                MemoryStream ms = new MemoryStream(arr);
                Bitmap bmp = new Bitmap(ms);
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Png);
                bmp.Dispose();
                ms.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region 新二维码

        /// <summary>
        /// 获取小程序码
        /// </summary>
        /// <param name="scene"></param>
        /// <returns></returns>
        public static async Task<Result_Model> GetQrCode(string scene)
        {
            // Saves the code as "<scene>.png" under /Upload/weChat/ in the site's physical folder
            // and returns the path relative to the site.
            int status = 0;

            string page = @"pages/tab_bar/index";
            string fileNameStr = scene;
            string dir = "/Upload/weChat/";
            string appDir = HostingEnvironment.ApplicationPhysicalPath;

            string qrCodeDir = appDir + dir;
            string pathFileName = qrCodeDir + fileNameStr + ".png";
            string relDir = dir + fileNameStr + ".png";




            // The token is requested for the fixed app id given here. Its secret comes from
            // t_MiniSetting, and a missing token only changes the log text.
            Dictionary<string, object> m_access_resp = await GetAccessTokenAsync("YOUR_WECHAT_APP_ID");
            string m_access_token = (m_access_resp != null && m_access_resp.ContainsKey("access_token") ? m_access_resp["access_token"] as string : null);
            SystemInfo.writeServiceLog(string.IsNullOrEmpty(m_access_token) ? "access_token empty" : "access_token ok", "A", "1009", "1", DBHelper.ConnMaster);

            try
            {
                //二维码适合需要的数量巨大，并且能接受较长字符串参数。

                string baseFullDir = Path.GetFullPath(qrCodeDir);
                // Resolves both paths so that a scene such as "../../x" is caught. When the
                // resolved file falls outside the upload folder, the method returns failure before
                // any API call or file write.
                string fullFilePath = Path.GetFullPath(pathFileName);
                if (!fullFilePath.StartsWith(baseFullDir, StringComparison.OrdinalIgnoreCase))
                {
                    return new Result_Model(status, "获取失败!", new { msg = "获取失败" });
                }

                // json数据
                var jsonData = new { scene = scene, page = page };

                SystemInfo.writeServiceLog("getwxacodeunlimit", "B", "1009", "1", DBHelper.ConnMaster);
                SystemInfo.writeServiceLog("getwxacodeunlimit", "B", "1009", "1", DBHelper.ConnMaster);

                // WeixinApiUrl in appSettings, when set, replaces the default API host.
                string url = (System.Configuration.ConfigurationManager.AppSettings["WeixinApiUrl"] ?? "https://api.weixin.qq.com") + "/wxa/getwxacodeunlimit?access_token=" + m_access_token;
                // json数据
                string dataJson = "{";
                // The body is built by hand with the scene and the fixed page pages/tab_bar/index.
                dataJson += string.Format("\"scene\":\"{0}\",",scene);
                dataJson += string.Format("\"page\":\"{0}\"", page);
                dataJson += "}";

                // The response bytes are base64-encoded here and decoded again by
                // Base64StringToImage. If the API returns something other than image data,
                // building the Bitmap throws, and the catch below turns that into the failure
                // result.
                byte[] bt = HttpService.PostMoths(url, dataJson);
                string strbase64 = Convert.ToBase64String(bt); //转成base64格式文件。

                // The folder is created first because Bitmap.Save does not create missing
                // directories.
                if (!Directory.Exists(qrCodeDir))
                {
                    Directory.CreateDirectory(qrCodeDir);
                }

                Base64StringToImage(strbase64, pathFileName);

                SystemInfo.writeServiceLog(strbase64, "C", "1009", "1", DBHelper.ConnMaster);
                // Status becomes 1 only after the PNG has been written.
                status = 1;
                return new Result_Model(status, "获取成功!", new { url = relDir });
            }
            catch (Exception e)
            {
                // Any exception on this path is only written to the console, and the method then
                // returns status 0 with "获取失败".
                Console.WriteLine("\nException Caught!");
                Console.WriteLine("Message :{0} ", e.Message);
            }
            return new Result_Model(status, "获取失败!", new { msg = "获取失败" });

        }

        /// <summary>
        /// Copies from the stream's current position to its end. The caller still owns the stream,
        /// which is not disposed here.
        /// </summary>
        public static byte[] ReadStreamToByteArray(Stream stream)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }


        #endregion 新二维码

        /// <summary>
        /// 获取access_token
        /// </summary>
        /// <param name="appId"></param>
        /// <returns></returns>
        public static async Task<Dictionary<string, object>> GetAccessTokenAsync(string appId)
        {
            // A secret is looked up for the app id, and an unknown app id gives "". The request is
            // still sent then, and the returned dictionary carries whatever the API answered,
            // which callers test for access_token. A non-success status or network error returns
            // null. A body that is not JSON throws from DeserializeObject.
            string secret = GetAppSecret(appId);

            Dictionary<string, object> res = null;
            using (var httpClient = new HttpClient()) 
            {
                try
                {
                    // The app id and secret go into the query string, after the WeixinApiUrl
                    // override or the default host.
                    string url = (System.Configuration.ConfigurationManager.AppSettings["WeixinApiUrl"] ?? "https://api.weixin.qq.com") + $"/cgi-bin/token?grant_type=client_credential&appid={appId}&secret={secret}";
                    HttpResponseMessage response = await httpClient.GetAsync(url);
                    response.EnsureSuccessStatusCode();

                    string dt = await response.Content.ReadAsStringAsync();
                   
                    res = JsonConvert.DeserializeObject<Dictionary<string, object>>(dt);
                }
                catch (HttpRequestException e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return res;
        }

        /// <summary>
        /// 获取appid对应的秘钥
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        public static string GetAppSecret(string appid)
        {
            // Returns the FAppSecret of the first row for the app id, converted with
            // CommonFun.ConvertToString, or "" when no row matches.
            string m_SQL = "select FAppSecret from t_MiniSetting where FAppID=@FAppID";
            SqlParameterList lsPara = new SqlParameterList();
            lsPara.Add("@FAppID", SqlDbType.VarChar, appid);
            DataTable dt = DBHelper.GetDataTable(m_SQL, lsPara.Get_List(), DBHelper.ConnMaster);

            if (dt.Rows.Count > 0)
            {
                DataRow dr = dt.Rows[0];
                return CommonFun.ConvertToString(dr["FAppSecret"]);
            }
            else
                return "";
        }

        #region 获取最大相关ID

        /// <summary>
        /// 获取最大相关ID
        /// </summary>
        /// <param name="strTablename"></param>
        /// <param name="strFieldname"></param>
        /// <returns></returns>
        public static long GetMaxAutoID(String strTablename, String strFieldname)
        {
            // Passes the table and field names as parameters to pr_bi_GetMaxAutoIDEx. The FLastID
            // it returns becomes the id for the caller's next insert.
            List<SqlParameter> parameter = new List<SqlParameter>(){
                                                                new SqlParameter("@strTablename", strTablename),
																new SqlParameter("@strFieldname", strFieldname)
                                                              };

            // Indexing [0] throws ArgumentOutOfRangeException if the procedure returns no rows.
            Hashtable iMaxHT = (DBHelper.Select("exec  pr_bi_GetMaxAutoIDEx @strTablename,@strFieldname", parameter.ToArray(), DBHelper.ConnMaster)[0] as Hashtable);
            long? iMax = (iMaxHT?["FLastID"]) as long?;
            // Falls back to 1 when FLastID is missing or not read as a long.
            return iMax == null ? 1 : iMax.Value;
        }

        #endregion

        #region 设置默认收获地址
        /// <summary>
        /// 设置默认收获地址
        /// </summary>
        /// <param name="m_FItemID"></param>
        /// <param name="m_WeixinID"></param>
        /// <returns></returns>
        public static bool SetDefaultAddress(Int64 m_FItemID, Int64 m_WeixinID)
        {

            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> Parameter = new List<SqlParameter>();

            // Confirms the address exists and belongs to this user. Any count other than exactly
            // one returns false before anything is changed.
            strSql.Append("select  FItemID from t_WxUserAddress where FItemID = @FItemID and FWeixinID = @FWeixinID");

            Parameter.Add(new SqlParameter("@FItemID", m_FItemID));
            Parameter.Add(new SqlParameter("@FWeixinID", m_WeixinID));


            if (DBHelper.Select(strSql.ToString(), Parameter.ToArray(), DBHelper.ConnMaster).Count != 1)
            {
                return false;
            }

            // Clearing every default first and then setting the chosen row leaves exactly one
            // default among this user's addresses. In the reverse order the clear would also reset
            // the chosen row.
            var sql = @"
                update t_WxUserAddress set  FDefault='0'  where FWeixinID=@FWeixinID ;
                update t_WxUserAddress set  FDefault='1'  where FItemID = @FItemID and FWeixinID=@FWeixinID";
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@FItemID", m_FItemID));
            parameters.Add(new SqlParameter("@FWeixinID", m_WeixinID));
            try
            {
                // Any exception from the batch makes the method return false instead of throwing.
                DBHelper.ExeSQL(sql, parameters.ToArray(), DBHelper.ConnMaster);
                return true;
            }
            catch (Exception)
            {
                return false;
            }


        }

        #endregion
    }
}

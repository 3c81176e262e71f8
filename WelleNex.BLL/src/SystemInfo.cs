/*
 * Resolves per-tenant context and writes service logs. An encrypted, comma-separated token carries
 * user, corp, host and split values. SetSystemAppID builds it, and the Get methods decrypt it with
 * Security.Decrypt and pick a field by its SystemAppID position. The t_CorpHost table on the
 * master database maps ranges of corp ids to a database host, split and web service URL.
 * GetClusterConn and GetClusterHostIP first try the host in the token and fall back to the range
 * lookup, where GetSplitCorpID first maps a child corp to its FParentID.
 */
using System;
using System.Linq;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using WelleNex.Model;
using Newtonsoft.Json;

namespace WelleNex.BLL
{
    /// <summary>
    /// 系统信息常用函数
    /// </summary>
    public class SystemInfo
    {
        /// <summary>
        /// 系统版本号
        /// </summary>
        public static string sWebVersion = "V3.53.22.0618";
        /// <summary>
        /// 写WebService日志
        /// </summary>
        /// <param name="FSendStr"></param>
        /// <param name="FResultStr"></param>
        public static void writeServiceLog(string FSendStr, string FResultStr, string FDataType, string FResultFlag, string connstr)
        {
            // Any failure, including a null FSendStr or FResultStr whose ToString throws, is
            // swallowed, so logging never interrupts the caller and lost log rows go unnoticed.
            try
            {
                var strSQL = string.Format(@"
                    Insert Into [dbo].[t_WebServiceLog]([FDateTime] ,[FDataType] ,[FSendStr] ,[FResultStr],[FResultFlag])
                    Values(getdate(),@FDataType,@FSendStr,@FResultStr,@FResultFlag)"
                    );
                SqlParameterList paralist = new SqlParameterList();
                // FDataType is declared as VarChar(20) and FResultFlag as VarChar(2), while the
                // two Text parameters pass a size of 0.
                paralist.Add("@FDataType", SqlDbType.VarChar, 20, FDataType);
                paralist.Add("@FSendStr", SqlDbType.Text, 0, FSendStr.ToString());
                paralist.Add("@FResultStr", SqlDbType.Text, 0, FResultStr.ToString());
                paralist.Add("@FResultFlag", SqlDbType.VarChar, 2, FResultFlag);

                DBHelper.ExeSQL(strSQL, paralist.Get_List(), connstr);
            }
            catch
            {
            }
        }
        /// <summary>
        /// Spaces are turned back into '+' before decrypting, so a token whose '+' signs became
        /// spaces still decrypts. The payload is split on commas and the field at the enum's
        /// position is converted to int. Any failure, such as a null or unreadable token or too few
        /// fields, gives 0.
        /// </summary>
        public static int GetSystemAppID(string dSystemAppJson, SystemAppID idType)
        {
            try
            {
                dSystemAppJson = dSystemAppJson.Replace(' ', '+');
                string sPayload = Security.Decrypt(dSystemAppJson);
                int id = CommonFun.ConvertToInt(sPayload.Split(',')[(int)idType]);
                return id;
            }
            catch
            {
                return 0;
            }
        }


        /// <summary>
        /// Same decrypt-and-split as GetSystemAppID, but returns the raw field text, and "" on any
        /// failure.
        /// </summary>
        public static string GetSystemAppStr(string dSystemAppJson, SystemAppID idType)
        {
            try
            {
                dSystemAppJson = dSystemAppJson.Replace(' ', '+');
                string sPayload = Security.Decrypt(dSystemAppJson);
                string str = CommonFun.ConvertToString(sPayload.Split(',')[(int)idType]);
                return str;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// 返回当前用户的密码
        /// </summary>
        /// <param name="dSystemAppJson"></param>
        /// <returns></returns>
        public static string GetSystemAppPsd(string dSystemAppJson)
        {
            // Reads field 2 of the token, the position SetSystemAppID fills with FOwnerID, and
            // returns "" on any failure.
            try
            {
                dSystemAppJson = dSystemAppJson.Replace(' ', '+');
                string sPayload = Security.Decrypt(dSystemAppJson);
                string str = CommonFun.ConvertToString(sPayload.Split(',')[2]);
                return str;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 返回当前主机IP
        /// </summary>
        /// <param name="mSystemAppID"></param>
        /// <returns></returns>
        public static string GetClusterHostIP(string mSystemAppID)
        {
            // Takes the host from the token's HostID field. If that field is empty or the token
            // cannot be read, the host comes from the corp-range lookup using the token's CorpID,
            // which is 0 when the token is unreadable.
            string FHostIP = "";
            try
            {
                mSystemAppID = mSystemAppID.Replace(' ', '+');
                string sPayload = Security.Decrypt(mSystemAppID);
                FHostIP = CommonFun.ConvertToString(sPayload.Split(',')[(int)SystemAppID.HostID]);
            }
            catch
            {
            }
            if (string.IsNullOrEmpty(FHostIP))
            {
                int CorpID = getSystemAppID(mSystemAppID, SystemAppID.CorpID);
                FHostIP = GetClusterHostIP(CorpID);
            }
           
            return FHostIP;
        }

        /// <summary>
        /// 返回当前用户的数据库链接
        /// </summary>
        /// <param name="mSystemAppID"></param>
        /// <returns></returns>
        public static string GetClusterConn(string mSystemAppID)
        {
            // The default host is "." unless DBHelper.DebugFlag selects a fixed address. When the
            // token's host field is empty, the whole result comes from GetClusterConn(int). When
            // decryption or the split throws, the default host is kept.
            string FHostIP = ".";
            if (DBHelper.DebugFlag) FHostIP = "203.0.113.8";
            try
            {
                mSystemAppID = mSystemAppID.Replace(' ', '+');
                string sPayload = Security.Decrypt(mSystemAppID);
                FHostIP = CommonFun.ConvertToString(sPayload.Split(',')[(int)SystemAppID.HostID]);
                if (string.IsNullOrEmpty(FHostIP))
                {
                    int CorpID = getSystemAppID(mSystemAppID, SystemAppID.CorpID);
                    return GetClusterConn(CorpID);
                }
            }
            catch
            {
            }
            string FDbSplit = GetSystemAppStr(mSystemAppID, SystemAppID.DbSplitID);
            // DBHelper.ConnCluster is filled with the host as {0} and the token's DbSplitID field
            // as {1}, which is "" when the token is unreadable.
            string conn = string.Format(DBHelper.ConnCluster, FHostIP, FDbSplit);
            return conn;
        }

        /// <summary>
        /// Corp ids of 600000 and above are looked up on ConnMasterSplit and lower ones on
        /// ConnMaster. A row with FParentID above 0 maps the corp to its parent; otherwise the id
        /// comes back unchanged. For example, 600123 with parent 600001 returns 600001.
        /// </summary>
        public static int GetSplitCorpID(int mCorpID)
        {
            string dbconn = DBHelper.ConnMaster;
            if (mCorpID >= 600000) dbconn = DBHelper.ConnMasterSplit;
            string FSQL = string.Format(@"SELECT FParentID FROM dbo.t_Corpration with(NOLOCK) where FItemID = {0} and FParentID > 0", mCorpID);
            ArrayList arlist = DBHelper.Select(FSQL, dbconn);
            if (arlist.Count > 0)
            {
                Hashtable ht = (Hashtable)arlist[0];
                return CommonFun.ConvertToInt(ht["FParentID"]);
            }
            return mCorpID;
        }
        /// <summary>
        /// 返回当前用户的数据库链接
        /// </summary>
        /// <param name="mCorpID"></param>
        /// <returns></returns>
        public static string GetClusterConn(int mCorpID)
        {
            // Finds the first t_CorpHost row whose FMinCorpID to FMaxCorpID range contains the
            // parent-resolved corp id. In debug mode FDbHostNetIP replaces FDbHostIP, and with no
            // matching range the master connection string is returned.
            string FSQL = string.Format(@"SELECT FDbHostIP,FDbSplit,FDbHostNetIP FROM t_CorpHost where FMinCorpID <= {0} and FMaxCorpID >= {0}", GetSplitCorpID(mCorpID));
            ArrayList arlist = DBHelper.Select(FSQL, DBHelper.ConnMaster);
            if (arlist.Count > 0)
            {
                Hashtable ht = (Hashtable)arlist[0];
                var ip = CommonFun.ConvertToString(ht["FDbHostIP"]);
                var split = CommonFun.ConvertToString(ht["FDbSplit"]);
                if (DBHelper.DebugFlag) ip = CommonFun.ConvertToString(ht["FDbHostNetIP"]);
                string conn = string.Format(DBHelper.ConnCluster, ip, split);
                return conn;
            }
            return DBHelper.ConnMaster;
        }

        /// <summary>
        /// 返回当前用户的主机IP
        /// </summary>
        /// <param name="mCorpID"></param>
        /// <returns></returns>
        public static string GetClusterHostIP(int mCorpID)
        {
            // Same range lookup as GetClusterConn(int), returning only the host, or "." when no
            // range matches.
            string FSQL = string.Format(@"SELECT FDbHostIP FROM t_CorpHost where FMinCorpID <= {0} and FMaxCorpID >= {0}", GetSplitCorpID(mCorpID));
            ArrayList arlist = DBHelper.Select(FSQL, DBHelper.ConnMaster);
            if (arlist.Count > 0)
            {
                Hashtable ht = (Hashtable)arlist[0];
                return CommonFun.ConvertToString(ht["FDbHostIP"]);
            }
            return ".";
        }
        
        /// <summary>
        /// 返回当前用户的分区
        /// </summary>
        /// <param name="mCorpID"></param>
        /// <returns></returns>
        public static string GetClusterSplit(int mCorpID)
        {
            // Same range lookup, returning only the split, or "." when no range matches.
            string FSQL = string.Format(@"SELECT FDbSplit FROM t_CorpHost where FMinCorpID <= {0} and FMaxCorpID >= {0}", GetSplitCorpID(mCorpID));
            ArrayList arlist = DBHelper.Select(FSQL, DBHelper.ConnMaster);
            if (arlist.Count > 0)
            {
                Hashtable ht = (Hashtable)arlist[0];
                return CommonFun.ConvertToString(ht["FDbSplit"]);
            }
            return ".";
        }

        /// <summary>
        /// 返回商城服务URL
        /// </summary>
        /// <param name="shop_appid"></param>
        /// <returns></returns>
        public static string GetClusterHostUrl(string shop_appid)
        {
            // Unlike the other range lookups, this one uses the corp id from the token directly,
            // without GetSplitCorpID. With no matching range it returns MiniMngCommon.AlmeBexUrl.
            int STORE_CorpID = GetSystemAppID(shop_appid, SystemAppID.CorpID);
            string FSQL = string.Format(@"SELECT FMainWebService FROM t_CorpHost where FMinCorpID <= {0} and FMaxCorpID >= {0}", STORE_CorpID);
            ArrayList arlist = DBHelper.Select(FSQL, DBHelper.ConnMaster);
            if (arlist.Count > 0)
            {
                Hashtable ht = (Hashtable)arlist[0];
                return CommonFun.ConvertToString(ht["FMainWebService"]);
            }
            else
            {
                return MiniMngCommon.AlmeBexUrl;
            }
        }
       
        /// <summary>
        /// 返回当前用户的：用户编号
        /// </summary>
        /// <param name="dSystemAppJson"></param>
        /// <returns></returns>
        public static int getSystemAppID(string dSystemAppJson, SystemAppID idType)
        {
            // Identical to GetSystemAppID; this lowercase spelling is the one the host and
            // connection fallbacks in this class call.
            try
            {
                dSystemAppJson = dSystemAppJson.Replace(' ', '+');
                string sPayload = Security.Decrypt(dSystemAppJson);
                int id = CommonFun.ConvertToInt(sPayload.Split(',')[(int)idType]);
                return id;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// 返回当前用户的：GUID 串
        /// </summary>
        /// <param name="systemApp"></param>
        /// <returns></returns>
        public static string SetSystemAppID(SystemAppModel systemApp)
        {
            // The join order fixes the positions the readers use: user, corp, owner, parent, host,
            // db split, dt split, stock, then weixin. A comma inside any value would shift every
            // later field, and null members become empty text. Any exception, such as a null
            // systemApp, returns "".
            try
            {
                var jsonSplitstr = systemApp.FUserID + "," +
                    systemApp.FCorpID + "," +
                    systemApp.FOwnerID + "," +
                    systemApp.FParentID + ","+
                    systemApp.FHostIP + ","+
                    systemApp.FDbSplit + ","+ 
                    systemApp.FDtSplit + ","+ systemApp.FStockID+","+
                    systemApp.FWeixinID;
                return Security.Encrypt(jsonSplitstr);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Holds three text properties: uname, itemid and systemid.
        /// </summary>
        public class usermodel
        {
            public string uname { get; set; }
            public string itemid { get; set; }

            public string systemid { get; set; }
        }
    }
}

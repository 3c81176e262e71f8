/*
 * Loads the current member's data for a system app id by running pr_min_GetMemberData on the
 * corp's cluster database and turning the rows into MemberDataResponse objects. The AlmeBexUrl
 * setting is read once, when the class is first used.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Configuration;
using System.Linq;

namespace WelleNex.BLL
{
    /// <summary>
    /// If the AlmeBexUrl setting is absent, ToString on the null value throws during static
    /// initialization and the class cannot be used.
    /// </summary>
    public class MemberShopService
    {      
             //商城请求地址
        public static string AlmeBexUrl = ConfigurationManager.AppSettings["AlmeBexUrl"].ToString();
        /// <summary>
        ///     获得会员数据
        /// </summary>
        /// <param name="sSystemAppID"></param>
        /// <returns></returns>
        public static List<MemberDataResponse> GetMemberData(string sSystemAppID)
        {
            // The id decoded as UserID is passed as @FMemberID. These two calls sit outside the
            // try, so their exceptions reach the caller, while failures of the query or conversion
            // return null.
            var lCorpID = SystemInfo.GetSystemAppID(sSystemAppID, SystemAppID.CorpID);
            var lUserID = SystemInfo.GetSystemAppID(sSystemAppID, SystemAppID.UserID);
            try
            {
                var cnString = SystemInfo.GetClusterConn(sSystemAppID);
                var strSql = "Exec pr_min_GetMemberData @FMemberID,@FCorpID";
                var parameterList = new SqlParameterList();
                parameterList.Add("@FMemberID", System.Data.SqlDbType.BigInt, lUserID);
                parameterList.Add("@FCorpID", System.Data.SqlDbType.Int, lCorpID);
                var rows = DBHelper.Select(strSql, parameterList.Get_List(), cnString);
                // Serializing the row list and reading it back maps each row's keys onto
                // MemberDataResponse properties by name; an empty row set gives an empty list.
                var jsonstr = JsonConvert.SerializeObject(rows);
                return JsonConvert.DeserializeObject<List<MemberDataResponse>>(jsonstr);
            }
            catch(Exception ex)
            {
                return null;
            }

        }
    }
}

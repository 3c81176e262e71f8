/*
 * Looks up the mini-program app secret stored in t_MiniSetting for an app ID, querying through
 * DBHelper on the master connection. OnUserLogin returns the raw selected rows for an FMWxLogin
 * entity's appid, while GetAppSecret turns the first row's FAppSecret into a string.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

using WelleNex.Model;
using System.Web;
using System.Security.Cryptography;

namespace WelleNex.BLL
{
    /// <summary>
    /// 公共方法类
    /// </summary>
    public class ShopCommon
    {

        //接入小程序账号密钥
        public static ArrayList OnUserLogin(FMWxLogin entity, ref int status, ref String message)
        {
            String SelectSql = "select FAppSecret from t_MiniSetting where FAppID=@FAppID";

            SqlParameterList pList = new SqlParameterList();
            pList.Add("@FAppID", SqlDbType.VarChar, entity.appid);


            // The status and message refs are not assigned here, and the row list is returned as
            // DBHelper.Select gives it.
            ArrayList data = DBHelper.Select(SelectSql, pList.Get_List(), DBHelper.ConnMaster);
            return data;

        }

        public static string GetAppSecret(string appid)
        {
            String SelectSql = "select FAppSecret from t_MiniSetting where FAppID=@FAppID";

            SqlParameterList pList = new SqlParameterList();
            pList.Add("@FAppID", SqlDbType.VarChar, appid);

            DataTable data = DBHelper.GetDataTable(SelectSql, pList.Get_List(), DBHelper.ConnMaster);
            // If no row matches the app ID, the result is an empty string; if several match, only
            // the first is read.
            if (data.Rows.Count > 0)
            {
                DataRow firstRow = data.Rows[0];
                return CommonFun.ConvertToString(firstRow["FAppSecret"]);
            }
            else return "";

        }


    }
}

/*
 * Serves advertisement and goods lists for one corporation, which is resolved from a system token.
 * Each endpoint reads request values and adds them as typed SQL parameters. It runs one query
 * through DBHelper.Select on the master connection and returns the rows with status 1. The
 * FUrlType and FUrlID pair returned by GetAdvertiseList has the same meaning as the FUrlType and
 * FUrlID inputs of GetGoodsList, so an advertisement row carries what a goods query needs.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using WelleNex.BLL;
using WelleNex.Model;

namespace WelleNex.API.Controllers
{
    public class EvnoRaController : ApiController
    {
        [HttpPost, HttpGet, ActionName("GetAdvertiseList")]
        public Result_Model GetAdvertiseList()
        {
                    string Token = "YOUR_SYSTEM_TOKEN";
                    // The "type" request value selects which FDataType group of advertisements is
                    // listed.
                    int m_dataType = System.Web.HttpContext.Current.Request["type"].ConvertToInt();
                    // The corporation id scopes every row to a single corporation; GetGoodsList
                    // resolves it the same way.
                    int _mCorpID = SystemInfo.GetSystemAppID(Token, SystemAppID.司令WMS);
                    // FUrlID holds a goods id when FUrlType is 0 and a goods class id otherwise.
                    // Image paths are stored relative and are prefixed with the corporation's host
                    // URL. Only rows with FSendFlag = 1 are listed, sorted by FOrder.
                    string m_sql = @"SELECT  a.FItemID, a.FName,c.FHostUrl + a.FImgUrl as FImgUrl, a.FUrlType,
                        case a.FUrlType when 0 then a.FGoodsID else a.FGoodsClsID end as FUrlID
                        FROM dbo.t_Advertise AS a INNER JOIN
	                        dbo.t_Corpration AS b ON a.FCorpID = b.FItemID INNER JOIN
	                        dbo.t_BaseHost AS c ON b.FHostID = c.FHostID
                        WHERE (a.FCorpID = @mCorpID) AND (a.FSendFlag = 1) AND (a.FDataType = @mDataType)
                        ORDER BY a.FOrder";
                    SqlParameterList _list = new SqlParameterList();
                    _list.Add("@mCorpID", SqlDbType.BigInt, _mCorpID);
                    _list.Add("@mDataType", SqlDbType.Int, m_dataType);
                    // Each row comes back as a Hashtable keyed by the selected column aliases.
                    ArrayList m_data = DBHelper.Select(m_sql, _list.Get_List(), DBHelper.ConnMaster);

                    return new Result_Model(1, "获取成功", m_data);
        }


        [HttpPost, HttpGet, ActionName("GetGoodsList")]
        public Result_Model GetGoodsList()
        {
                    string Token = "YOUR_SYSTEM_TOKEN";
                    // When FUrlType is 0, FUrlID is read as a goods id; otherwise it is read as a
                    // class id, unless an FName search key is given.
                    int m_FUrlID = System.Web.HttpContext.Current.Request["FUrlID"].ConvertToInt();
                    int m_FUrlType = System.Web.HttpContext.Current.Request["FUrlType"].ConvertToInt();
                    string m_Key = System.Web.HttpContext.Current.Request["FName"].ConvertToString();

                    int _mCorpID = SystemInfo.GetSystemAppID(Token, SystemAppID.司令WMS);

                    string m_sql = @"SELECT a.FItemID, a.FName, dbo.t_GoodsDetail.FProImage as FQrCode,a.FSpec,a.FUnitName, 
                Convert(float,a.FPosPrice) as FPrice,c.FHostUrl+ dbo.t_GoodsDetail.FGoodImg as FGoodImg, c.FHostUrl 
                FROM dbo.t_Goods AS a INNER JOIN
                dbo.t_Corpration AS b ON a.FCorpID = b.FItemID INNER JOIN
                dbo.t_BaseHost AS c ON b.FHostID = c.FHostID INNER JOIN
                dbo.t_GoodsDetail ON a.FItemID = dbo.t_GoodsDetail.FItemID
                WHERE (a.FCorpID = @mCorpID) and (a.FDeleted = 1) ";
                    SqlParameterList _list = new SqlParameterList();
                    _list.Add("@mCorpID", SqlDbType.BigInt, _mCorpID);
                    // There are three filters. Type 0 matches one item by id. Any other type with
                    // an empty key matches the class. Any other type with a key does a substring
                    // name search and ignores FUrlID. Example: FUrlType=1 with FName="tea" adds
                    // FName like '%tea%'.
                    if (m_FUrlType == 0)
                    {
                        _list.Add("@mGoodsID", SqlDbType.Int, m_FUrlID);
                        m_sql += " AND (a.FItemID = @mGoodsID)";
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(m_Key))
                        {
                            _list.Add("@mClassID", SqlDbType.Int, m_FUrlID);
                            m_sql += " AND (a.FClassID = @mClassID)";
                        }
                        else
                        {
                            // The wildcards go into the parameter value, not the SQL text. Any %
                            // or _ typed in the key still acts as a LIKE wildcard.
                            _list.Add("@mName", SqlDbType.VarChar, "%" + m_Key + "%");
                            m_sql += " AND (a.FName like @mName)";
                        }
                    }

                    ArrayList m_data = DBHelper.Select(m_sql, _list.Get_List(), DBHelper.ConnMaster);

                    // FProImage is split on '$', and the second part is prefixed with the host
                    // URL. For example, "a$qr/1.png" becomes FHostUrl + "qr/1.png". A value
                    // without '$' becomes an empty string, and parts after the second are dropped.
                    foreach (Hashtable hash in m_data)
                    {
                        string[] QrCode = hash["FQrCode"].ConvertToString().Split('$');
                        string strQrCode = "";
                        if (QrCode.Count() > 1)
                            strQrCode = hash["FHostUrl"].ConvertToString() + QrCode[1];
                        hash["FQrCode"] = strQrCode;
                    }

                    return new Result_Model(1, "获取成功", m_data);

        }
    }
}

/*
 * Turns WelleNex model objects into JSON strings by reading every public property through
 * reflection, posts form data over HTTP, and looks up per-shop data through SystemInfo and
 * DBHelper. Each ...ModelToStr method copies property names and their values, converted to
 * strings, into a Hashtable. It then encodes either that table alone or the table inside a
 * one-element ArrayList with JSON.Encode. The lookup methods resolve a shop_appid into ids and a
 * connection string, then query the database. When nothing is found or anything throws, they fall
 * back to a fixed result, an empty string or 1. Every member is static and no state is kept
 * between calls.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using PluSoft.Utils;
using System.Net;
using System.Web;
using System.Collections;
using WelleNex.Model;

namespace WelleNex.BLL
{
    /// <summary>
    /// Holds only static helpers, so it is used without creating an instance.
    /// </summary>
    public class MniMngService
    {
        /// <summary>
        /// Sends param as the body of a form-encoded POST to url and returns the whole response
        /// body decoded as UTF-8. param is written as-is, so the caller must already have it in
        /// key=value&amp;key=value form with any needed URL encoding. Network failures and
        /// non-success statuses come out of GetResponse as WebException and are not caught here.
        /// </summary>
        public static string HttpPostData(string url, string param)
        {
            string strURL = url;

            System.Net.HttpWebRequest request;
            //创建一个HTTP请求  
            request = (HttpWebRequest)WebRequest.Create(strURL);
            //Post请求方式  
            request.Method = "POST";
            // Turning off keep-alive and using HTTP/1.0 makes each call open and close its own
            // connection instead of reusing one.
            request.KeepAlive = false;
            request.ProtocolVersion = HttpVersion.Version10;
            request.AllowAutoRedirect = true;
            //内容类型
            request.ContentType = "application/x-www-form-urlencoded";
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 2.0.50727; .NET CLR  3.0.04506.648; .NET CLR 3.5.21022; .NET CLR 3.0.4506.2152; .NET CLR 3.5.30729)";
            #region 输入二进制流

            byte[] paramBytes = Encoding.UTF8.GetBytes(param);

            // ContentLength must be the byte count, not the character count: "a=中" is 3 characters
            // but 5 UTF-8 bytes.
            request.ContentLength = paramBytes.Length;

            // 写入Byte类型的信息
            Stream stream = request.GetRequestStream();

            stream.Write(paramBytes, 0, paramBytes.Length);
            // The request stream has to be closed after exactly ContentLength bytes are written,
            // before GetResponse is called, or the request body is not finished.
            stream.Close();

            #endregion

            #region 输出web流
            HttpWebResponse response;
            //获得响应流  
            response = (HttpWebResponse)request.GetResponse();

            Stream responseStream = response.GetResponseStream();

            StreamReader sr = new StreamReader(responseStream, Encoding.GetEncoding("UTF-8"));

            //读取服务器端返回的消息  
            String str = sr.ReadToEnd();
            string ret_str = str;

            // Closing the reader and the response releases the connection; if ReadToEnd throws,
            // these closes are skipped.
            sr.Close();
            response.Close();
                #endregion
            return ret_str;
        }

        #region 商品
        /// <summary>
        /// Builds one Hashtable from the public GoodsModel properties, keyed by property name, and
        /// encodes it wrapped in a one-element ArrayList. Any exception in the loop is swallowed
        /// before ary.Add is reached, so the list stays empty. For example, a null goodsModel makes
        /// GetValue throw on an instance property.
        /// </summary>
        public static string GoodsModelToStr(GoodsModel goodsModel)
        {
            ArrayList ary = new ArrayList();
            Hashtable ht1 = new Hashtable();
            try
            {
                Type t = typeof(GoodsModel); //获得类型
                PropertyInfo[] propertys = t.GetProperties(); //获得属性集合
                foreach (PropertyInfo p in propertys)
                {
                    string colname = p.Name; //属性名称

                    string val = CommonFun.ConvertToString(p.GetValue(goodsModel)); //属性值
                    ht1.Add(colname, val);
                }
                ary.Add(ht1);
            }
            catch { }

            string str = JSON.Encode(ary);
            return str;
        }
        #endregion

        #region 商品分类
        /// <summary>
        /// Copies the properties the same way as GoodsModelToStr, but ret_type picks the JSON
        /// shape. A value of 1 encodes the bare Hashtable as a single object; any other value
        /// encodes the one-element list. After a swallowed exception, ret_type 1 still encodes the
        /// properties copied before the failure, while the list form is empty.
        /// </summary>
        public static string GoodsTypeModelToStr(GoodsTypeModel gtypeModel, int ret_type)
        {
            ArrayList ary = new ArrayList();
            Hashtable ht1 = new Hashtable();
            try
            {
                Type t = typeof(GoodsTypeModel); //获得类型
                PropertyInfo[] propertys = t.GetProperties(); //获得属性集合
                foreach (PropertyInfo p in propertys)
                {
                    string colname = p.Name; //属性名称

                    string val = CommonFun.ConvertToString(p.GetValue(gtypeModel)); //属性值
                    ht1.Add(colname, val);
                }
                ary.Add(ht1);
            }
            catch { }
            if (ret_type == 1)
                return JSON.Encode(ht1);

            string str = JSON.Encode(ary);
            return str;
        }
        #endregion

        #region 公共表
        /// <summary>
        /// Works like GoodsTypeModelToStr for BaseInfoModel: ret_type 1 gives the bare object, and
        /// any other value gives the object inside a one-element array.
        /// </summary>
        public static string BaseInfoModelToStr(BaseInfoModel baseInfoModel, int ret_type)
        {
            ArrayList ary = new ArrayList();
            Hashtable ht1 = new Hashtable();
            try
            {
                Type t = typeof (BaseInfoModel); //获得类型
                PropertyInfo[] propertys = t.GetProperties(); //获得属性集合
                foreach (PropertyInfo p in propertys)
                {
                    string colname = p.Name; //属性名称

                    string val = CommonFun.ConvertToString(p.GetValue(baseInfoModel)); //属性值
                    ht1.Add(colname, val);
                }
                ary.Add(ht1);
            }
            catch {}
            if (ret_type == 1)
                return JSON.Encode(ht1);

            string str = JSON.Encode(ary);
            return str;
        }
        #endregion

        #region 时间先锋
        /// <summary>
        /// Always encodes the bare Hashtable, never a list. After a swallowed exception, only the
        /// properties copied before it appear.
        /// </summary>
        public static string TimeInfoModelToStr(TimeInfoModel timeInfoModel)
        {
            Hashtable ht1 = new Hashtable();
            try
            {
                Type t = typeof(TimeInfoModel); //获得类型
                PropertyInfo[] propertys = t.GetProperties(); //获得属性集合
                foreach (PropertyInfo p in propertys)
                {
                    string colname = p.Name; //属性名称

                    string val = CommonFun.ConvertToString(p.GetValue(timeInfoModel)); //属性值
                    ht1.Add(colname, val);
                }
            }
            catch { }

            string str = JSON.Encode(ht1);
            return str;
        }
        #endregion

        #region 供应商
        /// <summary>
        /// Wraps every SupplierModel property in a one-element list. A reflection failure is
        /// swallowed and the list is left empty.
        /// </summary>
        public static string SupplierModelToStr(SupplierModel supplierModel)
        {
            ArrayList ary = new ArrayList();
            Hashtable ht1 = new Hashtable();
            try
            {
                Type t = typeof(SupplierModel); //获得类型
                PropertyInfo[] propertys = t.GetProperties(); //获得属性集合
                foreach (PropertyInfo p in propertys)
                {
                    string colname = p.Name; //属性名称

                    string val = CommonFun.ConvertToString(p.GetValue(supplierModel)); //属性值
                    ht1.Add(colname, val);
                }
                ary.Add(ht1);
            }
            catch { }

            string str = JSON.Encode(ary);
            return str;
        }
        #endregion

        #region 会员卡类型
        /// <summary>
        /// Same list-wrapped shape and swallow-on-failure behaviour as SupplierModelToStr, for
        /// MemberTypeModel.
        /// </summary>
        public static string MemberTypeModelToStr(MemberTypeModel mtypeModel)
        {
            ArrayList ary = new ArrayList();
            Hashtable ht1 = new Hashtable();
            try
            {
                Type t = typeof(MemberTypeModel); //获得类型
                PropertyInfo[] propertys = t.GetProperties(); //获得属性集合
                foreach (PropertyInfo p in propertys)
                {
                    string colname = p.Name; //属性名称

                    string val = CommonFun.ConvertToString(p.GetValue(mtypeModel)); //属性值
                    ht1.Add(colname, val);
                }
                ary.Add(ht1);
            }
            catch { }

            string str = JSON.Encode(ary);
            return str;
        }
        #endregion

        #region 会员
        /// <summary>
        /// Uses two layers of catch. The inner one swallows reflection failures and leaves the list
        /// empty. The outer one turns a failure in JSON.Encode into an empty string, so callers get
        /// "" only when encoding itself throws.
        /// </summary>
        public static string MemberModelToStr(MemberModel memberModel)
        {
            try
            {
                ArrayList ary = new ArrayList();
                Hashtable ht1 = new Hashtable();
                try
                {
                    Type t = typeof (MemberModel); //获得类型
                    PropertyInfo[] propertys = t.GetProperties(); //获得属性集合
                    foreach (PropertyInfo p in propertys)
                    {
                        string colname = p.Name; //属性名称

                        string val = CommonFun.ConvertToString(p.GetValue(memberModel)); //属性值
                        ht1.Add(colname, val);
                    }
                    ary.Add(ht1);
                }
                catch (Exception) {}

                string str = JSON.Encode(ary);
                return str;
            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion

        #region 用户
        /// <summary>
        /// Same shape and error handling as MemberModelToStr, applied to UserModel.
        /// </summary>
        public static string UserModelToStr(UserModel userModel)
        {
            try
            {
                ArrayList ary = new ArrayList();
                Hashtable ht1 = new Hashtable();
                try
                {
                    Type t = typeof (UserModel); //获得类型
                    PropertyInfo[] propertys = t.GetProperties(); //获得属性集合
                    foreach (PropertyInfo p in propertys)
                    {
                        string colname = p.Name; //属性名称

                        string val = CommonFun.ConvertToString(p.GetValue(userModel)); //属性值
                        ht1.Add(colname, val);
                    }
                    ary.Add(ht1);
                }
                catch (Exception) {}

                string str = JSON.Encode(ary);
                return str;
            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion

        #region 用户权限
        /// <summary>
        /// Encodes the bare Hashtable as a single object rather than a list, and returns "" only if
        /// encoding throws.
        /// </summary>
        public static string UserPowerModelToStr(UserPowerModel userPower)
        {
            try
            {
                Hashtable ht1 = new Hashtable();
                try
                {
                    Type t = typeof(UserPowerModel); //获得类型
                    PropertyInfo[] propertys = t.GetProperties(); //获得属性集合
                    foreach (PropertyInfo p in propertys)
                    {
                        string colname = p.Name; //属性名称

                        string val = CommonFun.ConvertToString(p.GetValue(userPower)); //属性值
                        ht1.Add(colname, val);
                    }
                }
                catch (Exception) { }

                string str = JSON.Encode(ht1);
                return str;
            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion

        #region 员工
        /// <summary>
        /// Same shape and error handling as MemberModelToStr, applied to EmployeeModel.
        /// </summary>
        public static string EmployeeModelToStr(EmployeeModel empModel)
        {
            try
            {
                ArrayList ary = new ArrayList();
                Hashtable ht1 = new Hashtable();
                try
                {
                    Type t = typeof(EmployeeModel); //获得类型
                    PropertyInfo[] propertys = t.GetProperties(); //获得属性集合
                    foreach (PropertyInfo p in propertys)
                    {
                        string colname = p.Name; //属性名称

                        string val = CommonFun.ConvertToString(p.GetValue(empModel)); //属性值
                        ht1.Add(colname, val);
                    }
                    ary.Add(ht1);
                }
                catch (Exception) { }

                string str = JSON.Encode(ary);
                return str;
            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion

        #region 库存盘点
         /// <summary>
         /// Finds the unaudited stock-check bills (FCheckFlag = 0) for the stock bound to
         /// shop_appid. It returns them, together with the shop id, stock id and sDataType, as one
         /// object inside a JSON array. It returns "" both when no such bill exists and when any
         /// lookup or query throws, so an empty string does not tell the caller which case
         /// happened.
         /// </summary>
         public static string GetCheckBillJson(string shop_appid, int sDataType, string connstr)
        {
            try
            {
                //获取shop_appid对应的库存id
                long stock_id = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.StockID);
                //根据库存ID 和 数据库连接取得 对应的未审核的盘点单据
                string sql_str = "select KInterID From y_Stc_Master where FStockID = {0} and FCheckFlag = 0";
                sql_str = string.Format(sql_str, stock_id);
                ArrayList oAryList = DBHelper.Select(sql_str, connstr);
                //如果没有未审核的盘点单，就直接返回空
                if (oAryList.Count == 0)
                {
                    // Returning here, before the payload is built, means a payload with an empty
                    // bill_list is never produced.
                    return "";
                }
                //装载ID列表
                ArrayList ary = new ArrayList();
                Hashtable ht1 = new Hashtable();
                try
                {
                    //装载商户ID
                    ht1.Add("FSystemAppID", shop_appid);
                    //装载库存ID
                    ht1.Add("FStockID", stock_id);
                    //装载数据查询方式
                    ht1.Add("FDataType", sDataType);
                    //装载ID列表
                    ht1.Add("bill_list", oAryList);
                    // The single Hashtable goes into a list, so the JSON is an array holding one
                    // object, the same outer shape the list-form model converters produce.
                    ary.Add(ht1);
                }
                catch (Exception) { }

                string str = JSON.Encode(ary);
                return str;
            }
            catch (Exception)
            {
                return "";
            }

        }
#endregion

        #region 获取EmployeeID
        /// <summary>
        /// Maps shop_appid to a corp and a user, then reads the FItemID of the employee linked to
        /// that user from the corp's cluster database. It returns 1 both when no employee row
        /// exists and on any exception, so 1 acts as the default employee id.
        /// </summary>
        public static long GetEmployeeID(string shop_appid)
        {
            try
            {
                //获取corpid
                int corp_id = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.CorpID);
                //获取userid
                long user_id = SystemInfo.GetSystemAppID(shop_appid, SystemAppID.UserID);
                // The employee table is read through the connection for this corp, so corp_id must
                // be resolved before the query runs.
                string conn_str = SystemInfo.GetClusterConn(corp_id);

                //查询用户对应的员工ID，没有则返回1
                string sqlstr = "select FItemID From t_Employee where FUserID = {0}";
                sqlstr = string.Format(sqlstr, user_id);
                DataTable oTable = DBHelper.GetDataTable(sqlstr, conn_str);
                if (oTable.Rows.Count == 0)
                {
                    return 1;
                }

                // If several employee rows share the user id, only the first row returned is used.
                return CommonFun.ConvertToBigInt(oTable.Rows[0]["FItemID"]);
            }
            catch (Exception)
            {
                return 1;
            }            
        }
        #endregion
    }
}

/*
 * General helpers. Utils offers small conversions: wrapping one Hashtable in an ArrayList,
 * counting pages, making a random 64-bit id and extracting a file extension. SqlParameterList
 * collects SqlParameter objects with their values and hands them over as an array for DBHelper
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Collections;

namespace WelleNex.BLL
{
    /// <summary>
    /// 常用函数
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// 转换HashTable函数
        /// </summary>
        /// <param name="ht"></param>
        /// <returns></returns>
        public static ArrayList HashtableToArrayList(Hashtable ht)
        {
            // The Hashtable becomes the list's single element; a null argument gives a one-element
            // list holding null.
            ArrayList m_arHashList = new ArrayList();
            try
            {
                m_arHashList.Add(ht);
            }
            catch
            {
            }
            return m_arHashList;
        }
       

        /// <summary>
        /// 计算总页数
        /// </summary>
        /// <param name="count"></param>
        /// <param name="page_size"></param>
        /// <returns></returns>
        public static int GetPageCount(int count, int page_size)
        {
            // A page_size of 0 returns count unchanged instead of dividing by zero.
            if (page_size == 0) return count;
            //总页数计算公式
            int page_count = count % page_size == 0 ? count / page_size : (count / page_size) + 1;
            return page_count;
        }
        /// <summary>
        /// 返回唯一值
        /// </summary>
        /// <returns></returns>
        public static long GetGuidIntID()
        {
            // Takes the first 8 bytes of a new GUID as an Int64, so the value can be negative, and
            // two calls are not guaranteed to differ.
            byte[] by = Guid.NewGuid().ToByteArray();
            return BitConverter.ToInt64(by, 0);
        }
        /// <summary>
        /// 取扩展名函数
        /// </summary>
        /// <param name="file_path"></param>
        /// <returns></returns>
        public static String GetFileExt(String file_path)
        {
            if (string.IsNullOrEmpty(file_path))
            {
                return string.Empty;
            }
            // Requires a dot after the first character and returns the text after the last dot:
            // "a.b.txt" gives "txt", while ".config" gives "".
            if (file_path.LastIndexOf(".") > 0)
            {
                return file_path.Substring(file_path.LastIndexOf(".") + 1);
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// 封装SqlParameter
    /// </summary>
    public class SqlParameterList
    {
        #region 变量
        /// <summary>
        /// Each Add appends here, and Get_List returns the parameters in the order they were added.
        /// </summary>
        List<SqlParameter> list_Para = new List<SqlParameter>();
        #endregion

        #region 构造函数
        public SqlParameterList()
        {
            list_Para.Clear();
        }
        #endregion

        #region 方法
        /// <summary>
        /// 查找并返回SqlParameter对象
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public SqlParameter GetParam(string name)
        {
            // Returns the first parameter whose name matches exactly, case-sensitively, or null
            // when none does.
            for (int i = 0; i < list_Para.Count; i++)
            {
                if (list_Para[i].ParameterName.Equals(name))
                    return list_Para[i];
            }
            return null;
        }

        /// <summary>
        /// 添加SqlParameter参数
        /// </summary>
        /// <param name="Parameter"></param>
        /// <param name="value"></param>
        public void Add(SqlParameter Parameter, object value)
        {
            // The value is assigned after adding, replacing any Value the given parameter already
            // held.
            list_Para.Add(Parameter);
            list_Para.Last().Value = value;
        }

        /// <summary>
        /// 添加SqlParameter参数
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="dbType"></param>
        /// <param name="size"></param>
        /// <param name="value"></param>
        public void Add(string parameterName, SqlDbType dbType, int size, object value)
        {
            // size is passed to SqlParameter as its Size, for example 20 for a VarChar(20) column.
            list_Para.Add(new SqlParameter(parameterName, dbType, size));
            list_Para.Last().Value = value;
        }
        /// <summary>
        /// 添加SqlParameter参数
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="dbType"></param>
        /// <param name="value"></param>
        public void Add(string parameterName, SqlDbType dbType, object value)
        {
            list_Para.Add(new SqlParameter(parameterName, dbType));
            list_Para.Last().Value = value;
        }
        /// <summary>
        /// 返回SqlParameterList列表
        /// </summary>
        /// <returns></returns>
        public SqlParameter[] Get_List()
        {

            // The array is new on each call, but it holds the same SqlParameter objects stored in
            // the list.
            return list_Para.ToArray();
        }
        #endregion
    }
}

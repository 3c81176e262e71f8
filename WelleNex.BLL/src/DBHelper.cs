/*
 * Runs SQL Server statements using connection strings read once from Web.config, and returns
 * results as DataSets, DataTables or lists of per-row Hashtables. Each call opens its own
 * connection inside a using block, so no connection is held between calls. NewCommand is where
 * parameters are attached, turning null values into DBNull. Multi-statement writes go through
 * ExecuteSqlTran, which runs CommandInfo items on one transaction; BatchExecuteBySql wraps it and
 * turns errors into false. SetArgs builds parameters from a row by scanning the SQL for @names,
 * and the DataTable2ArrayList pair converts query results into the ArrayList-of-Hashtable shape
 * that Select returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace WelleNex.BLL
{
    /// <summary>
    /// SQL Server 数据访问（连接串来自 Web.config）
    /// </summary>
    public static class DBHelper
    {
        /// <summary>
        /// 主库连接
        /// </summary>
        public static string ConnMaster = ConfigurationManager.ConnectionStrings["ConnMaster"]?.ConnectionString;
        /// <summary>
        /// 公司ID大于等于600000时的主库连接
        /// </summary>
        public static string ConnMasterSplit = ConfigurationManager.ConnectionStrings["ConnMasterSplit"]?.ConnectionString;
        /// <summary>
        /// 集群库连接格式：{0} 主机，{1} 分库符
        /// </summary>
        public static string ConnCluster = ConfigurationManager.ConnectionStrings["ConnCluster"]?.ConnectionString;
        /// <summary>
        /// 主库主机
        /// </summary>
        public static string HostMaster = ConfigurationManager.AppSettings["HostMaster"];
        /// <summary>
        /// 调试：用外网地址 FDbHostNetIP 连接集群
        /// </summary>
        public static bool DebugFlag = ConfigurationManager.AppSettings["DebugFlag"] == "true";

        /// <summary>
        /// 事务中的一条语句
        /// </summary>
        public class CommandInfo
        {
            /// <summary>
            /// SQL text of one statement; Parameters may be null when it has none.
            /// </summary>
            public string CommandText;
            public SqlParameter[] Parameters;
            public CommandInfo(string sqlText, SqlParameter[] para)
            {
                CommandText = sqlText;
                Parameters = para;
            }
        }

        /// <summary>
        /// All public methods build their commands here, so the null-to-DBNull rule below applies
        /// everywhere.
        /// </summary>
        private static SqlCommand NewCommand(string sql, SqlParameter[] paras, SqlConnection conn, SqlTransaction trans = null)
        {
            SqlCommand cmd = new SqlCommand(sql, conn, trans);
            if (paras != null)
            {
                foreach (SqlParameter p in paras)
                {
                    // Modifies the caller's SqlParameter in place; a parameter with a null Value
                    // would otherwise not be sent with the command at all.
                    if (p.Value == null) p.Value = DBNull.Value;
                    cmd.Parameters.Add(p);
                }
            }
            return cmd;
        }

        /// <summary>
        /// SqlDataAdapter.Fill opens and closes the connection itself, so no explicit Open is
        /// needed here.
        /// </summary>
        public static DataSet GetDataSet(string sql, SqlParameter[] paras, string connstr)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            using (SqlCommand cmd = NewCommand(sql, paras, conn))
            {
                DataSet ds = new DataSet();
                try
                {
                    new SqlDataAdapter(cmd).Fill(ds);
                }
                finally
                {
                    // Detaches the parameters so the same SqlParameter objects can be added to
                    // another command; a parameter may belong to only one SqlParameterCollection
                    // at a time.
                    cmd.Parameters.Clear();
                }
                return ds;
            }
        }

        public static DataSet GetDs(string sql, string connstr)
        {
            return GetDataSet(sql, null, connstr);
        }

        public static DataTable GetDataTable(string sql, SqlParameter[] paras, string connstr)
        {
            DataSet ds = GetDataSet(sql, paras, connstr);
            // Returns an empty table rather than null when the statement produced no result set,
            // so callers can iterate without checks.
            return ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
        }

        public static DataTable GetDataTable(string sql, string connstr)
        {
            return GetDataTable(sql, null, connstr);
        }

        /// <summary>
        /// 第一个结果集，每行一个 Hashtable
        /// </summary>
        public static ArrayList Select(string sql, SqlParameter[] paras, string connstr)
        {
            // Columns keep their database values, including DBNull; use DataTable2ArrayListNotNull
            // when "" is wanted instead.
            return DataTable2ArrayList(GetDataTable(sql, paras, connstr));
        }

        public static ArrayList Select(string sql, string connstr)
        {
            return Select(sql, null, connstr);
        }

        public static object GetValue(string sql, string connstr)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            using (SqlCommand cmd = NewCommand(sql, null, conn))
            {
                conn.Open();
                // ExecuteScalar returns the first column of the first row, or null when there are
                // no rows.
                return cmd.ExecuteScalar();
            }
        }

        public static string ExeSQL(string sql, SqlParameter[] paras, string connstr)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            using (SqlCommand cmd = NewCommand(sql, paras, conn))
            {
                try
                {
                    conn.Open();
                    // The affected-row count is returned as text; it is -1 for statements that
                    // report no row count.
                    return cmd.ExecuteNonQuery().ToString();
                }
                finally
                {
                    cmd.Parameters.Clear();
                }
            }
        }

        public static string ExeSQL(string sql, string connstr)
        {
            return ExeSQL(sql, null, connstr);
        }

        /// <summary>
        /// 在一个事务中执行全部语句，出错回滚并抛出
        /// </summary>
        public static int ExecuteSqlTran(List<CommandInfo> cmdList, string connstr)
        {
            // Sum of the affected rows over all statements, returned only after the commit.
            int count = 0;
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                conn.Open();
                // Every command below is created on this transaction, so all statements commit or
                // roll back together.
                SqlTransaction trans = conn.BeginTransaction();
                try
                {
                    foreach (CommandInfo info in cmdList)
                    {
                        SqlCommand cmd = NewCommand(info.CommandText, info.Parameters, conn, trans);
                        count += cmd.ExecuteNonQuery();
                        // Freed so the caller's parameter arrays can be reused after the batch.
                        cmd.Parameters.Clear();
                    }
                    // An empty list commits an empty transaction and returns 0.
                    trans.Commit();
                }
                catch
                {
                    // Rolls back everything run so far, then rethrows so callers such as
                    // BatchExecuteBySql see the failure.
                    trans.Rollback();
                    throw;
                }
            }
            return count;
        }

        /// <summary>
        /// 在一个事务中执行 sqls[i]（StringBuilder 或 string）及其参数 prms[i]（SqlParameter[]）
        /// </summary>
        public static bool BatchExecuteBySql(object[] sqls, object[] prms, string connstr)
        {
            // Reads prms.Length inside the loop, so prms must not be null; sqls elements may be
            // string or StringBuilder, since only ToString is called on them.
            List<CommandInfo> cmdList = new List<CommandInfo>();
            for (int i = 0; i < sqls.Length; i++)
            {
                // A prms entry that is missing, past the end, or not a SqlParameter[] leaves that
                // statement without parameters.
                cmdList.Add(new CommandInfo(sqls[i].ToString(), i < prms.Length ? prms[i] as SqlParameter[] : null));
            }
            try
            {
                // The affected-row count is discarded; only success or failure is reported.
                ExecuteSqlTran(cmdList, connstr);
                return true;
            }
            catch (Exception)
            {
                // Any failure, already rolled back by ExecuteSqlTran, is reported only as false
                // and the exception details are lost.
                return false;
            }
        }

        /// <summary>
        /// 按语句中的每个 @参数名 从 row 取值加入命令参数
        /// </summary>
        public static void SetArgs(string sql, Hashtable row, SqlCommand cmd)
        {
            // The lookbehind skips system names: in "@@ROWCOUNT" neither @ starts a match, while
            // "@FName" yields FName. Matches are found anywhere in the text, including inside
            // literals.
            foreach (Match m in Regex.Matches(sql, @"(?<!@)@(\w+)"))
            {
                string name = m.Groups[1].Value;
                // A name used several times in the statement is added only once.
                if (cmd.Parameters.Contains("@" + name)) continue;
                // Looked up with the exact name from the SQL, and Hashtable keys are
                // case-sensitive, so @FName needs row["FName"]; a missing key becomes DBNull.
                cmd.Parameters.AddWithValue("@" + name, row[name] ?? DBNull.Value);
            }
        }

        public static ArrayList DataTable2ArrayList(DataTable dt)
        {
            ArrayList list = new ArrayList();
            foreach (DataRow row in dt.Rows)
            {
                Hashtable ht = new Hashtable();
                foreach (DataColumn col in dt.Columns)
                {
                    // Keyed by column name; with duplicate column names, the later column
                    // overwrites the earlier one.
                    ht[col.ColumnName] = row[col];
                }
                list.Add(ht);
            }
            return list;
        }

        /// <summary>
        /// 同 DataTable2ArrayList，NULL 值换成 ""
        /// </summary>
        public static ArrayList DataTable2ArrayListNotNull(DataTable dt)
        {
            // The null-to-"" pass runs over the freshly built list, so the DataTable itself is
            // left unchanged.
            ArrayList list = DataTable2ArrayList(dt);
            foreach (Hashtable ht in list)
            {
                // Keys are copied first because assigning a value while enumerating a Hashtable's
                // Keys collection throws InvalidOperationException.
                foreach (object key in new ArrayList(ht.Keys))
                {
                    // Only DBNull is replaced; values that are already strings or numbers are
                    // kept.
                    if (ht[key] == DBNull.Value) ht[key] = "";
                }
            }
            return list;
        }
    }
}

// Stand-in for the ERP web service at t_CorpHost.FMainWebService / AlmeBexUrl and for the barcode
// library (part of the service stand-in, Program.cs). What it is sent is saved into the table that
// the matching list or get job reads, in the corp's database of the SQL Server stand-in; it answers
// {status,msg} or, for bills, {id,Status}. A record it cannot save answers status 0 with the reason.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using PluSoft.Utils;
using WelleNex.BLL;

namespace ServicesStandIn
{
    static class Erp
    {
        /// <summary>Save paths (json=[row,...]) and delete paths (json={FItemID}) with their tables.</summary>
        static readonly Dictionary<string, string> Saves = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["/Goods/SaveGoodsInfo"] = "t_Goods", ["/Member/SaveInfo"] = "t_Member", ["/MemberClass/SaveInfo"] = "t_MemberClass",
            ["/GoodClass/saveGoodClass"] = "t_GoodsClass", ["/User/SaveUserInfo"] = "t_User", ["/Employee/SaveInfo"] = "t_Employee",
            ["/Member/SaveRankInfo"] = "t_MemberRank", ["/Member/SaveTimeClass"] = "t_MemberTimeClass", ["/Member/SaveTimeInfo"] = "t_MemberTime",
            ["/Supply/SaveSupplyInfo"] = "t_Supplier", ["/Power/SavePowerInfo"] = "t_UserPower",
        };
        static readonly Dictionary<string, string> Removes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["/GoodClass/delGoodClass"] = "t_GoodsClass", ["/Member/RemoveMemberClass"] = "t_MemberClass", ["/Supply/RemoveSupplyInfo"] = "t_Supplier",
            ["/Member/RemoveRank"] = "t_MemberRank", ["/Goods/RemoveGoodRows"] = "t_Goods", ["/Member/removeInfo"] = "t_Member",
            ["/Employee/RemoveInfo"] = "t_Employee", ["/User/RemoveUserInfo"] = "t_User", ["/Member/RemoveTimeRows"] = "t_MemberTime",
        };
        /// <summary>Tables whose rows go on in a second table under the same FItemID, and names the ERP gives a column.</summary>
        static readonly Dictionary<string, string> Details = new Dictionary<string, string> { ["t_Member"] = "t_MemberDetail", ["t_Goods"] = "t_GoodsDetail" };
        static readonly Dictionary<string, string> Renames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) 
        {
            ["FMembersClassID"] = "FClassID", ["FCardTypeID"] = "FCardType", ["FDate1"] = "FStartDate", ["FDate2"] = "FEndDate", ["FTimeClassID"] = "FClassID",
        };
        /// <summary>Bill paths with their master and detail tables and bill number prefix.</summary>
        static readonly Dictionary<string, (string master, string detail, string prefix)> Bills = new Dictionary<string, (string, string, string)>(StringComparer.OrdinalIgnoreCase)
        {
            ["/Delivery/SaveBillData_RGoods"] = ("y_Pra_Master", "y_Pra_Detail", "RG"),
            ["/Bill/SaveBillData_Ins"] = ("y_Ins_Master", "y_Ins_Detail", "IN"),
            ["/Bill/SaveBillData_Stc"] = ("y_Stc_Master", "y_Stc_Detail", "PD"),
        };

        public static void Setup()
        {
            try { DBHelper.ExeSQL("CREATE TABLE t_SysGoods (FCode VARCHAR(50) PRIMARY KEY, FName NVARCHAR(100), FSpec NVARCHAR(100), FUnitName NVARCHAR(20), FPrice DECIMAL(18,2), FBrand NVARCHAR(50))", DBHelper.ConnMaster); }
            catch (SqlException) { }
        }

        static Response Answer(int status, string msg, object id = null) => Response.Json(new Hashtable { ["status"] = status, ["msg"] = msg, ["id"] = id });

        public static Response Handle(Request r)
        {
            if (r.Path.StartsWith("/erp/files/"))
            {
                string file = Path.Combine(Program.DataFolder, Path.GetFileName(r.Path));
                return File.Exists(file) ? new Response { ContentType = "application/octet-stream", Body = File.ReadAllBytes(file) } : null;
            }
            string path = r.Path.Substring("/erp".Length);
            string token = (r["mSystemAppID"] ?? "").Replace(' ', '+');
            try
            {
                if (path.Equals("/Upload/UploadFile", StringComparison.OrdinalIgnoreCase)) return Upload(r);
                if (Bills.TryGetValue(path, out var bill)) return SaveBill((Hashtable)JSON.Decode(r["mdatajson"]), bill.master, bill.detail, bill.prefix);
                if (path.Equals("/Bill/CheckStockBill", StringComparison.OrdinalIgnoreCase)) return CheckStockBill((ArrayList)JSON.Decode(r["mdatajson"]));
                if (path.Equals("/Bill/GetBillData", StringComparison.OrdinalIgnoreCase)) return GetBillData(token, CommonFun.ConvertToBigInt(r["mBillID"]), CommonFun.ConvertToInt(r["mDataType"]));
                string conn = SystemInfo.GetClusterConn(token);
                int corp = SystemInfo.GetSystemAppID(token, SystemAppID.CorpID);
                if (Saves.TryGetValue(path, out var table))
                {
                    object data = JSON.Decode(r["json"] ?? r["mjson"]);
                    var rows = data as ArrayList ?? new ArrayList { data };
                    var ids = new ArrayList();
                    if (table == "t_UserPower")
                    {
                        // One set of rights for each of the users listed with it.
                        foreach (Hashtable user in (ArrayList)((Hashtable)data)["users"])
                            ids.Add(Save(table, new Hashtable((Hashtable)data) { ["FUserID"] = user["FItemID"] }, conn, corp, "FUserID"));
                        return Answer(1, "保存成功", ids);
                    }
                    foreach (Hashtable row in rows)
                    {
                        if (table == "t_User")
                        {
                            // Passwords are kept as the login compares them: AES-encrypted; an empty one leaves the old.
                            string password = CommonFun.ConvertToString(row["FPassword"]);
                            if (password == "") row.Remove("FPassword"); else row["FPassword"] = Security.Encrypt(password);
                        }
                        if (table == "t_Goods")
                        {
                            // The goods images (ImagFile0..9, paths under this service) are kept '$'-separated, the first as the main one.
                            var images = Enumerable.Range(0, 10).Select(i => CommonFun.ConvertToString(row["ImagFile" + i])).Where(i => i != "").ToList();
                            row["FProImage"] = string.Join("$", images);
                            row["FGoodImg"] = images.FirstOrDefault() ?? "";
                        }
                        ids.Add(Save(table, row, conn, corp));
                    }
                    return Answer(1, "保存成功", ids.Count == 1 ? ids[0] : ids);
                }
                if (Removes.TryGetValue(path, out table))
                {
                    long id = CommonFun.ConvertToBigInt(((Hashtable)JSON.Decode(r["json"]))["FItemID"]);
                    var cols = Columns(table, conn);
                    string sql = cols.ContainsKey("FDeleted") ? $"UPDATE {table} SET FDeleted = 0 WHERE FItemID = @id AND FDeleted > 0" : $"DELETE FROM {table} WHERE FItemID = @id";
                    if (cols.ContainsKey("FCorpID")) sql += " AND FCorpID = @corp";
                    int n = int.Parse(DBHelper.ExeSQL(sql, new[] { new SqlParameter("@id", id), new SqlParameter("@corp", corp) }, conn));
                    return n > 0 ? Answer(1, "删除成功") : Response.Json(new { status = 0, msg = "删除失败", error = "记录不存在" });
                }
            }
            catch (Exception e)
            {
                return Response.Json(Bills.ContainsKey(path) ? (object)new { id = 0, Status = e.Message } : new { status = 0, msg = e.Message });
            }
            return null;
        }

        /// <summary>The table's columns and the types they read as.</summary>
        static Dictionary<string, Type> Columns(string table, string conn)
        {
            var dt = DBHelper.GetDataTable("SELECT * FROM " + table + " WHERE 1 = 0", conn);
            return dt.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => c.DataType, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>Inserts or updates one row by its key (FItemID, or KInterID); the columns are those the table has.</summary>
        static long Save(string table, Hashtable row, string conn, int corp, string key = "FItemID")
        {
            var cols = Columns(table, conn);
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (DictionaryEntry e in row)
            {
                string name = Renames.TryGetValue((string)e.Key, out var renamed) ? renamed : (string)e.Key;
                if (!cols.TryGetValue(name, out var type) || e.Value is ArrayList || e.Value is Hashtable) continue;
                values[name] = e.Value is string text && type != typeof(string) && (text == "true" || text == "false") ? (text == "true" ? 1 : 0) : e.Value ?? DBNull.Value;
            }
            if (cols.ContainsKey("FCorpID") && corp > 0) values["FCorpID"] = corp;
            long id = CommonFun.ConvertToBigInt(row[key]);
            bool exists = id > 0 && CommonFun.ConvertToInt(DBHelper.GetDataTable($"SELECT COUNT(*) AS n FROM {table} WHERE {key} = @id",
                new[] { new SqlParameter("@id", id) }, conn).Rows[0]["n"]) > 0;
            if (!exists)
            {
                if (id <= 0) id = CommonFun.ConvertToBigInt(DBHelper.GetDataTable($"SELECT ISNULL(MAX({key}), 0) + 1 AS id FROM {table}", conn).Rows[0]["id"]);
                values[key] = id;
                string names = string.Join(",", values.Keys);
                DBHelper.ExeSQL($"INSERT INTO {table} ({names}) VALUES ({string.Join(",", values.Keys.Select(k => "@" + k))})", Parameters(values), conn);
            }
            else
            {
                values.Remove(key);
                values["__key"] = id;
                DBHelper.ExeSQL($"UPDATE {table} SET {string.Join(",", values.Keys.Where(k => k != "__key").Select(k => k + " = @" + k))} WHERE {key} = @__key", Parameters(values), conn);
            }
            if (Details.TryGetValue(table, out var detail)) Save(detail, new Hashtable(row) { [key] = id }, conn, 0, key);
            return id;
        }

        static SqlParameter[] Parameters(Dictionary<string, object> values) => values.Select(v => new SqlParameter("@" + v.Key, v.Value)).ToArray();

        /// <summary>A bill: the master row, then its goods_list rows (mFItemID is the goods) under the new KInterID.</summary>
        static Response SaveBill(Hashtable master, string masterTable, string detailTable, string prefix)
        {
            string token = CommonFun.ConvertToString(master["FSystemAppID"]).Replace(' ', '+');
            string conn = SystemInfo.GetClusterConn(token);
            int corp = SystemInfo.GetSystemAppID(token, SystemAppID.CorpID);
            var goods = master["goods_list"] as ArrayList;
            if (goods == null || goods.Count == 0) return Response.Json(new { id = 0, Status = "单据明细不能为空" });
            var row = new Hashtable(master);
            long id = CommonFun.ConvertToBigInt(row["KInterID"]);
            if (id <= 0)
            {
                id = CommonFun.ConvertToBigInt(DBHelper.GetDataTable($"SELECT ISNULL(MAX(KInterID), 0) + 1 AS id FROM {masterTable}", conn).Rows[0]["id"]);
                row["KInterID"] = id;
                row["FBillNo"] = prefix + DateTime.Now.ToString("yyyyMMdd") + id.ToString("0000");
                row["FCheckFlag"] = 0;
            }
            row["FAmount"] = goods.Cast<Hashtable>().Sum(g => CommonFun.ConvertToDecimal(g["mFAmount"]));
            row["FUserID"] = SystemInfo.GetSystemAppID(token, SystemAppID.UserID);
            // Stock 0 is the sender's own store.
            if (CommonFun.ConvertToBigInt(row["FStockID"]) == 0) row["FStockID"] = SystemInfo.GetSystemAppID(token, SystemAppID.StockID);
            Save(masterTable, row, conn, corp, "KInterID");
            DBHelper.ExeSQL($"DELETE FROM {detailTable} WHERE mFInterID = @id", new[] { new SqlParameter("@id", id) }, conn);
            var detailCols = Columns(detailTable, conn);
            int rowNo = 0;
            foreach (Hashtable g in goods)
            {
                var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { ["mFInterID"] = id };
                foreach (DictionaryEntry e in g)
                {
                    string name = (string)e.Key == "mFItemID" ? "mFGoodID" : (string)e.Key;
                    if (detailCols.ContainsKey(name) && name != "mFInterID") values[name] = e.Value ?? DBNull.Value;
                }
                if (detailCols.ContainsKey("mFRowNo")) values["mFRowNo"] = ++rowNo;
                DBHelper.ExeSQL($"INSERT INTO {detailTable} ({string.Join(",", values.Keys)}) VALUES ({string.Join(",", values.Keys.Select(k => "@" + k))})", Parameters(values), conn);
            }
            return Response.Json(new { id, Status = "保存成功", FBillNo = row["FBillNo"] });
        }

        /// <summary>
        /// Finishes stock counts: each counted goods item's stock becomes its counted quantity; with
        /// FDataType 1 (a whole-store count) the store's goods not counted go to 0.
        /// </summary>
        static Response CheckStockBill(ArrayList list)
        {
            int n = 0;
            foreach (Hashtable item in list)
            {
                string token = CommonFun.ConvertToString(item["FSystemAppID"]).Replace(' ', '+');
                string conn = SystemInfo.GetClusterConn(token);
                var p = new Func<long, SqlParameter[]>(id => new[] {
                    new SqlParameter("@id", id), new SqlParameter("@stock", CommonFun.ConvertToBigInt(item["FStockID"])),
                    new SqlParameter("@corp", SystemInfo.GetSystemAppID(token, SystemAppID.CorpID)) });
                if (CommonFun.ConvertToInt(item["FDataType"]) == 1) DBHelper.ExeSQL("UPDATE t_StockQty SET FQty = 0 WHERE FStockID = @stock", p(0), conn);
                foreach (Hashtable b in (ArrayList)item["bill_list"])
                {
                    long id = CommonFun.ConvertToBigInt(b["KInterID"]);
                    if (int.Parse(DBHelper.ExeSQL("UPDATE y_Stc_Master SET FCheckFlag = 1 WHERE KInterID = @id AND FCheckFlag = 0", p(id), conn)) == 0) continue;
                    n++;
                    DBHelper.ExeSQL(@"INSERT INTO t_StockQty (FCorpID, FStockID, FGoodsID, FQty) SELECT DISTINCT @corp, @stock, d.mFGoodID, 0 FROM y_Stc_Detail d
                        WHERE d.mFInterID = @id AND NOT EXISTS (SELECT 1 FROM t_StockQty q WHERE q.FStockID = @stock AND q.FGoodsID = d.mFGoodID)
                        UPDATE t_StockQty SET FQty = (SELECT SUM(d.mFQty) FROM y_Stc_Detail d WHERE d.mFInterID = @id AND d.mFGoodID = t_StockQty.FGoodsID)
                        WHERE FStockID = @stock AND FGoodsID IN (SELECT mFGoodID FROM y_Stc_Detail WHERE mFInterID = @id)", p(id), conn);
                }
            }
            return Response.Json(new { id = n, Status = n > 0 ? "审核成功" : "没有待审核的单据" });
        }

        static Response GetBillData(string token, long billId, int dataType)
        {
            var bill = Bills.Values.First(b => dataType == 4 ? b.master == "y_Stc_Master" : dataType == 10 ? b.master == "y_Pra_Master" : b.master == "y_Ins_Master");
            string conn = SystemInfo.GetClusterConn(token);
            var p = new[] { new SqlParameter("@id", billId) };
            var master = DBHelper.Select($"SELECT * FROM {bill.master} WHERE KInterID = @id", p, conn);
            var detail = DBHelper.Select($"SELECT * FROM {bill.detail} WHERE mFInterID = @id", new[] { new SqlParameter("@id", billId) }, conn);
            return Response.Json(new Hashtable { ["status"] = master.Count > 0 ? 1 : 0, ["master"] = master, ["detail"] = detail });
        }

        /// <summary>Stores the uploaded file and answers its URL.</summary>
        static Response Upload(Request r)
        {
            string boundary = "--" + r.ContentType.Split(new[] { "boundary=" }, StringSplitOptions.None).Last().Trim();
            string latin = Encoding.GetEncoding(28591).GetString(r.Body);
            int head = latin.IndexOf("filename=\"", StringComparison.Ordinal);
            if (head < 0) return Answer(0, "没有上传文件");
            string name = latin.Substring(head + 10, latin.IndexOf('"', head + 10) - head - 10);
            int start = latin.IndexOf("\r\n\r\n", head, StringComparison.Ordinal) + 4;
            int end = latin.IndexOf("\r\n" + boundary, start, StringComparison.Ordinal);
            string stored = Guid.NewGuid().ToString("N") + Path.GetExtension(name);
            File.WriteAllBytes(Path.Combine(Program.DataFolder, stored), r.Body.Skip(start).Take(end - start).ToArray());
            return Response.Json(new Hashtable { ["status"] = 1, ["msg"] = "上传成功", ["url"] = "http://127.0.0.1:" + Program.Port + "/erp/files/" + stored, ["name"] = name });
        }

        /// <summary>The barcode library: the goods of a barcode, from its own table t_SysGoods; {} when unknown.</summary>
        public static Response Barcode(Request r)
        {
            var rows = DBHelper.Select("SELECT FCode, FName, FSpec, FUnitName, FPrice, FBrand FROM t_SysGoods WHERE FCode = @code",
                new[] { new SqlParameter("@code", r["mCode"] ?? "") }, DBHelper.ConnMaster);
            return Response.Json(rows.Count > 0 ? rows[0] : new Hashtable());
        }
    }
}

// Stand-in for the POS SOAP services (part of the service stand-in, Program.cs): the member host at
// MemberHostUrl (new member, member lookup, recharge order, recharge or spending, order state,
// refund) and the goods library at SysGoodsServiceUrl (barcode lookup). A call's byte[] argument is
// GZip of a BinaryFormatter DataSetSurrogate (UnZipClass); each call reads the DataSet it is sent,
// makes the member's change in the store of the SQL Server stand-in and answers a DataSet with the
// columns its caller reads.
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using WelleNex.BLL;

namespace ServicesStandIn
{
    static class Pos
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Tempuri = "http://tempuri.org/";

        public static Response Handle(Request r)
        {
            var call = XDocument.Parse(r.Text).Root.Element(Soap + "Body").Elements().First();
            string method = call.Name.LocalName;
            DataTable sent = UnZipClass.ConvertZipBufferToDataSet(Convert.FromBase64String((string)call.Element(Tempuri + "zipBuffer"))).Tables[0];
            DataRow row = sent.Rows.Count > 0 ? sent.Rows[0] : null;
            DataTable answer;
            switch (method)
            {
                case "SetPosMemberDataEx": answer = NewMember(row); break;
                case "GetPosMemberInfo":
                    answer = Select("SELECT FItemID, FCorpID, FClassID, FNumber, FName, FPhone, FDiscount, FPoint, FAmount, FQty FROM t_Member WHERE FCorpID = @p0 AND (FNumber = @p1 OR FPhone = @p1) AND FDeleted > 0",
                        SystemInfo.GetSystemAppID(Convert.ToString(row["FSystemAppID"]), SystemAppID.CorpID), row["FNumber"]);
                    break;
                case "SetPosRechargeOrder": answer = Member(row) == null ? State(row, -1, "会员不存在") : State(row, 0, ""); break;
                case "SetMemberRechargeEx": answer = Recharge(row); break;
                case "GetMemberDpOrderState": answer = State(row, Done(row, 1, 2) ? 1 : 0, ""); break;
                case "DepositeRefund": answer = Refund(row); break;
                case "ImportSysGood_Code": answer = Select("SELECT FCode, FName, FSpec, FUnitName, FPrice FROM t_SysGoods WHERE FCode = @p0", row["FCode"]); break;
                default: return null;
            }
            var ds = new DataSet();
            ds.Tables.Add(answer.Copy());
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap), new XElement(Soap + "Body",
                new XElement(Tempuri + (method + "Response"), new XElement(Tempuri + (method + "Result"), Convert.ToBase64String(UnZipClass.ConvertDataSetToZipBuffer(ds))))));
            return new Response { ContentType = "text/xml; charset=utf-8", Body = Encoding.UTF8.GetBytes(envelope.ToString()) };
        }

        static SqlParameter[] Args(object[] values) => values.Select((v, i) => new SqlParameter("@p" + i, v ?? DBNull.Value)).ToArray();
        static DataTable Select(string sql, params object[] values) => DBHelper.GetDataTable(sql, Args(values), DBHelper.ConnMaster);
        static void Run(string sql, params object[] values) => DBHelper.ExeSQL(sql, Args(values), DBHelper.ConnMaster);
        static object Date(object d) => d is DateTime t && t.Year > 1900 ? (object)t : null;
        static int Type(DataRow o) => Convert.ToInt32(o["FDataType"]);
        static decimal Money(DataRow o, string column) => o[column] == DBNull.Value ? 0 : Convert.ToDecimal(o[column]);
        static DataRow Member(DataRow o) => Select("SELECT FItemID, FAmount, FPoint, FQty FROM t_Member WHERE FItemID = @p0 AND FDeleted > 0", o["FMemberID"]).Rows.Cast<DataRow>().FirstOrDefault();

        /// <summary>Whether the bill's recharge or spending (t_MemberDeposit FDataType 2, 1) or refund (3) is booked.</summary>
        static bool Done(DataRow o, int type, int other) =>
            Select("SELECT 1 FROM t_MemberDeposit WHERE FBillNo = @p0 AND FMemberID = @p1 AND (FDataType = @p2 OR FDataType = @p3)",
                Convert.ToString(o.Table.Columns.Contains("FBillID") ? o["FBillID"] : o["FBillNo"]), o["FMemberID"], type, other).Rows.Count > 0;

        /// <summary>The answer the member host gives: the state, its message and the member's figures.</summary>
        static DataTable State(DataRow o, int state, string message)
        {
            var m = o == null ? null : Member(o);
            var t = new DataTable("Table");
            foreach (var (name, type) in new[] { ("FCurrentStateID", typeof(int)), ("FMessage", typeof(string)), ("FItemID", typeof(long)), ("FAmount", typeof(decimal)),
                ("FPoint", typeof(decimal)), ("FQty", typeof(decimal)), ("FStockQty", typeof(decimal)) })
                t.Columns.Add(name, type);
            t.Rows.Add(state, message, m?["FItemID"] ?? 0L, m?["FAmount"] ?? 0m, m?["FPoint"] ?? 0m, m?["FQty"] ?? 0m, 0m);
            return t;
        }

        static DataTable NewMember(DataRow m)
        {
            var t = new DataTable("Table");
            t.Columns.Add("FItemID", typeof(long));
            t.Columns.Add("FRemark", typeof(string));
            if (Select("SELECT FItemID FROM t_Member WHERE FCorpID = @p0 AND FNumber = @p1 AND FDeleted > 0", m["FCorpID"], m["FNumber"]).Rows.Count > 0)
            {
                t.Rows.Add(0L, "会员卡号已存在");
                return t;
            }
            long id = Convert.ToInt64(Select("EXEC pr_bi_GetMaxAutoIDEx 't_Member', 'FItemID'").Rows[0][0]);
            Run(@"INSERT INTO t_Member (FItemID, FCorpID, FClassID, FNumber, FName, FPhone, FDiscount, FPoint, FAmount, FQty, FDeleted) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, 0, 0, 0, 1);
                INSERT INTO t_MemberDetail (FItemID, FSex, FBirthday, FEmail, FAddress, FStartTime, FEndTime, FCreateTime) VALUES (@p0, @p7, @p8, @p9, @p10, GETDATE(), @p11, GETDATE())",
                id, m["FCorpID"], m["FClassID"], m["FNumber"], m["FName"], m["FPhone"], m["FDiscount"], m["FSex"], Date(m["FBirthday"]), m["FEmail"], m["FAddress"],
                Date(m["FEndTime"]) ?? DateTime.Now.AddYears(100));
            t.Rows.Add(id, "");
            return t;
        }

        /// <summary>A recharge (FDataType 0: amount and gift go on the balance) or spending (-1), booked once per bill.</summary>
        static DataTable Recharge(DataRow o)
        {
            if (Done(o, 1, 2)) return State(o, 1, "");
            var m = Member(o);
            if (m == null) return State(o, 0, "会员不存在");
            if (Type(o) != 0 && Type(o) != -1) return State(o, 0, "不支持的充值类型");
            decimal amount = Money(o, "FAmount"), give = Type(o) == 0 ? Money(o, "FGiveAmt") : 0;
            if (Type(o) == -1 && amount > Convert.ToDecimal(m["FAmount"])) return State(o, 0, "会员余额不足");
            Run(@"UPDATE t_Member SET FAmount = FAmount + @p0 WHERE FItemID = @p1;
                INSERT INTO t_MemberDeposit (FBillNo, FCorpID, FMemberID, FStockID, FDate, FDataType, FPayItemID, FAmount, FSetAmount, FLastAmount, FRemark)
                SELECT @p2, FCorpID, FItemID, @p3, GETDATE(), @p4, @p5, @p6, @p7, FAmount, @p8 FROM t_Member WHERE FItemID = @p1",
                Type(o) == 0 ? amount + give : -amount, o["FMemberID"], Convert.ToString(o["FBillID"]), o["FStockID"], Type(o) == 0 ? 2 : 1, o["FPayID"],
                Type(o) == 0 ? amount : -amount, give, o["FRemark"]);
            return State(o, 1, "");
        }

        /// <summary>Refunds a recharge (as pr_ic_GetMemberRefundData gives it) once: its amount and gift leave the balance.</summary>
        static DataTable Refund(DataRow o)
        {
            if (o == null) return State(null, -1, "充值单不存在");
            if (Done(o, 3, 3)) return State(o, -1, "该充值已退款");
            decimal back = Money(o, "FAmount") + Money(o, "FGiveAmt");
            if (back > Convert.ToDecimal(Member(o)?["FAmount"] ?? 0m)) return State(o, -1, "会员余额不足，不能退款");
            Run(@"UPDATE t_Member SET FAmount = FAmount - @p0 WHERE FItemID = @p1;
                INSERT INTO t_MemberDeposit (FBillNo, FCorpID, FMemberID, FStockID, FDate, FDataType, FAmount, FSetAmount, FLastAmount, FRemark)
                SELECT @p2, FCorpID, FItemID, @p3, GETDATE(), 3, @p4, @p5, FAmount, N'退款' FROM t_Member WHERE FItemID = @p1",
                back, o["FMemberID"], o["FBillNo"], o["FStockID"], -Money(o, "FAmount"), -Money(o, "FGiveAmt"));
            return State(o, 1, "退款成功");
        }
    }
}

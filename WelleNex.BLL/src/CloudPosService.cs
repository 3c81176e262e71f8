/*
 * Serves a point-of-sale client. Most public methods take a request whose DataInfo passes through
 * Common.ConvertBase64StringToString into JSON text; they decode that to a list and read IDs and
 * values from its first object. The corp ID in that object selects a cluster connection through
 * SystemInfo.GetClusterConn, and the work runs as stored procedures or inline SQL through
 * DBHelper, with rows returned as lists of hashtables. The two bill uploads first look for a
 * stored bill under the client's key, so a resent bill returns the stored result; otherwise they
 * write master, detail and pay rows in one transaction. Member stored-value calls go to the
 * POSWebServiceVip service as zipped DataSets, carrying a token from GetSystemSign, and results
 * come back both as return values and through ref models that several methods reset before
 * filling.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Configuration;
using PluSoft.Utils;
using PluSoft;
using System.Text;
using WelleNex.BLL.POSWebServiceVip;

namespace WelleNex.BLL
{
    /// <summary>
    /// Has no fields, so calls share no state: each method opens its own connections and commands
    /// from the corp ID it is given. Instance and static members differ only in how they are
    /// called.
    /// </summary>
    public class CloudPosService
    {
        /// <summary>
        /// Takes a numeric code that tells which caller logged: 88 from SetPosBillData and
        /// A_UpPosDataOne, 98 from SetMemberDeposit and SetMemberRefund, 99 from the two member
        /// _Api methods. Only SqlException is caught here.
        /// </summary>
        public void SaveServiceLog(string FSendStr, string FResultStr, int FResultFlag, int FDataType)
        {
            try
            {
                string sSql = string.Format(@"Insert Into [dbo].[t_AppServiceLog]([FDateTime] ,[FDataType] ,[FSendStr] ,[FResultStr],[FResultFlag])
                                    Values(getdate(),{0},'{1}','{2}',{3})",
                    FDataType, FSendStr, FResultStr, FResultFlag);
            }
            catch (System.Data.SqlClient.SqlException)
            {
                ;
            }
        }

        /// <summary>
        /// Reserves the next key for a table and column through pr_bi_GetMaxAutoIDEx and returns
        /// the FLastID of the first row, or 0 when the procedure returns no rows. SetPosBillData
        /// and SetBillData call it before opening their transaction and reuse the value as the
        /// master KInterID and as the link column of every child row. SetStockCheckEnd uses it for
        /// a batch ID.
        /// </summary>
        public static int GetMaxAutoID(string strTablename, string strFieldname, string connstr)
        {
            // The table and column names go into the EXEC text as quoted string literals, not as
            // SQL parameters.
            string sSql = string.Format("exec pr_bi_GetMaxAutoIDEx '{0}','{1}'", strTablename, strFieldname);
            ArrayList rows = DBHelper.Select(sSql, connstr);
            if (rows.Count > 0)
            {
                Hashtable row = (Hashtable)rows[0];
                return CommonFun.ConvertToInt(row["FLastID"]);
            }
            else
            { return 0; }
        }

        /// <summary>
        /// Decrypts the FPassword column only when mDataType is 3; any other type returns the same
        /// list object unchanged. The hashtables are changed in place, because tmpRow is the same
        /// reference as row, so the caller's original list shows the decrypted values too. Null
        /// entries are skipped, so the result can be shorter. Example: a list holding one null and
        /// one row, with type 3, gives a one-row result.
        /// </summary>
        public ArrayList ConvertUserPsd(ArrayList mList, int mDataType)
        {
            // Early return: for any type other than 3 no row is read and no copy is made.
            if (mDataType != 3) return mList;
            ArrayList tmpResult = new ArrayList();
            foreach (Hashtable row in mList)
            {
                Hashtable tmpRow = row;
                if (tmpRow == null) continue;
                // Replaces the stored, encrypted value with the output of Common.PosDecrypt on its
                // string form; the reverse of the PosEncrypt call in UserLogin.
                tmpRow["FPassword"] = Common.PosDecrypt(CommonFun.ConvertToString(row["FPassword"]));
                tmpResult.Add(tmpRow);
            }
            return tmpResult;
        }

        /// <summary>
        /// Logs a user in against the master database, not a corp cluster, because the corp is not
        /// known before login. The client's plain password is encrypted with PosEncrypt before it
        /// reaches pr_Pos_UserLogin, so the procedure compares encrypted forms. The rows that come
        /// back pass through ConvertUserPsd with type 3, so FPassword goes back to the client
        /// decrypted.
        /// </summary>
        public ArrayList UserLogin(WelleNex.Model.UserLoginRequest request)
        {
            string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
            ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
            // If the decoded array is empty, indexing throws ArgumentOutOfRangeException; if its
            // first element is not an object, tmpRow is null and the next field read throws
            // NullReferenceException. The same first-row pattern recurs throughout the class, and
            // methods without a try block let these exceptions reach the caller.
            Hashtable tmpRow = mList[0] as Hashtable;

            string sSql = "exec pr_Pos_UserLogin @@mUserNumber,@mUserPsd,@mTerminalNo";
            SqlParameterList prams = new SqlParameterList();
            prams.Add("@@mUserNumber", SqlDbType.VarChar, 100, CommonFun.ConvertToString(tmpRow["user_no"]));
            prams.Add("@mUserPsd", SqlDbType.VarChar, 100, Common.PosEncrypt(CommonFun.ConvertToString(tmpRow["user_password"])));
            // The terminal number is fixed as "Pad" for every login made through this method.
            prams.Add("@mTerminalNo", SqlDbType.VarChar, 100, "Pad");

            // DBHelper.ConnMaster is used here, where the other methods use
            // SystemInfo.GetClusterConn.
            ArrayList result = DBHelper.DataTable2ArrayList(DBHelper.GetDataTable(sSql, prams.Get_List(), DBHelper.ConnMaster));

            // Type 3 is passed on purpose so that ConvertUserPsd decrypts FPassword in every
            // returned row.
            result = ConvertUserPsd(result, 3);

            return result;

        }

        /// <summary>
        /// Serves paged base-data downloads. pr_cp_GetPosBaseInfoEx must return two result sets:
        /// the data rows first, then a paging row. The paging row fills the ref count model, which
        /// tells the client how many pages remain and which FLastTime to send next time. Passwords
        /// are decrypted in the data rows only when FDatatype is 3.
        /// </summary>
        public ArrayList GetPosBaseInfo(WelleNex.Model.PrPosDataRequest request, ref WelleNex.Model.CountPosDataModel count)
        {
            string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
            ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
            Hashtable tmpRow = mList[0] as Hashtable;
            string strConn = SystemInfo.GetClusterConn(CommonFun.ConvertToInt(tmpRow["FCorpID"]));
            string sSql = @"exec dbo.pr_cp_GetPosBaseInfoEx @hPageSize,@hPageIndex,@hLastID,@hCorpID,@hStockID,@hUserID,@hLastTime,@hDatatype";
            SqlParameterList prams = new SqlParameterList();
            // The page size sent to the procedure is fixed at 200 and is not read from the
            // request.
            prams.Add("@hPageSize", SqlDbType.Int,200);
            // The parameters are added in a different order from the EXEC text. SqlClient binds
            // named parameters by name, so the order of Add calls does not matter.
            prams.Add("@hLastID", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FLastID"]));
            prams.Add("@hCorpID", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FCorpID"]));
            prams.Add("@hStockID", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FStockID"]));
            prams.Add("@hUserID", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FUserID"]));
            // FLastTime travels as a 64-bit value, the same type fn_GetTimestamp-style stamps are
            // stored in elsewhere in this class.
            prams.Add("@hLastTime", SqlDbType.BigInt, CommonFun.ConvertToBigInt(tmpRow["FLastTime"]));
            prams.Add("@hDatatype", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FDatatype"]));
            prams.Add("@hPageIndex", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FPageIndex"]));
            DataSet ds = DBHelper.GetDataSet(sSql, prams.Get_List(), strConn);

            // ds.Tables[0] is the data page; DataTable2ArrayListNotNull turns it into hashtable
            // rows before ConvertUserPsd applies the type-3 password rule.
            ArrayList result = ConvertUserPsd(DBHelper.DataTable2ArrayListNotNull(ds.Tables[0]),
                CommonFun.ConvertToInt(tmpRow["FDatatype"]));
            // ds.Tables[1] is the paging summary. If the procedure returns only one result set,
            // this index throws.
            ArrayList fCounts = DBHelper.DataTable2ArrayListNotNull(ds.Tables[1]);

            // Defaults come first: the row count of the summary table, the page size and index the
            // client sent, one page, and a last time of 0. A summary row then overrides only the
            // columns it actually has.
            count.frowcount = fCounts.Count;
            count.fpagesize = CommonFun.ConvertToInt(tmpRow["FPageSize"]);
            count.fpagecount = 1;
            count.fpageindex = CommonFun.ConvertToInt(tmpRow["FPageIndex"]);
            count.flasttime = 0;
            if (fCounts.Count > 0)
            {
                Hashtable row = fCounts[0] as Hashtable;
                // Contains guards each column separately. Example: a summary row with FRowCount
                // 1234 and FPageCount 7 but no FLastTime gives frowcount 1234, fpagecount 7 and
                // flasttime 0.
                if (row.Contains("FRowCount")) count.frowcount = CommonFun.ConvertToInt(row["FRowCount"]);
                if (row.Contains("FPageCount")) count.fpagecount = CommonFun.ConvertToInt(row["FPageCount"]);
                if (row.Contains("FLastTime")) count.flasttime = CommonFun.ConvertToBigInt(row["FLastTime"]);
            }
            return result;

        }

        /// <summary>
        /// Zeroes every field of the bill result model that CheckPosBill fills. This means a lookup
        /// that finds no bill, or a bill without a member, never leaves values from an earlier use
        /// of the same model.
        /// </summary>
        public void SetCloudPosDataModel(ref WelleNex.Model.CloudPosDataModel mResult)
        {
            mResult.FBillID = 0;
            mResult.FCBillID = 0;
            mResult.FMessage = "";
            mResult.FMemberID = 0;
            mResult.FMemberAmt = 0;
            mResult.FMemberPoint = 0;
            mResult.FClassID = 0;
        }

        /// <summary>
        /// Looks up a POS bill by its client bill key through pr_cp_CheckPosBill and returns true
        /// when one exists, filling bill, class and member fields. SetPosBillData calls it before
        /// inserting, so a resent bill becomes a no-op that returns the stored IDs. It calls it
        /// again after commit to read back the IDs it just wrote.
        /// </summary>
        public bool CheckPosBill(string sThreadID, ref WelleNex.Model.CloudPosDataModel mResult, int mCorpID)
        {
            // Reset first, so that on a false return the model holds zeros and an empty message.
            SetCloudPosDataModel(ref mResult);
            string connstr = SystemInfo.GetClusterConn(mCorpID);
            string sSql1 = "Exec pr_cp_CheckPosBill @FBillKey";
            SqlParameterList prams = new SqlParameterList();
            prams.Add("@FBillKey", SqlDbType.VarChar, sThreadID);
            ArrayList dtBill = DBHelper.Select(sSql1, prams.Get_List(), connstr);
            if (dtBill.Count > 0)
            {
                Hashtable row = dtBill[0] as Hashtable;
                mResult.FBillID = CommonFun.ConvertToBigInt(row["FBillID"]);
                mResult.FCBillID = CommonFun.ConvertToBigInt(row["FCBillID"]);
                mResult.FMessage = "";
                mResult.FClassID = CommonFun.ConvertToBigInt(row["FClassID"]);
                long mMemberID = CommonFun.ConvertToBigInt(row["FMemberID"]);
                // Member balance is only looked up for a positive member ID; 0 or a negative value
                // leaves the member fields at zero.
                if (mMemberID > 0)
                {
                    sSql1 = string.Format("exec pr_cp_POS_vipinfo {0}", mMemberID);
                    DataTable dtMemberInfo = DBHelper.GetDataTable(sSql1, connstr);
                    // FMemberID is set only when pr_cp_POS_vipinfo returns a row. A bill whose
                    // member has no info row therefore reports member ID 0, even though the bill
                    // itself references one.
                    if (dtMemberInfo.Rows.Count > 0)
                    {
                        mResult.FMemberID = mMemberID;
                        mResult.FMemberAmt = CommonFun.ConvertToDecimal(dtMemberInfo.Rows[0]["FAmount"]);
                        mResult.FMemberPoint = CommonFun.ConvertToDecimal(dtMemberInfo.Rows[0]["FPoint"]);
                    }
                }
                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Decides whether a SetBillData upload with this client timestamp and user is already
        /// finished. Only master rows with FTransferFlag = 1 count, so a row that SetBillData
        /// inserts with flag 0 counts here only once its flag reads 1. On a match it copies
        /// KInterID and FBillNo into the ref model; on no match the model is left as it was.
        /// </summary>
        public bool CheckBillSave(long sThreadID, int mCorpID, long mUserID, ref WelleNex.Model.BillOrderModel mBillOrder)
        {
            string sSql1 = "Select FTimestamp,FBillNo,KInterID From t_BillData_Master where FTimestamp = {0} and FUserID = {1} and FTransferFlag = 1";
            // Both values are numbers formatted into the text, so the WHERE clause compares them
            // as numeric literals.
            sSql1 = string.Format(sSql1, sThreadID, mUserID);
            string connstr = SystemInfo.GetClusterConn(mCorpID);
            ArrayList dtBill = DBHelper.Select(sSql1, connstr);
            if (dtBill.Count > 0)
            {
                Hashtable row = dtBill[0] as Hashtable;
                mBillOrder.KInterID = CommonFun.ConvertToBigInt(row["KInterID"]);
                mBillOrder.FBillNo = CommonFun.ConvertToString(row["FBillNo"]);

                return true;
            }
            else { return false; }
        }

        /// <summary>
        /// Reads corp, stock, user and class from the payload and hands them to GetPosClassBill. It
        /// returns that method's KInterID (0 when no class row comes back) and the filled class
        /// model.
        /// </summary>
        public long GetPosClass(WelleNex.Model.PrPosDataRequest request, ref WelleNex.Model.PosClassModel mPosClass)
        {
            string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
            ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
            Hashtable tmpRow = mList[0] as Hashtable;

            int mCorpID = CommonFun.ConvertToInt(tmpRow["FCorpID"]);
            long mStockID = CommonFun.ConvertToBigInt(tmpRow["FStockID"]);
            long mUserID = CommonFun.ConvertToBigInt(tmpRow["FUserID"]);
            long mClassID = CommonFun.ConvertToBigInt(tmpRow["FClassID"]);
            return GetPosClassBill(mCorpID, mStockID, mUserID, mClassID, ref mPosClass);
        }

        /// <summary>
        /// Returns the rows of pr_cp_GetMainWebUrl packed as JSON, then PosEncrypt, then UTF-8
        /// bytes, then Base64; the client has to undo these steps in reverse order. The plain
        /// password from the payload is encrypted before it goes to the procedure, as in UserLogin.
        /// The encoded string is returned even when no row matched, so the ref flag is the only
        /// sign of success.
        /// </summary>
        public string GetMainWebUrl(WelleNex.Model.PrPosDataRequest request, ref bool mResult) {
            string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
            ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
            Hashtable tmpRow = mList[0] as Hashtable;

            int mCorpID = CommonFun.ConvertToInt(tmpRow["FCorpID"]);
            long mUserID = CommonFun.ConvertToBigInt(tmpRow["FUserID"]);
            string sPassword = Common.PosEncrypt(CommonFun.ConvertToString(tmpRow["FPassword"]));
            string connstr = SystemInfo.GetClusterConn(mCorpID);
            string sSql = "Exec pr_cp_GetMainWebUrl @mUserID,@mCorpID,@mPassword";
            SqlParameterList prams = new SqlParameterList();
            prams.Add("@mUserID", SqlDbType.BigInt, mUserID);
            prams.Add("@mCorpID", SqlDbType.Int, mCorpID);
            prams.Add("@mPassword", SqlDbType.VarChar, sPassword);
            DataTable dt = DBHelper.GetDataTable(sSql, prams.Get_List(), connstr);
            // mResult is only ever set to true here and never reset to false, so the caller must
            // set it to false before the call.
            if (dt.Rows.Count > 0)
                mResult = true;
            ArrayList rows = DBHelper.DataTable2ArrayList(dt);
            // Zero rows still produce a valid, encoded empty JSON array, which goes through the
            // same encryption and Base64 steps.
            string jsonString = PluSoft.Utils.JSON.Encode(rows);
            jsonString = Common.PosEncrypt(jsonString);

            byte[] tmpByte = System.Text.Encoding.UTF8.GetBytes(jsonString);
            jsonString = System.Convert.ToBase64String(tmpByte);

            return jsonString;
        }

        /// <summary>
        /// Finds the class (shift) bill for a corp, stock and user through pr_cp_GetPosClass and
        /// returns its KInterID, or 0 when there is no row. SetPosBillData, SetMemberDeposit_Api
        /// and SetMemberRefund_Api call it with class 0 when the client sent none, and use the
        /// returned KInterID as the class ID they store or send.
        /// </summary>
        public long GetPosClassBill(int mCorpID, long mStockID, long mUserID, long mClassID, ref WelleNex.Model.PosClassModel mResult)
        {
            // Reset before the query, so a miss leaves KInterID 0 and FBillNo empty rather than
            // whatever the caller's model held.
            mResult.KInterID = 0;
            mResult.FBillNo = "";
            string connstr = SystemInfo.GetClusterConn(mCorpID);
            string sSql = string.Format("Exec pr_cp_GetPosClass {0},{1},{2},{3}", mCorpID, mStockID, mUserID, mClassID);
            DataTable dtClass = DBHelper.GetDataTable(sSql, connstr);
            if (dtClass.Rows.Count > 0)
            {
                mResult.KInterID = CommonFun.ConvertToBigInt(dtClass.Rows[0]["KInterID"]);
                mResult.FBillNo = CommonFun.ConvertToString(dtClass.Rows[0]["FBillNo"]);
                return CommonFun.ConvertToBigInt(dtClass.Rows[0]["KInterID"]);
            }
            else { return 0; }
        }

        /// <summary>
        /// Instance form of the bill-order-number request. It reads corp and user from the payload,
        /// calls pr_cp_GetBillOrderNo with bill type 5, and returns the FEntryID of the first row,
        /// also stored as KInterID. Unlike the static overload it has no try block, so database
        /// errors reach the caller.
        /// </summary>
        public long GetBillOrderNo(WelleNex.Model.PrPosDataRequest request, ref WelleNex.Model.BillOrderModel mBillOrder)
        {
            string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
            ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
            Hashtable tmpRow = mList[0] as Hashtable;

            int mCorpID = CommonFun.ConvertToInt(tmpRow["FCorpID"]);
            long mUserID = CommonFun.ConvertToBigInt(tmpRow["FUserID"]);
            string connstr = SystemInfo.GetClusterConn(mCorpID);
            mBillOrder.KInterID = 0;
            mBillOrder.FBillNo = "";
            // The leading 5 is the same bill type the static overload passes as @mBillType.
            string sSql = string.Format("Exec pr_cp_GetBillOrderNo 5,{0},{1}", mCorpID, mUserID);
            DataTable dtClass = DBHelper.GetDataTable(sSql, connstr);
            if (dtClass.Rows.Count > 0)
            {
                // The procedure's FEntryID column is stored in the KInterID field of the order
                // model; FBillNo comes from its own column.
                mBillOrder.KInterID = CommonFun.ConvertToBigInt(dtClass.Rows[0]["FEntryID"]);
                mBillOrder.FBillNo = CommonFun.ConvertToString(dtClass.Rows[0]["FBillNo"]);
                return CommonFun.ConvertToBigInt(dtClass.Rows[0]["FEntryID"]);
            }
            else { return 0; }
        }

        #region 下载Pos机数据

        /// <summary>
        /// Saves one uploaded POS sale. The payload's first object carries three JSON strings:
        /// PosMaster, PosDetail and PosPay. The bill key is normalized, and a bill already stored
        /// under that key returns true with its stored IDs. Otherwise any member stored-value part
        /// is charged, a master key is reserved, and master, detail and pay rows are inserted in
        /// one transaction. After commit, A_UpPosDataOne runs and CheckPosBill re-reads the bill
        /// into mResult. A false return carries its reason in mResult.FMessage.
        /// </summary>
        public bool SetPosBillData(WelleNex.Model.PrPosDataRequest request, ref WelleNex.Model.CloudPosDataModel mResult)
        {
            string sMessage = "没有可保存的数据！";
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                // The raw decoded payload is logged before parsing, so it is recorded even when
                // the JSON that follows fails to decode.
                SaveServiceLog(dataInfo, "SetPosBillData", 0, 88);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                string sSql = "";
                // An empty array returns false with the no-data message and touches nothing else.
                if (mList.Count == 0)
                {
                    mResult.FMessage = "没有可保存的数据！";
                    return false;
                }
                Hashtable tmpRow = mList[0] as Hashtable;
                // Each of the three parts is a JSON string nested inside the outer object, so it
                // goes through GetValidJson and JSON.Decode on its own.
                ArrayList row_list_master = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(CommonFun.ConvertToString(tmpRow["PosMaster"])));
                ArrayList row_list_detail = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(CommonFun.ConvertToString(tmpRow["PosDetail"])));
                ArrayList row_list_pay = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(CommonFun.ConvertToString(tmpRow["PosPay"])));

                // Only the first master object is used; any further master objects are ignored.
                Hashtable row_master = row_list_master[0] as Hashtable;
                string sBillNo = CommonFun.ConvertToString(row_master["FBillNo"]);
                int mCorpID = CommonFun.ConvertToInt(row_master["FCorpID"]);
                long mStockID = CommonFun.ConvertToBigInt(row_master["FStockID"]);
                long mUserID = CommonFun.ConvertToBigInt(row_master["FUserID"]);
                // Keys shorter than 21 characters get an underscore and the bill number appended.
                // Example: key "K123" with bill number "P001" becomes "K123_P001", while a key of
                // 21 or more characters is used as it is.
                if (CommonFun.ConvertToString(row_master["FBillKey"]).Length < 21)
                {
                    // The new key is written back into row_master, so the @FBillKey parameter
                    // filled by SetArgs for the master insert carries the same key that
                    // CheckPosBill searches for.
                    row_master["FBillKey"] = CommonFun.ConvertToString(row_master["FBillKey"]) + "_" + sBillNo;
                }
                string strConn = SystemInfo.GetClusterConn(mCorpID);
                string sThreadID = CommonFun.ConvertToString(row_master["FBillKey"]);

                // A bill already saved under this key returns true at once, with no member charge
                // and no insert, so a resent sale is not charged or written twice.
                if (CheckPosBill(sThreadID, ref mResult, mCorpID)) return true;
                string strResult2 = "会员储值扣款失败！";
                // The member stored-value charge goes through the remote service before the local
                // transaction opens. A rollback further down does not reverse it.
                if (!SetMemberConsume(row_master, row_list_pay, ref strResult2))
                {
                    mResult.FMessage = strResult2;
                    return false;
                }

                WelleNex.Model.PosClassModel PosClass = new WelleNex.Model.PosClassModel();
                // The master key is taken before the transaction starts. The same value becomes
                // KInterID of the master row and MInterID of every detail and pay row.
                long mKInterID = GetMaxAutoID("t_CloudPos_Master", "KInterID", strConn);
                //写入POS的账单数据
                SqlConnection conn = new SqlConnection(strConn);
                // One connection and one transaction are shared by all the inserts below, so a
                // failure in any of them rolls back the whole bill.
                conn.Open();
                SqlTransaction trans = conn.BeginTransaction();
                try
                {
                    long mClassID = CommonFun.ConvertToBigInt(row_master["FClassID"]);
                    // A master row with class 0 is stored under the user's current class from
                    // GetPosClassBill, which can itself be 0 when no class row exists.
                    if (mClassID == 0) mClassID = GetPosClassBill(mCorpID, mStockID, mUserID, 0, ref PosClass);
                    // {0} and {1} are formatted in as the reserved key and the class. Every @ name
                    // is filled from row_master by SetArgs: @KInterID fills FSubs_InterID from the
                    // client's own KInterID field, and @FEmItemID fills FEmpID. The check, batch
                    // and transfer flags start at 0, and the timestamp comes from
                    // dbo.fn_GetTimestamp(GETDATE()).
                    sSql = "Insert into t_CloudPos_Master(FBillKey,KInterID, FBillNo, FDate, FClassID, FUserID, FCorpID, FStockID,  \r\n" +
                        "                        FMemberID, FQty, FAmount, FRealAmount, FCostAmount,FSubs_InterID,FPoint,FCheckFlag,FEmpID,FBatchID,FTransferFlag,FTimeStamp)\r\n" +
                        "\t                    values(@FBillKey,{0}, @FBillNo, @FDate, {1}, @FUserID, @FCorpID, @FStockID, \r\n" +
                        "                        @FMemberID, @FQty, @FAmount, @FRealAmount, @FCostAmount,@KInterID,@FPoint,0,@FEmItemID,0,0,dbo.fn_GetTimestamp(GETDATE()))";
                    sSql = string.Format(sSql, mKInterID, mClassID);
                    SqlCommand cmd = new SqlCommand(sSql, conn);
                    cmd.Connection = conn;
                    cmd.Transaction = trans;
                    cmd.Parameters.Clear();
                    // SetArgs receives the SQL text and the row and fills the command's parameters
                    // from it. A key missing from the row shows up as a SqlException on execute,
                    // which the catch below turns into a rollback.
                    if (cmd != null) DBHelper.SetArgs(sSql, row_master, cmd);
                    cmd.ExecuteNonQuery();

                    // @FGoodsID fills both the goods and sub-item columns. Cost price is fixed at
                    // 0 and the conversion factor at 1, whatever the client sent.
                    sSql = "Insert into t_CloudPos_Detail(MInterID, FGoodsID,mFSubItemID, mFQty, mFPrice, mFActualPrice, mFAmount, mFActualAmount, mFCostPrice, mFDataType,mFConvert,mFEmpID,mFBatchID,mFTransferFlag)values({0}, @FGoodsID,@FGoodsID, @FQty, @FPrice,@FActualPrice, @FAmount, @FActualAmount, 0, @FDataType,1,@FEmItemID,0,0)";
                    sSql = string.Format(sSql, mKInterID);
                    // Each detail row gets a new command on the same connection and transaction. A
                    // null entry skips SetArgs, so its execute runs without parameters and fails
                    // into the rollback.
                    foreach (Hashtable row in row_list_detail)
                    {
                        cmd = new SqlCommand(sSql, conn);
                        cmd.Connection = conn;
                        cmd.Transaction = trans;
                        cmd.Parameters.Clear();
                        if (row != null) DBHelper.SetArgs(sSql, row, cmd);
                        cmd.ExecuteNonQuery();
                    }
                    // Pay rows follow the same pattern, linked to the master by the reserved key.
                    sSql = "Insert into t_CloudPos_Pay(MInterID, FPayID, mFAmount, mFPayAmount,mFBatchID,mFTransferFlag)values({0}, @FPayID, @FAmount, @FPayAmount,0,0)";
                    sSql = string.Format(sSql, mKInterID);
                    foreach (Hashtable row in row_list_pay)
                    {
                        cmd = new SqlCommand(sSql, conn);
                        cmd.Connection = conn;
                        cmd.Transaction = trans;
                        cmd.Parameters.Clear();
                        if (row != null) DBHelper.SetArgs(sSql, row, cmd);
                        cmd.ExecuteNonQuery();
                    }

                    // Commit comes before A_UpPosDataOne and the re-check, so neither of them can
                    // undo the saved bill.
                    trans.Commit();
                    // The return value is not used, and A_UpPosDataOne catches its own exceptions,
                    // so the transfer step cannot change the outcome reported to the client.
                    A_UpPosDataOne(mKInterID, mClassID, mUserID, mCorpID);
                    // Reads the saved bill back by key so mResult carries the stored bill, class
                    // and member IDs; false means the key was not found after commit.
                    if (CheckPosBill(sThreadID, ref mResult, mCorpID)) return true;
                    return false;
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    // On any SQL error inside the transaction, everything is rolled back and the
                    // database message is returned with double and single quotes removed. Example:
                    // a message reading Cannot insert 'x' comes back as Cannot insert x.
                    trans.Rollback();
                    sMessage = "错误：" + ex.Message.Replace("\"", "").Replace("'", "");
                    mResult.FMessage = sMessage;
                    return false;
                }
                finally
                {
                    // The finally block also runs for the returns inside the try block, so the
                    // connection is closed on success, on a duplicate and on rollback.
                    conn.Close();
                    conn = null;
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                sMessage = "错误：" + ex.Message.Replace("\"", "").Replace("'", "");
                mResult.FMessage = sMessage;
                return false;
            }
        }

        /// <summary>
        /// Charges a member's stored value for a sale. It returns true at once when the bill has no
        /// member or no stored-value payment. Otherwise it sums the FAmount of the pay rows whose
        /// FPayID is 2 and sends that total to SetMemberDeposit_Api with FDataType -1. Example: pay
        /// rows (1, 30), (2, 20) and (2, 5) give a charge of 25. The service's message is passed
        /// back through sMessage in every case.
        /// </summary>
        public bool SetMemberConsume(Hashtable row_master, ArrayList rows_pay, ref string sMessage)
        {
            long mMemberID = CommonFun.ConvertToBigInt(row_master["FMemberID"]);
            if (mMemberID == 0) return true;
            //检查是否是会员储值支付
            decimal mAmount = 0;
            foreach (Hashtable row in rows_pay)
            {
                if (CommonFun.ConvertToInt(row["FPayID"]) == 2) mAmount += CommonFun.ConvertToDecimal(row["FAmount"]);
            }
            // Only an exact zero total skips the charge; a negative sum is still sent.
            if (mAmount == 0) return true;
            //保存会员储值消费
            Hashtable row_member_pay = new Hashtable();
            // The deposit row carries no FClassID and no FPayOrderNo key. SetMemberDeposit_Api
            // then looks up the class through GetPosClassBill and sends an empty pay order number.
            row_member_pay["FCorpID"] = CommonFun.ConvertToBigInt(row_master["FCorpID"]);
            row_member_pay["FStockID"] = CommonFun.ConvertToBigInt(row_master["FStockID"]);
            row_member_pay["FUserID"] = CommonFun.ConvertToBigInt(row_master["FUserID"]);
            row_member_pay["FMemberID"] = CommonFun.ConvertToBigInt(row_master["FMemberID"]);
            // FPayID, time, goods, quantity, gift, employee and object fields are all 0; the
            // amount and FDataType -1 are the only values that describe the charge.
            row_member_pay["FPayID"] = 0;
            row_member_pay["FTimeID"] = 0;
            row_member_pay["FGoodID"] = 0;
            row_member_pay["FAmount"] = mAmount;
            row_member_pay["FGiveAmt"] = 0;
            row_member_pay["FQty"] = 0;
            row_member_pay["FGiveQty"] = 0;
            row_member_pay["FDataType"] = -1; //会员消费
            row_member_pay["FEmplID"] = 0;
            row_member_pay["FObjectID"] = 0;
            WelleNex.Model.MemberResultModel mPosClass = new WelleNex.Model.MemberResultModel();
            bool bResult = SetMemberDeposit_Api(row_member_pay, ref mPosClass);
            sMessage = mPosClass.FMessage;
            return bResult;
        }

        /// <summary>
        /// Fetches the transfer data for one saved POS bill. It builds a sign for the user, runs
        /// pr_ic_GetPosTransfer with that sign, the host index and the bill key, and copies its
        /// three result sets into a new DataSet named Table1 to Table3. Any exception, including
        /// fewer than three result sets, is logged with code 88 and returns -1.
        /// </summary>
        private int A_UpPosDataOne(long hInterID, long hClassID, long hUserID, int mCorpID)
        {
            try
            {
                int nIndex = 0;
                string connstr = SystemInfo.GetClusterConn(mCorpID);
                // GetSystemSign also writes the host ID into nIndex, and that value goes to the
                // procedure next to the sign.
                string sSystemSign = GetSystemSign(hUserID, mCorpID, ref nIndex);
                string sSql = string.Format("Exec pr_ic_GetPosTransfer '{0}',{1},{2}", sSystemSign, nIndex, hInterID);
                DataSet dsResult = DBHelper.GetDs(sSql, connstr);

                DataTable dbMaster = dsResult.Tables[0];
                DataTable dbDetail = dsResult.Tables[1];
                DataTable dbPay = dsResult.Tables[2];

                DataSet ds = new DataSet();
                // Copy is needed because a DataTable can belong to only one DataSet, and the
                // originals still belong to dsResult.
                DataTable dtMaster = dbMaster.Copy();
                dtMaster.TableName = "Table1";
                DataTable dtDetail = dbDetail.Copy();
                dtDetail.TableName = "Table2";
                DataTable dtPay = dbPay.Copy();
                dtPay.TableName = "Table3";
                ds.Tables.Add(dtMaster);
                ds.Tables.Add(dtDetail);
                ds.Tables.Add(dtPay);
                if (ds.Tables[0].Rows.Count == 0) return 0;

                return 0;
            }
            catch (Exception ex)
            {
                SaveServiceLog(ex.Message, "A_UpPosDataOne", 0, 88);
                return -1;
            }
        }

        /// <summary>
        /// Calls pr_cp_SetPosClass with the class and user from the payload and returns the
        /// KInterID of the first row, or 0 with an empty FBillNo when no row comes back.
        /// </summary>
        public long SetPosClass(WelleNex.Model.PrPosDataRequest request, ref WelleNex.Model.PosClassModel mPosClass)
        {
            string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
            ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
            Hashtable tmpRow = mList[0] as Hashtable;

            long mClassID = CommonFun.ConvertToBigInt(tmpRow["FClassID"]);
            long mUserID = CommonFun.ConvertToBigInt(tmpRow["FUserID"]);

            int mCorpID = CommonFun.ConvertToInt(tmpRow["FCorpID"]);

            string connstr = SystemInfo.GetClusterConn(mCorpID);
            mPosClass.KInterID = 0;
            mPosClass.FBillNo = "";
            string sSql = string.Format("Exec pr_cp_SetPosClass {0},{1}", mClassID, mUserID);
            DataTable dtClass = DBHelper.GetDataTable(sSql, connstr);
            if (dtClass.Rows.Count > 0)
            {
                mPosClass.KInterID = CommonFun.ConvertToBigInt(dtClass.Rows[0]["KInterID"]);
                mPosClass.FBillNo = CommonFun.ConvertToString(dtClass.Rows[0]["FBillNo"]);
                return CommonFun.ConvertToBigInt(dtClass.Rows[0]["KInterID"]);
            }
            else { return 0; }
        }

        /// <summary>
        /// Ends a stock check for a corp, stock and user. A new batch ID is reserved through
        /// GetMaxAutoID on y_Stc_Class before pr_cp_SetStockCheckEnd is called. The returned
        /// KInterID fills both fields of the model, with FBillNo as its text form. Example:
        /// KInterID 1057 gives FBillNo "1057".
        /// </summary>
        public long SetStockCheckEnd(WelleNex.Model.PrPosDataRequest request, ref WelleNex.Model.PosClassModel mPosClass)
        {
            string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
            ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
            Hashtable tmpRow = mList[0] as Hashtable;

            int mCorpID = CommonFun.ConvertToInt(tmpRow["FCorpID"]);
            long mStockID = CommonFun.ConvertToBigInt(tmpRow["FStockID"]);
            long mUserID = CommonFun.ConvertToBigInt(tmpRow["FUserID"]);
            int nDataType = CommonFun.ConvertToInt(tmpRow["FDataType"]);
            string connstr = SystemInfo.GetClusterConn(mCorpID);
            int mBatchID = GetMaxAutoID("y_Stc_Class", "FBatchID", connstr);
            mPosClass.KInterID = 0;
            mPosClass.FBillNo = "";
            string sSql = string.Format("Exec pr_cp_SetStockCheckEnd {0},{1},{2},{3},{4}", mCorpID, mStockID, mUserID, nDataType, mBatchID);
            DataTable dtClass = DBHelper.GetDataTable(sSql, connstr);
            if (dtClass.Rows.Count > 0)
            {
                mPosClass.KInterID = CommonFun.ConvertToBigInt(dtClass.Rows[0]["KInterID"]);
                mPosClass.FBillNo = CommonFun.ConvertToBigInt(dtClass.Rows[0]["KInterID"]).ToString();
                return CommonFun.ConvertToBigInt(dtClass.Rows[0]["KInterID"]);
            }
            else { return 0; }
        }

        /// <summary>
        /// 获取单据NO
        /// </summary>
        public static long GetBillOrderNo(long mUserID, int mCorpID)
        {
            // Static form used by SetMemberDeposit_Api to get the FBillID it sends. Any exception
            // returns 0, the same value as an empty result, so callers cannot tell a failure from
            // no number.
            try
            {
                // The type, corp and user go as SQL parameters, with type 5 matching the instance
                // overload.
                string sSql = "exec pr_cp_GetBillOrderNo @mBillType,@mCorpID,@mUserID";
                SqlParameterList prams = new SqlParameterList();
                prams.Add("@mBillType", SqlDbType.Int, 4, 5);
                prams.Add("@mCorpID", SqlDbType.Int, 4, mCorpID);
                prams.Add("@mUserID", SqlDbType.Int, 4, mUserID);

                string connstr = SystemInfo.GetClusterConn(mCorpID);
                DataTable dtOrder = DBHelper.GetDataTable(sSql, prams.Get_List(), connstr);
                if (dtOrder.Rows.Count > 0) return CommonFun.ConvertToBigInt(dtOrder.Rows[0]["FEntryID"]);
                return 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Decodes the payload and passes its first object to SetMemberDeposit_Api. That method
        /// catches its own errors, so this catch mostly covers decoding failures, which are logged
        /// with code 98 and return false with FMessage untouched.
        /// </summary>
        public bool SetMemberDeposit(WelleNex.Model.PrPosDataRequest request, ref WelleNex.Model.MemberResultModel mPosClass)
        {
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                Hashtable tmpRow = mList[0] as Hashtable;
                return SetMemberDeposit_Api(tmpRow, ref mPosClass);
            }
            catch (Exception ex)
            {
                SaveServiceLog(ex.Message, "SetMemberDeposit", 0, 98);
                return false;
            }
        }

        /// <summary>
        /// Same wrapper for refunds. It hands the first payload object to SetMemberRefund_Api, and
        /// decoding errors are logged with code 98 and return false.
        /// </summary>
        public bool SetMemberRefund(WelleNex.Model.PrPosDataRequest request, ref WelleNex.Model.MemberResultModel mPosClass)
        {
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                Hashtable tmpRow = mList[0] as Hashtable;
                return SetMemberRefund_Api(tmpRow, ref mPosClass);
            }
            catch (Exception ex)
            {
                SaveServiceLog(ex.Message, "SetMemberDeposit", 0, 98);
                return false;
            }
        }

        /// <summary>
        /// Creates or reads a member for the POS client. pr_cp_CheckMemberInfo looks for the card
        /// number within the class and corp. When no match exists, a member row built from the
        /// payload is sent to the remote SetPosMemberDataEx. When a match exists, the stored member
        /// is read locally. On success the built row is returned with the server's FItemID and
        /// bResult true. Otherwise the raw result is returned and msg may hold the reason; any
        /// exception returns null.
        /// </summary>
        public ArrayList SetMemberInfo(WelleNex.Model.PrPosDataRequest request, ref bool bResult, ref string msg)
        {
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                Hashtable tmpRow = mList[0] as Hashtable;

                string sSql = "Exec pr_cp_CheckMemberInfo {0},{1},@FNumber";
                sSql = string.Format(sSql, CommonFun.ConvertToInt(tmpRow["FClassID"]), CommonFun.ConvertToInt(tmpRow["FCorpID"]));
                string connstr = SystemInfo.GetClusterConn(CommonFun.ConvertToInt(tmpRow["FCorpID"]));
                // The card number is a SQL parameter; class and corp are formatted into the EXEC
                // text as integers.
                DataTable dt = DBHelper.GetDataTable(sSql, new SqlParameter[] { new SqlParameter("@FNumber", CommonFun.ConvertToString(tmpRow["FNumber"])) }, connstr);
                if (dt.Rows.Count > 0)
                {
                    // A found member's ID is written into the request row, so the row built below
                    // carries it.
                    tmpRow["FItemID"] = CommonFun.ConvertToBigInt(dt.Rows[0]["FItemID"]);
                }


                // With member ID 0 and a fixed number, this call supplies the column layout for
                // dt1; the new row is appended to whatever rows the call returns.
                sSql = string.Format("Exec pr_cp_GetMemberInfo {0},{1},'NothingInHere20210220001'", CommonFun.ConvertToInt(tmpRow["FCorpID"]),0);
                DataTable dt1 = DBHelper.GetDataTable(sSql, connstr);

                // NewRow takes dt1's columns, so each assignment below needs that column in the
                // procedure's output. A missing column throws ArgumentException, which the outer
                // catch turns into a null return.
                DataRow rows = dt1.NewRow();
                rows["FCorpID"] = CommonFun.ConvertToInt(tmpRow["FCorpID"]);
                rows["FItemID"] = CommonFun.ConvertToBigInt(tmpRow["FItemID"]);
                rows["FClassID"] = CommonFun.ConvertToInt(tmpRow["FClassID"]);
                rows["FNumber"] = CommonFun.ConvertToString(tmpRow["FNumber"]);
                rows["FName"] = CommonFun.ConvertToString(tmpRow["FName"]);
                rows["FDiscount"] = CommonFun.ConvertToDecimal(tmpRow["FDiscount"]);
                rows["FEndTime"] = CommonFun.ConvertToDateTime(tmpRow["FEndTime"]);
                rows["FBirthday"] = CommonFun.ConvertToDateTime(tmpRow["FBirthday"]);
                rows["FPhone"] = CommonFun.ConvertToString(tmpRow["FPhone"]);
                rows["FEmail"] = CommonFun.ConvertToString(tmpRow["FEmail"]);
                rows["FAddress"] = CommonFun.ConvertToString(tmpRow["FAddress"]);
                rows["FRemark"] = CommonFun.ConvertToString(tmpRow["FRemark"]);
                // New members start with zero points, amount and quantity, an empty password, no
                // parent ID, and a start time of now; only the listed payload fields come from the
                // client.
                rows["FPoint"] = 0;
                rows["FPointFlag"] = 1;
                rows["FAmount"] = 0;
                rows["FAmountFlag"] = 1;
                rows["FQty"] = 0;
                rows["FDeleted"] = 1;
                rows["FPassword"] = "";
                rows["FStartTime"] = DateTime.Now;
                rows["FParentID"] = 0;
                rows["FSex"] = CommonFun.ConvertToDecimal(tmpRow["FSex"]);
                rows["FParentNumber"] = CommonFun.ConvertToString(tmpRow["FParentNumber"]);
                dt1.Rows.Add(rows);

                DataSet ds = new DataSet();
                // ds gets a copy, so the FItemID written into rows later changes dt1 only and not
                // the DataSet that was zipped.
                DataTable dtGoods = dt1.Copy();
                ds.Tables.Add(dtGoods);

                DataTable dtResult = new DataTable();
                // Only a card number with no existing member is sent to the remote service; an
                // existing member is just read back.
                if (dt.Rows.Count==0)
                {
                    POSWebServiceVip.POSWebServiceVip objPOS = new POSWebServiceVip.POSWebServiceVip();
                    objPOS.Url = System.Configuration.ConfigurationManager.AppSettings["MemberHostUrl"];
                    byte[] zipBuffer = UnZipClass.ConvertDataSetToZipBuffer(ds);
                    int hostIndex = 0;
                    // User and corp are converted to int for the sign, even though GetSystemSign
                    // takes the user as a long.
                    string sSign = GetSystemSign(CommonFun.ConvertToInt(tmpRow["FUserID"]), CommonFun.ConvertToInt(tmpRow["FCorpID"]), ref hostIndex);
                    byte[] zip1 = objPOS.SetPosMemberDataEx(zipBuffer, sSign);
                    // A null reply returns null, leaving bResult and msg as the caller set them.
                    if (zip1 == null)
                        return null;
                    DataSet ds1 = UnZipClass.ConvertZipBufferToDataSet(zip1);
                    dtResult = ds1.Tables[0];
                }
                else {
                    sSql = "Exec pr_cp_GetMemberInfo {0},{1},@FNumber";
                    // Reloads the existing member by the FItemID that pr_cp_CheckMemberInfo found,
                    // with the card number passed again as a parameter.
                    sSql = string.Format(sSql, CommonFun.ConvertToInt(tmpRow["FCorpID"]), CommonFun.ConvertToBigInt(dt.Rows[0]["FItemID"]));
                    dtResult = DBHelper.GetDataTable(sSql, new SqlParameter[] { new SqlParameter("@FNumber", CommonFun.ConvertToString(tmpRow["FNumber"])) }, connstr);
                }
                ArrayList result = DBHelper.DataTable2ArrayList(dtResult);
                // Success needs at least one result row with a positive FItemID.
                if (result.Count > 0 && dtResult.Rows.Count > 0)
                {
                    if (CommonFun.ConvertToBigInt(dtResult.Rows[0]["FItemID"]) > 0)
                    {
                        // The returned list is rebuilt from dt1, so the client gets the row it
                        // sent plus the server's FItemID rather than the result table's columns.
                        rows["FItemID"] = CommonFun.ConvertToBigInt(dtResult.Rows[0]["FItemID"]);
                        result = DBHelper.DataTable2ArrayList(dt1);
                        bResult = true;
                    }
                    else {
                        // A non-positive FItemID means failure: FRemark becomes the message and
                        // the raw result list is still returned, with bResult unchanged.
                        msg = CommonFun.ConvertToString(dtResult.Rows[0]["FRemark"]);
                    }
                }

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 获取System安全单据信息
        /// </summary>
        public string GetSystemSign(long mUserID, int mCorpID, ref int mHostID)
        {
            // Builds the token for the POSWebServiceVip calls. pr_cp_GetSystemSign supplies the
            // host, user, corp and stock for this user; those go into a hashtable with a new
            // timestamp, which is JSON-encoded, encrypted with Security.Encrypt and URL-encoded.
            // The host ID is also returned through mHostID. Each call runs the procedure again, so
            // each call's token carries its own timestamp.
            string connstr = SystemInfo.GetClusterConn(mCorpID);
            string sSql = "Exec pr_cp_GetSystemSign {0},'{1}','{2}'";
            // The timestamp and the corp ID go into the text as quoted strings; the user ID goes
            // as a number.
            sSql = string.Format(sSql, mUserID, CommonFun.GetTimeStamp(),mCorpID);
            DataTable dt = DBHelper.GetDataTable(sSql, connstr);
            // An empty result throws IndexOutOfRangeException here. Inside the caller's try block
            // that becomes a failed call.
            DataRow row = dt.Rows[0];

            mHostID = CommonFun.ConvertToInt(row["FHostID"]);
            Hashtable table = new Hashtable();
            table["FHostID"] = mHostID;
            table["FIsMain"] = CommonFun.ConvertToInt(row["FIsMain"]);
            table["FHostNumber"] = CommonFun.ConvertToString(row["FHostNumber"]);
            table["FUserID"] = CommonFun.ConvertToBigInt(row["FUserID"]);
            table["FCorpID"] = CommonFun.ConvertToBigInt(row["FCorpID"]);
            table["FStockID"] = CommonFun.ConvertToBigInt(row["FStockID"]);
            // This is a second GetTimeStamp call, so the stamp inside the token can differ from
            // the one sent to the procedure.
            table["FTimeStamp"] = CommonFun.GetTimeStamp();
            string jsonData = PluSoft.Utils.JSON.Encode(table);

            // The receiver must undo the steps in reverse order: URL-decode, decrypt, then parse
            // the JSON.
            return System.Web.HttpUtility.UrlEncode(Security.Encrypt(jsonData));
        }

        #endregion 下载Pos机数据

        #region API调用

        /// <summary>
        /// Asks the remote member service for a member by card number. A one-row DataSet holds an
        /// app ID, which AlmeBexSecurity builds from "user,corp,psd" (user 12 and corp 3 give
        /// "12,3,psd" before encryption), and the number. It is zipped and sent with a sign, and
        /// the first table of the zipped reply is returned. A null reply or any exception returns
        /// null; bResult becomes true only when rows came back.
        /// </summary>
        public ArrayList GetMemberInfo_Api(WelleNex.Model.PrPosDataRequest request, ref bool bResult)
        {
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                Hashtable tmpRow = mList[0] as Hashtable;
                string connstr = SystemInfo.GetClusterConn(CommonFun.ConvertToInt(tmpRow["FCorpID"]));
                string sSysParameter = CommonFun.ConvertToBigInt(tmpRow["FUserID"]).ToString() + "," + CommonFun.ConvertToInt(tmpRow["FCorpID"]).ToString() + ",psd";
                string SystemAppID = AlmeBexSecurity.Encrypt(sSysParameter);
                // Selecting the two parameters reads no table; it only makes DBHelper return a
                // DataSet with columns FSystemAppID and FNumber for zipping.
                string sSql = "Select @FSystemAppID as FSystemAppID,@FNumber as FNumber";
                SqlParameterList prams = new SqlParameterList();
                prams.Add("@FSystemAppID", SqlDbType.VarChar, SystemAppID);
                prams.Add("@FNumber", SqlDbType.VarChar, CommonFun.ConvertToString(tmpRow["FNumber"]));
                DataSet ds = DBHelper.GetDataSet(sSql, prams.Get_List(), connstr);

                POSWebServiceVip.POSWebServiceVip objPOS = new POSWebServiceVip.POSWebServiceVip();
                objPOS.Url = System.Configuration.ConfigurationManager.AppSettings["MemberHostUrl"];
                byte[] zipBuffer = UnZipClass.ConvertDataSetToZipBuffer(ds);
                int hostNum = 0;
                long mUserID = CommonFun.ConvertToBigInt(tmpRow["FUserID"]);
                // The sign is built inside the call and its host index is discarded.
                byte[] zip = objPOS.GetPosMemberInfo(zipBuffer, GetSystemSign(mUserID, CommonFun.ConvertToInt(tmpRow["FCorpID"]), ref hostNum));
                if (zip == null) return null;

                DataSet ds1 = UnZipClass.ConvertZipBufferToDataSet(zip);
                DataTable dt = ds1.Tables[0];
                ArrayList result = DBHelper.DataTable2ArrayList(dt);
                if (result.Count > 0) bResult = true;
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up shared goods data by barcode. A one-row DataSet holding FCode is built on the
        /// master connection, zipped and sent to sysgoods.POSWebService.ImportSysGood_Code, and the
        /// first table of the reply is returned. No URL or sign is set on this proxy, so it uses
        /// its own default address.
        /// </summary>
        public ArrayList GetSysGoodsInfo(WelleNex.Model.PrPosDataRequest request, ref bool bResult)
        {
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                Hashtable tmpRow = mList[0] as Hashtable;
                string sCode = CommonFun.ConvertToString(tmpRow["FCode"]);
                string sSql = "select @FCode as FCode";
                SqlParameterList prams = new SqlParameterList();
                prams.Add("@FCode", SqlDbType.VarChar, CommonFun.ConvertToString(tmpRow["FCode"]));
                DataSet ds = DBHelper.GetDataSet(sSql, prams.Get_List(), DBHelper.ConnMaster);
                if (ds.Tables[0].Rows.Count == 0) return null;

                sysgoods.POSWebService objPOS = new sysgoods.POSWebService();
                byte[] zipBuffer = UnZipClass.ConvertDataSetToZipBuffer(ds);
                // A null reply returns null with bResult untouched, the same as an exception.
                byte[] zip = objPOS.ImportSysGood_Code(zipBuffer);
                if (zip == null) return null;

                DataSet ds1 = UnZipClass.ConvertZipBufferToDataSet(zip);
                DataTable dt = ds1.Tables[0];
                ArrayList result = DBHelper.DataTable2ArrayList(dt);
                if (result.Count > 0) bResult = true;
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 会员储值 or 次卡充值
        /// </summary>
        public bool SetMemberDeposit_Api(Hashtable row, ref WelleNex.Model.MemberResultModel mPosClass)
        {
            // Sends a member recharge, card top-up or charge in two remote steps:
            // SetPosRechargeOrder registers the order, then SetMemberRechargeEx applies it. Both
            // use the same zipped one-row request and the same sign. An empty reply at either step
            // falls back to polling GetMemberDpOrderState. The first step fails on a state below 0
            // and the second on a state below 1. On success the model gets the member's new
            // balances; every failure leaves zeros and a message.
            mPosClass.FMemberID= 0;
            mPosClass.FAmount= 0;
            mPosClass.FPoint= 0;
            mPosClass.FQty= 0;
            mPosClass.FStockQty= 0;
            mPosClass.FMessage = "";
            int mCorpID = CommonFun.ConvertToInt(row["FCorpID"]);
            long mStockID = CommonFun.ConvertToBigInt(row["FStockID"]);
            long mUserID = CommonFun.ConvertToBigInt(row["FUserID"]);
            string sRemark = "安卓前台会员充值"; // 用此备注区分充值还是钱包支付,如果做更改需要和前端确认接口

            string connstr = SystemInfo.GetClusterConn(mCorpID);
            // Only -3 and 3 change the remark; -1 and 0 keep the default recharge remark set
            // above.
            switch (CommonFun.ConvertToInt(row["FDataType"]))//FDataType-1---会员消费   0--储值   3--售卡
            {
                case -3:
                    sRemark = "安卓前台会员次卡消费";
                    break;
                case 3:
                    sRemark = "安卓前台会员次卡充值";
                    break;
            }

            try
            {
                // A failure to get an order number yields 0, and the request is still sent with
                // that bill ID.
                long FBillID = GetBillOrderNo(mUserID, mCorpID);
                WelleNex.Model.PosClassModel PosClass = new WelleNex.Model.PosClassModel();
                long mClassID = CommonFun.ConvertToBigInt(row["FClassID"]);
                // A row without a class is recharged under the user's current class from
                // GetPosClassBill.
                if (mClassID == 0) mClassID = GetPosClassBill(mCorpID, mStockID, mUserID, 0, ref PosClass);
                POSWebServiceVip.POSWebServiceVip objPOS = new POSWebServiceVip.POSWebServiceVip();
                objPOS.Url = System.Configuration.ConfigurationManager.AppSettings["MemberHostUrl"];
                string sSysParameter = mUserID.ToString() + "," + mCorpID.ToString() + ",psd";
                string SystemAppID = AlmeBexSecurity.Encrypt(sSysParameter);
                // The SELECT builds the request row from parameters and literals without reading
                // any table. @FBillID fills both FBillID and FBillOrderID, FGoodID and mSpareID
                // are fixed at 0, and MemberNumber is empty. The encrypted app ID is formatted in
                // as a quoted literal through {0}.
                string sSql = @"Select @FBillID as FBillID,@FStockID as FStockID,@FMemberID as FMemberID,@FPayItemID as FPayID,@FAmount as FAmount,
                        @FGiveAmt as FGiveAmt,'{0}' as FSystemAppID,@FDataType as FDataType,@FQty as FQty,@FGiveQty as FGiveQty,@FTimeID as FTimeID,
                        0 as FGoodID,@FEmplID as FEmplID,@FClassID as FClassID,@FObjectID as FObjectID,@FRemark as FRemark, @FIsReturn as FIsReturn,0 as mSpareID,
                        @FBillID as FBillOrderID,'' as MemberNumber,@FPayOrderNo as FPayOrderNo";
                sSql = string.Format(sSql, SystemAppID);
                SqlParameterList prams = new SqlParameterList();
                prams.Add("@FBillID", SqlDbType.BigInt, FBillID);
                prams.Add("@FCorpID", SqlDbType.Int, CommonFun.ConvertToBigInt(row["FCorpID"]));
                prams.Add("@FStockID", SqlDbType.Int, CommonFun.ConvertToInt(row["FStockID"]));
                prams.Add("@FUserID", SqlDbType.Int, CommonFun.ConvertToInt(row["FUserID"]));
                prams.Add("@FMemberID", SqlDbType.Int, CommonFun.ConvertToInt(row["FMemberID"]));
                prams.Add("@FPayItemID", SqlDbType.Int, CommonFun.ConvertToInt(row["FPayID"]));
                prams.Add("@FTimeID", SqlDbType.Int, CommonFun.ConvertToInt(row["FTimeID"]));
                prams.Add("@FGoodID", SqlDbType.Int, CommonFun.ConvertToInt(row["FGoodID"]));
                prams.Add("@FAmount", SqlDbType.Decimal, CommonFun.ConvertToDecimal(row["FAmount"]));
                prams.Add("@FGiveAmt", SqlDbType.Decimal, CommonFun.ConvertToDecimal(row["FGiveAmt"]));
                prams.Add("@FQty", SqlDbType.Decimal, CommonFun.ConvertToDecimal(row["FQty"]));
                prams.Add("@FGiveQty", SqlDbType.Decimal, CommonFun.ConvertToDecimal(row["FGiveQty"]));
                prams.Add("@FRemark", SqlDbType.VarChar, sRemark);
                prams.Add("@FDataType", SqlDbType.Int, CommonFun.ConvertToInt(row["FDataType"]));
                prams.Add("@FEmplID", SqlDbType.Int, CommonFun.ConvertToInt(row["FEmplID"]));
                prams.Add("@FClassID", SqlDbType.Int, mClassID);
                prams.Add("@FObjectID", SqlDbType.Int, CommonFun.ConvertToInt(row["FObjectID"]));
                // Rows without FPayOrderNo, such as the ones SetMemberConsume builds, send an
                // empty pay order number.
                if (row.Contains("FPayOrderNo"))
                {
                    prams.Add("@FPayOrderNo", SqlDbType.VarChar, CommonFun.ConvertToString(row["FPayOrderNo"]));
                }
                else {
                    prams.Add("@FPayOrderNo", SqlDbType.VarChar, "");
                }
                // Deposits always go with FIsReturn 0.
                prams.Add("@FIsReturn", SqlDbType.Int, 0);

                int hostNum = 0;
                // The DataSet comes from the corp's cluster connection, and the whole set, not
                // just the row, is zipped for the service.
                DataSet ds1 = DBHelper.GetDataSet(sSql, prams.Get_List(), connstr);
                byte[] zipBuffer = UnZipClass.ConvertDataSetToZipBuffer(ds1);
                string sign = GetSystemSign(CommonFun.ConvertToInt(row["FUserID"]), CommonFun.ConvertToInt(row["FCorpID"]), ref hostNum);
                // A null reply ends the call with the order-failed message, without polling.
                byte[] zip = objPOS.SetPosRechargeOrder(zipBuffer, sign);
                if (zip == null) {
                    mPosClass.FMessage = "获取订单失败";
                    return false;
                }
                DataTable dt1 = UnZipClass.ConvertZipBufferToDataTable(zip);
                // An empty or unreadable order reply asks for the order state with the same
                // request and sign, so an order that may have been registered is not sent twice.
                if (dt1 == null || dt1.Rows.Count == 0) {
                    zip = GetMemberDpOrderState(zipBuffer, sign);
                    DataSet dsTmp = UnZipClass.ConvertZipBufferToDataSet(zip);
                    if (dsTmp.Tables.Count == 0) {
                        mPosClass.FMessage = "查询订单失败";
                        return false;
                    }
                    dt1 = dsTmp.Tables[0];
                }
                // The first state check rejects only negative states. Example: state 0 passes here
                // but would fail the check after SetMemberRechargeEx.
                if (CommonFun.ConvertToInt(dt1.Rows[0]["FCurrentStateID"]) < 0) {
                    mPosClass.FMessage = "获取订单状态失败";
                    return false;
                }

                byte[] zip1 = objPOS.SetMemberRechargeEx(zipBuffer, sign);
                // The apply reply is handled like the order reply: empty or unreadable means
                // polling the order state once more.
                DataTable dt2 = UnZipClass.ConvertZipBufferToDataTable(zip1);
                if (dt2 == null || dt2.Rows.Count == 0) {
                    zip = GetMemberDpOrderState(zipBuffer, sign);
                    DataSet dsTmp = UnZipClass.ConvertZipBufferToDataSet(zip);
                    if (dsTmp.Tables.Count == 0)
                    {
                        mPosClass.FMessage = "查询订单失败";
                        return false;
                    }
                    dt2 = dsTmp.Tables[0];
                }
                DataRow row1 = dt2.Rows[0];
                // Any state below 1 counts as not applied: the fields are zeroed again and the
                // service's FMessage is passed back.
                if (CommonFun.ConvertToInt(row1["FCurrentStateID"]) < 1){
                    mPosClass.FMemberID = 0;
                    mPosClass.FAmount = 0;
                    mPosClass.FPoint = 0;
                    mPosClass.FQty = 0;
                    mPosClass.FStockQty = 0;
                    mPosClass.FMessage = CommonFun.ConvertToString(row1["FMessage"]);
                    return false;
                }
                // The member's ID comes from the reply's FItemID, and the balances are the values
                // after the operation, as returned by the service.
                mPosClass.FMemberID = CommonFun.ConvertToBigInt(row1["FItemID"]);
                mPosClass.FAmount = CommonFun.ConvertToDecimal(row1["FAmount"]);
                mPosClass.FPoint = CommonFun.ConvertToDecimal(row1["FPoint"]);
                mPosClass.FQty = CommonFun.ConvertToDecimal(row1["FQty"]);
                mPosClass.FStockQty = CommonFun.ConvertToDecimal(row1["FStockQty"]);
                mPosClass.FMessage = CommonFun.ConvertToString(row1["FMessage"]);
            }
            catch (Exception ex)
            {
                // Any exception, remote or local, is logged with code 99 and its text becomes
                // FMessage.
                SaveServiceLog(ex.Message, "SetMemberDeposit_Api", 0, 99);
                mPosClass.FMessage = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 会员储值退款
        /// </summary>
        public bool SetMemberRefund_Api(Hashtable row, ref WelleNex.Model.MemberResultModel mPosClass)
        {

            // Refunds a member stored-value bill. The class comes from GetPosClassBill even when
            // the row carries one; pr_ic_GetMemberRefundData then builds the refund DataSet from
            // the app ID, bill ID and class. That DataSet is sent to DepositeRefund with no sign
            // and no polling. On a state of 0 or above the model gets the new balances, and
            // FStockQty is always 0.
            mPosClass.FMemberID= 0;
            mPosClass.FAmount= 0;
            mPosClass.FPoint= 0;
            mPosClass.FQty= 0;
            mPosClass.FStockQty= 0;
            mPosClass.FMessage = "";
            int mCorpID = CommonFun.ConvertToInt(row["FCorpID"]);
            long mStockID = CommonFun.ConvertToBigInt(row["FStockID"]);
            long mUserID = CommonFun.ConvertToBigInt(row["FUserID"]);
            long mBillID = 0; //开着的单据编号
            string connstr = SystemInfo.GetClusterConn(mCorpID);

            try
            {
                WelleNex.Model.PosClassModel PosClass = new WelleNex.Model.PosClassModel();
                // Class 0 is passed, so the user's current class is used whatever the request
                // says.
                long mClassID = GetPosClassBill(mCorpID, mStockID, mUserID, 0, ref PosClass);
                POSWebServiceVip.POSWebServiceVip objPOS = new POSWebServiceVip.POSWebServiceVip();
                objPOS.Url = System.Configuration.ConfigurationManager.AppSettings["MemberHostUrl"];
                string sSysParameter = mUserID.ToString() + "," + mCorpID.ToString() + ",psd";
                string SystemAppID = AlmeBexSecurity.Encrypt(sSysParameter);
                mBillID = CommonFun.ConvertToBigInt(row["FBillID"]);
                string sSql = "Exec pr_ic_GetMemberRefundData '{0}',{1},{2}";
                sSql = string.Format(sSql, SystemAppID, mBillID, mClassID);
                DataSet ds = DBHelper.GetDs(sSql, connstr);
                // No refund data returns false with an empty FMessage, since the model was reset
                // above.
                if (ds.Tables[0].Rows.Count == 0) return false;
                DataTable dtOrig = ds.Tables[0];

                // The refund call has no sign argument, unlike the deposit calls.
                byte[] zip = objPOS.DepositeRefund(UnZipClass.ConvertDataSetToZipBuffer(ds));
                ds = UnZipClass.ConvertZipBufferToDataSet(zip);

                // A null DataSet returns false with an empty message, as above.
                if (ds == null) return false;
                DataTable dt = ds.Tables[0];
                if (dt == null || dt.Rows.Count == 0) {
                    mPosClass.FMessage = "退款返回失败";
                    return false;
                }
                // Refunds treat state 0 as success; only negative states fail, with the service's
                // message.
                if (CommonFun.ConvertToInt(dt.Rows[0]["FCurrentStateID"]) < 0) {
                    mPosClass.FMessage = CommonFun.ConvertToString(dt.Rows[0]["FMessage"]);
                    return false;
                }

                DataRow row1 = dt.Rows[0];
                mPosClass.FMemberID = CommonFun.ConvertToBigInt(row1["FItemID"]);
                mPosClass.FAmount = CommonFun.ConvertToDecimal(row1["FAmount"]);
                mPosClass.FPoint = CommonFun.ConvertToDecimal(row1["FPoint"]);
                mPosClass.FQty = CommonFun.ConvertToDecimal(row1["FQty"]);
                mPosClass.FStockQty = 0;
                mPosClass.FMessage = CommonFun.ConvertToString(row1["FMessage"]);
            }
            catch (Exception ex)
            {
                // Any exception is logged with code 99 and its text is returned in FMessage.
                SaveServiceLog(ex.Message, "SetMemberDeposit_Api", 0, 99);
                mPosClass.FMessage = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Polls the member service for an order's state, used by SetMemberDeposit_Api when a reply
        /// is empty. It makes up to five calls, each with a ten-second timeout, and retries only
        /// while the reply is null. Example: five null replies mean five calls and sleeps of 1, 2,
        /// 3, 4 and 5 seconds, 15 seconds in all. The first exception, such as a timeout, ends the
        /// loop and returns null.
        /// </summary>
        public static byte[] GetMemberDpOrderState(byte[] zipBuffer, string mSystemSign)
        {
            try
            {
                POSWebServiceVip.POSWebServiceVip objPOS = new POSWebServiceVip.POSWebServiceVip();
                objPOS.Url = System.Configuration.ConfigurationManager.AppSettings["MemberHostUrl"];
                // The web service proxy's Timeout is in milliseconds, so each attempt waits at
                // most ten seconds.
                objPOS.Timeout = 10000;
                byte[] zip = null;
                int tries = 0;
                while (zip == null && tries < 5)
                {
                    zip = objPOS.GetMemberDpOrderState(zipBuffer, mSystemSign);
                    tries++;
                    // The sleep runs after every attempt, including a successful one, so even a
                    // first-try answer costs one second.
                    System.Threading.Thread.Sleep(1000 * tries);
                }
                return zip;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 云基盘点Entry
        /// </summary>
        public ArrayList GetPosDataList(WelleNex.Model.PrPosDataRequest request, ref bool bResult)
        {
            // Pages stock-count entries, 500 rows a page, through pr_cp_GetPosDataList. For
            // FDataType 3 the procedure's second result set is returned. For any other type,
            // Select returns DBHelper's single-table result. bResult is only ever set to true, and
            // any exception returns null.
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                Hashtable tmpRow = mList[0] as Hashtable;

                string sSql = "exec pr_cp_GetPosDataList @hPageIndex,@hPageSize,@hObjectID,@hCorpID,@hUserID,@hStockID,@hEntryID,@hNumber,@hDatatype";
                SqlParameterList prams = new SqlParameterList();
                prams.Add("@hPageIndex", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FPageIndex"]));
                prams.Add("@hPageSize", SqlDbType.Int, 500);
                prams.Add("@hObjectID", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FObjectID"]));
                prams.Add("@hCorpID", SqlDbType.Int, CommonFun.ConvertToBigInt(tmpRow["FCorpID"]));
                prams.Add("@hStockID", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FStockID"]));
                prams.Add("@hUserID", SqlDbType.Int, CommonFun.ConvertToBigInt(tmpRow["FUserID"]));
                prams.Add("@hNumber", SqlDbType.VarChar, CommonFun.ConvertToString(tmpRow["FNumber"]));
                prams.Add("@hDatatype", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FDataType"]));
                prams.Add("@hEntryID", SqlDbType.BigInt, CommonFun.ConvertToBigInt(tmpRow["FEntryID"]));
                string connstr = SystemInfo.GetClusterConn(CommonFun.ConvertToInt(tmpRow["FCorpID"]));
                // Type 3 needs the full DataSet, because the wanted rows are in ds.Tables[1]; this
                // throws if the procedure returns only one result set.
                if (CommonFun.ConvertToInt(tmpRow["FDataType"]) == 3)
                {
                    DataSet ds = DBHelper.GetDataSet(sSql, prams.Get_List(), connstr);
                    ArrayList result1 = DBHelper.DataTable2ArrayList(ds.Tables[1]);
                    if (result1.Count > 0) bResult = true;
                    return result1;
                }
                else
                {
                    ArrayList result = DBHelper.Select(sSql, prams.Get_List(), connstr);
                    if (result.Count > 0) bResult = true;
                    return result;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists class records for a corp, stock and user through pr_cp_GetPosClassList. It has no
        /// try block, so decoding and database errors reach the caller.
        /// </summary>
        public ArrayList GetPosClassList(WelleNex.Model.PrPosDataRequest request, ref bool bResult)
        {

            string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
            ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
            Hashtable tmpRow = mList[0] as Hashtable;

            string sSql = "exec pr_cp_GetPosClassList @hClassID,@hCorpID,@hStockID,@hUserID";
            string connstr = SystemInfo.GetClusterConn(CommonFun.ConvertToInt(tmpRow["FCorpID"]));
            SqlParameterList prams = new SqlParameterList();
            prams.Add("@hClassID", SqlDbType.BigInt, CommonFun.ConvertToBigInt(tmpRow["FClassID"]));
            prams.Add("@hCorpID", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FCorpID"]));
            prams.Add("@hStockID", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FStockID"]));
            prams.Add("@hUserID", SqlDbType.Int, CommonFun.ConvertToBigInt(tmpRow["FUserID"]));
            ArrayList result = DBHelper.Select(sSql, prams.Get_List(), connstr);
            if (result.Count > 0) bResult = true;
            // bResult ends true even when the list is empty; only result.Count shows whether
            // anything came back.
            bResult = true;
            return result;
        }

        /// <summary>
        /// Saves a goods category through pr_cp_SetGoodsTypeInfo and, when the save returns a
        /// positive FItemID, reloads it through pr_cp_GetGoodsTypeInfo. The reloaded rows are
        /// returned with bResult true. An empty reload puts the save's msg column into msg, no save
        /// row sets the save-failed message, and a non-positive FItemID leaves msg untouched; all
        /// of these return null.
        /// </summary>
        public ArrayList SetGoodsTypeInfo(WelleNex.Model.PrPosDataRequest request,ref bool bResult, ref string msg)
        {
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                Hashtable tmpRow = mList[0] as Hashtable;

                string sSql = "Exec [dbo].[pr_cp_SetGoodsTypeInfo] @FItemID,@FParentID,@FCorpID,@FNumber,@FName,@FFreshType,@FRemark";
                SqlParameterList prams = new SqlParameterList();
                prams.Add("@FItemID", SqlDbType.BigInt, CommonFun.ConvertToBigInt(tmpRow["FItemID"]));
                prams.Add("@FParentID", SqlDbType.Int, CommonFun.ConvertToBigInt(tmpRow["FParentID"]));
                prams.Add("@FCorpID", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FCorpID"]));
                prams.Add("@FNumber", SqlDbType.VarChar, CommonFun.ConvertToString(tmpRow["FNumber"]));
                prams.Add("@FName", SqlDbType.VarChar, CommonFun.ConvertToString(tmpRow["FName"]));
                prams.Add("@FFreshType", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FFreshType"]));
                // The category remark is always saved as an empty string.
                prams.Add("@FRemark", SqlDbType.VarChar, "");

                string connstr = SystemInfo.GetClusterConn(CommonFun.ConvertToInt(tmpRow["FCorpID"]));

                ArrayList rows = DBHelper.Select(sSql, prams.Get_List(), connstr);
                if (rows.Count > 0)
                {
                    Hashtable row = rows[0] as Hashtable;
                    if (CommonFun.ConvertToInt(row["FItemID"]) > 0)
                    {
                        sSql = string.Format("Exec [dbo].[pr_cp_GetGoodsTypeInfo] {0}", CommonFun.ConvertToInt(row["FItemID"]));
                        ArrayList result = DBHelper.Select(sSql, connstr);
                        if (result.Count > 0)
                        {
                            bResult = true;
                            return result;
                        }
                        else {
                            msg = CommonFun.ConvertToString(row["msg"]);
                        }
                    }
                }
                else {
                    msg = "保存失败。";
                }

                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the next bill number for a bill type and corp from pr_GetBillNumber, or an empty
        /// string when no row comes back. SetBillData passes the client's FDataType as the bill
        /// type.
        /// </summary>
        public static string GetBillNumber(int mBillType, long mCorpID, string connstr)
        {
            string sSql1 = string.Format("EXEC pr_GetBillNumber {0},{1}", mBillType, mCorpID);
            ArrayList dtBill = DBHelper.Select(sSql1, connstr);
            if (dtBill.Count > 0)
            {
                Hashtable row = (Hashtable)dtBill[0];
                return CommonFun.ConvertToString(row["FBillNumber"]);
            }
            else { return ""; }
        }

        /// <summary>
        /// Saves one uploaded stock bill keyed by the client's FTimestamp. A finished bill for that
        /// stamp and user returns its stored key. Otherwise it gets a bill number and, for types 1,
        /// 4 and 10, a master key. In one transaction it clears earlier unfinished rows, inserts
        /// master and detail rows, and runs pr_ic_SetBillTransfer. It returns the new key once
        /// CheckBillSave sees the bill as finished, and 0 for an empty payload, a SQL error or an
        /// unfinished bill.
        /// </summary>
        public long SetBillData(WelleNex.Model.PrPosDataRequest request, ref WelleNex.Model.BillOrderModel mBillOrder)
        {
            string sMessage = "没有可保存的数据！";
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                string sSql = "";
                // An empty payload returns 0 and leaves mBillOrder as the caller passed it.
                if (mList.Count == 0) return 0;
                Hashtable tmpRow = mList[0] as Hashtable;
                ArrayList row_list_detail = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(CommonFun.ConvertToString(tmpRow["DataDetail"])));

                int mCorpID = CommonFun.ConvertToInt(tmpRow["FCorpID"]);
                string strConn = SystemInfo.GetClusterConn(mCorpID);
                long mStockID = CommonFun.ConvertToBigInt(tmpRow["FStockID"]);
                long mUserID = CommonFun.ConvertToBigInt(tmpRow["FUserID"]);
                long mKInterID = 0;
                int mDataType = CommonFun.ConvertToInt(tmpRow["FDataType"]);
                long mThreadID = CommonFun.ConvertToBigInt(tmpRow["FTimestamp"]);

                // A resend of a finished bill returns the stored key, and CheckBillSave has
                // already filled the stored bill number.
                if (CheckBillSave(mThreadID, mCorpID, mUserID, ref mBillOrder)) return mBillOrder.KInterID;

                string mBillNo = GetBillNumber(mDataType, mCorpID, strConn);
                // Each listed bill type reserves its key from its own master table. Example: type
                // 4 draws from y_Inv_Master. Any other type keeps key 0 and still gets saved.
                switch (mDataType)
                {
                    case 1:
                        mKInterID = GetMaxAutoID("y_Ins_Master", "KInterID", strConn);
                        break;
                    case 4:
                        mKInterID = GetMaxAutoID("y_Inv_Master", "KInterID", strConn);
                        break;
                    case 10: //盘点单
                        mKInterID = GetMaxAutoID("y_Pra_Master", "KInterID", strConn);
                        break;
                    default:
                        break;

                }
                //写入POS的账单数据
                SqlConnection conn = new SqlConnection(strConn);
                conn.Open();
                SqlTransaction trans = conn.BeginTransaction();
                try
                {
                    // One batch with two statements: it removes an unfinished master (flag 0) for
                    // this stamp and user, and every detail row with this stamp. A failed earlier
                    // upload can therefore be resent without leaving duplicates. Both parameters
                    // come from the payload object through SetArgs.
                    sSql = "Delete t_BillData_Master where FTimestamp = @FTimestamp and FUserID = @FUserID and FTransferFlag = 0 Delete t_BillData_Detail where mFTimestamp = @FTimestamp";

                    SqlCommand cmd = new SqlCommand(sSql, conn);
                    cmd.Connection = conn;
                    cmd.Transaction = trans;
                    cmd.Parameters.Clear();
                    if (cmd != null) DBHelper.SetArgs(sSql, tmpRow, cmd);
                    cmd.ExecuteNonQuery();

                    // {0} and {1} are the reserved key and the quoted bill number; the rest comes
                    // from the payload. The transfer flag starts at 0, which is the state the
                    // delete above clears on a resend.
                    sSql = "Insert into t_BillData_Master(FTimestamp,KInterID,FBillNo,FDate, FUserID, FCorpID, FStockID, FObjectID,FDataType,\r\n" +
                        "                        FBatchID, FTransferFlag) values(@FTimestamp,{0},'{1}',Getdate(),@FUserID, @FCorpID, @FStockID,@FObjectID, @FDataType, 0,0)";
                    sSql = string.Format(sSql, mKInterID, mBillNo);

                    cmd = new SqlCommand(sSql, conn);
                    cmd.Connection = conn;
                    cmd.Transaction = trans;
                    cmd.Parameters.Clear();
                    if (cmd != null) DBHelper.SetArgs(sSql, tmpRow, cmd);
                    cmd.ExecuteNonQuery();

                    // {2}, {0} and {1} become the stamp, the master key and the data type.
                    // @FItemID fills both the goods and sub-item columns.
                    sSql = "Insert into t_BillData_Detail(mFTimestamp,mFInterID,mFRowNo,mFGoodID, mFSubItemID, mFQty, mFPrice, mFAmount, mFDataType, mFBatchID, mFTransferFlag)values({2},{0},@mFRowNo,@FItemID,@FItemID, @FQty, @FPrice,@FAmount, {1},0,0)";
                    sSql = string.Format(sSql, mKInterID, mDataType, mThreadID);
                    int nIndex = 1;
                    foreach (Hashtable row in row_list_detail)
                    {
                        // The row number is added to each detail hashtable before SetArgs, so
                        // @mFRowNo binds to it. Example: three details get 1, 2 and 3 in upload
                        // order.
                        row["mFRowNo"] = nIndex;
                        cmd = new SqlCommand(sSql, conn);
                        cmd.Connection = conn;
                        cmd.Transaction = trans;
                        cmd.Parameters.Clear();
                        if (row != null) DBHelper.SetArgs(sSql, row, cmd);
                        cmd.ExecuteNonQuery();
                        nIndex++;
                    }
                    // Runs inside the same transaction, so a failure here also removes the master
                    // and detail rows inserted above.
                    sSql = "Exec pr_ic_SetBillTransfer @FTimestamp,@KInterID,@FDataType";
                    cmd = new SqlCommand(sSql, conn);
                    cmd.Connection = conn;
                    cmd.Transaction = trans;
                    cmd.Parameters.Clear();
                    cmd.Parameters.Add("FTimestamp", SqlDbType.BigInt).Value = mThreadID;
                    cmd.Parameters.Add("KInterID", SqlDbType.BigInt).Value = mKInterID;
                    cmd.Parameters.Add("FDataType", SqlDbType.Int).Value = mDataType;
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                    // Cleared before the re-check, so an unfinished bill returns 0 with an empty
                    // model.
                    mBillOrder.KInterID = 0;
                    mBillOrder.FBillNo = "";
                    if (CheckBillSave(mThreadID, mCorpID, mUserID, ref mBillOrder))
                    {
                        // On success the model is overwritten with the key and bill number this
                        // call produced, not the values CheckBillSave read back.
                        mBillOrder.KInterID = mKInterID;
                        mBillOrder.FBillNo = mBillNo;
                        return mKInterID;
                    }
                    else { return 0; }
                }
                catch (System.Data.SqlClient.SqlException)
                {
                    // A SQL error rolls back every statement of the upload and returns 0 with no
                    // message for the caller.
                    trans.Rollback();
                    return 0;
                }
                finally
                {
                    conn.Close();
                    conn = null;
                }
            }
            catch (System.Data.SqlClient.SqlException ex)
            {
                sMessage = "错误：" + ex.Message.Replace("\"", "").Replace("'", "");
                return 0;
            }
        }

        /// <summary>
        /// Confirms a bill through pr_ic_CheckBillData with the bill key, user, corp and type. It
        /// returns that key only when the first returned row's KInterID equals the requested one.
        /// Example: asking for 500 and getting 500 back returns 500 and fills the model with an
        /// empty FBillNo, while getting 0 or another value returns 0. Only SqlException is caught.
        /// </summary>
        public long SetBillCheck(WelleNex.Model.PrPosDataRequest request, ref WelleNex.Model.BillOrderModel mBillOrder)
        {
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                if (mList.Count == 0) return 0;
                Hashtable tmpRow = mList[0] as Hashtable;
                long mUserID = CommonFun.ConvertToBigInt(tmpRow["FUserID"]);
                long KInterID = CommonFun.ConvertToBigInt(tmpRow["KInterID"]);
                int sDataType = CommonFun.ConvertToInt(tmpRow["FDataType"]);
                int mCorpID = CommonFun.ConvertToInt(tmpRow["FCorpID"]);
                string strConn = SystemInfo.GetClusterConn(mCorpID);

                string sSql = string.Format("EXEC pr_ic_CheckBillData {0},{1},{2},{3}", KInterID, mUserID, mCorpID, sDataType);
                ArrayList rows = DBHelper.Select(sSql, strConn);
                int result = 0;
                if (rows.Count > 0)
                {
                    Hashtable row = rows[0] as Hashtable;
                    // The returned key is read as an int and compared with the requested long, so
                    // keys beyond the int range cannot match.
                    result = CommonFun.ConvertToInt(row["KInterID"]);
                    if (result == KInterID)
                    {
                        mBillOrder.KInterID = result;
                        mBillOrder.FBillNo = "";
                        return result;
                    }
                    else { return 0; }
                }
                else { return 0; }
            }
            catch (System.Data.SqlClient.SqlException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Pages item lookups, 500 rows a page, through pr_ic_SelectItems. The client's FNumber is
        /// the name filter, FDataType goes as the bill type in string form, and the class filter is
        /// fixed at 0. bResult becomes true only when rows came back; any exception returns null.
        /// </summary>
        public ArrayList GetBaseInfo(WelleNex.Model.PrPosDataRequest request, ref bool bResult)
        {
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                Hashtable tmpRow = mList[0] as Hashtable;

                string sSql = "exec pr_ic_SelectItems @mPageSize,@mPageIndex,@mCorpID,@mBillType,@mName,@mClassID";
                string connstr = SystemInfo.GetClusterConn(CommonFun.ConvertToInt(tmpRow["FCorpID"]));
                SqlParameterList prams = new SqlParameterList();
                prams.Add("@mPageIndex", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FPageIndex"]));
                prams.Add("@mPageSize", SqlDbType.Int, 500);
                prams.Add("@mCorpID", SqlDbType.BigInt, CommonFun.ConvertToBigInt(tmpRow["FCorpID"]));
                prams.Add("@mClassID", SqlDbType.BigInt, 0);
                prams.Add("@mName", SqlDbType.VarChar, CommonFun.ConvertToString(tmpRow["FNumber"]));
                prams.Add("@mBillType", SqlDbType.VarChar, CommonFun.ConvertToString(tmpRow["FDataType"]));
                ArrayList result = DBHelper.Select(sSql, prams.Get_List(), connstr);
                if (result.Count > 0) bResult = true;
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 保存商品信息
        /// </summary>
        public ArrayList SetGoodsInfo(WelleNex.Model.GoodsModel row, string sGoodsImgUrl, ref bool bResult)
        {
            // Saves a goods record from a typed model instead of a DataInfo payload, with the
            // image URL passed separately. It returns the rows from pr_cp_SetGoodsInfo and sets
            // bResult true when there are any; any exception returns null.
            try
            {
                string sSql = "Exec [dbo].[pr_cp_SetGoodsInfo] @FItemID,@FClassID,@FCorpID,@FUserID,@FCode,@FNumber,@FName,@FSpec,@FUnitName,@FPurPrice,@FPosPrice,@FSelPrice,@FRmoPrice,@FVipPrice,@FPoint,@FPriceType,@FGoodsImg";
                string connstr = SystemInfo.GetClusterConn(row.FCorpID);

                SqlParameterList prams = new SqlParameterList();
                prams.Add("@FItemID", SqlDbType.BigInt, CommonFun.ConvertToBigInt(row.FItemID));
                prams.Add("@FClassID", SqlDbType.Int, CommonFun.ConvertToInt(row.FClassID));
                prams.Add("@FCorpID", SqlDbType.Int, CommonFun.ConvertToInt(row.FCorpID));
                prams.Add("@FUserID", SqlDbType.BigInt, CommonFun.ConvertToBigInt(row.FUserID));
                prams.Add("@FCode", SqlDbType.VarChar, CommonFun.ConvertToString(row.FCode));
                prams.Add("@FNumber", SqlDbType.VarChar, CommonFun.ConvertToString(row.FNumber));
                prams.Add("@FName", SqlDbType.VarChar, CommonFun.ConvertToString(row.FName));
                prams.Add("@FSpec", SqlDbType.VarChar, CommonFun.ConvertToString(row.FSpec));

                prams.Add("@FUnitName", SqlDbType.VarChar, CommonFun.ConvertToString(row.FUnitName));
                prams.Add("@FPurPrice", SqlDbType.Decimal, CommonFun.ConvertToDecimal(row.FPurPrice));
                prams.Add("@FPosPrice", SqlDbType.Decimal, CommonFun.ConvertToDecimal(row.FPosPrice));
                prams.Add("@FSelPrice", SqlDbType.Decimal, CommonFun.ConvertToDecimal(row.FSelPrice));
                prams.Add("@FRmoPrice", SqlDbType.Decimal, CommonFun.ConvertToDecimal(row.FRmoPrice));
                prams.Add("@FVipPrice", SqlDbType.Decimal, CommonFun.ConvertToDecimal(row.FVipPrice));
                prams.Add("@FPoint", SqlDbType.Decimal, CommonFun.ConvertToDecimal(row.FPoint));
                prams.Add("@FPriceType", SqlDbType.Int, CommonFun.ConvertToInt(row.FPriceType));
                prams.Add("@FGoodsImg", SqlDbType.VarChar, CommonFun.ConvertToString(sGoodsImgUrl));

                ArrayList result = DBHelper.Select(sSql, prams.Get_List(), connstr);
                if (result.Count > 0) bResult = true;
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ArrayList GetStockTotal(WelleNex.Model.PrPosDataRequest request, ref bool bResult)
        {
            // Returns stock totals through pr_Rpt_GetStockTotalTime for a corp, stock, class and
            // number filter. The brand filter is fixed at 0 and the data type at 4. bResult is
            // only set true when rows came back, and any exception returns null.
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                Hashtable tmpRow = mList[0] as Hashtable;

                string sSql = "exec pr_Rpt_GetStockTotalTime @mPageSize,@mPageIndex,@mCorpID,@mStockID,@mClassID,@mBrandID,@mNumber,@mDataType";
                //只取库存总数，只保留一页信息，故PageIndex设置为0，pageSize采用系统设置的报表页大小
                SqlParameterList prams = new SqlParameterList();
                prams.Add("@mPageSize", SqlDbType.Int, CommonFun.mRptPageSize);
                prams.Add("@mPageIndex", SqlDbType.Int, 0);
                prams.Add("@mCorpID", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FCorpID"]));
                prams.Add("@mStockID", SqlDbType.BigInt, CommonFun.ConvertToInt(tmpRow["FStockID"]));
                prams.Add("@mClassID", SqlDbType.BigInt, CommonFun.ConvertToBigInt(tmpRow["FClassID"]));
                prams.Add("@mBrandID", SqlDbType.BigInt, 0);
                prams.Add("@mNumber", SqlDbType.VarChar, CommonFun.ConvertToString(tmpRow["FNumber"]));
                prams.Add("@mDataType", SqlDbType.Int, 4);
                string connstr = SystemInfo.GetClusterConn(CommonFun.ConvertToInt(tmpRow["FCorpID"]));
                ArrayList result = DBHelper.Select(sSql, prams.Get_List(), connstr);
                if (result.Count > 0) bResult = true;
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ArrayList GetPosDataSum(WelleNex.Model.PrPosDataRequest request, ref bool bResult, ref int sPageIndex)
        {
            // Returns one page of the POS profit report through pr_Rpt_GetPosProfit, using the
            // system report page size. The requested page index is sent back through sPageIndex,
            // and both dates pass to the procedure as the strings the client sent.
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                Hashtable tmpRow = mList[0] as Hashtable;
                string sSql = "exec pr_Rpt_GetPosProfit @mPageSize,@mPageIndex,@mDate1,@mDate2,@mCorpID,@mStockID,@mListType";
                // sPageIndex is set before the query, so the caller has it even when the query
                // fails and the method returns null.
                sPageIndex = CommonFun.ConvertToInt(tmpRow["FPageIndex"]);
                SqlParameterList prams = new SqlParameterList();
                prams.Add("@mPageSize", SqlDbType.Int, CommonFun.mRptPageSize);
                prams.Add("@mPageIndex", SqlDbType.Int, sPageIndex);
                prams.Add("@mCorpID", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FCorpID"]));
                prams.Add("@mStockID", SqlDbType.BigInt, CommonFun.ConvertToInt(tmpRow["FStockID"]));
                prams.Add("@mDate1", SqlDbType.VarChar, CommonFun.ConvertToString(tmpRow["FDate1"]));
                prams.Add("@mDate2", SqlDbType.VarChar, CommonFun.ConvertToString(tmpRow["FDate2"]));
                prams.Add("@mListType", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FListType"]));
                string connstr = SystemInfo.GetClusterConn(CommonFun.ConvertToInt(tmpRow["FCorpID"]));
                ArrayList result = DBHelper.Select(sSql, prams.Get_List(), connstr);
                if (result.Count > 0) bResult = true;
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ArrayList GetBillDataList(WelleNex.Model.PrPosDataRequest request, ref bool bResult, ref int sPageIndex)
        {

            // Returns one page of the bill list report through pr_Rpt_GetBllList, filtered by
            // dates, check flag, bill type, stock, object and bill number. It uses the system
            // report page size and echoes the page index through sPageIndex. bResult becomes true
            // only when rows came back, and any exception returns null.
            try
            {
                string dataInfo = Common.ConvertBase64StringToString(request.DataInfo);
                ArrayList mList = (ArrayList)PluSoft.Utils.JSON.Decode(Common.GetValidJson(dataInfo));
                Hashtable tmpRow = mList[0] as Hashtable;

                string sSql = "exec pr_Rpt_GetBllList\t@mPageSize,@mPageIndex,@mDate1,@mDate2,@mCorpID,@mCheckFlag,@mBillType,@mStockID,@mObjectID,@mBillNo,@mListType";
                // Set before the query, so the page index reaches the caller even when the query
                // throws.
                sPageIndex = CommonFun.ConvertToInt(tmpRow["FPageIndex"]);
                SqlParameterList prams = new SqlParameterList();
                prams.Add("@mPageSize", SqlDbType.Int, CommonFun.mRptPageSize);
                prams.Add("@mPageIndex", SqlDbType.Int, sPageIndex);
                prams.Add("@mCorpID", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FCorpID"]));
                prams.Add("@mStockID", SqlDbType.BigInt, CommonFun.ConvertToInt(tmpRow["FStockID"]));
                prams.Add("@mCheckFlag", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FCheckFlag"]));
                prams.Add("@mBillType", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FBillType"]));
                prams.Add("@mObjectID", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FObjectID"]));
                prams.Add("@mDate1", SqlDbType.VarChar, CommonFun.ConvertToString(tmpRow["FDate1"]));
                prams.Add("@mDate2", SqlDbType.VarChar, CommonFun.ConvertToString(tmpRow["FDate2"]));
                prams.Add("@mBillNo", SqlDbType.VarChar, CommonFun.ConvertToString(tmpRow["FBillNo"]));
                prams.Add("@mListType", SqlDbType.Int, CommonFun.ConvertToInt(tmpRow["FListType"]));
                string connstr = SystemInfo.GetClusterConn(CommonFun.ConvertToInt(tmpRow["FCorpID"]));
                ArrayList result = DBHelper.Select(sSql, prams.Get_List(), connstr);
                if (result.Count > 0) bResult = true;
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion API调用
    }
}

/*
 * Reads and writes a mall's shopping cart, orders, payments and related lookups, all through
 * DBHelper on DBHelper.ConnMaster, with no state held between calls. Cart rows in y_Mall_Shopping
 * are keyed by FWeixinID, FGoodsID and FCorpID: AddCart reprices an item, then either raises the
 * quantity of an existing row through UpCart or inserts a new row. SaveOrder turns the cart (or a
 * single seckill item) into a y_Mall_Master row, y_Mall_Detail lines and a y_Mall_Payment row. It
 * queues every write and runs them in one BatchExecuteBySql call, then calls
 * pr_wap_SetMallBillData. The remaining methods read orders back, change their state or delete
 * them, and look up payment, freight and pay-parameter tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using WelleNex.Model;

namespace WelleNex.BLL
{
    /// <summary>
    /// ShopCart 的摘要说明
    /// </summary>
    public class ShopCartBill
    {
        #region 向购物车添加商品
        /// <summary>
        /// 向购物车添加商品
        /// </summary>
        /// <param name="FGoodsID"></param>
        /// <param name="FQty"></param>
        /// <param name="FPrice"></param>
        /// <param name="CorpID"></param>
        /// <param name="FWeixinID"></param>
        /// <param name="FImportsFlag"></param>
        /// <returns></returns>
        public static bool AddCart(long FGoodsID, decimal FQty, decimal FPrice, long CorpID, long FWeixinID, int FImportsFlag = 0)
        {
            // Gets the stored price from pr_wap_GetGoodPrice, which receives the caller's price as
            // @OldPrice. If the cart already holds the goods, the quantity is raised through
            // UpCart; otherwise a new row is inserted. Both paths end in true.
            StringBuilder strSql = new StringBuilder();
            // The insert branch appends its own parameters to this same list, so the insert
            // command also carries these three parameters.
            List<SqlParameter> cmdParms = new List<SqlParameter>() {new SqlParameter("@mGoodID", FGoodsID)
                        ,new SqlParameter("@mCorpID", CorpID) , new SqlParameter("@OldPrice", FPrice)};
            // The procedure must return at least one row, or Rows[0] throws before anything is
            // written; the first column replaces FPrice.
            FPrice = Convert.ToDecimal(DBHelper.GetDataTable("exec pr_wap_GetGoodPrice @mGoodID,@mCorpID,@OldPrice", cmdParms.ToArray(), DBHelper.ConnMaster).Rows[0][0]);
            // GetGoodsQty returns 0 when the goods is not in this user's cart for this
            // corporation, which selects the insert branch.
            decimal _quantity = GetGoodsQty(FGoodsID, FWeixinID, CorpID);
            if (_quantity > 0)
            {
                // Example: 2 already in the cart and FQty 3 gives UpCart(…, 5). UpCart changes
                // only FQty, so the price fetched above is stored only on insert.
                return UpCart(FGoodsID, _quantity + FQty, FWeixinID, CorpID);

            }
            else
            {
                // FDate comes from the database clock; FCheckFlag and FIntegral start at 0, and
                // FImportsFlag marks which purchase area the row belongs to.
                strSql.Append("Insert Into y_Mall_Shopping(FCorpID,FWeixinID,FDate,FGoodsID,FQty,FPrice,\r\n                  FCheckFlag,FIntegral,FImportsFlag) Values(@FCorpID,@FWeixinID,GETDATE(),@FGoodsID,@FQty,@FPrice,0,0,@FImportsFlag)");
                cmdParms.Add(new SqlParameter("@FCorpID", CorpID));
                cmdParms.Add(new SqlParameter("@FWeixinID", FWeixinID));
                cmdParms.Add(new SqlParameter("@FGoodsID", FGoodsID));
                cmdParms.Add(new SqlParameter("@FQty", FQty));
                cmdParms.Add(new SqlParameter("@FPrice", FPrice));
                cmdParms.Add(new SqlParameter("@FImportsFlag", FImportsFlag));
                DBHelper.ExeSQL(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
                return true;
            }
        }
        #endregion

        #region 更新购物车商品
        /// <summary>
        /// 更新购物车商品
        /// </summary>
        /// <returns></returns>
        public static bool UpCart(long FGoodsID, decimal FQty, long FWeixinID, long FCorpID)
        {
            // Sets FQty to the given value outright rather than adding to it, on every row
            // matching user, goods and corporation. If no row matches, nothing changes, but true
            // is still returned.
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            strSql.Append("Update y_Mall_Shopping set FQty = @FQty where FWeixinID = @FWeixinID and FGoodsID = @FGoodsID and FCorpID = @FCorpID");
            cmdParms.Add(new SqlParameter("@FQty", FQty));
            cmdParms.Add(new SqlParameter("@FWeixinID", FWeixinID));
            cmdParms.Add(new SqlParameter("@FGoodsID", FGoodsID));
            cmdParms.Add(new SqlParameter("@FCorpID", FCorpID));
            DBHelper.ExeSQL(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            return true;
        }
        #endregion

        #region 删除购物车商品
        /// <summary>
        /// 删除购物车商品
        /// </summary>
        /// <returns></returns>
        public static bool DelCartGoods(long FEntryID)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            // Removes a cart row by its FEntryID key alone; the user and corporation are not part
            // of the condition.
            strSql.Append("Delete from y_Mall_Shopping where FEntryID = @FEntryID");
            cmdParms.Add(new SqlParameter("@FEntryID", FEntryID));
            DBHelper.ExeSQL(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            return true;
        }
        #endregion

        #region 根据商品ID 查询购物车商品的商品数
        /// <summary>
        /// 购物车中某商品的 商品数
        /// </summary>
        /// <returns></returns>
        public static decimal GetGoodsQty(long FGoodsID, long FWeixinID, long FCorpID)
        {
            // Returns the FQty of the first matching cart row, or 0 when DBHelper.Select returns
            // no rows.
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            strSql.Append("select FQty from y_Mall_Shopping where FWeixinID = @FWeixinID and FGoodsID = @FGoodsID and FCorpID = @FCorpID");
            cmdParms.Add(new SqlParameter("@FWeixinID", FWeixinID));
            cmdParms.Add(new SqlParameter("@FGoodsID", FGoodsID));
            cmdParms.Add(new SqlParameter("@FCorpID", FCorpID));
            ArrayList list = DBHelper.Select(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            if (list.Count > 0)
            {
                Hashtable hashtable = list[0] as Hashtable;
                // Each row from DBHelper.Select is read as a Hashtable keyed by column name, so
                // the value is converted through its string form.
                return Convert.ToDecimal(hashtable["FQty"].ToString());
            }
            return 0;
        }
        #endregion

        #region 取购物车记录
        /// <summary>
        /// FImportFlag 购物区类型
        /// </summary>
        /// <param name="FWeixinID"></param>
        /// <param name="FCorpID"></param>
        /// <returns></returns>
        public static DataTable GetShopCart(long FWeixinID, long FCorpID, int FImportFlag = -1)
        {
            // Lists the user's cart lines for one corporation, joined to goods (inner) and goods
            // detail (left), with RealMoney = FQty × FPrice rounded to two decimals. FThumbImage
            // takes one value that dbo.f_split yields for FProImage and '$', and puts Thumb/ after
            // the /1/ segment, e.g. x/1/a.jpg becomes x/1/Thumb/a.jpg.
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            strSql.Append("select a.FEntryID,a.FCorpID,a.FGoodsID,b.FName,b.FSpec,CONVERT(float,a.FQty) as FQty,a.FIntegral,\r\n            CONVERT(numeric(18,2),a.FPrice) as FPrice,CONVERT(numeric(18,2),b.FPosPrice) as FPosPrice,c.FBulk,\r\n            CONVERT(numeric(18,2),a.FQty * a.FPrice) as RealMoney,b.FImportFlag,isnull(c.FWeight,0) as FWeight,\r\n            (select top 1 REPLACE(col,'/'+CAST(1 as varchar)+'/','/'+CAST(1 as varchar)+'/Thumb/') as tcol from dbo.f_split(c.FProImage,'$')) as FThumbImage\r\n            from y_Mall_Shopping a inner join t_Goods b on a.FGoodsID = b.FItemID left join t_GoodsDetail c on b.FItemID = c.FItemID\r\n            where a.FWeixinID = @FWeixinID and a.FCorpID = @FCorpID");
            cmdParms.Add(new SqlParameter("@FWeixinID", FWeixinID));
            cmdParms.Add(new SqlParameter("@FCorpID", FCorpID));
            // The default -1 means no purchase-area filter; any value of 0 or more keeps only
            // goods whose t_Goods.FImportFlag equals it.
            if (FImportFlag >= 0)
            {
                strSql.Append(" and b.FImportFlag = @FImportFlag");
                cmdParms.Add(new SqlParameter("@FImportFlag", FImportFlag));
            }
            return DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
        }
        #endregion

        #region 取购物车总计金额
        public DataTable SumCartAccount(long FWeixinID, long FCorpID)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            // Yields one row per FImportFlag with Total = sum of FQty × FPrice rounded to two
            // decimals and CountRow = number of cart lines (not units). Example: lines of 2 × 10
            // and 1 × 5 in one area give Total 25 and CountRow 2.
            strSql.Append("select FImportFlag,CONVERT(numeric(18,2),SUM(FQty * FPrice)) as Total,COUNT(FGoodsID) as CountRow\r\n            from t_Goods a inner join y_Mall_Shopping b on a.FItemID = b.FGoodsID where b.FWeixinID = @FWeixinID and b.FCorpID = @FCorpID\r\n            group by a.FImportFlag");
            cmdParms.Add(new SqlParameter("@FWeixinID", FWeixinID));
            cmdParms.Add(new SqlParameter("@FCorpID", FCorpID));
            return DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
        }
        #endregion

        #region 检测购物车商品总数
        public int CartCount(long FWeixinID, long FCorpID)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            strSql.Append("select convert(int, FQty) as CountRow from y_Mall_Shopping where FWeixinID = @FWeixinID and FCorpID = @FCorpID");
            cmdParms.Add(new SqlParameter("@FWeixinID", FWeixinID));
            cmdParms.Add(new SqlParameter("@FCorpID", FCorpID));
            return 0;
        }
        #endregion

        #region 检测是否实名认证过
        public bool ChkRealAuth(long FWeixinID)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            // Real-name status needs a t_MemberWeixin row whose FRealName, FIDNumber, FIDPic1 and
            // FIDPic2 all hold non-blank text; only the first row is examined.
            strSql.Append("select * from t_MemberWeixin where FWeixinID = @FWeixinID");
            cmdParms.Add(new SqlParameter("@FWeixinID", FWeixinID));
            DataTable dtUser = DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            if (dtUser.Rows.Count > 0)
            {
                // A NULL column becomes an empty string through ToString, so it counts as missing
                // here.
                if (!string.IsNullOrWhiteSpace(dtUser.Rows[0]["FRealName"].ToString())
                    && !string.IsNullOrWhiteSpace(dtUser.Rows[0]["FIDNumber"].ToString())
                    && !string.IsNullOrWhiteSpace(dtUser.Rows[0]["FIDPic1"].ToString())
                    && !string.IsNullOrWhiteSpace(dtUser.Rows[0]["FIDPic2"].ToString()))
                {
                    return true;
                }

            }
            return false;
        }
        #endregion

        #region 取支付方式
        public DataTable GetPay()
        {
            StringBuilder strSql = new StringBuilder();
            // Returns every payment method with FStatus = 1; the overload without parameters is
            // used because the query has none.
            strSql.Append("select * from t_Payment_Mall where FStatus = 1");
            return DBHelper.GetDataTable(strSql.ToString(), DBHelper.ConnMaster);
        }
        #endregion

        #region 运费计算接口
        /// <summary>
        /// 运费计算接口
        /// </summary>
        /// <param name="CmpID">物流公司ID</param>
        /// <param name="Pid">省份id</param>
        /// <param name="Cid">城市id</param>
        /// <param name="Aid">区县id</param>
        public static DataTable AccExpMoney(string CmpID, string Pid, string Cid, string Aid, long CorpID)
        {
            // Returns the freight rules of the corporation whose FDeleted is above 0, with a NULL
            // FCalculateType reported as 0.
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            strSql.Append("SELECT FItemID,FBaseQty,FFreight,FOthQty,FOthMoney,FMin,FMax,isnull(FCalculateType,0)as FCalculateType FROM t_Logistical where FCorpID = @FCorpID and FDeleted > 0");
            cmdParms.Add(new SqlParameter("@FCorpID", CorpID));
            return DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
        }
        #endregion

        #region 生成订单
        /// <summary>
        /// 生成订单
        /// </summary>
        /// <param name="_model"></param>
        /// <param name="FWeixinID"></param>
        /// <param name="CorpID"></param>
        /// <param name="goodsSeckillId"></param>
        /// <returns></returns>
        public static bool SaveOrder(y_Mall_Shopping _model, long FWeixinID, long CorpID, string goodsSeckillId, ref long KInterID)
        {
            // Builds an order in two modes. When type is "1" and goodsSeckillId is given, it buys
            // one unit of that seckill detail directly. Otherwise it orders every cart line of the
            // user, corporation and FImportsFlag. All writes are collected in liststrsql and
            // listsqlparams and sent in one batch. KInterID is handed back through ref, and false
            // means nothing from the batch ran.
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            List<object> liststrsql = new List<object>();
            List<object> listsqlparams = new List<object>();
            // MInterID starts as the caller's corporation and is stored as the master FCorpID;
            // FOrderCorpID always keeps CorpID.
            long MInterID = CorpID;
            decimal realMoney = 0;
            strSql = new StringBuilder();
            cmdParms = new List<SqlParameter>();
            strSql.Append("select FStockID from t_Corpration where FItemID = @FCorpID");
            cmdParms.Add(new SqlParameter("@FCorpID", CorpID));
            // The corporation must have a t_Corpration row, or Rows[0] throws; its FStockID is
            // stored on the master row.
            string StockID = DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster).Rows[0]["FStockID"].ToString();

            #region 生成计算订单表头需要使用数据
            strSql = new StringBuilder();
            cmdParms = new List<SqlParameter>();
            DataTable dt = new DataTable();
            // Seckill direct purchase: the row has FQty 1 and uses FSeckillPrce for price,
            // TotalMoney and RealMoney. FSckillDetailID is always filled, so the line takes the
            // guarded seckill path below.
            if(_model.type == "1" && !string.IsNullOrEmpty(goodsSeckillId)) {
                strSql.Append("select g.FSubItemID,gsd.FGoodsID,g.FConvert,g.FName,g.FSpec,1 as FQty,0 as FIntegral,g.FLowestDis,g.FPurPrice,gsd.FSeckillPrce as FPrice,g.FPosPrice,\r\n                      gsd.FSeckillPrce as TotalMoney,gsd.FSeckillPrce as RealMoney,gs.FCorpID,gsd.FSeckillPrce,gsd.FQty as FSeckillQty,gsd.FItemID as FSckillDetailID\r\n                      from t_GoodsSeckillDetail gsd inner join t_Goods g on gsd.FGoodsID = g.FItemID\r\n                      inner join t_GoodsSeckill gs on gsd.FSeckillID = gs.FItemID\r\n                      where gsd.FItemID = @FItemID");
                cmdParms.Add(new SqlParameter("@FItemID", goodsSeckillId));
                dt = DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            } else {
                // Cart purchase: the subquery numbers each goods' seckill details by newest
                // FCreateDate and keeps number 1. That one is used only if it is not deleted and
                // now lies between its start and end dates, so an older active campaign for the
                // same goods is never picked. Lines without a match get NULL seckill columns and
                // are inserted as ordinary lines.
                strSql.Append("select b.FSubItemID,a.FGoodsID,b.FConvert,b.FName,b.FSpec,CONVERT(float,a.FQty) as FQty,a.FIntegral,\r\n                  b.FLowestDis,CONVERT(numeric(18,2),b.FPurPrice) as FPurPrice,CONVERT(numeric(18,2),a.FPrice) as FPrice,\r\n                  CONVERT(numeric(18,2),b.FPosPrice) as FPosPrice,CONVERT(numeric(18,2),b.FPosPrice * a.FQty) as TotalMoney,\r\n                  CONVERT(numeric(18,2),a.FQty * a.FPrice) as RealMoney,b.FCorpID,t.FSeckillPrce,t.FQty as FSeckillQty,t.FSckillDetailID\r\n                  from y_Mall_Shopping a inner join t_Goods b on a.FGoodsID = b.FItemID \r\n                  left join (select * from (select gsd.FItemID as FSckillDetailID,gsd.FGoodsID,gsd.FQty,gsd.FSeckillPrce,gs.FCorpID, gs.FDelete, gs.FStartDate, gs.FEndDate,\r\n                      row_number() over (partition by gsd.FGoodsID order by gs.FCreateDate desc) as group_idx  \r\n                      from t_GoodsSeckillDetail gsd inner join t_GoodsSeckill gs on gsd.FSeckillID = gs.FItemID)t\r\n                      where group_idx = 1 and FDelete > 0 and FStartDate < GETDATE() and FEndDate > GETDATE())t\r\n                      on a.FGoodsID = t.FGoodsID and a.FCorpID = t.FCorpID\r\n                  where a.FWeixinID = @FWeixinID and a.FCorpID = @FCorpID and b.FImportFlag = @FImportFlag ");
                cmdParms.Add(new SqlParameter("@FWeixinID", FWeixinID));
                cmdParms.Add(new SqlParameter("@FCorpID", CorpID));
                cmdParms.Add(new SqlParameter("@FImportFlag", _model.FImportsFlag));
                dt = DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            }
            #endregion
            // Nothing to order means false before any write, and KInterID is still unchanged.
            if (dt == null || !(dt.Rows.Count > 0))
                return false;

            // With type "1" the paid amount is the sum of the rows just read. Otherwise
            // pr_wap_GetTotalAmount computes it for the same user, corporation and purchase area.
            if (_model.type == "1")
            {
                realMoney = Convert.ToDecimal(dt.Compute("sum(RealMoney)",""));
            }
            else
            {
                realMoney = GetTotalAmount(FWeixinID.ToString(), CorpID.ToString(), _model.FImportsFlag.ToString());
            }

            // FAmount is the list-price total. Example: lines FPosPrice 10 × 2 and 5 × 1 give 25,
            // while RealMoney uses the cart price FPrice.
            decimal FAmount = Convert.ToDecimal(dt.Compute("sum(TotalMoney)", ""));
            if (_model.FImportsFlag == 1)
            {
                // For purchase area 1 the order is filed under the goods' own corporation, taken
                // from the first row.
                MInterID = Convert.ToInt64(dt.Rows[0]["FCorpID"]);
            }
            #region 生成订单主表

            strSql = new StringBuilder();
            cmdParms = new List<SqlParameter>();

            // The order date comes from the database server clock, while the bill number below
            // uses the application server's DateTime.Now.
            string FDate = Convert.ToDateTime(DBHelper.GetValue("SELECT GETDATE();", DBHelper.ConnMaster)).ToString("yyyy-MM-dd HH:mm:ss");
            // The key is taken before the insert and is written to the caller's variable even if
            // the method later returns false.
            KInterID = GetMaxAutoID("y_Mall_Master", "KInterID");

            strSql.Append(@"INSERT INTO y_Mall_Master (KInterID,FBillNo,FDate,FWeixinID,FCorpID,FAmount,FRealAmount,FTelephone,FAddress,FConsignee,FMessage,FStateID,FShippingID,FShippingAmt,FDataType,FValidFlag,FBillFlag,FBillType,FPiece,FPayType,FOrderCorpID,FStockID,FPrvID,FCityID,FAreaID,FCouponAmt)
                  values (@KInterID,@FBillNo,@FDate,@FWeixinID,@FCorpID,@FAmount,@FRealAmount,@FTelephone,@FAddress,@FConsignee,
                  @FMessage,0,@FShippingID,@FShippingAmt,5,1,@FBillFlag,@FBillType,@FPiece,0,@FOrderCorpID,@FStockID,@FPrvID,@FCityID,@FAreaID,@FCouponAmt)");
            DateTime dt1 = DateTime.Now;
            cmdParms.Add(new SqlParameter("@KInterID", KInterID));
            // Bill number = last two digits of the year, then month, day, hour and minute without
            // zero padding, then KInterID + 666. Example: KInterID 100 ends the number in 766; the
            // length varies with the date parts.
            cmdParms.Add(new SqlParameter("@FBillNo", string.Format("{0}{1}{2}{3}{4}{5}", dt1.Year.ToString().Substring(2), dt1.Month, dt1.Day, dt1.Hour, dt1.Minute, KInterID + 666)));
            cmdParms.Add(new SqlParameter("@FDate", FDate));
            cmdParms.Add(new SqlParameter("@FWeixinID", FWeixinID));
            cmdParms.Add(new SqlParameter("@FCorpID", MInterID));
            cmdParms.Add(new SqlParameter("@FAmount", FAmount));
            cmdParms.Add(new SqlParameter("@FRealAmount", realMoney));

            cmdParms.Add(new SqlParameter("@FTelephone", _model.FTelephone));
            cmdParms.Add(new SqlParameter("@FAddress", _model.FAddress));
            cmdParms.Add(new SqlParameter("@FConsignee", _model.FConsignee));
            cmdParms.Add(new SqlParameter("@FMessage", _model.FMessage));
            cmdParms.Add(new SqlParameter("@FShippingID", _model.FShippingID));
            cmdParms.Add(new SqlParameter("@FShippingAmt", _model.FShippingAmt));
            cmdParms.Add(new SqlParameter("@FBillFlag", _model.FBillFlag));
            cmdParms.Add(new SqlParameter("@FBillType", _model.FImportsFlag));
            // FPiece counts order lines, not units.
            cmdParms.Add(new SqlParameter("@FPiece", dt.Rows.Count));
            cmdParms.Add(new SqlParameter("@FOrderCorpID", CorpID));
            cmdParms.Add(new SqlParameter("@FStockID", StockID));

            cmdParms.Add(new SqlParameter("@FCouponAmt", _model.FCouponMoney));

            cmdParms.Add(new SqlParameter("@FPrvID", _model.FPrvID));
            cmdParms.Add(new SqlParameter("@FCityID", _model.FCityID));
            cmdParms.Add(new SqlParameter("@FAreaID", _model.FAreaID));
            // The master insert is queued first; every detail and payment row refers to it through
            // KInterID.
            liststrsql.Add(strSql);
            listsqlparams.Add(cmdParms.ToArray());
            #endregion
            #region 生成订单明细表详细数据数据
            // Entry numbers start at 1 and follow the row order of dt.
            int id = 1;
            foreach (DataRow dr in dt.Rows)
            {
                // FSckillDetailID is empty for a NULL value, so only lines with a seckill match
                // take this path.
                if(!string.IsNullOrEmpty(dr["FSckillDetailID"].ToString()))
                {
                    // The seckill stock read above must be positive. Otherwise the method returns
                    // false before the batch runs, so no row of this order is written.
                    if(Convert.ToDecimal(dr["FSeckillQty"]) <= 0)
                    {
                        return false;
                    }
                    strSql = new StringBuilder();
                    cmdParms = new List<SqlParameter>();
                    // The insert runs only if the seckill detail's stock at execution time is at
                    // least the ordered quantity. Otherwise this line is skipped inside the batch
                    // while the other statements still run.
                    strSql.Append(@"Declare @qty decimal(18,4)
                              select @qty = FQty from t_GoodsSeckillDetail where FItemID = @FSckillDetailID
                              if(@qty >= @FQty)
                               INSERT INTO y_Mall_Detail (MInterID,mEntryNo,mFGoodID,mFSubItemID,mFConvert,mFQty,mFPrice,
                                              mFActualPrice,mFDiscount,mFAmount,mFRealAmount,mFCostPrice,mFQtySend,mFLargessFlag) 
                                              values (@MInterID,@mEntryNo,@mFGoodID,@mFSubItemID,@mFConvert,@mFQty,@mFPrice,@mFActualPrice,@mFDiscount,
                                              @mFAmount,@mFRealAmount,@mFCostPrice,@mFQtySend,@mFLargessFlag)");
                    cmdParms.Add(new SqlParameter("@FQty", dr["FQty"].ToString()));
                    cmdParms.Add(new SqlParameter("@FSckillDetailID", dr["FSckillDetailID"].ToString()));
                    cmdParms.Add(new SqlParameter("@MInterID", KInterID));
                    cmdParms.Add(new SqlParameter("@mEntryNo", id));
                    cmdParms.Add(new SqlParameter("@mFGoodID", dr["FGoodsID"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFSubItemID", dr["FSubItemID"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFConvert", dr["FConvert"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFQty", dr["FQty"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFPrice", dr["FPosPrice"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFActualPrice", dr["FPrice"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFDiscount", dr["FLowestDis"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFAmount", dr["TotalMoney"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFRealAmount", dr["RealMoney"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFCostPrice", dr["FPurPrice"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFQtySend", dr["FQty"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFLargessFlag", "0"));
                    id++;
                    liststrsql.Add(strSql);
                    listsqlparams.Add(cmdParms.ToArray());
                    strSql = new StringBuilder();
                    cmdParms = new List<SqlParameter>();
                    // Queued right after the detail insert. The FQty >= @FQty condition keeps the
                    // stock from going below zero.
                    strSql.Append("update t_GoodsSeckillDetail set FQty = FQty - @FQty where FItemID = @FSckillDetailID and FQty >= @FQty");
                    cmdParms.Add(new SqlParameter("@FQty", dr["FQty"].ToString()));
                    cmdParms.Add(new SqlParameter("@FSckillDetailID", dr["FSckillDetailID"].ToString()));
                    liststrsql.Add(strSql);
                    listsqlparams.Add(cmdParms.ToArray());
                }
                else
                {
                    strSql = new StringBuilder();
                    cmdParms = new List<SqlParameter>();
                    // Ordinary lines are always stored with the gift flag "0".
                    string FLargessFlag = "0";
                    strSql.Append(@"INSERT INTO y_Mall_Detail (MInterID,mEntryNo,mFGoodID,mFSubItemID,mFConvert,mFQty,mFPrice,
                      mFActualPrice,mFDiscount,mFAmount,mFRealAmount,mFCostPrice,mFQtySend,mFLargessFlag) 
                      values (@MInterID,@mEntryNo,@mFGoodID,@mFSubItemID,@mFConvert,@mFQty,@mFPrice,@mFActualPrice,@mFDiscount,
                      @mFAmount,@mFRealAmount,@mFCostPrice,@mFQtySend,@mFLargessFlag)");
                    cmdParms.Add(new SqlParameter("@MInterID", KInterID));
                    cmdParms.Add(new SqlParameter("@mEntryNo", id));
                    cmdParms.Add(new SqlParameter("@mFGoodID", dr["FGoodsID"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFSubItemID", dr["FSubItemID"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFConvert", dr["FConvert"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFQty", dr["FQty"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFPrice", dr["FPosPrice"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFActualPrice", dr["FPrice"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFDiscount", dr["FLowestDis"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFAmount", dr["TotalMoney"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFRealAmount", dr["RealMoney"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFCostPrice", dr["FPurPrice"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFQtySend", dr["FQty"].ToString()));
                    cmdParms.Add(new SqlParameter("@mFLargessFlag", FLargessFlag));
                    id++;
                    liststrsql.Add(strSql);
                    listsqlparams.Add(cmdParms.ToArray());
                }
            }
            #endregion
            //插入付款方式
            strSql = new StringBuilder();
            cmdParms = new List<SqlParameter>();
            strSql.Append(@"Insert Into y_Mall_Payment(MInterID,FPayID,FPayAmount,FCutIntegral,FPayRealAmount,FCouponMoney,
                  FCouponID) values (@MInterID,@FPayID,@FPayAmount,@m_FCutIntegral,@FPayRealAmount,@FCouponMoney,@FCouponID)");
            // No points are deducted; the column is always written as 0.
            int m_FCutIntegral = 0;
            cmdParms.Add(new SqlParameter("@MInterID", KInterID));
            cmdParms.Add(new SqlParameter("@FPayID", _model.FPayID));
            cmdParms.Add(new SqlParameter("@m_FCutIntegral", m_FCutIntegral));
            // The coupon counts only when both its amount and its ID are positive. Example:
            // realMoney 100, coupon 20, shipping 8 gives FPayRealAmount 88. With realMoney 10,
            // coupon 20 and shipping 5 the result −5 is clamped to 0. FPayAmount uses FAmount and
            // is not clamped.
            if (_model.FCouponMoney > 0 && _model.FCouponID > 0)
            {
                decimal m_FPayRealAmt = realMoney - _model.FCouponMoney + _model.FShippingAmt;
                cmdParms.Add(new SqlParameter("@FPayAmount", FAmount - _model.FCouponMoney + _model.FShippingAmt));
                cmdParms.Add(new SqlParameter("@FPayRealAmount", (m_FPayRealAmt > 0) ? m_FPayRealAmt : 0));
                cmdParms.Add(new SqlParameter("@FCouponMoney", _model.FCouponMoney));
                cmdParms.Add(new SqlParameter("@FCouponID", _model.FCouponID));
            }
            else
            {
                // Without a valid coupon, coupon money and ID are stored as 0, and the paid amount
                // is the goods amount plus shipping.
                int _cpmoney = 0;
                int _cpid = 0;
                decimal m_FPayRealAmt = realMoney + _model.FShippingAmt;
                cmdParms.Add(new SqlParameter("@FPayAmount", FAmount + _model.FShippingAmt));
                cmdParms.Add(new SqlParameter("@FPayRealAmount", (m_FPayRealAmt > 0) ? m_FPayRealAmt : 0));
                cmdParms.Add(new SqlParameter("@FCouponMoney", _cpmoney));
                cmdParms.Add(new SqlParameter("@FCouponID", _cpid));
            }
            liststrsql.Add(strSql);
            listsqlparams.Add(cmdParms.ToArray());
            //优惠劵处理
            if (_model.FCouponMoney > 0 && _model.FCouponID > 0)
            {
                strSql = new StringBuilder();
                cmdParms = new List<SqlParameter>();
                // Marks the coupon used in the same batch, so it changes only if the batch runs.
                strSql.Append("Update y_CouponSend set FStatus = 1 where FItemID = @FItemID");
                cmdParms.Add(new SqlParameter("@FItemID", _model.FCouponID));
                liststrsql.Add(strSql);
                listsqlparams.Add(cmdParms.ToArray());
            }
            //删除购物车记录（秒杀直接购买不经购物车）
            if (!(_model.type == "1" && !string.IsNullOrEmpty(goodsSeckillId)))
            {
                strSql = new StringBuilder();
                cmdParms = new List<SqlParameter>();
                strSql.Append(@"delete from y_Mall_Shopping where FEntryID in (select a.FEntryID from y_Mall_Shopping a inner join t_Goods b 
                  on a.FGoodsID = b.FItemID where a.FWeixinID = @FWeixinID and a.FCorpID = @FCorpID and b.FImportFlag = @FImportFlag)");
                cmdParms.Add(new SqlParameter("@FWeixinID", FWeixinID));
                cmdParms.Add(new SqlParameter("@FCorpID", CorpID));
                cmdParms.Add(new SqlParameter("@FImportFlag", _model.FImportsFlag));
                liststrsql.Add(strSql);
                listsqlparams.Add(cmdParms.ToArray());
            }
            // Runs every queued statement in order: master, details with seckill stock updates,
            // payment, coupon, cart delete.
            bool _flag = DBHelper.BatchExecuteBySql(liststrsql.ToArray(), listsqlparams.ToArray(), DBHelper.ConnMaster);
            //货品库存重算
            if (_flag)
            {
                strSql = new StringBuilder();
                // Runs only after the batch reports success, as its own call; the long key is
                // formatted straight into the statement text.
                strSql.AppendFormat("Exec pr_wap_SetMallBillData {0}", KInterID);
                DBHelper.ExeSQL(strSql.ToString(), DBHelper.ConnMaster);
                strSql = new StringBuilder();
                cmdParms = new List<SqlParameter>();
                liststrsql = new List<object>();
                listsqlparams = new List<object>();
                return true;
            }
            else
            {
                strSql = new StringBuilder();
                cmdParms = new List<SqlParameter>();
                liststrsql = new List<object>();
                listsqlparams = new List<object>();
                return false;
            }
        }
        #endregion

        #region 取订单支付凭证
        public static DataTable Get_Mall_Payment(long KInterID)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            // Inner joins mean an order appears only with a payment row whose FPayID exists in
            // t_Payment_Mall. FDate uses style 120, i.e. yyyy-mm-dd hh:mi:ss.
            strSql.Append(@"select a.KInterID,a.FConsignee,a.FTelephone,a.FAddress,CONVERT(numeric(18,2),c.FPayRealAmount) as FPayRealAmount,
                 CONVERT(nvarchar(18),a.FDate,120) as FDate,d.FName as PayName,c.FPayID,a.FPiece,a.FPayType,a.FBillNo
                 from y_Mall_Master a inner join y_Mall_Payment c
                 on a.KInterID = c.MInterID inner join t_Payment_Mall d on c.FPayID = d.FItemID where a.KInterID = @KInterID");
            cmdParms.Add(new SqlParameter("@KInterID", KInterID));
            return DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
        }
        #endregion

        #region 取订单
        public static DataTable Get_Order_Payment(long weiXinId, long fCorpId, int pageIndex, int pageSize, T_OrderList model, string buy = "")
        {
            // Builds a condition fragment that pr_wap_GetOrderList receives as @mConditon,
            // together with paging, user and corporation. The aliases a and c refer to tables in
            // the procedure's own query.
            string str = "";
            //付款方式，现在只有货到付款
            if (model.StateID != -1)
            {
                // StateID -1 adds no pay-type or state filter. 0 yields FPayType = 0 and FStateID
                // = 0. A positive value such as 3 yields FPayType = 1 and FStateID = 3. Values
                // below -1 filter only on FPayType = 0.
                str += $" and c.FPayType = {((model.StateID > 0)? 1: 0) }";
            }
            //订单状态，所有，待付款，待审核，已完成
            if (model.StateID >= 0)
            {
                str += $" and c.FStateID = {model.StateID}";
            }
            if (buy == "0")//普通商品不显示未审核订单
            {
                // buy "0" adds FStateID <> 0, which drops orders still in state 0 from the list.
                str += $" and c.FStateID <> {buy}";
            }
            //搜索商品需要筛选
            if (model.GoodsID > 0)
            {
                // Keeps orders that have at least one detail line for the given goods.
                str += $" and a.MInterID in (select MInterID from y_Mall_Detail where mFGoodID = {model.GoodsID})";
            }
            //模糊查询
            DateTime bgDate, enDate;
            if (!string.IsNullOrWhiteSpace(model.BgDate) && !string.IsNullOrWhiteSpace(model.EnDate)
                && DateTime.TryParse(model.BgDate, out bgDate) && DateTime.TryParse(model.EnDate, out enDate))
            {
                // Both dates must be present and parse. The comparison uses the first ten
                // characters of the style-120 date, so both end days are included in full.
                str += $" and LEFT(CONVERT(varchar(16),c.FDate,120),10) between '{bgDate:yyyy-MM-dd}' and '{enDate:yyyy-MM-dd}'";
            }
            //商品类型
            if (model.FBillType >= 0)
            {
                // FBillType holds the purchase area that SaveOrder writes from FImportsFlag; a
                // negative value means no filter.
                str += $" and c.FBillType = {model.FBillType}";
            }
            List<SqlParameter> cmdParms = new List<SqlParameter>() { new SqlParameter("@mPageSize", pageSize),
                        new SqlParameter("@mPageIndex", pageIndex),
                        new SqlParameter("@mWeiXinID", weiXinId),
                        new SqlParameter("@mCorpID", fCorpId) ,
                        new SqlParameter("@mConditon", str)};
            return DBHelper.GetDataTable("pr_wap_GetOrderList @mPageSize ,@mPageIndex ,@mWeiXinID ,@mCorpID,@mConditon", cmdParms.ToArray(), DBHelper.ConnMaster);
        }
        #endregion

        #region 取订单明细
        public static DataTable Get_Mall_Detail(long MInterID)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            // Uses the same thumbnail expression as GetShopCart; the inner join to t_goods keeps
            // only lines whose goods still exist.
            strSql.Append(@"select a.MEntryID,a.mFGoodID,a.mFSubItemID,a.mFQty,a.mFPrice,a.mFActualPrice,a.mFAmount,a.mFRealAmount,b.FName,b.FSpec,
             (select top 1 REPLACE(col,'/'+CAST(1 as varchar)+'/','/'+CAST(1 as varchar)+'/Thumb/') as tcol from dbo.f_split(c.FProImage,'$')) as FThumbImage
             from y_Mall_Detail a inner join t_goods b on a.mFGoodID = b.FItemid left join t_GoodsDetail c on b.FItemID = c.FItemID
             where a.MInterID = @MInterID");
            cmdParms.Add(new SqlParameter("@MInterID", MInterID));

            return DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
        }
        #endregion

        #region 取消订单
        public static bool CancelOrder(long KInterID)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            // Only the master row is deleted here. Any exception from the call is caught and
            // reported as false.
            strSql.Append("Delete from y_Mall_Master where KInterID = @KInterID");
            cmdParms.Add(new SqlParameter("@KInterID", KInterID));

            try
            {
                DBHelper.ExeSQL(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region 检查是否可以能取消订单
        public static bool IsCanCancelOrder(long KInterID)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            // Cancelling is allowed only when FCheckFlag reads back as the text "True", which is
            // how a set bit value prints. A missing order, false or NULL gives false.
            strSql.Append("select FCheckFlag from y_Mall_Master where KinterID = @KInterID");
            cmdParms.Add(new SqlParameter("@KInterID", KInterID));
            DataTable dt = DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            if (dt != null && dt.Rows.Count > 0)
            {
                if (dt.Rows[0]["FCheckFlag"].ToString() == "True")
                    return true;
                else
                    return false;
            }
            return false;
        }
        #endregion

        #region 修改订单状态
        public static bool UpdateOrderState(string paymentId, string state)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            //在线支付为提交状态
            strSql.Append(@"select mp.FPayID 
                           from y_Mall_Master mm inner join y_Mall_Payment mp on mm.KInterID=mp.MInterID
                           where mm.KInterID = @KInterID");
            // paymentId is used as the order key KInterID.
            cmdParms.Add(new SqlParameter("@KInterID", paymentId));
            DataTable dt = DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Any payment method other than "6" replaces the requested state with "10".
                // Without a payment row the requested state is kept.
                if (dt.Rows[0]["FPayID"].ToString() != "6")
                {
                    state = "10";
                }
            }
            strSql = new StringBuilder();
            cmdParms = new List<SqlParameter>();
            // The update runs whatever the lookup found, and true is returned without checking how
            // many rows changed.
            strSql.Append("update y_Mall_Master set FStateID = @FStateID where KInterID = @KInterID");
            cmdParms.Add(new SqlParameter("@FStateID", state));
            cmdParms.Add(new SqlParameter("@KInterID", paymentId));
            DBHelper.ExeSQL(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            return true;
        }
        #endregion

        #region 取订单详细物流，收货信息
        public static DataTable GetOrderDetail(long corpId, string orderId, long weixinId)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            // Returns the order only when it belongs to the given user. The inner join to
            // t_BillState drops orders whose state has no entry, and one output row appears per
            // payment row.
            strSql.Append(@"SELECT a.FCorpID,a.KInterID,a.FConsignee,a.FBillNo,a.FRealAmount, a.FAddress, a.FTelephone,a.FCouponAmt,a.FShippingAmt, a.FMessage, a.FStateID, a.FShippingID, a.FExpressNumber, a.FPayDate,
                                 b.FName, c.FCourierNumber,bs.FName as FStateName,
                                payment.FCouponMoney
                                 FROM         y_Mall_Master AS a LEFT OUTER JOIN
                                                       t_Logistical AS b ON a.FExpressName = b.FItemID LEFT OUTER JOIN
                                                       t_Delivery AS c ON a.FExpressNumber = c.FItemID inner join 
                                                       t_BillState bs on a.FStateID = bs.FItemID
                                 LEFT OUTER JOIN   y_Mall_Payment AS payment ON a.KInterID = payment.MInterID 
                                 WHERE     a.KInterID = @KInterID and a.FWeixinID = @FWeixinID");
            cmdParms.Add(new SqlParameter("@KInterID", orderId));
            cmdParms.Add(new SqlParameter("@FWeixinID", weixinId));
            return DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
        }
        #endregion

        #region 判断物流方式是否为门店自提
        public static bool IsPinkage(long corpId)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            // True when any freight rule of the corporation has FIsPinkage = 1.
            strSql.Append("SELECT FIsPinkage FROM t_Logistical where FCorpID = @FItemID and FIsPinkage = 1");
            cmdParms.Add(new SqlParameter("@FItemID", corpId));
            DataTable dt = DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            if (dt != null && dt.Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region 计算购物车金额
        public static decimal GetTotalAmount(string weiXinId, string corpId, string importsFlag)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            // The procedure must return at least one row; its first value becomes the amount, and
            // an empty result makes Rows[0] throw.
            strSql.Append("exec pr_wap_GetTotalAmount @FWeixinID,@FCorpID,@FImportFlag");
            cmdParms.Add(new SqlParameter("@FWeixinID", weiXinId));
            cmdParms.Add(new SqlParameter("@FCorpID", corpId));
            cmdParms.Add(new SqlParameter("@FImportFlag", importsFlag));
            DataTable dt = DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            return Convert.ToDecimal(dt.Rows[0][0]);
        }
        #endregion

        #region 调用支付参数
        public static void LoadWxPayPara(string corpId)
        {
            // An empty or null corpId is treated as corporation "1".
            if (string.IsNullOrEmpty(corpId)) corpId = "1";
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> cmdParms = new List<SqlParameter>();
            // First looks for the corporation's row with an APPID longer than 15 characters. If
            // none exists, it reads corporation 1's row without that length check.
            strSql.Append("select * from T_WxPayPara where FCorpID = @FCorpID and Len(APPID) > 15");
            cmdParms.Add(new SqlParameter("@FCorpID", corpId));
            DataTable payDt = DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            if (payDt.Rows.Count == 0)
            {
                strSql = new StringBuilder();
                cmdParms = new List<SqlParameter>();
                strSql.Append("select * from T_WxPayPara where FCorpID = @FCorpID");
                cmdParms.Add(new SqlParameter("@FCorpID", 1));
                payDt = DBHelper.GetDataTable(strSql.ToString(), cmdParms.ToArray(), DBHelper.ConnMaster);
            }
        }
        #endregion

        #region 获取MaxAutoID
        public static long GetMaxAutoID(string strTablename, string strFieldname)
        {
            // pr_bi_GetMaxAutoIDEx must return at least one row, or the [0] index throws. FLastID
            // is used only if it arrives as a boxed long; a NULL value or another numeric type
            // becomes null, and 1 is returned. Example: FLastID 57 returns 57.
            List<SqlParameter> cmdParms = new List<SqlParameter>()
            {
                new SqlParameter("@strTablename", strTablename),
                new SqlParameter("@strFieldname", strFieldname)
            };
            var skeys = (DBHelper.Select("exec  pr_bi_GetMaxAutoIDEx @strTablename,@strFieldname", cmdParms.ToArray(), DBHelper.ConnMaster)[0] as Hashtable)?[
                "FLastID"] as long?;
            return  skeys == null ? 1 : skeys.Value;
        }
        #endregion
    }
}

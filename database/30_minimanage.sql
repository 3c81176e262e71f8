-- The shop manager's mini-program (MiniManage controller).

-- The shops of an owner (the owner's corp and its branches), by name.
CREATE PROCEDURE pr_bi_GetShopList
    @mOwnerID INT, @mName VARCHAR(100), @mPageSize INT, @mPageIndex INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY c.FItemID) AS FRow, COUNT(*) OVER () AS FRowCount,
            c.FItemID, c.FNumber, c.FName, c.FManager, c.FAddress, c.FStockID, c.FParentID, c.FEndTime,
            (SELECT MIN(u.FItemID) FROM t_User u WHERE u.FCorpID = c.FItemID AND u.FDeleted > 0) AS FUserID
        FROM t_Corpration c
        WHERE @mOwnerID > 0 AND (c.FItemID = @mOwnerID OR c.FParentID = @mOwnerID) AND (@mName = '' OR c.FName LIKE '%' + @mName + '%')
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- A corp's members, by class and by number, name or phone; paged, 0-based. The other arguments
-- are filters the callers leave at their defaults.
CREATE PROCEDURE pr_bi_GetMemberList
    @mPageSize INT, @mPageIndex INT, @mClassID BIGINT, @mNumber VARCHAR(100), @mCorpID BIGINT, @mRankID BIGINT, @mSex INT, @mState INT,
    @mDate1 VARCHAR(20), @mDate2 VARCHAR(20), @mType INT, @mPhone VARCHAR(20)
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY m.FItemID) AS FRow, COUNT(*) OVER () AS FRowCount,
            m.FItemID, m.FNumber, m.FName, m.FPhone, m.FClassID, c.FName AS FClassName, m.FDiscount, m.FPoint, m.FAmount, d.FSex, d.FBirthday
        FROM t_Member m LEFT JOIN t_MemberDetail d ON d.FItemID = m.FItemID LEFT JOIN t_MemberClass c ON c.FItemID = m.FClassID
        WHERE m.FCorpID = @mCorpID AND m.FDeleted > 0 AND (@mClassID = 0 OR m.FClassID = @mClassID)
            AND (@mNumber = '' OR m.FNumber LIKE '%' + @mNumber + '%' OR m.FName LIKE '%' + @mNumber + '%' OR m.FPhone LIKE '%' + @mNumber + '%')
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- One member of a corp with its details.
CREATE PROCEDURE pr_bi_GetMemberInfo
    @FCorpID BIGINT, @FItemID BIGINT
AS
BEGIN
    SELECT m.FItemID, m.FNumber, m.FName, m.FPhone, m.FClassID, c.FName AS FClassName, m.FDiscount, m.FPoint, m.FAmount,
        d.FSex, d.FBirthday, d.FEmail, d.FAddress, d.FStartTime, d.FEndTime, d.FSheFlag, d.FSheAmount
    FROM t_Member m LEFT JOIN t_MemberDetail d ON d.FItemID = m.FItemID LEFT JOIN t_MemberClass c ON c.FItemID = m.FClassID
    WHERE m.FCorpID = @FCorpID AND m.FItemID = @FItemID
END
GO

-- A corp's goods by number or barcode (@mNumber) or name (@mName), and class; paged, 0-based.
CREATE PROCEDURE pr_bi_GetGoodsList
    @mPageSize INT, @mPageIndex INT, @mCorpID BIGINT, @mClassID BIGINT, @mNumber VARCHAR(100), @mType INT, @mName VARCHAR(100)
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY g.FItemID) AS FRow, COUNT(*) OVER () AS FRowCount,
            g.FItemID, g.FNumber, g.FCode, g.FName, g.FSpec, g.FUnitName, g.FClassID, c.FName AS FClassName, g.FPurPrice, g.FPosPrice,
            g.FSelPrice, d.FGoodImg
        FROM t_Goods g LEFT JOIN t_GoodsDetail d ON d.FItemID = g.FItemID LEFT JOIN t_GoodsClass c ON c.FItemID = g.FClassID
        WHERE g.FCorpID = @mCorpID AND g.FDeleted > 0 AND (@mClassID = 0 OR g.FClassID = @mClassID)
            AND ((@mNumber = '' AND @mName = '') OR g.FNumber LIKE '%' + @mNumber + '%' OR g.FCode LIKE '%' + @mNumber + '%' OR g.FName LIKE '%' + @mName + '%')
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- One goods item of a corp, with its images ('$'-separated FProImage).
CREATE PROCEDURE pr_bi_GetGoodsInfo
    @FCorpID BIGINT, @FItemID BIGINT
AS
BEGIN
    SELECT g.FItemID, g.FNumber, g.FCode, g.FName, g.FSpec, g.FUnitName, g.FClassID, c.FName AS FClassName, g.FPurPrice, g.FPosPrice,
        g.FSelPrice, g.FVipPrice, g.FMallPrice, g.FRmoPrice, g.FPoint, g.FPriceType, g.FSupplyItemID AS FSupplierID, s.FName AS FSupplierName,
        g.FHome, g.FLife, g.FWeighPlu, g.FDeleted, d.FGoodImg, d.FProImage
    FROM t_Goods g LEFT JOIN t_GoodsDetail d ON d.FItemID = g.FItemID LEFT JOIN t_GoodsClass c ON c.FItemID = g.FClassID
        LEFT JOIN t_Supplier s ON s.FItemID = g.FSupplyItemID
    WHERE g.FCorpID = @FCorpID AND g.FItemID = @FItemID
END
GO

-- A corp's suppliers by name or number; paged, 0-based.
CREATE PROCEDURE pr_bi_GetSupplierList
    @mPageSize INT, @mPageIndex INT, @mCorpID BIGINT, @mName VARCHAR(100)
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY FItemID) AS FRow, COUNT(*) OVER () AS FRowCount,
            FItemID, FNumber, FName, FPhone, FContacts, FAddress, FRemark
        FROM t_Supplier
        WHERE FCorpID = @mCorpID AND FDeleted > 0 AND (@mName = '' OR FName LIKE '%' + @mName + '%' OR FNumber LIKE '%' + @mName + '%')
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- Base data of every type the manager picks from, by the type numbers the code deletes them by
-- (MiniMngCommon.GetErpController): 1 goods class, 2 member class, 3 supplier, 4 member rank,
-- 5 goods, 6 member, 7 time-card class, 8 employee, 9 user, 10 shop, 11 time card.
CREATE VIEW v_BaseItem AS
    SELECT 1 AS FType, FItemID, FNumber, FName, FParentID AS FClassID, FCorpID, FDeleted FROM t_GoodsClass
    UNION ALL SELECT 2, FItemID, FNumber, FName, FParentID, FCorpID, FDeleted FROM t_MemberClass
    UNION ALL SELECT 3, FItemID, FNumber, FName, 0, FCorpID, FDeleted FROM t_Supplier
    UNION ALL SELECT 4, FItemID, FNumber, FName, FClassID, FCorpID, FDeleted FROM t_MemberRank
    UNION ALL SELECT 5, FItemID, FNumber, FName, FClassID, FCorpID, FDeleted FROM t_Goods
    UNION ALL SELECT 6, FItemID, FNumber, FName, FClassID, FCorpID, FDeleted FROM t_Member
    UNION ALL SELECT 7, FItemID, FNumber, FName, FClassID, FCorpID, FDeleted FROM t_MemberTimeClass
    UNION ALL SELECT 8, FItemID, FNumber, FName, 0, FCorpID, FDeleted FROM t_Employee
    UNION ALL SELECT 9, FItemID, FNumber, FName, FClassID, FCorpID, FDeleted FROM t_User
    UNION ALL SELECT 10, FItemID, FNumber, FName, FParentID, CASE WHEN FParentID > 0 THEN FParentID ELSE FItemID END, 1 FROM t_Corpration
    UNION ALL SELECT 11, FItemID, FNumber, FName, FClassID, FCorpID, FDeleted FROM t_MemberTime
GO

-- A corp's base items of a type, by name or number and class (0 for all); paged, 0-based.
CREATE PROCEDURE pr_bi_GetBaseItemList
    @mPageSize INT, @mPageIndex INT, @mCorpID INT, @mBillType VARCHAR(10), @mName VARCHAR(100), @mClassID INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY FItemID) AS FRow, COUNT(*) OVER () AS FRowCount, FItemID, FNumber, FName, FClassID
        FROM v_BaseItem
        WHERE FType = CAST(@mBillType AS INT) AND FCorpID = @mCorpID AND FDeleted > 0 AND (@mClassID = 0 OR FClassID = @mClassID)
            AND (@mName = '' OR FName LIKE '%' + @mName + '%' OR FNumber LIKE '%' + @mName + '%')
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- The pick-list of a type under a parent class (@mClassID), as pr_bi_GetBaseItemList.
CREATE PROCEDURE pr_ic_SelectItems
    @mPageSize INT, @mPageIndex INT, @mCorpID INT, @mBillType VARCHAR(10), @mName VARCHAR(100), @mClassID INT
AS
    EXEC pr_bi_GetBaseItemList @mPageSize, @mPageIndex, @mCorpID, @mBillType, @mName, @mClassID
GO

-- Goods orders placed with a platform corp (y_Pra_Master, @mBillType 10) by itself and its branch
-- shops, by date, shop (@mStockID, a shop's corp or stock; 0 for all), bill number and state
-- (@mBillStateID -1 for all, else FCheckFlag: 0 draft, 1 approved, 2 done, 98 rejected, 99 void).
-- The dates come with the times 00:00:01 and 23:59:59 and are taken as whole days.
CREATE PROCEDURE pr_Rpt_GetBllList_MallOd
    @mPageSize INT, @mPageIndex INT, @mDate1 VARCHAR(20), @mDate2 VARCHAR(20), @mCorpID BIGINT, @mCheckFlag INT, @mBillType INT,
    @mStockID INT, @mObjectID INT, @mBillNo VARCHAR(50), @mBillStateID INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY m.FDate DESC, m.KInterID DESC) AS FRow, COUNT(*) OVER () AS FRowCount,
            m.KInterID, m.FBillNo, m.FDate, m.FCorpID, c.FName AS FCorpName, m.FRStockID, m.FAmount, m.FRemark, m.FCheckFlag,
            CASE m.FCheckFlag WHEN 0 THEN N'草稿' WHEN 1 THEN N'已审核' WHEN 2 THEN N'已完成' WHEN 98 THEN N'已驳回' ELSE N'已作废' END AS FStateName
        FROM y_Pra_Master m INNER JOIN t_Corpration c ON c.FItemID = m.FCorpID
        WHERE @mCorpID > 0 AND (m.FCorpID = @mCorpID OR c.FParentID = @mCorpID) AND m.FDataType = @mBillType
            AND m.FDate >= LEFT(@mDate1, 10) AND m.FDate < DATEADD(day, 1, LEFT(@mDate2, 10))
            AND (@mStockID = 0 OR m.FCorpID = @mStockID OR m.FRStockID = @mStockID)
            AND (@mBillNo = '' OR m.FBillNo LIKE '%' + @mBillNo + '%')
            AND (@mBillStateID = -1 OR m.FCheckFlag = @mBillStateID)
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- Goods to put on a bill, with the corp's stock of each; by number, barcode or name (@mNumber),
-- or one item (@mFItemID > 0); paged, 0-based.
CREATE PROCEDURE pr_ic_GetBillGoods
    @mPageSize INT, @mPageIndex INT, @mCorpID INT, @mStockID BIGINT, @mBillType INT, @mClassID BIGINT, @mNumber VARCHAR(100),
    @mState INT, @mObjectID BIGINT, @mFItemID BIGINT, @mFromType INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY g.FItemID) AS FRow, COUNT(*) OVER () AS FRowCount,
            g.FItemID, g.FNumber, g.FCode, g.FName, g.FSpec, g.FUnitName, g.FPurPrice, g.FSelPrice,
            (SELECT ISNULL(SUM(q.FQty), 0) FROM t_StockQty q WHERE q.FCorpID = @mCorpID AND q.FGoodsID = g.FItemID) AS FStockQty
        FROM t_Goods g
        WHERE g.FCorpID = @mCorpID AND g.FDeleted > 0 AND (@mFItemID = 0 OR g.FItemID = @mFItemID)
            AND (@mNumber = '' OR g.FNumber LIKE '%' + @mNumber + '%' OR g.FCode LIKE '%' + @mNumber + '%' OR g.FName LIKE '%' + @mNumber + '%')
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- Warehouse bills (y_Ins_Master, saved by the ERP) of a type (0 for all), by date, audit flag
-- (-1 for all) and bill number; paged, 0-based.
CREATE PROCEDURE pr_Rpt_GetBllList_Ins
    @mPageSize INT, @mPageIndex INT, @mDate1 VARCHAR(20), @mDate2 VARCHAR(20), @mCorpID BIGINT, @mCheckFlag INT, @mBillType INT,
    @mStockID INT, @mObjectID INT, @mBillNo VARCHAR(50)
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY m.FDate DESC, m.KInterID DESC) AS FRow, COUNT(*) OVER () AS FRowCount,
            m.KInterID, m.FBillNo, m.FDate, m.FDataType, m.FSupplyID, s.FName AS FSupplyName, m.FAmount, m.FRemark, m.FCheckFlag
        FROM y_Ins_Master m LEFT JOIN t_Supplier s ON s.FItemID = m.FSupplyID
        WHERE m.FCorpID = @mCorpID AND (@mBillType = 0 OR m.FDataType = @mBillType) AND (@mCheckFlag = -1 OR m.FCheckFlag = @mCheckFlag)
            AND (@mDate1 = '' OR m.FDate >= @mDate1) AND (@mDate2 = '' OR m.FDate < DATEADD(day, 1, @mDate2))
            AND (@mBillNo = '' OR m.FBillNo LIKE '%' + @mBillNo + '%')
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- Audits a warehouse bill once and books it on its stock: type 2 (stock out) takes the goods out,
-- every other type puts them in. Answers the bill's KInterID, or -1 with the reason in FStatus.
CREATE PROCEDURE pr_ic_CheckBillData
    @mKInterID BIGINT, @mUserID BIGINT, @mCoprID INT, @mDataType VARCHAR(10)
AS
BEGIN
    DECLARE @FStockID BIGINT, @FDataType INT, @FCheckFlag INT, @FSign INT
    SELECT @FStockID = FStockID, @FDataType = FDataType, @FCheckFlag = FCheckFlag FROM y_Ins_Master WHERE KInterID = @mKInterID AND FCorpID = @mCoprID
    IF @FStockID IS NULL
    BEGIN
        SELECT -1 AS KInterID, N'单据不存在' AS FStatus
        RETURN
    END
    IF @FCheckFlag > 0
    BEGIN
        SELECT -1 AS KInterID, N'单据已审核' AS FStatus
        RETURN
    END
    SET @FSign = CASE WHEN @FDataType = 2 THEN -1 ELSE 1 END
    INSERT INTO t_StockQty (FCorpID, FStockID, FGoodsID, FQty)
    SELECT DISTINCT @mCoprID, @FStockID, d.mFGoodID, 0 FROM y_Ins_Detail d
    WHERE d.mFInterID = @mKInterID AND NOT EXISTS (SELECT 1 FROM t_StockQty q WHERE q.FStockID = @FStockID AND q.FGoodsID = d.mFGoodID)
    UPDATE t_StockQty SET FQty = FQty + @FSign * (SELECT SUM(d.mFQty) FROM y_Ins_Detail d WHERE d.mFInterID = @mKInterID AND d.mFGoodID = t_StockQty.FGoodsID)
    WHERE FStockID = @FStockID AND FGoodsID IN (SELECT mFGoodID FROM y_Ins_Detail WHERE mFInterID = @mKInterID)
    UPDATE y_Ins_Master SET FCheckFlag = 1 WHERE KInterID = @mKInterID
    SELECT @mKInterID AS KInterID, N'审核成功' AS FStatus
END
GO

-- A corp's goods with their stock over its stores, by number, barcode or name; paged, 0-based.
CREATE PROCEDURE pr_Rpt_GetStockTotal
    @mPageSize INT, @mPageIndex INT, @mCorpID BIGINT, @mStockID BIGINT, @mClassID BIGINT, @mSupplyID BIGINT, @mNumber VARCHAR(100),
    @mDataType INT, @mType INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY g.FItemID) AS FRow, COUNT(*) OVER () AS FRowCount,
            g.FItemID, g.FNumber, g.FCode, g.FName, g.FSpec, g.FUnitName, g.FPurPrice,
            ISNULL(SUM(q.FQty), 0) AS FQty, ISNULL(SUM(q.FQty), 0) * g.FPurPrice AS FAmount
        FROM t_Goods g LEFT JOIN t_StockQty q ON q.FGoodsID = g.FItemID AND q.FCorpID = @mCorpID
        WHERE g.FCorpID = @mCorpID AND g.FDeleted > 0
            AND (@mNumber = '' OR g.FNumber LIKE '%' + @mNumber + '%' OR g.FCode LIKE '%' + @mNumber + '%' OR g.FName LIKE '%' + @mNumber + '%')
        GROUP BY g.FItemID, g.FNumber, g.FCode, g.FName, g.FSpec, g.FUnitName, g.FPurPrice
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- Stock-count bills (y_Stc_Master, saved by the ERP), by date (whole days) and audit flag (-1 for all).
CREATE PROCEDURE pr_Rpt_GetBllList_Stc
    @mPageSize INT, @mPageIndex INT, @mDate1 VARCHAR(20), @mDate2 VARCHAR(20), @mCorpID BIGINT, @mCheckFlag INT, @mStockID INT,
    @mRemark VARCHAR(100), @mContent VARCHAR(100), @mBillNo VARCHAR(50)
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY m.FDate DESC, m.KInterID DESC) AS FRow, COUNT(*) OVER () AS FRowCount,
            m.KInterID, m.FBillNo, m.FDate, m.FStockID, m.FRemark, m.FCheckFlag,
            (SELECT COUNT(*) FROM y_Stc_Detail d WHERE d.mFInterID = m.KInterID) AS FGoodsCount
        FROM y_Stc_Master m
        WHERE m.FCorpID = @mCorpID AND (@mCheckFlag = -1 OR m.FCheckFlag = @mCheckFlag) AND (@mStockID = 0 OR m.FStockID = @mStockID)
            AND (@mDate1 = '' OR m.FDate >= @mDate1) AND (@mDate2 = '' OR m.FDate < DATEADD(day, 1, @mDate2))
            AND (@mBillNo = '' OR m.FBillNo LIKE '%' + @mBillNo + '%')
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- Member account records of a corp or of its stores (the member card reads them under corp 0):
-- recharges, spending, ... (@FDataType 0 gives every kind) in a time range, optionally of one
-- store, pay item, bill, member, clerk or time card; paged, 0-based.
CREATE PROCEDURE pr_Rpt_GetMemberAccAmt
    @mPageSize INT, @mPageIndex INT, @mCorpID INT, @FStockID BIGINT, @FPayID INT, @FBillNo VARCHAR(50), @FMemberItemID BIGINT,
    @FUserID BIGINT, @FMemberTimeID BIGINT, @FDate1 VARCHAR(20), @FDate2 VARCHAR(20), @FDataType INT, @FClassType INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY d.FDate DESC, d.FEntryID DESC) AS FRow, COUNT(*) OVER () AS FRowCount,
            d.FBillNo, d.FDate, d.FDataType, d.FAmount, d.FSetAmount, d.FLastAmount, d.FPoint, d.FMemberID, m.FNumber AS FMemberNumber,
            m.FName AS FMemberName, m.FPhone, s.FName AS FStockName
        FROM t_MemberDeposit d LEFT JOIN t_Member m ON m.FItemID = d.FMemberID LEFT JOIN t_Stock s ON s.FItemID = d.FStockID
        WHERE (d.FCorpID = @mCorpID OR s.FCorpID = @mCorpID) AND d.FDate >= LEFT(@FDate1, 10) AND d.FDate < DATEADD(day, 1, LEFT(@FDate2, 10))
            AND (@FStockID = 0 OR d.FStockID = @FStockID) AND (@FPayID = -1 OR d.FPayItemID = @FPayID)
            AND (@FBillNo = '' OR d.FBillNo = @FBillNo) AND (@FMemberItemID = 0 OR d.FMemberID = @FMemberItemID)
            AND (@FUserID = 0 OR d.FUserID = @FUserID) AND (@FMemberTimeID = 0 OR d.FMemberTimeID = @FMemberTimeID)
            AND (@FDataType = 0 OR d.FDataType = @FDataType)
    ) t
    WHERE t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize
    ORDER BY t.FRow
END
GO

-- Members' time cards of a corp with what is left on each, optionally of one store, member or
-- card; paged, 0-based.
CREATE PROCEDURE pr_Rpt_GetMemberTimeTotal
    @mPageSize INT, @mPageIndex INT, @mCorpID BIGINT, @mStockID BIGINT, @mMemberID BIGINT, @mMemberTimeID BIGINT, @mDataType VARCHAR(10)
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY c.FDate DESC, a.FEntryID DESC) AS FRow, COUNT(*) OVER () AS FRowCount,
            a.FEntryID, a.FMemberTimeID, b.FNumber, b.FName, a.FQty, a.FPrice, c.FMemberID, m.FName AS FMemberName, m.FPhone,
            c.FDate, c.FStartDate, c.FEndDate, s.FName AS FStockName
        FROM t_MemberTimeTotal a INNER JOIN t_MemberTime b ON a.FMemberTimeID = b.FItemID
            INNER JOIN t_MemberTimeDetail c ON a.FDetailID = c.FDetailID
            LEFT JOIN t_Member m ON m.FItemID = c.FMemberID LEFT JOIN t_Stock s ON s.FItemID = a.FStockID
        WHERE b.FCorpID = @mCorpID AND (@mStockID = 0 OR a.FStockID = @mStockID)
            AND (@mMemberID = 0 OR c.FMemberID = @mMemberID) AND (@mMemberTimeID = 0 OR a.FMemberTimeID = @mMemberTimeID)
    ) t
    WHERE t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize
    ORDER BY t.FRow
END
GO

-- The POS sale lines of a corp in a date range (whole days, from the first ten characters of @Date1
-- and @Date2), optionally of one store (@StockID 0 for all), each with its bill; the reports below
-- read their sales through it.
CREATE FUNCTION f_PosSaleLines(@CorpID INT, @StockID BIGINT, @Date1 VARCHAR(20), @Date2 VARCHAR(20)) RETURNS TABLE AS RETURN (
    SELECT m.KInterID, m.FBillNo, m.FStockID, m.FDate, d.FGoodsID, d.mFQty, d.mFActualAmount, d.mFEmpID
    FROM t_CloudPos_Detail d INNER JOIN t_CloudPos_Master m ON m.KInterID = d.MInterID
    WHERE m.FCorpID = @CorpID AND (@StockID = 0 OR m.FStockID = @StockID)
        AND m.FDate >= LEFT(@Date1, 10) AND m.FDate < DATEADD(day, 1, LEFT(@Date2, 10)))
GO

-- Clerks' commission on POS goods sales in a date range (FPerType 0: FSalePer per piece, 1: FSalePer
-- percent of the amount), of clerks who take part in the statistics (FState 1), optionally of one
-- store or clerk; paged, 0-based, then every clerk's for the chart.
CREATE PROCEDURE pr_Rpt_GetDawEmploy
    @mPageSize INT, @mPageIndex INT, @FDate1 VARCHAR(20), @FDate2 VARCHAR(20), @FCorpID INT, @FStockID BIGINT, @FEmpID INT, @mChartFlag INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY SUM(d.mFActualAmount) DESC, e.FItemID) AS FRow, COUNT(*) OVER () AS FRowCount,
            e.FItemID AS FEmpID, e.FNumber, e.FName, SUM(d.mFQty) AS FQty, SUM(d.mFActualAmount) AS FAmount,
            SUM(CASE e.FPerType WHEN 1 THEN d.mFActualAmount * e.FSalePer / 100 ELSE d.mFQty * e.FSalePer END) AS FDawAmount
        FROM dbo.f_PosSaleLines(@FCorpID, @FStockID, @FDate1, @FDate2) d INNER JOIN t_Employee e ON e.FItemID = d.mFEmpID
        WHERE e.FState = 1 AND (@FEmpID = 0 OR e.FItemID = @FEmpID)
        GROUP BY e.FItemID, e.FNumber, e.FName
    ) t
    WHERE t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize
    ORDER BY t.FRow
    SELECT e.FName, SUM(d.mFActualAmount) AS FAmount
    FROM dbo.f_PosSaleLines(@FCorpID, @FStockID, @FDate1, @FDate2) d INNER JOIN t_Employee e ON e.FItemID = d.mFEmpID
    WHERE @mChartFlag = 1 AND e.FState = 1 AND (@FEmpID = 0 OR e.FItemID = @FEmpID)
    GROUP BY e.FItemID, e.FName
    ORDER BY SUM(d.mFActualAmount) DESC, e.FItemID
END
GO

-- The POS sale lines behind pr_Rpt_GetDawEmploy, each with its clerk's commission, newest first;
-- paged, 0-based. The last two arguments are not used.
CREATE PROCEDURE pr_Rpt_GetDawEmpDetail
    @mPageSize INT, @mPageIndex INT, @mDate1 VARCHAR(20), @mDate2 VARCHAR(20), @mDataType INT, @mCorpID INT, @mStockID BIGINT,
    @FEmpID INT, @mFlag1 INT, @mFlag2 INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY d.FDate DESC, d.KInterID DESC, d.FGoodsID) AS FRow, COUNT(*) OVER () AS FRowCount,
            d.FBillNo, d.FDate, e.FItemID AS FEmpID, e.FName AS FEmpName, g.FName, d.mFQty, d.mFActualAmount,
            CASE e.FPerType WHEN 1 THEN d.mFActualAmount * e.FSalePer / 100 ELSE d.mFQty * e.FSalePer END AS FDawAmount
        FROM dbo.f_PosSaleLines(@mCorpID, @mStockID, @mDate1, @mDate2) d INNER JOIN t_Employee e ON e.FItemID = d.mFEmpID
            LEFT JOIN t_Goods g ON g.FItemID = d.FGoodsID
        WHERE e.FState = 1 AND (@FEmpID = 0 OR e.FItemID = @FEmpID)
    ) t
    WHERE t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize
    ORDER BY t.FRow
END
GO

-- Goods a corp stocks or sells: stock on hand and POS sales in a date range, optionally of one
-- store; best sellers first, paged, 0-based.
CREATE PROCEDURE pr_Rpt_StockAnalysis
    @mPageSize INT, @mPageIndex INT, @mDate1 VARCHAR(20), @mDate2 VARCHAR(20), @mCorpID INT, @mStockID BIGINT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY x.FSaleQty DESC, x.FGoodsID) AS FRow, COUNT(*) OVER () AS FRowCount, x.* FROM (
            SELECT g.FItemID AS FGoodsID, g.FNumber, g.FName,
                (SELECT ISNULL(SUM(q.FQty), 0) FROM t_StockQty q WHERE q.FGoodsID = g.FItemID AND q.FCorpID = @mCorpID AND (@mStockID = 0 OR q.FStockID = @mStockID)) AS FStockQty,
                ISNULL(s.FSaleQty, 0) AS FSaleQty, ISNULL(s.FSaleAmount, 0) AS FSaleAmount
            FROM t_Goods g LEFT JOIN (
                SELECT d.FGoodsID, SUM(d.mFQty) AS FSaleQty, SUM(d.mFActualAmount) AS FSaleAmount
                FROM dbo.f_PosSaleLines(@mCorpID, @mStockID, @mDate1, @mDate2) d
                GROUP BY d.FGoodsID
            ) s ON s.FGoodsID = g.FItemID
            WHERE g.FItemID IN (SELECT FGoodsID FROM t_StockQty WHERE FCorpID = @mCorpID
                UNION SELECT d.FGoodsID FROM t_CloudPos_Detail d INNER JOIN t_CloudPos_Master m ON m.KInterID = d.MInterID WHERE m.FCorpID = @mCorpID)
        ) x
    ) t
    WHERE t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize
    ORDER BY t.FRow
END
GO

-- What shoppers bought at a corp's POS in a date range, optionally at one store: by goods class
-- (paged, 0-based), by day for the chart, and the totals with the average bill.
CREATE PROCEDURE pr_Rpt_min_GetBuyingAnalysis
    @mPageSize INT, @mPageIndex INT, @mDate1 VARCHAR(20), @mDate2 VARCHAR(20), @mCorpID INT, @mStockID BIGINT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY SUM(d.mFActualAmount) DESC, ISNULL(g.FClassID, 0)) AS FRow, COUNT(*) OVER () AS FRowCount,
            ISNULL(g.FClassID, 0) AS FClassID, MAX(c.FName) AS FClassName, COUNT(DISTINCT d.KInterID) AS FBillCount, SUM(d.mFQty) AS FQty,
            SUM(d.mFActualAmount) AS FAmount
        FROM dbo.f_PosSaleLines(@mCorpID, @mStockID, @mDate1, @mDate2) d
            LEFT JOIN t_Goods g ON g.FItemID = d.FGoodsID LEFT JOIN t_GoodsClass c ON c.FItemID = g.FClassID
        GROUP BY ISNULL(g.FClassID, 0)
    ) t
    WHERE t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize
    ORDER BY t.FRow
    SELECT CONVERT(varchar(10), d.FDate, 120) AS FDate, COUNT(DISTINCT d.KInterID) AS FBillCount, SUM(d.mFActualAmount) AS FAmount
    FROM dbo.f_PosSaleLines(@mCorpID, @mStockID, @mDate1, @mDate2) d
    GROUP BY CONVERT(varchar(10), d.FDate, 120)
    ORDER BY CONVERT(varchar(10), d.FDate, 120)
    SELECT COUNT(DISTINCT d.KInterID) AS FBillCount, SUM(d.mFQty) AS FQty, SUM(d.mFActualAmount) AS FAmount,
        SUM(d.mFActualAmount) * 1.0 / COUNT(DISTINCT d.KInterID) AS FAvgAmount
    FROM dbo.f_PosSaleLines(@mCorpID, @mStockID, @mDate1, @mDate2) d
    HAVING COUNT(*) > 0
END
GO

-- A corp's POS takings in a date range, optionally of one store, per day (@DayOrMonth 10, the
-- length of 'yyyy-MM-dd') or per month (7); newest first, paged, 0-based.
CREATE PROCEDURE pr_Rpt_Flow
    @PageSize INT, @PageIndex INT, @FCorpID INT, @FStockID INT, @StartDate VARCHAR(20), @EndDate VARCHAR(20), @DayOrMonth INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY LEFT(CONVERT(varchar(10), d.FDate, 120), @DayOrMonth) DESC) AS FRow, COUNT(*) OVER () AS FRowCount,
            LEFT(CONVERT(varchar(10), d.FDate, 120), @DayOrMonth) AS FDate, COUNT(DISTINCT d.KInterID) AS FBillCount, SUM(d.mFQty) AS FQty,
            SUM(d.mFActualAmount) AS FAmount
        FROM dbo.f_PosSaleLines(@FCorpID, @FStockID, @StartDate, @EndDate) d
        GROUP BY LEFT(CONVERT(varchar(10), d.FDate, 120), @DayOrMonth)
    ) t
    WHERE t.FRow > @PageIndex * @PageSize AND t.FRow <= (@PageIndex + 1) * @PageSize
    ORDER BY t.FRow
END
GO

-- A corp's POS bills and takings in a date range by hour of the day, optionally of one store.
CREATE PROCEDURE pr_Rpt_Pos_GetAnalysisTime
    @mDateTime1 VARCHAR(20), @mDateTime2 VARCHAR(20), @mCorpID INT, @mStockID INT
AS
BEGIN
    SELECT DATEPART(hour, d.FDate) AS FHour, COUNT(DISTINCT d.KInterID) AS FBillCount, SUM(d.mFActualAmount) AS FAmount
    FROM dbo.f_PosSaleLines(@mCorpID, @mStockID, @mDateTime1, @mDateTime2) d
    GROUP BY DATEPART(hour, d.FDate)
    ORDER BY DATEPART(hour, d.FDate)
END
GO

-- The stores of a corp and its branches ranked by POS takings in a date range (one store when
-- @mStockID is set): paged, 0-based, then every store's for the chart.
CREATE PROCEDURE pr_Rpt_Pos_GetStockSort
    @mPageSize INT, @mPageIndex INT, @mDateTime1 VARCHAR(20), @mDateTime2 VARCHAR(20), @mCorpID INT, @mStockID BIGINT, @mChartFlag INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY SUM(d.mFActualAmount) DESC, m.FStockID) AS FRow, COUNT(*) OVER () AS FRowCount,
            m.FStockID, MAX(s.FName) AS FStockName, COUNT(DISTINCT m.KInterID) AS FBillCount, SUM(d.mFQty) AS FQty, SUM(d.mFActualAmount) AS FAmount
        FROM t_CloudPos_Detail d INNER JOIN t_CloudPos_Master m ON m.KInterID = d.MInterID
            INNER JOIN t_Corpration c ON c.FItemID = m.FCorpID LEFT JOIN t_Stock s ON s.FItemID = m.FStockID
        WHERE @mCorpID > 0 AND (m.FCorpID = @mCorpID OR c.FParentID = @mCorpID) AND (@mStockID = 0 OR m.FStockID = @mStockID)
            AND m.FDate >= LEFT(@mDateTime1, 10) AND m.FDate < DATEADD(day, 1, LEFT(@mDateTime2, 10))
        GROUP BY m.FStockID
    ) t
    WHERE t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize
    ORDER BY t.FRow
    SELECT MAX(s.FName) AS FStockName, SUM(d.mFActualAmount) AS FAmount
    FROM t_CloudPos_Detail d INNER JOIN t_CloudPos_Master m ON m.KInterID = d.MInterID
        INNER JOIN t_Corpration c ON c.FItemID = m.FCorpID LEFT JOIN t_Stock s ON s.FItemID = m.FStockID
    WHERE @mChartFlag = 1 AND @mCorpID > 0 AND (m.FCorpID = @mCorpID OR c.FParentID = @mCorpID) AND (@mStockID = 0 OR m.FStockID = @mStockID)
        AND m.FDate >= LEFT(@mDateTime1, 10) AND m.FDate < DATEADD(day, 1, LEFT(@mDateTime2, 10))
    GROUP BY m.FStockID
    ORDER BY SUM(d.mFActualAmount) DESC, m.FStockID
END
GO

-- A corp's POS sales in a time range, optionally of one store and of goods whose number or name
-- holds @mNumber: per goods (@mSort 0) or per goods class (1), best sellers first; paged, 0-based.
-- Arguments 7 to 12 are not used.
CREATE PROCEDURE pr_Rpt_Pos_GetGoodsSum_Ex
    @mPageSize INT, @mPageIndex INT, @mDateTime1 VARCHAR(20), @mDateTime2 VARCHAR(20), @mCorpID BIGINT, @mStockID INT,
    @mFlag1 INT, @mFlag2 INT, @mFlag3 INT, @mFlag4 INT, @mFlag5 INT, @mFlag6 INT, @mNumber VARCHAR(100), @mSort INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY SUM(d.mFActualAmount) DESC, MIN(g.FItemID)) AS FRow, COUNT(*) OVER () AS FRowCount,
            CASE @mSort WHEN 1 THEN MAX(c.FNumber) ELSE MAX(g.FNumber) END AS FNumber,
            CASE @mSort WHEN 1 THEN MAX(c.FName) ELSE MAX(g.FName) END AS FName, SUM(d.mFQty) AS FQty, SUM(d.mFActualAmount) AS FAmount
        FROM t_CloudPos_Detail d INNER JOIN t_CloudPos_Master m ON m.KInterID = d.MInterID
            INNER JOIN t_Goods g ON g.FItemID = d.FGoodsID LEFT JOIN t_GoodsClass c ON c.FItemID = g.FClassID
        WHERE m.FCorpID = @mCorpID AND (@mStockID = 0 OR m.FStockID = @mStockID) AND m.FDate BETWEEN @mDateTime1 AND @mDateTime2
            AND (@mNumber = '' OR g.FNumber LIKE '%' + @mNumber + '%' OR g.FName LIKE '%' + @mNumber + '%')
        GROUP BY CASE @mSort WHEN 1 THEN g.FClassID ELSE g.FItemID END
    ) t
    WHERE t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize
    ORDER BY t.FRow
END
GO

-- A corp's POS bills in a time range with their goods and paid amounts, optionally those whose
-- number holds @mBillNo; newest first, paged, 0-based. Only the first five and the thirteenth
-- arguments are used.
CREATE PROCEDURE pr_Rpt_GetBllDetail_Pos
    @mPageSize INT, @mPageIndex INT, @mDateTime1 VARCHAR(20), @mDateTime2 VARCHAR(20), @mCorpID BIGINT,
    @mFlag1 INT, @mFlag2 INT, @mFlag3 INT, @mFlag4 INT, @mFlag5 INT, @mFlag6 INT, @mText VARCHAR(50), @mBillNo VARCHAR(50), @mFlag7 INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY m.FDate DESC, m.KInterID DESC) AS FRow, COUNT(*) OVER () AS FRowCount,
            m.KInterID, m.FBillNo, m.FDate, s.FName AS FStockName,
            (SELECT ISNULL(SUM(d.mFQty), 0) FROM t_CloudPos_Detail d WHERE d.MInterID = m.KInterID) AS FQty,
            (SELECT ISNULL(SUM(d.mFActualAmount), 0) FROM t_CloudPos_Detail d WHERE d.MInterID = m.KInterID) AS FAmount,
            (SELECT ISNULL(SUM(p.mFPayAmount), 0) FROM t_CloudPos_Pay p WHERE p.MInterID = m.KInterID) AS FPayAmount
        FROM t_CloudPos_Master m LEFT JOIN t_Stock s ON s.FItemID = m.FStockID
        WHERE m.FCorpID = @mCorpID AND m.FDate BETWEEN @mDateTime1 AND @mDateTime2 AND (@mBillNo = '' OR m.FBillNo LIKE '%' + @mBillNo + '%')
    ) t
    WHERE t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize
    ORDER BY t.FRow
END
GO

-- A corp's POS payments in a time range by pay method, optionally of one store.
CREATE PROCEDURE pr_Rpt_GetPayAnalysis
    @mDate1 VARCHAR(20), @mDate2 VARCHAR(20), @mStockID BIGINT, @mCorpID INT
AS
BEGIN
    SELECT p.FPayID, MAX(y.FName) AS FPayName, COUNT(DISTINCT m.KInterID) AS FBillCount, SUM(p.mFPayAmount) AS FAmount
    FROM t_CloudPos_Pay p INNER JOIN t_CloudPos_Master m ON m.KInterID = p.MInterID
        LEFT JOIN t_Payment y ON y.FItemID = p.FPayID AND y.FCorpID = m.FCorpID
    WHERE m.FCorpID = @mCorpID AND (@mStockID = 0 OR m.FStockID = @mStockID) AND m.FDate BETWEEN @mDate1 AND @mDate2
    GROUP BY p.FPayID
    ORDER BY SUM(p.mFPayAmount) DESC, p.FPayID
END
GO

-- Today's POS bills and takings of a corp, optionally of one store, then the takings of each of
-- the last seven days.
CREATE PROCEDURE pr_min_GetBusinessDaily
    @mCorpID INT, @mStockID BIGINT
AS
BEGIN
    SELECT COUNT(DISTINCT m.KInterID) AS FBillCount, ISNULL(SUM(d.mFQty), 0) AS FQty, ISNULL(SUM(d.mFActualAmount), 0) AS FAmount
    FROM t_CloudPos_Master m INNER JOIN t_CloudPos_Detail d ON d.MInterID = m.KInterID
    WHERE m.FCorpID = @mCorpID AND (@mStockID = 0 OR m.FStockID = @mStockID) AND CONVERT(varchar(10), m.FDate, 120) = CONVERT(varchar(10), GETDATE(), 120)
    SELECT CONVERT(varchar(10), m.FDate, 120) AS FDate, COUNT(DISTINCT m.KInterID) AS FBillCount, SUM(d.mFActualAmount) AS FAmount
    FROM t_CloudPos_Master m INNER JOIN t_CloudPos_Detail d ON d.MInterID = m.KInterID
    WHERE m.FCorpID = @mCorpID AND (@mStockID = 0 OR m.FStockID = @mStockID)
        AND m.FDate >= CONVERT(varchar(10), DATEADD(day, -6, GETDATE()), 120)
    GROUP BY CONVERT(varchar(10), m.FDate, 120)
    ORDER BY CONVERT(varchar(10), m.FDate, 120)
END
GO

-- The POS shifts of a corp that began in a time range (optionally of one store, or whose number
-- holds @mBillNo), each with its takings per payment class in the column that the class names
-- (t_PaymentClass.FieldName); newest first, paged, 0-based. The seventh argument is not used. The
-- dynamic SQL holds only the column names; each column finds its class by its name.
CREATE PROCEDURE pr_Pos_GetClassDataSum
    @mPageSize INT, @mPageIndex INT, @mDateTime1 VARCHAR(20), @mDateTime2 VARCHAR(20), @mCorpID BIGINT, @mStockID INT, @mFlag INT, @mBillNo VARCHAR(50)
AS
BEGIN
    DECLARE @cols NVARCHAR(4000), @id INT, @sql NVARCHAR(4000)
    SET @cols = N''
    SELECT @id = MIN(FItemID) FROM t_PaymentClass
    WHILE @id IS NOT NULL
    BEGIN
        SELECT @cols = @cols + N', (SELECT ISNULL(SUM(p.mFPayAmount), 0) FROM t_CloudPos_Pay p INNER JOIN t_CloudPos_Master m ON m.KInterID = p.MInterID
            INNER JOIN t_Payment y ON y.FItemID = p.FPayID AND y.FCorpID = m.FCorpID INNER JOIN t_PaymentClass k ON k.FItemID = y.FClassID
            WHERE m.FClassID = c.KInterID AND k.FieldName = N''' + FieldName + N''') AS ' + FieldName FROM t_PaymentClass WHERE FItemID = @id
        SELECT @id = MIN(FItemID) FROM t_PaymentClass WHERE FItemID > @id
    END
    SET @sql = N'SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY c.FBeginTime DESC, c.KInterID DESC) AS FRow, COUNT(*) OVER () AS FRowCount,
            c.KInterID, c.FBillNo AS FClassNo, c.FBeginTime, c.FEndTime' + @cols + N'
        FROM t_CloudPos_Class c
        WHERE c.FCorpID = @c AND (@s = 0 OR c.FStockID = @s) AND c.FBeginTime BETWEEN @d1 AND @d2 AND (@b = '''' OR c.FBillNo LIKE ''%'' + @b + ''%'')) t
        WHERE t.FRow > @i * @n AND t.FRow <= (@i + 1) * @n ORDER BY t.FRow'
    EXEC sp_executesql @sql, N'@c BIGINT, @s INT, @d1 VARCHAR(20), @d2 VARCHAR(20), @b VARCHAR(50), @i INT, @n INT',
        @mCorpID, @mStockID, @mDateTime1, @mDateTime2, @mBillNo, @mPageIndex, @mPageSize
END
GO

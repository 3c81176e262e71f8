-- The POS terminals (CloudPos controller, CloudPosService): login, base data, sales bills and
-- shifts, stock counts, warehouse bills, members and goods, lists and reports.

-- Terminal login by user number (or an 11-digit phone) and encrypted password, refused when the
-- corp's software licence (FEndTime) has run out, as pr_min_UserLogin; answers the user, the corp,
-- its store and the encrypted password.
CREATE PROCEDURE pr_Pos_UserLogin
    @mUserNumber VARCHAR(100), @mUserPsd VARCHAR(100), @mTerminalNo VARCHAR(100)
AS
BEGIN
    DECLARE @FUserID INT, @FCorpID INT
    SELECT @FUserID = FItemID, @FCorpID = FCorpID FROM t_User
    WHERE ((FNumber = @mUserNumber) OR ((FTelephone = @mUserNumber) AND (LEN(@mUserNumber) = 11))) AND (FPassword = @mUserPsd) AND (@mUserNumber <> '') AND FDeleted > 0
    IF @FUserID IS NULL
    BEGIN
        SELECT 0 AS retvalue, N'用户名或密码错误' AS msg
        RETURN
    END
    IF NOT EXISTS (SELECT 1 FROM t_Corpration WHERE FItemID = @FCorpID AND FEndTime >= GETDATE())
    BEGIN
        SELECT -1 AS retvalue, N'软件授权已到期，请续费' AS msg
        RETURN
    END
    SELECT 1 AS retvalue, N'登录成功' AS msg, u.FItemID AS FUserID, u.FCorpID, u.FNumber, u.FName, u.FPassword, c.FName AS FCorpName, c.FStockID,
        c.FParentID, c.FEndTime, @mTerminalNo AS FTerminalNo
    FROM t_User u INNER JOIN t_Corpration c ON c.FItemID = u.FCorpID
    WHERE u.FItemID = @FUserID
END
GO

-- The ERP web service of a user's corp (its cluster's FMainWebService), for the right password.
CREATE PROCEDURE pr_cp_GetMainWebUrl
    @mUserID BIGINT, @mCorpID INT, @mPassword VARCHAR(100)
AS
    SELECT u.FItemID AS FUserID, u.FCorpID, h.FMainWebService
    FROM t_User u INNER JOIN t_Corpration c ON c.FItemID = u.FCorpID
        INNER JOIN t_CorpHost h ON h.FMinCorpID <= CASE WHEN c.FParentID > 0 THEN c.FParentID ELSE c.FItemID END
            AND h.FMaxCorpID >= CASE WHEN c.FParentID > 0 THEN c.FParentID ELSE c.FItemID END
    WHERE u.FItemID = @mUserID AND u.FCorpID = @mCorpID AND u.FPassword = @mPassword AND u.FDeleted > 0
GO

-- The seconds from 1970 to a time: the POS tables' time stamps.
CREATE FUNCTION fn_GetTimestamp(@FDate DATETIME) RETURNS BIGINT AS
BEGIN
    RETURN DATEDIFF(second, '1970-01-01', @FDate)
END
GO

-- Base data for a terminal, by kind (@hDatatype 1 goods, 2 goods classes, 3 users with their
-- encrypted passwords, 4 members, 5 payment methods) of the corp, with ids past @hLastID, a page at a
-- time (0-based); then the row and page counts and the time stamp to ask from next time.
CREATE PROCEDURE pr_cp_GetPosBaseInfoEx
    @hPageSize INT, @hPageIndex INT, @hLastID INT, @hCorpID INT, @hStockID INT, @hUserID INT, @hLastTime BIGINT, @hDatatype INT
AS
BEGIN
    DECLARE @FRowCount INT, @first INT, @last INT
    SET @first = @hPageIndex * @hPageSize
    SET @last = (@hPageIndex + 1) * @hPageSize
    IF @hDatatype = 1
    BEGIN
        SELECT @FRowCount = COUNT(*) FROM t_Goods WHERE FCorpID = @hCorpID AND FItemID > @hLastID AND FDeleted > 0
        SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY FItemID) AS FRow, FItemID, FClassID, FNumber, FCode, FName, FSpec, FUnitName,
            FPurPrice, FPosPrice, FSelPrice, FVipPrice, FPoint FROM t_Goods WHERE FCorpID = @hCorpID AND FItemID > @hLastID AND FDeleted > 0) t
        WHERE t.FRow > @first AND t.FRow <= @last ORDER BY t.FRow
    END
    ELSE IF @hDatatype = 2
    BEGIN
        SELECT @FRowCount = COUNT(*) FROM t_GoodsClass WHERE FCorpID = @hCorpID AND FItemID > @hLastID AND FDeleted > 0
        SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY FItemID) AS FRow, FItemID, FParentID, FNumber, FName, FFreshType
            FROM t_GoodsClass WHERE FCorpID = @hCorpID AND FItemID > @hLastID AND FDeleted > 0) t
        WHERE t.FRow > @first AND t.FRow <= @last ORDER BY t.FRow
    END
    ELSE IF @hDatatype = 3
    BEGIN
        SELECT @FRowCount = COUNT(*) FROM t_User WHERE FCorpID = @hCorpID AND FItemID > @hLastID AND FDeleted > 0
        SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY FItemID) AS FRow, FItemID, FNumber, FName, FTelephone, FPassword, FType
            FROM t_User WHERE FCorpID = @hCorpID AND FItemID > @hLastID AND FDeleted > 0) t
        WHERE t.FRow > @first AND t.FRow <= @last ORDER BY t.FRow
    END
    ELSE IF @hDatatype = 4
    BEGIN
        SELECT @FRowCount = COUNT(*) FROM t_Member WHERE FCorpID = @hCorpID AND FItemID > @hLastID AND FDeleted > 0
        SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY FItemID) AS FRow, FItemID, FClassID, FNumber, FName, FPhone, FDiscount, FPoint, FAmount
            FROM t_Member WHERE FCorpID = @hCorpID AND FItemID > @hLastID AND FDeleted > 0) t
        WHERE t.FRow > @first AND t.FRow <= @last ORDER BY t.FRow
    END
    ELSE
    BEGIN
        SELECT @FRowCount = COUNT(*) FROM t_Payment WHERE FCorpID = @hCorpID AND FItemID > @hLastID
        SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY FItemID) AS FRow, FItemID, FClassID, FName FROM t_Payment WHERE FCorpID = @hCorpID AND FItemID > @hLastID) t
        WHERE t.FRow > @first AND t.FRow <= @last ORDER BY t.FRow
    END
    SELECT @FRowCount AS FRowCount, (@FRowCount + @hPageSize - 1) / @hPageSize AS FPageCount, dbo.fn_GetTimestamp(GETDATE()) AS FLastTime
END
GO

-- A new order number of a kind (5 a POS bill) for a corp's user: its running id and number.
CREATE PROCEDURE pr_cp_GetBillOrderNo
    @mBillType INT, @mCorpID INT, @mUserID BIGINT
AS
BEGIN
    DECLARE @FEntryID BIGINT, @FBillNo VARCHAR(50)
    EXEC pr_bi_GetMaxAutoID 't_BillOrderNo', 'FEntryID', 1, @FEntryID OUTPUT
    SET @FBillNo = CAST(@mBillType AS VARCHAR(2)) + CONVERT(VARCHAR(8), GETDATE(), 112) + RIGHT('000000' + CAST(@FEntryID AS VARCHAR(20)), 6)
    INSERT INTO t_BillOrderNo (FEntryID, FBillType, FCorpID, FUserID, FBillNo, FDate) VALUES (@FEntryID, @mBillType, @mCorpID, @mUserID, @FBillNo, GETDATE())
    SELECT @FEntryID AS FEntryID, @FBillNo AS FBillNo
END
GO

-- A new warehouse bill number of a bill type (1 in, 4 stock count, 10 goods order) for a corp.
CREATE PROCEDURE pr_GetBillNumber
    @mBillType INT, @mCorpID INT
AS
BEGIN
    DECLARE @FEntryID BIGINT, @FBillNo VARCHAR(50)
    EXEC pr_bi_GetMaxAutoID 't_BillOrderNo', 'FEntryID', 1, @FEntryID OUTPUT
    SET @FBillNo = CASE @mBillType WHEN 1 THEN 'IN' WHEN 4 THEN 'PD' WHEN 10 THEN 'RG' ELSE 'BL' END + CONVERT(VARCHAR(8), GETDATE(), 112)
        + RIGHT('000000' + CAST(@FEntryID AS VARCHAR(20)), 6)
    INSERT INTO t_BillOrderNo (FEntryID, FBillType, FCorpID, FUserID, FBillNo, FDate) VALUES (@FEntryID, @mBillType, @mCorpID, 0, @FBillNo, GETDATE())
    SELECT @FBillNo AS FBillNumber
END
GO

-- The saved POS bill with a terminal's bill key: its id, the terminal's own id, shift and member.
CREATE PROCEDURE pr_cp_CheckPosBill
    @FBillKey VARCHAR(64)
AS
    SELECT KInterID AS FBillID, FSubs_InterID AS FCBillID, FClassID, FMemberID FROM t_CloudPos_Master WHERE FBillKey = @FBillKey
GO

-- A member's balance and points.
CREATE PROCEDURE pr_cp_POS_vipinfo
    @FMemberID BIGINT
AS
    SELECT FItemID, FAmount, FPoint FROM t_Member WHERE FItemID = @FMemberID
GO

-- A POS bill as it is handed on: its master, lines and payments.
CREATE PROCEDURE pr_ic_GetPosTransfer
    @FSystemSign VARCHAR(500), @FHostIndex INT, @KInterID BIGINT
AS
BEGIN
    SELECT * FROM t_CloudPos_Master WHERE KInterID = @KInterID
    SELECT * FROM t_CloudPos_Detail WHERE MInterID = @KInterID
    SELECT * FROM t_CloudPos_Pay WHERE MInterID = @KInterID
END
GO

-- A shift: @FClassID when given, else the user's open shift (no FEndTime) at the store.
CREATE PROCEDURE pr_cp_GetPosClass
    @FCorpID INT, @FStockID BIGINT, @FUserID BIGINT, @FClassID BIGINT
AS
    SELECT TOP 1 KInterID, FBillNo, FBeginTime, FEndTime FROM t_CloudPos_Class
    WHERE (@FClassID > 0 AND KInterID = @FClassID) OR (@FClassID = 0 AND FCorpID = @FCorpID AND FStockID = @FStockID AND FUserID = @FUserID AND FEndTime IS NULL)
    ORDER BY KInterID DESC
GO

-- Hands shift @FClassID over (closes it), or with @FClassID 0 opens a shift for the user at the
-- store of the user's corp (the open one if there is one); answers the shift.
CREATE PROCEDURE pr_cp_SetPosClass
    @FClassID BIGINT, @FUserID BIGINT
AS
BEGIN
    DECLARE @FCorpID INT, @FStockID BIGINT
    IF @FClassID = 0
    BEGIN
        SELECT @FCorpID = u.FCorpID, @FStockID = c.FStockID FROM t_User u INNER JOIN t_Corpration c ON c.FItemID = u.FCorpID WHERE u.FItemID = @FUserID
        SELECT @FClassID = KInterID FROM t_CloudPos_Class WHERE FUserID = @FUserID AND FStockID = @FStockID AND FEndTime IS NULL
        IF @FClassID = 0 AND @FCorpID IS NOT NULL
        BEGIN
            EXEC pr_bi_GetMaxAutoID 't_CloudPos_Class', 'KInterID', 1, @FClassID OUTPUT
            INSERT INTO t_CloudPos_Class (KInterID, FBillNo, FCorpID, FStockID, FUserID, FBeginTime)
            VALUES (@FClassID, 'B' + RIGHT('000000' + CAST(@FClassID AS VARCHAR(20)), 6), @FCorpID, @FStockID, @FUserID, GETDATE())
        END
    END
    ELSE
        UPDATE t_CloudPos_Class SET FEndTime = GETDATE() WHERE KInterID = @FClassID AND FUserID = @FUserID AND FEndTime IS NULL
    SELECT KInterID, FBillNo, FBeginTime, FEndTime FROM t_CloudPos_Class WHERE KInterID = @FClassID AND FUserID = @FUserID
END
GO

-- Shifts of a corp's store (and user; 0 for all), or shift @hClassID, newest first, with their
-- number of bills and takings.
CREATE PROCEDURE pr_cp_GetPosClassList
    @hClassID BIGINT, @hCorpID INT, @hStockID INT, @hUserID INT
AS
    SELECT c.KInterID, c.FBillNo, c.FUserID, u.FName AS FUserName, c.FBeginTime, c.FEndTime,
        (SELECT COUNT(*) FROM t_CloudPos_Master m WHERE m.FClassID = c.KInterID) AS FBillCount,
        (SELECT ISNULL(SUM(m.FRealAmount), 0) FROM t_CloudPos_Master m WHERE m.FClassID = c.KInterID) AS FAmount
    FROM t_CloudPos_Class c LEFT JOIN t_User u ON u.FItemID = c.FUserID
    WHERE (@hClassID > 0 AND c.KInterID = @hClassID)
        OR (@hClassID = 0 AND c.FCorpID = @hCorpID AND (@hStockID = 0 OR c.FStockID = @hStockID) AND (@hUserID = 0 OR c.FUserID = @hUserID))
    ORDER BY c.KInterID DESC
GO

-- Hands a bill that a terminal uploaded (t_BillData_*, by its time stamp) on to its bill table:
-- 1 warehouse-in (y_Ins, audited later), 4 stock count (y_Inv), 10 goods order to the platform
-- (y_Pra); marks the upload transferred.
CREATE PROCEDURE pr_ic_SetBillTransfer
    @FTimestamp BIGINT, @KInterID BIGINT, @FDataType INT
AS
BEGIN
    IF @FDataType = 1
    BEGIN
        INSERT INTO y_Ins_Master (KInterID, FBillNo, FCorpID, FUserID, FSupplyID, FStockID, FDataType, FDate, FAmount, FCheckFlag)
        SELECT KInterID, FBillNo, FCorpID, FUserID, FObjectID, FStockID, 1, FDate,
            (SELECT ISNULL(SUM(mFAmount), 0) FROM t_BillData_Detail WHERE mFTimestamp = @FTimestamp), 0
        FROM t_BillData_Master WHERE FTimestamp = @FTimestamp AND KInterID = @KInterID
        INSERT INTO y_Ins_Detail (mFInterID, mFRowNo, mFGoodID, mFQty, mFPrice, mFAmount)
        SELECT @KInterID, mFRowNo, mFGoodID, mFQty, mFPrice, mFAmount FROM t_BillData_Detail WHERE mFTimestamp = @FTimestamp
    END
    IF @FDataType = 4
    BEGIN
        INSERT INTO y_Inv_Master (KInterID, FBillNo, FCorpID, FUserID, FStockID, FDate)
        SELECT KInterID, FBillNo, FCorpID, FUserID, FStockID, FDate FROM t_BillData_Master WHERE FTimestamp = @FTimestamp AND KInterID = @KInterID
        INSERT INTO y_Inv_Detail (mFInterID, mFRowNo, mFGoodID, mFQty, mFPrice, mFAmount)
        SELECT @KInterID, mFRowNo, mFGoodID, mFQty, mFPrice, mFAmount FROM t_BillData_Detail WHERE mFTimestamp = @FTimestamp
    END
    IF @FDataType = 10
    BEGIN
        INSERT INTO y_Pra_Master (KInterID, FBillNo, FCorpID, FUserID, FStockID, FRStockID, FDataType, FDate, FAmount, FCheckFlag)
        SELECT KInterID, FBillNo, FCorpID, FUserID, FStockID, FStockID, 10, FDate,
            (SELECT ISNULL(SUM(mFAmount), 0) FROM t_BillData_Detail WHERE mFTimestamp = @FTimestamp), 0
        FROM t_BillData_Master WHERE FTimestamp = @FTimestamp AND KInterID = @KInterID
        INSERT INTO y_Pra_Detail (mFInterID, mFGoodID, mFQty, mFPrice, mFAmount)
        SELECT @KInterID, mFGoodID, mFQty, mFPrice, mFAmount FROM t_BillData_Detail WHERE mFTimestamp = @FTimestamp
    END
    UPDATE t_BillData_Master SET FTransferFlag = 1 WHERE FTimestamp = @FTimestamp AND KInterID = @KInterID
END
GO

-- Ends a store's stock count: each goods counted on the store's count bills not yet ended
-- (y_Inv, FBatchID 0) takes the counted quantity as its stock, and the bills join batch @FBatchID
-- (y_Stc_Class); answers the batch, or nothing when there was no count to end.
CREATE PROCEDURE pr_cp_SetStockCheckEnd
    @FCorpID INT, @FStockID BIGINT, @FUserID BIGINT, @FDataType INT, @FBatchID BIGINT
AS
BEGIN
    IF EXISTS (SELECT 1 FROM y_Inv_Master WHERE FCorpID = @FCorpID AND FStockID = @FStockID AND FBatchID = 0)
    BEGIN
        UPDATE y_Inv_Master SET FBatchID = @FBatchID, FCheckFlag = 1 WHERE FCorpID = @FCorpID AND FStockID = @FStockID AND FBatchID = 0
        INSERT INTO t_StockQty (FCorpID, FStockID, FGoodsID, FQty)
        SELECT DISTINCT @FCorpID, @FStockID, d.mFGoodID, 0 FROM y_Inv_Detail d INNER JOIN y_Inv_Master m ON m.KInterID = d.mFInterID
        WHERE m.FBatchID = @FBatchID AND NOT EXISTS (SELECT 1 FROM t_StockQty q WHERE q.FStockID = @FStockID AND q.FGoodsID = d.mFGoodID)
        UPDATE t_StockQty SET FQty = (SELECT SUM(d.mFQty) FROM y_Inv_Detail d INNER JOIN y_Inv_Master m ON m.KInterID = d.mFInterID
            WHERE m.FBatchID = @FBatchID AND d.mFGoodID = t_StockQty.FGoodsID)
        WHERE FStockID = @FStockID
            AND FGoodsID IN (SELECT d.mFGoodID FROM y_Inv_Detail d INNER JOIN y_Inv_Master m ON m.KInterID = d.mFInterID WHERE m.FBatchID = @FBatchID)
        INSERT INTO y_Stc_Class (FBatchID, FCorpID, FStockID, FUserID, FDataType, FDate) VALUES (@FBatchID, @FCorpID, @FStockID, @FUserID, @FDataType, GETDATE())
    END
    SELECT FBatchID AS KInterID FROM y_Stc_Class WHERE FBatchID = @FBatchID
END
GO

-- What a terminal signs its calls to the member host with: the corp's host, its cluster, the user
-- and the corp's store.
CREATE PROCEDURE pr_cp_GetSystemSign
    @FUserID BIGINT, @FTimeStamp VARCHAR(50), @FCorpID VARCHAR(20)
AS
    SELECT c.FHostID, h.FMasterSplit AS FIsMain, h.FDbHostIP AS FHostNumber, @FUserID AS FUserID, c.FItemID AS FCorpID, c.FStockID
    FROM t_Corpration c LEFT JOIN t_CorpHost h ON h.FMinCorpID <= c.FItemID AND h.FMaxCorpID >= c.FItemID
    WHERE c.FItemID = CAST(@FCorpID AS INT)
GO

-- A corp's member with a card number.
CREATE PROCEDURE pr_cp_CheckMemberInfo
    @FClassID INT, @FCorpID INT, @FNumber VARCHAR(50)
AS
    SELECT FItemID FROM t_Member WHERE FCorpID = @FCorpID AND FNumber = @FNumber AND FDeleted > 0
GO

-- A corp's member by id or card number, with the columns a new member is sent to the member host in.
CREATE PROCEDURE pr_cp_GetMemberInfo
    @FCorpID INT, @FItemID BIGINT, @FNumber VARCHAR(50)
AS
    SELECT m.FCorpID, m.FItemID, m.FClassID, m.FNumber, m.FName, m.FDiscount, d.FEndTime, d.FBirthday, m.FPhone, d.FEmail, d.FAddress,
        CAST(N'' AS NVARCHAR(200)) AS FRemark, m.FPoint, m.FPointFlag, m.FAmount, m.FAmountFlag, m.FQty, m.FDeleted, m.FPassword, d.FStartTime,
        d.FParentID, d.FSex, CAST('' AS VARCHAR(50)) AS FParentNumber
    FROM t_Member m LEFT JOIN t_MemberDetail d ON d.FItemID = m.FItemID
    WHERE m.FCorpID = @FCorpID AND (m.FItemID = @FItemID OR m.FNumber = @FNumber)
GO

-- The recharge (t_MemberDeposit, FDataType 2) of POS bill @FBillID, as the member host refunds it.
CREATE PROCEDURE pr_ic_GetMemberRefundData
    @FSystemAppID VARCHAR(500), @FBillID BIGINT, @FClassID BIGINT
AS
    SELECT d.FBillNo, d.FMemberID, d.FCorpID, d.FStockID, d.FAmount, d.FSetAmount AS FGiveAmt, @FSystemAppID AS FSystemAppID, @FClassID AS FClassID
    FROM t_MemberDeposit d WHERE d.FBillNo = CAST(@FBillID AS VARCHAR(20)) AND d.FDataType = 2
GO

-- Saves a goods class of a corp (new when @FItemID is 0); its number is the corp's once. Answers
-- the class id, or 0 with the reason in msg.
CREATE PROCEDURE pr_cp_SetGoodsTypeInfo
    @FItemID BIGINT, @FParentID INT, @FCorpID INT, @FNumber VARCHAR(50), @FName VARCHAR(100), @FFreshType INT, @FRemark VARCHAR(200)
AS
BEGIN
    IF EXISTS (SELECT 1 FROM t_GoodsClass WHERE FCorpID = @FCorpID AND FNumber = @FNumber AND FItemID <> @FItemID AND FDeleted > 0)
    BEGIN
        SELECT 0 AS FItemID, N'类别编号已存在' AS msg
        RETURN
    END
    IF @FItemID = 0
    BEGIN
        EXEC pr_bi_GetMaxAutoID 't_GoodsClass', 'FItemID', 1, @FItemID OUTPUT
        INSERT INTO t_GoodsClass (FItemID, FCorpID, FParentID, FNumber, FName, FFreshType) VALUES (@FItemID, @FCorpID, @FParentID, @FNumber, @FName, @FFreshType)
    END
    ELSE
        UPDATE t_GoodsClass SET FParentID = @FParentID, FNumber = @FNumber, FName = @FName, FFreshType = @FFreshType WHERE FItemID = @FItemID AND FCorpID = @FCorpID
    SELECT @FItemID AS FItemID, N'保存成功' AS msg
END
GO

-- One goods class.
CREATE PROCEDURE pr_cp_GetGoodsTypeInfo
    @FItemID BIGINT
AS
    SELECT FItemID, FCorpID, FParentID, FNumber, FName, FFreshType FROM t_GoodsClass WHERE FItemID = @FItemID
GO

-- Saves a goods item of a corp (new when @FItemID is 0) with its image; answers the item.
CREATE PROCEDURE pr_cp_SetGoodsInfo
    @FItemID BIGINT, @FClassID INT, @FCorpID INT, @FUserID BIGINT, @FCode VARCHAR(50), @FNumber VARCHAR(50), @FName VARCHAR(100), @FSpec VARCHAR(100),
    @FUnitName VARCHAR(20), @FPurPrice DECIMAL(18,2), @FPosPrice DECIMAL(18,2), @FSelPrice DECIMAL(18,2), @FRmoPrice DECIMAL(18,2),
    @FVipPrice DECIMAL(18,2), @FPoint DECIMAL(18,2), @FPriceType INT, @FGoodsImg VARCHAR(500)
AS
BEGIN
    IF @FItemID = 0
    BEGIN
        EXEC pr_bi_GetMaxAutoID 't_Goods', 'FItemID', 1, @FItemID OUTPUT
        INSERT INTO t_Goods (FItemID, FCorpID) VALUES (@FItemID, @FCorpID)
        INSERT INTO t_GoodsDetail (FItemID) VALUES (@FItemID)
    END
    UPDATE t_Goods SET FClassID = @FClassID, FCode = @FCode, FNumber = @FNumber, FName = @FName, FSpec = @FSpec, FUnitName = @FUnitName,
        FPurPrice = @FPurPrice, FPosPrice = @FPosPrice, FSelPrice = @FSelPrice, FRmoPrice = @FRmoPrice, FVipPrice = @FVipPrice, FPoint = @FPoint,
        FPriceType = @FPriceType
    WHERE FItemID = @FItemID AND FCorpID = @FCorpID
    UPDATE t_GoodsDetail SET FGoodImg = @FGoodsImg WHERE FItemID = @FItemID
    SELECT g.FItemID, g.FClassID, g.FCode, g.FNumber, g.FName, g.FSpec, g.FUnitName, g.FPurPrice, g.FPosPrice, g.FSelPrice, g.FRmoPrice, g.FVipPrice,
        g.FPoint, g.FPriceType, d.FGoodImg
    FROM t_Goods g LEFT JOIN t_GoodsDetail d ON d.FItemID = g.FItemID WHERE g.FItemID = @FItemID AND g.FCorpID = @FCorpID
END
GO

-- A store's stock count bills not yet ended (y_Inv), or the one numbered @hNumber; with
-- @hDatatype 3 also the lines of bill @hEntryID with each goods item's stock.
CREATE PROCEDURE pr_cp_GetPosDataList
    @hPageIndex INT, @hPageSize INT, @hObjectID INT, @hCorpID INT, @hUserID INT, @hStockID INT, @hEntryID BIGINT, @hNumber VARCHAR(50), @hDatatype INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY m.KInterID DESC) AS FRow, COUNT(*) OVER () AS FRowCount, m.KInterID, m.FBillNo, m.FDate, m.FUserID,
            (SELECT COUNT(*) FROM y_Inv_Detail d WHERE d.mFInterID = m.KInterID) AS FGoodsCount
        FROM y_Inv_Master m
        WHERE m.FCorpID = @hCorpID AND m.FStockID = @hStockID AND ((@hNumber = '' AND m.FBatchID = 0) OR m.FBillNo = @hNumber)
    ) t
    WHERE t.FRow > @hPageIndex * @hPageSize AND t.FRow <= (@hPageIndex + 1) * @hPageSize
    ORDER BY t.FRow
    IF @hDatatype = 3
        SELECT COUNT(*) OVER () AS FRowCount, d.mFRowNo, d.mFGoodID, g.FNumber, g.FName, d.mFQty, ISNULL(q.FQty, 0) AS FStockQty
        FROM y_Inv_Detail d INNER JOIN y_Inv_Master m ON m.KInterID = d.mFInterID LEFT JOIN t_Goods g ON g.FItemID = d.mFGoodID
            LEFT JOIN t_StockQty q ON q.FStockID = m.FStockID AND q.FGoodsID = d.mFGoodID
        WHERE d.mFInterID = @hEntryID AND m.FCorpID = @hCorpID
        ORDER BY d.mFRowNo
END
GO

-- A corp's goods with their stock in one store, by class (0 for all) and number, barcode or name;
-- paged, 0-based. Brand and data type are not kept.
CREATE PROCEDURE pr_Rpt_GetStockTotalTime
    @mPageSize INT, @mPageIndex INT, @mCorpID INT, @mStockID BIGINT, @mClassID BIGINT, @mBrandID BIGINT, @mNumber VARCHAR(100), @mDataType INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY g.FItemID) AS FRow, COUNT(*) OVER () AS FRowCount,
            g.FItemID, g.FNumber, g.FCode, g.FName, g.FSpec, g.FUnitName, g.FPosPrice, ISNULL(q.FQty, 0) AS FQty
        FROM t_Goods g LEFT JOIN t_StockQty q ON q.FGoodsID = g.FItemID AND q.FStockID = @mStockID
        WHERE g.FCorpID = @mCorpID AND g.FDeleted > 0 AND (@mClassID = 0 OR g.FClassID = @mClassID)
            AND (@mNumber = '' OR g.FNumber LIKE '%' + @mNumber + '%' OR g.FCode LIKE '%' + @mNumber + '%' OR g.FName LIKE '%' + @mNumber + '%')
    ) t
    WHERE t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize
    ORDER BY t.FRow
END
GO

-- POS sales by goods in a date range, with their cost (purchase price) and profit, biggest first;
-- paged, 0-based. The list type is not used.
CREATE PROCEDURE pr_Rpt_GetPosProfit
    @mPageSize INT, @mPageIndex INT, @mDate1 VARCHAR(20), @mDate2 VARCHAR(20), @mCorpID INT, @mStockID BIGINT, @mListType INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY SUM(l.mFActualAmount) DESC, g.FItemID) AS FRow, COUNT(*) OVER () AS FRowCount,
            g.FItemID, g.FNumber, g.FName, SUM(l.mFQty) AS FQty, SUM(l.mFActualAmount) AS FAmount, SUM(l.mFQty * ISNULL(g.FPurPrice, 0)) AS FCostAmount,
            SUM(l.mFActualAmount) - SUM(l.mFQty * ISNULL(g.FPurPrice, 0)) AS FProfit
        FROM f_PosSaleLines(@mCorpID, @mStockID, @mDate1, @mDate2) l INNER JOIN t_Goods g ON g.FItemID = l.FGoodsID
        GROUP BY g.FItemID, g.FNumber, g.FName
    ) t
    WHERE t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize
    ORDER BY t.FRow
END
GO

-- A store's bills for the terminal: goods orders (@mBillType 10) as the platform sees them, else
-- warehouse bills of that type. The list type is not used.
CREATE PROCEDURE pr_Rpt_GetBllList
    @mPageSize INT, @mPageIndex INT, @mDate1 VARCHAR(20), @mDate2 VARCHAR(20), @mCorpID BIGINT, @mCheckFlag INT, @mBillType INT,
    @mStockID INT, @mObjectID INT, @mBillNo VARCHAR(50), @mListType INT
AS
    IF @mBillType = 10
        EXEC pr_Rpt_GetBllList_MallOd @mPageSize, @mPageIndex, @mDate1, @mDate2, @mCorpID, @mCheckFlag, @mBillType, @mStockID, @mObjectID, @mBillNo, @mCheckFlag
    ELSE
        EXEC pr_Rpt_GetBllList_Ins @mPageSize, @mPageIndex, @mDate1, @mDate2, @mCorpID, @mCheckFlag, @mBillType, @mStockID, @mObjectID, @mBillNo
GO

-- Orders, renewals and SMS credit of a corp: the corp's licence (t_Corpration.FEndTime) and its
-- products' end dates are extended by SetSoftwareService once SxfPay reports the order paid.

-- The next free id of a table's key field (given by name), for keys that are not IDENTITY: past
-- the table's largest and past every id handed out before, so an id is handed out once; @FCount
-- ids are taken.
CREATE PROCEDURE pr_bi_GetMaxAutoID
    @FTableName VARCHAR(50), @FFieldName VARCHAR(50), @FCount INT, @FMaxID BIGINT OUTPUT
AS
BEGIN
    DECLARE @sql NVARCHAR(500), @FLastID BIGINT
    SET @sql = N'SELECT @id = ISNULL(MAX(' + @FFieldName + N'), 0) + 1 FROM ' + @FTableName
    EXEC sp_executesql @sql, N'@id BIGINT OUTPUT', @FMaxID OUTPUT
    SELECT @FLastID = FLastID FROM t_MaxAutoID WHERE FTableName = @FTableName AND FFieldName = @FFieldName
    IF @FLastID IS NULL
        INSERT INTO t_MaxAutoID (FTableName, FFieldName, FLastID) VALUES (@FTableName, @FFieldName, 0)
    ELSE IF @FLastID >= @FMaxID
        SET @FMaxID = @FLastID + 1
    UPDATE t_MaxAutoID SET FLastID = @FMaxID + ISNULL(@FCount, 1) - 1 WHERE FTableName = @FTableName AND FFieldName = @FFieldName
END
GO

-- The same as one row: FLastID, the next free id.
CREATE PROCEDURE pr_bi_GetMaxAutoIDEx
    @strTablename NVARCHAR(50), @strFieldname NVARCHAR(50)
AS
BEGIN
    DECLARE @FLastID BIGINT
    EXEC pr_bi_GetMaxAutoID @strTablename, @strFieldname, 1, @FLastID OUTPUT
    SELECT @FLastID AS FLastID
END
GO

-- A new order number (FBillNo) of an order type for a corp: type, date, corp and a running number.
CREATE PROCEDURE Pr_GetBillOrderNoMore
    @FType INT, @FCorpID INT, @FUserID BIGINT
AS
BEGIN
    DECLARE @FNext BIGINT
    EXEC pr_bi_GetMaxAutoID 'y_iPay', 'FItemID', 1, @FNext OUTPUT
    SELECT CAST(@FType AS VARCHAR(2)) + CONVERT(VARCHAR(8), GETDATE(), 112) + CAST(@FCorpID AS VARCHAR(10)) + RIGHT('00000' + CAST(@FNext AS VARCHAR(10)), 5) AS FBillNo
END
GO

-- Gives the corp a row for each base product (FAppType 0) it lacks, ending with the corp's licence.
-- Returns no rows.
CREATE PROCEDURE pr_bi_SetCorpProdcutAuto
    @FCorpID INT
AS
BEGIN
    INSERT INTO t_CorpProduct (FCorpID, FProductID, FDetailID, FEndDate)
    SELECT @FCorpID, p.FItemID, 0, c.FEndTime FROM t_AppProduct p INNER JOIN t_Corpration c ON c.FItemID = @FCorpID
    WHERE p.FAppType = 0 AND NOT EXISTS (SELECT 1 FROM t_CorpProduct cp WHERE cp.FCorpID = @FCorpID AND cp.FProductID = p.FItemID)
END
GO

-- The app centre: every product, by name, with the corp's end date for it.
CREATE PROCEDURE pr_bi_GetCorpAppCenter
    @FCorpID INT, @FName NVARCHAR(50), @FType INT
AS
BEGIN
    SELECT p.FItemID, p.FName, p.FAppType, cp.FEndDate
    FROM t_AppProduct p LEFT JOIN t_CorpProduct cp ON cp.FProductID = p.FItemID AND cp.FCorpID = @FCorpID
    WHERE @FName = '' OR p.FName LIKE '%' + @FName + '%'
    ORDER BY p.FItemID
END
GO

-- A corp's SMS account (made empty on first use): signature and messages left.
CREATE PROCEDURE pr_bi_GetCorpSMS
    @FCorpID INT
AS
BEGIN
    IF NOT EXISTS (SELECT 1 FROM t_CorpSMS WHERE FCorpID = @FCorpID)
        INSERT INTO t_CorpSMS (FCorpID, FSmsSign, FQty, FUsedQty) VALUES (@FCorpID, '', 0, 0)
    SELECT FCorpID, FSmsSign, FQty, FUsedQty, FQty - FUsedQty AS FLeftQty FROM t_CorpSMS WHERE FCorpID = @FCorpID
END
GO

-- Credits a paid SMS order (y_iPay type 2, FYear = the messages bought) once.
CREATE PROCEDURE pr_bi_RechargeSMS
    @FBillNo VARCHAR(50), @FPayID VARCHAR(64)
AS
BEGIN
    DECLARE @FItemID BIGINT, @FCorpID INT, @FQty INT
    SELECT @FItemID = FItemID, @FCorpID = FCorpID, @FQty = FYear FROM y_iPay WHERE FBillNo = @FBillNo AND FType = 2 AND FPay = 0
    IF @FItemID IS NULL
    BEGIN
        SELECT 0 AS retvalue, N'订单不存在或已充值' AS msg
        RETURN
    END
    UPDATE y_iPay SET FPay = 1, FPayID = @FPayID, FPayTime = GETDATE() WHERE FItemID = @FItemID
    IF NOT EXISTS (SELECT 1 FROM t_CorpSMS WHERE FCorpID = @FCorpID)
        INSERT INTO t_CorpSMS (FCorpID, FSmsSign, FQty, FUsedQty) VALUES (@FCorpID, '', 0, 0)
    UPDATE t_CorpSMS SET FQty = FQty + @FQty WHERE FCorpID = @FCorpID
    SELECT 1 AS retvalue, N'充值成功' AS msg
END
GO

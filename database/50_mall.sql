-- The shopper's mall mini-program (Mall controller).

-- The parts of a string between separators, as rows of col.
CREATE FUNCTION f_split(@str NVARCHAR(4000), @sep NVARCHAR(10)) RETURNS TABLE AS RETURN (
    WITH parts(col, rest) AS (
        SELECT CAST(NULL AS NVARCHAR(4000)), @str + @sep
        UNION ALL
        SELECT LEFT(rest, CHARINDEX(@sep, rest) - 1), SUBSTRING(rest, CHARINDEX(@sep, rest) + LEN(@sep), LEN(rest))
        FROM parts WHERE CHARINDEX(@sep, rest) > 0)
    SELECT col FROM parts WHERE col IS NOT NULL)
GO

-- A goods class and every class below it, as rows of FItemID.
CREATE FUNCTION f_GetSonNode(@FItemID INT) RETURNS TABLE AS RETURN (
    WITH nodes(FItemID) AS (
        SELECT CAST(@FItemID AS BIGINT)
        UNION ALL
        SELECT c.FItemID FROM t_GoodsClass c INNER JOIN nodes n ON c.FParentID = n.FItemID)
    SELECT FItemID FROM nodes)
GO

-- A corp's adverts of a type (0 carousel, 1 class navigation, 2 positions), the first @TopNum (0 for all).
CREATE PROCEDURE pr_wap_GetAdvList
    @FCorpID BIGINT, @FDataType INT, @TopNum INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY a.FOrder, a.FItemID) AS FRow, a.FItemID, a.FName, ISNULL(h.FHostUrl, '') + a.FImgUrl AS FImgUrl, a.FUrlType,
            CASE a.FUrlType WHEN 0 THEN a.FGoodsID ELSE a.FGoodsClsID END AS FUrlID
        FROM t_Advertise a LEFT JOIN t_Corpration c ON c.FItemID = a.FCorpID LEFT JOIN t_BaseHost h ON h.FHostID = c.FHostID
        WHERE a.FCorpID = @FCorpID AND a.FDataType = @FDataType AND a.FSendFlag = 1
    ) t
    WHERE @TopNum = 0 OR t.FRow <= @TopNum
    ORDER BY t.FRow
END
GO

-- The mall's goods (t_GoodsMall) of a corp, by class with the classes below it (0 for all), brand
-- (0 for all) and name; order 1 by price rising, 2 by price falling, else as listed; paged, 0-based.
CREATE PROCEDURE pr_wap_GetGoodFormClass
    @mPageSize INT, @mPageIndex INT, @m_Member_Class_ID INT, @mCorpID INT, @mBrandID INT, @mOrderType INT, @mConditon NVARCHAR(100)
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY CASE @mOrderType WHEN 1 THEN a.FPosPrice WHEN 2 THEN -a.FPosPrice ELSE 0 END, a.FItemID) AS FRow,
            a.FItemID, a.FName, a.FSpec, a.FUnitName, a.FPosPrice AS FPrice, a.FClassID, b.FGoodImg
        FROM t_GoodsMall m INNER JOIN t_Goods a ON m.FGoodsID = a.FItemID INNER JOIN t_GoodsDetail b ON a.FItemID = b.FItemID
        WHERE a.FDeleted = 1 AND m.FMallFlag = 1 AND m.FCorpID = @mCorpID
            AND (@m_Member_Class_ID = 0 OR a.FClassID IN (SELECT FItemID FROM f_GetSonNode(@m_Member_Class_ID)))
            AND (@mBrandID <= 0 OR a.FBrandItemID = @mBrandID)
            AND (@mConditon = '' OR a.FName LIKE '%' + @mConditon + '%')
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- One goods item in the corp's mall (t_GoodsMall) with its images ('$'-separated FProImage).
CREATE PROCEDURE pr_wap_GetGoodDetail
    @mCorpID BIGINT, @FItemID BIGINT
AS
BEGIN
    SELECT a.FItemID, a.FName, a.FSpec, a.FUnitName, a.FPosPrice AS FPrice, a.FClassID, b.FGoodImg, b.FProImage, b.FWeight, b.FBulk
    FROM t_Goods a LEFT JOIN t_GoodsDetail b ON a.FItemID = b.FItemID
    WHERE a.FItemID = @FItemID AND a.FDeleted = 1
        AND EXISTS (SELECT 1 FROM t_GoodsMall m WHERE m.FGoodsID = a.FItemID AND m.FCorpID = @mCorpID AND m.FMallFlag = 1)
END
GO

-- The price a goods item goes into the cart at: the price of the corp's newest live seckill
-- (FDelete > 0) while it runs, as the order takes it, else its POS price, else the price the shopper saw.
CREATE PROCEDURE pr_wap_GetGoodPrice
    @mGoodID BIGINT, @mCorpID BIGINT, @OldPrice DECIMAL(18,2)
AS
BEGIN
    SELECT ISNULL((SELECT TOP 1 d.FSeckillPrce FROM t_GoodsSeckillDetail d INNER JOIN t_GoodsSeckill s ON s.FItemID = d.FSeckillID
                   WHERE d.FGoodsID = @mGoodID AND s.FCorpID = @mCorpID AND s.FDelete > 0 AND GETDATE() BETWEEN s.FStartDate AND s.FEndDate
                   ORDER BY s.FCreateDate DESC),
           ISNULL((SELECT FPosPrice FROM t_Goods WHERE FItemID = @mGoodID), @OldPrice)) AS FPrice
END
GO

-- Gives a new member the corp's coupons that are sent automatically (FAutoSendFlag 1), once each,
-- valid from today for the coupon's days or within its dates. Returns no rows.
CREATE PROCEDURE pr_bi_CouponGive
    @FCorpID INT, @FMemberID BIGINT, @FBillNo VARCHAR(50)
AS
BEGIN
    INSERT INTO y_CouponSend (FCorpID, FCouponID, FCouponType, FMemberID, FNumber, FBillNo, FAmount, FStatus, FSendUserID, FSendTime,
        FStartTime, FEndTime, FCreateDate, FDeleted)
    SELECT @FCorpID, c.FItemID, c.FClassID, @FMemberID, CAST(c.FItemID AS VARCHAR(20)) + '-' + CAST(@FMemberID AS VARCHAR(20)), @FBillNo, c.FValue, 0, 0,
        GETDATE(), CASE WHEN c.FDateType = 1 THEN GETDATE() ELSE c.FStartDate END,
        CASE WHEN c.FDateType = 1 THEN DATEADD(day, c.FDays, GETDATE()) ELSE c.FEndDate END, GETDATE(), 1
    FROM t_Coupon c
    WHERE c.FCorpID = @FCorpID AND c.FAutoSendFlag = 1 AND c.FDeleted = 1
        AND NOT EXISTS (SELECT 1 FROM y_CouponSend s WHERE s.FCouponID = c.FItemID AND s.FMemberID = @FMemberID)
END
GO

-- What the shopper's cart of one import kind (0 domestic, 1 imported) comes to.
CREATE PROCEDURE pr_wap_GetTotalAmount
    @FWeixinID NVARCHAR(20), @FCorpID NVARCHAR(20), @FImportFlag NVARCHAR(5)
AS
BEGIN
    SELECT CONVERT(NUMERIC(18,2), ISNULL(SUM(a.FQty * a.FPrice), 0)) AS FTotal
    FROM y_Mall_Shopping a INNER JOIN t_Goods b ON a.FGoodsID = b.FItemID
    WHERE a.FWeixinID = CAST(@FWeixinID AS BIGINT) AND a.FCorpID = CAST(@FCorpID AS BIGINT) AND b.FImportFlag = CAST(@FImportFlag AS INT)
END
GO

-- Brings a new order's totals up to date from its lines: quantity and number of lines; the points
-- its payment cuts (FCutIntegral) are taken from the member and written to the points history.
CREATE PROCEDURE pr_wap_SetMallBillData
    @KInterID BIGINT
AS
BEGIN
    DECLARE @FPoint DECIMAL(18,2), @FMemberID BIGINT
    UPDATE y_Mall_Master SET FQty = (SELECT ISNULL(SUM(mFQty), 0) FROM y_Mall_Detail WHERE MInterID = @KInterID),
        FPiece = (SELECT COUNT(*) FROM y_Mall_Detail WHERE MInterID = @KInterID)
    WHERE KInterID = @KInterID
    SELECT @FPoint = ISNULL(SUM(FCutIntegral), 0) FROM y_Mall_Payment WHERE MInterID = @KInterID
    SELECT @FMemberID = w.FMemberID FROM y_Mall_Master m INNER JOIN t_UserWeixin w ON w.FItemID = m.FWeixinID WHERE m.KInterID = @KInterID
    IF @FPoint > 0 AND @FMemberID > 0
    BEGIN
        UPDATE t_Member SET FPoint = ISNULL(FPoint, 0) - @FPoint WHERE FItemID = @FMemberID
        INSERT INTO t_MemberDpPoint (FCorpID, FMemberID, FStockID, FUserID, FBillNo, FDate, FDataType, FPoint, FSetPoint, FRemark)
        SELECT m.FCorpID, @FMemberID, m.FStockID, 0, m.FBillNo, GETDATE(), 2, -@FPoint, (SELECT FPoint FROM t_Member WHERE FItemID = @FMemberID), N'积分兑换'
        FROM y_Mall_Master m WHERE m.KInterID = @KInterID
    END
END
GO

-- A shopper's orders (c, the order) with their payment (a); @mConditon is the caller's filter on
-- them ("and c.FStateID = 1 ..."); paged, 0-based.
CREATE PROCEDURE pr_wap_GetOrderList
    @mPageSize INT, @mPageIndex INT, @mWeiXinID BIGINT, @mCorpID BIGINT, @mConditon NVARCHAR(2000)
AS
BEGIN
    DECLARE @sql NVARCHAR(4000), @first INT, @last INT
    SET @first = @mPageIndex * @mPageSize
    SET @last = (@mPageIndex + 1) * @mPageSize
    SET @sql = N'SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY c.FDate DESC, c.KInterID DESC) AS FRowId, COUNT(*) OVER () AS FRowCount,
            a.MInterID, c.FBillNo, d.FName AS PayName, c.FPiece, a.FPayID, c.FPayType, a.FPayRealAmount, c.FStateID, bs.FName AS FStateName, c.FDate
        FROM y_Mall_Master c INNER JOIN y_Mall_Payment a ON a.MInterID = c.KInterID
            LEFT JOIN t_Payment_Mall d ON d.FItemID = a.FPayID LEFT JOIN t_BillState bs ON bs.FItemID = c.FStateID
        WHERE c.FWeixinID = @w AND c.FCorpID = @c ' + @mConditon + N') t
        WHERE t.FRowId > @first AND t.FRowId <= @last ORDER BY t.FRowId'
    EXEC sp_executesql @sql, N'@w BIGINT, @c BIGINT, @first INT, @last INT', @mWeiXinID, @mCorpID, @first, @last
END
GO

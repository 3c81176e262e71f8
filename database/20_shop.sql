-- The shop ordering mini-program (Business and Shop controllers) and the shop's own data.

-- Goods a shop can order: its own and its platform company's (@mTopCorpID), by class (with the
-- class's children) and by name or barcode, with what the user has in the cart; paged, 0-based.
CREATE PROCEDURE pr_wap_dh_GetGoodsList
    @mPageSize INT, @mPageIndex INT, @mCorpID BIGINT, @mTopCorpID BIGINT, @mUserID BIGINT, @mClassID BIGINT, @mNumber VARCHAR(100), @mType INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY a.FItemID) AS FRow, COUNT(*) OVER () AS FRowCount,
            a.FItemID, a.FCode, a.FName, a.FSpec, a.FUnitName, a.FSelPrice AS FPrice, a.FClassID, d.FGoodImg, ISNULL(s.FQty, 0) AS FQty
        FROM t_Goods a LEFT JOIN t_GoodsDetail d ON d.FItemID = a.FItemID
            LEFT JOIN t_UserShopping s ON s.FGoodsID = a.FItemID AND s.FUserID = @mUserID
        WHERE (a.FCorpID = @mCorpID OR (a.FCorpID = @mTopCorpID AND @mTopCorpID > 0)) AND a.FDeleted > 0
            AND (@mClassID = 0 OR a.FClassID = @mClassID OR a.FClassID IN (SELECT FItemID FROM t_GoodsClass WHERE FParentID = @mClassID))
            AND (@mNumber = '' OR a.FName LIKE '%' + @mNumber + '%' OR a.FCode LIKE '%' + @mNumber + '%')
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- One goods item a shop can order (its own or its platform company's), with its images
-- ('$'-separated FProImage) and the user's cart quantity.
CREATE PROCEDURE pr_wap_dh_GetGoodsDetail
    @mCorpID BIGINT, @mUserID BIGINT, @mGoodsID BIGINT
AS
BEGIN
    SELECT a.FItemID, a.FCode, a.FName, a.FSpec, a.FUnitName, a.FSelPrice AS FPrice, a.FClassID, d.FGoodImg, d.FProImage,
        ISNULL(s.FQty, 0) AS FQty
    FROM t_Goods a LEFT JOIN t_GoodsDetail d ON d.FItemID = a.FItemID
        LEFT JOIN t_UserShopping s ON s.FGoodsID = a.FItemID AND s.FUserID = @mUserID
    WHERE a.FItemID = @mGoodsID AND a.FDeleted > 0
        AND (a.FCorpID = @mCorpID OR a.FCorpID IN (SELECT FParentID FROM t_Corpration WHERE FItemID = @mCorpID AND FParentID > 0))
END
GO

-- A base item by id and type (the numbers of v_BaseItem). Type 10 is a shop (t_Corpration), found
-- by its id or by its stock's.
CREATE PROCEDURE pr_bi_GetBaseItemInfo
    @FItemID BIGINT, @FItemType VARCHAR(10)
AS
BEGIN
    IF @FItemType = '10'
        SELECT c.FItemID, c.FNumber, c.FName, c.FManager, c.FAddress, c.FStockID, s.FName AS FStockName, c.FEndTime
        FROM t_Corpration c LEFT JOIN t_Stock s ON s.FItemID = c.FStockID
        WHERE c.FItemID = @FItemID OR c.FStockID = @FItemID
    ELSE IF @FItemType = '1' SELECT * FROM t_GoodsClass WHERE FItemID = @FItemID
    ELSE IF @FItemType = '2' SELECT * FROM t_MemberClass WHERE FItemID = @FItemID
    ELSE IF @FItemType = '3' SELECT * FROM t_Supplier WHERE FItemID = @FItemID
    ELSE IF @FItemType = '4' SELECT * FROM t_MemberRank WHERE FItemID = @FItemID
    ELSE IF @FItemType = '5' SELECT * FROM t_Goods WHERE FItemID = @FItemID
    ELSE IF @FItemType = '6' SELECT * FROM t_Member WHERE FItemID = @FItemID
    ELSE IF @FItemType = '7' SELECT * FROM t_MemberTimeClass WHERE FItemID = @FItemID
    ELSE IF @FItemType = '8' SELECT * FROM t_Employee WHERE FItemID = @FItemID
    ELSE IF @FItemType = '9' SELECT FItemID, FCorpID, FNumber, FName, FTelephone, FAddress, FType, FAuthorityID, FRemark FROM t_User WHERE FItemID = @FItemID
    ELSE IF @FItemType = '11' SELECT * FROM t_MemberTime WHERE FItemID = @FItemID
END
GO

-- A shop's goods orders to its platform (y_Pra_Master, saved by the ERP), by date, bill number and
-- state (@mDataType 1 to ship, 2 to receive, 3 done, else all); paged, 0-based.
CREATE PROCEDURE pr_Rpt_GetBllList_Require
    @mPageSize INT, @mPageIndex INT, @mDate1 VARCHAR(20), @mDate2 VARCHAR(20), @mCorpID BIGINT, @mCheckFlag INT, @mStockID INT,
    @mObjectID INT, @mBillNo VARCHAR(50), @mDataType INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY m.FDate DESC, m.KInterID DESC) AS FRow, COUNT(*) OVER () AS FRowCount,
            m.KInterID, m.FBillNo, m.FDate, m.FAmount, m.FRemark, m.FCheckFlag,
            CASE m.FCheckFlag WHEN 0 THEN N'待发货' WHEN 1 THEN N'待收货' ELSE N'已完成' END AS FStateName
        FROM y_Pra_Master m
        WHERE m.FCorpID = @mCorpID AND m.FDataType = 10
            AND (@mDate1 = '' OR m.FDate >= @mDate1) AND (@mDate2 = '' OR m.FDate < DATEADD(day, 1, @mDate2))
            AND (@mStockID = 0 OR m.FRStockID = @mStockID)
            AND (@mBillNo = '' OR m.FBillNo LIKE '%' + @mBillNo + '%')
            AND (@mDataType NOT IN (1, 2, 3) OR m.FCheckFlag = @mDataType - 1)
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

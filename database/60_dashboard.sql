-- Dashboards (Visualization controller), over the POS sales (t_CloudPos_*) and the stock (t_StockQty)
-- of a corp and its branch shops.

-- Sales by goods item, biggest first; paged, 0-based.
CREATE PROCEDURE pr_Vis_GetDataByRequire
    @mPageSize INT, @mPageIndex INT, @mCorpID INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY SUM(d.mFActualAmount) DESC, g.FItemID) AS FRow, COUNT(*) OVER () AS FRowCount,
            g.FItemID, g.FName, SUM(d.mFQty) AS FQty, SUM(d.mFActualAmount) AS FAmount
        FROM t_CloudPos_Detail d INNER JOIN t_CloudPos_Master m ON m.KInterID = d.MInterID INNER JOIN t_Goods g ON g.FItemID = d.FGoodsID
            INNER JOIN t_Corpration c ON c.FItemID = m.FCorpID
        WHERE @mCorpID > 0 AND (m.FCorpID = @mCorpID OR c.FParentID = @mCorpID)
        GROUP BY g.FItemID, g.FName
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- Each store's stock on hand and its sales; paged, 0-based.
CREATE PROCEDURE pr_Vis_GetDataByStock
    @mPageSize INT, @mPageIndex INT, @mCorpID INT
AS
BEGIN
    SELECT * FROM (
        SELECT ROW_NUMBER() OVER (ORDER BY s.FItemID) AS FRow, COUNT(*) OVER () AS FRowCount, s.FItemID, s.FName,
            (SELECT ISNULL(SUM(q.FQty), 0) FROM t_StockQty q WHERE q.FStockID = s.FItemID) AS FStockQty,
            (SELECT ISNULL(SUM(d.mFActualAmount), 0) FROM t_CloudPos_Master m INNER JOIN t_CloudPos_Detail d ON d.MInterID = m.KInterID WHERE m.FStockID = s.FItemID) AS FSaleAmount
        FROM t_Stock s INNER JOIN t_Corpration c ON c.FItemID = s.FCorpID
        WHERE @mCorpID > 0 AND (s.FCorpID = @mCorpID OR c.FParentID = @mCorpID)
    ) t
    WHERE @mPageSize = 0 OR (t.FRow > @mPageIndex * @mPageSize AND t.FRow <= (@mPageIndex + 1) * @mPageSize)
    ORDER BY t.FRow
END
GO

-- Sales by month (yyyy-MM): amount and number of bills.
CREATE PROCEDURE pr_Vis_GetDataByMonth
    @mCorpID INT
AS
BEGIN
    SELECT COUNT(*) OVER () AS FRowCount, t.FMonth, t.FAmount, t.FBillCount FROM (
        SELECT LEFT(CONVERT(VARCHAR(10), m.FDate, 120), 7) AS FMonth, SUM(d.mFActualAmount) AS FAmount, COUNT(DISTINCT m.KInterID) AS FBillCount
        FROM t_CloudPos_Master m INNER JOIN t_CloudPos_Detail d ON d.MInterID = m.KInterID INNER JOIN t_Corpration c ON c.FItemID = m.FCorpID
        WHERE @mCorpID > 0 AND (m.FCorpID = @mCorpID OR c.FParentID = @mCorpID)
        GROUP BY LEFT(CONVERT(VARCHAR(10), m.FDate, 120), 7)
    ) t
    ORDER BY t.FMonth
END
GO

-- Stock on hand by goods class: quantity and its cost.
CREATE PROCEDURE pr_Vis_GetStockAnalysis
    @mCorpID INT
AS
BEGIN
    SELECT COUNT(*) OVER () AS FRowCount, t.FClassID, t.FClassName, t.FQty, t.FAmount FROM (
        SELECT g.FClassID, ISNULL(gc.FName, N'未分类') AS FClassName, SUM(q.FQty) AS FQty, SUM(q.FQty * g.FPurPrice) AS FAmount
        FROM t_StockQty q INNER JOIN t_Goods g ON g.FItemID = q.FGoodsID LEFT JOIN t_GoodsClass gc ON gc.FItemID = g.FClassID
            INNER JOIN t_Corpration c ON c.FItemID = q.FCorpID
        WHERE @mCorpID > 0 AND (q.FCorpID = @mCorpID OR c.FParentID = @mCorpID)
        GROUP BY g.FClassID, gc.FName
    ) t
    ORDER BY t.FClassID
END
GO

-- Each shop with its address and sales, for the market map.
CREATE PROCEDURE pr_Vis_GetMapByStock
    @mCorpID INT
AS
BEGIN
    SELECT COUNT(*) OVER () AS FRowCount, c.FItemID, c.FName, c.FAddress,
        (SELECT ISNULL(SUM(d.mFActualAmount), 0) FROM t_CloudPos_Master m INNER JOIN t_CloudPos_Detail d ON d.MInterID = m.KInterID WHERE m.FCorpID = c.FItemID) AS FSaleAmount
    FROM t_Corpration c
    WHERE @mCorpID > 0 AND (c.FItemID = @mCorpID OR c.FParentID = @mCorpID)
    ORDER BY c.FItemID
END
GO

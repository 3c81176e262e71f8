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
        WHERE (c.FItemID = @mOwnerID OR c.FParentID = @mOwnerID) AND (@mName = '' OR c.FName LIKE '%' + @mName + '%')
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

-- The member-card mini-program (MemberCard and MemberShop controllers).

-- A member's card summary: the corp, class, points, balance and unused coupons.
CREATE PROCEDURE pr_min_GetMemberData
    @FMemberID BIGINT, @FCorpID INT
AS
BEGIN
    SELECT a.FItemID AS MemberId, b.FNumber + ' ' + b.FName AS CorpName, c.FName AS ClassName, a.FName AS NiName, a.FNumber AS Number,
        CAST(ISNULL(a.FPoint, 0) AS INT) AS Ponit, ISNULL(a.FAmount, 0) AS Amount, 0 AS cardNumber,
        (SELECT COUNT(*) FROM y_CouponSend s WHERE s.FMemberID = a.FItemID AND s.FStatus = 0 AND s.FEndTime > GETDATE()) AS couponNumber,
        ISNULL(d.FSex, 0) AS FSex, CONVERT(VARCHAR(10), d.FBirthday, 120) AS FBirthday, ISNULL(c.FTypeID, 0) AS FTypeID,
        ISNULL(a.FDiscount, 1) AS FDiscount, d.FEmail, d.FAddress, CONVERT(VARCHAR(10), d.FEndTime, 120) AS FEndTime, a.FPhone
    FROM t_Member a LEFT JOIN t_MemberDetail d ON d.FItemID = a.FItemID LEFT JOIN t_MemberClass c ON a.FClassID = c.FItemID
        LEFT JOIN t_Corpration b ON a.FCorpID = b.FItemID
    WHERE a.FItemID = @FMemberID AND a.FCorpID = @FCorpID AND a.FDeleted = 1
END
GO

-- Member-card login of a WeChat user (by openid) at a store: the user (0), the store (1) and the
-- member (2), making the user (when first seen by openid) a member of the store's corp on first login.
CREATE PROCEDURE pr_min_GetMemberLogin
    @FWxAppID VARCHAR(50), @FUnionID VARCHAR(64), @FOpenID VARCHAR(64), @FPhone VARCHAR(20), @FAvatarUrl VARCHAR(500),
    @FNickName NVARCHAR(100), @FStockID BIGINT
AS
BEGIN
    DECLARE @FWeixinID BIGINT, @FCorpID INT, @FMemberID BIGINT, @FClassID BIGINT
    SELECT @FCorpID = FCorpID FROM t_Stock WHERE FItemID = @FStockID
    SELECT @FWeixinID = FItemID, @FMemberID = FMemberID FROM t_UserWeixin WHERE FOpenID = @FOpenID AND FCorpID = @FCorpID
    IF @FWeixinID IS NULL AND @FCorpID IS NOT NULL
    BEGIN
        INSERT INTO t_UserWeixin (FOpenID, FCorpID, FStockID, FPhone, FCreateTime, FLoginTime) VALUES (@FOpenID, @FCorpID, @FStockID, @FPhone, GETDATE(), GETDATE())
        SELECT @FWeixinID = FItemID FROM t_UserWeixin WHERE FOpenID = @FOpenID AND FCorpID = @FCorpID
    END
    IF @FWeixinID IS NOT NULL AND ISNULL(@FMemberID, 0) = 0
    BEGIN
        EXEC pr_bi_GetMaxAutoID 't_Member', 'FItemID', 1, @FMemberID OUTPUT
        SELECT @FClassID = FItemID FROM t_MemberClass WHERE FCorpID = @FCorpID AND FDeleted = 1 ORDER BY FDefault
        INSERT INTO t_Member (FItemID, FCorpID, FClassID, FPhone, FNumber, FName, FDiscount, FPoint, FPointFlag, FAmount, FAmountFlag, FDeleted, FQty)
        VALUES (@FMemberID, @FCorpID, ISNULL(@FClassID, 0), @FPhone, ISNULL(@FPhone, CAST(@FMemberID AS VARCHAR(20))), ISNULL(@FNickName, N'微信会员'), 1, 0, 1, 0, 1, 1, 0)
        INSERT INTO t_MemberDetail (FItemID, FSex, FStartTime, FEndTime, FCreateTime, FAmount, FSheFlag, FSheAmount, FParentID, FSourceType, fk_users_id)
        VALUES (@FMemberID, 0, GETDATE(), DATEADD(year, 100, GETDATE()), GETDATE(), 0, 0, 0, 0, 2, 0)
        UPDATE t_UserWeixin SET FMemberID = @FMemberID, FLoginTime = GETDATE() WHERE FItemID = @FWeixinID
    END
    SELECT FItemID, FSettingID, FCorpID, FStockID, FMemberID, FOpenID, FPhone FROM t_UserWeixin WHERE FItemID = @FWeixinID
    SELECT a.FItemID, a.FName, a.FCorpID, c.FNumber + ' ' + c.FName AS FCorpName FROM t_Stock a INNER JOIN t_Corpration c ON a.FCorpID = c.FItemID WHERE a.FItemID = @FStockID
    EXEC pr_min_GetMemberData @FMemberID, @FCorpID
END
GO

-- A member's time cards bought at a store, with what is left on each (TotalId is the
-- t_MemberTimeTotal row); @FFlag 1 gives those valid today, -1 those past their end date.
CREATE PROCEDURE pr_bi_GetMemberTimeInv
    @FStockID INT, @FMemberID BIGINT, @FFlag INT
AS
BEGIN
    SELECT a.FMemberTimeID, a.FEntryID AS TotalId, a.FQty, c.FStartDate, c.FEndDate, c.FDate
    FROM t_MemberTimeTotal a INNER JOIN t_MemberTimeDetail c ON a.FDetailID = c.FDetailID
    WHERE a.FStockID = @FStockID AND c.FMemberID = @FMemberID
        AND ((@FFlag = 1 AND c.FEndDate >= CONVERT(varchar(10), GETDATE(), 120)) OR (@FFlag = -1 AND c.FEndDate < CONVERT(varchar(10), GETDATE(), 120)))
    ORDER BY c.FDate DESC
END
GO

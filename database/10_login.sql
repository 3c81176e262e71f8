-- Staff login of the mini-programs (MiniMngCommon.OnUserLogin): the account by number (or an
-- 11-digit phone) and encrypted password, refused when the corp's software licence (FEndTime) has
-- run out; binds the WeChat openid to the user and answers the ids the session token carries.
CREATE PROCEDURE pr_min_UserLogin
    @phone VARCHAR(50), @userpwd VARCHAR(100), @openID VARCHAR(64)
AS
BEGIN
    DECLARE @FUserID INT, @FCorpID INT
    SELECT @FUserID = FItemID, @FCorpID = FCorpID FROM t_User
    WHERE ((FNumber = @phone) OR ((FTelephone = @phone) AND (LEN(@phone) = 11))) AND (FPassword = @userpwd) AND (@phone <> '') AND FDeleted > 0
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
    IF @openID <> ''
    BEGIN
        IF EXISTS (SELECT 1 FROM t_UserWeixin WHERE FOpenID = @openID)
            UPDATE t_UserWeixin SET FUserID = @FUserID, FCorpID = @FCorpID, FLoginTime = GETDATE() WHERE FOpenID = @openID
        ELSE
            INSERT INTO t_UserWeixin (FOpenID, FUserID, FCorpID, FCreateTime, FLoginTime) VALUES (@openID, @FUserID, @FCorpID, GETDATE(), GETDATE())
    END
    SELECT 1 AS retvalue, N'登录成功' AS msg, u.FItemID AS FUserID, u.FCorpID, u.FNumber, u.FName, c.FName AS FCorpName, c.FStockID, c.FParentID,
        CASE WHEN c.FParentID > 0 THEN c.FParentID ELSE c.FItemID END AS FOwnerID, c.FEndTime
    FROM t_User u INNER JOIN t_Corpration c ON c.FItemID = u.FCorpID
    WHERE u.FItemID = @FUserID
END
GO

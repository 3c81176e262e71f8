-- The product's database: each table the code reads or writes, with the columns it uses.
-- Run by the SQL Server stand-in into a new store at start (batches split by GO).

CREATE TABLE t_CorpHost (
    FMinCorpID INT, FMaxCorpID INT, FDbHostIP VARCHAR(50), FDbHostNetIP VARCHAR(50), FDbSplit VARCHAR(20),
    FMasterSplit INT, FMainWebService VARCHAR(200)
)
GO
CREATE TABLE t_Corpration (
    FItemID INT PRIMARY KEY, FParentID INT DEFAULT 0, FStockID BIGINT, FNumber VARCHAR(50), FName NVARCHAR(100),
    FManager NVARCHAR(50), FAddress NVARCHAR(200), FBusinessKey VARCHAR(50), FAdvUrl VARCHAR(200), FEndTime DATETIME
)
GO
CREATE TABLE t_WebServiceLog (
    FItemID BIGINT IDENTITY(1,1), FDateTime DATETIME, FDataType VARCHAR(20), FSendStr TEXT, FResultStr TEXT, FResultFlag VARCHAR(2)
)
GO
CREATE TABLE t_SystemInfo (privacy NTEXT, about_us NTEXT, contact NTEXT)
GO
CREATE TABLE t_GoodsClass (
    FItemID BIGINT PRIMARY KEY, FCorpID BIGINT, FParentID BIGINT DEFAULT 0, FName NVARCHAR(100), FIcon VARCHAR(200), FDeleted INT DEFAULT 1
)
GO
CREATE TABLE t_Goods (
    FItemID BIGINT PRIMARY KEY, FCorpID BIGINT, FClassID BIGINT, FCode VARCHAR(50), FNumber VARCHAR(50), FName NVARCHAR(100),
    FSpec NVARCHAR(100), FUnitName NVARCHAR(20), FSelPrice DECIMAL(18,2), FPosPrice DECIMAL(18,2), FPurPrice DECIMAL(18,2),
    FImportFlag INT DEFAULT 0, FSubItemID BIGINT DEFAULT 0, FConvert DECIMAL(18,4) DEFAULT 1, FLowestDis DECIMAL(18,2), FDeleted INT DEFAULT 1
)
GO
CREATE TABLE t_GoodsDetail (
    FItemID BIGINT PRIMARY KEY, FGoodImg VARCHAR(500), FProImage VARCHAR(2000), FBulk DECIMAL(18,4), FWeight DECIMAL(18,4)
)
GO
CREATE TABLE t_UserShopping (FUserID BIGINT, FGoodsID BIGINT, FQty DECIMAL(18,4))
GO

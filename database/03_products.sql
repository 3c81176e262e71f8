-- The software products a corp renews (the app centre). Type 0 is the base product every corp has;
-- the terminals are the products whose renewal adds a POS terminal (MiniMngCommon.SetSoftwareService).
INSERT INTO t_AppProduct (FItemID, FName, FAppType) VALUES
    (1, N'云收银系统', 0), (6, N'移动终端', 1), (24, N'营销终端', 1), (25, N'安卓终端', 1)
GO

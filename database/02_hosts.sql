-- This machine's cluster: every corp's data and ERP web service are on 127.0.0.1 (the stand-ins).
INSERT INTO t_CorpHost (FMinCorpID, FMaxCorpID, FDbHostIP, FDbHostNetIP, FDbSplit, FMasterSplit, FMainWebService)
VALUES (0, 2147483647, '127.0.0.1', '127.0.0.1', '', 1, 'http://127.0.0.1:8091/erp')
GO

-- The states of a mall order (y_Mall_Master.FStateID) as the code sets them: new orders wait for
-- payment (0), SxfPay's notice makes them paid (1), cash on delivery (pay method 6) is 6, a free
-- order waits to be shipped (10), and receipt confirmed is 9.
INSERT INTO t_BillState (FItemID, FName) VALUES (0, N'待付款'), (1, N'已付款'), (6, N'货到付款'), (9, N'已完成'), (10, N'待发货')
GO

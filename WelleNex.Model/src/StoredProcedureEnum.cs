/*
 * Gives each database command the program runs a fixed integer code, and uses a SqlParameter
 * attribute on every member to record the comma-separated names of the values that command takes.
 * Members that set CommandType.Text also carry their SQL in CommandText, with an @-placeholder for
 * each listed name. The other members carry only the name list, so the member itself and that list
 * are all this file records for them. Attributes on enum fields can only be read through
 * reflection on the field, so code that runs a command goes from the member to its field and then
 * to the attribute. Values are explicit and run from 0 to 324.
 */
using System;
using System.Linq;
namespace WelleNex.Model
{
    /// <summary>
    /// Every member sets its value explicitly, so a member keeps its integer when others are added,
    /// removed or reordered, and any code that stores or compares these integers relies on that.
    /// Values run without a gap from 0 to 324, so a new member would take 325. It must not reuse an
    /// existing number, because Enum.GetName and ToString would then return only one of the names
    /// sharing that value.
    /// </summary>
    public enum StoredProcedureEnum
    {
        /// <summary>
        /// In this file the names in a Parameter string are written without spaces. A member with
        /// no CommandType or CommandText gets whatever defaults the SqlParameter attribute defines.
        /// Many list members take a StartRow and EndRow pair beside their filters, but the pair's
        /// position differs from member to member, so no common ordering holds across members.
        /// </summary>
        [SqlParameter(Parameter = "Name,Fk_business_id,Sex,Types,StartRow,EndRow,Start_date,End_date,Level,Users_tag")]
        P_Select_GetUsersList = 0,
        [SqlParameter(Parameter = "Name,Fk_business_id,StartRow,EndRow")]
        P_Select_GetDistributorContactsList = 1,
        /// <summary>
        /// Several members take a single Pk_id. The same name is used whether the key refers to an
        /// order, a business, a user or a product, so its meaning comes from the command and not
        /// from the name.
        /// </summary>
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_GetOrderDetailed = 2,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_GetHomeStatistics = 3,
        /// <summary>
        /// The lowercase pk_id in this list is spelled differently from the Pk_id used elsewhere.
        /// Keep the spelling exactly as written when editing, since how the names are matched is
        /// decided by the code that reads the attribute.
        /// </summary>
        [SqlParameter(Parameter = "Fk_business_id,Fk_users_id,Types,Name,StartRow,EndRow,Status,pk_id,Common_Type")]
        P_Select_GetInfotainmentList = 4,
        [SqlParameter(Parameter = "Fk_business_id,Types,Start_date,End_date,Content,StartRow,EndRow")]
        P_Select_GetGroupBuyOrderList = 5,
        [SqlParameter(Parameter = "Types,Fk_business_id,Content,Start_date,End_date,StartRow,EndRow")]
        P_Select_GetBudgetDetailed = 6,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_GetNavigationParentALL = 7,
        [SqlParameter(Parameter = "Content,Is_online,Fk_business_id,Fk_supplier_id,Types,StartRow,EndRow")]
        P_Select_GetTouristProList = 8,
        [SqlParameter(Parameter = "Fk_business_id,Start_date,End_date,Content,Types,StartRow,EndRow")]
        P_Select_GetProductSales = 9,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_GetHotelList = 10,
        [SqlParameter(Parameter = "Fk_business_id,Is_online,Types,Content,StartRow,EndRow,Fk_scenic_id")]
        P_Select_GetEntranceTicket = 11,
        [SqlParameter(Parameter = "Content,Pk_id,StartRow,EndRow")]
        P_Select_GetOrderAppointList = 12,
        [SqlParameter(Parameter = "Fk_business_id,Content,StartRow,EndRow")]
        P_Select_GetUsersWebchatList = 13,
        [SqlParameter(Parameter = "Fk_business_id,Start_date,End_date")]
        P_Select_GetDistributorOrder = 14,
        [SqlParameter(Parameter = "Fk_business_id,Types,Content,StartRow,EndRow")]
        P_Select_GetTurntableOrder = 15,
        [SqlParameter(Parameter = "Fk_business_id,Area,Sex,Start_date,End_date")]
        P_Select_GetProductExtension = 16,
        [SqlParameter(Parameter = "Fk_business_id,Area,Sex,Start_date,End_date,Types,StartRow,EndRow,Content")]
        P_Select_GetLabelUsersList = 17,
        [SqlParameter(Parameter = "Fk_business_id,Pk_id,Content,StartRow,EndRow")]
        P_Select_GetTeambuyPro = 18,
        /// <summary>
        /// Unlike the list members around it, this update takes no StartRow and EndRow. It is
        /// driven by Detailed_id and Order_no plus three Express values.
        /// </summary>
        [SqlParameter(Parameter = "Detailed_id,Order_no,Express,Express_no,Express_date")]
        P_Update_OrderStatus = 19,
        [SqlParameter(Parameter = "Fk_business_id,Area,Sex,Start_date,End_date,Content")]
        P_Select_GetLabelUsersListTag = 20,
        [SqlParameter(Parameter = "Content,Fk_business_id,Mode,Types,Status,Mobile,StartRow,EndRow")]
        P_Select_GetWorkOrder = 21,
        [SqlParameter(Parameter = "Fk_business_id,Status,Start_date,End_date,Content,StartRow,EndRow")]
        P_Select_GetOrderRefund = 22,
        [SqlParameter(CommandType = System.Data.CommandType.Text, Parameter = "Pk_id", CommandText = "SELECT fk_business,address,mobile,name,date_creation FROM b_order WHERE pk_id = @Pk_id")]
        P_Select_GetOrderItem = 23,
        [SqlParameter(Parameter = "Types,Pk_id,Fk_business_id")]
        P_Select_GetOrderDetail = 24,
        /// <summary>
        /// Inserts a b_videonum_application row whose fk_business_id is the value passed as Pk_id.
        /// shop_register_apply is fixed at 1 and date_creation comes from the server clock through
        /// GETDATE().
        /// </summary>
        [SqlParameter(CommandType= System.Data.CommandType.Text,Parameter ="Pk_id", CommandText ="INSERT INTO b_videonum_application(fk_business_id,shop_register_apply,date_creation) VALUES(@Pk_id,1,GETDATE())")]
        P_Insert_VideoNum_BaseInfo = 25,
        [SqlParameter(CommandType = System.Data.CommandType.Text, Parameter = "Pk_id,Code", CommandText = "UPDATE b_videonum_application SET shop_category_list = @Code WHERE fk_business_id = @Pk_id")]
        P_Update_VideoNum_ShopCatInfo = 26,
        /// <summary>
        /// Same shape as the member above, but Code is written to shop_audit_category.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, Parameter = "Pk_id,Code", CommandText = "UPDATE b_videonum_application SET shop_audit_category = @Code WHERE fk_business_id = @Pk_id")]
        P_Update_VideoNum_AuditCat = 27,
        /// <summary>
        /// Reads details and media_type only for rows of the business with type = 1. It reads
        /// b_videonum_data, not the b_videonum_application table that the two updates above change.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, Parameter = "Pk_id", CommandText = "SELECT details,media_type FROM b_videonum_data WHERE fk_business_id = @Pk_id AND type = 1")]
        P_Select_VideoNum_Qualification_Pic = 28,
        [SqlParameter(Parameter = "Pk_id,Status")]
        P_Update_SetOrderRefundStatus = 29,
        [SqlParameter(Parameter = "Pk_id")]
        P_Update_SetOrderRefundIntegral = 30,
        [SqlParameter(Parameter = "Agent_id,Name,StartRow,EndRow,Start_date,End_date")]
        P_Select_GetBusinessSalesStatistics = 31,
        [SqlParameter(Parameter = "Fk_business_id,Name,StartRow,EndRow,Mode")]
        P_Select_GetChannelBusinessList = 32,
        [SqlParameter(Parameter = "Fk_business_id,Content,StartRow,EndRow")]
        P_Select_GetCoverShareProduct = 33,
        [SqlParameter(Parameter = "Code,Start_date,End_date,Content,Types,StartRow,EndRow")]
        P_Select_GetAgentProductSales = 34,
        [SqlParameter(Parameter = "StartRow,EndRow,Fk_business_id,Name,Status")]
        P_Select_GetAgentApplyList = 35,
        [SqlParameter(Parameter = "Pk_id,Types")]
        P_Select_GetProductSupplierInfo = 36,
        [SqlParameter(Parameter = "Fk_business_id,Name,StartRow,EndRow,Status")]
        P_Select_GetBusinessShareProList = 37,
        [SqlParameter(Parameter = "Fk_business_id,Name,StartRow,EndRow,Pk_id")]
        P_Select_GetCanShareProductList = 38,
        [SqlParameter(Parameter = "Fk_business_id,StartRow,EndRow")]
        P_Select_GetMyApplyShareBusinessList = 39,
        [SqlParameter(Parameter = "Fk_business_id")]
        P_Select_GetRealAnalysis = 40,
        [SqlParameter(Parameter = "Fk_business_id")]
        P_Select_GetBusinessUsersCount = 41,
        [SqlParameter(Parameter = "Fk_business_id,Name,StartRow,EndRow,Pk_id,Code")]
        P_Select_GetProductStockAllList = 42,
        [SqlParameter(Parameter = "StartRow,EndRow,Fk_business_id,Name,Status,Fk_meal_id,Pk_id")]
        P_Select_GetMealSeat = 43,
        [SqlParameter(Parameter = "StartRow,EndRow,Fk_business_id,Name,Fk_meal_id,Status,Types")]
        P_Select_GetMealPro = 44,
        [SqlParameter(Parameter = "Fk_business_id,Types,Name,Start_date,End_date,StartRow,EndRow")]
        P_Select_GetProductStock = 45,
        [SqlParameter(Parameter = "Fk_business_id,Types,Name,StartRow,EndRow,Status")]
        P_Select_GetGameProductList = 46,
        [SqlParameter(Parameter = "Fk_business_id,Fk_supplier_id,Name,Status,Mode,One_level,Types,Two_level,StartRow,EndRow,Sort,Share_status")]
        P_Select_GetProductList = 47,
        [SqlParameter(Parameter = "Fk_business_id,Fk_supplier_id,Name,Status,One_level,Two_level,StartRow,EndRow")]
        P_Select_GetProductPackageList = 48,
        [SqlParameter(Parameter = "Fk_business_id,Fk_supplier_id,StartRow,EndRow,Name,Status,One_level")]
        P_Select_GetSubstitutionProductList = 49,
        [SqlParameter(Parameter = "Fk_business_id,Fk_supplier_id,Name,Status,Mode,One_level,Types,Two_level,StartRow,EndRow,Sort")]
        P_Select_GetAuctionProductList = 50,
        /// <summary>
        /// FK_pro_id is written with a capital K here, unlike Fk_pro_id in other lists. Keep it as
        /// written.
        /// </summary>
        [SqlParameter(Parameter = "Pk_id,Types,Name,StartRow,EndRow,FK_pro_id")]
        P_Select_GetProductStockToType = 51,
        [SqlParameter(Parameter = "Fk_business_id,Fk_users_id")]
        P_Select_GetRecursiveLevel = 52,
        [SqlParameter(Parameter = "Fk_business_id,StartRow,EndRow,Name")]
        P_Select_GetNventoryList = 53,
        [SqlParameter(Parameter = "Pk_id,StartRow,EndRow,Name")]
        P_Select_GetNventoryInfoList = 54,
        [SqlParameter(Parameter = "Fk_business_id,StartRow,EndRow,Types,Name,Status")]
        P_Select_GetCommonDictionaryList = 55,
        [SqlParameter(Parameter = "Fk_business_id,Types,StartRow,EndRow,Name,Status")]
        P_Select_GetMallProductList = 56,
        [SqlParameter(Parameter = "Name,Fk_business_id,Start_date,End_date,StartRow,EndRow,Pk_id")]
        P_Select_GetCustomFormList = 57,
        [SqlParameter(Parameter = "Fk_business_id,Content,StartRow,EndRow")]
        P_Select_GetMealSeatList = 58,
        [SqlParameter(Parameter = "Fk_business_id,Types,Status,Pay_type,Start_date,End_date,Name,StartRow,EndRow")]
        P_Select_GetOrderVIPList = 59,
        [SqlParameter(Parameter = "Fk_business_id,Types,Status,Pay_type,Start_date,End_date,Name,StartRow,EndRow")]
        P_Select_GetOrderVideoList = 60,
        [SqlParameter(Parameter = "Fk_business_id,Start_date,End_date,Content,StartRow,EndRow,Status,Types")]
        P_Select_GetCommissionExamineList = 61,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Fk_supplier_id,Start_date,End_date")]
        P_Select_GetProductOrderList = 62,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Fk_supplier_id,Start_date,End_date")]
        P_Select_GetProductOrderListAll = 63,
        [SqlParameter(Parameter = "Name,Address,Fk_business_id,Pay_status,StartRow,EndRow,Start_date,End_date")]
        P_Select_GetProductOrderByAddressList = 64,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Start_date,End_date")]
        P_Select_GetMallProductOrderList = 65,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Fk_users_id,Start_date,End_date")]
        P_Select_GetInfotainmentPayOrderList = 66,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Fk_users_id,Start_date,End_date")]
        P_Select_GetOrderCouponList = 67,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Types,Start_date,End_date,Pk_id")]
        P_Select_GetSupplierSettlementOrderList = 68,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Fk_supplier_id,Start_date,End_date")]
        P_Select_GetAuctionProductOrderList = 69,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Start_date,End_date")]
        P_Select_GetAuctionDepositList = 70,
        /// <summary>
        /// Takes only Name. P_Select_GetCommonRegionList further down looks regions up by parent
        /// code instead.
        /// </summary>
        [SqlParameter(Parameter = "Name")]
        P_Select_GetCommonRegionByName = 71,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_SetCommissionExamine = 72,
        [SqlParameter(Parameter = "Sort,Fk_business_id,Name,StartRow,EndRow,Pk_id,Types")]
        P_Select_GetProductPoolList = 73,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_GetProductStockPoolList = 74,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_SetOrderRefundAudit = 75,
        /// <summary>
        /// Eight names, Price and DateTime among them. The attribute records only names, so the
        /// type of each value is not recorded here.
        /// </summary>
        [SqlParameter(Parameter = "Pk_id,Fk_business_id,Fk_users_id,Code,Order_no,Price,DateTime,Types")]
        P_Update_SetOrderRefundAudit = 76,
        [SqlParameter(Parameter = "Pk_id,Content,Start_date,End_date,StartRow,EndRow")]
        P_Select_GetHotelRoomStockList = 77,
        [SqlParameter(Parameter = "Pk_id,Fk_business_id,Fk_supplier_id,Status,Start_date,End_date,StartRow,EndRow,Types")]
        P_Select_GetSupplierWithdrawList = 78,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_SetSupplierWithdraw = 79,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_GetSupplierBindUsersid = 80,
        [SqlParameter(Parameter = "Pk_id,Detailed_id,Num")]
        P_Update_SetWriteOFFOrder = 81,
        /// <summary>
        /// An empty Parameter string means the command takes no values. Four members in this file
        /// have one: this one, the next, P_Select_GetCommonIndustryCodeList and
        /// P_Select_Web_GetBusinessAccount.
        /// </summary>
        [SqlParameter(Parameter = "")]
        P_Select_GetSystemDataStatistics = 82,
        [SqlParameter(Parameter = "")]
        P_Select_GetSystemDataStatisticsUsed = 83,
        [SqlParameter(Parameter = "Fk_business_id,Fk_supplier_id,Types,Name,StartRow,EndRow,Status")]
        P_Select_GetBonusProList = 84,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetBonusProDetailed = 85,
        [SqlParameter(Parameter = "Fk_business_id,StartRow,EndRow,Types,Parents,Name")]
        P_Select_GetCashRegisterProductList = 86,
        [SqlParameter(Parameter = "Code")]
        P_Select_GetCouponReceiveList = 87,
        /// <summary>
        /// Takes the same four names as P_Select_Web_UsersUpgradeLevel further down. Members with
        /// identical lists are still separate commands, told apart only by the member.
        /// </summary>
        [SqlParameter(Parameter = "Fk_business_id,Fk_users_id,Price,Types")]
        P_Select_UsersUpgradeLevel = 88,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_GetOrderDetailedProduct = 89,
        [SqlParameter(Parameter = "Fk_business_id,Types")]
        P_Select_GetUsersGradeList = 90,
        [SqlParameter(Parameter = "Fk_business_id,Fk_users_id,Types,Is_cash,Status,StartRow,EndRow,Start_date,End_date")]
        P_Select_GetCommissionList = 91,
        [SqlParameter(Parameter = "Fk_coupon_id,Fk_users_id,Status")]
        P_Update_SetCouponReceive = 92,
        [SqlParameter(Parameter = "Fk_business_id,One_type,Two_type,Content")]
        P_Select_ExportProduct = 93,
        [SqlParameter(Parameter = "Pk_id,Account")]
        P_Select_GetAerificationAccount = 94,
        [SqlParameter(Parameter = "Content,Pk_id,Start_date,End_date,StartRow,EndRow,Mode,Pay_status")]
        P_Select_GetSettlementOrderList = 95,
        [SqlParameter(Parameter = "Pk_id,StartRow,EndRow")]
        P_Select_GetPurchaserConsumeList = 96,
        [SqlParameter(Parameter = "Pk_id,Fk_business_id,Name,StartRow,EndRow,Start_date,End_date,Status")]
        P_Select_GetOrderTicketScenicList = 97,
        [SqlParameter(Parameter = "Fk_business_id,Name,StartRow,EndRow,Status")]
        P_Select_GetSmsRecordList = 98,
        [SqlParameter(Parameter = "Content,StartRow,EndRow")]
        P_Select_GetBusinessHuanxunList = 99,
        [SqlParameter(Parameter = "Name,Fk_business_id,StartRow,EndRow")]
        P_Select_GetMeetingUsersList = 100,
        [SqlParameter(Parameter = "Fk_business_id,Pk_id,Start_date")]
        P_Select_GetShareProductImg = 101,
        [SqlParameter(Parameter = "Pk_id,Remark,Descript")]
        P_Insert_AddShareProductImg = 102,
        [SqlParameter(Parameter = "Fk_business_id,Account,Code,StartRow,EndRow,Start_date,End_date")]
        P_Select_GetOrderSeparateList = 103,
        [SqlParameter(Parameter = "Pk_id,Code")]
        P_Select_SetOrderSettlement = 104,
        [SqlParameter(Parameter = "Name,StartRow,EndRow,Sort,Types,Status,Mode")]
        P_Select_GetBusinessAllList = 105,
        [SqlParameter(Parameter = "Pk_id,Types,Fk_business_id,Fk_users_id")]
        P_Select_MessagePush = 106,
        [SqlParameter(Parameter = "Content,Types,StartRow,EndRow")]
        P_Select_GetSubscribeLibraryList = 107,
        [SqlParameter(Parameter = "Types,Pk_id")]
        P_Select_GetOrderDetailedRefund = 108,
        [SqlParameter(Parameter = "Fk_business_id,Types,Name,Num,Val,Status,Pk_id")]
        P_Insert_AddGameQuestionPaper = 109,
        [SqlParameter(Parameter = "Name,Fk_business_id,StartRow,EndRow")]
        P_Select_GetGameQuestionPaper = 110,
        [SqlParameter(Parameter = "Name")]
        P_Select_GetPayBusinessList = 111,
        [SqlParameter(Parameter = "Code,Start_date,End_date,Content,Types,StartRow,EndRow,Pay_status,Pay_type")]
        P_Select_GetOrderGgentAllList = 112,
        [SqlParameter(Parameter = "Name,Code,Start_date,End_date,StartRow,EndRow")]
        P_Select_GetGgentDataStatistics = 113,
        [SqlParameter(Parameter = "Code,Start_date,End_date")]
        P_Select_GetOrderGgentAllCount = 114,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT * FROM  m_common_region WHERE parent_code=@Code", Parameter = "Code")]
        P_Select_GetCommonRegionList = 115,
        /// <summary>
        /// Returns the whole m_common_industry_code table with no filter, which is why its
        /// Parameter string is empty.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT * FROM m_common_industry_code", Parameter = "")]
        P_Select_GetCommonIndustryCodeList = 116,
        [SqlParameter(Parameter = "Fk_business_id")]
        P_Select_GetSeparateBusiness = 117,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Types,Status,Start_date,End_date")]
        P_Select_GetOrderAllList = 118,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Area,Start_date,End_date,Pk_id")]
        P_Select_GetAgentOrderAllList = 119,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Start_date,End_date,Pk_id")]
        P_Select_GetProAgentOrderAllList = 120,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Types,Status,Start_date,End_date,Mode")]
        P_Select_GetMealOrderList = 121,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Types,Start_date,End_date")]
        P_Select_GetHotelOrderAllList = 122,
        [SqlParameter(Parameter = "Name,Fk_business_id,Pay_status,StartRow,EndRow,Types,Start_date,End_date")]
        P_Select_GetTravelagencyOrderAllList = 123,
        [SqlParameter(Parameter = "Fk_business_id,Name,Status,Types,StartRow,EndRow")]
        P_Select_GetSmsRechargeList = 124,
        [SqlParameter(Parameter = "Fk_business_id,Name,Status,Types,StartRow,EndRow")]
        P_Select_GetMealDeliveryList = 125,
        [SqlParameter(Parameter = "Fk_business_id,Name,StartRow,EndRow")]
        P_Select_GetSubordinateUsersList = 126,
        [SqlParameter(Parameter = "Name,Fk_business_id,Fk_users_id,StartRow,EndRow")]
        P_Select_GetUsersQuerySubordinate = 127,
        /// <summary>
        /// FK_users_id is capitalized differently from the Fk_users_id used almost everywhere else.
        /// Keep it as written.
        /// </summary>
        [SqlParameter(Parameter = "FK_users_id,Fk_business_id")]
        P_Select_GetSubordinateUsersInfo = 128,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT com FROM  m_common_express  WHERE name=@Name", Parameter = "Name")]
        P_Select_GetExpressComInfo = 129,
        /// <summary>
        /// Calls the table-valued function FUN_UsersRecursiveLevel with the business and user ids
        /// and returns all of its columns. It takes the same two names as
        /// P_Select_GetRecursiveLevel, which has no inline SQL.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT * FROM FUN_UsersRecursiveLevel(@Fk_business_id, @Fk_users_id)", Parameter = "Fk_business_id,Fk_users_id")]
        P_Select_GetUsersRecursiveLevel = 130,
        [SqlParameter(Parameter = "Fk_business_id")]
        P_Select_GetFlowStatistics = 131,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_GetUsersOrderList = 132,
        [SqlParameter(Parameter = "Pk_id,Types")]
        P_Select_GetSupplierStatistics = 133,
        [SqlParameter(Parameter = "Fk_business_id,Name,StartRow,EndRow")]
        P_Select_GetProductBarCodeList = 134,
        [SqlParameter(Parameter = "Fk_business_id,Name,StartRow,EndRow")]
        P_Select_GetElectronInfoList = 135,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "UPDATE b_product SET fk_supplier_id=@Pk_id WHERE business_pro_id=@Fk_Product_id", Parameter = "Pk_id,Fk_Product_id")]
        P_Update_UpdateProductSyncVendor = 136,
        /// <summary>
        /// Sets is_online to 0 on every b_product row with the given business_pro_id, so a product
        /// shared under one business_pro_id goes offline in all of its rows.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "update b_product  set is_online=0 where business_pro_id=@Pk_id ", Parameter = "Pk_id")]
        P_Update_UpdateProductStatusByProId = 137,
        /// <summary>
        /// With TOP 1 and no ORDER BY, a business with several b_business_account rows gets one
        /// appid, and which one is left to the database.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT TOP 1 appid FROM b_business_account WHERE fk_business_id = @Pk_id", Parameter = "Pk_id")]
        P_Select_GetBusinessAppid = 138,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT TOP 1 appid,secret FROM b_business_account WHERE fk_business_id = @Pk_Id", Parameter = "Pk_Id")]
        P_Select_GetBusinessAppIdSecret = 139,
        [SqlParameter(Parameter = "Fk_business_id,StartRow,EndRow")]
        P_Select_GetMembershipFeesList = 140,
        [SqlParameter(Parameter = "Fk_business_id,Code,StartRow,EndRow")]
        P_Select_GetPackageSettingsList = 141,
        [SqlParameter(Parameter = "Name,Fk_users_id,Fk_business_id,Pay_status,StartRow,EndRow,Types,Start_date,End_date")]
        P_Select_GetUserSubordinateOrderList = 142,
        [SqlParameter(Parameter = "Code,Guid")]
        P_Select_GetElectronInfoByCode = 143,
        /// <summary>
        /// Returns deposit rows for an order number whose pay_status is anything but 0. The next
        /// member applies the same filter to b_rhythm_pay.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "select * from b_product_auction_deposit where order_no=@Order_no and pay_status!=0", Parameter = "Order_no")]
        P_Select_GetAuctionDepositInfo = 144,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "select * from b_rhythm_pay where order_no=@Order_no and pay_status!=0", Parameter = "Order_no")]
        P_Select_GetRhythmPayInfo = 145,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT top 100 b_pay_ledger_record.pk_id FROM b_pay_ledger_record LEFT JOIN b_order on b_order.pk_id=b_pay_ledger_record.fk_order_id WHERE b_pay_ledger_record.date_creation<@Start_date AND frozen_flag=2 and pay_status not in(0,3) and pay_type=4", Parameter = "Start_date")]
        P_Select_GetPayLedgerRecord = 146,
        [SqlParameter(Parameter = "Fk_business_id,StartRow,EndRow,Start_date,End_date")]
        P_Select_GetVipBonusPoolList = 147,
        [SqlParameter(Parameter = "Fk_business_id,StartRow,EndRow,Start_date,End_date")]
        P_Select_GetBonusPrizePoolList = 148,
        /// <summary>
        /// Deletes every withdraw detail row whose fk_withdraw_id is the value passed as Pk_id. The
        /// withdraw row itself is not touched.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "DELETE b_product_supplier_withdraw_detailed WHERE fk_withdraw_id=@Pk_id", Parameter = "Pk_id")]
        P_Delete_DelWithdrawDetailed = 149,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT top 100 pk_id FROM  b_order WHERE type=1 and date_creation<@Start_date and pay_status=4 order by date_creation desc", Parameter = "Start_date")]
        P_Select_GetTimeOutOrder = 150,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT COUNT(0) AS 'count' FROM b_product_auction_num where stock_num=1 and end_date < @End_date  delete b_product_auction_num where stock_num=1 and end_date < @End_date   Update b_product_auction_num set stock_num=0 where stock_num<0", Parameter = "End_date")]
        P_Delete_DelProductAuctionNum = 151,
        /// <summary>
        /// Sets pay_status 10 on the order, then sets validate_num equal to num on each of its
        /// b_order_product lines. A line with num 2 ends with validate_num 2.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "UPDATE b_order SET pay_status = 10 WHERE pk_id =@Pk_id    UPDATE b_order_product SET validate_num = num WHERE fk_order_id =@Pk_id", Parameter = "Pk_id")]
        P_Update_UpdateAutomaticWriteOff = 152,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT top 10 pk_id FROM  b_order WHERE type=1 and date_creation<@Start_date and pay_status=0", Parameter = "Start_date")]
        P_Select_GetTimeOutUnpaidOrder = 153,
        /// <summary>
        /// Deletes the b_order row first and its b_order_product lines second, both keyed by the
        /// same id. If the second DELETE fails, whether the first one stays depends on the
        /// transaction the caller runs this in.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "DELETE b_order WHERE pk_id =@Pk_id  DELETE b_order_product WHERE fk_order_id =@Pk_id", Parameter = "Pk_id")]
        P_Delete_DelTimeOutUnpaidOrder = 154,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT name FROM  b_business where pk_id=@Pk_id", Parameter = "Pk_id")]
        P_Select_GetBusinessName = 155,
        [SqlParameter(Parameter = "Fk_business_id,Name,StartRow,EndRow,Types")]
        P_Select_GetCommonCommentList = 156,
        /// <summary>
        /// Pk_id is compared with fk_users_id, so here it carries a user id. Addresses come back
        /// with the highest sort value first.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT pk_id,name,mobile,area,address,sort FROM  u_users_order_address WHERE fk_users_id=@Pk_id  ORDER BY  sort desc", Parameter = "Pk_id")]
        P_Select_GetUsersOrderAddress = 157,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = " UPDATE  b_order_refund  SET refund_remark+=@Name WHERE pk_id = @Pk_id", Parameter = "Name,Pk_id")]
        P_Update_UpdateOrderRefund = 158,
        [SqlParameter(Parameter = "Fk_business_id,Start_date,End_date,Mode,Types")]
        P_Select_GetUsersMobileList = 159,
        /// <summary>
        /// First appends ZX to openid, small_routine and otherid of the given u_users_webchat row,
        /// so lookups by the earlier values no longer match it. It then clears mobile and unionid
        /// and sets status 0 on the u_users row that this webchat row points to. The second
        /// statement still finds that user because the first one changes only those three columns,
        /// not fk_users_id.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "update  u_users_webchat  set openid+='ZX',small_routine+='ZX',otherid+='ZX' WHERE pk_id=@Pk_id   update u_users set mobile='',unionid='',status=0 where pk_id=(select fk_users_id from u_users_webchat where pk_id=@Pk_id)", Parameter = "Pk_id")]
        P_Update_UserLogout = 160,
        /// <summary>
        /// Reads stock_num of one auction number row. These are the same rows
        /// P_Delete_DelProductAuctionNum removes once they reach stock 1 past their end date.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT stock_num FROM  b_product_auction_num WHERE pk_id = @Pk_id", Parameter = "Pk_id")]
        P_Select_GetProductAuctionStock = 161,
        /// <summary>
        /// Name carries the external id written to b_ticket_pro.external_id for one ticket product.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = " update b_ticket_pro set external_id=@Name where pk_id=@Pk_id", Parameter = "Name,Pk_id")]
        P_Update_UpdateTicketProExternalId = 162,
        /// <summary>
        /// Name here is written to code_number on every b_order_ticket row of the order whose id is
        /// passed as Pk_id.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "update b_order_ticket set code_number=@Name where fk_order_id=@Pk_id", Parameter = "Name,Pk_id")]
        P_Update_UpdateTicketOrderExternalId = 163,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_GetTicketOrderDetailedInfo = 164,
        [SqlParameter(Parameter = "Name,Fk_business_id,Fk_users_id,StartRow,EndRow,Types,Start_date,End_date")]
        P_Select_GetUsersIntegralList = 165,
        [SqlParameter(Parameter = "Pk_id,StartRow,EndRow")]
        P_Select_GetElectronCode = 166,
        [SqlParameter(Parameter = "Name,Fk_business_id,StartRow,EndRow")]
        P_Select_GetBusinessRegionalAgentList = 167,
        /// <summary>
        /// Takes both Price and Amount together with Mode and Types. Which value is used depends on
        /// the stored procedure, not on this attribute.
        /// </summary>
        [SqlParameter(Parameter = "Fk_business_id,Types,Fk_pro_id,Fk_stock_id,Price,Amount,Mode")]
        P_Update_SetBatchSetCommission = 168,
        [SqlParameter(Parameter = "Fk_business_id,Name,StartRow,EndRow,Status")]
        P_Select_GetMeetingInfoList = 169,
        [SqlParameter(Parameter = "Fk_business_id,Name,StartRow,EndRow,Status,Pk_id,Types")]
        P_Select_GetMeetingHonouredGuest = 170,
        [SqlParameter(Parameter = "Name,StartRow,EndRow,Pk_id,Fk_users_id,Phone")]
        P_Select_GetMeetingSigninList = 171,
        [SqlParameter(Parameter = "Name,StartRow,EndRow,Pk_id,Fk_users_id,Phone")]
        P_Select_GetMeetingUsers = 172,
        [SqlParameter(Parameter = "Fk_business_id,Content,StartRow,EndRow")]
        P_Select_GetProductSupplierList = 173,
        [SqlParameter(Parameter = "Pk_id,StartRow,EndRow,Name")]
        P_Select_GetBusinessAgentList = 174,
        [SqlParameter(Parameter = "Code,Start_date,End_date")]
        P_Select_GetOrderGgentCount = 175,
        [SqlParameter(Parameter = "Name,Fk_business_id,StartRow,EndRow,Start_date,End_date")]
        P_Select_GetCommonMembershipRecordList = 176,
        [SqlParameter(Parameter = "Fk_business_id,Name,Status,StartRow,EndRow")]
        P_Select_GetVoteInfoList = 177,
        [SqlParameter(Parameter = "Name,Pk_id,StartRow,EndRow")]
        P_Select_GetUsersGradeRelation = 178,
        /// <summary>
        /// Returns one row per b_order_product line of the order. Each correlated subquery fetches
        /// a single column, so order fields such as name and mobile repeat on every line, and
        /// stock_num comes from the line's b_product_stock row. external_id falls back to 0 through
        /// isnull when the product has none.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT pk_id,fk_stock_id,num,price,(SELECT pay_status FROM b_order where b_order.pk_id=fk_order_id) as 'pay_status',(SELECT name FROM b_order where b_order.pk_id=fk_order_id) as 'name',(SELECT mobile FROM b_order where b_order.pk_id=fk_order_id) as 'mobile',(SELECT address FROM b_order where b_order.pk_id=fk_order_id) as 'address',(SELECT order_no FROM b_order where b_order.pk_id=fk_order_id) as 'order_no',(SELECT num FROM b_product_stock where b_product_stock.pk_id=fk_stock_id) as 'stock_num',isnull((SELECT external_id FROM b_product where b_product.pk_id=fk_pro_id),0) as 'external_id' FROM b_order_product WHERE fk_order_id=@Pk_id", Parameter = "Pk_id")]
        P_Select_GetOrderProductByProid = 179,
        /// <summary>
        /// Reads the stock row's num and its product's external_id. The product link column is
        /// spelled fk_prodtct_id, the same spelling used by the other b_product_stock queries here.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT num,(SELECT external_id FROM b_product WHERE b_product.pk_id=fk_prodtct_id) as'external_id' FROM b_product_stock where pk_id=@Pk_id", Parameter = "Pk_id")]
        P_Select_GetProductStockInfo = 180,
        [SqlParameter(Parameter = "Fk_business_id")]
        P_Select_GetBusinessDataAnalysis = 181,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT u_users_webchat.pk_id FROM u_users_webchat LEFT JOIN u_users ON u_users.pk_id= u_users_webchat.fk_users_id WHERE fk_business_id=@Pk_id AND (fk_agent_parent_id!=0 or fk_users_agent_id!=0) AND (isnull(@Start_date,'')='' or (date_creation>=@Start_date)) AND (isnull(@End_date,'')='' or (date_creation<=@End_date))", Parameter = "Pk_id,Start_date,End_date")]
        P_Select_GetBusinessContacts = 182,
        [SqlParameter(Parameter = "Fk_business_id,Types,StartRow,EndRow,Name,Status")]
        P_Select_GetCollectionQrcodeoList = 183,
        [SqlParameter(Parameter = "Fk_business_id,Fk_supplier_id,Types,Name,Pay_status,Pay_type,StartRow,EndRow,Start_date,End_date")]
        P_Select_GetCollectionOrderList = 184,
        /// <summary>
        /// Takes exactly the same names as P_Select_GetCollectionOrderList above. The two are told
        /// apart only by the member.
        /// </summary>
        [SqlParameter(Parameter = "Fk_business_id,Fk_supplier_id,Types,Name,Pay_status,Pay_type,StartRow,EndRow,Start_date,End_date")]
        P_Select_GetCollectionStoreList = 185,
        [SqlParameter(Parameter = "Fk_business_id,Fk_supplier_id,Name,Pay_status,Pay_type,StartRow,EndRow,Start_date,End_date")]
        P_Select_GetBonusOrderSupplierAllList = 186,
        [SqlParameter(Parameter = "Appid")]
        P_Select_Web_GetBusinessInfo = 187,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetBusinessInfoByID = 188,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetProductDetailed = 189,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetSubstitutionProductDetailed = 190,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetProductPackageDetailed = 191,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetAuctionProductDetailed = 192,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetMallProductDetailed = 193,
        [SqlParameter(Parameter = "Openid")]
        P_Select_GetUserOpenID = 194,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_ProductReturnedCommission = 195,
        [SqlParameter(Parameter = "Pk_id,Types")]
        P_Select_Web_ProductReturnedCommissionByGradeType = 196,
        [SqlParameter(Parameter = "Pk_id,Level")]
        P_Select_Web_GetProductStockDistribution = 197,
        [SqlParameter(Parameter = "Types,Pk_id")]
        P_Select_Web_GetOrderDetailed = 198,
        [SqlParameter(Parameter = "Fk_business_id,Fk_activity_id,Is_red,Mode,One_type,Two_type,Name,StartRow,EndRow")]
        P_Select_Web_GetTicketProList = 199,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetTicketProDetailed = 200,
        [SqlParameter(Parameter = "Pk_id,StartRow,EndRow,Fk_business_id,Name,Status")]
        P_Select_Web_GetMealRestaurant = 201,
        [SqlParameter(Parameter = "Pk_id,Fk_pro_id,StartRow,EndRow,Name,Status")]
        P_Select_Web_GetMealProStock = 202,
        /// <summary>
        /// Adds two computed columns to the meal product. order_count sums num over its
        /// b_order_meal rows and is NULL rather than 0 when there are none. contents takes details
        /// from the type 7 m_common_details row for the product.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT b_meal_pro.*,(SELECT SUM(num) FROM b_order_meal WHERE b_order_meal.fk_pro_id=b_meal_pro.pk_id) AS order_count,(SELECT details FROM  m_common_details WHERE type=7 AND m_common_details.fk_pro_id=b_meal_pro.pk_id) AS contents FROM b_meal_pro WHERE b_meal_pro.pk_id=@Pk_id", Parameter = "Pk_id")]
        P_Select_Web_GetMealProInfo = 203,
        /// <summary>
        /// DateDiff(dd, date_creation, getdate()) = 0 keeps rows created on the server's current
        /// calendar day. A row from late yesterday is excluded even when it is less than 24 hours
        /// old. Only the user's type 1 rows count.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "select pk_id from u_users_integral where DateDiff(dd, date_creation, getdate())=0  and type = 1 and fk_users_id = @Pk_id", Parameter = "Pk_id")]
        P_Select_Web_GetUsersIntegralInfo = 204,
        [SqlParameter(Parameter = "Fk_business_id,Types,Pk_id,StartRow,EndRow,Name,Status")]
        P_Select_Web_GetVipGoodsList = 205,
        [SqlParameter(Parameter = "Pk_id,StartRow,EndRow,Fk_business_id,Status,Types,Fk_users_id,Name,Level")]
        P_Select_Web_GetVideoList = 206,
        [SqlParameter(Parameter = "Name,Pk_id,Types,StartRow,EndRow,Status")]
        P_Select_Web_GetVideoInfoList = 207,
        [SqlParameter(Parameter = "Pk_id,Fk_pro_id,Guid,Types")]
        P_Update_Web_AddOrderTeambuyProduct = 208,
        [SqlParameter(Parameter = "Pk_id,Fk_business_id,Types,Mode,Name,StartRow,EndRow,Area,Referenceprice,Theme,Start_date,End_date")]
        P_Select_Web_GetHotelList = 209,
        [SqlParameter(Parameter = "Pk_id,Start_date,End_date")]
        P_Select_Web_GetHotelDetailed = 210,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetTravelagencyProductDetailed = 211,
        [SqlParameter(Parameter = "Types,Fk_users_id,StartRow,EndRow")]
        P_Select_Web_GetCallingCardCollectionList = 212,
        [SqlParameter(Parameter = "Openid")]
        P_Select_Web_GetUsersSmallRoutineByOpenID = 213,
        [SqlParameter(Parameter = "Fk_users_id")]
        P_Select_Web_GetUsersInfoByid = 214,
        /// <summary>
        /// With nine names this is one of the widest Web lists. BusinessType is listed next to
        /// Types and is a separate value.
        /// </summary>
        [SqlParameter(Parameter = "Types,Fk_users_id,Fk_pro_id,Fk_class_id,Is_give,StartRow,EndRow,Fk_business_id,BusinessType")]
        P_Select_Web_GetCouponList = 215,
        [SqlParameter(Parameter = "Pk_id,Fk_users_id")]
        P_Select_Web_GetCouponInfo = 216,
        [SqlParameter(Parameter = "Fk_business_id,StartRow,EndRow")]
        P_Select_Web_GetUsersRankingList = 217,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetUsersRankingOrderCount = 218,
        [SqlParameter(Parameter = "Types,Pk_id,StartRow,EndRow")]
        P_Select_Web_GetMyGuestUsersList = 219,
        [SqlParameter(Parameter = "Fk_users_id")]
        P_Select_Web_GetUsersCount = 220,
        [SqlParameter(Parameter = "Pk_id,Types")]
        P_Select_Web_GetUsersOrderDetailed = 221,
        [SqlParameter(Parameter = "")]
        P_Select_Web_GetBusinessAccount = 222,
        [SqlParameter(Parameter = "Pk_id,Fk_users_id")]
        P_Select_Web_GetTeambuyProductDetailed = 223,
        [SqlParameter(Parameter = "Guid")]
        P_Select_Web_GetTeamBuyUsersByGuid = 224,
        /// <summary>
        /// DateTime and Duration are passed next to the ids that identify the browsed item. As
        /// elsewhere, only their names are recorded here.
        /// </summary>
        [SqlParameter(Parameter = "DateTime,Fk_business_id,Types,Fk_Product_id,Fk_users_id,Duration")]
        P_Select_Web_AddUsersBrowse = 225,
        [SqlParameter(Parameter = "Fk_users_id,StartRow,EndRow")]
        P_Select_Web_GetMallShoppingCartList = 226,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_DeleteOrderInfo = 227,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetOrderDetailedInfo = 228,
        /// <summary>
        /// Points a user at a new agent. Example: with Pk_id 9 and Fk_users_id 7, where row 7 has
        /// fk_users_agent_id 3, row 9 gets fk_users_agent_id 7, fk_users_webchat_id 7 and
        /// fk_agent_parent_id 3. The parent therefore always comes from the new agent's own agent.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "UPDATE u_users_webchat SET fk_users_agent_id = @Fk_users_id,fk_users_webchat_id=@Fk_users_id,fk_agent_parent_id=(select fk_users_agent_id from u_users_webchat where pk_id =@Fk_users_id) WHERE pk_id =@Pk_id", Parameter = "Fk_users_id,Pk_id")]
        P_Update_Web_UpdateUsersAgent = 229,
        /// <summary>
        /// Reads end_date and num of the user's newest active record, meaning status 1 with the
        /// highest pk_id.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT top 1 end_date,num FROM m_common_membership_record WHERE fk_users_id=@Fk_users_id and status=1 ORDER BY pk_id DESC", Parameter = "Fk_users_id")]
        P_Select_Web_GetMembershipRecord = 230,
        /// <summary>
        /// The subquery picks the same record the member above reads and lowers its num by 1. If
        /// that read showed num 3, it shows 2 afterwards.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "UPdate m_common_membership_record set num=num-1 where pk_id=(select top 1 pk_id from m_common_membership_record where fk_users_id=@Fk_users_id and status=1 order by pk_id desc)", Parameter = "Fk_users_id")]
        P_Update_Web_SetMembershipRecord = 231,
        /// <summary>
        /// Name carries a string of traveler ids and is handed, together with ',', to
        /// FUN_SplitContent. Each content value returned is matched against u_users_traveler.pk_id,
        /// so ids that do not exist simply produce no row.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "select name,en_name,mobile,email,certificate_num,sex from u_users_traveler where pk_id in(select content  from FUN_SplitContent(@Name,','))", Parameter = "Name")]
        P_Select_Web_GetUsersTravelerInfo = 232,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT traveler FROM  b_order_travelagency WHERE pk_id =@Pk_id", Parameter = "Pk_id")]
        P_Select_Web_GetTraveler = 233,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT * FROM [u_favourite_class] WHERE fk_users_id = @Pk_id order by sort", Parameter = "Pk_id")]
        P_Select_Web_GetFavouriteClass = 234,
        /// <summary>
        /// Returns the game only while its status is 1. record_num counts this user's m_game_record
        /// rows for the game and order_num counts this user's m_game_order rows for it; both are 0
        /// when there are none.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT m_game_info.*,(select COUNT(0) from m_game_record where fk_info_id=@Pk_id and fk_users_id=@Fk_users_id) as record_num,(select COUNT(0) from m_game_order  where m_game_order.fk_info_id=m_game_info.pk_id and fk_users_id=@Fk_users_id) as order_num  FROM m_game_info where pk_id=@Pk_id  and status=1", Parameter = "Pk_id,Fk_users_id")]
        P_Select_Web_GetgGameInfo = 235,
        [SqlParameter(Parameter = "Name,Fk_business_id,StartRow,EndRow,Status,Mode,Pk_id")]
        P_Select_Web_GetGameOrderList = 236,
        [SqlParameter(Parameter = "Types,Pk_id,StartRow,EndRow,Name,Status")]
        P_Select_GetRechargeList = 237,
        [SqlParameter(Parameter = "Fk_users_id,StartRow,EndRow")]
        P_Select_Web_GetProductExtensionList = 238,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT * FROM [b_chain_extension] WHERE pk_id = @Pk_id", Parameter = "Pk_id")]
        P_Select_Web_GetProductExtensionInfo = 239,
        [SqlParameter(Parameter = "Fk_users_id,Types,Status,StartRow,EndRow")]
        P_Select_Web_GetUsersOrderList = 240,
        [SqlParameter(Parameter = "Types,Pk_id,Date_travel")]
        P_Select_Web_GetTicketStock = 241,
        [SqlParameter(Parameter = "Fk_users_id,Fk_pro_id,Fk_attr_id,Standard,Price,Num")]
        P_Select_Web_AddMallShoppingCart = 242,
        [SqlParameter(Parameter = "Fk_business_id,Fk_users_id,StartRow,EndRow,Pk_id,Fk_relation_users_id")]
        P_Select_Web_GetCallingCardList = 243,
        [SqlParameter(Parameter = "Types,Fk_Product_id,Appid")]
        P_Select_Web_SmallProgramQRCode = 244,
        [SqlParameter(Parameter = "Fk_Product_id,Types")]
        P_Select_Web_GetUsersFavouriteList = 245,
        /// <summary>
        /// Despite the P_Update prefix, this runs only a SELECT. It counts the user's favourites of
        /// the given type and product, so 0 means no match and any higher value means at least one
        /// matching row.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = " SELECT COUNT(0) FROM  u_users_favourite  WHERE type=@Types AND fk_pro_id=@Pk_id AND fk_users_id=@Fk_users_id", Parameter = "Fk_users_id,Pk_id,Types")]
        P_Update_Web_GetUserIsFavourite = 246,
        /// <summary>
        /// Totals num over every order line of the user for one stock id; isnull turns the no-order
        /// case into 0 instead of NULL. The join adds no pay_status filter, so lines of orders in
        /// any pay state count.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT isnull(SUM(num),0) as 'num' FROM  b_order_product left join b_order ON b_order.pk_id=b_order_product.fk_order_id WHERE fk_stock_id=@Pk_id and fk_users_id=@Fk_users_id", Parameter = "Fk_users_id,Pk_id")]
        P_Select_Web_GetUsersOrderByNum = 247,
        /// <summary>
        /// Inserts one view row for the user and the extension id passed as Pk_id, and repeat calls
        /// add repeat rows.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "INSERT INTO [b_chain_extension_view]([fk_users_id], [fk_pro_id]) VALUES (@Fk_users_id,@Pk_id)", Parameter = "Fk_users_id,Pk_id")]
        P_Insert_Web_AddChainExtensionView = 248,
        [SqlParameter(Parameter = "Code")]
        P_Select_Web_UpdateOrderStatus = 249,
        /// <summary>
        /// Returns the form only while its status is 1. option is bracketed as [option] in the
        /// column list.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT pk_id,name,[option],parameter,price FROM m_custom_form WHERE status=1 and pk_id=@Pk_id", Parameter = "Pk_id")]
        P_Select_Web_GetCustomFormInfo = 250,
        [SqlParameter(Parameter = "Fk_users_id,Fk_meal_id")]
        P_Select_AddMealSubscribe = 251,
        [SqlParameter(Parameter = "Fk_business_id")]
        P_Select_Web_GetUsersBrowseList = 252,
        [SqlParameter(Parameter = "Pk_id,Name,Id_card,Remark")]
        P_Update_Web_SetAddOrderInsurance = 253,
        [SqlParameter(Parameter = "Pk_id,Types")]
        P_Update_Web_SetProductStock = 254,
        [SqlParameter(Parameter = "Order_no")]
        P_Select_Web_IsOrderVerifyInventory = 255,
        [SqlParameter(Parameter = "Pk_id,Types")]
        P_Select_Web_IsProductVerifyInventory = 256,
        [SqlParameter(Parameter = "StartRow,EndRow,Fk_business_id,Name,Fk_meal_id,Status,Types")]
        P_Select_Web_GetMealPro = 257,
        [SqlParameter(Parameter = "Pk_id,Fk_users_id,Types,StartRow,EndRow")]
        P_Select_Web_BusinessCardBrowse = 258,
        /// <summary>
        /// Looks the product up by its primary key and returns its business, title and images, or
        /// no row when the id is unknown.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT TOP 1 fk_business_id,title,logo,img,img_remark FROM b_product WHERE pk_id = @Fk_product_id", Parameter = "Fk_product_id")]
        P_Select_GetProduct = 259,
        /// <summary>
        /// Returns every SKU row of the product, one per b_product_stock row, matched by
        /// fk_prodtct_id.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT pk_id,amount,stock_num,name FROM b_product_stock WHERE fk_prodtct_id = @Fk_product_id", Parameter = "Fk_product_id")]
        P_Select_GetProductSku = 260,
        [SqlParameter(Parameter = "Fk_business_id,Types,Is_red,One_type,Two_type,Fk_activity_id,Fk_supplier_id,Name,Level,StartRow,EndRow")]
        P_Select_Web_GetProductList = 261,
        [SqlParameter(Parameter = "Fk_business_id,One_type,Two_type,Fk_supplier_id,Name,StartRow,EndRow")]
        P_Select_Web_GetProductPackageList = 262,
        [SqlParameter(Parameter = "Fk_business_id,Types,Mode")]
        P_Select_Web_GetCouponProductList = 263,
        [SqlParameter(Parameter = "Fk_business_id,Types,Is_red,One_type,Two_type,Fk_activity_id,Fk_supplier_id,Name,StartRow,EndRow")]
        P_Select_Web_GetAuctionProductList = 264,
        [SqlParameter(Parameter = "Fk_business_id,Fk_users_id,Price,Types")]
        P_Select_Web_UsersUpgradeLevel = 265,
        [SqlParameter(Parameter = "Types,Pk_id")]
        P_Update_Web_OrderCurrency = 266,
        /// <summary>
        /// Returns one price × num value per matching line, not a total, so the rows must be summed
        /// to get the order's figure. Only type 1 orders and products with integral = 1 count.
        /// Example: lines of 2 × 15 and 1 × 40 give two rows, 30 and 40.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT b_order_product.price*b_order_product.num FROM b_order_product  LEFT JOIN  b_order ON b_order_product.fk_order_id=b_order.pk_id LEFT JOIN b_product ON b_order_product.fk_pro_id=b_product.pk_id WHERE b_order.type=1 AND integral=1 AND order_no=@Order_no", Parameter = "Order_no")]
        P_Select_Web_GetOrderGiveIntegral = 267,
        /// <summary>
        /// Same computation over b_order_bonus and b_bonus_pro, limited to type 12 orders.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT b_order_bonus.price*b_order_bonus.num FROM b_order_bonus  LEFT JOIN  b_order ON b_order_bonus.fk_order_id=b_order.pk_id LEFT JOIN b_bonus_pro ON b_order_bonus.fk_pro_id=b_bonus_pro.pk_id WHERE b_order.type=12 AND integral=1 AND order_no=@Order_no", Parameter = "Order_no")]
        P_Select_Web_GetOrderBonusGiveIntegral = 268,
        [SqlParameter(Parameter = "Pk_id,StartRow,EndRow")]
        P_Select_Web_GetProductBrandDetailed = 269,
        [SqlParameter(Parameter = "Fk_business_id,Fk_users_id")]
        P_Select_Web_GetUsersBusinessALL = 270,
        [SqlParameter(Parameter = "Detailed_id")]
        P_Select_Web_GetProductSupplier = 271,
        [SqlParameter(Parameter = "Detailed_id")]
        P_Select_Web_GetTicketScenicPhone = 272,
        [SqlParameter(Parameter = "Name,Fk_business_id,StartRow,EndRow,Start_date,End_date,Status")]
        P_Select_GetRechargeRecord = 273,
        [SqlParameter(Parameter = "Pk_id,Types")]
        P_Select_Web_SetTradePlatformPay = 274,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_SetTradeRoyaltyUnfreeze = 275,
        [SqlParameter(Parameter = "Name,Fk_users_id,Pk_id")]
        P_Select_Web_GetCustomFormValInfo = 276,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetOrderExpressList = 277,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "select name from  m_common_express  where name=@Name or com=@Name", Parameter = "Name")]
        P_Select_Web_GetOrderExpressName = 278,
        [SqlParameter(Parameter = "Types,Pk_id,Date_travel")]
        P_Select_Web_GetTravelagencyStock = 279,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetGameQuestionPaper = 280,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetGameRecord = 281,
        [SqlParameter(Parameter = "Types,Fk_users_id,Fk_business_id,StartRow,EndRow,Name")]
        P_Select_Web_GetGameInfoList = 282,
        /// <summary>
        /// SELECT * over the join returns the columns of both tables. Where both have a column of
        /// the same name, such as pk_id, both appear in the row.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT * FROM  u_users_webchat LEFT JOIN u_users ON  u_users.pk_id=u_users_webchat.fk_users_id WHERE u_users_webchat.pk_id=@Pk_id", Parameter = "Pk_id")]
        P_Select_Web_GetUsersInfo = 283,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "INSERT INTO [m_game_record]([fk_users_id],[fk_info_id])VALUES(@Fk_users_id,@Pk_id)", Parameter = "Fk_users_id,Pk_id")]
        P_Insert_Web_AddGameRecord = 284,
        [SqlParameter(Parameter = "Fk_business_id,Types,Fk_users_id,Fk_pro_id,Name,Phone,Address,Remark,Pk_id")]
        P_Insert_Web_AddGameOrder = 285,
        /// <summary>
        /// max_num holds the pk_id, not the num, of the product with the highest num in the same
        /// business. Comparing it with the product's own pk_id tells whether this product has the
        /// top num. Example: products A with num 5 and B with num 9 in one business give max_num
        /// equal to B's pk_id for both.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT num,(SELECT top 1 pk_id FROM m_game_product AS bgp WHERE bgp.fk_business_id=m_game_product.fk_business_id order by num desc ) max_num FROM m_game_product WHERE pk_id=@Pk_id", Parameter = "Pk_id")]
        P_Select_Web_GetGameProductNum = 286,
        /// <summary>
        /// Overwrites name, phone and address of one game order, matched by pk_id.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "UPDATE m_game_order SET name=@Name,phone=@Phone,address=@Address where pk_id=@Pk_id", Parameter = "Name,Phone,Address,Pk_id")]
        P_Update_Web_UpdateGameOrderInfo = 287,
        [SqlParameter(Parameter = "Fk_users_id,StartRow,EndRow")]
        P_Select_Web_GetGameOrderCertificateList = 288,
        [SqlParameter(Parameter = "Types,StartRow,EndRow,Name,Fk_business_id")]
        P_Select_Web_GetProductSupplierList = 289,
        /// <summary>
        /// Returns the newest 500 submissions of one custom form by descending pk_id; older
        /// submissions are not returned.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT top 500 fk_users_id,date_creation,uname,phone FROM  m_custom_form_val  WHERE fk_custom_form_id=@Pk_id ORDER BY pk_id DESC", Parameter = "Pk_id")]
        P_Select_Web_GetCustomFormValList = 290,
        /// <summary>
        /// Returns the bar code row with its security row and an empty web_url column, then sets
        /// status 1 on every row with that code. The SELECT runs first, so the returned status is
        /// the value from before this call. The code is passed under the name Pk_id.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT *,'' as web_url  FROM b_product_bar_code left join b_product_bar_security on b_product_bar_security.pk_id=b_product_bar_code.fk_security_id  where code=@Pk_id  Update b_product_bar_code  set status=1 where code=@Pk_id", Parameter = "Pk_id")]
        P_Select_Web_GetSecurityByCodeInfo = 291,
        [SqlParameter(Parameter = "Pk_id,StartRow,EndRow,Start_date")]
        P_Select_Web_GetProductAuctionNum = 292,
        [SqlParameter(Parameter = "Fk_users_id,StartRow,EndRow")]
        P_Select_Web_GetUsersDepositInfo = 293,
        /// <summary>
        /// Returns auction stock rows of the product whose end_date falls on the server's current
        /// calendar day.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "select * from b_product_auction_stock where DateDiff(dd, b_product_auction_stock.end_date, getdate())=0 and fk_prodtct_id = @Pk_id", Parameter = "Pk_id")]
        P_Select_Web_GetProductAuctionStock = 294,
        /// <summary>
        /// Picks the same newest status 1 record as P_Select_Web_GetMembershipRecord, but also
        /// returns its pk_id and status.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT top 1 end_date,pk_id,num,status FROM  m_common_membership_record  WHERE fk_users_id=@Fk_users_id and status=1  order by pk_id desc", Parameter = "Fk_users_id")]
        P_Select_Web_GetMembershipRecordInfo = 295,
        /// <summary>
        /// Returns one deposit id of the user with pay_status 1, or no row. With no ORDER BY, which
        /// one is returned among several is left to the database.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT top 1 pk_id FROM  b_product_auction_deposit  where fk_users_id = @Fk_users_id and pay_status = 1", Parameter = "Fk_users_id")]
        P_Select_Web_GetAuctionDeposit = 296,
        [SqlParameter(Parameter = "Order_no")]
        P_Select_Web_GetAuctionDepositByNo = 297,
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT amount,procurement_price,platfor_price FROM  b_product_auction_stock where pk_id=@Pk_id", Parameter = "Pk_id")]
        P_Select_Web_GetProductAuctionStockInfo = 298,
        [SqlParameter(Parameter = "Fk_Product_id,Pk_id,Fk_users_id,StartRow,EndRow,Types")]
        P_Select_Web_GetCommonCommentList = 299,
        [SqlParameter(Parameter = "Pk_id")]
        P_Select_Web_GetRedEnvelopesRecordItem = 300,
        [SqlParameter(Parameter = "Fk_users_id,StartRow,EndRow")]
        P_Select_Web_GetRedEnvelopesRecordList = 301,
        [SqlParameter(Parameter = "Fk_users_id,StartRow,EndRow")]
        P_Select_Web_GetRedEnvelopesReceiveList = 302,
        /// <summary>
        /// Lists the receive rows of one record, newest first, with the envelope's name and logo.
        /// The LEFT JOIN keeps a receive row even when its envelope row is missing, with null name
        /// and logo.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT b_red_envelopes_receive.*, b_red_envelopes.name, b_red_envelopes.logo FROM  b_red_envelopes_receive  LEFT JOIN  b_red_envelopes ON b_red_envelopes.pk_id = b_red_envelopes_receive.fk_envelopes_id WHERE fk_record_id = @Pk_id ORDER BY b_red_envelopes_receive.pk_id DESC", Parameter = "Pk_id")]
        P_Select_Web_GetEnvelopesReceiveList = 303,
        /// <summary>
        /// Matches u_users by mobile and password and returns, for each matching user, the pk_id of
        /// one of its u_users_webchat rows as users_id. No row comes back when nothing matches, and
        /// users_id is null when the user has no webchat row.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT (SELECT top 1 pk_id FROM u_users_webchat WHERE fk_users_id=u_users.pk_id) AS 'users_id' FROM  u_users where mobile=@Phone and password=@PassWord", Parameter = "Phone,PassWord")]
        P_Select_Web_GetUsersLogin = 304,
        /// <summary>
        /// Deletes every b_order_meal line of the order passed as Pk_id.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "delete b_order_meal where fk_order_id=@Pk_id", Parameter = "Pk_id")]
        P_Delete_Web_DelOrderMeal = 305,
        /// <summary>
        /// Works from the participant row of the given order. fk_users_id and total_amount are
        /// taken from the first participant with the same guid, meaning the lowest pk_id, and
        /// order_count is how many participants share that guid. Example: with three rows on one
        /// guid, each of the three orders returns the first participant's user and amount, and
        /// order_count 3.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT p_teambuy_users.status,p_teambuy_pro.rebate,p_teambuy_pro.free_order,number,(SELECT TOP 1 fk_users_id FROM p_teambuy_users AS ptu LEFT JOIN b_order on b_order.pk_id=ptu.fk_order_id WHERE ptu.guid=p_teambuy_users.guid ORDER BY ptu.pk_id ) as fk_users_id,(SELECT TOP 1 total_amount FROM p_teambuy_users AS ptu LEFT JOIN b_order on b_order.pk_id=ptu.fk_order_id WHERE ptu.guid=p_teambuy_users.guid ORDER BY ptu.pk_id ) as total_amount,(SELECT COUNT(0) FROM p_teambuy_users AS ptu WHERE ptu.guid=p_teambuy_users.guid) as order_count FROM  p_teambuy_users  LEFT JOIN p_teambuy_pro ON p_teambuy_pro.pk_id=fk_teambuy_id WHERE fk_order_id=@Pk_id", Parameter = "Pk_id")]
        P_Select_Web_GetTeambuyUsersInfo = 306,
        [SqlParameter(Parameter = "Fk_business_id,Fk_attr_id,Fk_pro_id,Name,Status,StartRow,EndRow")]
        P_Select_GetRhythmDeviceList = 307,
        [SqlParameter(Parameter = "Fk_business_id,Fk_attr_id,Status,Name,StartRow,EndRow")]
        P_Select_GetRhythmOrderList = 308,
        [SqlParameter(Parameter = "Pk_id,Fk_users_id,Name,Phone")]
        P_Select_Web_GetMeetingUsersInfo = 309,
        /// <summary>
        /// Returns every column of the users with that mobile in the given business, passed as
        /// Pk_id.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT * FROM  u_users_webchat LEFT JOIN  u_users ON  u_users.pk_id= u_users_webchat.fk_users_id WHERE mobile=@Phone AND fk_business_id=@Pk_id", Parameter = "Phone,Pk_id")]
        P_Select_Web_GetUsersInfoByPhone = 310,
        /// <summary>
        /// Returns the newest code sent to the phone within the last six minutes. After six minutes
        /// without a new code, the query returns no row.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT top 1 code FROM  m_sms_code where date_creation >DATEADD(MINUTE,-6,GETDATE()) and mobile=@Phone order by pk_id desc", Parameter = "Phone")]
        P_Select_Web_GetSmsCodeInfo = 311,
        /// <summary>
        /// Only users with status 1 are found. Users marked 0 by P_Update_UserLogout also had their
        /// mobile cleared, so they no longer match by phone.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT u_users_webchat.pk_id FROM  u_users_webchat left join u_users on u_users.pk_id=fk_users_id WHERE mobile=@Phone and fk_business_id=@Fk_business_id and status=1", Parameter = "Phone,Fk_business_id")]
        P_Select_Web_GetUsersWebchatByPhone = 312,
        /// <summary>
        /// rebate falls back to 0 through ISNULL when the code has no matching b_electron_info row.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT users_agent_id,guid,ISNULL((SELECT rebate FROM b_electron_info WHERE pk_id=fk_info_id),0) AS 'rebate' FROM  b_electron_code WHERE code=@Code", Parameter = "Code")]
        P_Select_Web_GetElectronCodeInfo = 313,
        [SqlParameter(Parameter = "Fk_users_id,Name,Start_date,End_date,StartRow,EndRow")]
        P_Select_GetElectronCodeUsageRecord = 314,
        [SqlParameter(Parameter = "Fk_users_id")]
        P_Select_Web_GetUsersCommissionAndLevel = 315,
        /// <summary>
        /// Always returns exactly one row, because the outer SELECT has no FROM. ISNULL makes count
        /// 0 when the user has no type 12 orders outside pay_status 0 and 3.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT(SELECT ISNULL(SUM(total_amount),0) from b_order where fk_users_id=@Fk_users_id and pay_status not in(0,3) and type=12) as 'count'", Parameter = "Fk_users_id")]
        P_Select_Web_GetUsersOrderCount = 316,
        /// <summary>
        /// The grade name is found in two steps: read the agent's level from u_users_webchat, then
        /// look up b_users_grade by that level. grade_name is null when there is no agent or no
        /// matching grade.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT fk_users_agent_id,(select name from b_users_grade where pk_id=(SELECT level FROM u_users_webchat AS uuw WHERE uuw.pk_id=u_users_webchat.fk_users_agent_id)) as grade_name FROM  u_users_webchat where pk_id=@Fk_users_id", Parameter = "Fk_users_id")]
        P_Select_Web_GetUsersAgentIdAndGradeName = 317,
        [SqlParameter(Parameter = "Pk_id,Fk_users_id")]
        P_Select_Web_GetVoteInfoDetails = 318,
        /// <summary>
        /// Returns one fk_users_id per b_order_coupon row for the package, so a user with two such
        /// rows appears twice.
        /// </summary>
        [SqlParameter(CommandType = System.Data.CommandType.Text, CommandText = "SELECT fk_users_id FROM  b_order_coupon LEFT JOIN b_order ON b_order_coupon.fk_order_id=b_order.pk_id  WHERE fk_package_id=@Pk_id", Parameter = "Pk_id")]
        P_Select_Web_GetOrderCouponToUsersID = 319,
        [SqlParameter(Parameter = "Fk_business_id,StartRow,EndRow,Status,Types,Name")]
        P_Select_Web_GetEnrollInfoList = 320,
        [SqlParameter(Parameter = "Fk_info_id,Fk_users_id,Start_date,End_date,StartRow,EndRow")]
        P_Select_Web_GetEnrollUsersList = 321,
        [SqlParameter(Parameter = "Pk_id,Fk_info_id,Start_date,End_date,StartRow,EndRow")]
        P_Select_Web_GetEnrollGradeList = 322,
        [SqlParameter(Parameter = "Fk_business_id")]
        P_Select_Web_GetDividendStatistics = 323,
        /// <summary>
        /// Last member, with value 324. A new member would follow with 325.
        /// </summary>
        [SqlParameter(Parameter = "Fk_business_id,Name,Area,Types,Price,StartRow,EndRow")]
        P_Select_Web_GetResourcesInfoList = 324,
    }
}

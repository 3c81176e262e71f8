/*
 * Supplies a command descriptor attribute and a parameter bag for database queries. The attribute
 * only stores a command type, command text and a comma-separated parameter specification; it does
 * no parsing itself. SqlParameterModel carries paging state, from which it derives the row range
 * for the requested page and the page total, alongside many independent field values. The derived
 * paging members are excluded from both JavaScriptSerializer and data-contract serialization,
 * while PageSize is excluded only from the latter, so JavaScriptSerializer output still includes
 * it.
 */
using System;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using System.Web.Script.Serialization;

namespace WelleNex.Model
{
    /// <summary>
    /// Holds only the three values; nothing here parses the placeholders or the name and DbType
    /// pairs shown in the examples.
    /// </summary>
    public class SqlParameterAttribute : Attribute
    {
        /// <summary>
        /// sql命令类型
        /// </summary>
        public CommandType CommandType { set; get; }
        /// <summary>
        /// sql命令语句（支持模糊查询）
        /// 示例：
        /// 1、支持多条语句查询如："select * from a where name like '%s1%s'  select * from g"
        /// 2、支持单个参数语句如："SELECT COUNT(1) FROM a WHERE name LIKE '%s1%'"
        /// </summary>
        public string CommandText { set; get; }
        /// <summary>
        /// sql参数(参数间用,分隔，无参数则不传)
        /// 多个单条操作的示例：
        /// 1、示例"Model.SqlParameterModel.Pk_id=s1,Model.SqlParameterModel.Pk_id=s2"
        /// 2、示例"Model.SqlParameterModel.Pk_id=s1,DbType.String"
        /// 多条语句操作示例：
        /// 示例："Model.SqlParameterModel.CurrentPage=s1,DbType.Int32,Model.SqlParameterModel.PageSize=s2,DbType.Int32,Model.SqlParameterModel.RecordCount=out,DbType.Int32"
        /// 间隔顺序对应如：Model.SqlParameterModel.CurrentPage=s1和DbType.Int32一组依次往后排列
        /// </summary>
        public string Parameter { set; get; }
        /// <summary>
        /// Needed so the properties can be set as named arguments where the attribute is applied.
        /// </summary>
        public SqlParameterAttribute() { }
    }
    /// <summary>
    /// Row bounds derive from CurrentPage and PageSize: with PageSize 10, page 1 gives StartRow 0 +
    /// 0 = 0 and EndRow 0 + 10 - 0 = 10, page 2 gives StartRow 10 + 1 = 11 and EndRow 11 + 10 - 1 =
    /// 20, and page 3 gives 21 to 30. Only page 1 starts at 0 and spans one extra row number.
    /// </summary>
    public class SqlParameterModel
    {
        /// <summary>
        /// 开始条数
        /// </summary>
        [ScriptIgnore()]
        [IgnoreDataMember()]
        public int StartRow { get { return (this.CurrentPage - 1) * this.PageSize + (this.CurrentPage == 1 ? 0 : 1); } }
        /// <summary>
        /// 结束条数
        /// </summary>
        [ScriptIgnore()]
        [IgnoreDataMember()]
        public int EndRow { get { return this.StartRow + this.PageSize - (this.CurrentPage == 1 ? 0 : 1); } }
        /// <summary>
        /// 查询页数
        /// </summary>
        private int currentPage = 1;
        /// <summary>
        /// 查询页数
        /// </summary>
        public int CurrentPage
        {
            // Zero or negative values are ignored and the previous page is kept; since the field
            // starts at 1, CurrentPage is always at least 1.
            set { currentPage = value > 0 ? value : currentPage; }
            get { return currentPage; }
        }
        /// <summary>
        /// 查询条数
        /// </summary>
        private int pageSize = 10;
        /// <summary>
        /// 查询条数
        /// </summary>
        [IgnoreDataMember()]
        public int PageSize

        {
            // No range check here: a PageSize of 0 makes the integer division in PageCount throw
            // DivideByZeroException.
            set { pageSize = value; }
            get { return pageSize; }
        }
        /// <summary>
        /// 总页数
        /// </summary>
        [ScriptIgnore()]
        [IgnoreDataMember()]
        public int PageCount { get { return (this.RecordCount + this.PageSize - 1) / this.PageSize; } }
        /// <summary>
        /// 存储过程参数
        /// </summary>
        [ScriptIgnore()]
        [IgnoreDataMember()]
        public object StoredProcedure { get; set; }
        /// <summary>
        /// The properties from here on are plain storage with no defaults of their own: numbers
        /// start at 0, strings at null, and DateTime values at DateTime.MinValue.
        /// </summary>
        public int Agent_id { get; set; }
        public DateTime Express_date { get; set; }
        public string Descript { get; set; }
        public int Fk_coupon_id { get; set; }
        public int Is_cash { get; set; }
        public int Common_Type { get; set; }
        public int ReturnValue { get; set; }
        /// <summary>
        /// PageCount rounds RecordCount up to whole pages: 25 records with PageSize 10 gives (25 +
        /// 9) / 10 = 3, and 0 records gives 9 / 10 = 0, so set RecordCount before reading
        /// PageCount.
        /// </summary>
        public int RecordCount { get; set; }
        public int Referenceprice { get; set; }
        public int Detailed_id { get; set; }
        public int Fk_attr_id { get; set; }
        public string Code { get; set; }
        public string Theme { get; set; }
        public int Start_money { get; set; }
        public int End_money { get; set; }
        public int Fk_relation_users_id { get; set; }
        public int Num { get; set; }
        public string Standard { get; set; }
        public decimal Price { get; set; }
        public int Sort { get; set; }
        public string Pk_id { get; set; }
        public string Name { get; set; }
        public string Types { get; set; }
        public string BusinessType { get; set; }
        public int Status { get; set; }
        public int Mode { get; set; }
        public string Relation_business { get; set; }
        public string Sex { get; set; }
        public string Start_date { get; set; }
        public string End_date { get; set; }
        public string Level { get; set; }
        public int Fk_business_id { get; set; }
        public int Fk_activity_id { get; set; }
        public int Fk_supplier_id { get; set; }
        public string Content { get; set; }
        public int Is_online { get; set; }
        public string Area { get; set; }
        public string Order_no { get; set; }
        public string Express { get; set; }
        public string Express_no { get; set; }
        public int Is_red { get; set; }
        public int One_type { get; set; }
        public int Two_type { get; set; }
        public string Openid { get; set; }
        public int Fk_meal_id { get; set; }
        public string Fk_pro_id { get; set; }
        public string Fk_class_id { get; set; }
        public string Fk_users_id { get; set; }
        public string Guid { get; set; }
        public int Is_give { get; set; }
        public int Fk_users_webchat_id { get; set; }

        public string Real_name { get; set; }
        public string Mobile { get; set; }
        public string Weixin { get; set; }
        public string QQ { get; set; }
        public string Account { get; set; }

        public string Appid { get; set; }

        public int One_level { get; set; }
        public int Two_level { get; set; }
        public int Pay_type { get; set; }
        public int Fk_Product_id { set; get; }
        public int Duration { set; get; }
        public DateTime DateTime { set; get; }
        public string Date_travel { set; get; }
        public string Remark { set; get; }
        public string Id_card { set; get; }
        public string Insurance { set; get; }
        public string Parents { set; get; }
        public int Pay_status { set; get; }
        public int Fk_scenic_id { set; get; }
        public string Val { set; get; }
        public string Phone { set; get; }
        public string Address { set; get; }
        public int Auction { set; get; }
        public string PassWord { set; get; }
        public int Fk_stock_id { set; get; }
        public decimal Amount { set; get; }
        public string Users_tag { set; get; }
        public int Fk_demand_id { set; get; }
        public int Share_status { set; get; }
        public int Fk_info_id { set; get; }
    }
}

namespace WelleNex.Model
{
    /// <summary>
    /// Shared base-data shape; strings default to "" and IDs to 0.
    /// </summary>
    public class BaseInfoModel
    {
        /// <summary>
        /// 父级编号
        /// </summary>
        public long FClassID { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string FNumber { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string FName { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string FRemark { get; set; }

        /// <summary>
        /// 内码
        /// </summary>
        public long FItemID { get; set; }

        public BaseInfoModel()
        {
            FClassID = 0;
            FNumber = "";
            FName = "";
            FItemID = 0;
            FRemark = "";
        }
    }
}

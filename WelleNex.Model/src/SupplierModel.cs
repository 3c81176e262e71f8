using System.ComponentModel.DataAnnotations;


namespace WelleNex.Model
{
    /// <summary>
    /// Supplier record; the constructor turns every null string into "".
    /// </summary>
    public class SupplierModel
    {
        /// <summary>
        /// 编号
        /// </summary>
        public string FNumber { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string FName { get; set; }
        /// <summary>
        /// 电话
        /// </summary>
        public string FPhone { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string FRemark { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string FAddress { get; set; }
        /// <summary>
        /// 联系人
        /// </summary>
        public string FContacts { get; set; }

        /// <summary>
        /// 内码
        /// </summary>
        public long FItemID { get; set; }

        public SupplierModel()
        {
            FNumber = "";
            FName = "";
            FItemID = 0;
            FAddress = "";
            FPhone = "";
            FContacts = "";
            FRemark = "";
        }
    }
}

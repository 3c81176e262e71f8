using System.ComponentModel.DataAnnotations;

namespace WelleNex.Model
{
    /// <summary>
    /// FItemID is a string here, unlike the long IDs in other models.
    /// </summary>
    public class UserModel
    {
        /// <summary>
        /// 内码
        /// </summary>
        public string FItemID { get; set; }
        /// <summary>
        /// 编号
        /// </summary>
        public string FNumber { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string FName { get; set; }
        /// <summary>
        /// 手机
        /// </summary>
        public string FTelephone { get; set; }

        /// <summary>
        /// 地址
        /// </summary>
        public string FAddress { get; set; }
        /// <summary>
        /// 登录名
        /// </summary>
        public string FUses_name { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int FType { get; set; }
        /// <summary>
        /// 权限编号
        /// </summary>
        public int FAuthorityID { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string FRemark { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string FPassword { get; set; }

        public UserModel()
        {
            FTelephone = "";
            FAddress = "";

            FNumber = "";

            FName = "";

            FType = 0;

            FAuthorityID = 0;

            FItemID = "";
            FRemark = "";

            FUses_name = "";

            // New users start with the password "000000" unless one is supplied.
            FPassword= "000000";

        }
    }
}

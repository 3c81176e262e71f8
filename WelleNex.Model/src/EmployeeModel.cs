using System.ComponentModel.DataAnnotations;

namespace WelleNex.Model
{
 /// <summary>
 /// Commission rates for sales, top-ups and time, each paired with a type code.
 /// </summary>
 public class EmployeeModel
 {
     /// <summary>
     /// 内码
     /// </summary>
     public long FItemID { get; set; }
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
     /// 商品比例
     /// </summary>
     public decimal FSalePer { get; set; }
     /// <summary>
     /// 商品类型（固定金额、按百分比）
     /// </summary>
     public int FPerType { get; set; }
     /// <summary>
     /// 充值比例
     /// </summary>
     public decimal FRecPer { get; set; }
     /// <summary>
     /// 充值类型
     /// </summary>
     public int FRecPerType { get; set; }
     /// <summary>
     /// 计费比例
     /// </summary>
     public decimal FTimePer { get; set; }
     /// <summary>
     /// 计费类型
     /// </summary>
     public int FTimePerType { get; set; }
     /// <summary>
     /// 备注
     /// </summary>
     public string FRemark { get; set; }

     /// <summary>
     /// 参加员工绩效统计
     /// </summary>
     public int FState { get; set; }

     /// <summary>
     /// 系统用户ID
     /// </summary>
     public int FUserID { get; set; }
     /// <summary>
     /// 是否新增系统用户（true：新增）
     /// </summary>
     public string FAddUserFlag { get; set; }

     /// <summary>
     /// FAddress is set twice; the second assignment has no further effect.
     /// </summary>
     public EmployeeModel()
     {
         FTelephone = "";
         FAddress = "";

         FNumber = "";

         FName = "";

         FPerType = 0;

         FRecPerType = 0;

         FTimePerType = 0;

         FSalePer = 0;
         FRecPer = 0;
         FTimePer = 0;

         FItemID = 0;
         FRemark = "";

         FAddress = "";

         FState = 0;
         FUserID = 0;
         // The string "false" means no system user is added by default.
         FAddUserFlag = "false";
     }
    }
}

/*
 * Carries bill, class and member IDs with a message, a member amount and member points, as plain
 * properties.
 */
namespace WelleNex.Model
{
    public class CloudPosDataModel
    {
        public long FBillID { get; set; }
        public long FCBillID { get; set; }
        public long FClassID { get; set; }
        public string FMessage { get; set; }
        public long FMemberID { get; set; }
        public decimal FMemberAmt { get; set; }
        public decimal FMemberPoint { get; set; }
    }
}

/*
 * Bundles a member ID with amount, quantity, stock quantity, points and a message; it has no logic
 * or defaults.
 */
namespace WelleNex.Model
{
    public class MemberResultModel
    {
        public long FMemberID { get; set; }
        public decimal FAmount { get; set; }
        public decimal FQty { get; set; }
        public decimal FStockQty { get; set; }
        public decimal FPoint { get; set; }
        public string FMessage { get; set; }
    }
}

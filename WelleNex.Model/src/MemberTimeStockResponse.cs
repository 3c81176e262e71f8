/*
 * Holds one entry linking FMemberTimeID to a number, name, integer quantity and store name. Its
 * dates and status are all strings, not DateTime.
 */
namespace WelleNex.Model
{
    public class MemberTimeStockResponse
    {
        public long FEntryID { get; set; }

        public string FNumber { get; set; }

        public string FName { get; set; }

        public int FQty { get; set; }

        public string FStockName { get; set; }

        public string FStartDate { get; set; }

        public string FEndDate { get; set; }

        public long FMemberTimeID { get; set; }

        public string FDate { get; set; }

        public string FStatusDesc { get; set; }
    }
}

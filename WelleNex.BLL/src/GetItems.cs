/*
 * Plain data holder that pairs a numeric item id with a code and a name.
 */
namespace WelleNex.BLL
{
	public class GetItems
	{
		public long FItemID { get; set; }

        public string FNumber { get; set; }

        public string FName { get; set; }

		public GetItems()
		{
		}
	}
}

/*
 * Holds frowcount, fpagesize, fpagecount, fpageindex and a long flasttime, with no logic.
 */
namespace WelleNex.Model
{
    public class CountPosDataModel
    {
        public int frowcount { get; set; }
        public int fpagesize { get; set; }
        public int fpagecount { get; set; }
        public int fpageindex { get; set; }
        public long flasttime { get; set; }

    }
}

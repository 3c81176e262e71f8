/*
 * Wraps a list of entries, each pairing a time string with text.
 */
using System.Collections.Generic;

namespace WelleNex.Model
{
    public class JsonModel
    {
        public List<datas> data { get; set; }
        public class datas
        {
            public string ftime { get; set; }
            public string context { get; set; }
        }
    }
}

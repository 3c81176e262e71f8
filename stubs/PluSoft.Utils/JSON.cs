// Stand-in for PluSoft.Utils.JSON, an outside library that no registry serves: the two members the
// code calls, handing on to Newtonsoft.Json. Decode gives objects as Hashtable and arrays as ArrayList
// (integers as Int64, fractions as Double), which is what its callers cast to.
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PluSoft.Utils
{
    public class JSON
    {
        public static string Encode(object o)
        {
            return JsonConvert.SerializeObject(o);
        }

        public static object Decode(string json)
        {
            return ToPlain(JToken.Parse(json));
        }

        static object ToPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var table = new Hashtable();
                    foreach (var p in (JObject)token) table[p.Key] = ToPlain(p.Value);
                    return table;
                case JTokenType.Array:
                    var list = new ArrayList();
                    foreach (var item in (JArray)token) list.Add(ToPlain(item));
                    return list;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}

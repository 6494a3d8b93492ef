/*
 * Converts a list of per-language messages to and from compact JSON and picks the message for one
 * language.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Sollano.Update
{
    public class Class_PoJo_PPMemo_List
    {
        public List<Class_PoJo_PPMemo> datas = new List<Class_PoJo_PPMemo>();

        public static string ToJsonString(Class_PoJo_PPMemo_List oneObj)
        {
            return JsonConvert.SerializeObject(oneObj, Newtonsoft.Json.Formatting.None);
        }


        public static Class_PoJo_PPMemo_List ToObject(string oneStr)
        {
            return JsonConvert.DeserializeObject<Class_PoJo_PPMemo_List>(oneStr);
        }


        public string GetByLanguage(string lCode)
        {
            for (int i = 0; i < datas.Count; i++)
            {
                // Matching ignores case and uses language, not language_code. The first match
                // wins, and no match gives "".
                if (datas[i].language.ToLower().CompareTo(lCode.ToLower()) == 0)
                {
                    return datas[i].memo;
                }
            }
            return "";
        }
    }
}

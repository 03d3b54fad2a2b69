/*
 * Sets a key on a JObject only when the value carries content.
 */
using Newtonsoft.Json.Linq;

namespace BraneTec.utils
{
    public static class JObjectUtil
    {
        /// <summary>
        /// 值不为空时才写入
        /// </summary>
        public static void setKeyValue(JObject obj, string key, JToken value)
        {
            // Skipped values are null, JSON null, empty arrays or objects, and values whose text
            // is empty; 0 and false are written.
            if (value == null || value.Type == JTokenType.Null || (value is JContainer container ? container.Count == 0 : value.ToString() == ""))
            {
                return;
            }
            obj[key] = value;
        }
    }
}

// Stands in for the Sunny.UI string and collection helpers: only the members this project calls.
using System.Collections.Generic;
using System.Linq;

namespace Sunny.UI
{
    public static class StringEx
    {
        public static bool IsNullOrEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }
    }

    public static class ArrayEx
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> list)
        {
            return list == null || !list.Any();
        }
    }
}

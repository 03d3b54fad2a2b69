/*
 * Maps codes to display text and field names: room status codes to Chinese labels, and clock class
 * plus an appointment flag to a staff field name. Unknown codes give an empty string.
 */
namespace BraneTec.utils
{
    public static class DictUtil
    {
        /// <summary>
        /// 房间状态类型转灯牌显示文字
        /// </summary>
        public static string getRoomStatusByType(string type)
        {
            switch (type)
            {
                case "0": return "空闲";
                case "1": return "使用中";
                case "2": return "清洁中";
                case "3": return "预约中";
                case "4": return "维修中";
                default: return "";
            }
        }

        /// <summary>
        /// 钟类对应的技师字段：1 轮钟，2 点钟，3 call钟，4 加钟；appo 为 "1" 时是预约
        /// </summary>
        public static string getOrderByDeviceClockStatus(int clockClass, string appo)
        {
            string name;
            switch (clockClass)
            {
                case 1: name = "turnStaff"; break;
                case 2: name = "pointStaff"; break;
                case 3: name = "callStaff"; break;
                case 4: name = "addStaff"; break;
                default: return "";
            }
            // For appointments the name gets an appo prefix and its first letter capitalised, e.g.
            // class 2 with appo "1" gives appoPointStaff.
            return appo == "1" ? "appo" + char.ToUpper(name[0]) + name.Substring(1) : name;
        }
    }
}

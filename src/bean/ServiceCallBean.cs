/*
 * Builds a group list and a flat item list for service calls over several calls. Each group
 * records the inclusive index range of its items in the flat list. A call that carries listInfo
 * resets the groups and puts a fixed entry at position 0 that spans all items. Each later call
 * that carries itemInfo and zkb appends one group's items and sets that group's range. getIcd
 * steps through the group numbers so that each group can be requested in turn.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraneTec.bean
{
    public class ServiceCallBean
    {
        public string da;
        public int Good_Item_Num;
        public List<ServiceListInfo> Call_Service_Good_Item_t;
        public List<ServiceItemInfo> Call_Service_Goods_t;

        /// <summary>
        /// Cursor used by getIcd; it is kept out of serialized output.
        /// </summary>
        [JsonIgnore]
        public int position = 0;

        /// <summary>
        /// bean may be null, in which case a new one is created. The range math reads the previous
        /// group's End, so groups must be loaded in list order starting with group 1.
        /// Call_Service_Good_Item_t must already be set by this call or an earlier one.
        /// </summary>
        public static ServiceCallBean GetServiceCallBeanByOrder(ServiceCallBean bean, JArray listInfo, JArray itemInfo, JObject zkb)
        {
            if (bean == null)
            {
                bean = new ServiceCallBean();
            }
            // Replacing the group list resets every range to 0..0, while the item list is kept.
            if (listInfo != null && listInfo.Count > 0)
            {
                List<ServiceListInfo> list = new List<ServiceListInfo>();
                ServiceListInfo firstInfo = new ServiceListInfo();
                firstInfo.No = 0;
                firstInfo.Name = "全部";
                firstInfo.Begin = 0;
                firstInfo.End = 0;
                list.Add(firstInfo);

                foreach (JObject item in listInfo)
                {
                    if (item != null)
                    {
                        ServiceListInfo info = new ServiceListInfo();
                        info.No = int.Parse(item["icd"].ToString());
                        info.Name = item["gp"].ToString();
                        info.Begin = 0;
                        info.End = 0;
                        list.Add(info);
                    }
                }

                bean.Good_Item_Num = list.Count;
                bean.Call_Service_Good_Item_t = list;
            }
            if (itemInfo != null && zkb != null)
            {
                List<ServiceItemInfo> itemList = bean.Call_Service_Goods_t;
                if (itemList == null)
                {
                    itemList = new List<ServiceItemInfo>();
                }

                List<ServiceListInfo> goodsList = bean.Call_Service_Good_Item_t;
                int i = 0;
                foreach (var item in goodsList)
                {
                    if (zkb["icd"].ToString() == item.No.ToString())
                    {
                        // The first real group starts at 0, so only its End is set.
                        if (i == 1)
                        {
                            item.End = itemInfo.Count - 1;
                        }
                        else
                        {
                            // With no items, the group gets an empty range right after the
                            // previous group, with End = Begin - 1.
                            if (itemInfo.Count == 0)
                            {
                                item.Begin = goodsList[i - 1].End + 1;
                                item.End = goodsList[i - 1].End;
                            }
                            else
                            {
                                // When the previous group was empty, this group starts where that
                                // one would have started. Example: A holds 0..2 and B is empty
                                // (Begin 3, End 2), so C with 4 items gets 3..6.
                                if (goodsList[i - 1].Begin > goodsList[i - 1].End)
                                {
                                    item.Begin = goodsList[i - 1].Begin;
                                    item.End = goodsList[i - 1].End + itemInfo.Count;
                                }
                                else
                                {
                                    item.Begin = goodsList[i - 1].End + 1;
                                    item.End = item.Begin + itemInfo.Count - 1;
                                }
                            }
                        }
                    }
                    i++;
                }

                foreach (JObject item in itemInfo)
                {
                    if (item != null)
                    {
                        ServiceItemInfo info = new ServiceItemInfo();
                        info.Good_No = int.Parse(item["icd"].ToString());
                        info.Good_No_str = item["icd"].ToString();
                        info.Goods_Name = item["sname"].ToString();
                        // Price is always 0 for these items.
                        info.price = 0;
                        itemList.Add(info);
                    }
                }

                // After the loop, i equals the group count, so entry 0 is stretched to cover every
                // item collected so far.
                if (i >= goodsList.Count - 1)
                {
                    goodsList[0].End = itemList.Count - 1;
                }
                bean.Call_Service_Goods_t = itemList;
            }
            return bean;
        }

        /// <summary>
        /// Advances position before reading, so starting from 0 the first call returns group 1's
        /// number. It returns an empty string once the last group is reached or when position is
        /// negative.
        /// </summary>
        public static String getIcd(ServiceCallBean bean)
        {
            if (bean.position < bean.Good_Item_Num - 1 && bean.position >= 0)
            {
                bean.position++;
                return bean.Call_Service_Good_Item_t[bean.position].No.ToString();
            }
            return "";
        }
    }
}

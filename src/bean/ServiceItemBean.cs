/*
 * Builds the service-item group list (Good_Item_t) and flat item list (Goods_t) over several
 * calls, with each group holding an inclusive index range into Goods_t. One call with listInfo
 * sets up the groups behind a fixed entry 0 that spans every item. Each later call with itemInfo
 * and zkb appends one group's items, read from ic, name and price, and sets that group's range
 * from the previous group's End. getIcd yields group numbers in order so each group can be
 * requested in turn.
 */
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraneTec.bean
{
    public class ServiceItemBean
    {
        public string da;
        public int Good_Item_Num;
        public List<ServiceListInfo> Good_Item_t;
        public List<ServiceItemInfo> Goods_t;

        /// <summary>
        /// Cursor for getIcd, excluded from JSON output.
        /// </summary>
        [JsonIgnore]
        public int position = 0;

        /// <summary>
        /// Groups must be filled in list order starting at group 1, because each range begins right
        /// after the previous group's End. An empty group gets End = Begin - 1.
        /// </summary>
        public static ServiceItemBean GetServiceItemBeanByOrder(ServiceItemBean bean, JArray listInfo, JArray itemInfo, JObject zkb)
        {
            if(bean == null)
            {
                bean = new ServiceItemBean();
            }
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
                bean.Good_Item_t = list;
            }
            if (itemInfo != null && zkb != null)
            {
                // Appending to the existing list keeps item indices consistent with the ranges set
                // by earlier calls.
                List<ServiceItemInfo> itemList = bean.Goods_t;
                if(itemList == null)
                {
                    itemList = new List<ServiceItemInfo>();
                }
                
                List<ServiceListInfo> goodsList = bean.Good_Item_t;
                int i = 0;
                foreach (var item in goodsList)
                {
                    if(zkb["icd"].ToString() == item.No.ToString())
                    {
                        if (i == 1)
                        {
                            item.End = itemInfo.Count - 1;
                        }
                        else
                        {
                            item.Begin = goodsList[i - 1].End + 1;
                            item.End = item.Begin + itemInfo.Count - 1;
                        }
                    }
                    i++;
                }

                foreach (JObject item in itemInfo)
                {
                    if (item != null)
                    {
                        ServiceItemInfo info = new ServiceItemInfo();
                        info.Good_No = int.Parse(item["ic"].ToString());
                        info.Good_No_str = item["ic"].ToString();
                        info.Goods_Name = item["name"].ToString();
                        info.price = float.Parse(item["price"].ToString());
                        itemList.Add(info);
                    }
                }

                // After the loop, i equals the group count, so entry 0 is reset to span every
                // collected item.
                if (i >= goodsList.Count -1)
                {
                    goodsList[0].End = itemList.Count - 1;
                }
                bean.Goods_t = itemList;
            }
            return bean;
        }

        /// <summary>
        /// Returns the next group's number, or an empty string after the last one.
        /// </summary>
        public static String getIcd(ServiceItemBean bean)
        {
            if(bean.position < bean.Good_Item_Num - 1 && bean.position >= 0)
            {
                bean.position++;
                return bean.Good_Item_t[bean.position].No.ToString();
            }
            return "";
        }
    }
}

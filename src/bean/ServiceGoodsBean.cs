/*
 * Builds the goods group list and the flat goods item list over several calls. Each group holds an
 * inclusive index range into the item list. The flow matches the service-call builder, except that
 * items are read from ic, name and price. A group's Begin is always the previous group's End plus
 * one, which also gives the right start after an empty group. getIcd walks the group numbers one
 * by one so each group can be fetched in turn.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BraneTec.bean
{
    /// <summary>
    /// Goods list with the same range layout as ServiceCallBean. An empty item array gives its
    /// group an empty range, End = Begin - 1.
    /// </summary>
    public class ServiceGoodsBean
    {
        public string da;
        public int Good_Item_Num;
        public List<ServiceListInfo> Call_Service_Good_Item_t;
        public List<ServiceItemInfo> Call_Service_Goods_t;

        [JsonIgnore]
        public int position = 0;

        /// <summary>
        /// Needs Call_Service_Good_Item_t from this call or an earlier one, and groups must be
        /// loaded in list order.
        /// </summary>
        public static ServiceGoodsBean GetServiceGoodsBeanByOrder(ServiceGoodsBean bean, JArray listInfo, JArray itemInfo, JObject zkb)
        {
            if (bean == null)
            {
                bean = new ServiceGoodsBean();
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
                        // Group 1 keeps Begin 0 and ends at count - 1.
                        if(i == 1)
                        {
                            item.End = itemInfo.Count - 1;
                        }
                        else
                        {
                            // Example: group 1 holds 0..4, so group 2 with 3 items gets 5..7. An
                            // empty group 3 then gets 8..7, and group 4 with 2 items gets 8..9.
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
                        // float.Parse reads the price using the current culture's number format.
                        info.price = float.Parse(item["price"].ToString());
                        itemList.Add(info);
                    } 
                }

                // At this point i equals the group count, so entry 0 spans the whole item list.
                if (i >= goodsList.Count - 1)
                {
                    goodsList[0].End = itemList.Count - 1;
                }
                bean.Call_Service_Goods_t = itemList;
            }
            return bean;
        }

        /// <summary>
        /// Starting from position 0, the first call returns group 1's number; an empty string means
        /// no groups remain.
        /// </summary>
        public static String getIcd(ServiceGoodsBean bean)
        {
            if(bean.position < bean.Good_Item_Num - 1 && bean.position >= 0)
            {
                bean.position++;
                return bean.Call_Service_Good_Item_t[bean.position].No.ToString();
            }
            return "";
        }
    }
}

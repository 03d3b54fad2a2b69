/*
 * Plain records: a group with an inclusive Begin..End item range, and an item with number, name
 * and price.
 */
namespace BraneTec.bean
{
     public class ServiceListInfo
    {
        public int No;
        public string Name;
        public int Begin;
        public int End;
    }

    public class ServiceItemInfo
    {
        public int Good_No;
        public string Good_No_str;
        public string Goods_Name;
        public float price;
    }
}

/*
 * Converts a JSON array of roles into a MenuBean that gives each role a layout of pages and
 * buttons. Each role's zkbMenuPageList is walked page by page. Button numbers and positions keep
 * counting across pages, and each page records where its buttons start in the role's flat button
 * list. Command is always the fixed label list parsed at the end.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraneTec.bean
{
    public class MenuBean
    {
        public List<String> Command;
        public List<MenuInfo> Array;

        /// <summary>
        /// Returns null for a null or empty array. Each role needs roleId, and each button needs
        /// numeric code, sort and menuSize, a hex menuColour and a name; int.Parse throws on
        /// non-numeric text.
        /// </summary>
        public static MenuBean GetMenuBeanByOrder(JArray listInfo)
        {
            if (listInfo != null && listInfo.Count > 0)
            {
                MenuBean result = new MenuBean();

                List<String> commandList = new List<String>();
                commandList.Add("");
                List<MenuInfo> arrayList = new List<MenuInfo>();
                foreach (var info in listInfo)
                {
                    MenuInfo menuInfo = new MenuInfo();
                    menuInfo.FileName = info["roleId"].ToString();
                    MenuFileInfo fileInfo = new MenuFileInfo();
                    List<MenuMapInfo> menuMapInfos = new List<MenuMapInfo>();
                    List<MenuMapValueInfo> menuMapValueInfos = new List<MenuMapValueInfo>();

                    if (info["zkbMenuPageList"] != null && info["zkbMenuPageList"].Count() > 0)
                    {
                        // begin counts buttons on earlier pages and num numbers buttons across all
                        // pages of the role. posSort offsets sort values so that later pages
                        // continue after earlier ones.
                        int begin = 0;
                        int num = 0;
                        int posSort = 0;
                        for (int k = 0; k < info["zkbMenuPageList"].Count(); k++)
                        {
                            var menuPageInfo = info["zkbMenuPageList"][k];
                            MenuMapInfo menuMapInfo = new MenuMapInfo();
                            menuMapInfo.No = k;
                            // A page with no buttons still gets an entry, with Member_Num 0 and
                            // Begin equal to the running total.
                            menuMapInfo.Begin = begin;
                            menuMapInfo.Member_Num = 0;
                            if (menuPageInfo != null && menuPageInfo["zkbMenuList"] != null && ((JArray)menuPageInfo["zkbMenuList"]).Count > 0)
                            {
                                menuMapInfo.Member_Num = ((JArray)menuPageInfo["zkbMenuList"]).Count;
                                begin += menuMapInfo.Member_Num;

                                foreach (var zkbMenu in menuPageInfo["zkbMenuList"])
                                {
                                    MenuMapValueInfo menuMapValueInfo = new MenuMapValueInfo();
                                    menuMapValueInfo.No = num;
                                    menuMapValueInfo.Type = int.Parse(zkbMenu["code"].ToString());
                                    // Example: a first page whose buttons have sort 0, 1 and 2
                                    // sets posSort to 3, so buttons with sort 0 and 1 on the next
                                    // page get Pos_Index 3 and 4.
                                    menuMapValueInfo.Pos_Index = posSort + int.Parse(zkbMenu["sort"].ToString());
                                    menuMapValueInfo.Size = int.Parse(zkbMenu["menuSize"].ToString());
                                    // Drops '#' and reads the rest as hex, so "#FF0000" gives
                                    // 16711680.
                                    menuMapValueInfo.Color_Index = Convert.ToInt32(zkbMenu["menuColour"].ToString().Replace("#", ""), 16);
                                    menuMapValueInfos.Add(menuMapValueInfo);
                                    commandList.Add(zkbMenu["name"].ToString());
                                    num++;
                                }

                                // Uses the sort of the last button in the page, not the largest
                                // sort, to offset the next page.
                                posSort = int.Parse(((JArray)menuPageInfo["zkbMenuList"])[((JArray)menuPageInfo["zkbMenuList"]).Count - 1]["sort"].ToString()) + 1;
                            }
                            menuMapInfos.Add(menuMapInfo);
                        }
                    }
                    fileInfo.Command_Btn_Map_t = menuMapValueInfos;
                    // One entry per page, so a role without zkbMenuPageList has no pages.
                    fileInfo.Map_Num = menuMapInfos.Count;
                    fileInfo.Command_Btn_Map_Info_t = menuMapInfos;
                    menuInfo.File = fileInfo;
                    arrayList.Add(menuInfo);
                }

                var str = "[\"\",\"报钟\",\"安排报钟\",\"更换项目\",\"加钟\",\"房间信息\",\"手牌查询\",\"呼叫服务\",\"处理呼叫\",\"会员查询\",\"新增商品\",\"下钟\",\"开房\",\"预约入客\",\"更换技师\",\"调派技师\",\"整体换房\",\"手牌换房\",\"提前下钟\",\"清洁房间\",\"确认呼叫\",\"上班打卡\",\"下班打卡\",\"技师退钟\",\"部长退钟\",\"呼叫服务员\",\"修改房态\",\"技师查询\",\"安排查询\",\"状态查询\",\"手牌进房\",\"手牌出房\",\"房卡管理\",\"发牌功能\",\"手牌组管理\",\"刷自助餐\",\"合并手牌\",\"拆分手牌\"]";

                // Replaces the list built above with this fixed label list, whose first entry is
                // an empty string.
                commandList = JsonConvert.DeserializeObject<List<String>>(str);//字符串转为List<string>

                result.Command = commandList;
                result.Array = arrayList;
                return result;
            }
            return null;
        }

    }

    /// <summary>
    /// FileName holds the role's roleId and File holds its page and button layout.
    /// </summary>
    public class MenuInfo
    {
        public String FileName;
        public MenuFileInfo File;
    }

    //页具体信息
    public class MenuFileInfo
    {
        public int Map_Num;//菜单总页数
        public List<MenuMapInfo> Command_Btn_Map_Info_t;//菜单页具体信息
        public List<MenuMapValueInfo> Command_Btn_Map_t;//菜单具体信息
    }
    //菜单页信息
    public class MenuMapInfo
    {
        public int No;//该菜单页序号
        public int Member_Num;//该菜单页菜单数量
        public int Begin;//菜单页开始序列号
    }
    //菜单具体信息
    public class MenuMapValueInfo
    {
        public int No;//菜单序号
        public int Type;//菜单操作类型,对应操作界面
        public int Pos_Index;//菜单在界面上的位置
        public int Size;//菜单大小 1:占一个位置 2:占两个宽 3:占两个长 4:占两个宽 两个长
        public int Color_Index;//菜单颜色查询表索引
    }
}

namespace Common.listen
{
    /// <summary>
    /// 状态回调：tag 区分事件来源
    /// </summary>
    public interface BaseListen
    {
        void listen(int tag, bool success, string msg);
    }
}

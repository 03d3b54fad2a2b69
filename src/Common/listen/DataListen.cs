namespace Common.listen
{
    /// <summary>
    /// 数据回调：bean 为回传的数据对象
    /// </summary>
    public interface DataListen
    {
        void listen(int tag, bool success, object bean, string msg);
    }
}

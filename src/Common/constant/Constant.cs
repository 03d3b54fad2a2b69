namespace Common.constant
{
    public static class Constant
    {
        //true 测试环境，false 正式环境
#if DEBUG
        public static bool buildType = true;
#else
        public static bool buildType = false;
#endif
    }
}

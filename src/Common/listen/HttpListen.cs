/*
 * Callback that CloudUtil.post invokes once per request, passing the parsed cloud reply or null.
 */
using Newtonsoft.Json.Linq;

namespace Common.listen
{
    /// <summary>
    /// 云端接口回调：result 为云端返回的JSON，无返回时为null
    /// </summary>
    public interface HttpListen
    {
        void listen(int tag, bool isSuccess, JObject result, string msg);
    }
}

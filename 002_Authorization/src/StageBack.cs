/*
 * Holds the code, message, authorized flag and time parsed by GetStageBack.
 */
namespace Authorization
{
    /// <description>
    /// * 服务器返回的数据结构
    /// </description>
    public struct StageBack
    {
        public int code;
        public string message;
        public bool authorized;
        public int time;
    }
}

/*
 * Three log categories, System, Message and PlayerAct, numbered from zero in declared order.
 */
namespace BDS控制面板2.Cs
{
    public enum LogMegID
    {
        System,
        Message,
        PlayerAct
    }
}

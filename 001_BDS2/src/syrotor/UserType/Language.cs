/*
 * Four interface language choices, numbered zero to three in declared order.
 */
namespace syrotor.UserType
{
    public enum Language
    {
        zh_CN,
        zh_TW,
        En,
        JP
    }
}

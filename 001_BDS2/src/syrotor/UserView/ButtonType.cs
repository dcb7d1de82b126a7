/*
 * Four button display styles, Normal, Icon, Text and IconText, numbered from zero.
 */
namespace syrotor.UserView
{
    public enum ButtonType
    {
        Normal,
        Icon,
        Text,
        IconText
    }
}

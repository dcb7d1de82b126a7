/*
 * Eight identifiers, RestartMeg through INI, numbered zero to seven in declared order.
 */
namespace syrotor.UserType
{
    public enum ServerTypeID
    {
        RestartMeg,
        ShutdownMeg,
        ServerType,
        DraneTra,
        DraneTraLevel,
        AutoIP,
        CmdNoColor,
        INI
    }
}

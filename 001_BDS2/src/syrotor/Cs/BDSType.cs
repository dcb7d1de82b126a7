/*
 * Each value carries an executable file name through BDSTypeValue. The negative define and Empty
 * carry null, and bdx and bdxc share one name.
 */
namespace syrotor.Cs
{
    public enum BDSType
    {
        [BDSTypeValue(null)]
        define = -2,
        [BDSTypeValue(null)]
        Empty = -1,
        [BDSTypeValue("bedrock_server.exe")]
        bds,
        [BDSTypeValue("RoDB.exe")]
        bdx,
        [BDSTypeValue("bedrock_server_mod.exe")]
        ez,
        [BDSTypeValue("RoDB.exe")]
        bdxc
    }
}

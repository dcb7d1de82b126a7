/*
 * Holds an address string and a port number together as one value.
 */
namespace BDS控制面板2
{
    public struct PublicIP
    {
        public string ip;
        public int port;
    }
}

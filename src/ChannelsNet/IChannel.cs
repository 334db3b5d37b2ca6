/*
 * Basic channel contract: connection details plus connect and disconnect calls.
 */
namespace ChannelsNet
{
    internal interface IChannel<TConnectionInfo> 
    {
        TConnectionInfo ConnectionInfo { get; set; }
        void Connect();
        void Disconnect();
    }
}

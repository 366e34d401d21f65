namespace CORIOmaster.Core.Networking
{
    public enum ConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
    }

    /// <summary>
    /// Why a connection could not be made.
    /// </summary>
    public enum ConnectionError
    {
        Unknown,
        Timeout,
        ClientConnectionLimitReached,
    }
}

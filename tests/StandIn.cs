using De.Zenmenia.Socket;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the host stand-in once on a free loopback port and points the library's setting at it.
/// </summary>
public static class StandIn
{
    static readonly HostStandIn.Host host = Start();

    static HostStandIn.Host Start()
    {
        var started = new HostStandIn.Host(0, AppDomain.CurrentDomain.BaseDirectory);
        LaPoHost.Address = "127.0.0.1";
        LaPoHost.Port = started.Port;
        return started;
    }

    public static int Port { get { return host.Port; } }
}

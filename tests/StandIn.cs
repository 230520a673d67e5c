using De.Zenmenia.Socket;
using System.Globalization;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests that talk to the host: starts the host stand-in once on a free loopback port
/// and points the library's setting at it; numbers are written and read in the invariant culture.
/// </summary>
public abstract class StandInTest
{
    static HostStandIn.Host host;

    protected StandInTest()
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        if (host == null)
        {
            host = new HostStandIn.Host(0, AppDomain.CurrentDomain.BaseDirectory);
            LaPoHost.Address = "127.0.0.1";
            LaPoHost.Port = host.Port;
        }
    }

    protected static int Port { get { return host.Port; } }
}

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

    /// <summary>
    /// Asks the host again, with the cache cleared, until it refuses the key or two seconds have
    /// passed: T004 gets no answer, so the host may end the session a moment after the client is done.
    /// </summary>
    protected static bool WarrantOnceTheHostEndedTheSession(string sessionID, string key)
    {
        CredentialSingelton credentials = CredentialSingelton.GetInstance();
        bool allowed = true;
        for (int tries = 0; allowed && tries < 40; tries++)
        {
            if (tries > 0)
                Thread.Sleep(50);
            credentials.ClearCredentials();
            allowed = credentials.CheckWarrant(sessionID, key);
        }
        return allowed;
    }
}

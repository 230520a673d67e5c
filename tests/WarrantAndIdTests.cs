using De.Zenmenia.Socket;
using System.Net.NetworkInformation;

public class WarrantAndIdTests : StandInTest
{
    [Fact]
    public void CheckWarrantAsksTheHostOnceUntilCleared()
    {
        CredentialSingelton credentials = CredentialSingelton.GetInstance();
        credentials.ResetSessionIDs();
        string id = credentials.GetSessionID("127.0.0.1", "root");
        Assert.True(credentials.CheckWarrant(id, "PORTALIC"));
        Assert.False(credentials.CheckWarrant(id, "KASSIER"));

        // With the session ended on the host, only the cache can still answer true.
        new LaPoSocketSpecializedHandler("T004", null, false, id).closeConnection();
        Assert.True(credentials.CheckWarrant(id, "PORTALIC"));
        Assert.False(WarrantOnceTheHostEndedTheSession(id, "PORTALIC"));
        credentials.ResetSessionIDs();
    }

    [Fact]
    public void AddedAndTranslatedKeysAreAnsweredFromTheCache()
    {
        CredentialSingelton credentials = CredentialSingelton.GetInstance();
        credentials.ClearCredentials();
        credentials.AddCredential("scannad ");
        credentials.AddCredential("ANTENNENADMIN");

        // The host does not know this session, so these answers come from the cache: trailing
        // blanks and case do not matter, and ScannerAdmin and ANTENNENADMIN match the keys scannad
        // and antennad.
        Assert.True(credentials.CheckWarrant("S-UNBEKANNT", "scannad"));
        Assert.True(credentials.CheckWarrant("S-UNBEKANNT", "ScannerAdmin"));
        Assert.True(credentials.CheckWarrant("S-UNBEKANNT", "antennad"));
        Assert.False(credentials.CheckWarrant("S-UNBEKANNT", "TICKETADMIN"));
    }

    [Fact]
    public void GetIdCountsOnPerKey()
    {
        int offen = OffeneVerbindungen();
        AS400IDFactory ids = AS400IDFactory.GetInstance();
        List<int> test = ids.GetID(AS400IDFactoryKonstanten.KEY_TEST, 3);
        Assert.Equal(new[] { test[0], test[0] + 1, test[0] + 2 }, test);
        Assert.Equal(new[] { 1, 2 }, ids.GetID("ZWEITER", 2));
        Assert.Equal(test[2] + 1, ids.GetID(AS400IDFactoryKonstanten.KEY_TEST));
        // There are no more established connections to the host than before, so each GetID closes
        // what it opened.
        Assert.True(OffeneVerbindungen() <= offen);
    }

    static int OffeneVerbindungen()
    {
        return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
            .Count(c => c.RemoteEndPoint.Port == Port && c.State == TcpState.Established);
    }

    [Fact]
    public void GetIdThrowsTheHostsErrorText()
    {
        Exception e = Assert.Throws<Exception>(() => AS400IDFactory.GetInstance().GetID("", 1));
        Assert.Equal("Schluessel leer oder Anzahl kleiner 1", e.Message);
    }
}

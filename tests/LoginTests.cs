using De.Zenmenia.Socket;
using De.Zenmenia.Socket.Tools;
using System.Net;
using System.Net.Sockets;

public class LoginTests : StandInTest
{
    [Fact]
    public void LoginGivesSessionCompaniesAndWindowsLogin()
    {
        CredentialSingelton.GetInstance().ResetSessionIDs();
        string id = new LaPoSocketClient().getSessionID();

        LoginInfo info = CredentialSingelton.GetInstance().LoginInfo;
        Assert.Equal(info.SessionId, id);
        Assert.True(info.LoginOK);
        Assert.Equal(new[] { "007 Zenmenia Nord", "001 Zenmenia Zentrale" }, info.Firmen.Select(f => f.ToString()));
        Assert.Equal(7, info.StandardFirmenNr());
        Assert.True(info.StandardFirma().StandardFirma);
        Assert.Equal("ROOT", info.WindowsLoginName);
    }

    [Fact]
    public void SessionIsCachedPerAddressAndLogin()
    {
        CredentialSingelton credentials = CredentialSingelton.GetInstance();
        string first = credentials.GetSessionID("127.0.0.2", "meier");

        // The login name matches whatever its case, but a different address gets a session of its
        // own.
        Assert.Equal(first, credentials.GetSessionID("127.0.0.2", "MEIER"));
        Assert.NotEqual(first, credentials.GetSessionID("127.0.0.3", "meier"));
    }

    [Fact]
    public async Task PreLoginChecksThePassword()
    {
        LaPoSocketLoginHandler login = new();
        Assert.StartsWith("OK", login.PreLogin("meier", "sommer24"));
        LoginInfo info = login.Login("meier");
        Assert.True(info.LoginOK);
        Assert.Equal("HMEIER", info.WindowsLoginName);

        Assert.StartsWith("FE", new LaPoSocketLoginHandler().PreLogin("meier", "winter24"));

        // A host that closes before it ends its line gives FE.
        TcpListener peer = new(IPAddress.Loopback, 0);
        peer.Start();
        LaPoHost.Port = ((IPEndPoint)peer.LocalEndpoint).Port;
        try
        {
            Task<string> status = Task.Run(() => new LaPoSocketLoginHandler().PreLogin());
            using TcpClient host = peer.AcceptTcpClient();
            // Two bytes with no line end, then the send side is shut, so the read meets the end of
            // the stream mid-line; the five-second race keeps a hanging read from blocking the
            // test.
            host.GetStream().Write(new byte[] { (byte)'O', (byte)'K' }, 0, 2);
            host.Client.Shutdown(SocketShutdown.Send);
            Assert.Same(status, await Task.WhenAny(status, Task.Delay(5000)));
            Assert.Equal("FE", await status);
        }
        finally
        {
            peer.Stop();
            LaPoHost.Port = Port;
        }
    }

    [Fact]
    public void ByeByeEndsTheSessionOnTheHost()
    {
        CredentialSingelton credentials = CredentialSingelton.GetInstance();
        credentials.ResetSessionIDs();
        string id = new LaPoSocketClient().getSessionID();
        Assert.True(credentials.CheckWarrant(id, "SCANNER"));

        new LaPoSocketClient().sendByeBye();

        Assert.False(WarrantOnceTheHostEndedTheSession(id, "SCANNER"));
        credentials.ResetSessionIDs();
    }
}

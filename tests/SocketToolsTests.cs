using De.Zenmenia.Socket;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class SocketToolsTests : StandInTest
{
    [Fact]
    public void LokaleAdresseBestimmenMatchesTheAddressTheHostSees()
    {
        // The stand-in sees 127.0.0.1; it matches only where the host name lists that address.
        bool listed = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Contains(IPAddress.Loopback);
        IPEndPoint adresse = LaPoSocketTools.LokaleAdresseBestimmen(out IPEndPoint server);
        Assert.Equal(listed ? new IPEndPoint(IPAddress.Loopback, 5000) : null, adresse);
        Assert.Equal(listed ? new IPEndPoint(IPAddress.Loopback, Port) : null, server);
    }

    [Fact]
    public void LokaleAdresseBestimmenWithoutAnAnsweringServer()
    {
        TcpListener closed = new(IPAddress.Loopback, 0);
        closed.Start();
        LaPoHost.Port = ((IPEndPoint)closed.LocalEndpoint).Port;
        closed.Stop();
        try
        {
            Assert.Null(LaPoSocketTools.LokaleAdresseBestimmen(out IPEndPoint server));
            Assert.Null(server);
        }
        finally
        {
            LaPoHost.Port = Port;
        }
    }

    [Fact]
    public void HlaHandlerReadsAnswersEndedByBars()
    {
        TcpListener peer = new(IPAddress.Loopback, 0);
        peer.Start();
        TcpClient client = new("127.0.0.1", ((IPEndPoint)peer.LocalEndpoint).Port);
        using TcpClient other = peer.AcceptTcpClient();
        peer.Stop();
        byte[] answers = Encoding.GetEncoding(1252).GetBytes("OK|Grüße|FE Fehler|");
        other.GetStream().Write(answers, 0, answers.Length);

        using LaPoSocketHLAHandler hla = new(client);
        Assert.Equal(new[] { "OK", "Grüße", "FE Fehler" }, new[] { hla.ReadLine(), hla.ReadLine(), hla.ReadLine() });
    }

    [Fact]
    public void ProtocolLogsWhatIsSentAndRead()
    {
        using LaPoSocketHandler h = new LaPoSocketSpecializedHandler("127.0.0.1", Port);
        h.ActivateProtocol = true;
        h.ReadLine();
        h.WriteLine("MYIP");
        h.ReadLine();
        h.ActivateProtocol = false;

        Assert.Equal(new[] { "<-OK LaPo host stand-in", "->MYIP", "<-OK" }, File.ReadAllLines("log.txt"));
        File.Delete("log.txt");
    }
}

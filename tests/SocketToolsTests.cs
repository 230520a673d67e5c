/*
 * Tests the low-level socket helpers. It checks finding the local address by asking the host who
 * is calling, with and without an answering server, and reading lines ended by bars or by CR LF
 * from a peer that Verbinden sets up. It also checks how a dropped peer shows and the protocol of
 * sent and read lines written to log.txt.
 */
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
        // Opening and stopping a listener leaves a loopback port that nobody listens on, so each
        // attempt to connect is refused.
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

    /// <summary>
    /// Connects a client to a peer on loopback that sends the given text.
    /// </summary>
    static TcpClient Verbinden(string text, out TcpClient other)
    {
        TcpListener peer = new(IPAddress.Loopback, 0);
        peer.Start();
        TcpClient client = new("127.0.0.1", ((IPEndPoint)peer.LocalEndpoint).Port);
        other = peer.AcceptTcpClient();
        peer.Stop();
        byte[] answers = Encoding.GetEncoding(1252).GetBytes(text);
        other.GetStream().Write(answers, 0, answers.Length);
        return client;
    }

    [Fact]
    public async Task HlaHandlerReadsAnswersEndedByBars()
    {
        using LaPoSocketHLAHandler hla = new(Verbinden("OK|Grüße|FE Fehler|Rest", out TcpClient other));
        // A bar ends each answer; "Rest" has no bar yet, so it is not returned.
        Assert.Equal(new[] { "OK", "Grüße", "FE Fehler" }, new[] { hla.ReadLine(), hla.ReadLine(), hla.ReadLine() });

        // The peer closes before the next bar.
        other.Close();
        Task<string> nachEnde = Task.Run(hla.ReadLine);
        Assert.Same(nachEnde, await Task.WhenAny(nachEnde, Task.Delay(5000)));
        Assert.Equal("FE", await nachEnde);
    }

    [Fact]
    public void HandlerReadsEmptyLinesAndReportsAFailedWrite()
    {
        using LaPoSocketHandler h = new(Verbinden("\r\nOK\r\n", out TcpClient other));
        Assert.Equal(new[] { "", "OK" }, new[] { h.ReadLine(), h.ReadLine() });

        // The peer drops the connection; the read sees that, and the next write fails.
        other.Client.LingerState = new LingerOption(true, 0);
        other.Close();
        h.ReadLine();
        Assert.Throws<IOException>(() => h.WriteLine("99"));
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

        // Received lines are logged with <- and sent lines with ->, in order.
        Assert.Equal(new[] { "<-OK LaPo host stand-in", "->MYIP", "<-OK" }, File.ReadAllLines("log.txt"));
        File.Delete("log.txt");
    }
}

using De.Zenmenia.Socket;

public class ConnectorTests : StandInTest
{
    /// <summary>
    /// Fills record A1 with one value of each field type; callers vary only the text, so each test
    /// can tell its own record in the echo.
    /// </summary>
    static void Auftrag(LaPoConnector c, string text)
    {
        c.Clear("A1");
        c.SetString("POTEXT", text);
        c.SetDecimal("POBETR", -12.35m);
        c.SetDate("PODATU", new DateTime(2026, 12, 13));
        c.SetTime("POZEIT", new DateTime(2026, 12, 13, 8, 15, 0));
    }

    [Fact]
    public void ReadsTheLayoutsTheHostAnnounces()
    {
        using LaPoConnector c = new("T500", "S-TEST");
        c.Satzart = "A1";
        Assert.Equal(new[] { "POTEXT", "POBETR", "PODATU", "POZEIT" }, c.Felder.Keys);
        Assert.Equal(new[] { 'D', 'S', 'L', 'T' }, c.Felder.Keys.Select(c.GetFeldType));
        // Starts are offsets in the record line: the record type takes 0 and 1, POTEXT's 20
        // characters end at 22, POBETR's 7+2 digits end at 31, and the 10-character date ends at
        // 41.
        Assert.Equal(new[] { 2, 22, 31, 41 }, c.Felder.Values.Select(f => f.Start));
        Assert.Equal(2, c.Felder["POBETR"].NachKomma);
    }

    [Fact]
    public void TypedValuesGoThroughTheHostAndBack()
    {
        using LaPoConnector c = new("T500", "S-TEST", "2.1");
        Auftrag(c, "Schrauben M8");
        c.WriteSatz();

        Assert.Equal("A1", c.ReadLine());
        Assert.Equal("Schrauben M8", c.GetString("POTEXT"));
        Assert.Equal(-12.35m, c.GetDecimal("POBETR"));
        Assert.Equal(-12.35, c.GetDouble("POBETR"));
        Assert.Equal(new DateTime(2026, 12, 13), c.GetDate("PODATU"));
        // POZEIT is read as the text held in the line, in the HH:mm:ss form that SetTime wrote.
        Assert.Equal("08:15:00", c.GetString("POZEIT"));
    }

    [Fact]
    public void BaueSatzLaysOutTheFields()
    {
        using LaPoConnector c = new("T500", "S-TEST");
        c.Clear("A1");
        c.SetString("POTEXT", "Muttern");
        c.SetDecimal("POBETR", 1.5m);
        // Trace: A1, then Muttern padded to 20 characters, then 1.5 as the nine digits 000000150
        // with no separator; the date and time that were never set come out as 01.01.0001 and
        // 00:00:00, not as blanks.
        Assert.Equal("A1Muttern             00000015001.01.000100:00:00", c.BaueSatz());
    }

    [Fact]
    public void SettersRejectWhatDoesNotFit()
    {
        using LaPoConnector c = new("T500", "S-TEST");
        c.Clear("A1");
        Assert.False(c.SetString("POTEXT", new string('x', 21)));
        Assert.Equal("Das Feld ist zu lang (max. 20 Zeichen).", c.FehlerText);
        Assert.False(c.SetString("POBETR", "zwölf"));
        Assert.Equal("Das Feld ist nicht numerisch.", c.FehlerText);
        Assert.False(c.SetDecimal("POBETR", 12345678m));
        Assert.Equal("Das Feld ist zu lang (max. 7 Vor- und 2 Nachkommastellen).", c.FehlerText);
        // A numeric string with a decimal point is accepted, where "zwölf" was refused;
        // StandInTest sets the invariant culture.
        Assert.True(c.SetString("POBETR", "12.5"));
    }

    [Fact]
    public void FehlerTextForAnFEAnswerAndAnUnknownRecordType()
    {
        using LaPoConnector c = new("T500", "S-TEST");
        c.Clear("ZZ");
        c.WriteSatz();
        Assert.Equal("FE", c.ReadLine());
        Assert.Equal("Satzart ZZ ist nicht vereinbart", c.FehlerText);

        c.Line = "QQ1234";
        // Setting Line checks the record type against the known layouts: QQ is not among them, and
        // a one-character line has no type at all.
        Assert.Equal("Die Satzart QQ ist nicht definiert.", c.FehlerText);
        c.Line = "Q";
        Assert.Equal("Übergebene Daten enthalten keine Satzart", c.FehlerText);
    }

    [Fact]
    public void RequestsTheLayoutsOnARunningProgram()
    {
        // Here the program is started by hand before the connector exists, so requestSatzarten
        // makes the connector ask for the layouts on the running program.
        LaPoSocketSpecializedHandler h = new("127.0.0.1", Port);
        h.ReadLine();
        h.WriteLine("T500");
        Assert.Equal("OK", h.ReadLine());

        using LaPoConnector c = new(h.TcpClient, requestSatzarten: true);
        Auftrag(c, "Scheiben");
        c.WriteSatz();
        Assert.Equal("A1", c.ReadLine());
        Assert.Equal("Scheiben", c.GetString("POTEXT"));
    }

    [Fact]
    public void AWriteAfterPauseResumesOnANewConnection()
    {
        using LaPoConnector c = new("T500", "S-TEST");
        LaPoSocketSpecializedHandler before = c.Handler;
        c.Pause();
        Assert.Null(c.Handler);
        Assert.False(before.IsConnected);

        Auftrag(c, "Dübel");
        c.WriteSatz();
        // The write opens a new handler before it sends, so the record reaches the resumed program
        // and comes back.
        Assert.NotSame(before, c.Handler);
        Assert.Equal("A1", c.ReadLine());
        Assert.Equal("Dübel", c.GetString("POTEXT"));
    }

    [Fact]
    public void AConnectorWhoseConstructorFailedIsFinalisedQuietly()
    {
        // The test host ignores exceptions on the finaliser thread, a program ends on them, so the
        // finaliser is called here on a connector whose constructor did not get to set anything.
        object halb = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(LaPoConnector));
        // Finalize is protected, so reflection reaches it; the test passes only if the call throws
        // nothing on the uninitialised fields.
        typeof(LaPoConnector).GetMethod("Finalize", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(halb, null);
    }

    [Fact]
    public void CloseAfterPauseResumesAndEnds()
    {
        LaPoConnector c = new("T500", "S-TEST");
        c.Pause();
        // Close on a paused connector resumes the program on a new connection and then ends it, so
        // the handler is left OK but no longer connected.
        c.Close();
        Assert.True(c.Handler.HandlerIstOk);
        Assert.False(c.Handler.IsConnected);
    }
}

/*
 * Tests LaPoSocketSpecializedHandler with a field list built here. It covers the handshake with an
 * unknown and a known program, writing records whose fields are cut or padded to their lengths,
 * and the zoned form of signed amounts. It also reads an echoed line back into a
 * LaPoPreviewContainer and round-trips a field description line.
 */
using De.Zenmenia.Socket;

public class SpecializedHandlerTests : StandInTest
{
    /// <summary>
    /// Each B1 field starts where the previous one ends: 2+10=12, 12+7=19, 19+10=29; the amount's
    /// length of 7 includes its 2 decimals.
    /// </summary>
    static List<LaPoSocketField> Felder()
    {
        return
        [
            new("B1", "BETEXT", "D", 2, 10, 0, "Text"),
            new("B1", "BEBETR", "S", 12, 7, 2, "Betrag"),
            new("B1", "BEDATU", "L", 19, 10, 0, "Datum"),
            new("B1", "BEZEIT", "T", 29, 8, 0, "Zeit"),
        ];
    }

    static LaPoPreviewContainer Satz(string text, string betrag)
    {
        LaPoPreviewContainer satz = new();
        satz.AddNextField(text);
        satz.AddNextField(betrag);
        satz.AddNextField("13.12.2026");
        satz.AddNextField("08:15:00");
        return satz;
    }

    [Fact]
    public void HandshakeReportsAnUnknownProgram()
    {
        LaPoSocketSpecializedHandler unknown = new("T999", Felder());
        Assert.False(unknown.HandlerIstOk);
        Assert.Equal("Programm T999 ist nicht bekannt", unknown.FehlerText);

        LaPoSocketSpecializedHandler known = new("T510", Felder(), true, "S-TEST", "2.1");
        Assert.True(known.HandlerIstOk);
        Assert.Equal("", known.FehlerText);
        known.closeConnection();
    }

    [Fact]
    public void WriteLineCutsAndPadsEveryField()
    {
        LaPoSocketSpecializedHandler h = new("T510", Felder(), true, "S-TEST");
        h.WriteLine(Satz("Schrauben-Sortiment", "5"));
        // The text is cut to 10 characters, and the amount is written as given, left-aligned and
        // blank-padded, with no zoning.
        Assert.Equal("B1Schrauben-5      13.12.202608:15:00", h.ReadLine());
        Assert.Throws<Exception>(() => h.WriteLine(new LaPoPreviewContainer()));
        h.closeConnection();
    }

    [Fact]
    public void WriteLineAZonesNumbersAndReadsThemBack()
    {
        LaPoSocketSpecializedHandler h = new("T510", Felder(), true, "S-TEST");
        h.WriteLineA(Satz("Muttern", "-12.30"), Felder());
        string echo = h.ReadLine();
        // WriteLineA zones the amount: -12.30 becomes the seven digits 0001230, and the last digit
        // 0 is replaced by ü to carry the sign.
        Assert.Equal("B1Muttern   000123ü13.12.202608:15:00", echo);
        Assert.Equal(echo, h.LastLineSent);

        LaPoPreviewContainer gelesen = h.ToPreviewContainer(echo);
        Assert.Equal(new[] { "Muttern   ", "-12.30", "13.12.2026", "08:15:00" }, gelesen.felder);
        gelesen = h.ToPreviewContainer("B1Muttern          01.01.0001");
        // A blank amount reads back as 0, and the date 01.01.0001 reads back as empty; the line
        // ends before the time, which is empty as well.
        Assert.Equal(new[] { "Muttern   ", "0", "", "" }, gelesen.felder);

        Exception e = Assert.Throws<Exception>(() => h.WriteLineA(Satz("Muttern", "123456.78"), Felder()));
        // 123456.78 needs six integer digits, but BEBETR has room for five (7 minus 2 decimals).
        Assert.Equal("Feldüberlauf BEBETR Wert 123456.78", e.Message);
        h.closeConnection();
    }

    [Fact]
    public void FieldDescriptionLineReadsBackAsWritten()
    {
        string line = new LaPoSocketField("B1", "BEBETRAG10", "S", 12, 7, 2, "Betrag").constructLine();
        // The name is padded to 10, then come the type, start and length as five digits each
        // (00012, 00007), the decimals as one digit, and the description.
        Assert.Equal("B1BEBETRAG10S0001200072Betrag", line);

        LaPoSocketField feld = new(line);
        Assert.Equal(new object[] { "BEBETRAG10", "S", 12, 7, 2, "Betrag" },
            new object[] { feld.Name, feld.Type, feld.Start, feld.Length, feld.InternalDecimalPlaces, feld.Description });
    }
}

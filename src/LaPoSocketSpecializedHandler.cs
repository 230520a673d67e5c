/*
 * Drives one line-based session with a host program over TCP. The main constructor connects, names
 * the program, checks the reply and can then send a session line and one line per field
 * description. Records are built as fixed-width lines from a preview container and a field list:
 * each field's Length fixes its column width, and the first field's Satzart prefixes the line.
 * HandlerIstOk and FehlerText report how the handshake went, and closeConnection ends the session.
 */
using De.Zenmenia.Socket.Tools;
using System.Text;

namespace De.Zenmenia.Socket
{
    public class LaPoSocketSpecializedHandler : LaPoSocketHandler, IDisposable
    {

        /// <summary>
        /// Layout used by the one-argument WriteLine, ToPreviewContainer and ChangeSatzArt; only
        /// the program constructors set it, so those members need a handler built that way.
        /// </summary>
        private List<LaPoSocketField> feldListe;

        /// <summary>
        /// Becomes true only when the handshake reply is at least two characters long and does not
        /// start with FE.
        /// </summary>
        private Boolean handlerIstOk = false;

        private string fehlerText = "";

        /// <summary>
        /// Only WriteLineA updates this, so lines sent through the other write methods are not
        /// recorded here.
        /// </summary>
        private string lastLineSent = "";


        public LaPoSocketSpecializedHandler(System.Net.Sockets.TcpClient client) : base(client)
        {
        }



        public LaPoSocketSpecializedHandler(String programm, List<LaPoSocketField> feldListe,bool felderSenden,String sessionID,String? productVersion = null) : base(LaPoHost.Connect())
        {

            this.feldListe = feldListe;

            // The host's first line is read before anything is sent, and its content is not
            // checked.
            String antwort = this.ReadLine();

            this.WriteLine(programm);

            antwort = this.ReadLine();
            // A reply shorter than two characters counts as no answer: the connection is closed
            // and the constructor throws, so no handler is returned.
            if (antwort.Length > 1)
            {
                // An FE reply carries an error text after the prefix; nothing more is sent,
                // handlerIstOk stays false and the connection stays open.
                if (antwort.Substring(0, 2).Equals("FE"))
                {
                    //Fehlertext
                    this.fehlerText = antwort.Substring(2);
                }
                else
                {
                    // Eventuelle Überschreibung der sessionID
                    if (sessionID != null)
                    {
                        if (productVersion != null)
                        {
                            // The ID is padded to 16 characters before the version. Session "ABC"
                            // with version "2" sends "00ABC", thirteen spaces, then "2". A longer
                            // ID is not cut, so the version moves right.
                            this.WriteLine("00" + sessionID.PadRight(16) + productVersion);
                        }
                        else
                        {
                            this.WriteLine("00" + sessionID);
                        }

                    }

                    // sollen die FELDER Übergeben werden in Zeilenweiser Übergabe
                    if (felderSenden)
                    {
                        foreach (LaPoSocketField field in feldListe)
                        {
                            this.WriteLine(field.constructLine());


                        }
                    }

                    this.handlerIstOk = true;
                }
            }

            else
            {
                this.Close();
                throw new Exception("Keine Antwort von AS400!");
            }


        }


        /// <summary>
        /// A null session means no session line is sent, and felderSenden false means no field
        /// lines follow.
        /// </summary>
        public LaPoSocketSpecializedHandler(String programm, List<LaPoSocketField> feldListe) : this(programm, feldListe, false, null, null)
        { }


        public LaPoSocketSpecializedHandler(String server,int port) : base(new System.Net.Sockets.TcpClient(server, port))
        {
        }


        /// <summary>
        /// Sets the record type on every field, but only the first field's Satzart is written into
        /// outgoing records.
        /// </summary>
        public void ChangeSatzArt(String satzArt)
        {
            foreach (LaPoSocketField field in this.feldListe)
            {
                field.Satzart = satzArt;
            }

        }


        public LaPoPreviewContainer ToPreviewContainer(String line)
        {
            return base.ToPreviewContainer(line, this.feldListe);
        }

        public void WriteLine(LaPoPreviewContainer container)
        {
            this.WriteLine(container, this.feldListe);
        }



        /// <summary>
        /// Each value is cut or space-padded to its field's Length, and the first field's Satzart
        /// goes in front. With record type "A", widths 3 and 2 and values "ABCD" and "X", the line
        /// is "AABCX ". The list needs at least one field, since the record type is read from its
        /// first entry.
        /// </summary>
        public void WriteLine(LaPoPreviewContainer container, List<LaPoSocketField> feldListe)
        {
            if (container.GetCount() != feldListe.Count)
            {
                throw new Exception("Falsche Anzahl an Feldern im LaPoSocketSpecializedHandler!");
            }

            StringBuilder builder = new StringBuilder();

            builder.Append(feldListe[0].Satzart);

            for (int i = 0; i < feldListe.Count; i++)
            {
                LaPoSocketField field = feldListe[i];
                String feld = container.GetField(i);
                if (feld.Length > field.Length)
                {
                    feld = feld.Substring(0, field.Length);
                }
                

                builder.Append(feld.PadRight(field.Length));

            }


            this.WriteLine(builder.ToString());

        }


        /// <summary>
        /// Same layout as WriteLine, except that a null value counts as empty and S or P fields are
        /// written as right-aligned, zero-padded scaled integers.
        /// </summary>
        public void WriteLineA(LaPoPreviewContainer container, List<LaPoSocketField> feldListe)
        {
            if (container.GetCount() != feldListe.Count)
            {
                throw new Exception("Falsche Anzahl an Feldern im LaPoSocketSpecializedHandler!");
            }

            StringBuilder builder = new StringBuilder();

            builder.Append(feldListe[0].Satzart);

            for (int i = 0; i < feldListe.Count; i++)
            {
                LaPoSocketField field = feldListe[i];
                String? feld = container.GetField(i);
                if(feld == null)
                {
                    feld = "";
                }
                        
                //Felder werden rechtsbündig eingetragen
                if(field.Type == "S" || field.Type=="P")
                {
                    // Scales to an integer by the internal decimal places, rounding half away from
                    // zero; "12.345" with 2 places gives 1235. An empty value counts as 0, other
                    // non-numeric text throws in Convert.ToDecimal.
                    double aktFeld = (double) Math.Round(Convert.ToDecimal(feld.Trim() == "" ? "0" : feld) * (decimal)Math.Pow(10, field.InternalDecimalPlaces), 0, MidpointRounding.AwayFromZero);
                    string aktFeldAlsString;
                    //das negetive backchecken
                    if (aktFeld < 0)
                    {
                        // Negative values lose their minus sign and get a letter in place of the
                        // last digit. With two decimal places, -1.23 becomes -123, then "12L",
                        // then "0012L" in a five-wide field.
                        aktFeldAlsString = reverseNegativeCheck(aktFeld);
                    }
                    else
                    {
                        aktFeldAlsString = aktFeld.ToString();
                    }
                    
                    // Overflow is checked after the sign is encoded, so the letter takes no extra
                    // column.
                    if (aktFeldAlsString.Length > field.Length)
                    {

                        throw new Exception($"Feldüberlauf {field.Name} Wert {feld}");

                    }

                    builder.Append(aktFeldAlsString.PadLeft(field.Length,'0'));
                }
                else
                {

                    if (feld.Length > field.Length)
                    {
                        feld = feld.Substring(0, field.Length);
                    }

                    builder.Append(feld.PadRight(field.Length));
                }

            }

            lastLineSent = builder.ToString();
            this.WriteLine(lastLineSent);

        }


        /// <summary>
        /// Replaces the last digit of the absolute value with the character from the table below,
        /// so -40 gives "4ü" and -7 gives "P"; the result never carries a minus sign.
        /// </summary>
        public string  reverseNegativeCheck(double zahl)
        {
            String zahlString =  Math.Abs(zahl).ToString();
            string? addCharString = null;
            switch (zahlString.Substring(zahlString.Length-1))
            {
                //spezielle Zeichenersetzung an der Letzen Stelle IF ZAHL=-X ReturnValue Y
                case "0":addCharString = "ü"; break;
                case "1":addCharString = "J"; break;
                case "2":addCharString = "K"; break;
                case "3":addCharString = "L"; break;
                case "4":addCharString = "M"; break;
                case "5":addCharString = "N"; break;
                case "6":addCharString = "O"; break;
                case "7":addCharString = "P"; break;
                case "8":addCharString = "Q"; break;
                case "9":addCharString = "R"; break;

            }
            //ersetzen des null-Wertes/des Vorzeichentokens mit einem Zeichen
            zahlString = zahlString.Substring(0, zahlString.Length - 1) + addCharString;

            //Rückgabe des komplett geparsten negativen Strings
            return zahlString;
        }

        /// <summary>
        /// Builds the same record as WriteLine but prints it to the console instead of sending it.
        /// </summary>
        public void WriteLineDebug(LaPoPreviewContainer container, List<LaPoSocketField> feldListe)
        {
            if (container.GetCount() != feldListe.Count)
            {
                throw new Exception("Falsche Anzahl an Feldern im LaPoSocketSpecializedHandler!");
            }

            StringBuilder builder = new StringBuilder();

            builder.Append(feldListe[0].Satzart);

            for (int i = 0; i < feldListe.Count; i++)
            {
                LaPoSocketField field = feldListe[i];
                String feld = container.GetField(i);
                if (feld.Length > field.Length)
                {
                    feld = feld.Substring(0, field.Length);
                }

                builder.Append(feld.PadRight(field.Length));
            }
            Console.WriteLine(builder.ToString());
        }

        public bool HandlerIstOk
        {
            get { return this.handlerIstOk; }
        }



        public bool IsConnected
        {
            get { return this.TcpClient.Connected; }
        }

        /// <summary>
        /// Sends "99" to end the session only while still connected; the finally block closes the
        /// connection even if that write throws.
        /// </summary>
        public void closeConnection()
        {
            try
            {
                if (this.TcpClient.Connected)
                {
                    this.WriteLine("99");
                }
            }
            finally
            {
                this.Close();
            }
        }

        public string FehlerText
        {
            get { return this.fehlerText; }
        }

        public string LastLineSent { get => lastLineSent; set => lastLineSent = value; }
    }
}

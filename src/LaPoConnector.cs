/*
 * Wraps a LaPoSocketSpecializedHandler as a record-based connection. Each record type, given by
 * the first two characters of a line, gets a LaPoSatzart holding its field layout, either sent by
 * the host on connect or requested with "00*CURRENT". ReadLine splits each incoming line into the
 * fields of its type and makes that type current; the typed getters and setters then act on it,
 * and WriteSatz builds a line from it. Pause hands the session to the host under a resume ID and
 * drops the handler; WriteLine, WriteSatz and Close reconnect through Resume first.
 */
using System.Text;

namespace De.Zenmenia.Socket
{
    public sealed class LaPoConnector : IDisposable
    {
        /// <summary>
        /// Current record type, always set together with aktHandler, which is null when no layout
        /// exists for the type.
        /// </summary>
        string aktSatzart;
        LaPoSatzart aktHandler;
        string line;
        /// <summary>
        /// Non-null only between Pause and the next Resume; while it is set, handler is null and
        /// must be rebuilt before any write.
        /// </summary>
        string resumeID;
        Encoding encoding;
        LaPoSocketSpecializedHandler handler;
        /// <summary>
        /// Layouts keyed by two-character record type, filled during construction.
        /// </summary>
        Dictionary<string, LaPoSatzart> saHandler;
        public Dictionary<string, LaPoSatzartFeld> Felder { get { return aktHandler.Felder; } }
        public LaPoSocketSpecializedHandler Handler { get => handler; }

        /// <summary>
        /// Konstruktor bare Version
        /// </summary>
        /// <param name="client"></param>
        public LaPoConnector(System.Net.Sockets.TcpClient client, bool requestSatzarten = false)
        {
            // handler must exist before the LaPoSatzart objects are built, because their
            // constructor copies parent.Handler.
            handler = new LaPoSocketSpecializedHandler(client);
            saHandler = [];
            if (requestSatzarten)
            {
                handler.WriteLine("00*CURRENT");
                for (; ; )
                {
                    line = handler.ReadLine();
                    if (line.Substring(0, 2) == "01")
                    {
                        aktSatzart = line.Substring(2, 2);
                        saHandler.Add(aktSatzart, new LaPoSatzart(aktSatzart, this));
                    }
                    else if (line.Substring(0, 2) == "02")
                    {
                        saHandler[aktSatzart].AddFeld(line.PadRight(24));
                    }
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Same as the bare constructor, but the encoding is set before "00*CURRENT" is written, so
        /// the layout dialogue already uses it.
        /// </summary>
        public LaPoConnector(System.Net.Sockets.TcpClient client, Encoding encoding, bool requestSatzarten = false)
        {
            handler = new LaPoSocketSpecializedHandler(client);
            handler.SetEncoding(encoding);

            saHandler = [];
            if (requestSatzarten)
            {
                handler.WriteLine("00*CURRENT");
                for (; ; )
                {
                    line = handler.ReadLine();
                    if (line.Substring(0, 2) == "01")
                    {
                        aktSatzart = line.Substring(2, 2);
                        saHandler.Add(aktSatzart, new LaPoSatzart(aktSatzart, this));
                    }
                    else if (line.Substring(0, 2) == "02")
                    {
                        saHandler[aktSatzart].AddFeld(line.PadRight(24));
                    }
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Konstruktor batch Version
        /// </summary>
        public LaPoConnector(string programmNummer, string sessionId, string productVersion = null)
        {
            handler = new LaPoSocketSpecializedHandler(programmNummer, null, false, sessionId, productVersion);
            saHandler = [];
            for (; ; )
            {
                line = handler.ReadLine();
                if (line.Substring(0, 2) == "01")
                {
                    aktSatzart = line.Substring(2, 2);
                    saHandler.Add(aktSatzart, new LaPoSatzart(aktSatzart, this.handler));
                }
                else if (line.Substring(0, 2) == "02")
                {
                    saHandler[aktSatzart].AddFeld(line.PadRight(24));
                }
                else
                    break;
            }
        }


        /// <summary>
        /// The finaliser closes the connection too, unless Dispose did. An exception on the
        /// finaliser thread would end the process, so none leaves it; handler is null when a
        /// constructor failed.
        /// </summary>
        ~LaPoConnector()
        {
            try
            {
                Close();
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            // SuppressFinalize keeps the finaliser from closing the connection a second time.
            Close();
            GC.SuppressFinalize(this);
        }

        public void Close()
        {
            // A paused connector is resumed first because handler is null while paused and
            // closeConnection needs a live handler.
            if (resumeID != null)
            {
                Resume();
            }
            handler.closeConnection();
        }

        public void WriteLine(string line)
        {
            if (resumeID != null)
            {
                Resume();
            }
            handler.WriteLine(line);
        }

        /// <summary>
        /// wird nur verwendet im Batch_Programm.
        /// </summary>
        public void WriteSatz()
        {
            if (resumeID != null)
            {
                Resume();
            }

            // With a known layout the fields are assembled into a line; for an unknown type only
            // the type code is sent.
            if (aktHandler != null)
                handler.WriteLine(aktHandler.BaueSatz());
            else
                handler.WriteLine(aktSatzart);
        }

        /// <summary>
        /// wird nur im Batch verwendet
        /// </summary>
        /// <returns></returns>
        public string BaueSatz()
        {
            return aktHandler.BaueSatz();
        }



        /// <summary>
        /// Reads one line and returns its record type. Fields of a known type are split into that
        /// type's LaPoSatzart and keep those values until the next line of that type. For an
        /// unknown type aktHandler becomes null, so the getters then throw.
        /// </summary>
        public string ReadLine()
        {
            line = handler.ReadLine();
            aktSatzart = line.Substring(0, 2);
            if (saHandler.ContainsKey(aktSatzart))
            {
                aktHandler = saHandler[aktSatzart];
                aktHandler.ZerlegeSatz(line);
            }
            else
            {
                aktHandler = null;
            }

            return aktSatzart;
        }

        /// <summary>
        /// wird nur beim Batchsystem verwendet
        /// </summary>
        public string Line
        {
            get
            {
                return line;
            }
            set
            {
                line = value;
                // A line shorter than two characters is replaced with an FE line, so FehlerText
                // reports the missing type instead of Substring throwing. Otherwise the line is
                // split as in ReadLine, without touching the socket.
                if (line.Length < 2)
                {
                    line = "FEÜbergebene Daten enthalten keine Satzart";
                }
                aktSatzart = line.Substring(0, 2);
                if (saHandler.ContainsKey(aktSatzart))
                {
                    aktHandler = saHandler[aktSatzart];
                    aktHandler.ZerlegeSatz(line);
                }
                else
                {
                    aktHandler = null;
                }
            }
        }

        public string Satzart
        {
            get
            {
                return aktSatzart;
            }
            // Switches the current type without splitting or clearing, so its fields keep the
            // values from the last line or setter call for that type.
            set
            {
                aktSatzart = value;
                if (saHandler.ContainsKey(aktSatzart))
                {
                    aktHandler = saHandler[aktSatzart];
                }
                else
                {
                    aktHandler = null;
                }
            }
        }

        public bool ContainsFeld(string feldName)
        {
            if (aktHandler == null)
                return false;
            return aktHandler.Felder.ContainsKey(feldName);
        }

        public string GetString(string feldName)
        {
            // Trailing blanks of the fixed-width field are removed; leading ones stay.
            return aktHandler.GetString(feldName).TrimEnd();
        }

        public double GetDouble(string feldName)
        {
            return aktHandler.GetDouble(feldName);
        }

        public decimal GetDecimal(string feldName) { return aktHandler.GetDecimal(feldName); }

        public bool GetBool(string feldName) { return aktHandler.GetBool(feldName); }

        public DateTime GetDate(string feldName)
        {
            return aktHandler.GetDate(feldName);
        }

        public int GetInt(string feldName) { 
            return aktHandler.GetInt(feldName); }

        /// <summary>
        /// Selects the type and resets each of its fields, as a start for building an outgoing
        /// record with the setters and WriteSatz.
        /// </summary>
        public void Clear(string satzart)
        {
            aktSatzart = satzart;
            if (saHandler.ContainsKey(aktSatzart))
            {
                aktHandler = saHandler[aktSatzart];
                aktHandler.Clear();
            }
            else
            {
                aktHandler = null;
            }
        }

        public bool SetString(string feldName, string inhalt)
        {
            return aktHandler.SetString(feldName, inhalt);
        }

        public bool SetDouble(string feldName, double inhalt)
        {
            return aktHandler.SetDouble(feldName, inhalt);
        }

        public bool SetDecimal(string feldName, decimal inhalt)
        {
            return aktHandler.SetDecimal(feldName, inhalt);
        }

        public bool SetBool(string feldName, bool inhalt)
        {
            return aktHandler.SetBool(feldName, inhalt);
        }

        public bool SetInt(string feldName, int inhalt)
        {
            return aktHandler.SetInt(feldName, inhalt);
        }

        public bool SetDate(string feldName, DateTime inhalt)
        {
            return aktHandler.SetDate(feldName, inhalt);
        }

        public bool SetTime(string feldName, DateTime inhalt)
        {
            return aktHandler.SetTime(feldName, inhalt);
        }

        public char GetFeldType(string feldName)
        {
            return aktHandler.Felder[feldName].Type;
        }

        /// <summary>
        /// Setzt Inhalt einer bestimmte Satzart, bestimmten Feldes (trotz Connector = multithreadsicher)
        /// </summary>
        /// <param name="satzArt">Satzart</param>
        /// <param name="feldName">Feldname</param>
        /// <param name="inhalt">string</param>
        /// <returns>bool</returns>
        public bool SetString(string satzArt, string feldName, string inhalt)
        {
            // Unlike the two-argument setters, these leave the current type unchanged and throw
            // KeyNotFoundException for an unknown type.
            return saHandler[satzArt].SetString(feldName, inhalt);
        }

        /// <summary>
        /// Setzt Inhalt einer bestimmte Satzart, bestimmten Feldes (trotz Connector = multithreadsicher)
        /// </summary>
        /// <param name="satzArt">Satzart</param>
        /// <param name="feldName">Feldname</param>
        /// <param name="inhalt">double</param>
        /// <returns>bool</returns>
        public bool SetDouble(string satzArt, string feldName, double inhalt)
        {
            return saHandler[satzArt].SetDouble(feldName, inhalt);
        }

        /// <summary>
        /// Setzt Inhalt einer bestimmte Satzart, bestimmten Feldes (trotz Connector = multithreadsicher)
        /// </summary>
        /// <param name="satzArt">Satzart</param>
        /// <param name="feldName">Feldname</param>
        /// <param name="inhalt">int</param>
        /// <returns>bool</returns>
        public bool SetInt(string satzArt, string feldName, int inhalt)
        {
            return saHandler[satzArt].SetInt(feldName, inhalt);
        }

        /// <summary>
        /// Setzt Inhalt einer bestimmte Satzart, bestimmten Feldes (trotz Connector = multithreadsicher)
        /// </summary>
        /// <param name="satzArt">Satzart</param>
        /// <param name="feldName">Feldname</param>
        /// <param name="inhalt">DateTime</param>
        /// <returns>bool</returns>
        public bool SetDate(string satzArt, string feldName, DateTime inhalt)
        {
            return saHandler[satzArt].SetDate(feldName, inhalt);
        }

        /// <summary>
        /// Sends "*PAUSE" and stores the whole reply line, including its type prefix, as the resume
        /// ID. The encoding is saved so Resume can restore it. Pausing an already paused connector
        /// resumes it first through WriteLine.
        /// </summary>
        public void Pause()
        {
            WriteLine("*PAUSE");
            ReadLine();
            resumeID = Line;
            encoding = handler.Encoding;
            handler.closeConnection();
            handler = null;
        }

        /// <summary>
        /// Opens a new handler named "*RESUME" plus the stored ID, restores the saved encoding and
        /// clears resumeID. When the connector is not paused, nothing happens.
        /// </summary>
        public void Resume()
        {
            if (resumeID != null)
            {
                handler = new LaPoSocketSpecializedHandler("*RESUME" + resumeID, null, false, null);
                handler.Encoding = encoding;
                resumeID = null;
            }
        }

        /// <summary>
        /// For an FE line the text is everything after the type. An unknown type yields a message
        /// naming it; otherwise the current layout's own FehlerText is returned.
        /// </summary>
        public string FehlerText
        {
            get
            {
                if (aktSatzart == "FE")
                {
                    return line.Substring(2);
                }
                else if (aktHandler == null)
                {
                    return string.Format("Die Satzart {0} ist nicht definiert.", aktSatzart);
                }
                else
                {
                    return aktHandler.FehlerText;
                }
            }
        }
    }
}

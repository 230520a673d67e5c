/*
 * Describes one record type: its two-character code and a dictionary of LaPoSatzartFeld fields
 * built from layout lines, each with a start position and length. ZerlegeSatz cuts an incoming
 * line into raw field values, and BaueSatz joins the raw values back behind the code. The typed
 * getters and setters pass through to the named field. The handler is taken either directly or
 * from the parent connector at construction.
 */
using System.Text;

namespace De.Zenmenia.Socket
{
    public sealed class LaPoSatzart
    {
        public LaPoConnector Parent { get; private set; }
        public string Satzart { get; private set; }
        public Dictionary<string, LaPoSatzartFeld> Felder { get; private set; }
        public LaPoSocketSpecializedHandler Handler { get; private set; }

        public string FehlerText { get; set; }

        public LaPoSatzart(string satzart, LaPoSocketSpecializedHandler handler)
        {
            Satzart = satzart;
            Handler = handler;
            Parent = null;
            Felder = [];
        }

        public LaPoSatzart(string satzart, LaPoConnector parent)
        {
            Satzart = satzart;
            Handler = parent.Handler;
            Parent = parent;
            Felder = [];
        }

        public void AddFeld(string zeile)
        {
            // The name is characters 2–11 of the layout line, trimmed, so the line needs at least
            // 12 characters. A repeated name throws ArgumentException from Dictionary.Add.
            Felder.Add(zeile.Substring(2, 10).Trim(), new LaPoSatzartFeld(this, zeile));
        }

        public void ZerlegeSatz(string line)
        {
            foreach (LaPoSatzartFeld f in Felder.Values)
            {
                // Fields wholly past the end get an empty value, and fields running past it get
                // the remainder. With Start 10 and Length 5, a 12-character line yields 2
                // characters.
                if (f.Start >= line.Length)
                {
                    f.SetRawInhalt("");
                }
                else if (f.Start + f.Length > line.Length)
                {
                    f.SetRawInhalt(line.Substring(f.Start, line.Length - f.Start));
                }
                else
                {
                    f.SetRawInhalt(line.Substring(f.Start, f.Length));
                }
            }
        }

        /// <summary>
        /// nur für batch
        /// </summary>
        /// <returns>string</returns>
        public string BaueSatz()
        {
            StringBuilder sb = new();

            if (Satzart.Length > 2)
            {
                throw new Exception(string.Format("Die Satzart {0} ist zu lang (max. 2 Stellen).", Satzart));
            }

            // A one-character code is padded so it still fills both type positions: "A" becomes "A
            // ".
            sb.Append(Satzart.PadRight(2));

            foreach (LaPoSatzartFeld f in Felder.Values)
            {
                sb.Append(f.GetRawInhalt());
            }

            return sb.ToString().TrimEnd();
        }


        public string GetString(string feldName)
        {
            return Felder[feldName].GetString();
        }

        public double GetDouble(string feldName)
        {
            return Felder[feldName].GetDouble();
        }

        public decimal GetDecimal(string feldName)
        {
            return Felder[feldName].GetDecimal();
        }

        public bool GetBool(string feldName)
        {
            return Felder[feldName].GetBool();
        }

        public DateTime GetDate(string feldName)
        {
            return Felder[feldName].GetDate();
        }

        public int GetInt(string feldName)
        {
            return Felder[feldName].GetInt();
        }

        public bool SetString(string feldName, string inhalt)
        {
            return Felder[feldName].SetString(inhalt);
        }

        public bool SetDouble(string feldName, double inhalt)
        {
            return Felder[feldName].SetDouble(inhalt);
        }


        public bool SetDecimal(string feldName, decimal inhalt)
        {
            return Felder[feldName].SetDecimal(inhalt);
        }

        public bool SetBool(string feldName, bool inhalt)
        {
            return Felder[feldName].SetBool(inhalt);
        }

        public bool SetDate(string feldName, DateTime inhalt)
        {
            return Felder[feldName].SetDate(inhalt);
        }

        public bool SetTime(string feldName, DateTime inhalt)
        {
            return Felder[feldName].SetTime(inhalt);
        }

        public bool SetInt(string feldName, int inhalt)
        {
            return Felder[feldName].SetInt(inhalt);
        }

        /// <summary>
        /// Resets every field through its own Clear; LaPoConnector.Clear calls this before a record
        /// is built.
        /// </summary>
        public void Clear()
        {
            foreach (LaPoSatzartFeld f in Felder.Values)
            {
                f.Clear();
            }
        }
    }
}

using System;


namespace De.Zenmenia.Socket
{
	/// <summary>
	/// Klasse zum Aufnehmen einer satzartabhängigen Feldbeschreibung
	/// </summary>
	public class LaPoSocketField
	{
		private string name;
		private string type; // "S", "D", "P", "N", "T", "B", "V"
		private int start; // satzartbereinigt: Zählung beginnt mit 0
		private int length;
		private int internalDecimalPlaces;
		private string description;
		/// <summary>
		/// Stays "00" when the field is built from a definition line, because extractField never
		/// reads the first two characters.
		/// </summary>
		string satzart = "00";

		/// <summary>
		/// Konstruktor, der ein einzelnes Feld entsprechend von startWerteFeld.csv aus der Definition generiert.
		/// </summary>
		/// <param name="line">Einzelne Zeile aus startWerteFeld.csv</param>
		public LaPoSocketField(string line)
		{
			extractField(line);
		}

		/// <summary>
		/// Konstruktor, der ein einzelnes Feld aus allen nötigen Parametern generiert.
		/// Für die Spielzeit... bassd ...
		/// </summary>
		/// <param name="satzArt">Satzartenschlüssel, in dem das Feld vorkommt.</param>
		/// <param name="name">Feldname.</param>
		/// <param name="typ">Feldtyp: "S", "N", "D", "T", "P", "V", "BXL", "BXR", "BYR1" bis "BYR18".</param>
		/// <param name="start">Anfangsstelle des Feldes innerhalb der Datei startWerteFeld.csv (bei 0 beginnend).</param>
		/// <param name="länge">Anzahl der Zeichen, die dieses Feld besitzt.</param>
		/// <param name="nk">Zahl der Nachkommastellen für Feldtyp "S".</param>
		/// <param name="beschreibung">Kommentar aus der Definition.</param>
		public LaPoSocketField(string satzArt, string name, string typ, int start, int länge, int nk, string beschreibung)
		{
			this.name = name;
			this.type = typ;
			this.start = start;
			this.length = länge;
			this.internalDecimalPlaces = nk;
			this.description = beschreibung;
			this.satzart = satzArt;
		}
		public LaPoSocketField()
		{
		}

		public string Satzart
		{
			get { return this.satzart; }
			set { this.satzart = value; }
		}
		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}
		public string Type
		{
			get { return this.type; }
			set { this.type = value; }
		}
		public int Start
		{
			get { return this.start; }
			set { this.start = value; }
		}
		public int Length
		{
			get { return this.length; }
			set { this.length = value; }
		}
		/// <summary>
		/// Für Spalte NK in "FelderDesNICIXPS.csv"
		/// </summary>
		public int InternalDecimalPlaces
		{
			get { return this.internalDecimalPlaces; }
			set { this.internalDecimalPlaces = value; }
		}
		public string Description
		{
			get { return this.description; }
			set { this.description = value; }
		}

		/// <summary>
		/// Same column layout as LaPoSatzartFeld: 2 skipped, name 10, type 1, start 5, length 4,
		/// decimals 1, description rest. A blank decimal column means 0.
		/// </summary>
		void extractField(string line)
		{
			line = line.PadRight(23);
			this.name = line.Substring(2, 10).Trim();
			this.description = line.Substring(23).Trim();
			start = Convert.ToInt32(line.Substring(13, 5));
			length = Convert.ToInt32(line.Substring(18, 4));
			type = line.Substring(12, 1).Trim();
			string nk = line.Substring(22, 1);
			if (!nk.Equals(" "))
			{
				internalDecimalPlaces = Convert.ToInt32(nk);
			}
			else
			{
				internalDecimalPlaces = 0;
			}
		}
		/// <summary>
		/// Generiert aus den Werten dieses Objektes eine Zeile in einem für startWerteFelder.csv gültigem Format
		/// </summary>
		/// <returns>String in passendem Format</returns>
		public string constructLine()
		{
			// Inverse of extractField. Example: satzart "01", name "BETRAG", type "S", start 12,
			// length 9, NK 2, description "Betrag" gives "01BETRAG    S0001200092Betrag".
			System.Text.StringBuilder zeile = new System.Text.StringBuilder();
			zeile.Append(this.satzart);
			zeile.Append(this.name.PadRight(10));
			// Type must be a single character for the following columns to stay in place.
			zeile.Append(this.type);
			zeile.Append(this.start.ToString("00000"));
			zeile.Append(this.length.ToString("0000"));
			// The decimal column is written only for "S" and "P". Other types get a blank, which
			// reads back as 0.
			if (this.type.Equals("S") || this.type.Equals("P"))
				zeile.Append(this.internalDecimalPlaces.ToString("0"));
			else
				zeile.Append(" ");
			zeile.Append(this.description);
			return zeile.ToString();
		}
	}

}

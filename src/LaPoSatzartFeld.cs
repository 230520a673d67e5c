using System;

namespace De.Zenmenia.Socket
{
	/// <summary>
	/// Stellt ein Feld in einem LaPo-Format Satz dar.
	/// </summary>
	public sealed class LaPoSatzartFeld
	{
		//Netzseitige Eigenschaften
		public LaPoSatzart Parent { get; private set; }
		public string Name { get; private set; }
		public string Description { get; private set; }
		/// <summary>
		/// Beginnt bei 0, hier wird auch der Satzart-Schlüssel addiert
		/// </summary>
		public int Start { get; private set; }
		/// <summary>
		/// Länge des Feldes
		/// </summary>
		public int Length { get; private set; }
		public char Type { get; private set; }
		/// <summary>
		/// Anzahl der Nachkommastellen bei Währungsfeldern
		/// </summary>
		public int NachKomma { get; private set; }

		//Anwenderseitige Eigenschaften
		public string Inhalt { get; private set; }

		/// <summary>
		/// Parses one fixed-column definition line. The first two characters are skipped. Columns
		/// 2–11 hold the name, 12 the type, 13–17 the start, 18–21 the length, 22 the decimal
		/// places, and everything from 23 on is the description.
		/// </summary>
		public LaPoSatzartFeld(LaPoSatzart parent, string line)
		{
			Parent = parent;
			// Padding to 23 characters keeps aus[22] and Substring(23) valid for lines that end
			// after the length column. A missing decimal column then reads as blank, which means
			// 0. Non-numeric start or length columns make Convert throw.
			var aus = line.PadRight(23);
			Name = aus.Substring(2, 10).Trim();
			Type = aus[12];
			Start = Convert.ToInt32(aus.Substring(13, 5));
			Length = Convert.ToInt32(aus.Substring(18, 4));
			// Only one character is read, so NachKomma is always 0–9.
			NachKomma = (aus[22] == ' '
				? 0
				: Convert.ToInt32(aus[22].ToString()));
			Description = aus.Substring(23).Trim();
		}

		/// <summary>
		/// Setzt den internen Inhalt dieses Feldes auf einen leeren Anfangswert,
		/// passend zum Feld-Type.
		/// </summary>
		public void Clear()
		{
			// Numeric types become "0", "L" becomes "01.01.0001", "T" becomes "00:00:00", and
			// every other type becomes "".
			switch (Type)
			{
				case 'N':
				case 'S':
					SetDouble(0);
					break;
				case 'L':
					SetDate(DateTime.MinValue);
					break;
				case 'T':
					SetTime(DateTime.MinValue);
					break;
				default:
					Inhalt = "";
					break;
			}
		}

		/// <summary>
		/// Für LaPo-Feld-Typen "V" und "D" die normale, uncodierte Zeichenkette.
		/// Für Feld-Typen "N" und "S" die Ziffernkolonne des Zahlenwertes inklusive Kommastellen.
		/// Für Feld-Typ "L" ein Datumswert in der Form dd.MM.yyyy
		/// Für Feld-Typ "T" ein Uhrzeitwert in der Form hh:mm:ss
		/// </summary>
		/// <param name="value">Neuer Wert</param>
		public bool SetString(string value)
		{
			bool result = true;
			string s;
			switch (Type)
			{
				case 'N':
				case 'S':
					double number = 0;
					s = value.Trim();
					// Empty input is accepted and stores 0 or MinValue. Unparsable input clears
					// the field, puts the message into Parent.FehlerText and returns false.
					if (s != "" && !Double.TryParse(s, out number))
					{
						Clear();
						result = false;
						Parent.FehlerText = "Das Feld ist nicht numerisch.";
					}
					else result = SetDouble(number);
					break;
				case 'L':
					DateTime date = DateTime.MinValue;
					s = value.Trim();
					if (s != "" && !DateTime.TryParse(s, out date))
					{
						Clear();
						result = false;
						Parent.FehlerText = "Das Feld ist kein gültiges Datum.";
					}
					else result = SetDate(date);
					break;
				case 'T':
					DateTime time = DateTime.MinValue;
					s = value.Trim();
					if (s != "" && !DateTime.TryParse(s, out time))
					{
						Clear();
						result = false;
						Parent.FehlerText = "Das Feld ist keine gültige Uhrzeit.";
					}
					else result = SetTime(time);
					break;
				default:
					s = value.TrimEnd();
					// Overlong text is still stored in full. Only GetRawInhalt later refuses it by
					// throwing.
					if (s.Length > Length)
					{
						result = false;
						Inhalt = s;
						Parent.FehlerText = String.Format("Das Feld ist zu lang (max. {0} Zeichen).",
													Length);
					} else Inhalt = s;
					break;
			}
			return result;
		}
		public bool SetDouble(double value)
		{
			bool result = true;

			string s;
			// Math.Round(decimal,int,MidpointRounding) ist in .Net 1.1 nicht vorhanden,
			// dient aber der Umgehung des "Banker's Rounding"
			// (kaufmännisches Runden immer ab der 5, nicht nach gerade/ungerade)
			double scaled = (double)Math.Round(Convert.ToDecimal(value) * (decimal)Math.Pow(10, NachKomma), // value * 10 ^ NachKomma,
								0, MidpointRounding.AwayFromZero);
			// Negative numbers are not written with ToString. The handler's reverseNegativeCheck
			// produces their text.
			if (scaled < 0)
				s = Parent.Handler.reverseNegativeCheck(scaled);
			else
				s = scaled.ToString();

			Inhalt = s;
			// Length counts every digit of the scaled value, decimals included. That leaves Length
			// - NachKomma digits before the comma.
			if (s.Length > Length)
			{
				result = false;
				Inhalt = s;
				if (NachKomma == 0)
					Parent.FehlerText = String.Format("Das Feld ist zu lang (max. {0} Ziffern).",
													   Length);
				else
					Parent.FehlerText = String.Format("Das Feld ist zu lang (max. {0} Vor- und {1} Nachkommastellen).",
													   Length - NachKomma, NachKomma);
			}
			else Inhalt = s;
			return result;
		}
		public bool SetDecimal(decimal value)
		{
			bool result = true;

			string s;
			// Math.Round(decimal,int,MidpointRounding) ist in .Net 1.1 nicht vorhanden,
			// dient aber der Umgehung des "Banker's Rounding"
			// (kaufmännisches Runden immer ab der 5, nicht nach gerade/ungerade)
			double scaled = (double)Math.Round(value * (decimal)Math.Pow(10, NachKomma), // value * 10 ^ NachKomma,
								0, MidpointRounding.AwayFromZero);
			if (scaled < 0)
				s = Parent.Handler.reverseNegativeCheck(scaled);
			else
				s = scaled.ToString();

			Inhalt = s;
			if (s.Length > Length)
			{
				result = false;
				Inhalt = s;
				if (NachKomma == 0)
					Parent.FehlerText = String.Format("Das Feld ist zu lang (max. {0} Ziffern).",
													   Length);
				else
					Parent.FehlerText = String.Format("Das Feld ist zu lang (max. {0} Vor- und {1} Nachkommastellen).",
													   Length - NachKomma, NachKomma);
			}
			else Inhalt = s;
			return result;
		}
		/// <summary>
		/// Weist einen numerischen Wert ohne Nachkommastellen zu.
		/// Für den "numerischen" Gebrauch muss das abfangen innerhalb des Programms erfolgen.
		/// </summary>
		/// <param name="value"></param>
		public bool SetInt(int value)
		{
			bool result = true;

			string s;
			if (value < 0)
				s = Parent.Handler.reverseNegativeCheck(value);
			else
				s = value.ToString();

			Inhalt = s;
			if (s.Length > Length)
			{
				result = false;
				Inhalt = s;
				Parent.FehlerText = String.Format("Das Feld ist zu lang (max. {0} Ziffern).",
													Length);
			}
			else Inhalt = s;
			return result;
		}
		public bool SetBool(bool value)
		{
			bool result = true;

			if (value) Inhalt = "1";
			else Inhalt = "0";

			return result;
		}
		public bool SetDate(DateTime value)
		{
			bool result = true;

			if (value == DateTime.MinValue)
			{
				Inhalt = "01.01.0001";
			} else Inhalt = String.Format("{0:dd.MM.yyyy}", value);

			return result;
		}
		public bool SetTime(DateTime value)
		{
			bool result = true;

			if (value == DateTime.MinValue)
			{
				Inhalt = "00:00:00";
			} else Inhalt = String.Format("{0:HH:mm:ss}", value);

			return result;
		}
		/// <summary>
		/// Gibt den unformatierten Stringwert für LaPo-Feld-Typen "V" und "D" wieder
		/// Für die LaPo-Feld-Typen "L" und "T" wird der "darstellungsfähige" String zurückgegeben,
		/// also z. B. 01.01.2005 und 12:34:56.
		/// Für Feld-Typen "N" und "S" die formatierte Ziffernkolonne des Zahlenwertes inklusive Kommastellen
		/// </summary>
		/// <returns></returns>
		public string GetString()
		{
			switch (Type)
			{
				case 'N':
				case 'S':
					// Returns the unscaled value in the current culture, so Inhalt "1235" with
					// NachKomma 2 gives "12.35" or "12,35".
					return GetDouble().ToString();
				default:
					return Inhalt;
			}
		}
		/// <summary>
		/// Interpretiert den Inhalt dieses Feldes als dezimale Zahl
		/// </summary>
		/// <returns></returns>
		public double GetDouble()
		{
			decimal value;
			if (Inhalt == "") value = 0;
			else value = Convert.ToDecimal(Inhalt) / (decimal)Math.Pow(10, NachKomma);
			return (double)value;
		}
		/// <summary>
		/// Interpretiert den Inhalt dieses Feldes als dezimale Zahl
		/// </summary>
		/// <returns></returns>
		public decimal GetDecimal()
		{
			decimal value;
			if (Inhalt == "") value = 0;
			else value = Convert.ToDecimal(Inhalt) / (decimal)Math.Pow(10, NachKomma);
			return value;
		}
		public DateTime GetDate()
		{
			DateTime value;
			if (Inhalt == "") value = DateTime.MinValue;
			else
			{
				try
				{
					// Values of up to 10 characters are split on '.' as day.month.year,
					// independent of culture. Any failure falls back to Convert.ToDateTime, which
					// may throw in turn.
					if (Inhalt.Length < 11)
					{
						// nicht die datum-ohne-jahr-Fehler abfangen
						string[] s = Inhalt.Split('.');
						value = new DateTime(Convert.ToInt32(s[2]),
										   Convert.ToInt32(s[1]),
										   Convert.ToInt32(s[0]));
					}
					else value = Convert.ToDateTime(Inhalt);
				}
				catch (Exception)
				{
					value = Convert.ToDateTime(Inhalt);
				}
			}
			return value;
		}
		public int GetInt()
		{
			int value;
			if (Inhalt == "") value = 0;
			else value = Convert.ToInt32(Inhalt);
			return value;
		}
		public bool GetBool()
		{
			bool value;
			// Anything other than "" or "0" counts as true.
			if ((Inhalt == "") || (Inhalt == "0"))
				value = false;
			else value = true;

			return value;
		}
		#region Sonstiges
		public string StringInhalt
		{ // für's Binding, da immer string als Typ
			get { return GetString(); }
			// The result of SetString is dropped. Errors are visible only in Parent.FehlerText.
			set { SetString(value); }
		}
		public double DoubleInhalt
		{ // für's Binding, da immer string als Typ
			get { return GetDouble(); }
			set { SetDouble(value); }
		}

		public void SetRawInhalt(string value)
		{
			switch (Type)
			{
				case 'N':
				case 'S':
					// Zero-padding to Length happens before decoding, so the last character still
					// carries the sign. An empty value becomes all zeros.
					Inhalt = negativeCheck(value.PadLeft(Length, '0'));
					break;
				default:
					Inhalt = value.TrimEnd();
					break;
			}
		}

		string negativeCheck(string zahl)
		{
			string s = zahl;
			string letzteStelle = null;
			bool negativ = false;
			// A last character of J–R stands for the digits 1–9 and ü stands for 0, each making
			// the number negative. Example: "012K" becomes "-0122". An empty string throws here.
			switch (zahl.Substring(zahl.Length - 1))
			{
				case "ü": letzteStelle = "0"; negativ = true; break;
				case "J": letzteStelle = "1"; negativ = true; break;
				case "K": letzteStelle = "2"; negativ = true; break;
				case "L": letzteStelle = "3"; negativ = true; break;
				case "M": letzteStelle = "4"; negativ = true; break;
				case "N": letzteStelle = "5"; negativ = true; break;
				case "O": letzteStelle = "6"; negativ = true; break;
				case "P": letzteStelle = "7"; negativ = true; break;
				case "Q": letzteStelle = "8"; negativ = true; break;
				case "R": letzteStelle = "9"; negativ = true; break;
			}
			if (negativ) s = "-" + zahl.Substring(0, zahl.Length - 1) + letzteStelle;
			return s;
		}

		/// <summary>
		/// Gibt den Inhalt des Feldes in der Form mit Leerzeichen aufgefüllt zurück,
		/// wie er beim LaPo-Format gebraucht wird.
		/// </summary>
		/// <returns></returns>
		public string GetRawInhalt()
		{
			string s;
			switch (Type)
			{
				case 'N':
				case 'S':
					// Numbers are right-aligned with zeros, "V" is sent unpadded, and everything
					// else is padded on the right with spaces. Content longer than Length throws
					// below instead of being cut.
					s = Inhalt.PadLeft(Length, '0');
					break;
				case 'V':
					s = Inhalt;
					break;
				default:
					s = Inhalt.PadRight(Length);
					break;
			}
			// Sicherheitsabfrage:
			if (s.Length > Length)
				throw new System.Exception(String.Format("Das Feld {0} ist zu lang: '{1}' (max. {2} Zeichen).",
														   Name, Inhalt, Length));
			return s;
		}
		#endregion
	}
}

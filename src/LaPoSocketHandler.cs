/*
 * Sends and receives CRLF-terminated text lines over one TCP stream, by default in code page 1252,
 * and can log each line to log.txt. Received text is collected in buffer so several lines from one
 * read are returned one by one. ToPreviewContainer cuts a fixed-width record into display strings
 * using LaPoSocketField definitions. Dispose turns logging off before closing the socket.
 */
using System.Net.Sockets;
using IO = System.IO;
using System.Text;
using System;
using System.Collections.Generic;

namespace De.Zenmenia.Socket
{
	/// <summary>
	/// Klasse zum Senden und Empfangen von Daten nach dem LaPo-Format für das Als400.
	/// </summary>
	public class LaPoSocketHandler : IDisposable
	{

		private TcpClient tcpClient;
		protected NetworkStream inOut;
		private const string crlf = "\r\n";
		/// <summary>
		/// Holds decoded text not yet returned as a line; a partial line stays here until its CRLF
		/// arrives.
		/// </summary>
		protected string buffer = "";
		private byte[] readBuffer = new byte[4096];
		Encoding encoding = System.Text.CodePagesEncodingProvider.Instance.GetEncoding(1252);
		private bool ladeJetztDS = false;
		protected string zenmeniaPortalSessionID;
		private bool activateProtocol = false;
		private IO.StreamWriter logWriter;
		private string lokaleAdresse;
		private int lokalePort;

		public LaPoSocketHandler(TcpClient client)
		{
			this.tcpClient = client;
			this.inOut = client.GetStream();
			this.tcpClient.NoDelay = true;
			// IP und Port der Clientseite bestimmen
			string adr = tcpClient.Client.LocalEndPoint.ToString();
			// The local address is split only if it contains a dot; text after the first colon
			// becomes the port, which stays 0 if it does not parse.
			if (adr.Contains("."))
			{
				if (adr.Contains(":"))
				{
					lokaleAdresse = adr.Substring(0, adr.IndexOf(":"));
					int.TryParse(adr.Substring(adr.IndexOf(":") + 1), out lokalePort);
				}
				else
				{
					lokaleAdresse = adr;
				}
			}
		}

		public void SetEncoding(Encoding encoding)
		{
			this.encoding = encoding;
		}

		public LaPoSocketHandler(string sessionID)
			: this(LaPoHost.Connect())
		{
			this.zenmeniaPortalSessionID = sessionID;
		}

		private bool disposed;
		public void Dispose()
		{
			Dispose(true);
		}
		// The bulk of the clean-up code is implemented in Dispose(bool)
		protected virtual void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					// Logging is switched off first so the log writer is closed before the socket.
					this.ActivateProtocol = false;
					this.Close();
				}
				disposed = true;
			}
		}

		public virtual string ReadLine()
		{
			string line = "";
			try
			{
				int num = 0;
				while (buffer.IndexOf(crlf) == -1)
				{
					// SocketException if Client is EOF
					if (!tcpClient.Client.Poll(-1, SelectMode.SelectRead) || !inOut.DataAvailable)
						break;
					num = inOut.Read(readBuffer, 0, readBuffer.Length);
					buffer += encoding.GetString(readBuffer, 0, num);
				}
				// Without a complete line the method returns an empty string and keeps the partial
				// text in buffer; any exception yields "FE" instead.
				if (buffer.IndexOf(crlf) >= 0)
				{
					line = buffer.Substring(0, buffer.IndexOf(crlf));
					buffer = buffer.Substring(line.Length + crlf.Length);
				}
				if (this.activateProtocol)
				{
					logWriter.WriteLine("<-" + line);
				}
			}
			catch (Exception)
			{
				line = "FE";
			}
			return line;
		}

		/// <summary>
		/// Sendet den übergebenen Text mittels der an diesem Socket beteiligten Encoder-Klasse an den Server.
		/// Danach wird automatisch ein Zeilenumbruch im Windows-Format gesendet.
		/// </summary>
		/// <param name="text">Unkodierter Text</param>
		public void WriteLine(string text)
		{
			// Leading and trailing blanks are trimmed before sending, so fixed-width payloads
			// cannot end with spaces.
			text = text.Trim() + crlf;
			byte[] b = encoding.GetBytes(text);
			if (this.activateProtocol)
			{
				logWriter.Write("->" + text);
			}
			inOut.Write(b, 0, b.Length);
		}

		/// <summary>
		/// Leert den Puffer der empfangenen Antworten, denen eventuell noch eine CRLF-Sequenz folgt.
		/// </summary>
		public void ClearBuffer()
		{
			buffer = "";
		}

		public Encoding Encoding
		{
			get
			{
				return encoding;
			}
			set
			{
				this.encoding = value;
			}
		}

		public LaPoPreviewContainer ToPreviewContainer(string line, List<LaPoSocketField> fields)
		{
			LaPoPreviewContainer container = new LaPoPreviewContainer();
			string lineString = null;
			foreach (LaPoSocketField feld in fields)
			{
				// Each field adds exactly one entry, in list order; a record too short for a field
				// gives an empty entry, and one cut inside a field gives its remaining text.
				if (line.Length <= feld.Start)
				{
					container.AddNextField("");
					continue;
				}

				if (line.Length < feld.Start + feld.Length)
					lineString = line.Substring(feld.Start);
				else
					lineString = line.Substring(feld.Start, feld.Length);
				switch (feld.Type)
				{
					case "S":
						if (!lineString.Trim().Equals(""))
						{
							// The value is scaled down by 10^InternalDecimalPlaces and shown with
							// group separators; for example "12345" with 2 places becomes 123.45.
							// Because the integer part uses "#", a value below 1 shows no leading
							// zero (".50").
							lineString = negativeCheck(lineString);
							if (feld.InternalDecimalPlaces != 0)
							{
								double number = Convert.ToDouble(lineString);
								double faktor = Math.Pow(10, feld.InternalDecimalPlaces);
								number = number / faktor;
								StringBuilder format = new StringBuilder("#,###.");
								for (int i = 0; i < feld.InternalDecimalPlaces; i++)
								{
									format.Append("0");
								}
								container.AddNextField(number.ToString(format.ToString()));
								continue;
							}
							else
							{
								Int64 zahl = Convert.ToInt64(lineString);
								container.AddNextField(zahl.ToString());
								continue;
							}
						}
						else
						{
							// A blank numeric field is shown as "0".
							container.AddNextField("0");
							continue;
						}
					case "T":
						string time = "";
						if (!lineString.Trim().Equals(""))
						{
							try
							{
								// Expects hh:mm:ss with separators at positions 2 and 5; if
								// parsing fails, the raw text is shown.
								int Stunde = Convert.ToInt32(lineString.Substring(0, 2));
								int Minute = Convert.ToInt32(lineString.Substring(3, 2));
								int Sekunde = Convert.ToInt32(lineString.Substring(6, 2));
								time = String.Format("{0:00}:{1:00}:{2:00}", Stunde, Minute, Sekunde);
							}
							catch
							{
								time = lineString;
							}
						}
						container.AddNextField(time);
						continue;
					case "L":
						string datum = "";
						if (!lineString.Trim().Equals(""))
						{
							try
							{
								int Tag = Convert.ToInt32(lineString.Substring(0, 2));
								int Monat = Convert.ToInt32(lineString.Substring(3, 2));
								int Jahr = Convert.ToInt32(lineString.Substring(6, 4));
								datum = String.Format("{0:00}.{1:00}.{2:0000}", Tag, Monat, Jahr);
								// The minimum date 01.01.0001 stands for an empty date and is
								// shown as blank.
								if (datum.Equals("01.01.0001"))
									datum = "";
							}
							catch
							{
								datum = lineString;
							}
						}
						container.AddNextField(datum);
						continue;
					default:
						container.AddNextField(lineString);
						continue;
				}
			}
			return container;
		}
		/// <summary>
		/// prüft ob der nummerische Wert neative dargestellt wird, wenn ja wird das letzte Zeichen gesetzt und das Vorzeichen davor
		/// </summary>
		public string negativeCheck(string zahl)
		{
			string s = zahl;
			string letzteStelle = null;
			bool negativ = false;
			// The last character carries the sign: the letters J to R stand for digits 1 to 9 and
			// ü for 0, all negative. For example, "0012J" becomes "-00121"; any other ending is
			// returned unchanged.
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

		public bool LadeJetztDS
		{
			get { return this.ladeJetztDS; }
			set { this.ladeJetztDS = value; }
		}

		public TcpClient TcpClient
		{
			get { return this.tcpClient; }
			set { this.tcpClient = value; }
		}

		public void Close()
		{
			if (this.tcpClient != null)
			{
				try
				{
					// Shutdown is tried only while connected, and the finally block closes the
					// client even if Shutdown throws.
					if (this.tcpClient.Connected)
						this.tcpClient.Client.Shutdown(SocketShutdown.Both);
				}
				finally
				{
					this.tcpClient.Close();
				}
			}
		}

		public string ZenmeniaPortalSessionID
		{
			get { return this.zenmeniaPortalSessionID; }
			set { this.zenmeniaPortalSessionID = value; }
		}

		public bool ActivateProtocol
		{
			get { return this.activateProtocol; }
			set
			{
				try
				{
					// An active log is closed before the new value is applied, so setting true
					// again starts a fresh, truncated log.txt.
					if (activateProtocol)
						logWriter.Close();

					activateProtocol = value;

					if (activateProtocol)
					{
						IO.FileStream stream = new IO.FileStream("log.txt", IO.FileMode.Create, IO.FileAccess.Write);
						logWriter = new IO.StreamWriter(stream, System.Text.Encoding.Default);
					}
				}
				catch (Exception)
				{
					// If the log file cannot be opened, logging stays off, so ReadLine and
					// WriteLine never use a missing writer.
					this.activateProtocol = false;
				}

			}
		}

		public string LokaleAdresse
		{
			get
			{
				return lokaleAdresse;
			}
			set
			{
				this.lokaleAdresse = value;
			}
		}
		public int LokalePort
		{
			get
			{
				return lokalePort;
			}
			set
			{
				this.lokalePort = value;
			}
		}
	}
}

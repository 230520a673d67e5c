/*
 * Performs the login dialogue on its own connection. PreLogin must run first: it opens the
 * connection, reads the greeting and sends T000 with the upper-cased user and scrambled password,
 * or T002 when no user is given. Login then sends host, Windows identity, optional language and
 * user, and gathers companies and the Windows login until an OK or FE line, then closes the
 * connection.
 */
using System;
using System.Net.Sockets;
using System.Text;

using De.Zenmenia.Socket;
using De.Zenmenia.Socket.Tools;
using IO = System.IO;
using System.Windows.Forms;
using System.Security.Principal;
using System.Net;

namespace De.Zenmenia.Socket
{
	public class LaPoSocketLoginHandler
	{
		private TcpClient tcpClient;
		private NetworkStream inOut;
		private const string crlf = "\r\n";
		private string buffer = "";
		private Encoding encoding = Encoding.Default;
		private string language;
		private string windowsLogin;

		public LaPoSocketLoginHandler()
		{
		}

		public string PreLogin(string userName, string pw)
		{
			this.tcpClient = LaPoHost.Connect();
			this.inOut = this.tcpClient.GetStream();
			// The greeting line is read and discarded.
			this.ReadLine();
			if (userName != null && !userName.Equals(""))
			{
				this.WriteLine("T000");
				this.ReadLine();
				this.WriteLine(userName.ToUpper());
				this.WriteLine(encriptPW(pw));
			}
			else
			{
				this.WriteLine("T002");
			}
			string status = this.ReadLine();
			// On an FE status the connection is closed at once, so Login must not follow.
			if (status.Substring(0, 2).Equals("FE"))
			{
				this.tcpClient.Close();
			}
			return status;
		}

		public string PreLogin()
		{
			return this.PreLogin("", "");
		}

		public LoginInfo Login(string userName)
		{
			LoginInfo li = new LoginInfo(userName);
			string pcName = WindowsIdentity.GetCurrent().Name; //Windowsnamen des Nutzers
			userName = userName.ToUpper();

			this.WriteLine("11" + Dns.GetHostName()); //Rechnername
			this.WriteLine("12" + pcName);
			if (this.language != null) this.WriteLine("13" + this.language);

			this.WriteLine("10" + userName);

			string nextLine = this.ReadLine();
			while (!nextLine.StartsWith("FE") && !nextLine.StartsWith("OK"))
			{
				if (nextLine.StartsWith("19"))
				{
					int firmaNr = 0;
					if (Int32.TryParse(nextLine.Substring(2, 3).Trim(), out firmaNr))
					{
						Firma firma = new Firma();
						firma.Nr = firmaNr;
						// Lines starting with 19 carry the company number in chars 2-4, an X in
						// char 5 for the default company, and the name after that; the default
						// company is put first in the list.
						firma.StandardFirma = (nextLine.Substring(5, 1) == "X");
						firma.Name = nextLine.Substring(6).Trim();
						if (firma.StandardFirma)
						{
							li.Firmen.Insert(0, firma);
						}
						else
						{
							li.Firmen.Add(firma);
						}
					}
				}
				else if (nextLine.StartsWith("18"))
				{
					string s = nextLine.Substring(2);
					if (s.Trim() != "")
					{
						this.windowsLogin = s.Trim().ToUpper();
					}
					else
					{
						// An 18 line with blank content falls back to the upper-cased user name;
						// without any 18 line, the previous value is kept.
						this.windowsLogin = userName;
					}
				}
				nextLine = this.ReadLine();
			}
			// The session id is the text after the two-letter status, for example "OK123" gives
			// "123" and a bare "OK" gives "".
			li.SessionId = nextLine.PadRight(3).Substring(2).Trim();
			if (nextLine.StartsWith("FE"))
			{
				MessageBox.Show(nextLine.Substring(2), "Fehler!", MessageBoxButtons.OK, MessageBoxIcon.Error);
				li.LoginOK = false;
			}
			this.tcpClient.Close();
			li.WindowsLoginName = windowsLogin;
			return li;
		}

		private string encriptPW(string pw)
		{
			int nextByte;
			int[] nibbles = new int[20];
			string encriptedPW = "";
			// Only the first 10 characters are used, and shorter passwords are padded with spaces
			// (32). Each character is split into high and low nibbles: characters 0-4 put high
			// nibbles at even slots 0-8 and low nibbles at slots 19 down to 11, and characters 5-9
			// use odd slots 1-9 and slots 18 down to 10.
			for (int i = 0; i < 10; i++)
			{
				if (i >= pw.Length)
				{
					nextByte = 32;
				}
				else
				{
					nextByte = pw[i];
				}

				if (i < 5)
				{
					nibbles[i * 2] = nextByte / 16;
					nibbles[19 - i * 2] = nextByte % 16;
				}
				else
				{
					nibbles[(i - 5) * 2 + 1] = nextByte / 16;
					nibbles[18 - (i - 5) * 2] = nextByte % 16;
				}
			}
			for (int i = 0; i < 20; i++)
			{
				// Adding 65 turns nibbles 0-15 into the letters A-P, so the result is always 20
				// letters; for example, "A" (65) gives E in slot 0 and B in slot 19.
				nibbles[i] += 65;
				encriptedPW += (char)nibbles[i];
			}
			return encriptedPW;
		}

		public string ReadLine()
		{
			string line = "";
			try
			{
				byte[] readBuffer = new byte[1026];
				int num = 0;
				while (buffer.IndexOf(crlf) == -1)
				{
					num = inOut.Read(readBuffer, 0, readBuffer.Length);
					// A read of zero bytes means the peer closed; this and any other exception end
					// in the result "FE".
					if (num == 0)
						throw new IO.EndOfStreamException();
					buffer = buffer + encoding.GetString(readBuffer, 0, num);
				}

				line = buffer.Substring(0, buffer.IndexOf(crlf));
				buffer = buffer.Substring(line.Length + crlf.Length);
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
			text = text.Trim() + crlf;
			byte[] b = encoding.GetBytes(text);
			inOut.Write(b, 0, b.Length);
		}

		public string Language
		{
			get
			{
				return this.language;
			}
			set
			{
				this.language = value;
			}
		}

		public string WindowsLogin
		{
			get { return this.windowsLogin; }
			set { this.windowsLogin = value; }
		}

	}
}

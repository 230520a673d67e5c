using System.Net.Sockets;
using IO = System.IO;
using System.Text;
using System;

namespace De.Zenmenia.Socket
{
	/// <summary>
	/// Klasse zum Senden und Empfangen von Daten nach dem LaPo-Format für das als400h.
	/// </summary>
	public class LaPoSocketHLAHandler : LaPoSocketHandler
	{
		//HLA hat alles durch ein | getrennt!
		public LaPoSocketHLAHandler(TcpClient tcpClient) : base(tcpClient)
		{
		}

		/// <summary>
		/// Records end with '|' instead of CRLF, and the delimiter is dropped. End of stream or any
		/// error returns "FE", and bytes read so far stay in buffer.
		/// </summary>
		public override string ReadLine()
		{
			string line = "";
			try
			{
				byte[] readBuffer = new byte[1026];
				int num = 0;
				while (buffer.IndexOf('|') == -1)
				{
					num = inOut.Read(readBuffer, 0, readBuffer.Length);
					if (num == 0)
						throw new IO.EndOfStreamException();
					// Uses the base class Encoding, Windows-1252 unless changed.
					buffer = buffer + Encoding.GetString(readBuffer, 0, num);
				}
				line = buffer.Substring(0, buffer.IndexOf('|'));
				buffer = buffer.Substring(line.Length + 1);
			}
			catch (Exception)
			{
				line = "FE";
			}
			return line;
		}
	}
}

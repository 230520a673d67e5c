/*
 * Wraps a TCP connection and uses the shared credential singleton, keyed by the remote host, to
 * get or end a session. getSessionID and ResetSessionIDs close Client after their credential call,
 * and sendByeBye closes it after its T004 handler, so each of them leaves the held connection
 * closed.
 */
using De.Zenmenia.Socket.Tools;
using System.Net.Sockets;
using System;

namespace De.Zenmenia.Socket
{
	/// <summary>
	/// Die Klasse besitzt die nötigen Methoden, um mit dem LaPo-Format zu kommunizieren.
	/// </summary>
	public class LaPoSocketClient
	{
		private TcpClient client;
		private DateTime startZeit;
		private string sessionID;
		private string as400UserName;
		private string windowsUserName;
		private string ip;

		public LaPoSocketClient(TcpClient client)
		{
			this.client = client;
			// hier reicht nur die IP
			string name = client.Client.RemoteEndPoint.ToString();
			// Keeps only the text before the first colon of the endpoint, so sessions are looked
			// up per host, not per port.
			this.ip = name.Substring(0, name.IndexOf(':'));
			this.client.NoDelay = true;
			this.startZeit = System.DateTime.Now;
		}
		public LaPoSocketClient()
			: this(LaPoHost.Connect())
		{
		}

		public void sendByeBye()
		{
			string sessionID = CredentialSingelton.GetInstance().GetSessionIDIfExists(ip);
			// Only an existing, non-empty session is ended through a separate T004 handler; Client
			// is closed either way.
			if (sessionID != null && !sessionID.Equals(""))
			{
				LaPoSocketSpecializedHandler handler = new LaPoSocketSpecializedHandler("T004", null, false, sessionID, null);
				handler.closeConnection();
			}
			Client.Close();
		}

		public void ResetSessionIDs()
		{
			CredentialSingelton.GetInstance().ResetSessionIDs();
			Client.Close();
		}

		public string getSessionID(string login, string language)
		{
			CredentialSingelton credentials = CredentialSingelton.GetInstance();
			// A language whose first two letters are not "de" (any case) is kept as those two
			// letters; null or German clears it.
			if (language != null && !language.Substring(0, 2).ToLower().Equals("de"))
			{
				credentials.Language = language.Substring(0, 2);
			}
			else
			{
				credentials.Language = null;
			}
			this.sessionID = credentials.GetSessionID(ip, login);
			// User names are copied only on the first successful call, so later calls keep them.
			if (!String.IsNullOrEmpty(this.sessionID) && String.IsNullOrEmpty(this.as400UserName) && credentials.LoginInfo != null)
			{
				this.as400UserName = credentials.LoginInfo.UserName;
				this.windowsUserName = credentials.LoginInfo.WindowsLoginName;
			}
			Client.Close();
			return this.sessionID;
		}

		public string getSessionID(string login)
		{
			return getSessionID(login, null);
		}
		public string getSessionID()
		{
			return getSessionID(null, null);
		}

		public TcpClient Client
		{
			get { return this.client; }
			set { this.client = value; }
		}

		public string As400UserName
		{
			get { return this.as400UserName; }
		}

		public string WindowsUserName
		{
			get { return this.windowsUserName; }
			set { this.windowsUserName = value; }
		}
	}
}

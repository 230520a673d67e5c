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

		public LaPoSocketClient(TcpClient client)
		{
			this.client = client;
			string name = client.Client.RemoteEndPoint.ToString();
			name = name.Substring(0, name.IndexOf(':'));
			this.client.NoDelay = true;
			this.startZeit = System.DateTime.Now;
		}
		public LaPoSocketClient()
			: this(LaPoHost.Connect())
		{
		}

		public void sendByeBye()
		{
			// hier reicht nur die IP
			string anFrage = this.Client.Client.RemoteEndPoint.ToString();
			string ip = anFrage.Substring(0, anFrage.IndexOf(':'));
			string sessionID = CredentialSingelton.GetInstance().GetSessionIDIfExists(ip);
			if (sessionID != null && !sessionID.Equals(""))
			{
				LaPoSocketSpecializedHandler handler = new LaPoSocketSpecializedHandler("T004", null, false, sessionID, null);
				handler.closeConnection();
			}
		}

		public void ResetSessionIDs()
		{
			CredentialSingelton.GetInstance().ResetSessionIDs();
			Client.Close();
		}

		public string getSessionID(string login, string language)
		{
			// hier reicht nur die IP
			string anFrage = this.Client.Client.RemoteEndPoint.ToString();
			string ip = anFrage.Substring(0, anFrage.IndexOf(':'));
			CredentialSingelton credentials = CredentialSingelton.GetInstance();
			if (language != null && !language.Substring(0, 2).ToLower().Equals("de"))
			{
				credentials.Language = language.Substring(0, 2);
			}
			else
			{
				credentials.Language = null;
			}
			this.sessionID = credentials.GetSessionID(ip, login);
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

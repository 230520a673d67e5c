/*
 * Keeps per-process login and permission state in one lazily created instance: session IDs keyed
 * by remote address plus upper-cased login, the LoginInfo of the last login attempt and a map of
 * permission keys to granted flags. GetSessionID logs in through LaPoSocketLoginHandler when no
 * session is cached. CheckWarrant answers from the map or asks the host through program "T001" and
 * stores the answer. A fixed table maps long permission names to short ones, so lookups can try
 * both forms.
 */
using De.Zenmenia.Socket.Tools;
using System.Security.Principal;
using System.Windows.Forms;

namespace De.Zenmenia.Socket
{

    /// <summary>
    /// Diese Klasse stellt den Netzwerkadministrator dar. 
    /// Hier werden alle für die Netzwerkkommunikation notwendigen Daten gehalten, bis zum Programmende bestehen bleiben.
    /// </summary>
    public class CredentialSingelton : ISingelton
    {
        private static CredentialSingelton me = null;

        private Dictionary<string, string>? sessionIds;
        private string? language;
        private Dictionary<string, bool>? credentials;
        /// <summary>
        /// Long permission name to short form. Every short value in the table is distinct, so
        /// searching it by value in ReverseInterrimsÜbersetzungVon finds at most one key.
        /// </summary>
        private Dictionary<string, string>? interrimsÜbersetzung;
        /// <summary>
        /// When set, ClearCredentials, CheckWarrant and credentialsContainsKey join this thread
        /// first, so they do not act on the map before it finishes.
        /// </summary>
        Thread? berechtigungenLaden;
        private LoginInfo loginInfo;

        private CredentialSingelton()
        {
            sessionIds = [];

            interrimsÜbersetzung = new Dictionary<string, string>();
            interrimsÜbersetzung.Add("ANTENNENADMIN", "ANTENNAD");
            interrimsÜbersetzung.Add("BILDDBADMIN", "BILDDBAD");
            interrimsÜbersetzung.Add("CONTROLLING", "CONTROL");
            interrimsÜbersetzung.Add("CONTROLLING_WERK", "CONTROLW");
            interrimsÜbersetzung.Add("EMAILVERT", "EMAILVER");
            interrimsÜbersetzung.Add("KASSENSYSTEM", "KASSSYST");
            interrimsÜbersetzung.Add("KASSENSYSTEMADMIN", "KASSSYAD");
            interrimsÜbersetzung.Add("KASSIERER", "KASSIER");
            interrimsÜbersetzung.Add("LOGISTIK_TOOLS", "LOGTOOLS");
            interrimsÜbersetzung.Add("ODALADMIN", "ODALADMI");
            interrimsÜbersetzung.Add("PORTAL_IC", "PORTALIC");
            interrimsÜbersetzung.Add("PORTAL_TEST", "PORTALTS");
            interrimsÜbersetzung.Add("SCANNER", "SCANNER");
            interrimsÜbersetzung.Add("SCANNERADMIN", "SCANNAD");
            interrimsÜbersetzung.Add("TICKETADMIN", "TICKETAD");
            interrimsÜbersetzung.Add("TEST", "AGENT");
        }

        /// <summary>
        /// Stores the key trimmed at the end and upper-cased, granted as true. A key already
        /// present keeps its existing flag, so a false stored by CheckWarrant is not overwritten.
        /// </summary>
        public void AddCredential(string value)
        {
            if (credentials == null)
            {
                credentials = new Dictionary<string, bool>();
            }

            value = value.TrimEnd().ToUpper();

            if (!credentials.ContainsKey(value))
            {
                credentials.Add(value, true);
            }
        }

        /// <summary>
        /// Lays out user (30 characters from 2), application ID (3 from 32) and permission key (10
        /// from 35) under the given record type.
        /// </summary>
        private List<LaPoSocketField> felderErstellenBerechtigunsDaten(string satzArt)
        {
            List<LaPoSocketField> felder = [];
            LaPoSocketField sf;
            int pos = 2;

            sf = new LaPoSocketField(satzArt, "HVUSER", "A", pos, 30, 0, "User");
            pos += sf.Length;
            felder.Add(sf);

            sf = new LaPoSocketField(satzArt, "HVAPID", "A", pos, 3, 0, "ApplikationsID");
            pos += sf.Length;
            felder.Add(sf);

            sf = new LaPoSocketField(satzArt, "HVMODU", "A", pos, 10, 0, "Berechtigungsschlüssel");
            pos += sf.Length;
            felder.Add(sf);

            return felder;
        }

        /// <summary>
        /// Sollte diese Klasse in dem Programm bereits instanziert sein, wird die vorhandene Instanz zurückgegeben
        /// ansonsten wird eine neue Instanz der Klasse zurückgegeben.
        /// </summary>
        /// <returns>Das Singelton</returns>
        public static CredentialSingelton GetInstance()
        {

            if (me == null)
            {
                me = new CredentialSingelton();
            }

            return me;
        }

        /// <summary>
        /// Joins a running loader before the map is replaced, so the empty map is not created while
        /// loading is still under way.
        /// </summary>
        public void ClearCredentials()
        {
            if (berechtigungenLaden != null)
                berechtigungenLaden.Join();

            credentials = new Dictionary<string, bool>();
        }

        public string GetSessionID(string ferneAdresse)
        {
            return GetSessionID(ferneAdresse, null);
        }

        public void ResetSessionIDs()
        {
            sessionIds = new Dictionary<string, string>();
        }

        public LoginInfo LoginInfo
        {
            get { return loginInfo; }
        }

        /// <summary>
        /// Clears all cached permissions on every call, even when the session comes from the cache.
        /// Without a login the current Windows account name is used, and the cache key is address
        /// plus login: "srv1" and "DOM\USER" give "srv1DOM\USER". On a miss the text after the
        /// first backslash, "USER", is sent to the host. A pre-login reply not starting with "OK",
        /// an empty login or a rejected login shows a message box and returns an empty string with
        /// nothing cached.
        /// </summary>
        public string GetSessionID(string ferneAdresse, string login)
        {
            credentials = new Dictionary<string, bool>();
            string sessionId = "";
            string user = null;
            bool loginOK = true;

            if (login == null)
                login = System.Security.Principal.WindowsIdentity.GetCurrent().Name.ToUpper();
            else
                login = login.ToUpper();
            string userIPdomain = ferneAdresse + login;

            if (sessionIds.ContainsKey(userIPdomain))
            {
                sessionId = sessionIds[userIPdomain];
            }
            else
            {
                if (login.IndexOf('\\') >= 0 && login.Length > 0)
                {
                    user = login.Substring(login.IndexOf('\\') + 1);
                }
                else
                {
                    user = login;
                }

                LaPoSocketLoginHandler h = new();
                h.Language = Language;

                if (loginOK || login.Equals(""))
                {
                    if (!h.PreLogin().Substring(0, 2).Equals("OK") || login.Equals(""))
                    {
                        loginOK = false;
                    }
                    else
                    {
                        // loginInfo is replaced here even when the login is then rejected, so
                        // LoginInfo reflects the last attempt rather than the last success.
                        loginInfo = h.Login(user);
                        if (loginInfo.LoginOK)
                        {
                            sessionId = loginInfo.SessionId;

                            sessionIds.Add(userIPdomain, sessionId);
                            if (string.IsNullOrEmpty(login))
                                login = user;
                        }
                        else
                        {
                            loginOK = false;
                        }
                    }

                    if (!loginOK)
                    {
                        MessageBox.Show("Achtung Anmeldung nicht möglich!");
                    }
                }
            }
            return sessionId;
        }

        /// <summary>
        /// Checks the cache for the current Windows account only and never logs in. It returns
        /// null, not an empty string, when no session exists.
        /// </summary>
        public string GetSessionIDIfExists(string ferneAdresse)
        {
            string session = null;
            string login = WindowsIdentity.GetCurrent().Name.ToUpper();
            string userIPdomain = ferneAdresse + login;

            if (sessionIds.ContainsKey(userIPdomain))
            {
                session = sessionIds[userIPdomain];
            }

            return session;
        }

        /// <summary>
        /// True for the IPv4 loopback literal or for any address the local host name resolves to,
        /// compared as strings; the loop keeps running after a match.
        /// </summary>
        private bool ownAdress(string ferneAdresse)
        {
            bool ownAdress;
            if (ferneAdresse.Equals("127.0.0.1"))
                ownAdress = true;
            else
            {
                ownAdress = false;
                System.Collections.IEnumerator IPenum = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).AddressList.GetEnumerator();
                while (IPenum.MoveNext())
                {
                    if (IPenum.Current.ToString().Equals(ferneAdresse))
                        ownAdress = true;
                }
            }
            return ownAdress;
        }

        /// <summary>
        /// Tries the key as given, then its upper-cased short form, then the long form of that
        /// result, and returns false when none is cached. So "KASSIER" also finds a flag stored
        /// under "KASSIERER". Only the translated forms are upper-cased.
        /// </summary>
        private bool credentialsContainsKey(string key)
        {
            bool gefunden = false;

            if (berechtigungenLaden != null)
                berechtigungenLaden.Join();

            if (credentials == null)
            {
                credentials = new Dictionary<string, bool>();
            }

            if (credentials.ContainsKey(key))
            {
                gefunden = credentials[key];
            }
            else
            {
                key = InterrimsÜbersetzungVon(key);
                if (credentials.ContainsKey(key))
                {
                    gefunden = credentials[key];
                }
                else
                {
                    key = ReverseInterrimsÜbersetzungVon(key);
                    if (credentials.ContainsKey(key))
                    {
                        gefunden = credentials[key];
                    }
                }
            }
            return gefunden;
        }

        /// <summary>
        /// Returns the short form of the upper-cased key, or the upper-cased key itself when the
        /// table has no entry for it.
        /// </summary>
        public string InterrimsÜbersetzungVon(string key)
        {
            string s = null;
            key = key.ToUpper();
            if (interrimsÜbersetzung.ContainsKey(key))
            {
                s = interrimsÜbersetzung[key];
            }
            else
            {
                s = key;
            }
            return s;
        }

        /// <summary>
        /// Scans the keys for the one whose value matches and falls back to the upper-cased input.
        /// </summary>
        public string ReverseInterrimsÜbersetzungVon(string key)
        {
            string s = null;
            key = key.ToUpper();
            if (interrimsÜbersetzung.ContainsValue(key))
            {
                foreach (string k in interrimsÜbersetzung.Keys)
                {
                    if (interrimsÜbersetzung[k] == key)
                    {
                        s = k;
                        break;
                    }
                }
            }
            else
            {
                s = key;
            }
            return s;
        }

        /// <summary>
        /// A cached true answers without any network call. Otherwise a non-empty key is sent as
        /// "80" plus key to program "T001" under the session, and only the exact reply "OK" counts
        /// as granted. The answer is stored under the key as given, but a stored false does not
        /// stop the query: a denied key is asked again on each call, and the first stored answer
        /// stays.
        /// </summary>
        public bool CheckWarrant(string sessionID, string key)
        {
            if (berechtigungenLaden != null)
                berechtigungenLaden.Join();

            bool gefunden = credentialsContainsKey(key);

            if (!string.IsNullOrEmpty(key) && !gefunden)
            {
                LaPoSocketSpecializedHandler h = new("T001", null, false, sessionID);
                h.WriteLine("80" + key);
                if (h.ReadLine().Equals("OK"))
                {
                    gefunden = true;
                }
                else
                {
                    gefunden = false;
                }

                if (!credentials.ContainsKey(key))
                {
                    credentials.Add(key, gefunden);
                }

                h.closeConnection();
            }

            return gefunden;
        }

        public string Language
        {
            get { return language; }
            set { language = value; }
        }

        /// <summary>
        /// Only the permission map is cleared; cached session IDs and LoginInfo survive.
        /// </summary>
        public void ManagedReset(string userName)
        {

            ClearCredentials();

        }

        /// <summary>
        /// Drops the static reference so the next GetInstance builds a new instance with empty
        /// caches.
        /// </summary>
        public void ManagedKill()
        {
            me = null;
        }
    }
}

/*
 * Collects what a login returns: user and Windows login names, a session ID and the companies the
 * user may choose. The session ID setter also decides LoginOK, and the first company in the list
 * serves as the default.
 */
namespace De.Zenmenia.Socket.Tools
{
    /// <summary>
    /// Klasse zur Anzeige der nach Login erhaltenen Informationen
    /// </summary>
    public class LoginInfo
    {
        private List<Firma> firmen;

        private String userName;

        private String windowsLoginName;

        private String sessionId;

        private bool loginOK;



        public bool LoginOK
        {
            get { return loginOK; }
            set { loginOK = value; }
        }
        public LoginInfo(String userName)
        {
            this.userName = userName;
            this.firmen = new List<Firma>();
        }


        public String SessionId
        {
            get
            {
                return this.sessionId;
            }
            set
            {
                this.sessionId = value;
                // A non-empty session ID marks the login as successful, and null or "" sets
                // LoginOK to false. Setting LoginOK directly afterwards overrides this.
                if ((this.sessionId != null && this.sessionId.Length > 0))
                {
                    this.loginOK = true;
                }
                else
                {
                    this.loginOK = false;
                }
            }

        }

        /// <summary>
        /// Returns the first company by position, regardless of its StandardFirma flag, or null
        /// when the list is empty.
        /// </summary>
        public Firma StandardFirma()
        {
            Firma retValue = null;
            if (this.firmen.Count > 0)
            {
                retValue = this.firmen[0];
            }
            return retValue;
        }

        /// <summary>
        /// Falls back to company number 1 when no companies are listed.
        /// </summary>
        public int StandardFirmenNr()
        {
            int retValue = 1;
            if (this.firmen.Count > 0)
            {
                retValue = this.firmen[0].Nr;
            }
            return retValue;
        }



        public String UserName
        {
            get { return this.userName; }
            set { userName = value; }
        }



        public List<Firma> Firmen
        {
            get
            {
                return this.firmen;
            }
            set
            {
                this.firmen = value;
            }
        }

        public String WindowsLoginName
        {
            get { return this.windowsLoginName; }
            set { windowsLoginName = value; }
        }
    }
}

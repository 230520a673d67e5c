/*
 * Hands out numeric IDs from a remote host over a socket. A lazily created single instance builds
 * a send layout for record type 10 and a receive layout for record type 11. Each GetID call then
 * opens a handler for program "T820", writes key and count as one type-10 record and collects the
 * number from every type-11 reply until another record type arrives. hostPadlock keeps these
 * exchanges one at a time across threads.
 */
using System.Data.SqlTypes;
using System.Security.Principal;
using System.Windows.Forms;

namespace De.Zenmenia.Socket
{
    public class AS400IDFactory : AS400IDFactoryKonstanten, Tools.ISingelton
    {

        private List<LaPoSocketField> felderSenden;
        private List<LaPoSocketField> felderEmpfangen;

        /// <summary>
        /// The shared instance. ManagedKill clears it and ManagedReset replaces it, while callers
        /// that already hold the old reference keep using that object.
        /// </summary>
        private static AS400IDFactory me = null;
        private static readonly object instancePadlock = new object();
        private static readonly object hostPadlock = new object();

        //Singelton
        private AS400IDFactory()
        {
            felderSendenAufbauen_10();
            felderEmpfangenAufbauen_11();
        }
        public static AS400IDFactory GetInstance()
        {
            // instancePadlock guards only the instance reference; hostPadlock separately serialises
            // the host exchanges in GetID.
            lock (instancePadlock)
            {
                if (me == null)
                {
                    me = new();
                }
                return me;
            }
        }

        /// <summary>
        /// Asks for one number and returns the first reply; if no type-11 record comes back,
        /// indexing the empty list throws ArgumentOutOfRangeException.
        /// </summary>
        public int GetID(string key)
        {
            int id = 0;
            // Re-entering hostPadlock from the same thread is allowed because Monitor locks are
            // reentrant, so the nested call does not deadlock.
            lock (hostPadlock) { id = GetID(key, 1)[0]; }
            return id;
        }

        /// <summary>
        /// Lines starting with "11" are parsed with the receive layout and their first field is
        /// added. "FE" throws with the host text, and any other type ends the loop with the numbers
        /// collected so far. The finally block closes the connection on every path, including those
        /// two throws.
        /// </summary>
        public List<int> GetID(string key, int anzahlNummern)
        {
            List<int> id = [];
            lock (hostPadlock)
            {
                LaPoSocketSpecializedHandler h = new("T820", felderEmpfangen);
                try
                {
                    LaPoPreviewContainer pc = new();
                    pc.AddNextField(key);
                    pc.AddNextField(anzahlNummern);

                    h.WriteLineA(pc, felderSenden);

                    string returned = h.ReadLine();
                    string satzart = returned.Substring(0, 2);
                    while (satzart == "11")
                    {
                        pc = h.ToPreviewContainer(returned);
                        id.Add(pc.GetIntField(0));

                        returned = h.ReadLine();
                        satzart = returned.Substring(0, 2);
                    }
                    if (satzart == "FE")
                    {
                        throw new Exception(returned.Substring(17));
                    }
                }
                finally
                {
                    h.closeConnection();
                }
            }
            return id;
        }

        public void ManagedKill()
        {
            lock (instancePadlock)
            {
                me = null;
            }
        }

        /// <summary>
        /// Builds a fresh instance under instancePadlock, which also rebuilds both layouts.
        /// </summary>
        public void ManagedReset(string userName)
        {
            lock (instancePadlock)
            {
                me = new AS400IDFactory();
            }
        }

        private void felderSendenAufbauen_10()
        {
            List<LaPoSocketField> felder = [];
            LaPoSocketField sf;
            // Positions start at 2 because the first two characters of each record hold its type.
            // Each field begins where the previous one ends, so A1ANZA starts at 12 (2 + 10).
            int pos = 2;
            string satzart = "10";

            sf = new(satzart, "A1DATM", "A", pos, 10, 0, "DateiName");
            pos += sf.Length;
            felder.Add(sf);

            sf = new(satzart, "A1ANZA", "S", pos, 5, 0, "Anzahl");
            pos += sf.Length;
            felder.Add(sf);

            felderSenden = felder;
        }

        private void felderEmpfangenAufbauen_11()
        {
            List<LaPoSocketField> felder = [];
            LaPoSocketField sf;
            int pos = 2;
            string satzart = "11";

            // A1NUME covers positions 2 to 16, so A1FEHT starts at 17, the same offset GetID uses
            // to cut the error text out of an FE line.
            sf = new(satzart, "A1NUME", "S", pos, 15, 0, "ID");
            pos += sf.Length;
            felder.Add(sf);

            sf = new(satzart, "A1FEHT", "A", pos, 30, 0, "Fehlertext");
            pos += sf.Length;
            felder.Add(sf);


            felderEmpfangen = felder;
        }

    }

    public abstract class AS400IDFactoryKonstanten
    {
        public const string KEY_TEST = "DK4XLTST";
    }
}

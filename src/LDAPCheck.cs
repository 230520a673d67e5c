/*
 * Grants access only when a domain name and the current directory entry's identity are both on
 * fixed allow lists filled in the constructor. checkDomän runs the name lookup first and queries
 * the directory only when the name matches. checkIdentitiy compares the NativeGuid of a
 * DirectoryEntry created without a path against the stored IDs.
 */
using System.DirectoryServices;

namespace De.Zenmenia.Socket
{
    internal class LDAPCheck
    {
        /// <summary>
        /// IDs matched as exact strings against DirectoryEntry.NativeGuid.
        /// </summary>
        List<String> erlaubteIDs;
        List<String> erlaubteDomänen;

        public LDAPCheck()
        {

            this.erlaubteIDs = new List<String>();
            this.erlaubteIDs.Add("a0bb287a394f7b468d4e0c3b152d24f0");
            this.erlaubteIDs.Add("a0b7e15f6b530e418785819ad59cb994");
            this.erlaubteIDs.Add("abba31c5dd09694fbe48cf46bba3d726");
            this.erlaubteIDs.Add("cfaaf9cfb410794a893bfba0279aa643");

            this.erlaubteDomänen = new List<String>();
            this.erlaubteDomänen.Add("D_ZENMENIA");
            this.erlaubteDomänen.Add("ZENMENIAPL");
            this.erlaubteDomänen.Add("JALDERIO");
            this.erlaubteDomänen.Add("DORMEDOR");


        }


        public bool checkDomänName(String domänName)
        {
            Boolean retValue = false;

            // List.Contains compares strings ordinally and case-sensitively, so "d_zenmenia" does
            // not match.
            if (this.erlaubteDomänen.Contains(domänName))
            {
                retValue = true;
            }

            return retValue;
        }


        public bool checkDomän(String domänName)
        {
            Boolean retValue = this.checkDomänName(domänName);

            if (retValue)
            {
                retValue = this.checkIdentitiy();
            }

            return retValue;
        }


        public bool checkIdentitiy()
        {
            Boolean retValue = false;

            // Any exception while creating or reading the entry, such as no reachable directory,
            // is swallowed and the result stays false.
            try
            {
                DirectoryEntry myEntry = new DirectoryEntry();
                if (this.erlaubteIDs.Contains(myEntry.NativeGuid))
                {
                    retValue = true;
                }
            }
            catch (Exception)
            {
            }

            return retValue;
        }
    }
}

/*
 * Holds a company's number, name and a default flag.
 */
namespace De.Zenmenia.Socket.Tools
{
    public class Firma
    {

        private int nr;
        private String name;

        bool standardFirma;

        public bool StandardFirma
        {
            get { return standardFirma; }
            set { standardFirma = value; }
        }

        public String Name
        {
            get { return name; }
            set { name = value; }
        }
        public int Nr
        {
            get { return nr; }
            set { nr = value; }
        }

        public override string ToString()
        {
            // The number is zero-padded to three digits, so Nr 7 with name "X" gives "007 X";
            // larger numbers print in full.
            return nr.ToString("000") + " " + this.name;
        }
    }
}

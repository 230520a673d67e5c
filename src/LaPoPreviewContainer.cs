/*
 * Holds an ordered list of field values as strings. Values are appended with AddNextField and read
 * back by index, either as text or converted to int, long, double or DateTime. The converting
 * getters return 0 or DateTime.MinValue when the text does not parse or the index is out of range.
 */
namespace De.Zenmenia.Socket
{
    public class LaPoPreviewContainer
    {
        public void AddNextField(string text)
        {
            felder.Add(text);
        }

        /// <summary>
        /// A null argument throws NullReferenceException at ToString.
        /// </summary>
        public void AddNextField(object text)
        {
            felder.Add(text.ToString());
        }

        public string GetField(int index)
        {
            return felder[index];
        }

        public int GetIntField(int index)
        {
            int feld = 0;
            try
            {
                int.TryParse(felder[index], out feld);
            }
            catch (Exception)
            {
                feld = 0;
            }
            return feld;
        }

        public long GetLongField(int index)
        {
            long feld = 0;
            try
            {
                long.TryParse(felder[index], out feld);
            }
            catch (Exception)
            {
                feld = 0;
            }
            return feld;
        }

        public DateTime GetDateField(int index)
        {
            DateTime feld = DateTime.MinValue;
            try
            {
                // TryParse uses the current culture here and in GetDoubleField.
                DateTime.TryParse(felder[index], out feld);
            }

            catch (Exception)
            {
                feld = DateTime.MinValue;
            }
            return feld;
        }

        public int GetCount()
        {
            return felder.Count;
        }

        /// <summary>
        /// Padding makes the slice exist: "12" with start 3 and länge 4 is padded to 7 characters,
        /// and the all-blank slice fails to parse, giving 0.
        /// </summary>
        public int GetIntFieldFromSubString(int index, int start, int länge)
        {
            int feld = 0;
            try
            {
                int.TryParse(felder[index].PadRight(start + länge).Substring(start, länge), out feld);
            }
            catch (Exception)
            {
                feld = 0;
            }
            return feld;
        }

        public double GetDoubleField(int index)
        {
            double feld = 0;
            try
            {
                double.TryParse(felder[index], out feld);
            }
            catch (Exception)
            {
                feld = 0;
            }
            return feld;
        }

        /// <summary>
        /// Public and mutable, so callers can also read or change the list directly.
        /// </summary>
        public List<string> felder = [];
    }
}

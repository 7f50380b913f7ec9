/*
 * Validates an identity number and extracts its birth date and gender, all in the constructor. It
 * accepts 15-character numbers that are all digits, 18-character numbers whose final character
 * matches a weighted mod-11 check character, and 18-character numbers with the CCVD0 prefix, which
 * follow their own layout. Any failure only sets m_Error, which IsValid reports. The constructor
 * does not throw for bad content, and the other members should be read after checking IsValid. It
 * also converts between the 15- and 18-character forms.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;

namespace MelraBex
{
    // Chinese ID Card 
    public class ChineseIDCard
    {
        //'Check the 18-digits length chinese ID card number 

        public ChineseIDCard(string id)
        {
            // Upper-casing lets a lowercase x in the check position compare equal to the table's
            // 'X'.
            m_IdBitmap = id.Trim().ToUpper();
            string temp_astring;
            // Prefixed numbers carry gender '1' or '2' at index 5, a yyyyMMdd birth date at
            // indexes 6 to 13, and four digits at indexes 14 to 17, with no check character.
            if (m_IdBitmap.StartsWith("CCVD0"))
            {
                if (m_IdBitmap.Length != 18)
                {
                    m_Error = true;
                    return;
                }

                if (m_IdBitmap[5] == '1')
                {
                    m_Gender = 1;
                }
                else if (m_IdBitmap[5] == '2')
                {
                    m_Gender = 2;
                }
                else
                {
                    m_Error = true;
                    return;
                }
                // A date that cannot be built only sets m_Error; construction still goes on to the
                // digit check.
                temp_astring = m_IdBitmap.Substring(6, 8);
                try
                {
                    m_BirthDate = new DateTime(Convert.ToUInt16(temp_astring.Substring(0, 4)), Convert.ToUInt16(temp_astring.Substring(4, 2)), Convert.ToUInt16(temp_astring.Substring(6, 2)));
                }
                catch
                {
                    m_Error = true;
                }

                temp_astring = m_IdBitmap.Substring(14);

                if (WebPageLib.IsDigit(temp_astring) == false)
                {

                    m_Error = true;
                }
                return;
            }
            // After the prefixed case, only lengths 15 and 18 are accepted.
            if (m_IdBitmap.Length != 15 && m_IdBitmap.Length != 18)
            {
                m_Error = true;
                return;
            }

            if (m_IdBitmap.Length == 18)
            {
                // GetCheckSum also rejects a non-digit among the first 17 characters, so a bad
                // digit returns here before any date parsing.
                if (GetCheckSum(m_IdBitmap) != m_IdBitmap[17])
                {
                    m_Error = true;
                    return;
                }
                temp_astring = m_IdBitmap.Substring(6, 8);
                try
                {
                    m_BirthDate = new DateTime(Convert.ToUInt16(temp_astring.Substring(0, 4)), Convert.ToUInt16(temp_astring.Substring(4, 2)), Convert.ToUInt16(temp_astring.Substring(6, 2)));
                }
                catch
                {
                    m_Error = true;
                }
            }
            else
            {
                for (int kn = 0; kn < 15; kn++)
                {
                    char tchar = m_IdBitmap[kn];
                    if (tchar < '0' || tchar > '9')
                    {
                        m_Error = true;
                        return;
                    }
                }

                temp_astring = m_IdBitmap.Substring(6, 8);
                try
                {
                    // The short form stores a two-digit year at indexes 6 and 7, which is always
                    // read as 19yy.
                    m_BirthDate = new DateTime(1900 + Convert.ToUInt16(temp_astring.Substring(0, 2)), Convert.ToUInt16(temp_astring.Substring(2, 2)), Convert.ToUInt16(temp_astring.Substring(4, 2)));
                }
                catch
                {
                    m_Error = true;
                }
            }
            // Gender comes from the second-to-last character of the 18-character form or the last
            // character of the 15-character form: odd gives 1 and even gives 2.
            if (m_IdBitmap.Length == 18)
            {
                temp_astring = m_IdBitmap.Substring(m_IdBitmap.Length - 2, 1);
            }
            else
            {
                temp_astring = m_IdBitmap.Substring(m_IdBitmap.Length - 1, 1);
            }
            if (Convert.ToInt16(temp_astring) % 2 == 1)
            {
                m_Gender = 1;
            }
            else
            {
                m_Gender = 2;
            }
        }
        /// <summary>
        /// Multiplies each of the first 17 digits by the weight at the same position in iW, takes
        /// the sum mod 11, and uses that as an index into CheckSum. A sum of 35 gives 35 % 11 = 2,
        /// which gives 'X'. It returns '?' and sets m_Error on a non-digit.
        /// </summary>
        private char GetCheckSum(string text)
        {

            int fSum = 0;
            char Char;
            int i;

            for (i = 0; i < 17; i++)
            {
                Char = text[i];
                if (Char < '0' || Char > '9')
                {
                    m_Error = true;
                    return '?';
                }
                fSum = fSum + iW[i] * (Convert.ToInt16(Char) - 48);
            }
            i = fSum % 11;
            return CheckSum[i];
        }

        public int Age
        {
            // Full years between the birth date and today, one less if this year's birthday has
            // not come yet. Someone born in June is 23, not 24, in March of the year they turn 24.
            get { int age = DateTime.Today.Year - m_BirthDate.Year; return m_BirthDate.AddYears(age) > DateTime.Today ? age - 1 : age; }
        }

        public bool IsValid
        {
            get { return !m_Error; }
        }

        public int Gender
        {
            get { return m_Gender; }
        }

        public string GenderDesc
        {
            get
            {
                if (m_Gender == 1)
                {
                    return ("男");
                }
                else if (m_Gender == 2)
                {
                    return ("女");
                }
                return ("");
            }
        }

        public DateTime BirthDate
        {
            get { return m_BirthDate; }
        }

        /// <summary>
        /// Inserts the century "19" after the 6-character prefix and appends a freshly computed
        /// check character; any input that is not 15 characters long is returned unchanged.
        /// </summary>
        public string To18DigsID()
        {
            if (m_IdBitmap.Length != 15)
            {
                return m_IdBitmap;
            }
            else
            {
                string a = m_IdBitmap.Insert(6, "19");
                a = a + Convert.ToString(GetCheckSum(a));
                return a;
            }
        }

        /// <summary>
        /// Removes the two century digits at indexes 6 and 7 and the final check character: the
        /// first 6 characters plus the 9 characters starting at index 8.
        /// </summary>
        public string To15DigsID()
        {
            if (m_IdBitmap.Length != 18)
            {
                return m_IdBitmap;
            }
            else
            {
                string a = m_IdBitmap.Substring(0, 6) + m_IdBitmap.Substring(8, 9);
                return a;
            }
        }

        // variants
        private bool m_Error;
	
        private string m_IdBitmap;

        /// <summary>
        /// Position weights for the first 17 digits, used by GetCheckSum.
        /// </summary>
        private int[] iW = {
			7,
			9,
			10,
			5,
			8,
			4,
			2,
			1,
			6,
			3,
			7,
			9,
			10,
			5,
			8,
			4,
			2
		};

        //Check sum table
        private string CheckSum = "10X98765432";

        private DateTime m_BirthDate;

        private int m_Gender;
    }
}

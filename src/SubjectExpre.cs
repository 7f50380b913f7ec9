/*
 * Splits a subject range written as "from/to", where a "to" part shorter than "from" replaces only
 * the tail of "from".
 */
using System;

namespace MelraBex
{
    public class SubjectExpre
    {
        public string m_From;
        public string m_To;

        public SubjectExpre(string subject)
        {
            if (string.IsNullOrEmpty(subject))
            {
                return;
            }

            int pos = subject.IndexOf("/");
            if (pos < 0)
            {
                m_From = subject;
                return;
            }

            m_From = subject.Substring(0, pos);
            string s = subject.Substring(pos + 1);
            if (s.Length >= m_From.Length)
            {
                m_To = s;
                return;
            }

            // For "ABC123/45", m_From is "ABC123", the prefix "ABC1" is kept, and m_To becomes
            // "ABC145".
            m_To = subject.Substring(0, pos - s.Length);
            m_To += s;
        }
    }
}

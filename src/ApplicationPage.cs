/*
 * Turns raw script text into a tree of statement lines and provides the cursor used to scan one
 * line at a time. ScriptText.BuildScriptLineList pulls lines from GetScriptLine, which splits the
 * text on semicolons, line breaks and braces while keeping quoted strings whole and dropping //
 * comments. Each line becomes its own ScriptText in a ScriptLineList. For if and while lines, the
 * nested bodies are built recursively into a ScriptBlock hung on that line's m_LineList.
 * ScriptLineList keeps a read cursor that callers walk with Next and HasNext and rewind with
 * Reset.
 */
using System;
using System.Collections;
using System.Data.SqlClient;
using System.Text;
using System.Linq;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace MelraBex
{
    /// <summary>
    /// Ordered statements of one block, read forward through a private cursor; when a list holds an
    /// else branch, m_ScriptText carries that branch's header line.
    /// </summary>
    public class ScriptLineList : ArrayList
    {
        /// <summary>
        /// Position of the next element Next will return; it only moves forward until Reset.
        /// </summary>
        private int m_Index = 0;
        /// <summary>
        /// Stays null for the first branch of an if and for loop bodies; it is set only through the
        /// string constructor, which BuildScriptLineList uses for else lines.
        /// </summary>
        public ScriptText m_ScriptText;

        public ScriptLineList(string txt)
        {
            m_ScriptText = new ScriptText(txt);
        }

        public ScriptLineList()
        {
        }

        /// <summary>
        /// Hides the ArrayList indexer: an index out of range gives null instead of throwing, so
        /// Next and Current return null once the cursor passes the end.
        /// </summary>
        public ScriptText this[int idx]
        {
            get
            {
                if (idx < 0 || idx >= this.Count)
                {
                    return null;
                }
                return (ScriptText)base[idx];
            }
        }

        /// <summary>
        /// Returns the element under the cursor and then moves the cursor one step forward.
        /// </summary>
        public ScriptText Next()
        {
            if (HasNext())
            {
                return this[m_Index++];
            }
            return null;
        }

        public ScriptText Current()
        {
            if (HasNext())
            {
                return this[m_Index];
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive prefix test on the current line's text, so the name "if" also matches a
        /// line such as "if(x&gt;0)".
        /// </summary>
        public bool CurrentIsFunc(string name)
        {
            string text = Current().m_ScriptText;
            if (text == null)
            {
                return false;
            }
            if (string.Compare(text, 0, name, 0, name.Length, true) == 0)
            {
                return true;
            }
            return false;
        }

        public bool HasNext()
        {
            return m_Index < Count;
        }

        /// <summary>
        /// Moves the cursor back to the first line so the list can be run again, and returns how
        /// many lines it holds.
        /// </summary>
        public int Reset()
        {
            m_Index = 0;
            return Count;
        }
    }

    /// <summary>
    /// Branches of one if chain (first branch, then each else or else-if in order) or the single
    /// body of a while, with null for a missing index.
    /// </summary>
    public class ScriptBlock : ArrayList
    {
        public ScriptLineList this[int idx]
        {
            get
            {
                if (idx < 0 || idx >= this.Count)
                {
                    return null;
                }
                return (ScriptLineList)base[idx];
            }
        }
    }

    /// <summary>
    /// One line of script together with the scan state used to parse it. m_ScanIndex is the read
    /// position. m_ScanPoint records where the last GetScriptLine call started so a line can be
    /// pushed back. m_LineList holds the nested branches of an if or while line.
    /// </summary>
    [DebuggerDisplay("ScanPoint={m_ScanPoint}, Script={m_ScriptText}")]
    public class ScriptText
    {
        public string m_ScriptText;
        public ScriptBlock m_LineList = null;
        /// <summary>
        /// Set at the start of each GetScriptLine call; copying it back into m_ScanIndex makes the
        /// next call return the same line again.
        /// </summary>
        public int m_ScanPoint;
        public int m_ScanIndex;
        /// <summary>
        /// Running count of statement lines created by BuildScriptLineList on this instance, across
        /// all nesting levels.
        /// </summary>
        public int m_LineCount = 0;
        /// <summary>
        /// Operator and bracket characters; a space next to one of these is not turned into an
        /// extra separating space inside a line.
        /// </summary>
        private static string AllDelmit = "!{}+-*/=()[]<>";

        public ScriptText(string scripttext)
        {
            // Tabs become spaces so that the space handling in GetScriptLine also covers
            // tab-separated words.
            m_ScriptText = scripttext.Trim().Replace('\t', ' ');
            m_ScanIndex = 0;
        }

        /// <summary>
        /// Shares the nested block with rhs because the reference is assigned, not copied; the scan
        /// restarts at 0, and m_ScanPoint and m_LineCount start at their defaults.
        /// </summary>
        public ScriptText(ScriptText rhs)
        {
            m_ScriptText = rhs.m_ScriptText;
            m_LineList = rhs.m_LineList;
            m_ScanIndex = 0;
        }

        public override string ToString()
        {
            return m_ScriptText;
        }

        public bool IsStartWith(string textline, string func)
        {
            if (string.Compare(textline, 0, func, 0, func.Length, true) == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads lines into newScriptLineList until the text ends or a closing brace is met. At
        /// level 0 it reads everything. At a nested level without an opening brace it takes exactly
        /// one statement and returns, so "while(x) a;" puts only a into the loop body. The caller
        /// goes on reading from the shared m_ScanIndex where the nested call stopped.
        /// </summary>
        public void BuildScriptLineList(ScriptLineList newScriptLineList, int level)
        {
            bool blockstarted = false;
            string text = GetScriptLine();
            while (text != null)
            {
                if (text.Length == 0)
                {
                    text = GetScriptLine();
                }
                else if (text == "{")
                {
                    // A brace that comes after statements in the same list is a syntax error; beta
                    // servers throw a ScriptException, and other servers log the error and go on
                    // parsing.
                    if (newScriptLineList.Count > 0)
                    {
                        if (DataProcessorsBase.BaseInstance.m_ServerType != SERVERTYPE.BETA)
                        {
                            DataProcessorsBase.PrintError("Syntax Error, Script:{0}", this.m_ScriptText);
                        }
                        else
                        {
                            throw new ScriptException("Syntax Error", this.m_ScriptText, ExceptionErrorCode.SCRIPT_SYNTAX_ERROR);
                        }
                    }
                    blockstarted = true;
                    text = GetScriptLine();
                }
                else if (text == "}")
                {
                    // Ends the current block; the closing brace has already been consumed, so the
                    // caller resumes after it.
                    return;
                }
                else
                {
                    ScriptText st = new ScriptText(text);
                    newScriptLineList.Add(st);
                    m_LineCount++;
                    // Matches any line starting with "if", case-insensitive. The first branch body
                    // is built at level+1. Each following line that starts with "else" opens
                    // another branch, and the loop stops at the first line that does not.
                    if (IsStartWith(text, "if"))
                    {
                        st.m_LineList = new ScriptBlock();
                        ScriptLineList innerScriptLineList = new ScriptLineList();
                        short ifcount;
                        // Caps an if chain at 20 branches; once the cap is reached the loop simply
                        // ends and the last line read is handled as an ordinary line.
                        for (ifcount = 0; ifcount < 20; ifcount++)
                        {
                            st.m_LineList.Add(innerScriptLineList);
                            this.BuildScriptLineList(innerScriptLineList, level + 1);
                            text = GetScriptLine();
                            if (text == null)
                            {
                                return;
                            }
                            if (!IsStartWith(text, "else"))
                            {
                                break;
                            }
                            else
                            {
                                // An else or else-if header is kept as the list's own text, and
                                // this new list is added to the block at the top of the next pass.
                                innerScriptLineList = new ScriptLineList(text);
                            }
                        }
                        // The line just read belongs to the enclosing block, so the scan is
                        // rewound to where that read began and the caller reads it again. For
                        // example, in "while(a) if(b) x; y;", y goes back to the outer level.
                        if ((!blockstarted) && level > 0)
                        {
                            m_ScanIndex = m_ScanPoint;
                            return;
                        }
                    }
                    else if (IsStartWith(text, "while"))
                    {
                        st.m_LineList = new ScriptBlock();
                        ScriptLineList loopScriptLineList = new ScriptLineList();
                        st.m_LineList.Add(loopScriptLineList);
                        this.BuildScriptLineList(loopScriptLineList, level + 1);
                        // A loop whose body produced no statement is a syntax error, handled like
                        // the stray brace above: beta servers throw, others only log.
                        if (loopScriptLineList.Count == 0)
                        {
                            if (DataProcessorsBase.BaseInstance.m_ServerType == SERVERTYPE.BETA)
                            {
                                throw new ScriptException("Syntax Error", this.m_ScriptText, ExceptionErrorCode.SCRIPT_SYNTAX_ERROR);
                            }
                            else
                            {
                                DataProcessorsBase.PrintError("Syntax Error, Script:{0}", this.m_ScriptText);
                            }
                        }
                        if ((!blockstarted) && level > 0)
                        {
                            return;
                        }
                        text = GetScriptLine();
                        if (text == null)
                        {
                            return;
                        }
                    }
                    else
                    {
                        // A plain statement in an unbraced nested body ends that body right away.
                        if ((!blockstarted) && level > 0)
                        {
                            return;
                        }
                        text = GetScriptLine();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the next logical line, or null when only whitespace remains. Statements end at
        /// ';', CR or LF. A brace is returned alone, or it ends the text before it without being
        /// consumed, so the next call returns the brace. Quoted text is copied as it is, and a "//"
        /// comment is skipped up to the line break.
        /// </summary>
        private string GetScriptLine()
        {
            // Saved before skipping whitespace so a rewind also covers that whitespace.
            m_ScanPoint = m_ScanIndex;
            SeekTo();
            StringBuilder rst = new StringBuilder();
            char c;
            while (HasMore())
            {
                c = m_ScriptText[m_ScanIndex];
                if (c == '%' && m_ScanIndex + 1 < m_ScriptText.Length)
                {
                    char n = m_ScriptText[m_ScanIndex + 1];
                }
                // Skips the comment up to, but not including, the line break; the break is then
                // handled by the line-end branch on the next pass.
                if (c == '/' && m_ScanIndex + 1 < m_ScriptText.Length && m_ScriptText[m_ScanIndex + 1] == '/')
                {
                    while (HasMore())
                    {
                        if (m_ScriptText[m_ScanIndex] == '\r' || m_ScriptText[m_ScanIndex] == '\n')
                        {
                            break;
                        }
                        m_ScanIndex++;
                    }
                }
                else if (c == '"')
                {
                    // Copies the opening quote, then copies characters up to a quote not preceded
                    // by a backslash; a line break inside the quotes throws a missing-end-quote
                    // ScriptException.
                    rst.Append(m_ScriptText[m_ScanIndex++]);
                    while (HasMore())
                    {
                        if (m_ScriptText[m_ScanIndex] == '"' && m_ScriptText[m_ScanIndex - 1] != '\\')
                        {
                            rst.Append(m_ScriptText[m_ScanIndex++]);
                            break;
                        }
                        else if (m_ScriptText[m_ScanIndex] == '\r' || m_ScriptText[m_ScanIndex] == '\n')
                        {
                            rst.Append('"');
                            throw new ScriptException("Syntax Error:missing end quote", m_ScriptText, ExceptionErrorCode.SCRIPT_SYNTAX_ERROR);
                        }
                        rst.Append(m_ScriptText[m_ScanIndex++]);
                    }
                }
                else if (c == '{')
                {
                    // Text already collected is returned first and the index stays on the brace,
                    // so "x=1{" gives "x=1" and then "{".
                    if (rst.Length > 0)
                    {
                        return rst.ToString();
                    }
                    m_ScanIndex++;
                    return "{";
                }
                else if (c == '}')
                {
                    if (rst.Length > 0)
                    {
                        return rst.ToString();
                    }
                    m_ScanIndex++;
                    return "}";
                }
                else if (c == ' ')
                {
                    // After a bare "else", the line ends unless the next word is "if". For "else
                    // if" the whitespace between them is skipped and not copied, so the two words
                    // are joined in one line.
                    if (string.Compare(rst.ToString(), "else", true) == 0)
                    {
                        SeekTo();
                        if (string.Compare(this.m_ScriptText, m_ScanIndex, "if", 0, 2, true) != 0)
                        {
                            return rst.ToString();
                        }
                    }
                    else
                    {
                        c = SeekNext();
                        rst.Append(c);
                        while (HasMore())
                        {
                            if (this.m_ScriptText[m_ScanIndex] != ' ')
                            {
                                break;
                            }
                            c = SeekNext();
                            rst.Append(c);
                        }
                        if (!HasMore())
                        {
                            if (rst.Length > 0)
                            {
                                return rst.ToString();
                            }
                            return null;
                        }
                        if (AllDelmit.IndexOf(this.m_ScriptText[m_ScanIndex]) < 0 && AllDelmit.IndexOf(c) < 0)
                        {
                            rst.Append(' ');
                        }
                    }
                }
                else if (c == ';' || c == '\r' || c == '\n')
                {
                    // Consumes the terminator and any following characters at or below space.
                    // Empty lines and runs of semicolons produce nothing, and scanning continues
                    // until some text has been collected.
                    SeekNext();
                    while (HasMore())
                    {
                        if (m_ScriptText[m_ScanIndex] > ' ')
                        {
                            break;
                        }
                        SeekNext();
                    }
                    if (rst.Length != 0)
                    {
                        return rst.ToString();
                    }
                }
                else
                {
                    rst.Append(SeekNext());
                }
            }
            // Reached only when the text runs out; the collected tail is trimmed, and an empty
            // result becomes null, which tells BuildScriptLineList to stop.
            string s = rst.ToString().Trim();
            if (s.Length > 0)
            {
                return s;
            }
            return null;
        }

        public bool HasMore()
        {
            if (this.m_ScanIndex < this.m_ScriptText.Length)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Skips every character whose code is at or below space, which includes tabs, CR, LF and
        /// other control characters.
        /// </summary>
        public void SeekTo()
        {
            if (m_ScanIndex >= m_ScriptText.Length)
            {
                return;
            }
            while (HasMore() && this.m_ScriptText[m_ScanIndex] <= ' ')
            {
                m_ScanIndex++;
            }
        }

        /// <summary>
        /// Stops on the first pdel without consuming it, or at the end of the text if pdel never
        /// appears.
        /// </summary>
        public void SeekTo(char pdel)
        {
            if (m_ScanIndex >= m_ScriptText.Length)
            {
                return;
            }
            while (this.m_ScriptText[m_ScanIndex] != pdel)
            {
                m_ScanIndex++;
                if (!HasMore())
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the character under the cursor and then advances. There is no bounds check, so
        /// callers test HasMore first.
        /// </summary>
        public char SeekNext()
        {
            return this.m_ScriptText[this.m_ScanIndex++];
        }

        public char SeekNext(int off)
        {
            char c = this.m_ScriptText[this.m_ScanIndex];
            m_ScanIndex += off;
            return c;
        }

        /// <summary>
        /// Case-insensitive match at the cursor. Only on a match is the cursor moved past name, so
        /// callers can test several names in turn.
        /// </summary>
        public bool IsFunc(string name)
        {
            if (string.Compare(this.m_ScriptText, this.m_ScanIndex, name, 0, name.Length, true) == 0)
            {
                this.m_ScanIndex += name.Length;
                return true;
            }
            return false;
        }

        public string GetSubString(string pdel)
        {
            while (HasMore())
            {
                if (this.m_ScriptText[this.m_ScanIndex] > ' ')
                {
                    break;
                }
                this.m_ScanIndex++;
            }
            string rstdata;
            char[] pchar = pdel.ToCharArray();
            int ks = this.m_ScriptText.IndexOfAny(pchar, this.m_ScanIndex);
            if (ks >= m_ScanIndex)
            {
                rstdata = this.m_ScriptText.Substring(this.m_ScanIndex, ks - m_ScanIndex);
                this.m_ScanIndex = ks;
            }
            else
            {
                rstdata = this.m_ScriptText.Substring(this.m_ScanIndex);
                this.m_ScanIndex = this.m_ScriptText.Length;
            }
            while (HasMore() && this.m_ScriptText[m_ScanIndex] <= ' ')
            {
                this.m_ScanIndex++;
            }
            return rstdata.Trim();
        }

        /// <summary>
        /// Everything from the cursor to the end, which the caller then evaluates.
        /// </summary>
        public string GetUnparseScriptText()
        {
            return this.m_ScriptText.Substring(m_ScanIndex);
        }
    }
}

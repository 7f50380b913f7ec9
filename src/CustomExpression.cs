using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MelraBex
{
    /// <summary>
    /// Token list of one script expression. There is no token for parentheses: every level of
    /// them raises m_Priority by DEPTHSTEP, so inner parts and call arguments reduce first.
    /// </summary>
    public class CustomExpression : List<ExpressionItem>
    {
        private const int DEPTHSTEP = 20;
        private const int UNARYMINUS = 9;
        private const int CALL = 10;

        public CustomExpression(string expression)
        {
            if (expression != null)
            {
                Tokenize(expression);
            }
        }

        // out of range gives an empty NAME token, which no operator takes as a value
        public new ExpressionItem this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                {
                    ExpressionItem empty = new ExpressionItem();
                    empty.m_TokenType = TOKENTYPE.NAME;
                    return empty;
                }
                return base[index];
            }
        }

        private void AddToken(TOKENTYPE type, string name, object value, int priority)
        {
            ExpressionItem item = new ExpressionItem();
            item.m_TokenType = type;
            item.m_TokenName = name;
            item.m_TokenValue = value;
            item.m_Priority = priority;
            Add(item);
        }

        private static int OperatorLevel(TOKENTYPE type)
        {
            switch (type)
            {
                case TOKENTYPE.RETURN: return 1;
                case TOKENTYPE.SETVALUE: return 2;
                case TOKENTYPE.LOGICALOR: return 3;
                case TOKENTYPE.LOGICALAND: return 4;
                case TOKENTYPE.EQUALSIGN:
                case TOKENTYPE.NOTEQUALSIGN: return 5;
                case TOKENTYPE.LESSSIGN:
                case TOKENTYPE.LESSEQUALSIGN:
                case TOKENTYPE.GREATSIGN:
                case TOKENTYPE.GREATEQUALSIGN: return 6;
                case TOKENTYPE.PLUS:
                case TOKENTYPE.SUBTRACT: return 7;
                default: return 8;
            }
        }

        private static bool IsNameChar(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '.' || c == '@' || c == '$' || c == '#';
        }

        private void Tokenize(string text)
        {
            Stack<bool> parens = new Stack<bool>();   // true = call parenthesis
            bool expectOperand = true;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                int depth = parens.Count * DEPTHSTEP;
                if (c == '"')
                {
                    StringBuilder sb = new StringBuilder();
                    i++;
                    while (i < text.Length && text[i] != '"')
                    {
                        if (text[i] == '\\' && i + 1 < text.Length && text[i + 1] == '"')
                        {
                            i++;
                        }
                        sb.Append(text[i++]);
                    }
                    i++;
                    AddToken(TOKENTYPE.VALUE, null, sb.ToString(), 0);
                    expectOperand = false;
                }
                else if (IsNameChar(c) || (c == '-' && expectOperand && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    int start = i++;
                    while (i < text.Length && IsNameChar(text[i]))
                    {
                        i++;
                    }
                    string word = text.Substring(start, i - start);
                    int next = i;
                    while (next < text.Length && text[next] <= ' ')
                    {
                        next++;
                    }
                    int ival;
                    long lval;
                    double dval;
                    expectOperand = false;
                    if (string.Compare(word, "return", true) == 0)
                    {
                        AddToken(TOKENTYPE.RETURN, null, null, depth + OperatorLevel(TOKENTYPE.RETURN));
                        expectOperand = true;
                    }
                    else if (string.Compare(word, "True", true) == 0 || string.Compare(word, "False", true) == 0)
                    {
                        AddToken(TOKENTYPE.VALUE, null, char.ToUpper(word[0]) + word.Substring(1).ToLower(), 0);
                    }
                    else if (char.IsDigit(word[0]) || word[0] == '-' || word[0] == '.')
                    {
                        if (int.TryParse(word, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out ival))
                        {
                            AddToken(TOKENTYPE.VALUE, null, ival, 0);
                        }
                        else if (long.TryParse(word, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out lval))
                        {
                            AddToken(TOKENTYPE.VALUE, null, lval, 0);
                        }
                        else if (double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out dval))
                        {
                            AddToken(TOKENTYPE.VALUE, null, dval, 0);
                        }
                        else
                        {
                            AddToken(TOKENTYPE.NAME, word, word, 0);
                        }
                    }
                    else if (next < text.Length && text[next] == '(')
                    {
                        AddToken(TOKENTYPE.FUNCTION, null, word, depth + CALL);
                        AddToken(TOKENTYPE.FUNCTIONBEG, null, null, 0);
                        parens.Push(true);
                        expectOperand = true;
                        i = next + 1;
                    }
                    else if (word[0] == '@')
                    {
                        // @item stays a name: functions such as SUM get the bare lower-case name
                        AddToken(TOKENTYPE.NAME, word, word.Substring(1).ToLower(), 0);
                    }
                    else
                    {
                        AddToken(TOKENTYPE.NAME, word, word, 0);
                    }
                }
                else if (c == '(')
                {
                    parens.Push(false);
                    expectOperand = true;
                    i++;
                }
                else if (c == ')')
                {
                    if (parens.Count > 0 && parens.Pop())
                    {
                        AddToken(TOKENTYPE.FUNCTIONEND, null, null, 0);
                    }
                    expectOperand = false;
                    i++;
                }
                else if (c == ',')
                {
                    expectOperand = true;
                    i++;
                }
                else if ("+-*/%=!<>&|".IndexOf(c) >= 0)
                {
                    string two = i + 1 < text.Length ? text.Substring(i, 2) : "";
                    TOKENTYPE type;
                    int len = 2;
                    if (two == "==") type = TOKENTYPE.EQUALSIGN;
                    else if (two == "!=") type = TOKENTYPE.NOTEQUALSIGN;
                    else if (two == "<=") type = TOKENTYPE.LESSEQUALSIGN;
                    else if (two == ">=") type = TOKENTYPE.GREATEQUALSIGN;
                    else if (two == "&&") type = TOKENTYPE.LOGICALAND;
                    else if (two == "||") type = TOKENTYPE.LOGICALOR;
                    else
                    {
                        len = 1;
                        switch (c)
                        {
                            case '+': type = TOKENTYPE.PLUS; break;
                            case '-': type = TOKENTYPE.SUBTRACT; break;
                            case '*': type = TOKENTYPE.MULTIPLICATION; break;
                            case '/': type = TOKENTYPE.DIVISION; break;
                            case '%': type = TOKENTYPE.REMAINDER; break;
                            case '=': type = TOKENTYPE.SETVALUE; break;
                            case '<': type = TOKENTYPE.LESSSIGN; break;
                            case '>': type = TOKENTYPE.GREATSIGN; break;
                            default: i++; continue;
                        }
                    }
                    i += len;
                    if (expectOperand && type == TOKENTYPE.PLUS)
                    {
                        continue;
                    }
                    if (expectOperand && type == TOKENTYPE.SUBTRACT)
                    {
                        // -x is read as (0 - x), bound tighter than any binary operator
                        AddToken(TOKENTYPE.VALUE, null, 0, 0);
                        AddToken(TOKENTYPE.SUBTRACT, null, null, depth + UNARYMINUS);
                        continue;
                    }
                    AddToken(type, null, null, depth + OperatorLevel(type));
                    expectOperand = true;
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// First token to reduce: an assignment anywhere comes first (the caller then runs the
        /// text as a statement), else the operator of highest priority.
        /// </summary>
        public int ScanPriority()
        {
            for (int i = 0; i < Count; i++)
            {
                if (base[i].m_TokenType == TOKENTYPE.SETVALUE)
                {
                    return i;
                }
            }
            return GetHighPriority();
        }

        /// <summary>
        /// Leftmost operator, call or return of highest priority; -1 when none is left.
        /// </summary>
        public int GetHighPriority()
        {
            int index = -1;
            for (int i = 0; i < Count; i++)
            {
                ExpressionItem item = base[i];
                if (item.m_TokenType == TOKENTYPE.NAME || item.m_TokenType == TOKENTYPE.VALUE
                    || item.m_TokenType == TOKENTYPE.FUNCTIONBEG || item.m_TokenType == TOKENTYPE.FUNCTIONEND)
                {
                    continue;
                }
                if (index < 0 || item.m_Priority > base[index].m_Priority)
                {
                    index = i;
                }
            }
            return index;
        }

        /// <summary>
        /// Value left after the reduction: the first value or name token, e.g. of [RETURN, VALUE].
        /// </summary>
        public object GetFinalValue()
        {
            foreach (ExpressionItem item in this)
            {
                if (item.m_TokenType == TOKENTYPE.VALUE || item.m_TokenType == TOKENTYPE.NAME)
                {
                    return item.m_TokenValue;
                }
            }
            return null;
        }
    }
}

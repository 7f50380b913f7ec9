/*
 * Executes one parsed script statement for a ScriptBase interpreter by dispatching on its leading
 * keyword. ScriptParse handles if, while, return and var itself and hands set, and any other
 * statement, to ScriptBase.ScriptCommandParser. The if and while handlers evaluate conditions
 * through ScriptBase.RenderingExpression and run nested blocks from m_LineList through
 * ScriptBase.ScriptExecute. A return stores its value on ScriptBase and sets m_ResultCode to 1,
 * which the while loop checks so it can stop early.
 */
using System;

namespace MelraBex
{
    public class ScriptParser : ScriptText
    {
        public ScriptBase m_ScriptBase;
        public ScriptParser(ScriptBase sb, ScriptText scripttext)
            : base(scripttext)
        {
            m_ScriptBase = sb;
        }
        public void ScriptParse()
        {
            // Keywords are tested in this order, and the first one that matches handles the
            // statement.
            if (IsFunc("set "))
            {
                m_ScriptBase.ScriptCommandParser(this);
                return;
            }
            if (IsFunc("if "))
            {
                Script_IF_Command(GetUnparseScriptText());
                return;
            }
            if (IsFunc("while "))
            {
                Script_WHILE_Command(GetUnparseScriptText());
                return;
            }
            if (IsFunc("return "))
            {
                m_ScriptBase.m_Result = m_ScriptBase.RenderingExpression(GetUnparseScriptText());
                m_ScriptBase.m_ResultCode = 1;
                return;
            }
            if (IsFunc("var "))
            {
                SeekTo();
                // The variable name ends at the first ';', space or '=' and is stripped of
                // punctuation before use.
                string name = GetSubString("; =");
                name = WebPageLib.RemovePunctuation(name);
                if (IsFunc("="))
                {
                    object obj = m_ScriptBase.RenderingExpression(GetUnparseScriptText());
                    // A DataContainer result goes through SetDataContainer and any other value,
                    // null included, through AddItem. A var without '=' is declared with an empty
                    // string.
                    if (obj != null && obj is DataContainer)
                    {
                        DataContainer datacontainer = (DataContainer)obj;
                        m_ScriptBase.m_PageDataSet.SetDataContainer(name, datacontainer);
                    }
                    else
                    {
                        m_ScriptBase.m_PageDataSet.AddItem(name, obj);
                    }
                }
                else
                {
                    m_ScriptBase.m_PageDataSet.AddItem(name, "");
                }
                return;
            }

            m_ScriptBase.ScriptCommandParser(this);
        }
        public virtual void Script_WHILE_Command(String text)
        {
            // m_LineList[0] holds the loop body; without a body the condition is never evaluated.
            if (m_LineList == null || m_LineList.Count < 1)
            {
                return;
            }
            int count = 0;
            ScriptLineList sl;
            object obj = m_ScriptBase.RenderingExpression(text);
            while(ExpressionItem.IsObjectMatched(obj, "True"))
            {
                // The guard is checked before the increment, so the body runs at most 501 times;
                // the next true condition after that throws ScriptException.
                if (count > 500)
                {
                    throw new ScriptException("发现 表达式死循环!", ExceptionErrorCode.SCRIPT_ERROR);
                }
                count++;
                sl = m_LineList[0];
                // The body is reset before every run so that the same block can be executed again.
                sl.Reset();
                m_ScriptBase.ScriptExecute(sl);
                if (m_ScriptBase.m_ResultCode == 1)
                {
                    return;
                }
                obj = m_ScriptBase.RenderingExpression(text);
            }
        }
        public virtual void Script_IF_Command(String text)
        {
            if (m_LineList == null || m_LineList.Count < 1)
            {
                return;
            }            
            ScriptLineList sl;
            if (ExpressionItem.IsObjectMatched(m_ScriptBase.RenderingExpression(text), "True"))
            {
                // Entry 0 is the then-block. Later entries are tried in order: an elseif entry
                // runs only if its own condition holds, and the first entry that is not an elseif
                // acts as the else block and runs unconditionally. At most one block runs.
                sl = m_LineList[0];
                m_ScriptBase.ScriptExecute(sl);
                return;
            }
            int i = 1;
            while (i < m_LineList.Count)
            {
                sl = m_LineList[i++];
                if (sl.m_ScriptText.IsFunc("elseif"))
                {
                    if (ExpressionItem.IsObjectMatched(m_ScriptBase.RenderingExpression(sl.m_ScriptText.GetUnparseScriptText()), "True"))
                    {
                        m_ScriptBase.ScriptExecute(sl);
                        return;
                    }
                }
                else
                {
                    m_ScriptBase.ScriptExecute(sl);
                    return;
                }
            }
        }
    }

}

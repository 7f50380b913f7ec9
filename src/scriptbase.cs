/*
 * Runs a parsed script line by line against a PageDataSet. ScriptExecute walks a ScriptLineList
 * and hands each line to a new ScriptParser built on this instance. ScriptCommandParser handles
 * one line: a Return( call, an assignment to a field, or an expression to render. A Return sets
 * m_ResultCode to 1, which ends ScriptExecute's loop and makes RenderingExpression return the
 * stored result. ScriptExceptions are given the failing line's text as their source before being
 * rethrown.
 */
using System;

namespace MelraBex
{
    public class ScriptBase
    {
        public PageDataSet m_PageDataSet;
        /// <summary>
        /// Holds the value of the last Return; it is passed to FinalizeReturnObject when execution
        /// ends.
        /// </summary>
        public object m_Result;		// return value
        public int m_ResultCode;
        public ScriptBase(PageDataSet theDataIemlist)
        {
            m_PageDataSet = theDataIemlist;
        }
	
        /// <summary>
        /// Tries the line as a Return first, then as "name = expression", and falls back to
        /// rendering the whole line. Dotted names take the last two segments as entity and field,
        /// so "a.b.c = 1" sets field c on entity b.
        /// </summary>
        public virtual object ScriptCommandParser(ScriptText theScriptText)
        {
            try
            {
                // IsFunc moves past "Return(", so everything after it is evaluated.
                if (theScriptText.IsFunc("Return("))
                {
                    m_Result = m_PageDataSet.RenderingExpression(theScriptText.GetUnparseScriptText());
                    m_ResultCode = 1;
                }
                else
                {
                    object rstvalue;
                    // set field
                    theScriptText.SeekTo();
                    // Stops at the first operator, semicolon or space, and leaves the cursor on
                    // the "=" when the line is an assignment: "x = 1" gives "x".
                    string FldNam = theScriptText.GetSubString("+-*/; =");

                    FldNam = WebPageLib.RemovePunctuation(FldNam);
                    if (FldNam != null && FldNam.Length > 0 && theScriptText.IsFunc("="))
                    {
                        rstvalue = m_PageDataSet.RenderingExpression(theScriptText.GetUnparseScriptText());

                        // A list result is reduced to the display text of its first item; if that
                        // fails, the list itself is stored.
                        if (rstvalue is FormDataList)
                        {
                            try
                            {
                                rstvalue = ((FormDataList)rstvalue)[0].Display();
                            }
                            catch (Exception)
                            {
                            }
                        }
                        DataContainer dataContainer;
                        // A dictionary value is stored on the entity's data container and the call
                        // returns an empty string.
                        if (FldNam.IndexOf(".") > 0)
                        {
                            string[] words = FldNam.Split('.');
                            string fldName = words[words.Length - 1];
                            string entityName = words[words.Length - 2];
                            if (rstvalue is DocumentsObjectDictionary)
                            {
                                dataContainer = m_PageDataSet.GetDataContainer(entityName);
                                if (dataContainer != null)
                                {
                                    dataContainer.m_Properties.AddItem(fldName, rstvalue);
                                }
                                return "";
                            }
                            GMSModule moduleCtrlInfo = m_PageDataSet.GetModuleControlInfo(entityName);
                            // For a module that is not one-to-many, the value goes to the page's
                            // base info under the field name alone.
                            if (moduleCtrlInfo != null && !moduleCtrlInfo.m_OneToMany)
                            {
                                m_PageDataSet.SetBaseInfo(fldName, rstvalue);
                                return rstvalue;
                            }
                            dataContainer = m_PageDataSet.GetDataContainer(entityName);
                            if (dataContainer != null)
                            {
                                dataContainer.m_Properties.AddItem(fldName, rstvalue);
                            }
                        }
                        else
                        {
                            // Names without a dot are stored directly on the page data set.
                            m_PageDataSet.AddItem(FldNam, rstvalue);
                            return rstvalue;
                        }
                    }
                    else
                    {
                        // render text
                        rstvalue = m_PageDataSet.RenderingExpression(theScriptText.m_ScriptText);
                        // Reached when the line is not an assignment, for example when it is a
                        // bare expression.
                        return rstvalue;
                    }
                }
            }
            catch (ScriptException rstex)
            {
                rstex.SetErrorSource(theScriptText.m_ScriptText);
                throw (rstex);
            }
            catch (Exception)
            {
                throw;
            }
            return (null);
        }

        /// <summary>
        /// Once a Return has run, every later evaluation gives the returned value instead of
        /// rendering scripttext.
        /// </summary>
        public object RenderingExpression(string scripttext)
        {
            if (m_ResultCode == 1)
            {
                return m_Result;
            }
            return m_PageDataSet.RenderingExpression(scripttext);
        }


        /// <summary>
        /// Continues from the list's current cursor and stops at the end of the list or right after
        /// a Return, leaving the cursor after that line.
        /// </summary>
        public object ScriptExecute(ScriptLineList TheScriptList)
        {
            while (m_ResultCode == 0 && TheScriptList.HasNext())
            {
                ScriptParser sp = new ScriptParser(this, TheScriptList.Next());
                try
                {
                    sp.ScriptParse();
                }
                catch (ScriptException rstex)
                {
                    rstex.SetErrorSource(sp.m_ScriptText);
                    throw (rstex);
                }
            }
            // Runs even when no Return executed, in which case m_Result is still null.
            m_PageDataSet.FinalizeReturnObject(m_Result);
            return m_Result;
        }
    }
}

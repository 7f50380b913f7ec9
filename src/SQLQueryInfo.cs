/*
 * Represents search conditions as a list of column terms and turns them into SQL WHERE fragments,
 * in-memory match checks, date ranges or filter objects. Each SQLQueryTerm holds a column name,
 * one or two bound values, a match mode and a column type code. The type code decides how values
 * are quoted, and the match mode decides the operator. SQLQueryInfo is a list of these terms plus
 * sort, paging, scroll and cache state. GetQueryString writes each enabled, non-empty term's
 * column name followed by that term's MathExpression output, groups them in one parenthesised
 * block, and then lets subclasses append more through AdditionalCondition. A range is given either
 * as "from|to" in m_Term alone or as separate m_Term and m_TermTo, and each range-handling member
 * checks for the pipe form first.
 */
using System;
using System.Collections.Generic;
using System.Data.OracleClient;
using System.Text;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using System.Diagnostics;
namespace MelraBex
{
	/// <summary>
	/// One search condition on one column, keyed by m_Index so it can be found through
	/// IKeyObject.Key and through the SQLQueryInfo string indexer.
	/// </summary>
	[Serializable]

    [DebuggerDisplay("Index={m_Index}, Term={m_Term}, To={m_TermTo}")]
    public class SQLQueryTerm : IKeyObject
	{
		/// <summary>
		/// The value, or the lower bound of a range. For RANGE it may also hold "from|to" while
		/// m_TermTo stays empty, and either side of the pipe may be blank to leave that side open.
		/// </summary>
		public string m_Term="";
		/// <summary>
		/// Upper bound for a RANGE written as two separate values; it stays empty for the pipe
		/// form.
		/// </summary>
		public string m_TermTo="";
		public string m_Index="";   //FieldName or IndexName
		/// <summary>
		/// Connector text placed before this term by GetQueryString when it is not the first
		/// written term; an empty value means AND.
		/// </summary>
		public string m_Relation="";
		/// <summary>
		/// Set together with m_IndexColumnValue only by SetIndexName, for keyword terms; it is
		/// otherwise unset.
		/// </summary>
		public string m_IndexColumnName;
		public int m_IndexColumnValue=0;
		public MATCHOPERATES m_Match;
		/// <summary>
		/// Column type code from COLUMNTYPE, stored as a short. Term, TermTo and the range branches
		/// use it to choose quoting and parsing.
		/// </summary>
		public short m_DataType;
		/// <summary>
		/// Disabled terms stay in the list but are skipped by GetQueryString.
		/// </summary>
		public bool m_Disable;

		public string Key
		{
			get
			{
				return(m_Index);
			}
		}

		/// <summary>
		/// Defaults to a text column with the PREFIX match mode and empty values, so IsTermEmpty
		/// reports true until m_Index and m_Term are filled.
		/// </summary>
		public SQLQueryTerm( )
		{
			m_IndexColumnValue = 0;
			m_Index="";
			m_Term="";
			m_TermTo="";
			m_Relation="";
			m_Match = MATCHOPERATES.PREFIX;
			m_DataType = (short)COLUMNTYPE._NVARCHAR;
		}


		/// <summary>
		/// Text longer than 25 characters is dropped (set to "") when it matches Utils.RegexTags,
		/// and anything over 100 characters is always dropped. For example, a 40-character string
		/// is kept unless it matches the regex. txt must not be null, because its Length is read
		/// first. A null relation becomes "".
		/// </summary>
		public SQLQueryTerm(string idx, string txt, string relation, MATCHOPERATES match)
		{
			SetIndexName( idx);

			if( txt.Length > 25)
			{
				if( Utils.RegexTags.IsMatch( txt))
				{
					txt = "";
				}
				else if( txt.Length > 100)
				{
					txt = "";
				}

			}
			m_Term = txt;
			m_TermTo="";
			m_Relation=relation;
			if( m_Relation == null)
			{
				m_Relation = "";
			}
			m_Match=match;
			m_DataType = (short)COLUMNTYPE._NVARCHAR;
		}

		/// <summary>
		/// Two-value range with an explicit column type. A null upper bound is stored as "" so
		/// later Length checks do not fail.
		/// </summary>
		public SQLQueryTerm(string idx, string txt1, string txt2, short dtype)
		{
			SetIndexName( idx);

			m_Term = txt1;
			m_TermTo = txt2;
			if( m_TermTo == null)
				m_TermTo = "";
			m_Relation = "";
			m_Match = MATCHOPERATES.RANGE;
			m_DataType = dtype;
		}
		public SQLQueryTerm(string idx, string txt1, string txt2)
		{
			SetIndexName( idx);

			m_Term = txt1;
			m_TermTo = txt2;
			if( m_TermTo == null)
				m_TermTo = "";
			m_Relation = "";
			m_Match = MATCHOPERATES.RANGE;
			m_DataType = (short)COLUMNTYPE._NVARCHAR;
		}
		/// <summary>
		/// Integer range. An upper bound of zero or less leaves m_TermTo empty, which makes the
		/// range open-ended above. For example, (idx, 5, 0) gives only "&gt;=5".
		/// </summary>
		public SQLQueryTerm(string idx, int intfrom, int intto)
		{
			SetIndexName( idx);

			m_Term = intfrom.ToString();
			if( intto > 0)
				m_TermTo = intto.ToString();
			m_Relation = "";
            m_Match = MATCHOPERATES.RANGE;
			m_DataType = (short)COLUMNTYPE._INT;
		}

		/// <summary>
		/// Exact integer match. ABSOLUTE is not one of the modes MathExpression tests by name, so
		/// this term reaches the final "=" branch.
		/// </summary>
		public SQLQueryTerm(string idx, int txt1)
		{
			SetIndexName( idx);

			m_Term = txt1.ToString();
			m_Relation="";
			m_Match=MATCHOPERATES.ABSOLUTE;
			m_DataType = (short)COLUMNTYPE._INT;
		}
		/// <summary>
		/// Decimal range stored with the _MONEY type. As with the int version, an upper bound of
		/// zero or less means no upper limit. Values use the current culture's ToString, and
		/// NumericTerm later parses them with the invariant culture.
		/// </summary>
		public SQLQueryTerm(string idx, double floatfrom, double floatto)
		{
			SetIndexName( idx);

			m_Term = floatfrom.ToString();
			if( floatto > 0)
				m_TermTo = floatto.ToString();
			m_Relation = "";
            m_Match = MATCHOPERATES.RANGE;
			m_DataType = (short)COLUMNTYPE._MONEY;
		}

		/// <summary>
		/// Copy constructor that copies every field, including the keyword column pair and the
		/// disabled flag.
		/// </summary>
		public SQLQueryTerm(SQLQueryTerm rhs)
		{
			this.m_Term=rhs.m_Term;
			this.m_TermTo=rhs.m_TermTo;
			this.m_Index=rhs.m_Index;
			this.m_Relation=rhs.m_Relation;
			this.m_IndexColumnValue=rhs.m_IndexColumnValue;
			this.m_IndexColumnName=rhs.m_IndexColumnName;
			this.m_Disable=rhs.m_Disable;
			m_Match=rhs.m_Match;
			m_DataType = rhs.m_DataType;
		}

		/// <summary>
		/// If idx converts to a positive number, the term becomes a keyword lookup: m_Index is set
		/// to "Keyword", and the number is stored as the ItemID value, which GetQueryString writes
		/// as an extra "AND ItemID=n" inside parentheses. Otherwise idx is taken as the column
		/// name.
		/// </summary>
		public void SetIndexName( string idx)
		{
			m_IndexColumnValue = WebPageLib.ConvertToInt32( idx);
			if( m_IndexColumnValue > 0)
			{
				m_IndexColumnName = "ItemID";
				m_Index = "Keyword";
			}
			else
				m_Index = idx;
		}

		/// <summary>
		/// Accepts only an optional sign, digits and a decimal point, in the invariant culture.
		/// Thousands separators, exponents and surrounding spaces fail, and an empty string is
		/// never numeric.
		/// </summary>
		private static bool IsNumericLiteral( string s)
		{
			decimal d;
			return( s.Length > 0 && decimal.TryParse( s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out d));
		}

		/// <summary>
		/// Emits a number without quotes when the value, after removing single quotes and trimming,
		/// parses as a numeric literal. For example, "'12.5'" gives 12.5 and "-3" gives -3.
		/// Anything else, such as "1,000" or "", is quoted with its inner quotes doubled, giving
		/// '1,000' or ''.
		/// </summary>
		private static string NumericTerm( string s)
		{
			string v = s.Replace( "'", "");
			if( IsNumericLiteral( v.Trim()))
				return( v);
			return( "'" + s.Replace( "'", "''") + "'");
		}

		/// <summary>
		/// Builds the body of an IN list from comma-separated text. Numeric items go in bare. Other
		/// items lose a leading N and one pair of surrounding quotes, with doubled quotes
		/// collapsed, and are then re-escaped and wrapped in quotePrefix...'. For example, 1,
		/// 'a''b', N'x', y with prefix N' becomes 1,N'a''b',N'x',N'y'. An item cannot contain a
		/// comma, because splitting happens first.
		/// </summary>
		private static string ValueList( string list, string quotePrefix)
		{
			StringBuilder sb = new StringBuilder();
			foreach( string raw in list.Split( new char[]{','}))
			{
				string item = raw.Trim();
				if( sb.Length > 0)
					sb.Append( ",");
				if( IsNumericLiteral( item))
				{
					sb.Append( item);
					continue;
				}
				if( item.StartsWith( "N'"))
					item = item.Substring( 1);
				if( item.Length >= 2 && item.StartsWith( "'") && item.EndsWith( "'"))
					item = item.Substring( 1, item.Length - 2).Replace( "''", "'");
				sb.Append( quotePrefix).Append( item.Replace( "'", "''")).Append( "'");
			}
			return( sb.ToString());
		}

		/// <summary>
		/// Applies the same quote and N-prefix stripping as ValueList, then compares each item
		/// ordinally with value. It has no numeric shortcut, and value itself is not trimmed, so "
		/// 5" does not match the item 5.
		/// </summary>
		private static bool ListContains( string list, string value)
		{
			foreach( string raw in list.Split( new char[]{','}))
			{
				string item = raw.Trim();
				if( item.StartsWith( "N'"))
					item = item.Substring( 1);
				if( item.Length >= 2 && item.StartsWith( "'") && item.EndsWith( "'"))
					item = item.Substring( 1, item.Length - 2).Replace( "''", "'");
				if( string.CompareOrdinal( item, value) == 0)
					return( true);
			}
			return( false);
		}

		/// <summary>
		/// クエリーの加工
		/// </summary>
		public string Term
		{
			get
			{
                // Text types are checked before the numeric threshold, so they always get N'...'
                // quoting whatever their code. Other codes below 20 go through NumericTerm, and
                // the rest are plain single-quoted.
                if (m_DataType == (int)COLUMNTYPE._NTEXT || m_DataType == (int)COLUMNTYPE._NVARCHAR)
                {
                    return "N'" + m_Term.Replace("'", "''") + "'";
                }
				else if( m_DataType < 20 )
				{
					return( NumericTerm( m_Term));
				}
				else
				{
					return( "'" + m_Term.Replace( "'", "''") + "'");
				}
			}
		}
		/// <summary>
		/// Same quoting rules as Term, applied to the upper bound.
		/// </summary>
		public string TermTo
		{
			get
			{
                if (m_DataType == (int)COLUMNTYPE._NTEXT || m_DataType == (int)COLUMNTYPE._NVARCHAR)
                {
                    return "N'" + m_TermTo.Replace("'", "''") + "'";
                }
				else if( m_DataType < 20 )
				{
					return( NumericTerm( m_TermTo));
				}
				else
				{
					return( "'" + m_TermTo.Replace( "'", "''") + "'");
				}
			}
		}
		/// <summary>
		/// Like Term but without the N prefix for text types.
		/// </summary>
		public string NoneUnicodeTerm
		{
			get
			{
				if( m_DataType < 20 )
				{
					return( NumericTerm( m_Term));
				}
				else
				{
					return( "'" + m_Term.Replace( "'", "''") + "'");
				}
			}
		}
		public string NoneUnicodeTermTo
		{
			get
			{
				if( m_DataType < 20 )
				{
					return( NumericTerm( m_TermTo));
				}
				else
				{
					return( "'" + m_TermTo.Replace( "'", "''") + "'");
				}
			}
		}

		public int IntTerm1
		{
			get
			{
				return( WebPageLib.ConvertToInt32( m_Term));
			}
		}
		public int IntTerm2
		{
			get
			{
				return( WebPageLib.ConvertToInt32( m_TermTo));
			}
		}

		public string sTermTo
		{
			get
			{
				return( Utils.BuildSearchString( m_TermTo));
			}
		}
		public string sTerm
		{
			get
			{
				return( Utils.BuildSearchString( m_Term));
			}
		}

		/// <summary>
		/// クエリー式の作成
		/// </summary>
		public string MathExpression( string prefix)
		{
			StringBuilder qTemp = new StringBuilder();
			int count = 0;

			if( m_Match == MATCHOPERATES.RANGE)
			{
				// Pipe form. Because m_Term contains a pipe, Split always yields at least two
				// elements, and text after a second pipe is ignored. Both sides blank is an error.
				if( m_TermTo.Length == 0 && m_Term.IndexOf( "|") >=0)
				{
					string[] sVals = m_Term.Split( new char[]{'|'});
					if( sVals[0].Length == 0 && sVals[1].Length == 0)
						throw new SearchException( ConstLabel.GetLabel(ConstLabel.LABEL.INVALIDSEARCHTREM ), m_Term, ExceptionErrorCode.DATATYPE_ERROR );
					if( sVals[0].Length > 0)
					{
						// Date bounds are parsed, and a parse failure becomes a SearchException.
						// The format label is chosen by whether the hour is non-zero, so a time
						// such as 00:30 takes the edit format.
						if( m_DataType == (int)COLUMNTYPE._DATE || m_DataType == (int)COLUMNTYPE._DATETIME)
						{
							try
							{
								DateTime dtm = DateTime.Parse( sVals[0]);
								qTemp.Append( ">='" );
								if( dtm.Hour > 0)
									qTemp.Append( dtm.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEFORMAT)));
								else
									qTemp.Append( dtm.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEEDITFMT)));
								qTemp.Append( "'" );
							}
							catch( Exception )
							{
								throw new SearchException( ConstLabel.GetLabel(ConstLabel.LABEL.INVALIDDATETIME), m_Term, ExceptionErrorCode.INVALID_DATETIME );
							}
						}
                        else if (m_DataType == (int)COLUMNTYPE._MONEY || m_DataType == (int)COLUMNTYPE._INT
                            || m_DataType == (int)COLUMNTYPE._SMALLINT || m_DataType == (int)COLUMNTYPE._BIGINT)
						{
							qTemp.Append( ">=");
							qTemp.Append( NumericTerm( sVals[0]));
						}
						else
						{
							qTemp.Append( ">=N'");
							qTemp.Append( sVals[0].Replace( "'", "''"));
							qTemp.Append( "'");
						}
						count ++;
					}
					if( sVals[1].Length > 0)
					{
						// Repeats the column for the second comparison. The prefix is added only
						// when m_Index has no dot after its first character. For example, Price
						// typed _INT with "10|20" and prefix "" gives ">=10 AND Price<=20".
						if( sVals[0].Length > 0 && count > 0)
						{
							qTemp.Append( " AND ");
							if( m_Index.IndexOf( ".") < 1)
								qTemp.Append( prefix);
							qTemp.Append( m_Index);
						}

						if( m_DataType == (int)COLUMNTYPE._DATE || m_DataType == (int)COLUMNTYPE._DATETIME)
						{
							try
							{
								// The upper date is moved forward one day and compared with "<",
								// so the whole final day is included, while numbers and text use
								// an inclusive "<=".
								DateTime dtm = DateTime.Parse( sVals[1]).AddDays(1);
								qTemp.Append( "<'" );
								if( dtm.Hour > 0)
									qTemp.Append( dtm.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEFORMAT)));
								else
									qTemp.Append( dtm.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEEDITFMT)));
								qTemp.Append( "'" );
							}
							catch( Exception )
							{
								throw new SearchException( ConstLabel.GetLabel(ConstLabel.LABEL.INVALIDDATETIME), m_Term, ExceptionErrorCode.INVALID_DATETIME );
							}
						}
                        else if (m_DataType == (int)COLUMNTYPE._MONEY || m_DataType == (int)COLUMNTYPE._INT
                             || m_DataType == (int)COLUMNTYPE._SMALLINT || m_DataType == (int)COLUMNTYPE._BIGINT)
                        {
							qTemp.Append( "<=");
							qTemp.Append( NumericTerm( sVals[1]));
						}
						else
						{
							qTemp.Append( "<=N'");
							qTemp.Append( sVals[1].Replace( "'", "''"));
							qTemp.Append( "'");
						}
						count ++;
					}

				}
				else   //比較演算子が含まれない?(不正)
				{
					// Two-value form. Only the _DATE type gets date formatting for the lower
					// bound, and the upper bound always uses TermTo. With only m_TermTo set, the
					// result is just "<=value" with no AND.
					if( m_Term != null && m_Term.Length > 0)
					{
						qTemp.Append( ">=");
						if( m_DataType == (int)COLUMNTYPE._DATE)
						{
							try
							{
								qTemp.Append( "'");
								
								DateTime dtm = DateTime.Parse( m_Term);
								if( dtm.Hour > 0)
									qTemp.Append( dtm.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEFORMAT)));
								else
									qTemp.Append( dtm.ToString(ConstLabel.GetLabel(ConstLabel.LABEL.DATETIMEEDITFMT)));
								qTemp.Append( "'");
							}
							catch( Exception )
							{
								throw new SearchException( ConstLabel.GetLabel(ConstLabel.LABEL.INVALIDDATETIME), m_Term, ExceptionErrorCode.INVALID_DATETIME );
							}
						}
						else
						{
							qTemp.Append( Term);
						}
						count ++;
					}
					if( m_TermTo != null && m_TermTo.Length > 0)
					{
						if( m_Term.Length > 0 && count > 0)
						{
							qTemp.Append( " AND ");
							if( m_Index.IndexOf( ".") < 1)
								qTemp.Append( prefix);
							qTemp.Append( m_Index);
						}
						qTemp.Append( "<=");
						qTemp.Append( TermTo);
						count ++;
					}
				}
			}
			else if( m_Match == 0)
			{
				qTemp.Append( " LIKE  N'");
				qTemp.Append( m_Term.Replace( "'", "''"));
				qTemp.Append( "%'");
			}
			else if( m_Match == MATCHOPERATES.SUFFIX)
			{
				qTemp.Append( " LIKE  N'%");
				qTemp.Append( m_Term.Replace( "'", "''"));
				qTemp.Append( "'");
			}
			else if( m_Match == MATCHOPERATES.MIDDLE)
			{
				qTemp.Append( " LIKE  N'%");
				qTemp.Append( m_Term.Replace( "'", "''"));
				qTemp.Append( "%'");
			}
			else if( m_Match == MATCHOPERATES.NOTEQUAL)
			{
				qTemp.Append( "<>");
				qTemp.Append( Term);
			}
			else if( m_Match == MATCHOPERATES.INCLUDE)
			{
				qTemp.Append( " in (");
				qTemp.Append( ValueList( m_Term, "N'"));
				qTemp.Append( ")");
			}
			else if( m_Match == MATCHOPERATES.EXCLUDE)
			{
				qTemp.Append( " not in (");
				qTemp.Append( ValueList( m_Term, "N'"));
				qTemp.Append( ")");
			}
			else if( m_Term == "[NULL]")
			{
				qTemp.Append( " IS NULL");
			}
			else
			{
				qTemp.Append( "=");
				qTemp.Append( Term);
			}
			return( qTemp.ToString());
		}
		/// <summary>
		/// Non-Unicode variant of MathExpression that omits the N prefix. Unlike MathExpression,
		/// the pipe form always quotes both sides as text, adds no day, never uses prefix, and
		/// returns "" instead of throwing when both sides are blank. The two-value form uses "="
		/// when only m_Term is set, and there is no "[NULL]" case.
		/// </summary>
		public string MathExpressionNoneUnicode
		{
			get
			{
				StringBuilder qTemp = new StringBuilder();
				int count = 0;

				if( m_Match == MATCHOPERATES.RANGE)
				{
					if( m_TermTo.Length == 0 && m_Term.IndexOf( "|") >=0)
					{
						string[] sVals = m_Term.Split( new char[]{'|'});
						if( sVals[0].Length > 0)
						{
							qTemp.Append( ">='");
							qTemp.Append( sVals[0].Replace( "'", "''"));
							qTemp.Append( "'");
							count ++;
						}
						if( sVals[1].Length > 0)
						{
							if( sVals[0].Length > 0 && count > 0)
							{
								qTemp.Append( " AND ");
								qTemp.Append( m_Index);
							}
							qTemp.Append( "<='");
							qTemp.Append( sVals[1].Replace( "'", "''"));
							qTemp.Append( "'");
							count ++;
						}
					}
					else  //比較演算子が含まれない?(不正)
					{
						if( !string.IsNullOrEmpty( m_Term))
						{
							if( string.IsNullOrEmpty( m_TermTo))
							{
								qTemp.Append( "=");
								qTemp.Append( NoneUnicodeTerm);
							}
							else
							{
								qTemp.Append( ">=");
								qTemp.Append( NoneUnicodeTerm);
							}
							count ++;
						}
						if( !string.IsNullOrEmpty( m_TermTo))
						{
							if( count > 0)
							{
								qTemp.Append( " AND ");
								qTemp.Append( m_Index);
							}
							qTemp.Append( "<=");
							qTemp.Append( NoneUnicodeTermTo);
							count ++;
						}
					}

				}
				else if( m_Match == 0)
				{
					qTemp.Append( " LIKE '");
					qTemp.Append( m_Term.Replace( "'", "''"));
					qTemp.Append( "%'");
				}
				else if( m_Match == MATCHOPERATES.SUFFIX)
				{
					qTemp.Append( " LIKE '%");
					qTemp.Append( m_Term.Replace( "'", "''"));
					qTemp.Append( "'");
				}
				else if( m_Match == MATCHOPERATES.MIDDLE)
				{
					qTemp.Append( " LIKE '%");
					qTemp.Append( m_Term.Replace( "'", "''"));
					qTemp.Append( "%'");
				}
				else if( m_Match == MATCHOPERATES.NOTEQUAL)
				{
					qTemp.Append( "<>");
					qTemp.Append( NoneUnicodeTerm);
				}
				else if( m_Match == MATCHOPERATES.INCLUDE)
				{
					qTemp.Append( " in (");
					qTemp.Append( ValueList( m_Term, "'"));
					qTemp.Append( ")");
				}
				else if( m_Match == MATCHOPERATES.EXCLUDE)
				{
					qTemp.Append( " not in (");
					qTemp.Append( ValueList( m_Term, "'"));
					qTemp.Append( ")");
				}
				else
				{
					qTemp.Append( "=");
					qTemp.Append( NoneUnicodeTerm);
				}
				return( qTemp.ToString());
			}
		}

		/// <summary>
		/// A term with no column counts as empty. A range is empty only when both bounds are empty,
		/// so "|" is not empty here even though MathExpression rejects it.
		/// </summary>
		public bool IsTermEmpty()
		{
			if( m_Index.Length == 0)
			{
				return true;
			}
			if( m_Match == MATCHOPERATES.RANGE)
			{
				if( m_Term.Length == 0 && m_TermTo.Length == 0)
				{
					return true;
				}
			}
			else if( m_Term.Length == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns null when the match mode is not RANGE, when both pipe sides are blank, or when a
		/// present bound fails to parse. In the pipe form, To is the upper date plus one day, or
		/// FormDataList.INVALIDDATETIME when open. In the two-value form, only m_Term is read and
		/// To is always INVALIDDATETIME.
		/// </summary>
		public DateTimeRange GetDatetImeRange()
		{
			DateTimeRange ret = new DateTimeRange();

			if( m_Match == MATCHOPERATES.RANGE)
			{
				if( m_TermTo.Length == 0 && m_Term.IndexOf( "|") >=0)
				{
					string[] sVals = m_Term.Split( new char[]{'|'});
					if( sVals[0].Length == 0 && sVals[1].Length == 0)
						return null;
					if( sVals[0].Length > 0)
					{
						try
						{
							ret.From = DateTime.Parse( sVals[0]);
						}
						catch( Exception )
						{
							return null;
						}
					}
					if( sVals[1].Length > 0)
					{
						try
						{
							ret.To = DateTime.Parse( sVals[1]).AddDays(1);
							return ret;
						}
						catch( Exception )
						{
							return null;
						}
					}
					else
					{
						ret.To = FormDataList.INVALIDDATETIME;
						return ret;
					}
				}
				else   //比較演算子が含まれない?(不正)
				{
					if( m_Term != null && m_Term.Length > 0)
					{
						try
						{
							ret.From = DateTime.Parse( m_Term);
							ret.To = FormDataList.INVALIDDATETIME;
							return ret;
						}
						catch( Exception )
						{
							return null;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// In-memory counterpart of MathExpression for a value already read as a string. It returns
		/// false at the first failed check and true otherwise.
		/// </summary>
		public bool IsMathed( string ColumnValue)
		{			
			int count = 0;

			if( m_Match == MATCHOPERATES.RANGE)
			{
				if( m_TermTo.Length == 0 && m_Term.IndexOf( "|") >=0)
				{
					string[] sVals = m_Term.Split( new char[]{'|'});
					if( sVals[0].Length == 0 && sVals[1].Length == 0)
						throw new SearchException( ConstLabel.GetLabel(ConstLabel.LABEL.INVALIDSEARCHTREM ), m_Term, ExceptionErrorCode.DATATYPE_ERROR );
					if( sVals[0].Length > 0)
					{
						if( m_DataType == (int)COLUMNTYPE._DATE  || m_DataType == (int)COLUMNTYPE._DATETIME)
						{
							DateTime valterm = Utils.GetObjectDateTimeValue( sVals[0]);
							DateTime valcolumn = Utils.GetObjectDateTimeValue( ColumnValue);
							// A date on either side whose year is before 1900, which is how an
							// unusable value from GetObjectDateTimeValue is treated here, makes
							// the value not match.
							if( valterm.Year < 1900 || valcolumn.Year < 1900 || valcolumn < valterm)
								return false;
						}
                        else if (m_DataType == (int)COLUMNTYPE._MONEY || m_DataType == (int)COLUMNTYPE._INT
                            || m_DataType == (int)COLUMNTYPE._SMALLINT || m_DataType == (int)COLUMNTYPE._BIGINT)
						{
							decimal valterm = Utils.GetObjectDecimalValue( sVals[0]);
							if( Utils.GetObjectDecimalValue( ColumnValue) < valterm)
								return false;
						}
						else
						{
							if( string.CompareOrdinal( ColumnValue, sVals[0]) < 0)
								return false;
						}
						count ++;
					}
					if( sVals[1].Length > 0)
					{
						if( m_DataType == (int)COLUMNTYPE._DATE || m_DataType == (int)COLUMNTYPE._DATETIME)
						{
							// As in MathExpression, the upper date gets one extra day and the
							// check is exclusive. For example, an upper bound of day D still
							// accepts any time on day D.
							DateTime valterm = Utils.GetObjectDateTimeValue( sVals[1]).AddDays(1);
							DateTime valcolumn = Utils.GetObjectDateTimeValue( ColumnValue);
							if( valterm.Year < 1900 || valcolumn.Year < 1900 || valcolumn >= valterm)
								return false;
						}
                        else if (m_DataType == (int)COLUMNTYPE._MONEY || m_DataType == (int)COLUMNTYPE._INT
                             || m_DataType == (int)COLUMNTYPE._SMALLINT || m_DataType == (int)COLUMNTYPE._BIGINT)
                        {
							decimal valterm = Utils.GetObjectDecimalValue( sVals[1]);
							if( Utils.GetObjectDecimalValue( ColumnValue) > valterm)
								return false;
						}
						else
						{
							if( string.CompareOrdinal( ColumnValue, sVals[1]) > 0)
								return false;
						}
						count ++;
					}
				}
				else   //比較演算子が含まれない?(不正)
				{
					if( m_Term != null && m_Term.Length > 0)
					{
						if( m_DataType == (int)COLUMNTYPE._DATE)
						{
							DateTime valterm = Utils.GetObjectDateTimeValue( m_Term);
							DateTime valcolumn = Utils.GetObjectDateTimeValue( ColumnValue);
							if( valterm.Year < 1900 || valcolumn.Year < 1900 || valcolumn < valterm)
								return false;
						}
                        else if (m_DataType == (int)COLUMNTYPE._MONEY || m_DataType == (int)COLUMNTYPE._INT
                             || m_DataType == (int)COLUMNTYPE._SMALLINT || m_DataType == (int)COLUMNTYPE._BIGINT)
                        {
							decimal valterm = Utils.GetObjectDecimalValue( m_Term);
							if( Utils.GetObjectDecimalValue( ColumnValue) < valterm)
								return false;
						}
						else
						{
							if( string.CompareOrdinal( ColumnValue, m_Term) < 0)
								return false;
						}
						count ++;
					}
					// In the two-value form, the upper bound is checked only when m_Term is also
					// non-empty, and its date check is inclusive with no added day.
					if( m_TermTo != null && m_TermTo.Length > 0 && m_Term.Length > 0)
					{
						if( m_DataType == (int)COLUMNTYPE._DATE || m_DataType == (int)COLUMNTYPE._DATETIME)
						{
							DateTime valterm = Utils.GetObjectDateTimeValue( m_TermTo);
							DateTime valcolumn = Utils.GetObjectDateTimeValue( ColumnValue);
							if( valterm.Year < 1900 || valcolumn.Year < 1900 || valcolumn > valterm)
								return false;
						}
                        else if (m_DataType == (int)COLUMNTYPE._MONEY || m_DataType == (int)COLUMNTYPE._INT
                             || m_DataType == (int)COLUMNTYPE._SMALLINT || m_DataType == (int)COLUMNTYPE._BIGINT)
                        {
							decimal valterm = Utils.GetObjectDecimalValue( m_TermTo);
							if( Utils.GetObjectDecimalValue( ColumnValue) > valterm)
								return false;
						}
						else
						{
							if( string.CompareOrdinal( ColumnValue, m_TermTo) > 0)
								return false;
						}
					}
				}
			}
			else if( m_Match == 0)
			{
				// StartsWith and EndsWith with a single string argument compare using the current
				// culture, while Contains and the other checks here are ordinal.
				if( !ColumnValue.StartsWith( m_Term))
				{
					return( false);
				}
			}
			else if( m_Match == MATCHOPERATES.SUFFIX)
			{
				if( !ColumnValue.EndsWith( m_Term))
				{
					return( false);
				}
			}
			else if( m_Match == MATCHOPERATES.MIDDLE)
			{
				if( !ColumnValue.Contains( m_Term))
				{
					return( false);
				}
			}
			else if( m_Match == MATCHOPERATES.NOTEQUAL)
			{
                if (string.CompareOrdinal(ColumnValue, m_Term) == 0)
				{
					return( false);
				}
			}
			else if( m_Match == MATCHOPERATES.INCLUDE)
			{
				if( !ListContains( m_Term, ColumnValue))
				{
					return( false);
				}
			}
			else if( m_Match == MATCHOPERATES.EXCLUDE)
			{
				if( ListContains( m_Term, ColumnValue))
				{
					return( false);
				}
			}
			else if( m_Term == "[NULL]")
			{
				if( !String.IsNullOrEmpty( ColumnValue))
				{
					return( false);
				}
			}
			else
			{
                if (string.CompareOrdinal(ColumnValue, m_Term) != 0)
                {
					return( false);
				}
			}
			return true;
		}

		

		/// <summary>
		/// クエリー式の作成
		/// </summary>
		public ColumnFilter GetSearchFilters()
		{
			ColumnFilter filters = new ColumnFilter();
			if( m_Match == MATCHOPERATES.RANGE)
			{
				if( m_TermTo.Length == 0 && m_Term.IndexOf( "|") >=0)
				{
					string[] sVals = m_Term.Split( new char[]{'|'});
					if( sVals[0].Length == 0 && sVals[1].Length == 0)
						throw new SearchException( ConstLabel.GetLabel(ConstLabel.LABEL.INVALIDSEARCHTREM ), m_Term, ExceptionErrorCode.DATATYPE_ERROR );

					if( sVals[0].Length > 0)
					{
						if( m_DataType == (int)COLUMNTYPE._DATE || m_DataType == (int)COLUMNTYPE._DATETIME)
						{
							DateTime valterm = Utils.GetObjectDateTimeValue( sVals[0]);
							filters.Add( new Filters( MATCHOPERATES.GREATorEQUAL, valterm));
						}
                        else if (m_DataType == (int)COLUMNTYPE._MONEY || m_DataType == (int)COLUMNTYPE._INT
                             || m_DataType == (int)COLUMNTYPE._SMALLINT || m_DataType == (int)COLUMNTYPE._BIGINT)
                        {
							decimal valterm = Utils.GetObjectDecimalValue( sVals[0]);
							filters.Add( new Filters( MATCHOPERATES.GREATorEQUAL, valterm));
						}
						else
						{
							filters.Add( new Filters( MATCHOPERATES.GREATorEQUAL, sVals[0]));
						}
					}
					if( sVals[1].Length > 0)
					{
						if( m_DataType == (int)COLUMNTYPE._DATE || m_DataType == (int)COLUMNTYPE._DATETIME)
						{
							DateTime valterm = Utils.GetObjectDateTimeValue( sVals[1]);
							filters.Add( new Filters( MATCHOPERATES.LESS, valterm));
						}
                        else if (m_DataType == (int)COLUMNTYPE._MONEY || m_DataType == (int)COLUMNTYPE._INT
                            || m_DataType == (int)COLUMNTYPE._SMALLINT || m_DataType == (int)COLUMNTYPE._BIGINT)
                        {
							decimal valterm = Utils.GetObjectDecimalValue( sVals[1]);
							filters.Add( new Filters( MATCHOPERATES.LESS, valterm));
						}
						else
						{
							filters.Add( new Filters( MATCHOPERATES.LESS, sVals[1]));
						}
					}

				}
				else   //比較演算子が含まれない?(不正)
				{
					if( m_Term != null && m_Term.Length > 0)
					{
						if( m_DataType == (int)COLUMNTYPE._DATE)
						{
							DateTime valterm = Utils.GetObjectDateTimeValue( m_Term);
							filters.Add( new Filters( MATCHOPERATES.GREATorEQUAL, valterm));
						}
                        else if (m_DataType == (int)COLUMNTYPE._MONEY || m_DataType == (int)COLUMNTYPE._INT
                            || m_DataType == (int)COLUMNTYPE._SMALLINT || m_DataType == (int)COLUMNTYPE._BIGINT)
                        {
							decimal valterm = Utils.GetObjectDecimalValue( m_Term);
							filters.Add( new Filters( MATCHOPERATES.GREATorEQUAL, valterm));
						}
						else
						{
							filters.Add( new Filters( MATCHOPERATES.GREATorEQUAL, m_Term));
						}
					}
					if( m_TermTo != null && m_TermTo.Length > 0 && m_Term.Length > 0)
					{
						if( m_DataType == (int)COLUMNTYPE._DATE || m_DataType == (int)COLUMNTYPE._DATETIME)
						{
							DateTime valterm = Utils.GetObjectDateTimeValue( m_TermTo);
							filters.Add( new Filters( MATCHOPERATES.LESS, valterm));
						}
                        else if (m_DataType == (int)COLUMNTYPE._MONEY || m_DataType == (int)COLUMNTYPE._INT
                             || m_DataType == (int)COLUMNTYPE._SMALLINT || m_DataType == (int)COLUMNTYPE._BIGINT)
                        {
							decimal valterm = Utils.GetObjectDecimalValue( m_TermTo);
							filters.Add( new Filters( MATCHOPERATES.LESS, valterm));
						}
						else
						{
							filters.Add( new Filters( MATCHOPERATES.LESS, m_TermTo));
						}
					}
				}
			}
			else if( m_Match == 0)
			{
				filters.Add( new Filters( m_Match, m_Term));
			}
			else if( m_Match == MATCHOPERATES.SUFFIX)
			{
				filters.Add( new Filters( m_Match, m_Term));
			}
			else if( m_Match == MATCHOPERATES.MIDDLE)
			{
				filters.Add( new Filters( m_Match, m_Term));
			}
			else if( m_Match == MATCHOPERATES.NOTEQUAL)
			{
				filters.Add( new Filters( m_Match, m_Term));
			}
			else if( m_Match == MATCHOPERATES.INCLUDE)
			{
				filters.Add( new Filters( m_Match, m_Term));
			}
			else if( m_Match == MATCHOPERATES.EXCLUDE)
			{
				filters.Add( new Filters( m_Match, m_Term));
			}
			else if( m_Term == "[NULL]")
			{
				filters.Add( new Filters( MATCHOPERATES.ISNULL, m_Term));
			}
			else
			{
				filters.Add( new Filters( MATCHOPERATES.EQUAL, m_Term));
			}
			return( filters);
		}

	}
	/// <summary>
	/// The list of terms for one search, plus result paging, sorting and cached result data. Terms
	/// are written to SQL in list order.
	/// </summary>
	[Serializable]
	public class SQLQueryInfo : System.Collections.Generic.List<SQLQueryTerm>
	{
        /// <summary>
        /// Static, so a single IndexNameList is shared by every SQLQueryInfo instance.
        /// </summary>
        public static IndexNameList m_IndexNameList = new IndexNameList();

		public bool m_Submitted=false;
		public bool m_Preview=false;
		public bool m_Styleless=false;
		
		public bool m_Desc=false;
		public bool m_Advance=false;
		public bool m_SimpleStyle=false;
		public int m_UserID=0;
		public int m_LocationID=0;
		public int m_Scroll=0;
		public int m_ResultCount=0;
		/// <summary>
		/// Lowercase default; SetSortOrder uses "RecordID" when given an empty order.
		/// </summary>
		public string m_SortOrder = "recordid";
		public int m_MaxLine=1; //0..None
		public bool m_ExtraFilter; 
		public string m_FilterText;
		public string m_ScrollTerm = "";
		public string m_Message;
		public bool m_AllEmpty = true;
		public string m_SearchQuery;
		public string m_CountingQuery;
		public string m_PrimaryKey = "recordid";
		public string m_TableName = "";
		public int m_PoolLength;
		public int m_PoolStart = -1; // -1 in this pool

		protected Type m_QueryObject;

        [XmlIgnore]
        private FormDataList m_ParameterList;

        /// <summary>
        /// SQLQueryInfo の新しいインスタンスを初期化します。
        /// </summary>
        public SQLQueryInfo()
        {
            // With no type given, the query object type is SQLQueryBase; it feeds
            // GetQuerySignature and CreateSearchObjectBase.
            m_ParameterList = new FormDataList();
            this.m_QueryObject = typeof(SQLQueryBase);
        }


        /// <summary>
        /// SQLQueryInfo の新しいインスタンスを初期化します。
        /// </summary>
        public SQLQueryInfo( Type objType)
		{
			m_ParameterList = new FormDataList();
			this.m_QueryObject = objType;
		}


		/// <summary>
		/// パラメーター
		/// </summary>
		public FormDataList ParameterList
		{
			get
			{
				return(m_ParameterList);
			}
		}

		/// <summary>
		/// Returns the first term whose column name equals key, or null when none matches.
		/// Exceptions during the scan are swallowed and also give null.
		/// </summary>
		public SQLQueryTerm this[string key]
		{
			get
			{
				try
				{
					for( int i = 0; i < this.Count; ++i)
					{
						SQLQueryTerm qTerm = this[i];
						if( qTerm.m_Index == key)
						{
							return( qTerm);
						}
					}
				}
				catch{}
				return( null);
			}
		}
		/// <summary>
		/// Walks backwards so that RemoveAt does not shift unvisited items, and removes every term
		/// with that column name.
		/// </summary>
		public void Remove( string key)
		{
			try
			{
				for( int i = this.Count-1; i >= 0; i--)
				{
					SQLQueryTerm qTerm = this[i];
					if( qTerm.m_Index == key)
					{
						this.RemoveAt( i);
					}
				}
			}
			catch{}
		}
		
		/// <summary>
		/// Signature is the query object type name, with "-addkey" appended when addkey is
		/// non-empty.
		/// </summary>
		public string GetQuerySignature( string addkey)
		{
			if( String.IsNullOrEmpty( addkey))
				return( GetQuerySignature());
			else
				return( GetQuerySignature() + "-" + addkey);
		}
		public virtual string GetQuerySignature()
		{
			return( this.m_QueryObject.ToString());
		}

		public bool IsQueryObject(Type objtype)
		{
			return( m_QueryObject.Equals( objtype));
		}

		/// <summary>
		/// オブジェクトタイプ
		/// </summary>
		public Type QueryObject
		{
			get
			{
				return(m_QueryObject);
			}
			set
			{
				m_QueryObject = value;
			}
		}
		/// <summary>
		/// ソートキー
		/// </summary>
		public void SetSortOrder( string order)
		{
			if( String.IsNullOrEmpty( order))
			{
				m_SortOrder = "RecordID";
			}
			else
			{
				if( order.Length > 30)
				{
					throw new InputException( ConstLabel.GetLabel(ConstLabel.LABEL.INVALIDSEARCHTREM), "????", ExceptionErrorCode.ACCESS_DENIED );
				}
				m_SortOrder = order;
			}
		}

		/// <summary>
		/// ソートキー
		/// </summary>
		public void ChangeSortOrder( string order)
		{
			if( String.IsNullOrEmpty( order))
				return;
			if( order.Length > 30)
			{
				throw new InputException( ConstLabel.GetLabel(ConstLabel.LABEL.INVALIDSEARCHTREM), "????", ExceptionErrorCode.ACCESS_DENIED );
			}
			string prevOrder = m_SortOrder;
			string[] sord = order.Split( new char[]{' '});
			SetSortOrder( sord[0]);
			if( sord.Length > 1)
			{
				if( sord[1] == "desc")
				{
					this.m_Desc = true;
				}
				else if( sord[1] == "asc")
				{
					this.m_Desc = false;
				}
			}
			else if( prevOrder == m_SortOrder)
			{
				if( m_Desc)
				{
					this.m_Desc = false;
				}
				else
				{
					this.m_Desc = true;
				}
			}
		}

		public void SetScroll(string term, int scroll)
		{
			m_ScrollTerm = term;
			m_Scroll = scroll;
		}


		/// <summary>
		/// SQLLogの保存
		/// </summary>
		public bool IsSaveAble
		{
			// Saving requires at least one term, and the first term must have text.
			get
			{
				if(this.Count > 0 && this[0].m_Term.Length > 0) 
					return true;
				else
					return false;
			}
		}

		public string Decription
		{
			get
			{
				if(this.Count > 0)
					return( this[0].m_Term);
				else
					return("");
			}
		}
		/// <summary>
		/// Base versions do nothing; derived queries can override them to store or restore their
		/// terms.
		/// </summary>
		public virtual string ToXML()
		{
			return "";
		}
		public virtual bool FromXML( string txt)
		{
			return true;
		}


		/// <summary>
		/// 秘キューの作成
		/// </summary>
		public string GetQueryString()
		{
			// Builds " (" + terms + ") ". For example, a Title prefix term "abc" followed by Price
			// "10|20" gives " (Title LIKE  N'abc%' AND Price>=10 AND Price<=20) ". Disabled and
			// empty terms are skipped, and the first written term's m_Relation is ignored.
			StringBuilder qTemp = new StringBuilder();
			int count = 0;
			for( int i = 0; i < this.Count; i++)
			{
				SQLQueryTerm qRec = this[i];
				if( !qRec.m_Disable && !qRec.IsTermEmpty())
				{
					if( count > 0)
					{
						if( String.IsNullOrEmpty( qRec.m_Relation))
						{			
							qTemp.Append (" AND ");
						}
						else
						{
							qTemp.Append (" ");
							qTemp.Append ( qRec.m_Relation);
							qTemp.Append (" ");
						}
					}
					else
					{
						qTemp.Append (" ("); //スペースが必要
					}
					// Keyword terms are wrapped as (Keyword... AND ItemID=n) so that the relation
					// joining the next term applies to the pair.
					if( qRec.m_IndexColumnValue > 0)
						qTemp.Append( "(");
					qTemp.Append( qRec.m_Index);
					qTemp.Append( qRec.MathExpression( ""));
					if( qRec.m_IndexColumnValue > 0)
					{
						qTemp.Append( " AND ");
						qTemp.Append( qRec.m_IndexColumnName);
						qTemp.Append( "=");
						qTemp.Append( qRec.m_IndexColumnValue);
						qTemp.Append( ") ");
					}
					count ++;
				}
			}
			if( count > 0)
			{
				qTemp.Append (") ");
			}
			// count is passed by reference so an override can tell whether any condition was
			// written and keep its own count.
			AdditionalCondition( qTemp, ref count);
			return( qTemp.ToString());
		}
		/// <summary>
		/// Extension point for subclasses to append conditions after the term group; the base adds
		/// nothing.
		/// </summary>
		public virtual void AdditionalCondition( StringBuilder QueryTemp, ref int count)
		{
		}
		protected object CreateSearchObjectBase( string objecttype, string primarykey, params object[] paramval)
		{
			// Type.GetType returns null for a name it cannot resolve, so objecttype must be a
			// resolvable type name.
			Type objType = System.Type.GetType( objecttype);
            return( CreateSearchObjectBase( objType, primarykey, paramval));
		}

		protected object CreateSearchObjectBase( string primarykey, params object[] paramval)
		{
			return( CreateSearchObjectBase( this.m_QueryObject, primarykey, paramval));
		}
		protected object CreateSearchObjectBase( Type objType, string primarykey, params object[] paramval)
		{
			// Expects exactly three arguments, otherwise returns null. When the middle one is
			// null, the type is built with (first, third); otherwise it is built with all three.
			// Activator picks the constructor by argument count and types, and the key is
			// remembered in m_PrimaryKey.
			if( paramval.Length != 3)
				return( null);
			object instance = null;
			this.m_PrimaryKey = primarykey;
			if( paramval[1] == null)
			{
				object[] parms1 = new object[2];
				parms1[0] = paramval[0];
				parms1[1] = paramval[2];
				instance = System.Activator.CreateInstance( objType, parms1);
			}
			else
			{
				instance = System.Activator.CreateInstance( objType , paramval);
			}
			return( instance);
		}
#region FOR_CACHEONLY
		/// <summary>
		/// The cache fields below are excluded from XML serialization, so a deserialized query
		/// starts with none of this cached data.
		/// </summary>
		[XmlIgnore]
		public DataObjectContainer m_DataObjectContainer;
		[XmlIgnore]
		public List<string> m_RowList;
		[XmlIgnore]
		public bool m_FullCache = false;

		[XmlIgnore]
		public KeywordIndex m_Authors;
		[XmlIgnore]
		public KeywordIndex m_Taxonomics;
		[XmlIgnore]
		public KeywordIndex m_Years;
		[XmlIgnore]
		public KeywordIndex m_Subjects;

#endregion

	}

}

/*
 * Reads the XML settings for menus, domain types, business types and per-user rights into
 * in-memory lists, and answers rights checks against them. Menus are parsed one WebMenuItemList
 * per XML menu element: a MENUTEXT child starts a new WebMenuItem, and the MENUURL and
 * MENUCONDITIONS children that follow fill it in. Many option, category and rights words are
 * turned into numbers through the token lists on ActiveUserList.m_Application, so those lists must
 * be loaded first. Domain types look up their menus by name in m_Application.m_WebMenuList while
 * parsing, so menus must be loaded before domains. AccessRights stores one rights word per name
 * and loads from and saves to an attribute-only XML element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;

namespace MelraBex
{
	[DebuggerDisplay("Text={m_Text}, Url={m_Url}")]
	public class WebMenuItem
	{
		public short m_UrlType;
		public short m_Display;
		public short m_Type;
		public short m_Level;
		/// <summary>
		/// Holds the item's option bits: tokens from the MENUCONDITIONS options attribute, plus bit
		/// 60 (set by disable) and bit 61 (set by new).
		/// </summary>
		public OptionBits m_Options = new OptionBits(0);
		public short m_TabID;
		public short m_Switch;
		public short m_Category;
		/// <summary>
		/// Rights mask built from the accessright tokens; zero means the item has no restriction
		/// (see IsSecurity).
		/// </summary>
		public byte m_AccessRight;

		public string m_Text;
		public string m_Url;
		public string m_JobName;
		public string m_InputCtrl;
		public string m_ScriptName;
		public string m_SecurityID;
		public string m_Image;

		public bool m_Replaceable;
		public bool m_DynamicItem;
		public int	m_MenuID;
		public string	m_Conditions;
		public bool m_ExternalURL;
		public bool m_ClientURL;	// begining "/" and take / away

		/// <summary>
		/// Leaves m_Switch and m_Category at -1 so that an item without those conditions can be
		/// told apart from one set to 0.
		/// </summary>
		public WebMenuItem(string t, string u)
		{
			m_Text = t;
			m_Url = u;

			m_Type	= 0;
			m_Level = 0;
			m_Options	= 0;
			m_TabID 	= 0;
			m_Display = 0;
			m_UrlType = 0;
			m_Switch = -1;
			m_Category = -1;
			m_Image = null;
			m_ScriptName = null;
			m_JobName = null;
			m_SecurityID = null;
		}

		public WebMenuItem Clone()
		{
			// Builds the copy with the normal constructor and then overwrites the fields one by
			// one.
			WebMenuItem t = new WebMenuItem("", "");

			t.m_Text = m_Text;
			t.m_UrlType = m_UrlType;
			t.m_Display	= m_Display;
			t.m_Type	= m_Type;
			t.m_Level = m_Level;
			t.m_Options	= new OptionBits(m_Options);
			t.m_TabID	= m_TabID;
			t.m_Switch = m_Switch;
			t.m_Category = m_Category;
			t.m_AccessRight = m_AccessRight;

			t.m_Url  = m_Url;
			t.m_JobName  = m_JobName;
			t.m_InputCtrl  = m_InputCtrl;
			t.m_ScriptName = m_ScriptName;
			t.m_SecurityID = m_SecurityID;
			t.m_Image = m_Image;

			t.m_Replaceable = m_Replaceable;
			t.m_DynamicItem = m_DynamicItem;
			t.m_MenuID = m_MenuID;
			t.m_Conditions = m_Conditions;
			t.m_ExternalURL = m_ExternalURL;
			t.m_ClientURL = m_ClientURL;
			return t;
		}

		public bool IsOptionOn(int BitIdx)
		{
			return m_Options.IsBitOn(BitIdx);
		}

		 public void SetOptionOn(int BitIdx)
		{
			m_Options.SetBit(BitIdx);
		}

		/// <summary>
		/// Passes when the item has no mask at all, or when the mask shares at least one bit with
		/// flage; for example, mask 0x06 with flage 0x02 passes and with flage 0x01 fails.
		/// </summary>
		public bool IsSecurity(byte flage)
		{
			if (m_AccessRight == 0)
				return true;
			if ((m_AccessRight & flage) == 0)
				return false;
			return true;
		}
	}

	[DebuggerDisplay("MenuName={m_MenuName}, Count={Count}}")]
	public class WebMenuItemList : List<WebMenuItem>, IKeyObject
	{
		public string
			m_MenuName = "";
		public string
			m_BgColor = "";
		public string
			m_BgColorRight = "";
		public string
			m_TextColor = "";
		public string
			m_MenuColor = "";
		public int m_TextSize;

		// Menu Style
		public OptionBits m_Options = new OptionBits(0);

		/// <summary>
		/// The name is stored lower-cased, and AppSettingSetMenuStyle lower-cases it again, so
		/// lookups by m_MenuName or Key must use lower-case names.
		/// </summary>
		public WebMenuItemList(string name)
		{
			m_MenuName = name.ToLower();
		}
		#region IKeyObject Members

		public string Key { get { return m_MenuName; } }

		#endregion

		/// <summary>
		/// Returns the position of the first item whose script name equals script exactly, or -1.
		/// Script names are stored lower-cased, so a mixed-case script never matches.
		/// </summary>
		public int MenuTabID(string script)
		{
			for (var i = 0; i < base.Count; i++)
			{
				if (script == base[i].m_ScriptName)
				{
					return i;
				}
			}
			return -1;
		}

		public bool IsOptionOn(int BitIdx)
		{
			return m_Options.IsBitOn(BitIdx);
		}

		/// <summary>
		/// Reads the style attributes of the menu element itself. Attribute names are matched
		/// case-insensitively, and unknown attributes are ignored.
		/// </summary>
		public void AppSettingSetMenuStyle(XmlNode node)
		{
			if (node == null)
				return;
			foreach (XmlNode subnode in node.Attributes)
			{
				var tname = subnode.Name.ToLower();
				if (tname == "name")
				{
					m_MenuName = subnode.Value.ToLower();
				}
				else
					if (tname == "bgcolor")
					{
						m_BgColor = subnode.Value;
					}
					else
						if (tname == "menucolor")
						{
							m_MenuColor = subnode.Value;
						}
						else
							if (tname == "bgcolorr")
							{
								m_BgColorRight = subnode.Value;
							}
							else
								if (tname == "textcolor")
								{
									m_TextColor = subnode.Value;
								}
								else
									if (tname == "textsize")
									{
										m_TextSize = WebPageLib.ConvertToInt32(subnode.Value);
									}
									else
									{
										if (tname == "options")
										{
											var ot = subnode.Value.ToUpper();
											// The options attribute replaces every earlier bit;
											// each non-empty token separated by "|" sets the bit
											// that the menu option token list gives for it.
											m_Options = 0;
											foreach (var token in ot.Split('|'))
											{
												ot = token.ToUpper();
												if (ot.Length > 0)
													m_Options.SetBit(ActiveUserList.m_Application.m_MenuOptionTokenList.GetValue(ot));
											}
										}
									}
			}
		}

		/// <summary>
		/// Fills theItem from one child node of a menu element. Which fields are set depends on the
		/// node name (MENUTEXT, MENUURL or MENUCONDITIONS); any other node name changes nothing.
		/// </summary>
		public void AppSettingParsingMenu(XmlNode node, WebMenuItem theItem)
		{
			if (node == null)
				return;

			var nodename = node.Name.ToUpper();
			if (nodename == "MENUTEXT")
			{
				theItem.m_Text = node.InnerText;
				// Count at this point is the number of items already kept. The new item therefore
				// gets the index it will have if kept: the third kept item gets "MENU2" and tab 2,
				// unless menuid, id or tabid override them.
				theItem.m_SecurityID = "MENU" + Count;
				theItem.m_TabID	= (short)(Count);
				foreach (XmlNode subnode in node.Attributes)
				{
					var tname = subnode.Name.ToLower();
					if (tname == "menuid")
					{
						theItem.m_SecurityID = subnode.Value.ToLower();
					}
					else
						if (tname == "id")
						{
							theItem.m_SecurityID = subnode.Value.ToLower();
						}
						else
							if (tname == "tabid")
							{
								theItem.m_TabID = WebPageLib.ConvertToInt16(subnode.Value);
							}
							else
								if (tname == "image")
								{
									theItem.m_Image = subnode.Value;
								}
				}
			}
			else
				if (nodename == "MENUURL")
				{
					// "|" stands for "&" in the settings XML. Example: "rpt.aspx?a=1|b=2" becomes
					// "rpt.aspx?a=1&b=2", with script name "rpt.aspx".
					theItem.m_Url = node.InnerText.Replace("|", "&");
					var tidx = theItem.m_Url.IndexOf("?");
					if (tidx > 0)
					{
						theItem.m_ScriptName = theItem.m_Url.Substring(0, tidx).ToLower();
					}
					else
						theItem.m_ScriptName = theItem.m_Url.ToLower();

					// Any colon marks the URL as external, for example one with "http:".
					if (theItem.m_Url.Contains(":"))
						theItem.m_ExternalURL = true;
					// A leading "/" marks a client URL and is stripped from m_Url. The script name
					// was taken before the strip, so it keeps the slash.
					if (theItem.m_Url.StartsWith("/"))
					{
						theItem.m_ClientURL = true;
						theItem.m_Url = theItem.m_Url.Substring(1);
					}

					foreach (XmlNode subnode in node.Attributes)
					{
						var tname = subnode.Name.ToLower();
						if (tname == "job")
							theItem.m_JobName = subnode.Value;
						else
							if (tname == "inputctrl")
								theItem.m_InputCtrl = subnode.Value;
					}

				}
				else
					if (nodename == "MENUCONDITIONS")
					{
						foreach (XmlNode subnode in node.Attributes)
						{
							// Empty attributes are skipped, so they leave the earlier or default
							// value in place.
							if (subnode.Value == null || subnode.Value.Length == 0)
							{
								continue;
							}
							var tname = subnode.Name.ToLower();
							if (tname == "type")
							{
								theItem.m_Type = WebPageLib.ConvertToInt16(subnode.Value);
							}
							else
								if (tname == "disable")
								{
									// Bit 60 marks a disabled item; GetMenuSetting drops items
									// that have it.
									if (ActiveUserList.IsSetToOn(subnode.Value))
										theItem.m_Options.SetBit(60);
								}
								else
									if (tname == "level")
									{
										theItem.m_Level = WebPageLib.ConvertToInt16(subnode.Value);
									}
									else
										if (tname == "switch")
										{
											theItem.m_Switch = WebPageLib.ConvertToInt16(subnode.Value);
										}
										else
											if (tname == "category")
											{
												theItem.m_Category = ActiveUserList.m_Application.m_MenuCategoryTokenList.GetValue(subnode.Value.ToUpper());
											}
											else
												if (tname == "new")
												{
													if (ActiveUserList.IsSetToOn(subnode.Value))
														theItem.m_Options.SetBit(61);
												}
												else
													if (tname == "options")
													{
														var ot = subnode.Value.ToUpper();
														theItem.m_Conditions = ot;
														// "=PAGE" and "INHERIT" turn every option bit on,
														// while any other value rebuilds the bits from its
														// "|" tokens. The raw upper-cased text stays in
														// m_Conditions either way.
														if (ot == "=PAGE" || ot == "INHERIT")
														{
															theItem.m_Options = ~0ul;
														}
														else
														{
															theItem.m_Options = 0;
															foreach (var token in ot.Split('|'))
															{
																ot = token.ToUpper();
																if (ot.Length > 0)
																	theItem.m_Options.SetBit(ActiveUserList.m_Application.m_MenuOptionTokenList.GetValue(ot));
															}
														}
													}
													else
														if (tname == "accessright")
														{
															// Each token is prefixed with "SECURITY_" and looked
															// up in the menu option token list, and the results
															// are OR-ed into the byte mask. For example,
															// "view|add" combines the values of SECURITY_VIEW
															// and SECURITY_ADD.
															theItem.m_AccessRight = 0;
															var tarray = subnode.Value.Split('|');
															for (var i = 0; i < tarray.Length; i++)
															{
																var ot = "SECURITY_" + tarray[i].ToUpper();
																if (ot.Length > 0)
																	theItem.m_AccessRight |= (byte)ActiveUserList.m_Application.m_MenuOptionTokenList.GetValue(ot);
															}
														}
														else
																if (tname == "display")
																{
																	theItem.m_Display = ActiveUserList.m_Application.m_MenuTextTokenList.GetValue(subnode.Value.ToUpper());
																}
																else
																	if (tname == "urltype")
																	{
																		theItem.m_UrlType = ActiveUserList.m_Application.m_MenuURLTokenList.GetValue(subnode.Value.ToUpper());
																	}
						}
					}
		}

		/// <summary>
		/// Rebuilds the list from a menu element. It clears the items, applies the default colors,
		/// reads the style attributes, then walks the children in order. Each MENUTEXT closes the
		/// previous item, which is added unless it has bit 60 set, and starts a new one. The last
		/// item is closed after the loop.
		/// </summary>
		public void GetMenuSetting(XmlNode node)
		{
			Clear();
			m_BgColor = "#e8f8f4";
			m_TextSize = 0;
			m_MenuColor = "#008b8b";

			WebMenuItem theItem = null;

			AppSettingSetMenuStyle(node);
			node = node.FirstChild;
			while (node != null)
			{
				if (node.Name.ToUpper() == "MENUTEXT")
				{
					if (theItem != null && !theItem.IsOptionOn(60))
					{
						Add(theItem);
					}
					theItem = new WebMenuItem("", "");
				}
				AppSettingParsingMenu(node, theItem);
				node = node.NextSibling;
			}
			if (theItem != null && !theItem.IsOptionOn(60))
			{
				Add(theItem);
			}

			// A missing or too-small text size (below 5) falls back to 11.
			if (m_TextSize < 5)
				m_TextSize = 11;
		}
	}

	public class WebMenuCollection : ObjectIndexContainer<WebMenuItemList>
	{
		/// <summary>
		/// Linear search by exact name. Stored names are lower-case, so callers must pass
		/// lower-case.
		/// </summary>
		public int GetMenuIndex(string name)
		{
			for (var i = 0; i < base.Count; i++)
			{
				if (base[i].m_MenuName == name)
				{
					return i;
				}
			}
			return -1;
		}
	}

	[DebuggerDisplay("Name={m_Name}")]
	public class UserRirgtsItem
	{
		public const int USERRIRGTS_VIEW = 0;
		public const int USERRIRGTS_OPERATE = 1;
		public const int USERRIRGTS_ADD = 2;
		public const int USERRIRGTS_MODIFY = 3;
		public const int USERRIRGTS_DELETE = 4;

		public string	m_Name;
		public byte m_Default;
		public byte m_Options;
		public byte m_Always;
		public byte m_Guest;
		public byte m_User;
		public UInt16 m_DomainSet;

		public UserRirgtsItem(string name, byte defval, byte option, byte always)
		{
			m_Name = name;
			m_Default = defval;
			m_Options	= option;
			m_Always	= always;
			m_Guest		= 0;
		}

		/// <summary>
		/// Fills this item from an ITEM element and returns its itemid attribute, or 0 if the
		/// attribute is absent; it returns -1 for a null node or one with another name. The option,
		/// default, always, guest, user and patron values are hex bytes, and a malformed one throws
		/// out of this method. Both user and patron write m_User.
		/// </summary>
		public int AppSecurityParsing(XmlNode node, ActiveUserList Alist)
		{
			if (node == null)
				return -1;
			if (node.Name.ToUpper() != "ITEM")
				return -1;
			var itemid = 0;

			foreach (XmlNode subnode in node.Attributes)
			{
				var tname = subnode.Name.ToLower();
				if (tname == "itemid")
				{
					itemid = Utils.GetObjectIntegerValue(subnode.Value);
				}
				else
					if (tname == "title")
					{
						m_Name = subnode.Value;
					}
					else
						if (tname == "option")
						{
							m_Options  = byte.Parse(subnode.Value, System.Globalization.NumberStyles.HexNumber);
						}
						else
							if (tname == "default")
							{
								m_Default  = byte.Parse(subnode.Value, System.Globalization.NumberStyles.HexNumber);
							}
							else
								if (tname == "always")
								{
									m_Always = byte.Parse(subnode.Value, System.Globalization.NumberStyles.HexNumber);
								}
								else
									if (tname == "guest")
									{
										m_Guest = byte.Parse(subnode.Value, System.Globalization.NumberStyles.HexNumber);
									}
									else
										if (tname == "user")
										{
											m_User = byte.Parse(subnode.Value, System.Globalization.NumberStyles.HexNumber);
										}
									else
										if (tname == "patron")
										{
											m_User = byte.Parse(subnode.Value, System.Globalization.NumberStyles.HexNumber);
										}
										else
											if (tname == "domainset")
											{
												// Rebuilt from scratch: each non-empty token is
												// turned into an indicator bit by Alist and OR-ed
												// in.
												m_DomainSet = 0;
												foreach (var token in subnode.Value.Split('|'))
												{

													var t2 = token.ToUpper();
													if (t2.Length > 0)
														m_DomainSet |= Alist.GetIndicatorBit(t2);

												}
											}
			}
			return itemid;
		}

		/// <summary>
		/// An item is public only when every guest bit is set (0xff).
		/// </summary>
		public bool IsPublic
		{
			get
			{
				if (m_Guest == 0xff)
					return true;
				return false;
			}
		}
	}

	public	class	ItemReference
	{
		public	string	m_Text;
		public	bool	m_Visible;
		public	ItemReferenceList	m_SubList;
	}

	public class ItemReferenceList : ArrayList
	{
		/// <summary>
		/// Read-only typed indexer that returns null for an out-of-range index instead of throwing.
		/// </summary>
		public new ItemReference this[int idx]
		{
			get
			{
				if (idx < 0 || idx >= Count)
					return null;
				return (ItemReference)base[idx];
			}
		}
	}

	[DebuggerDisplay("Name={m_TypeName}, School={m_School}, Category={m_Category}, Announce={m_Announce}")]
	public class BusinessType : IKeyObject
	{
		public string	m_TypeName;
		public int		m_TypeID;
		public bool		m_School;
		public bool		m_Announce;
		public int		m_Category;

		#region IKeyObject Members

		public string Key { get { return m_TypeID.ToString(); } }

		#endregion
	}

	[DebuggerDisplay("Name={m_Name}, Type={m_Type}")]
	public class DomainType : IKeyObject
	{
		public const ulong	HASHOLDING =	0x00000001;
		public const ulong	HASPATRONPROPERTIES =	0x00000002;	// patron has property ID and VALUE
		public const ulong	HASUNIONOPTION =	0x00000004;	// union catalog has option
		public const ulong	NAMEALLOWDUPLICATE =	0x00000008;	// name allow duplicate
		public const ulong	HASLOCALDB =	0x00000010;	// has local data base
		public const ulong	CANNOTADDNEWMEBMER =	0x00000100;	// can not add new member

		public string m_Name;
		public bool	m_Disable;
		public bool	m_NewStyleOnly;
		public string m_Description;
		public int m_Type;

		public ushort m_ReportClass;
		public ushort	m_StartPosistion;
		public uint m_FunctionCtrl;
		public ushort	m_IndicatorBit;		// domain security set bit
		public string	m_Template;
		public string	m_DefaultTemplate;	// for Setting Management

		public string	m_LocalDataLocation;	// local DBto be reference
		public string	m_MainMenuName;
		public WebMenuItemList	m_TopMenu;
		public WebMenuItemList	m_MainMenu;
		public WebMenuItemList	m_NavigatorMenu;
		public WebMenuItemList	m_SubMenu;

		public IndexNameList	m_DomainIndexNameList;

		public string	m_StartPage;
		public string	m_DefaultSearch;

		public ulong	m_Options;
		#region IKeyObject Members

		public string Key { get { return m_Type.ToString(); } }

		/// <summary>
		/// True when m_Options shares any bit with flage.
		/// </summary>
		public bool IsOptionOn(ulong flage)
		{
			if ((m_Options & flage) == 0)
				return false;
			return true;
		}
		#endregion
	}

	public class DomainTypeList : ObjectIndexContainer<DomainType>
	{
		public DomainType GetDomainType(int type)
		{
			return (this[type.ToString()]);
		}

		/// <summary>
		/// Builds one DomainType from a DOMAIN element's attributes and adds it to the list. The
		/// type attribute is mapped to a number through the system token list. If that number is
		/// already present, the later attributes update the existing entry instead of the new
		/// object.
		/// </summary>
		public void ParsingXMLNode(XmlNode node)
		{
			if (node == null)
				return;

			var	dt = new DomainType();

			foreach (XmlNode subnode in node.Attributes)
			{
				var tname = subnode.Name.ToLower();
				if (tname == "type")
				{
					var t3 = subnode.Value.ToUpper();

					dt.m_Type = ActiveUserList.m_Application.m_SystemTokenList.GetValue(t3);
					if (ItemExist(dt.m_Type.ToString()))	// existed
					{
						dt = GetDomainType(dt.m_Type);
					}
				}
				else
					if (tname == "name")
					{
						dt.m_Name = subnode.Value;
					}
					else
						if (tname == "description")
						{
							dt.m_Description = subnode.Value;
						}
						else
							if (tname == "functionctrl")
							{
								// A functionctrl value that is not valid hex falls back to 0xff.
								try
								{
									dt.m_FunctionCtrl = uint.Parse(subnode.Value, System.Globalization.NumberStyles.HexNumber);

								}
								catch (Exception)
								{
									dt.m_FunctionCtrl = 0xff;
								}
							}
							else
								if (tname == "indicatorbit")
								{
									try
									{
										// An indicatorbit value that is not valid hex falls back
										// to 0.
										dt.m_IndicatorBit = ushort.Parse(subnode.Value, System.Globalization.NumberStyles.HexNumber);

									}
									catch (Exception)
									{
										dt.m_IndicatorBit = 0;
									}
								}
								else
									if (tname == "defaultsearch")
									{
										dt.m_DefaultSearch = subnode.Value;
									}
									else
										if (tname == "startpage")
										{
											dt.m_StartPage = subnode.Value.Replace("|", "&");
										}
										else
											if (tname == "reportclass")
											{
												dt.m_ReportClass = (ushort)(WebPageLib.ConvertToInt32(subnode.Value));
											}
											else
												if (tname == "mainmenu")
												{
													dt.m_MainMenuName = subnode.Value;
													// The menu is resolved from the application's menu
													// list at parse time, so it must already be loaded.
													dt.m_MainMenu = ActiveUserList.m_Application.m_WebMenuList[dt.m_MainMenuName];
												}
												else
													if (tname == "topmenu")
													{
														dt.m_TopMenu = ActiveUserList.m_Application.m_WebMenuList[subnode.Value];
													}
													else
														if (tname == "navigatormenu")
														{
															dt.m_NavigatorMenu = ActiveUserList.m_Application.m_WebMenuList[subnode.Value];
														}
														else
															if (tname == "startpos")
															{
																dt.m_StartPosistion  = (ushort)(WebPageLib.ConvertToInt32(subnode.Value));
															}
															else
																if (tname == "submenu")
																{
																	dt.m_SubMenu = ActiveUserList.m_Application.m_WebMenuList[subnode.Value];
																}
																else
																	if (tname == "options")
																	{
																		// Unknown tokens give 0 from GetOptionBit and add
																		// nothing. For example, "HOLDING|LOCALDB" gives
																		// 0x11.
																		dt.m_Options = 0;
																		foreach (var token in subnode.Value.Split('|'))
																		{

																			var tkn = token.ToUpper();
																			if (tkn.Length > 0)
																				dt.m_Options |= GetOptionBit(tkn);
																		}

																	}
																	else
																		if (tname == "templatelist")
																		{
                                                                            dt.m_Template = subnode.Value;
																		}
																		else
																			if (tname == "disable")
																			{
                                                                                dt.m_Disable = Utils.IsSetToOn(subnode.Value);
																			}
																			else
																				if (tname == "newstyleonly")
																				{
                                                                                    dt.m_NewStyleOnly = Utils.IsSetToOn(subnode.Value);
																				}
                                                                                 else
                                                                                     if (tname == "template")
                                                                                     {
                                                                                         dt.m_DefaultTemplate = subnode.Value;
                                                                                     }
                                                                                     else
                                                                                         if (tname == "localdatalocation")
                                                                                         {
                                                                                             // Values of one character or less are ignored and
                                                                                             // leave the field unset.
                                                                                             if (subnode.Value.Length > 1)
                                                                                                 dt.m_LocalDataLocation = subnode.Value;
                                                                                         }
                                                                                         else
                                                                                             if (tname == "searchindexs")
                                                                                             {
                                                                                                 // Each "|" token is looked up in
                                                                                                 // SQLQueryInfo.m_IndexNameList after upper-casing,
                                                                                                 // and names that come back null are skipped.
                                                                                                 dt.m_DomainIndexNameList = new IndexNameList();
                                                                                                 foreach (var token in subnode.Value.Split('|'))
                                                                                                 {

                                                                                                     var Index = token.ToUpper();
                                                                                                     var iname = SQLQueryInfo.m_IndexNameList[Index];
                                                                                                     if (iname != null)
                                                                                                         dt.m_DomainIndexNameList.Add(iname);
                                                                                                 }
                                                                                             }
			}

			Add(dt);
		}

		/// <summary>
		/// Parses every DOMAIN child of node in document order and ignores other children. node
		/// must not be null.
		/// </summary>
		public void ParsingXMLSetting(XmlNode node)
		{
			node = node.FirstChild;
			while (node != null)
			{
				var nname = node.Name.ToUpper();
				if (nname == "DOMAIN")
				{
					ParsingXMLNode(node);
				}
				node = node.NextSibling;
			}
		}

		/// <summary>
		/// Maps an upper-case option word to its DomainType flag. Unknown words return 0.
		/// </summary>
		public ulong GetOptionBit(string opname)
		{
			if (opname == "HOLDING")	// can be holding
				return DomainType.HASHOLDING;
			else
				if (opname == "LOCALDB")
					return DomainType.HASLOCALDB;
				else
					if (opname == "HASPATRONPROPERTIES")
						return DomainType.HASPATRONPROPERTIES;
					else
						if (opname == "HASUNIONOPTION")
							return DomainType.HASUNIONOPTION;
						else
							if (opname == "NAMEALLOWDUPLICATE")	// name allow duplicate
								return DomainType.NAMEALLOWDUPLICATE;
							else
								if (opname == "CANNOTADDNEWMEBMER")
									return DomainType.CANNOTADDNEWMEBMER;
			return 0;
		}

	}

	public class BusinessTypeList : ObjectIndexContainer<BusinessType>
	{
		public BusinessType GetBusinessType(int type)
		{
			return (this[type.ToString()]);
		}

		/// <summary>
		/// Adds one BusinessType from a BUSINESSTYPE element. If the element's id is already in the
		/// list, the whole element is ignored.
		/// </summary>
		public void ParsingXMLNode(XmlNode node)
		{
			if (node == null)
				return;

			var	dt = new BusinessType();

			foreach (XmlNode subnode in node.Attributes)
			{
				var tname = subnode.Name.ToLower();
				if (tname == "id")
				{
					dt.m_TypeID = Utils.GetObjectIntegerValue(subnode.Value);
					if (ItemExist(dt.m_TypeID.ToString()))	// existed
					{
						return;
					}
				}
				else
					if (tname == "name")
					{
						dt.m_TypeName = subnode.Value;
					}
					else
						if (tname == "school")
						{
							dt.m_School = Utils.GetObjectBooleanValue(subnode.Value);
						}
						else
							if (tname == "category")
							{
								dt.m_Category = Utils.GetObjectIntegerValue(subnode.Value);
							}
			}

			Add(dt);
		}

		public void ParsingXMLSetting(XmlNode node)
		{
			node = node.FirstChild;
			while (node != null)
			{
				var nname = node.Name.ToUpper();
				if (nname == "BUSINESSTYPE")
				{
					ParsingXMLNode(node);
				}
				node = node.NextSibling;
			}
		}
	}

	[DebuggerDisplay("Name={m_Name}, Rights={m_Rights}")]
	public class AccessRightsData : IKeyObject
	{
		public AccessRightsData()
		{
		}

		public AccessRightsData(string name, uint right)
		{
			m_Name = name;
			m_Rights = right;
		}

		#region IKeyObject Members

		/// <summary>
		/// Keys are lower-cased, so the same name in different case maps to one entry.
		/// </summary>
		public string Key { get { return m_Name.ToLower(); } }

		#endregion

		public string m_Name;
		public uint m_Rights;
	}

	public class AccessRights : ObjectIndexContainer<AccessRightsData>, IKeyObject
	{
		public bool m_Inaccessible;
		public int m_RecordID;
		public int m_UserLevel;
		public int m_TargetID;
		public int	m_Type;
		public int m_AccessID;
		public int m_AccessibleCount;
		public ArrayList m_MenuItemCount;

		/// <summary>
		/// Shared entry with every rights bit set, returned by the indexer for level-10 users.
		/// </summary>
		public static AccessRightsData FullAccessable = new AccessRightsData("none", 0xff);
		string m_XMLString;

		#region IKeyObject Members

		public string Key { get { return m_AccessID.ToString(); } }

		#endregion

		/// <summary>
		/// Level 20 is the default. Only level 10 gets the full-access shortcuts in the indexer and
		/// IsAccessAble.
		/// </summary>
		public AccessRights()
		{
			m_MenuItemCount = new ArrayList();
			m_UserLevel = 20;	// not a administrator by default
		}

		/// <summary>
		/// An index past the end of m_MenuItemCount, or a stored zero, means no access. The entries
		/// must be boxed ints, or the cast throws.
		/// </summary>
		public bool IsMenuAccessAble(int index)
		{
			if (m_MenuItemCount.Count <= index)
				return false;
			if ((int) m_MenuItemCount[index] == 0)
				return false;
			return true;
		}

		/// <summary>
		/// For level 10 this returns FullAccessable for any name; otherwise it looks the name up
		/// lower-cased.
		/// </summary>
		public new AccessRightsData this[string name]
		{
			get
			{
				if (m_UserLevel == 10)
				{
					return FullAccessable;
				}
				return base[name.ToLower()];
			}
		}

		/// <summary>
		/// Returns the stored rights for name, or defaultvalue when no entry exists. For level 10,
		/// an existing name reads as 0xff through the indexer.
		/// </summary>
		public uint GetAccessRights(string name, uint defaultvalue)
		{
			if (ItemExist(name))
			{
				return this[name].m_Rights;
			}
			return defaultvalue;
		}

		/// <summary>
		/// flage is a bit index such as USERRIRGTS_ADD, not a mask. Example: rights 0x05 with flage
		/// 2 tests 1&lt;&lt;2 = 4, and 5 &amp; 4 is non-zero, so access is granted. The stored
		/// rights, when present, replace defaultvalue.
		/// </summary>
		public bool IsAccessAble(string name, int flage, uint defaultvalue)
		{
			if (m_UserLevel == 10)
				return true;
			if (ItemExist(name))
			{
				defaultvalue = this[name].m_Rights;
			}
			return ((defaultvalue & (1 << flage)) != 0);
		}


		/// <summary>
		/// Each attribute of the root element becomes an entry named by the attribute, with its
		/// value read as a 16-bit integer. Any exception is swallowed, so entries added before the
		/// failure stay.
		/// </summary>
		public void FromXML(string xmltext)
		{
			try
			{
				m_XMLString = xmltext;
				var xd = new XmlDocument();
				xd.LoadXml(xmltext);
				foreach (XmlNode n in xd.DocumentElement.Attributes)
				{

					var ar = new AccessRightsData();
					ar.m_Name = n.Name;
					ar.m_Rights = (uint)(WebPageLib.ConvertToInt16(n.Value));
					Add(ar);
				}

			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// produce a text string
		/// </summary>
		public string ToXML()
		{
			// Writes every entry as an attribute of one ACCESSRIGHTS element, the shape that
			// FromXML reads back. Any failure yields an empty string.
			try
			{
				var	sw = new System.IO.StringWriter();
				var writer = new XmlTextWriter(sw);
				writer.Formatting = System.Xml.Formatting.Indented;

				writer.Indentation = 2;
				writer.WriteStartElement("ACCESSRIGHTS");
				foreach (AccessRightsData sh in Values)
				{
					writer.WriteAttributeString(sh.m_Name, sh.m_Rights.ToString());
				}

				writer.WriteEndElement();
				writer.Close();
				return (sw.ToString());
			}
			catch (Exception)
			{
				return ("");
			}
		}

		/// <summary>
		/// Replaces all entries with new objects that copy the name and rights of each source
		/// entry, so later changes to the source entries do not reach this list. Exceptions are
		/// swallowed and can leave the list part-filled.
		/// </summary>
		public void SetNewValue(AccessRights theAccessRights)
		{
			try
			{
				Clear();
                AccessRightsData ar;
                foreach (AccessRightsData at in theAccessRights)
				{
					ar = new AccessRightsData();
					ar.m_Name = at.m_Name;
					ar.m_Rights = at.m_Rights;
					Add(ar);
				}

			}
			catch (Exception)
			{

			}
		}
	}
}

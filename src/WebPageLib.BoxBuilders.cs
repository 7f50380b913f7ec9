/*
 * Builds HTML fragments as strings for buttons, headers and framed boxes, plus hidden form inputs,
 * by appending fixed table markup to a StringBuilder. Each frame is a grid of table cells: the
 * corners are fixed-size images, the edges tile background images, and the caller's text goes in
 * the centre cell. Most builders prefix every image path with
 * ActiveUserList.m_Application.HomeURL, while ButtonSimpleBuilder and Box1006Builder use paths
 * relative to the current page. The overloads without a width pass 100, which the size rule turns
 * into "100%". The hidden-field methods are instance methods and output nothing unless
 * IsEditMode() returns true.
 */
using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Security.Cryptography;

namespace MelraBex
{
public partial class WebPageLib : System.Web.UI.Page
{
	/// <summary>
	/// Returns either a linked image or a three-cell button table. len is the width of the middle
	/// cell, and 0 means it is computed from the text by GetStringDisplayLength with
	/// ActiveUserList.SMALLFONTWIDTH.
	/// </summary>
	public static string ButtonSimpleBuilder(string url, string text, int len)
	{	StringBuilder tmp = new StringBuilder();

		// A leading '$' marks the text as an image path: "$images/go.gif" yields an img with src
		// "images/go.gif" inside the link and no table. The null check comes first, so a null text
		// skips this branch; a non-null text must have at least one character, since its first
		// character is read.
		if (text!=null && text[0] == '$') //image
	  {
			tmp.Append("<a class='SmallButton' href='");
			// Both the href and the image source go through HtmlAttributeEncode because each sits
			// inside a single-quoted attribute.
			tmp.Append(HttpUtility.HtmlAttributeEncode(url));
			tmp.Append("'><img border='0' src='");
			tmp.Append(HttpUtility.HtmlAttributeEncode(text.Substring(1)));
			tmp.Append("'></a>\n");
			// The image form returns here, so len plays no part in it.
			return tmp.ToString();
		}

		// The width is worked out only after the image branch, so a '$' text is never measured.
		if (len==0) len = GetStringDisplayLength(text, ActiveUserList.SMALLFONTWIDTH);
		tmp.Append("<table width='");
	  // The table is the middle width plus the two 8-pixel end caps, so len 80 gives a 96-pixel
	  // table.
	  tmp.Append(len+16);
	  tmp.Append("' border='0' cellspacing='0' cellpadding='0'>\n");
	  tmp.Append("<tr> \n");
	  tmp.Append("<td width='8'><img src='images/SamllButtonL.gif' width='8' height='22'></td>\n");
	  tmp.Append("<td align='center' width='");
	  tmp.Append(len);
	  // nowrap keeps the label on one line, so it stays within the computed width between the two
	  // end images.
	  tmp.Append("' background='images/SamllButtonmiddle.gif' nowrap>");
	  tmp.Append("<a class='SmallButton' href=\"");
	  tmp.Append(HttpUtility.HtmlAttributeEncode(url));
	  tmp.Append("\">");
	  // The label is inserted as raw markup, unlike the url, so callers pass either
	  // already-encoded text or intended HTML.
	  tmp.Append(text);
	  tmp.Append("</a></td>\n");
	  tmp.Append("<td width='8'><img src='images/SamllButtonright.gif' width='8' height='22'></td>\n");
	  tmp.Append("</tr>\n");
	  tmp.Append("</table>\n");

		return tmp.ToString();
  }

  /// <summary>
  /// Base pages report no restriction; a derived page may override this virtual method to return
  /// true.
  /// </summary>
  public virtual bool HasRestriction() { return false; }

	// 0 means autocalculate
	public static string Button1001Builder(string url, string text, int len)
	{	if (len==0) len = GetStringDisplayLength(text, ActiveUserList.SMALLFONTWIDTH);
		// Ten pixels are added to both a given and a computed width, so a measured 60 becomes a
		// 70-pixel width shared by all three stacked tables.
		len += 10;
		
		// The button is three separate tables stacked vertically: a 6-pixel top border, a 14-pixel
		// middle holding the link, and a 10-pixel bottom border. They line up only because each
		// one uses the same len.
		StringBuilder tmp = new StringBuilder();
	  tmp.Append("<table width=\"");
	  tmp.Append(len);
	  tmp.Append("\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">\n");
	  tmp.Append("<tr>\n");
	  tmp.Append("<td width=\"8\"><img src=\"");
		// Image paths are prefixed with HomeURL rather than resolved relative to the page that
		// includes this markup.
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sbTopLeft.gif\" width=\"8\" height=\"6\"></td>\n");
	  tmp.Append("<td background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sbTopMiddle.gif\">");
		tmp.Append("<img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		// The 1x6 pixel.gif inside the tiled cell gives that row its height, since a background
		// image alone does not size a cell.
		tmp.Append("images/pixel.gif\" width=\"1\" height=\"6\"></td>\n");
	  tmp.Append("<td width=\"8\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sbTopRight.gif\" width=\"8\" height=\"6\"></td>\n");
	  tmp.Append("</tr>\n");
	  tmp.Append("</table>\n");
	  tmp.Append("<table width=\"");
	  tmp.Append(len);
	  tmp.Append("\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sbMiddleMiddle.gif\" height=\"14\">\n");
	  tmp.Append("<tr>\n");
	  tmp.Append("<td width=\"8\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sbMiddleLeft.gif\">");
		tmp.Append("<img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/pixel.gif\" width=\"8\" height=\"1\"></td> \n");
	  // The middle cell has no width of its own, so it takes whatever len leaves after the two
	  // 8-pixel side cells.
	  tmp.Append("<td nowrap align=\"center\">");
	  tmp.Append("<a class='StyleBotton' href=\"");
	  tmp.Append(HttpUtility.HtmlAttributeEncode(url));
	  tmp.Append("\">");
	  // As in ButtonSimpleBuilder, the url is encoded but the label text is appended as raw
	  // markup.
	  tmp.Append(text);
	  tmp.Append("</a>");
	  tmp.Append("</td>\n");
	  tmp.Append("<td width=\"8\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sbMiddleRight.gif\">");
		tmp.Append("<img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/pixel.gif\" width=\"8\" height=\"1\"></td> \n");
	  tmp.Append("</tr>\n");
	  tmp.Append("</table>\n");
	  tmp.Append("<table width=\"");
	  tmp.Append(len);
	  tmp.Append("\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">\n");
	  tmp.Append("<tr>\n");
	  tmp.Append("<td width=\"8\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sbBottomLeft.gif\" width=\"8\" height=\"10\"></td>\n");
	  tmp.Append("<td background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sbBottomMiddle.gif\">");
		 tmp.Append("<img src=\"");
			tmp.Append(ActiveUserList.m_Application.HomeURL);
			tmp.Append("images/pixel.gif\" width=\"1\" height=\"10\"></td>\n");
	  tmp.Append("<td width=\"8\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sbBottomRight.gif\" width=\"8\" height=\"10\"></td>\n");
	  tmp.Append("</tr>\n");
	  tmp.Append("</table>\n");

		return tmp.ToString();
  }

	/// <summary>
	/// Defaults the width to 100, which the size rule below renders as 100%.
	/// </summary>
	public static string Header1001Builder(string text, string stylename, string align)
	{	return Header1001Builder(text,stylename,align,100);
	}
	
	/// <summary>
	/// Renders a header as three stacked tables that all share one width: a 7-pixel top edge, a
	/// 20-pixel middle holding the text, and a 12-pixel bottom edge.
	/// </summary>
	public static string Header1001Builder(string text, string stylename, string align, int size)
	{	
		StringBuilder tmp = new StringBuilder();
	  tmp.Append("<table width=\"");
	  tmp.Append(size);
		// A size of 100 or less is a percentage and anything larger is pixels, so 80 gives
		// width="80%" and 640 gives width="640". The same test is repeated for each table so that
		// all three stay equally wide.
		if (size<=100) tmp.Append("%");
	  tmp.Append("\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">\n");
	  tmp.Append("<tr>\n");
	  tmp.Append("<td width=\"8\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sTopLeft.gif\" width=\"8\" height=\"7\"></td>\n");
	  tmp.Append("<td background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sTopMiddle.gif\">");
		tmp.Append("<img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/pixel.gif\" width=\"1\" height=\"7\"></td>\n");
	  tmp.Append("<td width=\"8\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sTopRight.gif\" width=\"8\" height=\"7\"></td>\n");
	  tmp.Append("</tr>\n");
	  tmp.Append("</table>\n");
	  tmp.Append("<table width=\"");
	  tmp.Append(size);
		if (size<=100) tmp.Append("%");
	  tmp.Append("\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		// The tiled middle background is set on the whole table, and the height of 20 fixes the
		// text row.
		tmp.Append("images/sMiddleMiddle.gif\" height=\"20\">\n");
	  tmp.Append("<tr>\n");
	  tmp.Append("<td width=\"8\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sMiddleLeft.gif\">");
		tmp.Append("<img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/pixel.gif\" width=\"8\" height=\"1\"></td> \n");
	  // class and align are added only when they are non-null. Their values are written without
	  // encoding, so they must be plain attribute values.
	  tmp.Append("<td");
	  if (stylename != null)
	  {
	    tmp.Append(" class=\"");
			tmp.Append(stylename);
			tmp.Append("\"");
	  }
	  if (align != null)
	  {
	    tmp.Append(" align=\"");
			tmp.Append(align);
			tmp.Append("\"");
	  }
	  tmp.Append(">");
		// Unlike the other builders, text is appended as it is. A null or empty text therefore
		// leaves the cell empty, with no &nbsp; placeholder.
		tmp.Append(text);
		tmp.Append("</td>\n");
	  tmp.Append("<td width=\"8\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sMiddleRight.gif\">");
		tmp.Append("<img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/pixel.gif\" width=\"8\" height=\"1\"></td> \n");
	  tmp.Append("</tr>\n");
	  tmp.Append("</table>\n");
	  tmp.Append("<table width=\"");
	  tmp.Append(size);
		if (size<=100) tmp.Append("%");
	  tmp.Append("\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">\n");
	  tmp.Append("<tr>\n");
	  tmp.Append("<td width=\"8\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sBottomLeft.gif\" width=\"8\" height=\"12\"></td>\n");
	  tmp.Append("<td background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sBottomMiddle.gif\">");
		tmp.Append("<img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/pixel.gif\" width=\"1\" height=\"12\"></td>\n");
	  tmp.Append("<td width=\"8\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sBottomRight.gif\" width=\"8\" height=\"12\"></td>\n");
	  tmp.Append("</tr>\n");
		tmp.Append("</table>\n");
		
		return tmp.ToString();
  }

	/// <summary>
	/// Same default width as Header1001Builder.
	/// </summary>
	public static string Header1002Builder(string text, string stylename, string align)
	{ return Header1002Builder(text,stylename,align,100);
	}

	/// <summary>
	/// Draws the same top edge and middle row as Header1001Builder, from the same images, but stops
	/// after the middle table, so there is no bottom edge.
	/// </summary>
	public static string Header1002Builder(string text, string stylename, string align, int size)
	{	
		StringBuilder tmp = new StringBuilder();
	  tmp.Append("<table width=\"");
	  tmp.Append(size);
	  if (size<=100) tmp.Append("%");
	  tmp.Append("\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">\n");
	  tmp.Append("<tr>\n");
	  tmp.Append("<td width=\"8\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sTopLeft.gif\" width=\"8\" height=\"7\"></td>\n");
	  tmp.Append("<td background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sTopMiddle.gif\">");
		tmp.Append("<img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/pixel.gif\" width=\"1\" height=\"7\"></td>\n");
	  tmp.Append("<td width=\"8\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sTopRight.gif\" width=\"8\" height=\"7\"></td>\n");
	  tmp.Append("</tr>\n");
	  tmp.Append("</table>\n");
	  tmp.Append("<table width=\"");
	  tmp.Append(size);
		if (size<=100) tmp.Append("%");
	  tmp.Append("\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sMiddleMiddle.gif\" height=\"20\">\n");
	  tmp.Append("<tr>\n");
	  tmp.Append("<td width=\"8\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sMiddleLeft.gif\">");
		tmp.Append("<img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/pixel.gif\" width=\"8\" height=\"1\"></td> \n");
	  tmp.Append("<td");
	  if (stylename != null)
	  {
	    tmp.Append(" class=\"");
			tmp.Append(stylename);
			tmp.Append("\"");
	  }
	  if (align != null)
	  {
	    tmp.Append(" align=\"");
			tmp.Append(align);
			tmp.Append("\"");
	  }
	  tmp.Append(">");
	  // An empty or null text becomes &nbsp; so the cell still has content and the row keeps its
	  // height.
	  if (String.IsNullOrEmpty(text)) tmp.Append("&nbsp;");
	  else tmp.Append(text);
		tmp.Append("</td>\n");
	  tmp.Append("<td width=\"8\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/sMiddleRight.gif\">");
		tmp.Append("<img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/pixel.gif\" width=\"8\" height=\"1\"></td> \n");
	  tmp.Append("</tr>\n");
	  tmp.Append("</table>\n");
		
		return tmp.ToString();
  }

	/// <summary>
	/// The fourth argument is the width: 100 here means 100%.
	/// </summary>
	public static string Box1001Builder(string text, string stylename, string alignm)
	{	return Box1001Builder(text,stylename,alignm,100);
	}
	
	/// <summary>
	/// Builds a single 3x3 table. The corner cells are 6-pixel images and the top and bottom middle
	/// cells tile an edge image. The left and right cells of the middle row carry only background
	/// images, so they stretch to the height of the content.
	/// </summary>
	public static string Box1001Builder(string text, string stylename, string align, int size)
	{	
		StringBuilder tmp = new StringBuilder();
	  tmp.Append("<table width=\"");
	  tmp.Append(size);
	  if (size<=100) tmp.Append("%");
	  tmp.Append("\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">\n");
  	tmp.Append("<tr>\n");
  	tmp.Append("<td width=\"6\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box1TopLeft.gif\" width=\"6\" height=\"6\"></td>\n");
  	tmp.Append("<td background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		// The edge image serves both as the tiled background and as an image inside the cell; the
		// inner 6x6 copy is what gives the top row its height.
		tmp.Append("images/Box1Top.gif\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box1Top.gif\" width=\"6\" height=\"6\"></td>\n");
  	tmp.Append("<td width=\"6\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box1TopRight.gif\" width=\"6\" height=\"6\"></td>\n");
  	tmp.Append("</tr>\n");
  	tmp.Append("<tr>\n");
  	tmp.Append("<td width=\"6\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box1Left.gif\"></td>\n");
  	// Attributes follow the same null rule as the headers: a class or align is written only when
  	// it is supplied.
  	tmp.Append("<td");
  	if (stylename != null)
  	{
  	  tmp.Append(" class=\"");
			tmp.Append(stylename);
			tmp.Append("\"");
  	}
  	if (align != null)
  	{
  	  tmp.Append(" align=\"");
			tmp.Append(align);
			tmp.Append("\"");
  	}
  	tmp.Append(">");
  	// Using &nbsp; for empty or null text keeps the content cell, and so the side borders, from
  	// collapsing to nothing.
  	if (String.IsNullOrEmpty(text)) tmp.Append("&nbsp;");
  	else tmp.Append(text);
		tmp.Append("</td>\n");
  	tmp.Append("<td width=\"6\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box1Right.gif\"></td>\n");
  	tmp.Append("</tr>\n");
  	tmp.Append("<tr>\n");
  	tmp.Append("<td width=\"6\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		// The bottom row is 11 pixels tall, against 6 at the top, set by the corner and edge
		// images.
		tmp.Append("images/Box1BottomLeft.gif\" width=\"6\" height=\"11\"></td>\n");
  	tmp.Append("<td background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box1Bottom.gif\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box1Bottom.gif\" width=\"6\" height=\"11\"></td>\n");
  	tmp.Append("<td width=\"6\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box1BottomRight.gif\" width=\"6\" height=\"11\"></td>\n");
  	tmp.Append("</tr>\n");
  	tmp.Append("</table>\n");
		
		return tmp.ToString();
  }

	/// <summary>
	/// Defaults the width to 100, which the size rule renders as 100%.
	/// </summary>
	public static string Box1002Builder(string text, string stylename, string align)
	{	return Box1002Builder(text,stylename,align,100);
	}

	/// <summary>
	/// Same 3x3 layout as Box1001Builder, but it uses 7-pixel Box2 images on every corner and edge,
	/// including a 7-pixel bottom.
	/// </summary>
	public static string Box1002Builder(string text, string stylename, string align, int size)
	{ 
		StringBuilder tmp = new StringBuilder();
	  tmp.Append("<table width=\"");
	  tmp.Append(size);
	  if (size<=100) tmp.Append("%");
	  tmp.Append("\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">\n");
  	tmp.Append("<tr>\n");
  	tmp.Append("<td width=\"7\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2TopLeft.gif\" width=\"7\" height=\"7\"></td>\n");
  	tmp.Append("<td background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2Top.gif\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2Top.gif\" width=\"7\" height=\"7\"></td>\n");
  	tmp.Append("<td width=\"7\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2TopRight.gif\" width=\"7\" height=\"7\"></td>\n");
  	tmp.Append("</tr>\n");
  	tmp.Append("<tr>\n");
  	tmp.Append("<td width=\"7\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2Left.gif\"></td>\n");
  	tmp.Append("<td");
  	if (stylename != null)
  	{
  	  tmp.Append(" class=\"");
			tmp.Append(stylename);
			tmp.Append("\"");
  	}
  	if (align != null)
  	{
  	  tmp.Append(" align=\"");
			tmp.Append(align);
			tmp.Append("\"");
  	}
  	tmp.Append(">");
  	if (String.IsNullOrEmpty(text)) tmp.Append("&nbsp;");
  	else tmp.Append(text);
		tmp.Append("</td>\n");
  	tmp.Append("<td width=\"7\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2Right.gif\"></td>\n");
  	tmp.Append("</tr>\n");
  	tmp.Append("<tr>\n");
  	tmp.Append("<td width=\"7\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2BottomLeft.gif\" width=\"7\" height=\"7\"></td>\n");
  	tmp.Append("<td background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2Bottom.gif\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2Bottom.gif\" width=\"7\" height=\"7\"></td>\n");
  	tmp.Append("<td width=\"7\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2BottomRight.gif\" width=\"7\" height=\"7\"></td>\n");
  	tmp.Append("</tr>\n");
  	tmp.Append("</table>\n");
		
		return tmp.ToString();
	}

  /// <summary>
  /// Defaults the width to 100, which the size rule renders as 100%.
  /// </summary>
  public static string Box1005Builder(string text, string stylename, string align)
	{	return Box1005Builder(text,stylename,align,100);
	}
		
  /// <summary>
  /// Same layout and sizes as Box1001Builder, drawn with Box5 images, plus a fixed background
  /// colour on the content cell.
  /// </summary>
  public static string Box1005Builder(string text, string stylename, string align, int size)
	{	
		StringBuilder tmp = new StringBuilder();
	  tmp.Append("<table width=\"");
	  tmp.Append(size);
	  if (size<=100) tmp.Append("%");
	  tmp.Append("\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">\n");
    tmp.Append("<tr>\n");
    tmp.Append("<td width=\"6\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box5TopLeft.gif\" width=\"6\" height=\"6\"></td>\n");
    tmp.Append("<td background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box5Top.gif\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box5Top.gif\" width=\"6\" height=\"6\"></td>\n");
    tmp.Append("<td width=\"6\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box5TopRight.gif\" width=\"6\" height=\"6\"></td>\n");
    tmp.Append("</tr>\n");
    tmp.Append("<tr>\n");
    tmp.Append("<td width=\"6\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box5Left.gif\"></td>\n");
    tmp.Append("<td");
    if (stylename != null)
    {
      tmp.Append(" class=\"");
			tmp.Append(stylename);
			tmp.Append("\"");
    }
    if (align != null)
    {
      tmp.Append(" align=\"");
			tmp.Append(align);
			tmp.Append("\"");
    }
    // The colour attribute is written last on the content cell, whether or not a class or align is
    // given.
    tmp.Append(" bgcolor=\"#FCF7E3\">");
    if (String.IsNullOrEmpty(text)) tmp.Append("&nbsp;");
    else tmp.Append(text);
		tmp.Append("</td>\n");
    tmp.Append("<td width=\"6\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box5Right.gif\"></td>\n");
    tmp.Append("</tr>\n");
    tmp.Append("<tr>\n");
    tmp.Append("<td width=\"6\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box5BottomLeft.gif\" width=\"6\" height=\"11\"></td>\n");
    tmp.Append("<td background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box5Bottom.gif\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box5Bottom.gif\" width=\"6\" height=\"11\"></td>\n");
    tmp.Append("<td width=\"6\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box5BottomRight.gif\" width=\"6\" height=\"11\"></td>\n");
    tmp.Append("</tr>\n");
    tmp.Append("</table>\n");
		
		return tmp.ToString();
  }
		
  /// <summary>
  /// Builds a centred framed box with no style or alignment options; the content cell is always
  /// left-aligned with a fixed background colour. The frame is 16 pixels wide on the left and 24 on
  /// the right. Image paths are relative to the current page rather than prefixed by HomeURL.
  /// </summary>
  public static string Box1006Builder(string text, int size)
	{	
		StringBuilder tmp = new StringBuilder();
    tmp.Append("<table width='");
	  tmp.Append(size);
	  // Uses the same size rule as the other boxes: 100 or less is a percentage, larger is pixels.
	  if (size<=100) tmp.Append("%");
    tmp.Append("' border='0' align='center' cellpadding='0' cellspacing='0'>  \n");
    tmp.Append("\t<tr> \n");
    tmp.Append("\t\t<td width='16'><img src='images/box1006_toplef.gif' width='16' height='16'></td> \n");
    tmp.Append("\t\t<td height='16' background='images/box1006_topmid.gif'><img src='images/box1006_topmid.gif' width='16' height='16'></td> \n");
    tmp.Append("\t\t<td width='24'><img src='images/box1006_toprig.gif' width='24' height='16'></td> \n");
    tmp.Append("\t</tr> \n");
    tmp.Append("\t<tr> \n");
    tmp.Append("\t\t<td width='16' background='images/box1006_midlef.gif'><img src='images/box1006_midlef.gif' width='16' height='11'></td> \n");
    tmp.Append("\t\t<td bgcolor='#f7f8fb' align='left'>  \n");
    // Empty or null text becomes &nbsp; so the content row is not collapsed between the 16-pixel
    // top and bottom rows.
    if (String.IsNullOrEmpty(text)) tmp.Append("&nbsp;");
    else tmp.Append(text);
    tmp.Append("\t\t</td> \n");
    tmp.Append("\t\t<td width='24' background='images/box1006_midrig.gif'><img src='images/box1006_midrig.gif' width='24' height='11'></td> \n"); 
    tmp.Append("\t</tr> \n");
    tmp.Append("\t<tr> \n");
    tmp.Append("\t\t<td width='16' height='16'><img src='images/box1006_botlef.gif' width='16' height='16'></td> \n");
    tmp.Append("\t\t<td height='16' background='images/box1006_botmid.gif'><img src='images/box1006_botmid.gif' width='16' height='16'></td> \n");
    tmp.Append("\t\t<td width='24' height='16'><img src='images/box1006_botrig.gif' width='24' height='16'></td> \n");
    tmp.Append("\t</tr> \n");
    tmp.Append("</table> \n");		
		return tmp.ToString();
  }

  

  /// <summary>
  /// Defaults the width to 100, which the size rule renders as 100%.
  /// </summary>
  public static string Box2003Builder(string title, string talign, string text, string stylename, string align)
	{	return Box2003Builder(title,talign,text,stylename,align,100);
	}
  	
  /// <summary>
  /// Adds a title bar to the Box1002Builder frame. A 24-pixel row holds the title in its middle
  /// cell, styled BoxHeader, followed by a 4-pixel spacer row, then the content row and a 7-pixel
  /// bottom edge that reuse the Box2 images.
  /// </summary>
  public static string Box2003Builder(string title, string talign, string text, string stylename, string align, int size)
	{	
		StringBuilder tmp = new StringBuilder();
	  tmp.Append("<table width=\"");
	  tmp.Append(size);
	  if (size<=100) tmp.Append("%");
	  tmp.Append("\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">\n");
    tmp.Append("<tr>\n");
    tmp.Append("<td width=\"7\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box3TopLeft.gif\" width=\"7\" height=\"24\"></td>\n");
    tmp.Append("<td class=\"BoxHeader\"");
    // talign sets the alignment of the title only; align applies separately to the content cell.
    if (talign != null)
    {
      tmp.Append(" align=\"");
			tmp.Append(talign);
			tmp.Append("\"");
    }
    tmp.Append(" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box3Top.gif\">");
    // An empty or null title still produces the title bar, filled with &nbsp;.
    if (String.IsNullOrEmpty(title)) tmp.Append("&nbsp;");
    else tmp.Append(title);
		tmp.Append("</td>\n");
    tmp.Append("<td width=\"7\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box3TopRight.gif\" width=\"7\" height=\"24\"></td>\n");
    tmp.Append("</tr>\n");
    tmp.Append("<tr>\n");
    // The spacer row separates the title from the content. Its pixel.gif is only 1x1, so the row's
    // 4-pixel height comes from the side cells' height attribute.
    tmp.Append("<td width=\"7\" height=\"4\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2Left.gif\"></td>\n");
    tmp.Append("<td><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/pixel.gif\" width=\"1\" height=\"1\"></td>\n");
    tmp.Append("<td width=\"7\" height=\"4\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2Right.gif\"></td>\n");
    tmp.Append("</tr>\n");
    tmp.Append("<tr>\n");
    tmp.Append("<td width=\"7\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2Left.gif\"></td>\n");
    tmp.Append("<td");
    if (stylename != null)
    {
      tmp.Append(" class=\"");
			tmp.Append(stylename);
			tmp.Append("\"");
    }
    if (align != null)
    {
      tmp.Append(" align=\"");
			tmp.Append(align);
			tmp.Append("\"");
    }
    tmp.Append(">");
    if (String.IsNullOrEmpty(text)) tmp.Append("&nbsp;");
    else tmp.Append(text);
		tmp.Append("</td>\n");
    tmp.Append("<td width=\"7\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2Right.gif\"></td>\n");
    tmp.Append("</tr>\n");
    tmp.Append("<tr>\n");
    tmp.Append("<td width=\"7\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2BottomLeft.gif\" width=\"7\" height=\"7\"></td>\n");
    tmp.Append("<td background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2Bottom.gif\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2Bottom.gif\" width=\"7\" height=\"7\"></td>\n");
    tmp.Append("<td width=\"7\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box2BottomRight.gif\" width=\"7\" height=\"7\"></td>\n");
    tmp.Append("</tr>\n");
    tmp.Append("</table>\n");
		
		return tmp.ToString();
  }
  
  

  /// <summary>
  /// Defaults the width to 100, which the size rule renders as 100%.
  /// </summary>
  public static string Box2004Builder(string title, string talign, string text, string stylename, string align)
	{	return Box2004Builder(title,talign,text,stylename,align,100);
	}
  	
  /// <summary>
  /// Same structure as Box2003Builder, with these differences: a 6-pixel spacer, Box4 side and
  /// bottom-corner images, and an 11-pixel bottom edge. The title cell is marked nowrap, so a long
  /// title widens the box rather than wrapping.
  /// </summary>
  public static string Box2004Builder(string title, string talign, string text, string stylename, string align, int size)
	{	
		StringBuilder tmp = new StringBuilder();
	  tmp.Append("<table width=\"");
	  tmp.Append(size);
	  if (size<=100) tmp.Append("%");
	  tmp.Append("\" border=\"0\" cellpadding=\"0\" cellspacing=\"0\">\n");
    tmp.Append("<tr>\n");
    tmp.Append("<td width=\"7\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box3TopLeft.gif\" width=\"7\" height=\"24\"></td>\n");
    tmp.Append("<td nowrap class=\"BoxHeader\"");
    if (talign != null)
    {
      tmp.Append(" align=\"");
			tmp.Append(talign);
			tmp.Append("\"");
    }
    tmp.Append(" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box3Top.gif\">");
    if (String.IsNullOrEmpty(title)) tmp.Append("&nbsp;");
    else tmp.Append(title);
		tmp.Append("</td>\n");
    tmp.Append("<td width=\"7\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box3TopRight.gif\" width=\"7\" height=\"24\"></td>\n");
    tmp.Append("</tr>\n");
    tmp.Append("<tr>\n");
    tmp.Append("<td width=\"7\" height=\"6\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box4Left.gif\"></td>\n");
    tmp.Append("<td><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/pixel.gif\" width=\"1\" height=\"6\"></td>\n");
    tmp.Append("<td width=\"7\" height=\"6\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box4Right.gif\"></td>\n");
    tmp.Append("</tr>\n");
    tmp.Append("<tr>\n");
    tmp.Append("<td width=\"6\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box4Left.gif\"></td>\n");
    tmp.Append("<td");
    if (stylename != null)
    {
      tmp.Append(" class=\"");
			tmp.Append(stylename);
			tmp.Append("\"");
    }
    if (align != null)
    {
      tmp.Append(" align=\"");
			tmp.Append(align);
			tmp.Append("\"");
    }
    tmp.Append(">");
    if (String.IsNullOrEmpty(text)) tmp.Append("&nbsp;");
    else tmp.Append(text);
		tmp.Append("</td>\n");
    tmp.Append("<td width=\"6\" background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box4Right.gif\"></td>\n");
    tmp.Append("</tr>\n");
    tmp.Append("<tr>\n");
    tmp.Append("<td width=\"7\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box4BottomLeft.gif\" width=\"7\" height=\"11\"></td>\n");
    tmp.Append("<td background=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		// The bottom edge borrows the 6x11 Box1Bottom image, whose 11-pixel height matches the
		// 7x11 Box4 corners beside it.
		tmp.Append("images/Box1Bottom.gif\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box1Bottom.gif\" width=\"6\" height=\"11\"></td>\n");
    tmp.Append("<td width=\"7\"><img src=\"");
		tmp.Append(ActiveUserList.m_Application.HomeURL);
		tmp.Append("images/Box4BottomRight.gif\" width=\"7\" height=\"11\"></td>\n");
    tmp.Append("</tr>\n");
    tmp.Append("</table>\n");
		
		return tmp.ToString();
  }

	/// <summary>
	/// Converts the number with ToString and delegates, so the edit-mode check and the encoding
	/// happen only in the string overload.
	/// </summary>
	public void BuildHiddenField(StringBuilder HTMLString, string name, int val)
	{	BuildHiddenField(HTMLString,name,val.ToString());
	}

	/// <summary>
	/// Appends a hidden input to the caller's builder. When IsEditMode() is false, the builder is
	/// left unchanged.
	/// </summary>
	public void BuildHiddenField(StringBuilder HTMLString, string name, string val)
	{	if (!IsEditMode()) return;
		// Name and value are both attribute-encoded, so a quote in either one cannot close the
		// double-quoted attribute early.
		HTMLString.Append("<input type=\"hidden\" name=\""); HTMLString.Append(HttpUtility.HtmlAttributeEncode(name));
		HTMLString.Append("\" value=\"");HTMLString.Append(HttpUtility.HtmlAttributeEncode(val));HTMLString.Append("\">\n");
	}
	/// <summary>
	/// Converts the number and delegates to the string overload.
	/// </summary>
	public void ShowHiddenField(string name, int val)
	{	ShowHiddenField(name,val.ToString());
	}
	
	/// <summary>
	/// Writes straight to the response at the current output position. It goes through the
	/// string-returning builder, so nothing is written outside edit mode.
	/// </summary>
	public void ShowHiddenField(string name, string val)
	{	Response.Write(BuildHiddenField(name,val));
	}
	
	/// <summary>
	/// Converts the number and delegates to the string overload.
	/// </summary>
	public string BuildHiddenField(string name, int val)
	{	return BuildHiddenField(name,val.ToString());
	}
	
	/// <summary>
	/// Returns the same input markup as the StringBuilder overload, as a new string. Outside edit
	/// mode it returns an empty string, so callers can concatenate the result without checking.
	/// </summary>
	public string BuildHiddenField(string name, string val)
	{	if (!IsEditMode()) return "";
		StringBuilder ret = new StringBuilder();
		ret.Append("<input type=\"hidden\" name=\""); ret.Append(HttpUtility.HtmlAttributeEncode(name));
		ret.Append("\" value=\"");ret.Append(HttpUtility.HtmlAttributeEncode(val));ret.Append("\">\n");
		return ret.ToString();
	}
	
}
}

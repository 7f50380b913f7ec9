/*
 * Draws line and pie charts onto the inherited bitmap from the shared element list. WebLineChart
 * spaces points evenly so that the last one lands at the right margin, joins them with segments
 * and, once, draws labels, baseline and tick axis the same way the bar chart does. WebPieChart
 * needs UpdatePercentage first to turn values into fractions. ComposeImage then draws slices
 * coloured by list index, and GetDisplayString builds a legend that uses the same index-to-colour
 * mapping.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MelraBex
{
    public class WebLineChart : WebGraphic
    {
        public WebLineChart(int w, int h, double r, Color color):
            base(w, h, color)
        {
            m_Ratio = r;
        }

        public WebLineChart(int w, int h, double r, string color):
            base(w, h, color)
        {
            m_Ratio = r;
        }

        public override void ComposeImage()
        {
            // Only m_List[0] is compared with these sentinels below, so with two or more points
            // both end up as the first value; otherwise they stay at the sentinels.
            m_MaxValue = -99999;
            m_MinValue = 99999;
            int x, y2, d10, d10L, xPrev;

            int xStart = 0;
            xPrev = 0;
            //Draw Calculation Base
            Font font = new Font("Arial", 8);
            SolidBrush brush = new SolidBrush(m_TextColor);
            SolidBrush linebrush = new SolidBrush(m_LineColor);
            StringFormat vFormat = new StringFormat();
            StringFormat vFormat2 = new StringFormat();
            if (m_VerticalText)
            {
                vFormat.FormatFlags = StringFormatFlags.DirectionVertical;
            }


            int yCross = m_Bitmap.Height - m_BottomHeight;

            // A single point draws no line; only the baseline and axis below are drawn.
            if (m_List.Count > 1)
            {
                if (m_MaxValue < m_List[0].Valume)
                    m_MaxValue = m_List[0].Valume;

                if (m_MinValue > m_List[0].Valume)
                    m_MinValue = m_List[0].Valume;

                int dataChartWidth = m_Bitmap.Width - m_LeftWidth - m_LeftMargin - m_RightMargin;
                x = dataChartWidth / (m_List.Count - 1);
                dataChartWidth = x * (m_List.Count - 1);
                // The width is rounded down to a whole number of spacings so that the last point
                // lands exactly at width minus m_RightMargin. Example: width 400, m_LeftWidth 40
                // and margins of 10 leave 340; 7 points give 56-pixel spacing, 336 used, xStart
                // 44, and points at 54 through 390.
                xStart = m_Bitmap.Width - dataChartWidth - m_LeftMargin - m_RightMargin;
                xPrev = xStart + m_LeftMargin;
                d10L = m_Bitmap.Height - (int)(m_Ratio * (m_List[0].Valume - m_BaseValume)) - m_BottomHeight;
                if (m_ShowPoint)
                {
                    DrawPoint(xPrev, d10L, m_PointColor);
                }
                // The loop starts at 0 with xPrev and d10L already on the first point, so the
                // first segment has zero length and each later one joins the previous point to the
                // current one.
                for (int i = 0; i < m_List.Count; i++)
                {
                    y2 = yCross - (int)(m_Ratio * (m_List[i].Valume - m_BaseValume));
                    d10 = xStart + x * i + m_LeftMargin;
                    DrawLine(xPrev, d10L, d10, y2, m_LineSize, m_LineColor);
                    if (m_ShowPoint)
                    {
                        DrawPoint(d10, y2, m_PointColor);
                    }
                    if (m_ShowValue)
                    {
                        m_Graphics.DrawString(m_List[i].Valume.ToString() + m_Unit, font, linebrush, (float)(d10 + 4), (float)(y2 - 8), vFormat2);
                    }
                    if (!m_DrawSummary)
                    {
                        if (i % 2 == 1 || m_HorizontalShowAll == true)
                        {
                            // Labels shift 16 pixels left to sit under the point, or 8 for
                            // one-character labels; vertical text moves back 8.
                            float xp = d10 - 16;
                            if (m_List[i].Label.Length < 2)
                            {
                                xp = d10 - 8;
                            }
                            if (m_VerticalText)
                            {
                                m_Graphics.DrawString(m_List[i].Label, font, brush, (float)(xp + 8), (float)(yCross + 8), vFormat);
                            }
                            else
                            {
                                m_Graphics.DrawString(m_List[i].Label, font, brush, (float)xp, (float)(yCross + 4), vFormat);
                            }
                        }
                    }
                    xPrev = d10;
                    d10L = y2;
                }
                m_Shift += x;
            }
            if (!m_DrawSummary)
            {
                m_DrawSummary = true;
                xStart -= 4;
                Pen linepen = new Pen(Color.Blue, 1);
                //Draw Summary Line
                m_Graphics.DrawLine(linepen, 0, yCross + 2, m_Bitmap.Width, yCross + 2);
                if (m_LeftWidth > 0)
                {
                    m_Graphics.DrawLine(linepen, xStart, (float)0, xStart, (float)yCross);
                    if (m_VerticalStep == 0)
                    {
                        if (m_Ratio < 0.1)
                        {
                            x = Math.Max(yCross / 500, 1) * 100;
                        }
                        else if (m_Ratio < 10)
                        {
                            x = yCross / 50 * 10;
                        }
                        else
                        {
                            x = yCross / 5;
                        }
                    }
                    else
                    {
                        // x is reused here as the tick spacing in pixels, chosen the same way as
                        // in the bar chart.
                        x = (int)(m_VerticalStep * m_Ratio);
                    }
                    // The font, brush and format are replaced before the tick labels, and the
                    // replacements are disposed at the end.
                    font.Dispose();
                    brush.Dispose();
                    vFormat.Dispose();
                    font = new Font("Arial", 8);
                    brush = new SolidBrush(m_TextColor);
                    vFormat = new StringFormat();
                    double txtval;
                    
                    txtval = m_BaseValume;
                    for (int i = 1; i < 500; i++)
                    {
                        if (m_VerticalStep == 0)
                        {
                            txtval = (double)(x * i) / m_Ratio;
                            y2 = yCross - x * i;
                        }
                        else
                        {
                            txtval = m_VerticalStep * i;
                            y2 = yCross - (int)((txtval -m_BaseValume) * m_Ratio);
                        }
                        if (y2 <= yCross)
                        {
                            if (y2 < 10)
                                break;
                            DrawLine(xStart - 8, y2, xStart, y2, 1, m_LineColor);

                            m_Graphics.DrawString(txtval.ToString() + m_Unit, font, brush, (float)8, (float)(y2 - 8), vFormat);
                        }
                    }
                }
                linepen.Dispose();
            }
            font.Dispose();
            brush.Dispose();
            linebrush.Dispose();
            vFormat.Dispose();
            vFormat2.Dispose();
        }
    }

    public class WebPieChart : WebGraphic
    {
		public WebPieChart(int w, int h, Color color):
            base(w, h, color)
        {
        }

		public WebPieChart(int w, int h, string color):
            base(w, h, color)
        {
        }

        public override void UpdatePercentage(String others)
        {
			if(m_List.Count < 1)
				return;

            int cbase = 0;

            for(int cindex = 0; cindex < m_List.Count; cindex++)
            {
                cbase += m_List[cindex].Valume;
            }
			// A total below 1, including all zeros, empties the list, so ComposeImage then draws a
			// plain full circle.
			if(cbase < 1)
			{
				m_List.Clear();
				return;
			}
            float listoverpercentage = 0;
            for (int cindex = m_List.Count - 1; cindex >= 0; cindex--)
            {
                m_List[cindex].Percent = (float)(m_List[cindex].Valume) / (float)cbase;

                // Each Percent is a fraction of the total; only items of at least 1% count toward
                // the sum used for the others slice.
                if (m_List[cindex].Percent >= 0.01)
                    listoverpercentage += m_List[cindex].Percent;
            }

            // The extra element, built from 1 and others, takes the share of the items under 1%.
            // Example: values 600, 395, 3 and 2 give .6, .395, .003 and .002, the counted sum is
            // .995, and others gets .005.
            if (others != null)
            {
                ChartElement newelement = new ChartElement(1, others);
                newelement.Percent = 1 - listoverpercentage;
                m_List.Add(newelement);
            }
        }

        public override void ComposeImage()
        {
            SolidBrush brush = new SolidBrush(Color.Aqua);
            if (m_List.Count == 0)
            {
                m_Graphics.FillEllipse(brush, 2, 2, m_Width - 4, m_Height - 4);
                brush.Dispose();
                return;
            }

            int stackDegree = 0;
            int currPart = 45;
            m_Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            for (int i = 0; i < m_List.Count; i++)
            {
                // Drawing stops at a full circle or when the colour set runs out; slices under 1%
                // are skipped unless they are last.
                if (stackDegree >= 360)
                    break;
                if (i >= m_ColorSet.Length)
                    break;

                if (m_List[i].Percent < 0.01 && i < m_List.Count - 1)
                    continue;

                currPart = (int)((float)m_List[i].Percent * 360);
                // The last slice takes whatever remains, which closes the circle after int
                // truncation. Continuing the example: 216 + 142 degrees, the two small items are
                // skipped, and others gets 360 - 358 = 2.
                if(i ==  m_List.Count -1)
                    currPart = 360 - stackDegree;
                brush.Color = m_ColorSet[i];
                // Slices start at 0 degrees, the positive x-axis, and go clockwise, inset 2 pixels
                // from the bitmap edge.
                m_Graphics.FillPie(brush, 2, 2, m_Width - 4, m_Height - 4, stackDegree, currPart);
                stackDegree += currPart;

            }
            brush.Dispose();
        }

        public string GetDisplayString(string linkinfo)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<table width=\"100%\" cellpadding=0 cellspacing=2 border=0>\n");
            builder.Append("<tr><td colspan=4 align=center>\n");
            builder.Append("<img src='");
            builder.Append(linkinfo);
            builder.Append("'>");
            builder.Append("</td></tr>\n");
            builder.Append("<tr><td colspan=2>&nbsp;");
            builder.Append("</td></tr>\n");
            for (int i = 0; i < m_List.Count; i++)
            {
                // Only an exact zero is hidden, so items under 1% that the pie skipped still get a
                // legend row.
                if (m_List[i].Percent == 0)     // not visible
                    continue;
                builder.Append("<tr><td width=10 bgcolor='");
                // The swatch colour is written as six hex digits, two each for red, green and
                // blue, taken from the same index the pie used.
                builder.Append(m_ColorSet[i].R.ToString("X2"));
                builder.Append(m_ColorSet[i].G.ToString("X2"));
                builder.Append(m_ColorSet[i].B.ToString("X2"));
                builder.Append("'>&nbsp;</td><td nowrap><font size=2>");
                builder.Append("&nbsp;&nbsp;");
                builder.Append(m_List[i].Label);
                builder.Append("</font></td><td nowrap align='right'><font size=2>");
                builder.Append(m_List[i].GetPercentage());
                builder.Append("</font></td></tr>\n");
            }
            builder.Append("</table>");
            return (builder.ToString());
        }

    }

}

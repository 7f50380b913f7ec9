/*
 * Draws bar charts onto the inherited bitmap and records clickable link rectangles for them.
 * ComposeImage works out the layout values m_BottomHeight, m_Ratio and m_Step only when they are
 * still zero, then keeps them in the shared fields for later calls. It then draws a value ruler,
 * gradient bars with optional values and labels, a baseline and a left tick axis. After one call
 * m_DrawSummary is true, so axis and labels are drawn once, and m_Shift has moved by one bar
 * width, so a further series drawn with a new list sits beside the first. GenerateArea repeats the
 * layout to rebuild AreaList without drawing, and GetDisplayString wraps the image in an HTML
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using System.Web;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MelraBex
{
    /// <summary>
    /// An area coordinate string in the "left,top,right,bottom" form built below, paired with the
    /// URL it links to.
    /// </summary>
    public class LinkArea
    {
        public String Area { get; set; }
        public String LinkURL { get; set; }

        public LinkArea(String a, String url)
        {
            Area = a;
            LinkURL = url;
        }
    }

    public class WebBarChart : WebGraphic
    {
        /// <summary>
        /// Filled by ComposeImage without clearing first, so repeated calls add to earlier entries;
        /// GenerateArea starts a fresh list.
        /// </summary>
        public List<LinkArea> AreaList = new List<LinkArea>();
        public WebBarChart(int w, int h, double r, Color color):
            base(w, h, color)
        {
            m_Ratio = r;
        }

        public WebBarChart(int w, int h, double r, string color):
            base(w, h, color)
        {
            m_Ratio = r;
        }

        //replace defaul width calculation
        public void SetBarCount(int BarCount)
        {
            // Replaces the width worked out at construction with one sized for the bars, so m_Step
            // must already be set. Example: 10 bars with a step of 30, margins of 20 and 10 and a
            // 40-pixel ruler give 370. The bitmap and graphics are recreated, so this must run
            // before any drawing.
            m_Width = (BarCount * m_Step) + m_LeftMargin + m_RightMargin + m_RulerWidth;
            m_Bitmap = new Bitmap(m_Width, m_Height);
            m_Graphics = Graphics.FromImage(m_Bitmap);
            if (m_GrayBackGround)
            {
                FillBackground(m_BackgroundColor);
            }
            else
            {
                m_Graphics.Clear(m_BackgroundColor);
            }
        }

        public override void ComposeImage()
        {
            try
            {
                int x, y, h;

                int xStart = 0;
                int ySpace = 0;
                x = 0;
                //Draw Calculation Base
                Font font = new Font("Arial", 8);
                SolidBrush brush = new SolidBrush(m_TextColor);
                SolidBrush summarybrush = new SolidBrush(Color.Blue);
                SolidBrush linebrush = new SolidBrush(m_LineColor);
                Pen linepen = new Pen(Color.Blue, 1);

                StringFormat vFormat = new StringFormat();
                StringFormat vFormat2 = new StringFormat();
                if (m_VerticalText)
                {
                    vFormat.FormatFlags = StringFormatFlags.DirectionVertical;
                    if (m_BottomHeight == 0)
                    {
                        // The tallest vertical label is measured at a width of 100, and 20 pixels
                        // are added to reserve the strip below the baseline.
                        SizeF size = m_Graphics.MeasureString(MaxLengthText, font, 100, vFormat);
                        //caculate how deep the text will be for summary space
                        m_BottomHeight = (int)size.Height + 20;
                    }
                }

                if (m_Ratio == 0)
                {
                    double s2 = (m_MaxValue - m_BaseValume);
                    if (s2 >= 1)
                    {
                        // m_Ratio is pixels per value unit. Example: height 300, bottom 60, top
                        // margin 20, max 110 and base 10 give 220 / 100 = 2.2. A range under 1
                        // falls back to 1.
                        m_Ratio = (m_Height - m_BottomHeight - m_TopMargin) / s2;
                    }
                    else
                    {
                        m_Ratio = 1;
                    }
                }                

                if (m_ShowValueVertical)
                {
                    vFormat2.FormatFlags = StringFormatFlags.DirectionVertical;
                }

                ySpace = m_Bitmap.Height - m_BottomHeight;

                // An empty list still gets its layout values set above but draws nothing.
                if (m_List.Count == 0)
                    return;

                if (m_RulerWidth > 0)
                {
                    Double deltaEachrow;
                    Double val = m_BaseValume;
                    Double currsize = m_MaxValue - m_BaseValume;
                    StringFormat drawFormat = new StringFormat();
                    drawFormat.Alignment = StringAlignment.Far;
                    deltaEachrow = currsize / 10;
                    int digit = ((int)deltaEachrow).ToString().Length;
                    // Example: a range of 250 gives 25, which has 2 digits, so 250 / 100 * 10 = 25
                    // units between ruler labels.
                    deltaEachrow = (currsize / Math.Pow(10, digit)) * Math.Pow(10, digit - 1);
                    if (deltaEachrow > 0)
                    {
                        y = ySpace - 10;
                        // Labels start 10 pixels above the baseline at the base value and climb by
                        // one step's worth of pixels until they would pass 10 pixels from the top.
                        while (y >= 10)
                        {
                            m_Graphics.DrawString(val.ToString(), font, linebrush, (float)m_LeftMargin + m_RulerWidth - 6, (float)y, drawFormat);
                            val += deltaEachrow;
                            y = ySpace - (int)((val - m_BaseValume) * m_Ratio) - 10;
                        }
                        m_Graphics.DrawLine(linepen, (float)m_LeftMargin + m_RulerWidth, (float)10, (float)m_LeftMargin + m_RulerWidth, (float)ySpace + 2);
                    }
                }

                if (m_Step == 0)
                {
                    int dataChartWidth = m_Bitmap.Width - m_LeftWidth - m_RightMargin - m_RulerWidth;
                    // Example: width 400, m_LeftWidth 50, right margin 10 and no ruler leave 340
                    // pixels; with a bar size of 20 and 8 items the step is 320 / 8 = 40. A left
                    // margin of 10 then gives an xStart of 40, so bar i starts at 50 + 40i plus
                    // m_Shift.
                    m_Step = (int)((dataChartWidth - m_BarSize) / m_List.Count);
                    xStart = m_Bitmap.Width - dataChartWidth - m_LeftMargin - m_RightMargin;
                }
                else
                {
                    xStart = m_LeftMargin + m_RulerWidth;
                }

                for (int i = 0; i < m_List.Count; i++)
                {
                    ChartElement item = m_List[i];
                    // A "[SPACE]" item keeps its slot, because x depends on i, but draws nothing.
                    if (item.Label == "[SPACE]")
                        continue;
                    // Bars grow up from the baseline. With ratio 2.2, base 10 and value 60, h =
                    // 110 and the bar's top is 110 pixels above ySpace.
                    h = (int)(m_Ratio * (m_List[i].Valume- m_BaseValume));
                    y = ySpace - h;

                    x = xStart + m_Step * i + m_LeftMargin + m_Shift;

                    // Overwrites m_LineColor, so after the loop it holds the last bar's colour,
                    // which the axis ticks below then use; value text keeps the brush made from
                    // the earlier colour.
                    m_LineColor = item.BarColor.IsEmpty ? m_ColorSet[i % m_ColorSet.Length] : item.BarColor;

                    DrawWebBar(x, y, m_BarSize, h, m_LineColor);
                    if (!String.IsNullOrEmpty(item.LinkURL))
                    {
                        // The clickable rectangle spans the bar's width but lies in the label
                        // strip below the baseline, from ySpace + 8 to ySpace + BottomHeight, not
                        // over the bar itself.
                        AreaList.Add(new LinkArea(String.Format("{0},{1},{2},{3}",x, (ySpace + 8),(x + m_BarSize), ySpace + BottomHeight),item.LinkURL));
                    }

                    if (m_ShowValueVertical)
                    {
                        // For vertical text the measured horizontal width becomes its height, so
                        // the text ends just above the bar top.
                        SizeF sizeText = m_Graphics.MeasureString(item.Valume.ToString() + m_Unit, font);

                        m_Graphics.DrawString(item.Valume.ToString() + m_Unit, font, linebrush, (float)x, (float)(y - sizeText.Width), vFormat2);
                    }
                    else if (m_ShowValue)
                    {
                        m_Graphics.DrawString(item.Valume.ToString() + m_Unit, font, linebrush, (float)x, (float)(y - 12), vFormat2);
                    }
                    if (!m_DrawSummary)
                    {
                        // Only odd-indexed items are labelled unless m_HorizontalShowAll is set;
                        // items with a link are labelled in blue.
                        if (i % 2 == 1 || m_HorizontalShowAll == true)
                        {
                            if (m_VerticalText)
                            {
                                if(!string.IsNullOrEmpty(item.LinkURL))
                                {
                                    m_Graphics.DrawString(item.Label, font, summarybrush, x, (float)(ySpace + 8), vFormat);
                                }
                                else
                                {
                                    m_Graphics.DrawString(item.Label, font, brush, x, (float)(ySpace + 8), vFormat);
                                }
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(item.LinkURL))
                                {
                                    m_Graphics.DrawString(item.Label, font, summarybrush, (float)x, (float)(ySpace + 4), vFormat);
                                }
                                else
                                {
                                    m_Graphics.DrawString(item.Label, font, brush, (float)x, (float)(ySpace + 4), vFormat);
                                }
                            }
                        }
                    }
                }
                int YInterval = 20;
                if (!m_DrawSummary)
                {
                    // Set true so that later calls, such as a second series, skip the labels,
                    // baseline and axis.
                    m_DrawSummary = true;
                    xStart -= 4;
                    //Draw Summary Line
                    m_Graphics.DrawLine(linepen, 0, ySpace + 2, m_Bitmap.Width, ySpace + 2);
                    if (m_LeftWidth > 0)
                    {
                        m_Graphics.DrawLine(linepen, xStart, (float)0, xStart, (float)ySpace);
                        if (m_VerticalStep == 0)
                        {
                            // Example with ySpace 240: a ratio under 0.1 gives max(0, 1) * 100 =
                            // 100 pixels per tick, a ratio under 10 gives 240 / 50 * 10 = 40, and
                            // anything larger gives 48. With m_VerticalStep set, the spacing is
                            // that step times the ratio.
                            if (m_Ratio < 0.1)
                            {
                                YInterval = Math.Max(ySpace / 500, 1) * 100;
                            }
                            else if (m_Ratio < 10)
                            {
                                YInterval = ySpace / 50 * 10;
                            }
                            else
                            {
                                YInterval = ySpace / 5;
                            }
                        }
                        else
                        {
                            YInterval = (int)(m_VerticalStep * m_Ratio);
                        }
                        font = new Font("Arial", 8);
                        brush = new SolidBrush(m_TextColor);
                        vFormat = new StringFormat();
                        Double number = 0;
                        for (int i = 1; i < 500; i++)
                        {
                            if (m_VerticalStep == 0)
                            {
                                // Example: 40-pixel ticks at ratio 2 are labelled 20, 40, 60 at
                                // 40, 80 and 120 pixels above the baseline; the loop stops once a
                                // tick is less than 10 pixels from the top.
                                number = ((float)YInterval * i) / m_Ratio;
                                y = ySpace - YInterval * i;
                            }
                            else
                            {
                                number = m_VerticalStep * i;
                                y = ySpace - (int)((number - m_BaseValume) * m_Ratio);
                            }
                            if (y <= ySpace)
                            {
                                if (y < 10)
                                    break;

                                DrawLine(xStart - 8, y, xStart, y, 1, m_LineColor);
                                m_Graphics.DrawString(number.ToString() + m_Unit, font, brush, (float)8, (float)(y - 8), vFormat);
                            }
                        }


                    }
                }
                // Moves the next series one bar width to the right.
                m_Shift += m_BarSize;
                linepen.Dispose();
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        /// <summary>
        /// Repeats ComposeImage's layout to rebuild only the link rectangles. It reads the current
        /// m_Shift and does not advance it, so its result depends on whether it runs before or
        /// after ComposeImage.
        /// </summary>
        public void GenerateArea()
        {
            AreaList = new List<LinkArea>();
            try
            {
                int x, h;

                int xStart = 0;
                int ySpace = 0;
                x = 0;
                //Draw Calculation Base
                Font font = new Font("Arial", 8);
                SolidBrush brush = new SolidBrush(m_TextColor);
                SolidBrush linebrush = new SolidBrush(m_LineColor);
                Pen linepen = new Pen(Color.Blue, 1);

                StringFormat vFormat = new StringFormat();
                StringFormat vFormat2 = new StringFormat();
                if (m_VerticalText)
                {
                    vFormat.FormatFlags = StringFormatFlags.DirectionVertical;
                    if (m_BottomHeight == 0)
                    {
                        SizeF size = m_Graphics.MeasureString(MaxLengthText, font, 100, vFormat);
                        //caculate how deep the text will be for summary space
                        m_BottomHeight = (int)size.Height + 20;
                    }
                }

                if (m_Ratio == 0)
                {

                    double s2 = (m_MaxValue - m_BaseValume);
                    if (s2 >= 1)
                    {
                        m_Ratio = (m_Height - m_BottomHeight - m_TopMargin) / s2;
                    }
                    else
                    {
                        m_Ratio = 1;
                    }
                }

                ySpace = m_Bitmap.Height - m_BottomHeight;

                if (m_List.Count == 0)
                    return;

                if (m_Step == 0)
                {
                    int dataChartWidth = m_Bitmap.Width - m_LeftWidth - m_RightMargin - m_RulerWidth;
                    m_Step = (int)((dataChartWidth - m_BarSize) / m_List.Count);
                    xStart = m_Bitmap.Width - dataChartWidth - m_LeftMargin - m_RightMargin;
                }
                else
                {
                    xStart = m_LeftMargin + m_RulerWidth;
                }

                for (int i = 0; i < m_List.Count; i++)
                {
                    ChartElement item = m_List[i];
                    if (item.Label == "[SPACE]")
                        continue;
                    h = (int)(m_Ratio * (m_List[i].Valume - m_BaseValume));
                    x = xStart + m_Step * i + m_LeftMargin + m_Shift;

                    if (!String.IsNullOrEmpty(item.LinkURL))
                    {
                        AreaList.Add(new LinkArea(String.Format("{0},{1},{2},{3}", x, (ySpace + 8), (x + m_BarSize), ySpace + BottomHeight), item.LinkURL));
                    }
                }
            }
            catch (Exception ex)
            {
                DataProcessorsBase.DumpError(ex);
            }
        }

        public void DrawWebBar(int x, int y, int w, int h, Color color)
        {
            try
            {
                Pen borderline = new Pen(Color.Black, 1);
                Rectangle rect = new Rectangle(x, y, w, h);
                // The gradient runs from the bar colour to white at 135 degrees. A zero-height
                // bar, where the value equals the base, makes this constructor throw, and the
                // empty catch leaves that bar undrawn.
                LinearGradientBrush brush = new LinearGradientBrush(rect, color, Color.White, 135, true);
                Region br = new Region(rect);
                m_Graphics.FillRegion(brush, br);
                m_Graphics.DrawRectangle(borderline, rect);
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// linkinfo becomes the img src; when AreaLink is given, usemap='#AreaLink' ties the image
        /// to a map of that name. A spacer row follows.
        /// </summary>
        public string GetDisplayString(string linkinfo, string AreaLink)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("<table width=\"100%\" cellpadding=0 cellspacing=2 border=0>\n");
            builder.Append("<tr><td colspan=4 align=center>\n");
            builder.Append("<img src='");
            builder.Append(linkinfo);
            builder.Append("'");
            if (!string.IsNullOrEmpty(AreaLink))
            {
                builder.AppendFormat(" usemap='#{0}'", AreaLink);
            }
            builder.Append(" border=\"0\"></td></tr>\n");
            builder.Append("<tr><td colspan=2>&nbsp;");
            builder.Append("</td></tr>\n");
            builder.Append("</table>");
            return (builder.ToString());
        }
    }
}

/*
 * Draws a chart into an in-memory bitmap and returns it as JPEG bytes or saves it as a GIF file.
 * The bitmap is created and painted in Init, and it is never replaced after that. Callers feed
 * values through AddData, which tracks the running minimum, maximum and longest label. NewChart
 * and the color-set methods choose the line color from a rotating palette. The drawing itself
 * happens in ComposeImage, which does nothing here and is overridden by the chart subclasses.
 * GetImage composes the chart and encodes it.
 */
#region Imports
using System;
using System.Drawing;
using System.IO;
#endregion

namespace MelraBex
{
    public class WebGraphic
    {
        protected System.Drawing.Bitmap m_Bitmap;
        protected System.Drawing.Graphics m_Graphics;
        protected int m_Width, m_Height;
        protected Color m_LineColor, m_PointColor, m_TextColor;
        protected ElementList m_List;

        protected string m_Unit = "";
        protected int m_BottomHeight = 20;
        protected int m_LeftMargin = 4;
        public double m_Ratio = .3;
        protected int m_TopMargin = 60;
        protected int m_RightMargin = 4;
        protected int m_BaseValume;
        protected bool m_HorizontalShowAll = true;

        protected bool m_GrayBackGround = true;
        protected int m_LineSize = 2;
        protected int m_LeftWidth;
        protected int m_Shift;
        protected bool m_VerticalText;
        protected bool m_ShowPoint;
        protected bool m_ShowValue, m_ShowValueVertical;

        // sum of data
        protected bool m_DrawSummary;
        /// <summary>
        /// Init seeds this with int.MinValue and m_MinValue with int.MaxValue, so the first AddData
        /// call replaces both sentinels with its own value.
        /// </summary>
        protected double m_MaxValue;
        protected double m_MinValue;
        protected double m_VerticalStep;
        protected bool m_VerianColor = true;

        protected int m_ColorIndex; // reset if we pass a valid index in NewChart
        protected bool m_NeedCompose;

        protected int m_BarSize = 20;
        protected string MaxLengthText = "";

        protected int m_RulerWidth;

        protected System.Drawing.Color m_BackgroundColor;

        /// <summary>
        /// Init points this at the shared static default array, so the instance and the class hold
        /// the same array until SetChartColorSets assigns a new one.
        /// </summary>
        public System.Drawing.Color[] m_ColorSet;

        /// <summary>
        /// This array is static, so every WebGraphic built afterwards shares it. It must be set
        /// before an instance calls NewChart, because NewChart reads its Length.
        /// </summary>
        public static System.Drawing.Color[] m_DefaultColorSet;

        public int m_Step;

        public WebGraphic (int w, int h, Color color)
        {
            Init (w, h, color);
        }
        public WebGraphic (int w, int h, string color)
        {
            Init (w, h, GetColorFromRGBString (color));
        }
        public WebGraphic (int w, int h)
        {
            Init (w, h, Color.White);
        }

        /// <summary>
        /// Every constructor routes here, so the bitmap size is fixed at this point. The color
        /// index is not reset here, so it starts at 0.
        /// </summary>
        public void Init (int w, int h, System.Drawing.Color color)
        {
            m_Width = w;
            m_Height = h;
            m_Bitmap = new System.Drawing.Bitmap(m_Width, m_Height);
            m_Graphics = System.Drawing.Graphics.FromImage(m_Bitmap);

            m_BackgroundColor = color;
            // At this point m_GrayBackGround still holds its initializer value of true, so the
            // GrayBackGround setter can only affect later BkColor calls.
            if (m_GrayBackGround)
                FillBackground (m_BackgroundColor);
            else
                m_Graphics.Clear (m_BackgroundColor);

            m_LineColor = Color.Black;
            m_PointColor = Color.Black;
            m_TextColor = Color.Black;
            m_List = new ElementList();
            m_ColorSet = m_DefaultColorSet;
            m_MaxValue = int.MinValue;
            m_MinValue = int.MaxValue;
        }

        /// <summary>
        /// Takes comma-separated six-digit hex colors, for example "FF0000,00FF00". The first color
        /// becomes the line color, and the index moves to 1 so that the next NewChart takes the
        /// second color.
        /// </summary>
        public void SetChartColorSets (string text)
        {
            string[] tmp = text.Split (',');
            m_ColorSet = new Color[tmp.Length];
            for (int i=0; i<tmp.Length; i++)
                m_ColorSet[i] = GetColorFromRGBString (tmp[i]);

            if (m_ColorSet.Length != 0)
            {
                m_ColorIndex = 0;
                m_LineColor = m_ColorSet[m_ColorIndex++];
            }
        }

        /// <summary>
        /// Any entry that GetColorFromRGBString cannot parse becomes black in the table, so the
        /// table keeps one slot per comma-separated entry.
        /// </summary>
        public static void SetDefaultColorSets (string text)
        {
            string[] tmp = text.Split (',');
            m_DefaultColorSet = new Color[tmp.Length];
            for (int i=0; i<tmp.Length; i++)
                m_DefaultColorSet[i] = GetColorFromRGBString (tmp[i]);
        }

        /// <summary>
        /// Clears the whole bitmap first, so anything drawn before is lost. If drawing throws, the
        /// exception is swallowed and the cleared surface is left as it is.
        /// </summary>
        public void FillBackground (System.Drawing.Color BgColor)
        {
            try
            {
                m_Graphics.Clear (BgColor);
                // make a 2 - color background
                Rectangle rec = new Rectangle (0, 0, m_Width, m_Height);
                // With a 90-degree angle the gradient runs vertically, from white at one edge to
                // the background color at the other.
                System.Drawing.Drawing2D.LinearGradientBrush brush = new System.Drawing.Drawing2D.LinearGradientBrush (rec, Color.White, BgColor, 90, true);
                Region rg = new Region (rec);
                m_Graphics.FillRegion (brush, rg);
            }
            catch (System.Exception /*ex*/)
            {
                // no vga card, etc.
            }
        }

        /// <summary>
        /// Parses a string of exactly six hex digits, two for each channel. For example, "FFFFA0"
        /// gives r=255, g=255 and b=160. Any other length, or a non-hex digit, gives black.
        /// </summary>
        public static Color GetColorFromRGBString (string color)
        {
            if (color.Length != 6)
                return Color.Black;

            try
            {
                int r = int.Parse (color.Substring (0, 2), System.Globalization.NumberStyles.HexNumber);
                int g = int.Parse (color.Substring (2, 2), System.Globalization.NumberStyles.HexNumber);
                int b = int.Parse (color.Substring (4, 2), System.Globalization.NumberStyles.HexNumber);

                return Color.FromArgb (r, g, b);
            }
            catch (System.Exception /*ex*/)
            {
            }
            return Color.Black;
        }

        public void DrawLine (int x1, int y1, int x2, int y2, int w, Color color)
        {
            Pen p = new Pen (color, w);
            m_Graphics.DrawLine (p, x1, y1, x2, y2);
        }
        public void DrawPoint (int x, int y, Color color)
        {
            Pen p = new Pen(color, 1);
            // Draws a 4x4 circle outline centred on (x, y), which is why 2 is subtracted from each
            // coordinate.
            m_Graphics.DrawEllipse(p, x-2, y-2, 4, 4);
        }

        public void SaveTo(string fn)
        {
            try
            {
                // Any exception during saving is swallowed, so the caller gets no signal that the
                // file was not written.
                m_Bitmap.Save(fn, System.Drawing.Imaging.ImageFormat.Gif);
            }
            catch (System.Exception /*e*/)
            {
            }
        }
        /// <summary>
        /// Replaces the data list, but the min/max values and the longest label carry over from
        /// earlier charts. A colorindex inside the palette is used as given. An index outside it
        /// keeps the current position, unless that position is itself out of range, for example -1
        /// after DrawColor or 3 in a three-color set. In that case the index wraps back to 0. The
        /// post-increment moves the next chart to the following color.
        /// </summary>
        public void NewChart (int colorindex)
        {
            m_List = new ElementList();
            if (colorindex >= 0 && colorindex < m_ColorSet.Length)
                m_ColorIndex = colorindex;
            else if (m_ColorIndex < 0 || m_ColorIndex >= m_ColorSet.Length)
                m_ColorIndex = 0;
            m_LineColor = m_ColorSet[m_ColorIndex++];
        }

        /// <summary>
        /// Marks the chart as needing composition and widens the running min/max. For example,
        /// after the values 5, -2 and 9, the min is -2 and the max is 9.
        /// </summary>
        public void AddData(int val, string text)
        {
            m_List.Add (new ChartElement (val, text));
            m_NeedCompose = true;
            // sum of data
            if (m_MaxValue < val)
                m_MaxValue = val;
            if (m_MinValue > val)
                m_MinValue = val;

            // Keeps the longest label seen, which is available for sizing text areas. When two
            // labels have equal length, the earlier one stays.
            if (MaxLengthText.Length < text.Length)
                MaxLengthText = text;
        }
        public void AddData(int val, string text, System.Drawing.Color color, string url)
        {
            ChartElement el = new ChartElement (val, text);
            el.BarColor = color;
            el.LinkURL = url;
            m_List.Add (el);
            m_NeedCompose = true;
            // sum of data
            if (m_MaxValue < val)
                m_MaxValue = val;
            if (m_MinValue > val)
                m_MinValue = val;

            if (MaxLengthText.Length < text.Length)
                MaxLengthText = text;
        }
        /// <summary>
        /// Builds a new list in reverse order. The min/max values and the longest label are
        /// unaffected, because they do not depend on order.
        /// </summary>
        public void Reverse ()
        {
            ElementList ori = m_List;

            m_List = new ElementList ();
            for (int i=ori.Count-1; i>=0; i--)
                m_List.Add (ori[i]);
        }
        public int BottomHeight
        {
            get { return m_BottomHeight; }
            set { m_BottomHeight = value; }
        }
        public int LeftWidth
        {
            get { return m_LeftWidth; }
            set { m_LeftWidth = value; }
        }
        public double VerticalStep
        {
            get { return m_VerticalStep; }
            set { m_VerticalStep = value; }
        }
        public bool VerticalText
        {
            set { m_VerticalText = value; }
        }
        public bool HorizontalShowAll
        {
            set
            {
                m_HorizontalShowAll = value;
            }
        }
        public double Ratio
        {
            set { m_Ratio = value; }
        }

        public int BaseValume
        {
            get { return m_BaseValume; }
            set { m_BaseValume = value; }
        }
        public int LeftMargin
        {
            set { m_LeftMargin = value; }
        }
        public int RightMargin
        {
            set { m_RightMargin = value; }
        }
        public string Unit
        {
            set { m_Unit = value; }
        }
        public int LineSize
        {
            set { m_LineSize = value; }
        }
        public bool ShowPoint
        {
            set { m_ShowPoint = value; }
        }
        public bool ShowValue
        {
            set { m_ShowValue = value; }
        }
        public bool ShowValueVertical
        {
            set { m_ShowValueVertical = value; }
        }
        /// <summary>
        /// Paints over the current bitmap at once, which erases anything already drawn. Errors are
        /// ignored.
        /// </summary>
        public string BkColor
        {
            set
            {
                try
                {
                    if (m_GrayBackGround)
                        FillBackground (GetColorFromRGBString (value));
                    else
                        m_Graphics.Clear (GetColorFromRGBString (value));
                }
                catch
                {
                }
            }
        }
        public int RulerWidth
        {
            set { m_RulerWidth = value; }
        }
        public int BarSize
        {
            set { m_BarSize = value; }
        }
        public int BarStep
        {
            set { m_Step = value; }
        }
        public string LineColor
        {
            set { m_LineColor = GetColorFromRGBString (value); }
        }
        /// <summary>
        /// Sets the line, point and text colors together. Setting the index to -1 makes the next
        /// NewChart that gets an out-of-range index restart the palette at 0.
        /// </summary>
        public string DrawColor
        {
            set
            {
                m_LineColor = GetColorFromRGBString (value);
                m_PointColor = m_LineColor;
                m_TextColor = m_LineColor;
                m_ColorIndex = -1;
            }
        }
        public string PointColor
        {
            set { m_PointColor = GetColorFromRGBString (value); }
        }
        public bool GrayBackGround
        {
            set { m_GrayBackGround = value; }
        }
        public int Width
        {
            set { m_Width = value; }
        }
        public int Height
        {
            set { m_Height = value; }
        }
        public string TextColor
        {
            set { m_TextColor = GetColorFromRGBString (value); }
        }

        public int Count
        {
            get { return m_List.Count; }
        }

        /// <summary>
        /// Writes the bitmap as it stands, without calling ComposeImage first.
        /// </summary>
        public void Save(Stream stream, System.Drawing.Imaging.ImageFormat format)
        {
		    m_Bitmap.Save(stream, format);
	    }

        /// <summary>
        /// Composes only when AddData has flagged new data. The result is encoded as JPEG into
        /// memory and returned as a byte array.
        /// </summary>
        public byte[] GetImage()
        {
            if (m_NeedCompose) ComposeImage();
            MemoryStream outStream = new MemoryStream();
            m_Bitmap.Save(outStream, System.Drawing.Imaging.ImageFormat.Jpeg);
            return outStream.ToArray();
        }

        #region member class
        public class ChartElement
        {
            public float Percent;
            public int Valume;
            public string Label;

            // user defined extension
            public System.Drawing.Color BarColor;
            public string LinkURL;

            public ChartElement (int v, string t)
            {
                Valume = v;
                Label = t;
            }

            /// <summary>
            /// Percent is a fraction, so 0.256 becomes "25.60 %". Values of 1 or less use "0.00",
            /// so that 0.005 shows as "0.50 %"; with "##.00" it would lose its leading zero and
            /// show as ".50 %".
            /// </summary>
            public string GetPercentage ()
            {
                float p = Percent * 100;
                if (p > 1)
                    return p.ToString ("##.00") + " %";
                else
                    return p.ToString ("0.00") + " %";
            }
        }
        public class ElementList : System.Collections.ArrayList
        {
            /// <summary>
            /// Hides the ArrayList indexer. An out-of-range index returns null instead of throwing.
            /// </summary>
            public new ChartElement this[int idx]
            {
                get
                {
                    if (idx < 0 || idx >= Count)
                        return null;
                    return (ChartElement) base[idx];
                }
            }
        }

        #endregion


        /// <summary>
        /// The virtual ComposeImage() runs first, so the file holds the subclass's drawing.
        /// </summary>
        public virtual void ComposeImage (string fn)
        {
            ComposeImage ();
            SaveTo (fn);
        }
        /// <summary>
        /// The base class draws nothing here. The chart subclasses supply the drawing and the
        /// percentage update.
        /// </summary>
        public virtual void ComposeImage ()
        {
        }
        public virtual void UpdatePercentage (string others)
        {
        }
    }
}

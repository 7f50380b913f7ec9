/*
 * Renders a line of text onto a fixed-size JPEG banner with layered pseudo-3D effects.
 * ComposerImage builds a base canvas from either a solid color or a background image file. Then,
 * depending on m_ThreeDSize, it overlays a shaded shadow layer, a stack of extrusion copies and a
 * bevel-shaded face layer, and saves the result to a stream, a file or both. Each shaded layer is
 * drawn on a white scratch bitmap, post-processed pixel by pixel, and copied onto the canvas by
 * MergeBitmap, which treats pure white as empty. The shading helpers compare pixels against
 * m_TextColor, which ComposerImage reassigns before each layer, so they depend on running right
 * after it is set.
 */
using System;
using System.Web;
using System.Drawing;
using System.IO;
using System.Drawing.Drawing2D;

namespace MelraBex
{
    /// <summary>
    /// Public fields hold the render settings and are read only when ComposerImage runs, so callers
    /// set them between construction and that call.
    /// </summary>
    public class BannerImage
    {
        /// <summary>
        /// Family name passed to every Font created in ComposerImage; every layer uses it in bold
        /// at m_FontSize.
        /// </summary>
        public string m_FontName = "经典隶变简";
        /// <summary>
        /// Six-character color string parsed by GetColorFromRGBString and used for the face text
        /// drawn at m_Left, m_Top.
        /// </summary>
        public string m_FontColor = "BA4319";    // 3D Font Color
        public int m_FontSize = 36;       // Font Size
        /// <summary>
        /// Selects the shadow shading: 2 uses the neighborhood fade of StyleGenerateB, and any
        /// other value uses the gradient bands of StyleGenerateA.
        /// </summary>
        public int m_ThreeDType = 2;
        /// <summary>
        /// Picks the layers: above 1 adds the shadow, above 2 the extrusion stack, and above 0 the
        /// shaded face. At 0 or less only plain text is drawn. The value also widens the shadow
        /// offset and the extrusion depth.
        /// </summary>
        public int m_ThreeDSize = 4;      // 3D Size
        /// <summary>
        /// Color string for the extrusion copies, which are drawn only when m_ThreeDSize exceeds 2.
        /// </summary>
        public string m_ThreeDColor = "F0F0F0";
        /// <summary>
        /// Extra shift of the shadow layer on both axes, in pixels, relative to the face text.
        /// </summary>
        public int m_Offset = 6;
        /// <summary>
        /// Together with m_Left, this is the top-left drawing position of the face text; the other
        /// layers are placed relative to it.
        /// </summary>
        public int m_Top = 4;
        public int m_Left = 200;
        /// <summary>
        /// Path of an image file used as background; null means the canvas is filled with m_BgColor
        /// instead.
        /// </summary>
        public string m_BkName = null;

        private Color m_BgColor = Color.FromArgb(0xFF, 0xFF, 0xFF); // 背景颜色设置
        /// <summary>
        /// Working color shared with the shading helpers. ComposerImage overwrites it before each
        /// layer, and SetPixel type 1, CheckPixel and StyleGenerateA/B all read it. Its value at
        /// call time therefore decides which pixels count as text.
        /// </summary>
        private Color m_TextColor = Color.FromArgb(0x00, 0x00, 0x00);

        private int m_Height = 60;
        private int m_Width = 600;
        private string m_Text;

        /// <summary>
        /// Sets the canvas size, text and background color; the width and height also size every
        /// scratch bitmap created in ComposerImage.
        /// </summary>
        public BannerImage(int w, int h, string t, Color color)
        {
            m_Width = w;
            m_Height = h;
            m_Text = t;
            m_BgColor = color;
        }

        /// <summary>
        /// Either target may be null to skip it; with both null the banner is rendered and
        /// discarded. Layers are applied in a fixed order (shadow, extrusion, face), so later ones
        /// cover earlier ones where they overlap.
        /// </summary>
        public void ComposerImage(string imgpath, MemoryStream newStream)
        {
            try
            {
                Bitmap temBitmap = null;
                Graphics g;
                Font myFont;
                SolidBrush myBrush;
                StringFormat format;

                // Solid background: the whole canvas is cleared to m_BgColor.
                if (m_BkName == null)
                {
                    temBitmap = new Bitmap(m_Width, m_Height);
                    g = Graphics.FromImage(temBitmap);
                    g.Clear(m_BgColor);
                }
                else
                {
                    // Copies the background file into the canvas pixel by pixel, clipped to the
                    // smaller of the two sizes; canvas pixels beyond the file's extent keep the
                    // new bitmap's initial value.
                    temBitmap = new Bitmap(m_Width, m_Height);
                    using (Bitmap bgBitmap = new Bitmap(m_BkName))
                    for (int i = 0; i < m_Width && i < bgBitmap.Width; i++)
                    {
                        for (int j = 0; j < m_Height && j < bgBitmap.Height; j++)
                        {
                            Color color = bgBitmap.GetPixel(i, j);
                            temBitmap.SetPixel(i, j, color);
                        }
                    }
                    g = Graphics.FromImage(temBitmap);
                }

                //设置文字格式
                format = new StringFormat();

                // Shadow layer: gray text on a white scratch bitmap, shifted by m_Offset +
                // m_ThreeDSize - 2. With the defaults that is 6 + 4 - 2 = 8 pixels right and down.
                if (m_ThreeDSize > 1)
                {
                    myFont = new Font(m_FontName, m_FontSize, FontStyle.Bold);
                    // The shading helpers find text by exact match with m_TextColor, so it must
                    // hold this gray before StyleGenerateA or StyleGenerateB runs.
                    m_TextColor = Color.FromArgb(0x80, 0x80, 0x80);
                    myBrush = new SolidBrush(m_TextColor);

                    Bitmap temBitmap2 = new Bitmap(m_Width, m_Height);
                    Graphics g2 = Graphics.FromImage(temBitmap2);
                    g2.Clear(Color.FromArgb(0xFF, 0xFF, 0xFF));
                    g2.DrawString(m_Text, myFont, myBrush, m_Left + m_Offset + m_ThreeDSize - 2, m_Top + m_Offset + m_ThreeDSize - 2, format);

                    if (m_ThreeDType == 2)
                    {
                        StyleGenerateB(temBitmap2);
                    }
                    else
                    {
                        StyleGenerateA(temBitmap2);
                    }

                    // Copies every non-white pixel of the shaded shadow onto the canvas.
                    MergeBitmap(temBitmap, temBitmap2);
                    g2.Dispose();
                    temBitmap2.Dispose();
                    myFont.Dispose();
                    myBrush.Dispose();
                }

                // Extrusion: solid copies of the text are drawn straight onto the canvas at
                // offsets i = 1..m_ThreeDSize-2 and j = 1..m_ThreeDSize-1. With m_ThreeDSize 4
                // that is i in {1,2} and j in {1,2,3}, six copies forming a block that the face
                // layer then covers.
                if (m_ThreeDSize > 2)
                {
                    myFont = new Font(m_FontName, m_FontSize, FontStyle.Bold);

                    m_TextColor = GetColorFromRGBString(m_ThreeDColor);
                    myBrush = new SolidBrush(m_TextColor);
                    for (int i = 1; i < m_ThreeDSize - 1; i++)
                    {
                        for (int j = 1; j <= m_ThreeDSize - 1; j++)
                        {
                            g.DrawString(m_Text, myFont, myBrush, m_Left + i, m_Top + j, format);
                        }

                    }
                    myFont.Dispose();
                    myBrush.Dispose();
                }

                // Face layer: text at (m_Left, m_Top) in m_FontColor, bevel-shaded by
                // StyleGenerate and merged on top of everything drawn so far.
                if (m_ThreeDSize > 0)
                {
                    myFont = new Font(m_FontName, m_FontSize, FontStyle.Bold);

                    Bitmap temBitmap2 = new Bitmap(m_Width, m_Height);
                    Graphics g2 = Graphics.FromImage(temBitmap2);
                    g2.Clear(Color.FromArgb(0xFF, 0xFF, 0xFF));

                    m_TextColor = GetColorFromRGBString(m_FontColor);
                    myBrush = new SolidBrush(m_TextColor);

                    g2.DrawString(m_Text, myFont, myBrush, m_Left, m_Top, format);

                    StyleGenerate(temBitmap2);

                    MergeBitmap(temBitmap, temBitmap2);
                    g2.Dispose();
                    temBitmap2.Dispose();
                    myFont.Dispose();
                    myBrush.Dispose();
                }
                else
                {
                    // With m_ThreeDSize at 0 or below, the text is drawn directly on the canvas
                    // with no shading or merge.
                    myFont = new Font(m_FontName, m_FontSize, FontStyle.Bold);

                    m_TextColor = GetColorFromRGBString(m_FontColor);
                    myBrush = new SolidBrush(m_TextColor);

                    HatchBrush hatchBrush = new HatchBrush(HatchStyle.Percent60, Color.DarkGray, Color.White);
                    g.SmoothingMode = SmoothingMode.HighSpeed;
                    g.DrawString(m_Text, myFont, myBrush, m_Left, m_Top, format);
                    hatchBrush.Dispose();
                    myFont.Dispose();
                    myBrush.Dispose();
                }

                // Both targets get JPEG encoding; the stream is written first and left open for
                // the caller.
                if (newStream != null)
                {
                    temBitmap.Save(newStream, System.Drawing.Imaging.ImageFormat.Jpeg);
                }

                if (imgpath != null)
                {
                    temBitmap.Save(imgpath, System.Drawing.Imaging.ImageFormat.Jpeg);
                }

                format.Dispose();
                g.Dispose();
                temBitmap.Dispose();
            }
            catch (System.Exception)
            { throw; }
        }

        /// <summary>
        /// Shifts all three channels by the same amount and clamps each to 0–255; the result is
        /// opaque. Example: (128,128,128) with add 60 gives (188,188,188), and with add 200 every
        /// channel clamps to 255.
        /// </summary>
        private Color GetNewColor2(Color oldColor, int add)
        {
            int tr = oldColor.R + add;
            int tg = oldColor.G + add;
            int tb = oldColor.B + add;

            if (tr > 255)
            {
                tr = 255;
            }

            if (tg > 255)
            {
                tg = 255;
            }

            if (tb > 255)
            {
                tb = 255;
            }

            if (tr < 0)
            {
                tr = 0;
            }

            if (tg < 0)
            {
                tg = 0;
            }

            if (tb < 0)
            {
                tb = 0;
            }


            Color temColor = Color.FromArgb(tr, tg, tb);
            return temColor;
        }

        /// <summary>
        /// Scales each channel by percent/100 using integer division, then clamps. Example:
        /// (200,100,0) at 150 gives (255,150,0).
        /// </summary>
        private Color GetNewColor1(Color oldColor, int percent)
        {
            int tr = oldColor.R * percent / 100;
            int tg = oldColor.G * percent / 100;
            int tb = oldColor.B * percent / 100;

            if (tr > 255)
            {
                tr = 255;
            }

            if (tg > 255)
            {
                tg = 255;
            }

            if (tb > 255)
            {
                tb = 255;
            }

            if (tr < 0)
            {
                tr = 0;
            }

            if (tg < 0)
            {
                tg = 0;
            }

            if (tb < 0)
            {
                tb = 0;
            }


            Color temColor = Color.FromArgb(tr, tg, tb);
            return temColor;
        }

        /// <summary>
        /// Treats any color whose RGB is not exactly white as ink. Alpha is ignored and near-white
        /// anti-aliased pixels also count, so the result means "not pure white".
        /// </summary>
        private bool IsBlack(Color color)
        {
            if (color.R == 0xFF && color.G == 0xFF && color.B == 0xFF)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks the destination's size and reads the source at the same coordinates, so the source
        /// must be at least as large; in ComposerImage both are m_Width by m_Height. Pure-white
        /// source pixels are skipped, so the scratch bitmap's background never overwrites the
        /// canvas.
        /// </summary>
        private void MergeBitmap(Bitmap descBitmap, Bitmap sorceBitmap)
        {
            for (int i = 0; i < descBitmap.Width; i++)
            {
                for (int j = 0; j < descBitmap.Height; j++)
                {
                    Color sorceColor = sorceBitmap.GetPixel(i, j);
                    if (IsBlack(sorceColor))
                    {
                        descBitmap.SetPixel(i, j, sorceColor);
                    }
                }
            }

        }

        /// <summary>
        /// Derives the new color from the source pixel at the same point via GetNewColor2: a
        /// positive f brightens it, a negative f darkens it, and 0 copies it.
        /// </summary>
        private void SetPixel(Bitmap descBitmap, Bitmap sorceBitmap, int x, int y, int f, int type)
        {
            SetPixel(descBitmap, sorceBitmap, x, y, GetNewColor2(sorceBitmap.GetPixel(x, y), f), type);
        }

        /// <summary>
        /// Points outside the destination are ignored. Type 1 writes only where the source pixel
        /// equals m_TextColor exactly, which keeps shading inside text strokes; any other type
        /// writes unconditionally.
        /// </summary>
        private void SetPixel(Bitmap descBitmap, Bitmap sorceBitmap, int x, int y, Color color, int type)
        {
            if (x < 0 || x >= descBitmap.Width)
            {
                return;
            }

            if (y < 0 || y >= descBitmap.Height)
            {
                return;
            }

            Color temColor = descBitmap.GetPixel(x, y);
            Color sorceColor = sorceBitmap.GetPixel(x, y);

            if (type == 1 && (sorceColor != m_TextColor))
            {
                return;
            }

            descBitmap.SetPixel(x, y, color);
        }

        /// <summary>
        /// Bevels the text in place: a column pass and then a row pass track whether the scan is
        /// inside a run of non-white pixels. At the start of a run the first two pixels are
        /// lightened (+60/+20 vertically, +50/+20 horizontally), and at its end the last two are
        /// darkened. Both passes use type 1, so a pixel already changed by the column pass no
        /// longer equals m_TextColor and the row pass leaves it alone.
        /// </summary>
        private void StyleGenerate(Bitmap temBitmap)
        {
            // Any exception ends the remaining shading silently; changes made up to that point
            // stay in the bitmap.
            try
            {

                int i, j, k;

                Bitmap temBitmap2 = new Bitmap(temBitmap.Width, temBitmap.Height);
                Graphics g = Graphics.FromImage(temBitmap2);
                g.Clear(Color.FromArgb(0xFF, 0xFF, 0xFF));

                // Both passes stop five pixels short of the right and bottom edges.
                for (i = 0; i < temBitmap.Width - 5; i++)
                {
                    bool b = false;

                    for (j = 0; j < temBitmap.Height - 5; j++)
                    {
                        Color color = temBitmap.GetPixel(i, j);

                        if (IsBlack(color) == true && b == false)
                        {
                            for (k = 1; k < 5; k++)
                            {
                                SetPixel(temBitmap2, temBitmap, i, j - k, 0, 1);
                            }

                            SetPixel(temBitmap, temBitmap, i, j, 60, 1);
                            SetPixel(temBitmap, temBitmap, i, j + 1, 20, 1);
                            b = true;

                        }
                        else if (IsBlack(color) == false && b == true)
                        {
                            for (k = 0; k < 5; k++)
                            {
                                SetPixel(temBitmap2, temBitmap, i, j + k, 0, 1);
                            }

                            SetPixel(temBitmap, temBitmap, i, j - 1, -60, 1);
                            SetPixel(temBitmap, temBitmap, i, j - 2, -20, 1);
                            b = false;
                        }
                    }
                }

                for (j = 0; j < temBitmap.Height - 5; j++)
                {
                    bool b = false;

                    for (i = 0; i < temBitmap.Width - 5; i++)
                    {
                        Color color = temBitmap.GetPixel(i, j);

                        if (IsBlack(color) == true && b == false)
                        {
                            for (k = 1; k < 5; k++)
                            {
                                SetPixel(temBitmap2, temBitmap, i - k, j, 0, 1);
                            }
                            SetPixel(temBitmap, temBitmap, i, j, 50, 1);
                            SetPixel(temBitmap, temBitmap, i + 1, j, 20, 1);
                            b = true;

                        }
                        else if (IsBlack(color) == false && b == true)
                        {
                            for (k = 0; k < 5; k++)
                            {
                                SetPixel(temBitmap2, temBitmap, i + k, j, 0, 1);
                            }

                            SetPixel(temBitmap, temBitmap, i - 1, j, -50, 1);
                            SetPixel(temBitmap, temBitmap, i - 2, j, -20, 1);
                            b = false;
                        }
                    }
                }
                g.Dispose();
                temBitmap2.Dispose();
            }
            catch (System.Exception ex)
            { }
        }

        /// <summary>
        /// Paints gradient bands around stroke edges, using an unmodified clone as the reference so
        /// earlier writes never alter run detection. When a vertical run starts, the 8 pixels from
        /// j+3 up to j-4 get m_TextColor plus k*30 (k from 0 to 7, clamped). When the run ends, the
        /// 10 pixels from j-3 to j+6 get plus k*10. The row pass does the same horizontally with 4
        /// and 10 pixels. Type 0 writes regardless of the existing pixel, so bands extend onto the
        /// white background and later writes win.
        /// </summary>
        private void StyleGenerateA(Bitmap temBitmap)
        {
            Bitmap temBitmap2 = temBitmap.Clone(new RectangleF(0, 0, temBitmap.Width, temBitmap.Height), temBitmap.PixelFormat);

            int i, j, k;

            for (i = 0; i < temBitmap.Width; i++)
            {
                bool b = false;

                for (j = 0; j < temBitmap.Height; j++)
                {
                    Color color = temBitmap2.GetPixel(i, j);

                    if (IsBlack(color) == true && b == false)
                    {
                        for (k = 0; k < 8; k++)
                        {
                            SetPixel(temBitmap, temBitmap2, i, j - k + 3, GetNewColor2(m_TextColor, k * 30), 0);
                        }

                        b = true;

                    }
                    else if (IsBlack(color) == false && b == true)
                    {
                        for (k = 0; k < 10; k++)
                        {
                            SetPixel(temBitmap, temBitmap2, i, j + k - 3, GetNewColor2(m_TextColor, k * 10), 0);
                        }

                        b = false;
                    }
                }
            }

            for (j = 0; j < temBitmap.Height; j++)
            {
                bool b = false;

                for (i = 0; i < temBitmap.Width; i++)
                {
                    Color color = temBitmap2.GetPixel(i, j);

                    if (IsBlack(color) == true && b == false)
                    {
                        for (k = 0; k < 4; k++)
                        {
                            SetPixel(temBitmap, temBitmap2, i - k + 3, j, GetNewColor2(m_TextColor, k * 30), 0);
                        }

                        b = true;

                    }
                    else if (IsBlack(color) == false && b == true)
                    {
                        for (k = 0; k < 10; k++)
                        {
                            SetPixel(temBitmap, temBitmap2, i + k - 3, j, GetNewColor2(m_TextColor, k * 10), 0);
                        }

                        b = false;
                    }
                }
            }
            temBitmap2.Dispose();
        }

        /// <summary>
        /// Replaces the layer with a soft fade. After cloning the original, the bitmap is cleared
        /// to white, and each pixel with any text in its 8 by 8 neighborhood gets m_TextColor
        /// lightened by 128 minus the coverage percent. From the gray 128 base, full coverage gives
        /// 156 and 25 percent gives 231, so the shadow is darkest inside strokes. Pixels with no
        /// nearby text stay white and are skipped by MergeBitmap.
        /// </summary>
        private void StyleGenerateB(Bitmap temBitmap)
        {
            Bitmap temBitmap2 = temBitmap.Clone(new RectangleF(0, 0, temBitmap.Width, temBitmap.Height), temBitmap.PixelFormat);

            Graphics g = Graphics.FromImage(temBitmap);
            g.Clear(Color.FromArgb(0xFF, 0xFF, 0xFF));

            for (int i = 0; i < temBitmap.Width; i++)
            {
                for (int j = 0; j < temBitmap.Height; j++)
                {
                    int sum = GetPixelSum(temBitmap2, i, j);

                    if (sum > 0)
                    {
                        temBitmap.SetPixel(i, j, GetNewColor2(m_TextColor, 128 - sum));
                    }
                }
            }
            g.Dispose();
            temBitmap2.Dispose();
        }

        /// <summary>
        /// Counts m_TextColor matches among the 64 pixels at offsets -4..3 on each axis and returns
        /// the share as a whole percent: 16 matches give 16*100/64 = 25. Points off the bitmap
        /// count as misses but the divisor stays 64, so coverage drops near the edges.
        /// </summary>
        private int GetPixelSum(Bitmap sorceBitmap, int x, int y)
        {
            int R = 4, rst = 0;

            for (int i = -R; i < R; i++)
            {
                for (int j = -R; j < R; j++)
                {
                    rst += CheckPixel(sorceBitmap, x + i, y + j);
                }
            }

            return (int)((rst * 100) / (R * R * 4));
        }

        /// <summary>
        /// Uses exact color comparison, so anti-aliased edge pixels of other shades count as 0.
        /// </summary>
        private int CheckPixel(Bitmap sorceBitmap, int x, int y)
        {
            if (x < 0 || x >= sorceBitmap.Width)
            {
                return 0;
            }

            if (y < 0 || y >= sorceBitmap.Height)
            {
                return 0;
            }

            if (sorceBitmap.GetPixel(x, y) == m_TextColor)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Expects exactly six characters, split into three two-character pieces that
        /// UserAccessKey.ToInt converts into red, green and blue. Any other length, or any
        /// exception from the conversion or from Color.FromArgb (which rejects values outside
        /// 0–255), yields Color.Black.
        /// </summary>
        public static Color GetColorFromRGBString(string color)
        {
            if (color.Length != 6)
            {
                return Color.Black;
            }

            try
            {
                int r = UserAccessKey.ToInt(color.Substring(0, 2));
                int g = UserAccessKey.ToInt(color.Substring(2, 2));
                int b = UserAccessKey.ToInt(color.Substring(4, 2));

                return Color.FromArgb(r, g, b);
            }
            catch (System.Exception ex)
            { }

            return Color.Black;
        }
    }
}

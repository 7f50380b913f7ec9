/*
 * Renders an image of a given size filled with a gradient from white to a chosen colour and saves
 * it as a JPEG file.
 */
using System;
using System.Drawing;
using System.Web;
using System.Drawing.Drawing2D;

namespace MelraBex
{
    public class BackgroundImage
    {
        //整个图片是一个渐变色.	
        private Color m_BgColor = Color.FromArgb(255, 255, 255);
        /// <summary>
        /// The 600x60 white defaults are replaced by the only constructor.
        /// </summary>
        private int m_Height = 60;
        private int m_Width = 600;

        public BackgroundImage(int w, int h, Color color)
        {
            m_Width = w;
            m_Height = h;
            m_BgColor = color;
        }



        public void ComposerImage(string imgpath)
        {
            try
            {
                Bitmap Img = null;
                Img = new Bitmap(m_Width, m_Height);
                using (Img)
                using (Graphics graph = Graphics.FromImage(Img))
                {
                    graph.Clear(m_BgColor);

                    Rectangle rect = new Rectangle(0, 0, m_Width, m_Height);
                    // An angle of 90 runs the gradient downward, from white at the top to
                    // m_BgColor at the bottom, over the same rectangle that was just cleared.
                    using (LinearGradientBrush brush = new LinearGradientBrush(rect, Color.White, m_BgColor, 90 ,true))
                    using (Region rg = new Region(rect))
                    {
                        graph.FillRegion(brush, rg);
                        // With a null path the image is drawn and then disposed without being
                        // saved.
                        if (imgpath != null)
                            Img.Save(imgpath, System.Drawing.Imaging.ImageFormat.Jpeg); 
                    }
                }
            }
            catch (Exception)
            {
                // Errors from drawing or saving reach the caller unchanged.
                throw;
            }
        }
    }
}

/*
 * Builds a chart from a DataContainer and returns it as image bytes. The chart type and the bitmap
 * size are chosen first. Then the named properties are copied onto the chart. Finally the data
 * items are walked in order: each one is either a control marker, which changes colors or starts a
 * new chart, or a value to plot.
 */
using System;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Web;
using System.ServiceModel;

using System.Drawing;

namespace MelraBex
{
    public class WebGraphicObject
    {
        /// <summary>
        /// Stays null when the container names an unrecognized chart type.
        /// </summary>
        private WebGraphic Chart;
        public WebGraphicObject(DataContainer theChartData)
        {
            CreateGraphicObject(theChartData);
        }

        // Available on ALL types of charts
        public void CreateGraphicObject(DataContainer theChartData)
        {
            // These are the defaults, used when the container does not supply Width, Height or
            // BkColor. They are read before the chart is constructed, because the constructor
            // fixes the bitmap size and paints the background.
            string bgcolor = "FFFFA0";
            int width = 430;
            int height = 120;

            // Get the Graph Size before creating the Graph Object
            if (theChartData.m_Properties.ItemExist("Width"))
                width = theChartData.m_Properties.ValueInt("Width");
            if (theChartData.m_Properties.ItemExist("Height"))
                height = theChartData.m_Properties.ValueInt("Height");
            if (theChartData.m_Properties.ItemExist("BkColor"))
                bgcolor = theChartData.m_Properties.ItemString("BkColor");

            // The chart type is chosen by an exact, case-sensitive match on the container's name.
            // The line and bar charts receive an extra 0.01 argument, and the pie chart does not.
            if (theChartData.m_Name == "LineChart") {
                Chart = new WebLineChart(width, height, 0.01, bgcolor);
            }
            else if (theChartData.m_Name == "BarChart") {
                Chart = new WebBarChart(width, height, 0.01, bgcolor);
            }
            else if (theChartData.m_Name == "PieChart") {
                Chart = new WebPieChart(width, height, bgcolor);
            }
            else {
                // other charts, create here
                return;
            }

            // Modify the properties of the Chart Classes
            if (theChartData.m_Properties.ItemExist("Ratio"))
                Chart.Ratio = theChartData.m_Properties.ValueFloat("Ratio");
            // Each setting is applied only when the key is present, so charts keep their own
            // defaults otherwise.
            if (theChartData.m_Properties.ItemExist("BarSize"))
                Chart.BarSize = theChartData.m_Properties.ValueInt("BarSize");
            if (theChartData.m_Properties.ItemExist("DrawColor"))
                Chart.DrawColor = theChartData.m_Properties.ItemString("DrawColor");
            if (theChartData.m_Properties.ItemExist("BaseValume"))
                Chart.BaseValume = theChartData.m_Properties.ValueInt("BaseValume");
            // The container's key names do not all match the property names: LeftRulerWidth sets
            // LeftWidth, and LeftRulerStep sets VerticalStep.
            if (theChartData.m_Properties.ItemExist("LeftRulerWidth"))
                Chart.LeftWidth = theChartData.m_Properties.ValueInt("LeftRulerWidth");
            if (theChartData.m_Properties.ItemExist("RightMargin"))
                Chart.RightMargin = theChartData.m_Properties.ValueInt("RightMargin");
            if (theChartData.m_Properties.ItemExist("LeftMargin"))
                Chart.LeftMargin = theChartData.m_Properties.ValueInt("LeftMargin");
            if (theChartData.m_Properties.ItemExist("LeftRulerStep"))
                Chart.VerticalStep = theChartData.m_Properties.ValueInt("LeftRulerStep");
            if (theChartData.m_Properties.ItemExist("VerticalText"))
                Chart.VerticalText = theChartData.m_Properties.ValueBool("VerticalText");
            if (theChartData.m_Properties.ItemExist("ShowPoint"))
                Chart.ShowPoint = theChartData.m_Properties.ValueBool("ShowPoint");
            if (theChartData.m_Properties.ItemExist("ShowValue"))
                Chart.ShowValue = theChartData.m_Properties.ValueBool("ShowValue");

            if (theChartData.m_Properties.ItemExist("BottomHeight"))
                Chart.BottomHeight = theChartData.m_Properties.ValueInt("BottomHeight");

            // Check the rest of the contents of the DataContainer for the graph's needs
            for (int i = 0; i < theChartData.m_DataList.Count; i++)
            {
                // Items are handled in list order. A color marker therefore affects only the
                // values and charts that come after it.
                ModuleDataItem aDataItem = theChartData.m_DataList[i];

                // Check for Color sets
                if (aDataItem.m_ItemName.StartsWith("$SETDRAWCOLOR$"))
                {
                    // Both marker prefixes are 14 characters long. Substring(14) takes what
                    // follows, for example the hex color after "$SETDRAWCOLOR$".
                    Chart.DrawColor = aDataItem.m_ItemName.Substring(14);
                }
                else if (aDataItem.m_ItemName.StartsWith("$SETCOLORSETS$"))
                {
                    Chart.SetChartColorSets(aDataItem.m_ItemName.Substring(14));
                }
                else if (aDataItem.m_ItemName == "$STARTNEWCHART$")
                {
                    // The chart gathered so far is drawn first, because NewChart discards the data
                    // list. The item's integer value becomes the palette index for the next chart.
                    Chart.ComposeImage();
                    Chart.NewChart(aDataItem.ToInt());
                }
                else
                    Chart.AddData(aDataItem.ToInt(), aDataItem.m_ItemName);             // Just plot the data on the Graph
            }
            // Runs after all items have been added. Passing null gives the chart subclass no label
            // to use for grouping values.
            Chart.UpdatePercentage(null);
        }

        /// <summary>
        /// Composes the chart, if it has pending data, and returns it as JPEG bytes.
        /// </summary>
        public byte[] GetImageBytes()
        {
            return Chart.GetImage();
        }
    } // end of WebGraphicObject
}

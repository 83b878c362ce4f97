/*
 * Fills the whole visible area of the graphics with one colour, using a brush built once in the
 * constructor and reused on every draw.
 */
using System.Drawing;
using System.Collections.Generic;
using NorbeRa.Configuration;

namespace NorbeRa.Backgrounds
{
    public class SolidColourBackground : IBackground
    {
        private Brush m_brush;
        private Color m_colour;

        public SolidColourBackground(Color colour)
        {
            m_colour = colour;
            m_brush = new SolidBrush(colour);
        }

        public Color Colour
        {
            get { return m_colour; }
        }

        public string Name
        {
            get { return "Solid Background"; }
        }

        public void DrawToImage(Graphics graphics, IDictionary<string, object> state)
        {
            DrawToImage(graphics, null, state);
        }

        public void DrawToImage(Graphics graphics, ApplicationOptions options, IDictionary<string, object> state)
        {
            // The float clip size is truncated to int, so a width of 800.7 becomes 800.
            Rectangle rect = new Rectangle(0, 0, (int)graphics.VisibleClipBounds.Width, (int)graphics.VisibleClipBounds.Height);
            graphics.FillRectangle(m_brush, rect);
        }
    }
}

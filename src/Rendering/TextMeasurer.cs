/*
 * Measures how large a string renders by laying it out as WPF FormattedText with the given
 * typeface, using the Font's Size as the em size, and returns the result as a whole-number
 * System.Drawing.Size.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Size = System.Drawing.Size;
using Brushes = System.Windows.Media.Brushes;

namespace NorbeRa.Rendering
{
    public sealed class TextMeasurer
    {
        public Size MeasureText(Font font, string text, Typeface typeface)
        {

            var formattedText = new FormattedText(
                text, 
                System.Globalization.CultureInfo.CurrentUICulture, 
                FlowDirection.LeftToRight, 
                typeface, 
                font.Size, 
                Brushes.White, 
                DefaultNumberSubstitution, 
                TextFormattingMode.Display,
                 1.0);

            // Casting truncates the fractional width and height, so a layout of 120.7 by 15.9
            // becomes 120 by 15.
            return new Size((int)formattedText.Width, (int)formattedText.Height);
        }

        static NumberSubstitution DefaultNumberSubstitution = new NumberSubstitution();
    }
}

using System.Drawing;
using System.Collections.Generic;

namespace NorbeRa
{
    /*
     * An interface that an object implements if it can draw itself into a graphics context,
     * an image will be drawn from this interface
     */
    public interface IRenderable
    {
        string Name { get; }
        void DrawToImage(Graphics graphics, IDictionary<string, object> state);
        /// <summary>
        /// Implementations can receive null options, as SolidColourBackground's two-argument
        /// overload passes null.
        /// </summary>
        void DrawToImage(Graphics graphics, Configuration.ApplicationOptions options, IDictionary<string, object> state);
    }
}

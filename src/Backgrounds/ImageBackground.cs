/*
 * Draws a picture as the background, scaled by GraphicsHelpers to keep its aspect ratio. When the
 * path does not exist the image stays null and drawing does nothing.
 */
using System.Xml;
using System.Drawing;
using System.IO;
using NorbeRa;
using NorbeRa.Helpers;
using NorbeRa.Configuration;
using System.Collections.Generic;

namespace NorbeRa.Backgrounds
{
    public class ImageBackground : IBackground
    {
        private Image m_image;

        public ImageBackground(Image image)
        {
            m_image = image;
        }

        public ImageBackground(string path)
        {
            if (!File.Exists(path))
            {
                m_image = null;
                return;
            }

            // The loaded image is copied into a new Bitmap and the original disposed, because an
            // Image from FromFile keeps its file locked while it lives; the copy does not.
            using (Image picture = Image.FromFile(path))
                m_image = new Bitmap(picture);
        }

        public string Name
        {
            get { return "Background"; }
        }

        public void DrawToImage(Graphics graphics, IDictionary<string, object> state)
        {
            DrawToImage(graphics, null, state);
        }

        public void DrawToImage(Graphics graphics, ApplicationOptions options, IDictionary<string, object> state)
        {
            if (m_image != null)
            {
                GraphicsHelpers.DrawImageInCorrectAspectRatio(graphics, m_image, true);
            }
        }

        public void SerialiseToSchedule(XmlDocument document, XmlElement content)
        {
            
        }

        public static IContentItem DeserialiseFromSchedule(XmlElement content)
        {
            return null;
        }
    }
}

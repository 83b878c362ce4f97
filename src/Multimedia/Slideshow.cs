using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Xml;
using NorbeRa.AutoUpdate;
using NorbeRa.Configuration;
using NorbeRa.Helpers;
using NorbeRa.Properties;

namespace NorbeRa.Multimedia
{
    /// <summary>
    /// Slideshow of image files. When automatic, each auto-update tick moves SelectedItem to the
    /// next path. Images are loaded on first draw and kept per index until Dispose.
    /// </summary>
    public class Slideshow : AutoUpdateBase, IMultiItemContent
    {
        /// <summary>
        /// Holds one slot per path, filled on first draw. It also serves as the lock object, so it
        /// is never reassigned.
        /// </summary>
        private Image[] m_imageCache;

        #region Constructor
        public Slideshow(string[] paths)
            : base(NorbeRaSystem.Options.MultimediaOptions.AutoUpdateFrequency * 1000, AutoUpdateMode.Automatic)
        {
            // Null is treated as an empty list, so Paths and the cache are never null.
            if (paths == null) paths = new string[0];
            this.Paths = paths;
            m_imageCache = new Image[paths.Length];

            if (this.Paths.Length >= 1)
            {
                // The name is the folder holding the first image, e.g. "C:\Pics\Easter\a.jpg"
                // gives "Easter".
                this.Name = Path.GetFileName(Path.GetDirectoryName(paths[0]));
            }
            else
            {
                // With no paths there is no folder to name, so the title is built from the current
                // time.
                this.Name = string.Format(Resources.EmptySlideshowTitle, DateTime.Now);
            }

            // Only two or more paths count as multi-item content.
            this.MultiItemContent = this.Paths.Length > 1;
        } 
        #endregion

        #region IRenderable Implementation
        public override void DrawToImage(Graphics graphics, IDictionary<string, object> state)
        {
            DrawToImage(graphics, null, state);
        }

        public override void DrawToImage(Graphics graphics, ApplicationOptions options, IDictionary<string, object> state)
        {
            lock (m_imageCache)
            {
                int i = this.SelectedItem;
                // Only the upper bound is checked here. Each file is read once and then reused
                // from the cache.
                if ((i < m_imageCache.Length) && (m_imageCache[i] == null))
                    m_imageCache[i] = Image.FromFile(this.Paths[i]);
                if (i < m_imageCache.Length)
                    GraphicsHelpers.DrawImageInCorrectAspectRatio(graphics, m_imageCache[i]);
            }
        }
        #endregion

        #region Serialisation
        public override void SerialiseToSchedule(XmlDocument document, XmlElement content)
        {
            XmlElement slideshow = document.CreateElement(Constants.SlideshowEltName);
            // Base attributes go on the slideshow element before the path children are appended.
            base.SerialiseToSchedule(document, slideshow);
            foreach (string path in Paths)
            {
                XmlElement pathElement = document.CreateElement(Constants.SlideshowPathEltName);
                pathElement.InnerText = path;
                slideshow.AppendChild(pathElement);
            }
            content.AppendChild(slideshow);
        }

        public static IContentItem DeserialiseFromSchedule(XmlElement content)
        {
            XmlElement slideshowNode = content.SelectSingleNode(Constants.SlideshowEltName) as XmlElement;

            // Returns null when the content holds no slideshow element.
            if (slideshowNode == null) return null;

            List<string> paths = new List<string>();

            foreach (XmlElement pathNode in slideshowNode.SelectNodes(Constants.SlideshowPathEltName))
            {
                paths.Add(pathNode.InnerText);
            }

            Slideshow slideshow = new Slideshow(paths.ToArray());

            // A stored name overrides the folder name the constructor derived from the first path.
            XmlAttribute slideshowName = slideshowNode.Attributes[Constants.AutoUpdateNameAttr];
            if (slideshowName != null)
                slideshow.Name = slideshowName.Value;

            XmlAttribute slideshowMode = slideshowNode.Attributes[Constants.AutoUpdateModeAttr];
            if (slideshowMode != null)
                slideshow.UpdateMode = (AutoUpdateMode)Enum.Parse(typeof(AutoUpdateMode), slideshowMode.Value);

            XmlAttribute slideshowInterval = slideshowNode.Attributes[Constants.AutoUpdateIntervalAttr];
            int interval;
            if ((slideshowInterval != null) && (int.TryParse(slideshowInterval.Value, out interval)))
                slideshow.UpdateInterval = interval;

            return slideshow;
        }
        #endregion

        #region IMultiItemContent Members
        [System.Xml.Serialization.XmlIgnore]
        public override int ItemCount
        {
            get { return Paths.Length; }
        }

        public string[] Paths { get; set; }
        #endregion

        #region Clone
        public override object Clone()
        {
            // The path array is copied, so the clone never shares it. The clone also gets its own
            // empty image cache.
            string[] paths = new string[this.Paths.Length];
            this.Paths.CopyTo(paths, 0);

            Slideshow clone = new Slideshow(paths);
            CloneBaseItems(clone);
            return clone;
        }
        #endregion

        #region IDisposable Members
        public override void Dispose()
        {
            base.Dispose();

            // Each cached image is disposed and its slot cleared.
            lock (m_imageCache)
            {
                for (int i = 0; i < m_imageCache.Length; i++)
                {
                    if (m_imageCache[i] != null)
                    {
                        m_imageCache[i].Dispose();
                        m_imageCache[i] = null;
                    }
                }
            }
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Returns the name of the slide folder
        /// </summary>
        /// <returns>The name of the slide folder</returns>
        public override string ToString()
        {
            return this.Name;
        }

        #region IEquatable<IContentItem> Members
        public override bool Equals(IContentItem other)
        {
            if (!base.Equals(other)) return false;
            if (!(other is Slideshow)) return false;

            Slideshow slideshow = other as Slideshow;
            if (slideshow.Paths.Length != this.Paths.Length) return false;
            for (int i = 0; i < this.Paths.Length; i++)
            {
                if (this.Paths[i] != slideshow.Paths[i])
                    return false;
            }
            return true;
        }
        #endregion

        protected override void UpdateNow()
        {
            if (this.UpdateMode == AutoUpdateMode.Automatic && this.Paths.Length > 0)
            {
                // Wraps to the first image, e.g. with 3 paths index 2 becomes 0.
                this.SelectedItem = (this.SelectedItem + 1) % this.Paths.Length;
            }
        }

        public System.Collections.Generic.IEnumerable<string> Items
        {
            get 
            {
                List<string> items = new List<string>();
                // Manual mode lists each file as its own item. Otherwise a single item holds the
                // name followed by indented file names, e.g. "Easter\r\n    a.jpg\r\n    b.jpg".
                if (this.UpdateMode == AutoUpdateMode.Manual)
                {
                    foreach (string path in this.Paths)
                    {
                        items.Add(Path.GetFileName(path));            
                    }
                }
                else
                {
                    string title = this.Name;
                    foreach (string path in this.Paths)
                    {
                        title += "\r\n    " + Path.GetFileName(path);
                    }
                    items.Add(title);
                }
                return items.ToArray();
            }
        }
    }
}

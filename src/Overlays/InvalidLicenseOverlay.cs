/*
 * Draws a semi-transparent red "unlicensed" notice at a random position whenever the registered
 * license is invalid, and draws nothing when it is valid. Once Enabled is true, the base class's
 * automatic cycle calls UpdateNow, which picks a new random factor. DrawToImage applies that
 * single factor to both axes, so the text only ever lands on the diagonal from the top-left corner
 * to the bottom-right corner.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using NorbeRa.AutoUpdate;
using NorbeRa.Configuration;
using NorbeRa.Licensing;
using NorbeRa.Properties;

namespace NorbeRa.Overlays
{
    public class InvalidLicenseOverlay : AutoUpdateBase, IOverlay, IRenderable
    {
        private static Guid InvalidLicenseOverlayGuid = new Guid("66898da7-b08d-4f35-b67a-1b79d34c2958");

        private Random m_random;

        private bool m_enabled;
        private double m_locationFactor;

        /// <summary>
        /// m_locationFactor starts at 0, so until the first update the text sits at the top-left.
        /// </summary>
        public InvalidLicenseOverlay()
            : base(2000, AutoUpdateMode.Automatic)
        {
            this.m_random = new Random();

            this.Name = "InvalidLicenseOverlay";
        }

        /// <summary>
        /// Writes nothing to the schedule.
        /// </summary>
        public override void SerialiseToSchedule(System.Xml.XmlDocument document, XmlElement content)
        {

        }

        public override int ItemCount
        {
            get { return 0; }
        }

        public override void DrawToImage(Graphics graphics, ApplicationOptions options, IDictionary<string, object> state)
        {
            if (LicenseManager.RegisteredLicense.IsValid)
            {
                return;
            }

            // The font name comes from the options argument, or from the global options when that
            // argument is null. The size is one tenth of the visible height, in pixels.
            Font font = new Font(
                (options == null ?
                NorbeRaSystem.Options.SongsOptions.TextOptions :
                options.SongsOptions.TextOptions
                ).FontName,
                graphics.VisibleClipBounds.Height / 10.0F,
                FontStyle.Regular,
                GraphicsUnit.Pixel);

            // Measuring with a layout width of one tenth of the clip width wraps the text, so the
            // measured block is narrow and tall.
            SizeF fontSize = graphics.MeasureString(
                Resources.UnlicensedOverlayText,
                font,
                (int)(graphics.ClipBounds.Width / 10.0F));

            // This is the free room left once the block fits. For example, with 1000×600 px free
            // and a factor of 0.5, the text is drawn at (500, 300).
            int width = (int)(graphics.VisibleClipBounds.Width - fontSize.Width);
            int height = (int)(graphics.VisibleClipBounds.Height - fontSize.Height);

            Point pos = new Point((int)((double)width * this.m_locationFactor), (int)((double)height * this.m_locationFactor));

            graphics.DrawString(
                Resources.UnlicensedOverlayText,
                font,
                new SolidBrush(Color.FromArgb(128, 240, 48, 64)),
                pos.X,
                pos.Y);
        }

        public bool Enabled
        {
            get { return this.m_enabled; }
            set
            {
                this.m_enabled = value;
                if (this.m_enabled)
                {
                    base.Start();
                }
                else
                {
                    base.Stop();
                }
            }
        }

        public Guid ID
        {
            get { return InvalidLicenseOverlayGuid; }
        }

        public override object Clone()
        {
            // Only base items are copied, so the clone starts disabled with a location factor of
            // 0.
            InvalidLicenseOverlay clone = new InvalidLicenseOverlay();
            base.CloneBaseItems(clone);

            return clone;
        }

        protected override void UpdateNow()
        {
            // NextDouble returns a value in [0, 1), so the text never quite reaches the far
            // corner.
            this.m_locationFactor = this.m_random.NextDouble();
        }
    }
}

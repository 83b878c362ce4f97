/*
 * Draws a scrolling text banner across the top or bottom tenth of a frame. It shows the one
 * message chosen by SelectedItem from a sorted, duplicate-free list. The list is guarded by
 * locking on itself, and readers work on a snapshot array. Each DrawToImage call sizes a font to
 * the band height and renders the message once into a cached bitmap. It then shifts that bitmap
 * left by a step kept in the caller's state dictionary, wrapping back to the right once the text
 * has fully left the screen. Enabled starts or stops the base class's update cycle, whose update
 * step does nothing here.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using NorbeRa.AutoUpdate;
using NorbeRa.Configuration;
using NorbeRa.Helpers;
using System.Xml;

namespace NorbeRa.Overlays
{
    public class Alert : AutoUpdateBase, IOverlay, IRenderable
    {
        /// <summary>
        /// Keys in the caller's state dictionary: whether scrolling has begun, the alignment used
        /// when rendering, and the current scrolling rectangle.
        /// </summary>
        public const string AlertScrollingFlagName = "Alert::Scrolling";
        public const string AlertScrollingAlignmentName = "Alert::TextAlign";
        public const string AlertScrollingRectName = "Alert::ScrollingRectangle";

        public static readonly Guid AlertID = new Guid("C13BC040-12FC-11DD-BD0B-0800200C9A66");

        private List<string> m_messages;
        /// <summary>
        /// Marked volatile so reads see the latest value written by the Enabled setter without
        /// taking a lock.
        /// </summary>
        private volatile bool m_enabled;

        // Internal caching to reduce CPU usage: the last message drawn, at its size.
        private string m_cachedMessage;
        /// <summary>
        /// Owned by this instance; it is disposed whenever a different message or size replaces it.
        /// </summary>
        private Bitmap m_cachedBitmap;

        /// <summary>
        /// Starts disabled with no messages; the update cycle does not run until Enabled is set to
        /// true.
        /// </summary>
        public Alert()
            : base(125, AutoUpdateMode.Automatic)
        {
            this.Name = "Alert";

            this.m_messages = new List<string>();
            this.m_enabled = false;
        }

        /// <summary>
        /// Adds the message only if it is absent, returning false for a duplicate. The list is then
        /// re-sorted with the default string comparison, so the index of every message, and
        /// therefore what SelectedItem points to, can shift. ContainsMessage takes the same lock
        /// again, which is allowed on the same thread.
        /// </summary>
        public bool AddMessage(string message)
        {
            lock (this.m_messages)
            {
                if (!ContainsMessage(message))
                {
                    this.m_messages.Add(message);
                    this.m_messages.Sort();

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removing a message that is not present does nothing. Removing one shifts the indices of
        /// the messages after it.
        /// </summary>
        public void RemoveMessage(string message)
        {
            lock (this.m_messages) { this.m_messages.Remove(message); }
        }

        public string[] AllMessages
        {
            get
            {
                // Returns a copy so that drawing and comparing can iterate without holding the
                // lock.
                lock (this.m_messages) { return this.m_messages.ToArray(); }
            }
        }

        /// <summary>
        /// Only base data is written; the message list is not serialised.
        /// </summary>
        public override void SerialiseToSchedule(System.Xml.XmlDocument document, System.Xml.XmlElement content)
        {
            base.SerialiseToSchedule(document, content);
        }

        public static IContentItem DeserialiseFromSchedule(System.Xml.XmlElement content)
        {
            return null;
        }

        public override int ItemCount
        {
            get { return 0; }
        }

        public override void DrawToImage(Graphics graphics, ApplicationOptions options, IDictionary<string, object> state)
        {
            // Worked example for a 1280×720 surface: height = 72, left = 128, width = 1280 − 128 −
            // 8 = 1144. With bottom alignment, top = 720 − 72 = 648, and the text rectangle starts
            // at y = 652 with a height of 64.8.
            int drawWidth = (int)graphics.VisibleClipBounds.Width;
            int drawHeight = (int)graphics.VisibleClipBounds.Height;

            int top = 0;
            // Placement reads the global overlay options, not the options argument.
            if (NorbeRaSystem.Options.OverlayOptions.Alignment == TextAlignment.Bottom)
            {
                top = drawHeight - drawHeight / 10;
            }

            int height = drawHeight / 10;
            int left = drawWidth / 10;
            int width = drawWidth - left - 8;

            Rectangle fullRect = new Rectangle(
                0,
                top,
                drawWidth,
                height);

            RectangleF textRect = new RectangleF(
                left,
                top + 4,
                width,
                height * 0.9f);

            string[] messages = this.AllMessages;
            // When SelectedItem is out of range, nothing is drawn, not even the background band.
            if (this.SelectedItem >= 0 &&
                this.SelectedItem < messages.Length)
            {
                string message = messages[this.SelectedItem];

                Bitmap textDrawingSurface = null;

                // Determine text size
                int fullWidth;
                // Gives the largest font whose single-line height fits the text rectangle, plus
                // the pixel width of the message at that size.
                Font font = DetermineFontSize(ref textRect, message, graphics, out fullWidth);

                Size bitmapSize = new Size(fullWidth, (int)textRect.Height);
                // The cache is reused only when both the text and the pixel size match, so
                // resizing the surface or changing the font options forces a re-render.
                if (message == this.m_cachedMessage && this.m_cachedBitmap.Size == bitmapSize)
                {
                    // We've created a bitmap of this message at the EXACT requried size - reuse it!
                    textDrawingSurface = this.m_cachedBitmap;
                }
                else
                {
                    if (this.m_cachedBitmap != null)
                        this.m_cachedBitmap.Dispose();
                    textDrawingSurface = new Bitmap(bitmapSize.Width, bitmapSize.Height);
                    this.m_cachedBitmap = textDrawingSurface;
                    this.m_cachedMessage = message;

                    // Render to bitmap.
                    StringFormat format = StringFormat.GenericTypographic;
                    // Before the first scroll tick this key is absent and Far is used; DoScrolling
                    // then stores Near for later renders.
                    if (state.ContainsKey(AlertScrollingAlignmentName))
                    {
                        format.Alignment = (StringAlignment)state[AlertScrollingAlignmentName];
                    }
                    else
                    {
                        format.Alignment = StringAlignment.Far;
                    }

                    using (Graphics bitmapGraphics = Graphics.FromImage(textDrawingSurface))
                    {
                        bitmapGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;

                        GraphicsHelpers.DrawString(
                            bitmapGraphics,
                            message,
                            font,
                            new RectangleF(0, 0, fullWidth, textRect.Height),
                            NorbeRaSystem.Options.OverlayOptions,
                            null,
                            format);
                    }
                }
                // A new font is created on every call, so it is disposed here whether or not the
                // cached bitmap was reused.
                font.Dispose();

                // Work out where the scrolling text goes.
                RectangleF textDrawingRect = DoScrolling(graphics, textRect, message, fullWidth, state);

                // Render to graphics.
                using (SolidBrush background = new SolidBrush(NorbeRaSystem.Options.OverlayOptions.BackgroundColour))
                    graphics.FillRectangle(background, fullRect);

                // The clip stays set on the caller's graphics after this method returns.
                graphics.SetClip(textDrawingRect);
                // The destination rectangle has the bitmap's own width and height, so the image is
                // drawn without scaling.
                graphics.DrawImage(textDrawingSurface, textDrawingRect);
            }
        }

        public Guid ID
        {
            get { return AlertID; }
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

        /// <summary>
        /// Setting Enabled on the clone starts its own update cycle when the source is enabled. The
        /// cached bitmap is not shared.
        /// </summary>
        public override object Clone()
        {
            Alert clone = new Alert();

            clone.m_messages = new List<string>(this.AllMessages);
            clone.Enabled = this.Enabled;

            base.CloneBaseItems(clone);
            return clone;
        }

        protected override void UpdateNow()
        {
            // None...
        }

        /// <summary>
        /// The messages are compared in order; because both lists are kept sorted, two alerts
        /// holding the same set of messages compare equal.
        /// </summary>
        public override bool Equals(IContentItem other)
        {
            if (!base.Equals(other))
            {
                return false;
            }

            if (!(other is Alert))
            {
                return false;
            }

            Alert otherAlert = (other as Alert);
            if (!otherAlert.AllMessages.SequenceEqual(this.AllMessages))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Grows the font from 1pt in 0.5pt steps until the measured height reaches the rectangle
        /// height, then returns the font one step smaller. For example, if 20.5pt is too tall, the
        /// method returns 20pt and fullWidth holds the width measured at 20pt. The ref rectangle is
        /// read but never changed.
        /// </summary>
        private Font DetermineFontSize(
            ref RectangleF textRect,
            string fullMessage,
            Graphics g,
            out int fullWidth)
        {
            Font font = null;
            float fontSize = 1.0f;

            fullWidth = 0;

            do
            {
                Font testFont = new Font(
                    NorbeRaSystem.Options.OverlayOptions.FontName,
                    fontSize,
                    NorbeRaSystem.Options.OverlayOptions.FontStyle);

                // An Int32.MaxValue layout width prevents wrapping, so the width measured is that
                // of a single line.
                SizeF fullSize = g.MeasureString(fullMessage, testFont, Int32.MaxValue, StringFormat.GenericDefault);
                testFont.Dispose();

                if (fullSize.Height >= textRect.Height)
                {
                    // Too tall - "finish" on prev. value.
                    font = new Font(
                        NorbeRaSystem.Options.OverlayOptions.FontName,
                        fontSize - 0.5F,
                        NorbeRaSystem.Options.OverlayOptions.FontStyle);
                }
                else
                {
                    // else - "store" as widest yet.
                    fullWidth = (int)fullSize.Width;

                    // Increment.
                    fontSize += 0.5F;
                }
            } while (font == null);

            return font;
        }

        /// <summary>
        /// Movement advances once per DrawToImage call, because UpdateNow does nothing, and the
        /// position is stored in the caller's state so that each caller scrolls independently.
        /// </summary>
        private RectangleF DoScrolling(Graphics graphics, RectangleF textRect, string fullMessage, int textWidth, IDictionary<string, object> state)
        {
            bool isScrolling = false;
            if (state.ContainsKey(AlertScrollingFlagName))
            {
                isScrolling = (bool)state[AlertScrollingFlagName];
            }

            if (!isScrolling)
            {
                // First tick of scrolling - start at right.
                state[AlertScrollingFlagName] = true;
                state[AlertScrollingAlignmentName] = StringAlignment.Near;

                // On the first tick the text starts at x = textRect.Width, 1144 in the 1280-wide
                // example, not at the surface's right edge.
                RectangleF newRect = new RectangleF(textRect.Width, textRect.Top, textWidth, textRect.Height);
                state[AlertScrollingRectName] = newRect;

                return newRect;
            }
            else
            {
                // Moving along - work out how many pixels we move...
                float movingPixelCount = textRect.Width / 100 * (float)(Math.Pow(2, 2 - NorbeRaSystem.Options.OverlayOptions.AutoUpdateSpeed));

                // Grab the existing rect...
                RectangleF rect = (RectangleF)state[AlertScrollingRectName];

                float newLeft = rect.Left - movingPixelCount;

                // Is the left actually "off screen"?
                if (newLeft + textWidth <= 0)
                {
                    newLeft = graphics.VisibleClipBounds.Width;
                }

                rect = new RectangleF(newLeft, textRect.Top, textWidth, textRect.Height);

                state[AlertScrollingRectName] = rect;

                return rect;
            }
        }

        private bool ContainsMessage(string message)
        {
            lock (this.m_messages)
            {
                return this.m_messages.Contains(message);
            }
        }

    }
}

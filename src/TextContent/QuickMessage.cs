/*
 * Holds one free-text message and its text and background options, and keeps them as XML in the
 * application data folder. Assigning Message rewrites that file at once through SaveToFile.
 * LoadQuickMessage reads the file back with a thread-local flag raised, so the serializer's own
 * assignments to Message do not write. In a schedule only the message text is stored, as an
 * element's inner text. Drawing uses 90% of the clip height and leaves font sizing and alignment
 * to TextToBitmap2.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using NorbeRa.Configuration;

namespace NorbeRa.TextContent
{
    [Serializable]
    public class QuickMessage : ITextContent
    {
        #region [ Private Fields ]

        private string _message;

        // Set while LoadQuickMessage reads the file, so that the Message setter does not write it.
        [ThreadStatic]
        private static bool _loading;

        #endregion

        /// <summary>
        /// Initializes a new instance of QuickMessage.
        /// </summary>
        public QuickMessage() : this(string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of QuickMessage.
        /// </summary>
        /// <param name="message"></param>
        public QuickMessage(string message)
        {
            // The field is set directly rather than through Message, so constructing an instance
            // never writes the file; Clone and DeserialiseFromSchedule rely on this.
            _message = message;
            Options = new TextOptions();
            BackgroundOptions = new BackgroundOptions();
        }

        /// <summary>
        /// Returns or sets the contents of the 'quick' message.
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                // XmlSerializer assigns Message through this setter while deserializing, so
                // without the flag a load would rewrite the file it is reading. Each save writes
                // the whole instance, including the current Options and BackgroundOptions.
                if (!_loading)
                    SaveToFile(this);
            }
        }

        // Loads the quick message from the disk, or returns a new instance
        // if the file doesn't exist.
        public static QuickMessage LoadQuickMessage()
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                XmlSerializer s = new XmlSerializer(typeof(QuickMessage));

                // The flag is raised before the reader opens and cleared in the finally block, so
                // a failed load cannot leave this thread's later Message assignments unsaved;
                // being thread-static it has no effect on other threads.
                _loading = true;
                using (XmlReader r = XmlReader.Create(GetQuickMessagePath(), settings))
                {
                    return (s.Deserialize(r) as QuickMessage) ?? new QuickMessage();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing file, is only logged, and the caller still gets
                // an empty instance from the final return.
                Logger.Log("Failed to load quick message. {0}", ex.Message);
            }
            finally
            {
                _loading = false;
            }

            return new QuickMessage();
        }

        [XmlIgnore]
        public IEnumerable<string> Items 
        {
            get
            {
                yield return Message;
            }
        }

        public TextOptions Options { get; set; } 
        
        public BackgroundOptions BackgroundOptions { get; set; }

        /// <summary>
        /// Only the text is written, so Options and BackgroundOptions are not kept in a schedule
        /// and DeserialiseFromSchedule restores default options.
        /// </summary>
        public void SerialiseToSchedule(XmlDocument document, XmlElement content)
        {
            content.InnerText = Message;
        }

        public static IContentItem DeserialiseFromSchedule(XmlElement content)
        {
            return new QuickMessage(content.InnerText);
        }

        [XmlIgnore]
        public bool MultiItemContent 
        {
            get
            {
                return false;
            }
        }

        [XmlIgnore]
        public int ItemCount
        {
            get
            {
                return 0;
            }
        }

        [XmlIgnore]
        public int SelectedItem
        {
            get
            {
                return 0;
            }
            set
            {
                
            }
        }

        [XmlIgnore]
        public string Name
        {
            get
            {
                return "Quick Message";
            }
        }

        public void DrawToImage(Graphics graphics, IDictionary<string, object> state)
        {
            DrawToImage(graphics, null, state);
        }

        public void DrawToImage(Graphics graphics, ApplicationOptions options, IDictionary<string, object> state)
        {
            //Our text can overrun to screenwidth, but still remain within the 90% height limits we allow:
            RectangleF reducedBounds = new RectangleF(graphics.VisibleClipBounds.Left, graphics.VisibleClipBounds.Top,
                graphics.VisibleClipBounds.Width, graphics.VisibleClipBounds.Height * 0.9f);

            // For example, an 800 by 600 clip at the origin gives a render area of 800 by 540.
            var renderer = new TextToBitmap2(graphics, Options, reducedBounds);
            renderer.RenderText(Message);
        }

        public object Clone()
        {
            // The option objects are cloned rather than shared, so changing the copy's formatting
            // leaves the original alone; missing options are replaced by defaults.
            return new QuickMessage(_message)
            {
                Options = Options != null ? Options.Clone() : new TextOptions(),
                BackgroundOptions = BackgroundOptions != null ? BackgroundOptions.Clone() : new BackgroundOptions()
            };
        }

        /// <summary>
        /// Only the message text is compared, so messages that differ only in font or background
        /// are equal, and FullCompare gives the same answer.
        /// </summary>
        public bool Equals(IContentItem other)
        {
            if (other == null || !(other is QuickMessage))
                return false;

            return Message == ((QuickMessage)other).Message;
        }

        public bool FullCompare(ITextContent other)
        {
            return Equals(other);
        }

        public override string ToString()
        {
            // For example, "Hello\r\nWorld" has its first break at index 5, giving "Quick message
            // 'Hello'", and a 50-character single line is cut to its first 30 characters.
            int length = Message.IndexOfAny(new char[] { '\r', '\n' });
            if (length == -1)
            {
                length = Message.Length;
            }

            return "Quick message '" + Message.Substring(0, Math.Min(30, length)) + "'";
        }

        #region [ Private Functions ]

        private static void SaveToFile(QuickMessage instance)
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                // Entitize writes line breaks as character references, so carriage returns in a
                // multi-line message are not normalised away when the file is read back.
                settings.NewLineHandling = NewLineHandling.Entitize;
                
                XmlSerializer s = new XmlSerializer(typeof(QuickMessage));

                using (XmlWriter w = XmlWriter.Create(GetQuickMessagePath(), settings))
                {
                    s.Serialize(w, instance);
                }
            }
            catch (Exception ex)
            {
                // A failed write is logged and swallowed, so the in-memory Message still holds the
                // new text even though the file was not updated.
                Logger.Log("Failed to save quick message. {0}", ex.Message);
            }
        }

        private static string GetQuickMessagePath()
        {
            return Path.Combine(NorbeRaSystem.ApplicationDataFolder, @"QuickMessages.txt");
        }

        #endregion
    }
}

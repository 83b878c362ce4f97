// Stand-in for Microsoft PowerPoint and its interop assembly: PowerPoint is a host program that
// can't run here and its interop assemblies are not served. It holds only what NorbeRa's
// PowerPointShowManager calls. Like PowerPoint, one running instance serves every Application;
// a slide export writes a blank white PNG of the asked size in PowerPoint's place.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Microsoft.Office.Core;

namespace Microsoft.Office.Core
{
    /// <summary>
    /// Models the PowerPoint interop objects as in-memory classes: every Application shares one
    /// static Presentations list, Open adds a Presentation only for an existing file, Close removes
    /// it, and Run hangs a new SlideShowWindow on the presentation.
    /// </summary>
    public enum MsoTriState
    {
        msoFalse = 0,
        msoTrue = -1,
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpSlideShowAdvanceMode
    {
        ppSlideShowManualAdvance = 1,
        ppSlideShowUseSlideTimings = 2,
    }

    public class Application
    {
        private static readonly Presentations s_presentations = new Presentations();

        public Presentations Presentations
        {
            get { return s_presentations; }
        }
    }

    public class Presentations : IEnumerable<Presentation>
    {
        private readonly List<Presentation> m_open = new List<Presentation>();

        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            if (!System.IO.File.Exists(FileName))
                throw new System.IO.FileNotFoundException("PowerPoint could not open the file.", FileName);

            var presentation = new Presentation(this);
            m_open.Add(presentation);
            return presentation;
        }

        internal void Remove(Presentation presentation)
        {
            m_open.Remove(presentation);
        }

        public IEnumerator<Presentation> GetEnumerator()
        {
            return m_open.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Presentation
    {
        private readonly Presentations m_owner;

        internal Presentation(Presentations owner)
        {
            m_owner = owner;
            Slides = new Slides();
            SlideShowSettings = new SlideShowSettings(this);
        }

        public Slides Slides { get; private set; }

        public SlideShowSettings SlideShowSettings { get; private set; }

        public SlideShowWindow SlideShowWindow { get; internal set; }

        public void Close()
        {
            SlideShowWindow = null;
            m_owner.Remove(this);
        }
    }

    public class Slides
    {
        public Slide this[int index]
        {
            get { return new Slide(); }
        }
    }

    public class Slide
    {
        /// <summary>
        /// Writes a blank white PNG of the given size and ignores FilterName, unlike PowerPoint,
        /// which renders the slide's content.
        /// </summary>
        public void Export(string FileName, string FilterName, int ScaleWidth, int ScaleHeight)
        {
            using (var bitmap = new Bitmap(ScaleWidth, ScaleHeight))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.White);
                bitmap.Save(FileName, ImageFormat.Png);
            }
        }
    }

    public class SlideShowSettings
    {
        private readonly Presentation m_presentation;

        internal SlideShowSettings(Presentation presentation)
        {
            m_presentation = presentation;
            AdvanceMode = PpSlideShowAdvanceMode.ppSlideShowUseSlideTimings;
            LoopUntilStopped = MsoTriState.msoFalse;
        }

        public PpSlideShowAdvanceMode AdvanceMode { get; set; }

        public MsoTriState LoopUntilStopped { get; set; }

        public MsoTriState ShowWithAnimation { get; set; }

        public SlideShowWindow Run()
        {
            m_presentation.SlideShowWindow = new SlideShowWindow();
            return m_presentation.SlideShowWindow;
        }
    }

    public class SlideShowWindow
    {
        public SlideShowWindow()
        {
            View = new SlideShowView();
        }

        public int HWND
        {
            // Always 0 in this stub, unlike PowerPoint, which gives the show window's handle.
            get { return 0; }
        }

        public SlideShowView View { get; private set; }
    }

    public class SlideShowView
    {
        public void GotoSlide(int Index, MsoTriState ResetSlide)
        {
            // No show window is drawn here, so there is nothing to move.
        }
    }
}

using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.PowerPoint;
using System.Drawing;
using Microsoft.Office.Core;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;
using System.Xml;
using System.Reflection;
using NorbeRa.AutoUpdate;

namespace NorbeRa.Multimedia
{
    /// <summary>
    /// This class manages a PowerPoint presentation by gathering info about the 
    /// PowerPoint slides contained in the presentation (so they can be displayed
    /// in the schedule and queue), and then running the presentation using
    /// PowerPoint's engine
    /// </summary>
    /// <remarks>
    /// This class runs the show using PowerPoint automation.  This provides complete
    /// information about the presentation so the current position can be monitored,
    /// and the show stop when all of the slides have been shown.  Another advantage
    /// of using PowerPoint automation is that the 'blank' buttons on the remote will
    /// still work.  The disadvantage is that the Interop files need to be distributed
    /// with NorbeRa and that it won't work if PowerPoint is already running.
    /// 
    /// If only the PowerPoint Viewer is installed, the show is run by starting the
    /// viewer executable with the presentation file.
    /// </remarks>
    public class PowerPointShowManager : IMultiItemContent, IAutoUpdateContent
    {
        // The PowerPoint client - if set the show can be run using PowerPoint
        // automation, otherwise it will need to be run using the viewer
        private static Microsoft.Office.Interop.PowerPoint.Application g_ppt;
        /// <summary>
        /// Static, so it is shared by all instances. RunShow sets it only when starting the show
        /// does not throw.
        /// </summary>
        private static PowerPointShowManager g_runningPptMgr;
        private string m_fullPath;
        /// <summary>
        /// Zero-based; PowerPoint slides are one-based, hence the +1 wherever a slide is addressed.
        /// </summary>
        private int m_current;
        private Presentation m_presentation;
        private bool m_running;
        private bool m_isViewer;
        protected List<string> m_items;
        protected Image[] m_imageCache;


        /// <summary>
        /// Windows API method to bring the PowerPoint window to the top in a fullscreen
        /// presentation (the current method moves the top application window, which should
        /// be fine)
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Loads a PowerPoint presentation
        /// </summary>
        /// <param name="filename">The file name of the PowerPoint presentation</param>
        /// <returns>A PowerPointShowManager object wrapping the presentation</returns>
        public static PowerPointShowManager LoadPresentation(string filename)
        {            
            bool isViewer;
            bool foundInterop;
            // The interop assembly must load even when only the viewer was found, otherwise
            // loading fails.
            if (!PowerPointShowManager.PowerPointIsInstalled(out isViewer, out foundInterop) || !foundInterop)
            {
                throw new NorbeRaException("Unable to load PowerPoint Presentation - PowerPoint is not installed.");
            }
            else
            {
                return new PowerPointShowManager(filename, isViewer);
            }
        }

        /// <summary>
        /// Determines if PowerPoint is installed on the machine
        /// </summary>
        /// <returns>True if Microsoft PowerPoint is installed, otherwise false</returns>
        public static bool PowerPointIsInstalled(out bool isViewer, out bool foundInterop)
        {
            Logger.Log(log4net.Core.Level.Info, "ENTER: PowerPointIsInstalled");

            try
            {
                // Set first so the out values are false on every early return.
                isViewer = false;
                foundInterop = false;

                // Find the install location
                string installPath = GetPowerPointInstallPath(
                    Constants.Office16InstallRootKey,
                    Constants.Office16Wow64InstallRootKey,
                    Constants.Office15InstallRootKey,
                    Constants.Office15Wow64InstallRootKey,
                    Constants.Office14InstallRootKey,
                    Constants.Office14Wow64InstallRootKey,
                    Constants.Office12InstallRootKey,
                    Constants.Office12Wow64InstallRootKey,
                    Constants.Office11InstallRootKey,
                    Constants.Office11WoW641InstallRootKey);

                // Make sure it's installed
                if (string.IsNullOrEmpty(installPath) || !Directory.Exists(installPath))
                {
                    Logger.Log(log4net.Core.Level.Info, "Cannot find Office InstallRoot path or folder does not exist.");
                    return false;
                }

                // Check for the existence of the executables
                bool foundExe = false;
                // POWERPNT.EXE is checked first, so when both executables exist, automation is
                // used.
                if (File.Exists(Path.Combine(installPath, "POWERPNT.EXE")))
                {
                    // PowerPoint is installed and interop should be available
                    Logger.Log(log4net.Core.Level.Info, "PowerPoint executable has been found.");
                    foundExe = true;
                }
                else if (File.Exists(Path.Combine(installPath, "PPTVIEW.EXE")))
                {
                    // Only the PowerPoint Viewer is installed
                    Logger.Log(log4net.Core.Level.Info, "PowerPoint Viewer executable has been found.");
                    isViewer = true;
                    foundExe = true;
                }

                // If an executable was found, check if the interop classes are present.
                if (foundExe)
                {
                    try
                    {
                        // Loading by strong name throws if the assembly is absent; the catch below
                        // treats that as not found.
                        if (Assembly.Load("Microsoft.Office.Interop.PowerPoint, Version=11.0.0.0, Culture=neutral, PublicKeyToken=71e9bce111e9429c") != null)
                        {
                            Logger.Log(log4net.Core.Level.Info, "Found the PowerPoint interop libraries.");
                            foundInterop = true;
                        }
                        else
                        {
                            Logger.Log(log4net.Core.Level.Warn, "PowerPoint is installed but the .NET Programmability Support does not appear to be installed.");
                        }
                    }
                    catch
                    {
                        Logger.Log(log4net.Core.Level.Warn, "PowerPoint is installed but the .NET Programmability Support does not appear to be installed.");
                    }
                    // True means an executable exists. Whether automation is usable is reported
                    // separately through foundInterop.
                    return true;
                }

                Logger.Log(log4net.Core.Level.Info, "No PowerPoint executable can been found.");
                return false;
            }
            finally
            {
                Logger.Log(log4net.Core.Level.Info, "LEAVE: PowerPointIsInstalled");
            }
        }

        #region Constructor

        /// <summary>
        /// Protected constructor used to create instances of this class
        /// </summary>
        protected PowerPointShowManager(string filename, bool isViewer)
        {
            Logger.Log(log4net.Core.Level.Info, "ENTER: PowerPointShowManager constructor");

            m_isViewer = isViewer;
            if (m_isViewer)
                Logger.Log(log4net.Core.Level.Info, "INFO: Only the PowerPoint viewer is installed");

            try
            {
                // Stored as a full path so the schedule and the viewer do not depend on the
                // current directory.
                m_fullPath = Path.GetFullPath(filename);

                if (!File.Exists(m_fullPath))
                    throw new FileNotFoundException("Cannot find the PowerPoint file", filename);

                this.Name = Path.GetFileName(filename);
                m_running = false;
                m_items = new List<string>();

                // If only the viewer is available the slides can't be extracted
                if (m_isViewer)
                {
                    // The viewer gives no slide access, so the whole file is a single item.
                    m_items.Add(Path.GetFileNameWithoutExtension(m_fullPath));
                }
                else
                {
                    // This opens the presentation now, so loading an item already starts
                    // PowerPoint.
                    this.ExtractPowerPointSlideInfo();
                }

                this.SlideshowMode = PowerPointShowMode.UseTimings;
            }
            catch (Exception ex)
            {
                Logger.Log(log4net.Core.Level.Error, "ERROR: Failed to load PowerPoint item info.", ex);
                // Every failure, including a missing file, reaches the caller as NorbeRaException,
                // with the cause as the inner exception.
                throw new NorbeRaException("Failed to initialise the PowerPointShowManager", ex);
            }
            finally
            {
                Logger.Log(log4net.Core.Level.Info, "LEAVE: PowerPointShowManager constructor");
            }
        }
        #endregion

        #region Run Show

        /// <summary>
        /// Runs the presentation in PowerPoint
        /// </summary>
        public virtual void RunShow()
        {
            try
            {
                if (m_isViewer)
                    this.RunShowUsingViewer();
                else
                    this.RunShowUsingAutomation(); 

                // Errors are logged below rather than rethrown, so callers of RunShow do not see a
                // failed start.
                g_runningPptMgr = this;
            }
            catch (Exception ex)
            {
                Logger.Log(log4net.Core.Level.Error, "Failed to run the PowerPoint show.", ex);
                m_running = false;
            }

        }
        #endregion

        #region Stop Show

        /// <summary>
        /// Stops playback of the presentation
        /// </summary>
        public void StopShow()
        {
            try
            {
                // Only a running show is closed. A presentation that is open but not running stays
                // open until Dispose.
                if (m_running)
                    this.ClosePowerPoint();
            }
            catch (Exception ex)
            {
                Logger.Log(log4net.Core.Level.Error, "Failed to stop PowerPoint show", ex);
            }
        }
        #endregion

        #region Slideshow Mode

        /// <summary>
        /// Specifies whether the presentation should be advanced manually 
        /// or by a timer that has been set in PowerPoint
        /// </summary>
        public PowerPointShowMode SlideshowMode
        {
            get;
            set;
        }

        #endregion

        #region Items
        public System.Collections.Generic.IEnumerable<string> Items
        {
            get { return m_items; }
        }
        #endregion

        #region Serialisation
        public void SerialiseToSchedule(XmlDocument document, XmlElement content)
        {
            XmlElement item = document.CreateElement(Constants.PowerPointEltName);

            XmlElement path = document.CreateElement(Constants.PowerPointPathEltName);
            // Only the path is written. SlideshowMode is not saved, so a deserialised item starts
            // as UseTimings.
            path.InnerText = m_fullPath;
            item.AppendChild(path);

            content.AppendChild(item);
        }

        public static IContentItem DeserialiseFromSchedule(XmlElement content)
        {
            XmlElement pptElement = content.SelectSingleNode(Constants.PowerPointEltName) as XmlElement;

            if (pptElement == null)
            {
                Logger.Log(log4net.Core.Level.Warn, "Unable to find PowerPoint element to deserialise from.");
                return null;
            }

            XmlNode path = pptElement.SelectSingleNode(Constants.PowerPointPathEltName);

            if (path == null)
            {
                Logger.Log(log4net.Core.Level.Warn, "Unable to find path element to deserialise from.");
                return null;
            }

            // Missing elements return null, but LoadPresentation itself may throw.
            return LoadPresentation(path.InnerXml);
        }
        #endregion

        #region ITimedContent Members

        #region Timed Content Members

        public int ItemCount
        {
            get { return m_items.Count; }
        }

        public int SelectedItem
        {
            get { return m_current; }
            set
            {
                // The index is stored even when no show is running. GotoSlide is one-based.
                m_current = value;

                try
                {
                    if ((m_presentation != null) && m_running)
                        m_presentation.SlideShowWindow.View.GotoSlide(m_current + 1, Microsoft.Office.Core.MsoTriState.msoTrue);
                }
                catch
                {
                    // The presentation may already have been closed in the PowerPoint window
                }
            }
        }

        public event EventHandler ShowEnded;
        #endregion
        #endregion

        #region IRenderable Members

        public string Name
        {
            get;
            set;
        }

        public void DrawToImage(Graphics graphics, IDictionary<string, object> state)
        {
            this.DrawToImage(graphics, null, state);
        }

        public void DrawToImage(Graphics graphics, Configuration.ApplicationOptions options, IDictionary<string, object> state)
        {
            try
            {
                // A new image is exported when the cache slot is missing, empty or a different
                // size from the drawing area, so a resize re-renders.
                if ((m_imageCache == null) || (m_imageCache.Length < m_current + 1) || (m_imageCache[m_current] == null) || (m_imageCache[m_current].Size != graphics.VisibleClipBounds.Size))
                {
                    if (!m_isViewer)
                        this.CacheSlideBitmap(graphics);
                }

                // In viewer mode nothing is drawn.
                if (!m_isViewer)
                    graphics.DrawImage(m_imageCache[m_current], graphics.VisibleClipBounds);

            }
            catch (Exception ex)
            {
                Logger.Log(log4net.Core.Level.Error, "ERROR: Exception drawing a PowerPoint slide", ex);
            }
        }
        #endregion

        #region IAutoUpdateContent Members

        public event EventHandler ContentUpdated;

        public int UpdateInterval
        {
            // Fixed values; the setters ignore their input.
            get { return 0; }
            set { }
        }

        public AutoUpdateMode UpdateMode
        {
            get { return AutoUpdateMode.Dual; }
            set { }
        }

        public void Update()
        {
        }
        #endregion

        #region IContentItem Members

        public void Start()
        {
        }

        public void Stop()
        {
        }
        #endregion

        #region Clone

        /// <summary>
        /// Makes a field wise copy of this instance.
        /// </summary>
        /// <returns>A copy of this instance with the same field values</returns>
        public object Clone()
        {
            // Goes through the constructor, so with automation the clone opens its own
            // Presentation. Only SlideshowMode is copied, not the slide position or running state.
            PowerPointShowManager ppClone = new PowerPointShowManager(m_fullPath, m_isViewer);
            ppClone.SlideshowMode = this.SlideshowMode;

            return ppClone;
        }
        #endregion

        #region IEquatable<IContentItem> Members

        public bool Equals(IContentItem other)
        {
            // Always false, so an item never equals another item, not even its own clone.
            return false;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Goes through ClosePowerPoint, which does nothing if another thread holds the lock.
            this.ClosePowerPoint();
        }
        #endregion

        /// <summary>
        /// Returns the filename of the loaded PowerPoint presentation
        /// </summary>
        /// <returns>The filename of the loaded PowerPoint presentation</returns>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Extracts information about the slides from the PowerPoint presentation
        /// </summary>
        protected virtual void ExtractPowerPointSlideInfo()
        {
            Logger.Log(log4net.Core.Level.Info, "ENTER: PowerPointShowManager.ExtractItemInfo");

            try
            {
                this.OpenPresentation();

                m_items.Add(Path.GetFileNameWithoutExtension(m_fullPath));
                // One slot, matching the single entry in m_items.
                m_imageCache = new Image[1];
            }
            catch (Exception ex)
            {
                Logger.Log(log4net.Core.Level.Error, "ERROR: Failed to extract PowerPoint slide information", ex);
                throw new NorbeRaException("Failed to extract PowerPoint slides", ex);
            }

            Logger.Log(log4net.Core.Level.Info, "LEAVE: PowerPointShowManager.ExtractItemInfo");
        }

        #region Helper Methods

        /// <summary>
        /// Helper method to open the PowerPoint presentation
        /// </summary>
        private void OpenPresentation()
        {
            Logger.Log(log4net.Core.Level.Info, "ENTER: PowerPointShowManager.OpenPresentation");

            try
            {
                // One Application object, shared by every instance and created on the first open.
                if (g_ppt == null)
                    g_ppt = new Microsoft.Office.Interop.PowerPoint.Application();

                // Arguments are ReadOnly, Untitled and WithWindow: the file is not modified and no
                // editing window is shown.
                m_presentation = g_ppt.Presentations.Open(
                    m_fullPath,
                    MsoTriState.msoTrue,
                    MsoTriState.msoTrue,
                    MsoTriState.msoFalse
                );
            }
            finally
            {
                Logger.Log(log4net.Core.Level.Info, "LEAVE: PowerPointShowManager.OpenPresentation");
            }
        }

        /// <summary>
        /// Helper method to terminate the PowerPoint client
        /// </summary>
        private void ClosePowerPoint()
        {
            Logger.Log(log4net.Core.Level.Info, "ENTER: PowerPointShowManager.ClosePowerPoint");

            // If the lock is already held, this call returns without closing anything.
            if (Monitor.TryEnter(this))
            {
                try
                {
                    if (!m_isViewer)
                    {
                        this.ClosePowerPointUsingInterop();
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log(log4net.Core.Level.Error, "ERROR: Error closing PowerPoint presentation", ex);
                }
                finally
                {
                    Monitor.Exit(this);
                    Logger.Log(log4net.Core.Level.Info, "LEAVE: PowerPointShowManager.ClosePowerPoint");
                }
            }
        }

        /// <summary>
        /// Helper method to terminate the PowerPoint client using automation
        /// </summary>
        private void ClosePowerPointUsingInterop()
        {
            if (m_presentation != null)
            {
                try
                {
                    // Close the presentation
                    m_presentation.Close();
                }
                catch (Exception ex)
                {
                    Logger.Log("Failed to close PowerPoint presentation: {0}", ex.Message);
                }
                finally
                {
                    // Attempt to free the COM resources, even if the above code fails
                    if (Marshal.IsComObject(m_presentation))
                        Marshal.ReleaseComObject(m_presentation);
                    // Cleared even when Close failed, so a later call does not touch the released
                    // COM object.
                    m_presentation = null;
                    m_running = false;
                }
            }
        }

        /// <summary>
        /// Helper method to play the presentation without using PowerPoint automation.
        /// It is implemented using PowerPoint Viewer.
        /// </summary>
        private void RunShowUsingViewer()
        {
            // Set up and run the process.  The viewer is passed the path to the
            // presentation so it runs it automatically
            ProcessStartInfo pptProcessStart = new ProcessStartInfo(this.GetPowerPointViewerPath(), m_fullPath);
            // If GetPowerPointViewerPath returned null, Start throws, and RunShow logs it.
            Process pptProcess = new Process();
            pptProcess.StartInfo = pptProcessStart;
            // Required for the Exited event to be raised.
            pptProcess.EnableRaisingEvents = true;

            // If the process starts, add an event handler to notify the 
            // when the process ends (i.e. the presentation is finished or cancelled)
            if (pptProcess.Start())
            {
                // ShowEnded receives the Process as its sender. m_running is never set on this
                // path.
                pptProcess.Exited += (s, e) => 
                {
                    if (this.ShowEnded != null) 
                        this.ShowEnded(s, e);
                };
            }
        }

        /// <summary>
        /// Helper method to play the presentation using PowerPoint automation
        /// </summary>
        private void RunShowUsingAutomation()
        {
            try
            {
                // Open the presentation if it hasn't been opened already
                if ((g_ppt == null) || (m_presentation == null))
                    this.OpenPresentation();

                // Each run starts from the first slide.
                m_current = 0;

                // With timings, the file's own loop setting is left unchanged. Manual advance
                // turns looping off.
                if (this.SlideshowMode == PowerPointShowMode.UseTimings)
                {
                    m_presentation.SlideShowSettings.AdvanceMode = PpSlideShowAdvanceMode.ppSlideShowUseSlideTimings;
                }
                else
                {
                    m_presentation.SlideShowSettings.AdvanceMode = PpSlideShowAdvanceMode.ppSlideShowManualAdvance;
                    m_presentation.SlideShowSettings.LoopUntilStopped = MsoTriState.msoFalse;
                }

                // Play the slideshow
                m_presentation.SlideShowSettings.ShowWithAnimation = MsoTriState.msoTrue;
                // SlideShowWindow is only available after Run, and SetWindowPos below needs its
                // handle.
                m_presentation.SlideShowSettings.Run();

                // Make the presentation focussed
                PowerPointShowManager.SetWindowPos(
                    new IntPtr(m_presentation.SlideShowWindow.HWND),
                    IntPtr.Zero,
                    NorbeRaSystem.Options.GeneralOptions.LiveScreen.Bounds.Left,
                    NorbeRaSystem.Options.GeneralOptions.LiveScreen.Bounds.Top,
                    NorbeRaSystem.Options.GeneralOptions.LiveScreen.Bounds.Width,
                    NorbeRaSystem.Options.GeneralOptions.LiveScreen.Bounds.Height,
                    0);

                // Set only after Run and SetWindowPos succeed. Any exception before this leaves it
                // false and reaches RunShow.
                m_running = true;

                // Raised only on the automation path.
                if (this.ContentUpdated != null)
                    this.ContentUpdated(this, new EventArgs());
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Helper method to get the path to the PowerPoint viewer executable.
        /// </summary>
        /// <returns>The path to pptview.exe</returns>
        private string GetPowerPointViewerPath()
        {
            // Only these keys are searched here, fewer than in PowerPointIsInstalled.
            string installPath = PowerPointShowManager.GetPowerPointInstallPath(
                Constants.Office14InstallRootKey, 
                Constants.Office14Wow64InstallRootKey,
                Constants.Office12InstallRootKey,
                Constants.Office12Wow64InstallRootKey,
                Constants.Office11InstallRootKey, 
                Constants.Office11WoW641InstallRootKey);
            if (string.IsNullOrEmpty(installPath) || !Directory.Exists(installPath))
                return null;
            return Path.Combine(installPath, "PPTVIEW.EXE");
        }

        /// <summary>
        /// Helper method to export a png from a slide in a PowerPoint presentation
        /// </summary>
        /// <param name="graphics">The System.Drawing.Graphics object being used to render the show</param>
        private void CacheSlideBitmap(Graphics graphics)
        {
            // GetTempFileName creates an empty file. The export goes to the same name with .png,
            // so the finally block deletes both.
            string tempFile = Path.GetTempFileName();
            string tempPath = Path.ChangeExtension(tempFile, "png");
            try
            {
                // Slides are one-based. The export is sized to the area being drawn.
                m_presentation.Slides[m_current + 1].Export(
                    tempPath,
                    "PNG",
                    (int)graphics.VisibleClipBounds.Width,
                    (int)graphics.VisibleClipBounds.Height);

                // Reading the bytes into memory lets the temp file be deleted. The MemoryStream
                // must stay open for the image's lifetime, which is why it is not disposed.
                byte[] pngBytes = File.ReadAllBytes(tempPath);
                // The previous image is disposed before it is replaced.
                if (m_imageCache[m_current] != null)
                    m_imageCache[m_current].Dispose();
                m_imageCache[m_current] = Image.FromStream(new MemoryStream(pngBytes));
            }
            finally
            {
                if (File.Exists(tempPath)) 
                    File.Delete(tempPath);
                File.Delete(tempFile);
            }
        }

        private static string GetPowerPointInstallPath(params string[] installKeys)
        {
            foreach (string installKey in installKeys)
            {
                // Opened read-only under HKEY_LOCAL_MACHINE.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(installKey, false);

                if (key != null)
                {
                    string installPath = key.GetValue("Path") as string;
                    key.Close();
                    // A key without a string Path value moves the search on to the next key.
                    if (installPath != null) return installPath;
                }
            }

            // Null when no key yields a path.
            return null;    
        }
        #endregion
    }
}

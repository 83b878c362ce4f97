/*
 * Base for content that refreshes itself on a timer. Start creates a System.Threading.Timer that
 * calls OnUpdateTimerFired every UpdateInterval milliseconds, and that callback runs the derived
 * UpdateNow and then raises ContentUpdated. Update runs the same callback at once on the caller's
 * thread. Setting UpdateMode starts or stops the timer, setting UpdateInterval restarts it, and
 * m_sync keeps two updates from overlapping.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace NorbeRa.AutoUpdate
{
    public abstract class AutoUpdateBase : IAutoUpdateContent
    {
        /// <summary>
        /// Holds 0 while idle and 1 while an update runs; it is flipped with Interlocked so a timer
        /// tick that arrives during a running update is dropped rather than run alongside it.
        /// </summary>
        private int m_sync = 0;
        private int m_updateInterval;
        private AutoUpdateMode m_updateMode;
        /// <summary>
        /// Guarded by m_lock in Start and Stop, and null while stopped.
        /// </summary>
        private System.Threading.Timer m_updateTimer;
        private readonly object m_lock = new object();
        private volatile int m_selectedItem;

        protected abstract void UpdateNow();

        public abstract int ItemCount { get; }
        public abstract void DrawToImage(Graphics graphics, Configuration.ApplicationOptions options, IDictionary<string, object> state);
        public abstract object Clone();

        /// <summary>
        /// Only stores the settings; no timer runs until Start is called or UpdateMode is set to a
        /// different value.
        /// </summary>
        public AutoUpdateBase(int updateInterval, AutoUpdateMode updateMode)
        {
            m_updateInterval = updateInterval;
            m_updateMode = updateMode;
            m_selectedItem = 0;
        }

        public event EventHandler ContentUpdated;

        public virtual int UpdateInterval
        {
            get { return m_updateInterval; }
            // In Automatic or Dual mode the timer is recreated so the new period applies at once,
            // which also starts it if it was not running; in Manual mode the value is only stored.
            set 
            { 
                m_updateInterval = value;
                if (m_updateMode != AutoUpdateMode.Manual)
                    Start();
            }
        }

        public AutoUpdateMode UpdateMode
        {
            get { return m_updateMode; }
            set 
            {
                if (m_updateMode != value)
                {
                    m_updateMode = value;

                    switch (m_updateMode)
                    {
                        case AutoUpdateMode.Dual:
                        case AutoUpdateMode.Automatic:
                            Start();
                            break;

                        case AutoUpdateMode.Manual:
                            Stop();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Every defined mode has the Automatic or Manual bit (Dual is 0x03), so this runs an
        /// update synchronously; it is skipped if a timed update already holds m_sync.
        /// </summary>
        public virtual void Update()
        {
            if ((UpdateMode & (AutoUpdateMode.Automatic | AutoUpdateMode.Manual)) != 0)
                 OnUpdateTimerFired(null);
        }

        public virtual void Start()
        {
            lock (m_lock)
            {
                Logger.Log("Starting auto-update of {0}", Name);

                // The old timer is disposed first so repeated Start calls leave a single timer;
                // the first tick comes after one interval, so 60000 means the first refresh
                // happens a minute later.
                if (m_updateTimer != null)
                    m_updateTimer.Dispose();

                m_updateTimer = new System.Threading.Timer(OnUpdateTimerFired, null, m_updateInterval, m_updateInterval);
            }
        }

        public virtual void Stop()
        {
            Logger.Log("Stopping auto-update of {0}", Name);

            lock (m_lock)
            {
                if (m_updateTimer != null)
                {
                    m_updateTimer.Dispose();
                    m_updateTimer = null;
                }
            }
        }

        public virtual void SerialiseToSchedule(System.Xml.XmlDocument document, System.Xml.XmlElement content)
        {
            System.Xml.XmlAttribute name = document.CreateAttribute(Constants.AutoUpdateNameAttr);
            name.Value = Name;

            System.Xml.XmlAttribute mode = document.CreateAttribute(Constants.AutoUpdateModeAttr);
            mode.Value = UpdateMode.ToString();

            System.Xml.XmlAttribute interval = document.CreateAttribute(Constants.AutoUpdateIntervalAttr);
            interval.Value = UpdateInterval.ToString();

            content.Attributes.Append(name);
            content.Attributes.Append(mode);
            content.Attributes.Append(interval);
        }

        [System.Xml.Serialization.XmlIgnore]
        public int SelectedItem 
        {
            get 
            {
                return m_selectedItem; 
            }
            set 
            {
                m_selectedItem = value; 
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public bool MultiItemContent
        {
            get;
            protected set;
        }

        public string Name
        {
            get;
            set;
        }

        public virtual void DrawToImage(Graphics graphics, IDictionary<string, object> state)
        {
            DrawToImage(graphics, null, state);
        }

        public virtual bool Equals(IContentItem other)
        {
            if (other as AutoUpdateBase == null)
                return false;

            var subject = other as AutoUpdateBase;
            return (subject.Name == Name &&
                    subject.UpdateInterval == UpdateInterval &&
                    subject.UpdateMode == UpdateMode);
        }

        /// <summary>
        /// Copies through the clone's setters, so setting the interval starts the clone's timer if
        /// its mode is not Manual, and setting a different mode starts or stops it; the clone must
        /// be an AutoUpdateBase or the cast throws InvalidCastException.
        /// </summary>
        protected void CloneBaseItems(IAutoUpdateContent clone)
        {
            ((AutoUpdateBase)clone).Name = Name;
            clone.UpdateInterval = UpdateInterval;
            clone.UpdateMode = UpdateMode;
        }

        private void OnUpdateTimerFired(object state)
        {
            // Any exception from UpdateNow or a ContentUpdated handler is caught and discarded, so
            // a failing update does not end the process from the timer thread.
            try
            {
                if (System.Threading.Interlocked.CompareExchange(ref m_sync, 1, 0) == 0)
                {
                    try
                    {
                        UpdateNow();

                        if (ContentUpdated != null)
                            ContentUpdated(this, new EventArgs());
                    }
                    finally
                    {
                        // Reset in finally so an exception does not leave the flag at 1 and block
                        // every later update.
                        System.Threading.Interlocked.Exchange(ref m_sync, 0);
                    }
                }
            }
            catch
            {

            }
        }

        public virtual void Dispose()
        {
            lock (this)
            {
                if (m_updateTimer != null)
                {
                    Stop();
                    m_updateTimer = null;
                }
            }
        }
    }
}

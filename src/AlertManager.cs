/*
 * Keeps a list of alert strings in memory and mirrors it to a text file, one alert per line, in a
 * folder under the machine-wide application data directory. LoadAlerts reads the file, and
 * AddAlert and RemoveAlert change the list and then rewrite the whole file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace NorbeRa
{
    public class AlertManager
    {
        private List<string> m_alerts = null;
        public void LoadAlerts()
        {
            // The list is replaced before the file check, so a missing file leaves an empty list
            // rather than null.
            m_alerts = new List<string>();
            string alertsFilename = GetAlertsFilename();
            if (!File.Exists(alertsFilename))
            {
                return;
            }
            using (StreamReader alerts = new StreamReader(alertsFilename))
            {
                string alert = null;
                while ((alert = alerts.ReadLine()) != null)
                {
                   m_alerts.Add(alert);
                }
            }
        }
        public List<string> Alerts
        {
            get { return m_alerts; }
        }
        public void AddAlert(string alert)
        {
            // The list is loaded lazily, so the first add keeps any alerts that are already saved.
            if (m_alerts == null)
            {
                LoadAlerts();
            }
            m_alerts.Add(alert);
            m_alerts.Sort();
            SaveAlerts();
        }
        public void RemoveAlert(string alert)
        {
            // List.Remove drops only the first matching entry when there are duplicates.
            if (m_alerts.Contains(alert))
            {
                m_alerts.Remove(alert);
            }
            SaveAlerts();
        }
        private void SaveAlerts()
        {
            using (StreamWriter alerts = new StreamWriter(GetAlertsFilename()))
            {
                m_alerts.ForEach(a => alerts.WriteLine(a));
            }
        }
        private static string GetAlertsFilename()
        {
            string dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Constants.NorbeRa);
            return Path.Combine(dataDir, Constants.AlertsFile);
        }
    }
}

/*
 * Keeps one shared Settings object, built on the first read of Default and guarded by a lock so
 * that concurrent first reads create only one.
 */
using System;
using System.Configuration;

namespace PunkMan_Editor.Properties
{
    public class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Stays null until Default is first read.
        /// </summary>
        private static Settings m_DefaultInstance;

        public static Settings Default
        {
            get
            {
                if (m_DefaultInstance == null)
                {                   
                    lock (m_SyncObject)
                    {
                        // Checked again inside the lock because another thread may have created
                        // the instance while this one was waiting.
                        if (m_DefaultInstance == null)
                        {
                            m_DefaultInstance = new Settings();
                        }
                    }
                }
                return m_DefaultInstance;
            }
        }

        private static object m_SyncObject = new Object();

        public Settings()
        {
        }
    }
}

using System;
using System.Configuration;

namespace PunkMan_Editor.Properties
{
    public class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Stays null until Value is first read.
        /// </summary>
        private static Settings m_Value;

        public static Settings Value
        {
            get
            {
                if (m_Value == null)
                {                   
                    // The second null check inside the lock stops two threads that both saw null
                    // from each creating an instance; only the first to lock creates it.
                    lock (m_SyncObject)
                    {
                        if (m_Value == null)
                        {
                            m_Value = new Settings();
                        }
                    }
                }
                return m_Value;
            }
        }

        private static object m_SyncObject = new Object();

        public Settings()
        {
        }
    }
}

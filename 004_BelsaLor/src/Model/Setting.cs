/*
 * Holds the app's own flags and persists them as XML in the common folder. Constructing a Setting
 * copies in whatever was saved, and Save writes the current values back.
 */
namespace BelsaLor.Model
{
    using System;
    using System.IO;

    using AppFramework.Database.Save;

    using BelsaLor.Env;

    /// <summary>
    /// The app's own setting, kept as XML in the common folder. A new Setting reads what was saved.
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// Per thread, a Setting constructed while another is loading, such as one built inside
        /// LoadData, skips loading and keeps its defaults, so loading cannot recurse.
        /// </summary>
        [ThreadStatic]
        private static bool _loading;

        public bool IsFirst { get; set; } = true;

        public bool IsShowSearchBoxTutorial { get; set; } = true;

        public bool IsShowEnvironmentTutorial { get; set; } = true;

        public DateTime? LastAnnounceTime { get; set; }

        public Setting()
        {
            if (_loading)
                return;
            _loading = true;
            try
            {
                var store = Store();
                // With no saved file yet, the defaults stay: first run true, every tutorial shown
                // and no announce time; the finally still resets the flag.
                if (!File.Exists(store.GetFilePath()))
                    return;
                var saved = store.LoadData();
                IsFirst = saved.IsFirst;
                IsShowSearchBoxTutorial = saved.IsShowSearchBoxTutorial;
                IsShowEnvironmentTutorial = saved.IsShowEnvironmentTutorial;
                LastAnnounceTime = saved.LastAnnounceTime;
            }
            finally
            {
                _loading = false;
            }
        }

        public void Save()
        {
            Store().SaveData(this);
        }

        private static XmlSaveDataManager<Setting> Store() => new XmlSaveDataManager<Setting>(EnvConfigCommon.Instance.CommonEnvFolder, "setting");
    }
}

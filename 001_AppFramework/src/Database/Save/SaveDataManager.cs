/*
 * Saves and loads a single T as a text file. SaveData serializes through the subclass hook and
 * overwrites the file with File.WriteAllText, and LoadData reads the whole file and passes it to
 * the matching deserialize hook. Subclasses choose the text format and usually override
 * GetFilePath to add an extension, as the JSON manager here does with .json.
 */
using Newtonsoft.Json;

namespace AppFramework.Database.Save
{
    using System.IO;

    public abstract class SaveDataManager<T> where T : new()
    {
        public string FileName { get; private set; }
        public string SaveFolderPath { get; private set; }

        protected SaveDataManager(string savefolderPath, string fileName)
        {
            SaveFolderPath = savefolderPath;
            FileName = fileName;
        }

        public virtual void SaveData(T data)
        {
            var dataString = SerializeData(data);
            var path = GetFilePath();
            // WriteAllText replaces any existing file, but it does not create a missing folder.
            File.WriteAllText(path, dataString);
        }

        /// <summary>
        /// A missing file throws from the StreamReader constructor; no new T is made in its place.
        /// </summary>
        public virtual T LoadData()
        {
            T data;
            var path = GetFilePath();
            using (var sr = new StreamReader(path))
            {
                var content = sr.ReadToEnd();
                data = DeserializeData(content);
            }
            return data;
        }

        public virtual string GetFilePath()
        {
            // Joined with a backslash, e.g. folder C:\Data and name cfg give C:\Data\cfg.
            return $"{SaveFolderPath}\\{FileName}";
        }

        protected abstract string SerializeData(T data);

        protected abstract T DeserializeData(string content);
    }

    public class JsonSaveDataManager<T> : SaveDataManager<T>  where T : new()
    {
        public JsonSaveDataManager(string savefolderPath, string fileName) : base(savefolderPath, fileName)
        {
        }

        public override string GetFilePath()
        {
            return $"{SaveFolderPath}\\{FileName}.json";
        }

        protected override string SerializeData(T data)
        {
            return JsonConvert.SerializeObject(data);
        }

        protected override T DeserializeData(string content)
        {
            return JsonConvert.DeserializeObject<T>(content);
        }
    }
}

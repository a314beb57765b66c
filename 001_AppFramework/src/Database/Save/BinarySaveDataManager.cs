/*
 * Stores one T as Base64 text in "<folder>\<name>.bin". The base class writes and reads strings,
 * so FileUtil turns BinaryFormatter bytes into text and back.
 */
using AppFramework.Utils;

namespace AppFramework.Database.Save
{
    using System.Runtime.Serialization.Formatters.Binary;

    // ReSharper disable once InconsistentNaming
    public class BinarySaveDataManager<T> : SaveDataManager<T> where T : new()
    {
        public BinarySaveDataManager(string savefolderPath, string fileName):base(savefolderPath, fileName)
        {
        }

        public override string GetFilePath()
        {
            return $"{SaveFolderPath}\\{FileName}.bin";
        }

        /// <summary>
        /// For a type not marked serializable SerializeObject returns null, and File.WriteAllText
        /// then writes an empty file.
        /// </summary>
        protected override string SerializeData(T data)
        {
            return FileUtil.SerializeObject(data);
        }

        protected override T DeserializeData(string content)
        {
            return (T) FileUtil.DeserializeObject(content);
        }
    }
}

/*
 * Stores one T as XML in "<folder>\<name>.xml" using XmlSerializer, which works only on public
 * types and needs a parameterless constructor, the same one the new() constraint demands.
 */
using System.Xml.Serialization;

namespace AppFramework.Database.Save
{
    using System.IO;

    // ReSharper disable once InconsistentNaming
    public class XmlSaveDataManager<T> : SaveDataManager<T> where T : new()
    {
        public XmlSaveDataManager(string savefolderPath, string fileName):base(savefolderPath, fileName)
        {
        }

        public override string GetFilePath()
        {
            return $"{SaveFolderPath}\\{FileName}.xml";
        }

        protected override T DeserializeData(string content)
        {
            T data;
            var reader = new XmlSerializer(typeof(T));
            using (TextReader textReader = new StringReader(content))
            {
                // XmlSerializer throws InvalidOperationException when the text is not valid XML
                // for T.
                data = (T)reader.Deserialize(textReader);
            }
            return data;
        }

        protected override string SerializeData(T data)
        {
            // The serializer is built from the runtime type of data, so an instance of a subclass
            // is written with that subclass's members.
            var serializer = new XmlSerializer(data.GetType());

            var tw = new StringWriter();
            serializer.Serialize(tw, data);
            var xml = tw.ToString();
            tw.Close();
            tw.Dispose();

            return xml;
        }
    }
}

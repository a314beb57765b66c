using System;
using System.IO;
using System.Text;
using System.Xml;
using KMSCC;

namespace KmsStandIn
{
    /// <summary>The XML transactions (opcode 2002), answered as kms_response/&lt;name&gt;.</summary>
    public partial class Agent
    {
        private string Transaction(string name, XmlDocument request)
        {
            var body = request.SelectSingleNode("/kms_request/" + name);
            var sb = new StringBuilder();
            var w = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true });
            w.WriteStartElement("kms_response");
            w.WriteStartElement(name);
            switch (name)
            {
                case "kms_getdirectoryinfo":
                    DirectoryInfo(w, Resolve(Text(body, "directorypath", Folder)));
                    break;
                default:
                    throw new KMSException(KMSException.ERR_WRONGTRANSACTIONNAME, "unknown transaction " + name);
            }
            w.WriteEndElement();
            w.WriteEndElement();
            w.Flush();
            return sb.ToString();
        }

        private static string Text(XmlNode node, string xpath, string defaultValue = "")
        {
            var found = node?.SelectSingleNode(xpath);
            return string.IsNullOrEmpty(found?.InnerText) ? defaultValue : found.InnerText;
        }

        private static long EpochMs(DateTime time) => (long)(time.ToUniversalTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;

        private void DirectoryInfo(XmlWriter w, string path)
        {
            if (!Directory.Exists(path))
                throw new KMSException(KMSException.ERR_NOTFOUNDDIRECTORY, "directory not found");
            w.WriteElementString("currentpath", path);
            w.WriteElementString("parentpath", path == Folder ? "" : Path.GetDirectoryName(path));
            foreach (var dir in Directory.GetDirectories(path))
            {
                w.WriteStartElement("item");
                w.WriteElementString("path", dir);
                w.WriteElementString("type", "D");
                w.WriteElementString("name", Path.GetFileName(dir));
                w.WriteEndElement();
            }
            foreach (var file in new System.IO.DirectoryInfo(path).GetFiles())
            {
                w.WriteStartElement("item");
                w.WriteElementString("path", file.FullName);
                w.WriteElementString("type", "F");
                w.WriteElementString("name", file.Name);
                w.WriteElementString("ext", file.Extension.TrimStart('.'));
                w.WriteElementString("length", file.Length.ToString());
                w.WriteElementString("modifiedtime", EpochMs(file.LastWriteTime).ToString());
                w.WriteEndElement();
            }
        }
    }
}

/*
 * Turns a tree of key/value pairs into an XML document string. GetQueryXml opens an XmlWriter over
 * a memory stream, writes the document start and passes the root pair to GenerateFactory, which
 * recurses through the tree. A null value becomes an empty element, a list of pairs becomes an
 * element holding one child per item, a nested pair becomes an element holding that one child, and
 * any other value becomes a text element. The writer is flushed and closed before the stream is
 * read back as text.
 */
namespace AppFramework.Api.Request
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using Utils;

    public class XmlGenerator
    {
        /// <summary>
        /// Root pair: its Key becomes the root element name and its Value the content below it.
        /// </summary>
        public KeyValuePair<string, object> Parameters { get; set; }

        public XmlGenerator(KeyValuePair<string, object> param)
        {
            Parameters = param;
        }

        public string GetQueryXml()
        {
            return GetQueryXml(Parameters);
        }

        public string GetQueryXml(KeyValuePair<string, object> parameters)
        {
            var ms = new MemoryStream();
            var writer = XmlWriter.Create(ms, XmlUtil.GetXmlWriterSetting());
            writer.WriteStartDocument();
            GenerateFactory(writer, parameters);
            writer.WriteEndDocument();
            // Flush and Close must come before the stream is read, or output still buffered in the
            // writer would be missing from the string.
            writer.Flush();
            writer.Close();

            var xml = XmlUtil.StreamToString(ms);
            ms.Close();
            ms.Dispose();

            return xml;
        }

        /// <summary>
        /// Example: ("Req", [("Id", 5), ("Opt", null)]) gives a Req element holding
        /// &lt;Id&gt;5&lt;/Id&gt; and an empty Opt element.
        /// </summary>
        protected virtual void GenerateFactory(XmlWriter writer, KeyValuePair<string, object> keyValue)
        {
            //빈 element면 key만 쓰고 리턴
            if (keyValue.Value == null)
            {
                writer.WriteElementString(keyValue.Key, "");
                return;
            }

            //keyValue.Value가 List 일 경우
            if (keyValue.Value is List<KeyValuePair<string, object>>)
            {
                writer.WriteStartElement(keyValue.Key);

                var listParam = keyValue.Value as List<KeyValuePair<string, object>>;
                foreach (var kv in listParam)
                {
                    GenerateFactory(writer, kv);
                }

                writer.WriteEndElement();
            }
            //keyValue.Value가 KeyValuePair 일 경우 재귀로 처리
            else if (keyValue.Value is KeyValuePair<string, object>)
            {
                writer.WriteStartElement(keyValue.Key);

                GenerateFactory(writer, (KeyValuePair<string, object>)keyValue.Value);

                writer.WriteEndElement();
            }
            //그외 기본 단일 요소는 just add
            else
            {
                // Convert.ToString formats with the current culture, so a double such as 1.5 can
                // come out as "1,5" under some cultures.
                writer.WriteElementString(keyValue.Key, Convert.ToString(keyValue.Value));
            }
        }
    }
}

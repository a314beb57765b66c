/*
 * Reads node text by XPath and returns a default instead of throwing. It also supplies XML writer
 * settings and turns a UTF-8 stream that has been written back into a string.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace AppFramework.Utils
{
	public class XmlUtil
	{
		/// <summary>
		/// XPath로 XmlNode 로부터 문자열 가져오는 메서드
		/// </summary>
		public static string GetSingleNodeStringData( XmlNode doc, string xpath, string defaultValue = "" )
		{
			try
			{
				// When no node matches, SelectSingleNode returns null. The exception that follows
				// is caught just like one from a bad XPath, so both cases return defaultValue.
				return doc.SelectSingleNode( xpath ).InnerText;
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// XPath로 XmlNode 로부터 정수 가져오는 메서드
		/// </summary>
		public static int GetSingleNodeIntData( XmlNode doc, string xpath, int defaultValue = 0 )
		{
			try
			{
				return Convert.ToInt32(doc.SelectSingleNode( xpath ).InnerText);
			}
			catch
			{
				return defaultValue;
			}
		}

		public static long GetSingleNodeLongData( XmlNode doc, string xpath, long defaultValue = 0L )
		{
			try
			{
				return Convert.ToInt64( doc.SelectSingleNode( xpath ).InnerText );
			}
			catch
			{
				return defaultValue;
			}
		}

		/// <summary>
		/// XPath로 XmlNode 로부터 bool 값 가져오는 메서드
		/// </summary>
		public static bool? GetSingleNodeBoolData( XmlNode doc, string xpath, bool? defaultValue = false )
		{
			try
			{
				// Convert.ToBoolean accepts only the text true or false, in any case. Text such as
				// 1 throws, which returns defaultValue.
				return Convert.ToBoolean( doc.SelectSingleNode( xpath ).InnerText );
			}
			catch
			{
				return defaultValue;
			}
		}


		public static string GetXmlNodeInnerText( XmlNode node )
		{
			if ( node != null )
				return node.InnerText;

			return "";
		}

		/// <summary>
		///  예외 오류 방지하기위해서 사용한다.
		/// </summary>
		public static XmlNode SelectSingleNode( XmlDocument doc, string xpath )
		{
			XmlNode node = null;

			try
			{
				// A null doc or an invalid XPath falls into the catch and returns null, the same
				// result as no match.
				node = doc.SelectSingleNode( xpath );
			}
			catch
			{
				node = null;
			}

			return node;
		}

		public static XmlNodeList SelectNodes( XmlNode node, string xpath )
		{
			XmlNodeList nodeList = null;

			try
			{
				nodeList = node.SelectNodes( xpath );
			}
			catch
			{
				nodeList = null;
			}

			return nodeList;
		}

		public static XmlWriterSettings GetXmlWriterSetting()
		{
			// CloseOutput is false so the target stream stays open after the writer closes and can
			// still be read by StreamToString.
			return new XmlWriterSettings
				   {
					   Indent                = true,
					   OmitXmlDeclaration    = false,
					   Encoding              = Encoding.UTF8,
					   ConformanceLevel      = ConformanceLevel.Document,
					   CloseOutput           = false,
					   NewLineChars          = "\r\n"
				   };
		}

		public static string StreamToString( MemoryStream stream )
		{
			// GetBuffer may be longer than the data, so the length comes from stream.Length. The
			// first bytes, as many as the UTF-8 preamble holds, are skipped, so the stream should
			// begin with that BOM.
			return Encoding.UTF8.GetString( stream.GetBuffer(), Encoding.UTF8.GetPreamble().Length,
											(int)( stream.Length - Encoding.UTF8.GetPreamble().Length ) );
		}
	}
}

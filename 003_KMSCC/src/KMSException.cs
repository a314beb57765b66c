/*
 * Defines one exception type that carries an integer error code and an optional message, plus the
 * table of codes callers pass into it. The codes are grouped by range: protocol and parameter
 * failures in the 1000s, connection and file failures in the 2000s, request failures in the 3000s,
 * and download, XML, gateway and file-loading failures in the 4000s. A separate set of small codes
 * starts at 1 under the KIS prefix. The network layer raises this exception with the send and
 * receive timeout codes when a socket transfer stops short.
 */
using System;

namespace KMSCC
{
	/// <summary>
	/// KMSException에 대한 요약 설명입니다.
	/// </summary>
	public class KMSException : Exception
	{
		private int m_nErrorCode;
		/// <summary>
		/// Starts empty, and the one-argument constructor keeps it empty, so ToString then shows
		/// only the bracketed code.
		/// </summary>
		private string m_strErrMsg="";

		// Error Code
		public const int ERR_SYSTEMERROR		= 666;	
		public const int ERR_REQUESTBYWRONGUSER     = 622;
		public const int ERR_NOTEXISTTRANSACTIONTYPE = 700;

		// parameter protocol error
		public const int ERR_WRONG_CHECKSTART	= 1000;
		public const int ERR_WRONG_CHECKEND		= 1001;
		public const int ERR_WRONG_STRINGSIZE	= 1002;
		public const int ERR_PARAMTYPE_INT		= 1003;
		public const int ERR_PARAMTYPE_LONG		= 1004;
		public const int ERR_PARAMTYPE_STRING	= 1005;
		public const int ERR_PARAMTYPE_FILE		= 1006;
		public const int ERR_RECVTIMEOUT		= 1007;
		public const int ERR_SENDTIMEOUT		= 1008;
		public const int ERR_WRONGFILEOFFSET	= 1009;
		public const int ERR_EMPTYFILENAME		= 1010;
		public const int ERR_WRONG_PARAMTYPE	= 1011;
		public const int ERR_NETWORKREAD		= 1012;
		public const int ERR_RECVEMPTY			= 1013;

		// connection error		
		public const int ERR_NETWORK_INTERRUPT  = 2002;

		// file error		
		public const int ERR_FAILFILECREATE		= 2003;
		public const int ERR_FAILFILEDOWNLOAD	= 2004;
		public const int ERR_DOWNLOADCANCEL		= 2005;
		public const int ERR_CANNOTMAKEDIR		= 2006;

		// request error
		public const int ERR_NOTEXISTREQTYPE	= 3001;

		// control command about download
		public const int ERR_NOTCONNECTEDSERVER			= 4001;
		public const int ERR_FAILCONNECTEDSERVER		= 4002;
		public const int ERR_CANNOTKDSSERVER			= 4003;
		public const int ERR_WRONGDOWNLOADTYPE_THUMBNAIL= 4004;
		public const int ERR_FAILCREATETHUMBNAIL		= 4005;
		public const int ERR_WRONGDOWNLOADTYPE_ORIGINAL = 4006;
		public const int ERR_WRONGDOWNLOADTYPE_ATTACHEDFILE = 4008;
        /// <summary>
        /// This value breaks the numeric order of its neighbours, so check the whole 4000 group for
        /// a free number before adding a code.
        /// </summary>
        public const int ERR_NOTFOUNDDIRECTORY          = 4029;
		public const int ERR_CANNOTACCESSFILE			= 4009;
		public const int ERR_WRONGTRANSACTIONNAME		= 4010;
		public const int ERR_EMPTY_THUMBNAIL_WIDTH		= 4011;
		public const int ERR_EMPTY_THUMBNAIL_HEIGHT		= 4012;

		// control command about xml
		public const int ERR_INVALIDXMLDOC					= 4013;
		public const int ERR_WRONGFILESIZE					= 4014;

		// control command about TransactionGateway
		public const int ERR_WRONGCONNECTTYPE				= 4015;

		// control command about utility
		public const int ERR_INVALIDXML_GETMAILBODY			= 4016;
		public const int ERR_INVALIDXML_GETATTACHEDFILE		= 4017;
		public const int ERR_INVALIDXML_SETMOBILEMETA		= 4018;
		
		//load file entity
		public const int ERR_FILEEMPTY						=4019;
		public const int ERR_CANNOTACCESS					=4020;
		public const int ERR_UNAUTHORIZEDACCESS				=4021;
		public const int ERR_FILENOTFOUND1					=4022;
		public const int ERR_FILENOTFOUND2					=4023;
		public const int ERR_FILENOTFOUND3					=4024;
		public const int ERR_FILENOTFOUND4					=4025;
		public const int ERR_FILENOTFOUND5					=4026;
		public const int ERR_FILENOTFOUND6					=4027;
        public const int ERR_KISCONNECTIONTIMEOUT           =4028;

		//KIS Error

		public const int KIS_ERR_DUMMY = 1;
		public const int KIS_ERR_TEMP  = 2;

		public const int KIS_ERR_UNKNOWN_COMMAND                  = 3;
		public const int KIS_ERR_MOBILE_TARGET_NOT_FOUND          = 4;
		public const int KIS_ERR_MAIL_NOT_FOUND                   = 5;
		public const int KIS_ERR_BAD_MAIL_INFO                    = 6;
		public const int KIS_ERR_NOT_MAIL_URL                     = 7;
		public const int KIS_ERR_INDEXER_FOR_MAIL_NOT_FOUND       = 8;
		public const int KIS_ERR_BAD_MAIL_ATTACH_INFO             = 9;
		public const int KIS_ERR_MAILDOMAIN_NOT_FOUND             = 10;
		public const int KIS_ERR_DOMAIN_NOT_FOUND                 = 11;
		public const int KIS_ERR_UNKNOWN_ARG                      = 12;
		public const int KIS_ERR_FILE_TARGET_FOR_MAIL_NOT_FOUND   = 13;
		public const int KIS_ERR_ALL_TARGET_NEED_CREATE_COMMAND   = 14;
		public const int KIS_ERR_UNKNOWN_CATEGORYNAME             = 15;
		public const int KIS_ERR_BAD_EXTENSION                    = 16;
		public const int KIS_ERR_BAD_INDEXERINFO                  = 17;
		public const int KIS_ERR_NOT_POP3_URL                     = 18;
		public const int KIS_ERR_NOT_POP3ATTACH_URL               = 19;
		public const int KIS_ERR_BAD_TARGET_FOR_MAIL              = 20;
		public const int KIS_ERR_XML_PARSING                      = 21;
		public const int KIS_ERR_OUTLOOK_WORKING                  = 22;
		public const int KIS_ERR_NOT_OUTLOOK_URL                  = 23;
		public const int KIS_EXX_BAD_ACCESS_TOKEN                 = 25;
		public const int KIS_EXX_NO_TOKEN_ISSUE                   = 26;
		public const int KIS_EXX_KQL_VOLUMESIZE_EXCESS_LIMIT	  = 27;
		public const int KIS_ERR_INDEXINGWORKING                  =28;

		public int ErrorCode
		{
			get { return m_nErrorCode; }
			set { m_nErrorCode = value; }
		}

		public string ErrorMessage
		{
			get{ return m_strErrMsg; }
			set { m_strErrMsg = value; }
		}

		/// <summary>
		/// Leaves the message empty and, unlike the two-argument form, prints nothing. Neither
		/// constructor passes text to the base Exception, so Exception.Message keeps its default
		/// and the detail lives only in ErrorCode and ErrorMessage.
		/// </summary>
		public KMSException(int nErrcode)
		{
			m_nErrorCode = nErrcode;
			m_strErrMsg="";
		}

		/// <summary>
		/// Writes the code and message to standard output while the object is being built, before
		/// any throw, so every instance made this way prints even if it is later caught and
		/// dropped.
		/// </summary>
		public KMSException(int nErrcode, string strMessage)
		{
			m_nErrorCode = nErrcode;
			m_strErrMsg=strMessage;
			Console.WriteLine("Exception: {0} {1}",m_nErrorCode,m_strErrMsg);
			Console.WriteLine(this.StackTrace);
		}

		/// <summary>
		/// Puts the message directly after the bracketed code with no separator, e.g. code 1007
		/// with "socket" gives "ErrorCode:[1007]socket".
		/// </summary>
		public override string ToString()
		{
			return "ErrorCode:["+m_nErrorCode+"]"+m_strErrMsg;
		}
	}
}

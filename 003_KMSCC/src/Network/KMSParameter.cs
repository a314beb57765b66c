namespace KMSCC.Network
{
	/// <summary>
	/// ParameterType.
	/// </summary>
	public class KMSParamType
	{
		/// <summary>
		/// The type codes are numeric, and 5 is not assigned. An unknown value should be treated as
		/// PARAM_BADUNKNOWN.
		/// </summary>
		public const int PARAM_NONE			= 0;	// 아무것도 아님.
		public const int PARAM_INT			= 1;	// 4 바이트 정수
		public const int PARAM_STRING		= 2;	// 문자열
		public const int PARAM_LONGLONG		= 3;	// 8 바이트 long 정수
		public const int PARAM_CHUNK		= 4;	// 파일 내용
		public const int PARAM_FILE			= 6;	// 파일 이름(chunk가 아닌 path)
		public const int PARAM_FILECHUNK	= 7;	// 파일 내용 + filename (where) + fileoffset (from)
		public const int PARAM_BADFILE		= 8;	// 파일 내용 + filename (where) + fileoffset (from) + eof (bool)
		public const int PARAM_TEMPFILE		= 9;	// Temp 파일 이름(chunk가 아닌 path)
		public const int PARAM_BADUNKNOWN	= 99;	// 파라미터 타입 오류.

	}
	/// <summary>
	/// Size 값들.
	/// </summary>
	public class KMSParamSize
	{

		/// <summary>
		/// KMSComm sets its receive buffer to ten times this value.
		/// </summary>
		public const int TCP_BUFFER_SIZE = 32768;
		public const int TCP_BUF_THRESHOLD = 1024;
		public const int TCP_RECEIVE_UNIT = 10240;
		/// <summary>
		/// A header is 8 bytes long, the same size as one SendLong or as two SendInt values.
		/// </summary>
		public const int TCP_HEADERSIZE = 8;

	}
}

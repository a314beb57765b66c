/*
 * String helpers that strip tag-like markup, capitalize, normalize paths for comparison, format
 * byte sizes and measure edit distance.
 */
using System;
using System.Text.RegularExpressions;

namespace AppFramework.Utils
{
	public class StringUtil
	{
		public static string DeleteHtml( string pHtml )
		{
			// Removes every run from < to > that has no angle bracket inside it, so "<b>Hi</b> "
			// becomes "Hi" after Trim.
			var r = new Regex( @"\<(\/?)(\w*)([^<>]*)>" );
			return r.Replace( pHtml, string.Empty ).Trim();
		}

		public static string FirstLetterToUpper( string str )
		{
			if ( str == null )
				return null;

			if ( str.Length > 1 )
				return char.ToUpper( str[ 0 ] ) + str.Substring( 1 );

			// Empty and one-character strings end up here, and an empty string stays empty.
			return str.ToUpper();
		}

		public static string NormalizePath( string path )
		{
			if ( string.IsNullOrWhiteSpace( path ) )
				return path;

			try
			{
				// Only trailing separators are trimmed, so C:\Data\ and c:\data produce the same
				// key.
				return path
					  .TrimEnd( System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar )
					  .ToUpperInvariant();
			}
			catch
			{
				return path;
			}
		}

		public static string ByteToString( long byteCount )
		{
			string[] suf = {
							   "B", "KB", "MB", "GB", "TB", "PB", "EB"
						   };

			if ( byteCount == 0 )
				return "0" + suf[ 0 ];

			long bytes       = Math.Abs( byteCount );
			// Place is the power of 1024 just below the size. For 1536 the log is 1.06 and the
			// floor is 1, giving 1.5 rounded to one decimal, so the result is 1.5KB. The sign is
			// restored afterwards, so -2048 gives -2KB.
			int  place       = Convert.ToInt32( Math.Floor( Math.Log( bytes, 1024 ) ) );
			double num       = Math.Round( bytes / Math.Pow( 1024, place ), 1 );
			return ( Math.Sign( byteCount ) * num ) + suf[ place ];
		}

		/// <summary>Calculate the difference between 2 strings using the Levenshtein distance algorithm</summary>
		/// <param name="source">First string</param>
		/// <param name="target">Second string</param>
		/// <returns>Difference value, where 0 means no difference, and increasing numbers mean increasing differences</returns>
		/// <remarks>
		/// http://en.wikipedia.org/wiki/Levenshtein_distance
		/// </remarks>
		public static int LevenshteinDistance( string source, string target )
		{
			if ( string.IsNullOrEmpty( source ) )
			{
				if ( string.IsNullOrEmpty( target ) ) return 0;
				return target.Length;
			}

			if ( string.IsNullOrEmpty( target ) ) return source.Length;

			// After the swap, source is the shorter string and drives the outer loop, while each
			// row is sized by the longer one.
			if ( source.Length > target.Length )
			{
				string temp = target;
				target = source;
				source = temp;
			}

			int m = target.Length;
			int n = source.Length;
			var  distance    = new int[ 2, m + 1 ]; // matrix

			for ( int j = 1; j <= m; j++ ) distance[ 0, j ] = j;

			int currentRow = 0;
			for ( int i = 1; i <= n; ++i )
			{
				// Only two rows are kept. i & 1 alternates between them, and the other row holds
				// the distances for the previous i.
				currentRow = i & 1;
				distance[ currentRow, 0 ] = i;
				int previousRow = currentRow ^ 1;
				for ( int j = 1; j <= m; j++ )
				{
					int cost = target[ j - 1 ] == source[ i - 1 ] ? 0 : 1;
					distance[ currentRow, j ] = Math.Min( Math.Min(
															 distance[ previousRow, j ] + 1,
															 distance[ currentRow, j - 1 ] + 1 ),
														 distance[ previousRow, j - 1 ] + cost );
				}
			}

			// Both strings are non-empty here, so the loop ran at least once and currentRow holds
			// the final row. For example, "ab" against "abc" ends at 1.
			return distance[ currentRow, m ];
		}
	}
}

/*
 * File-system helpers. They create nested folders one step at a time, empty a folder, show a file
 * in Explorer and find the folder the assembly was loaded from.
 */
using System;
using System.IO;
using System.Reflection;

namespace AppFramework.Utils
{
	public class FolderUtil
	{
		public static bool CreateFolderIfNotExist( string path )
		{
			// Serializes callers within this process so two threads do not race on the same
			// missing segments.
			lock ( typeof( FolderUtil ) )
			{
				string[] folders = path.Split( '\\', '/' );
				string temp = "";

				foreach ( var folder in folders )
				{
					// Builds the path up one segment at a time with backslashes, so C:/a/b is
					// checked as C:\, then C:\a\, then C:\a\b\.
					temp += folder + "\\";

					if ( !Directory.Exists( temp ) )
					{
						try
						{
							var dir = Directory.CreateDirectory( temp );

							if ( !dir.Exists )
								break;
						}
						catch ( Exception e )
						{
							Console.WriteLine( "FolderUtil CreateDirectory Error : " + e.Message );
						}
					}
				}
			}

			// Creation errors are only logged, so this final check alone decides the result.
			return Directory.Exists( path );
		}

		public static void OpenFolderAndSelectFile( string filepath )
		{
			string argument = @"/select, " + "\"" + filepath + "\"";
			System.Diagnostics.Process.Start( "explorer.exe", argument );
		}

		public static void DeleteFolderWithFiles( string folderPath )
		{
			// Deletes the folder's contents but leaves the folder itself in place.
			DirectoryInfo di         = new DirectoryInfo( folderPath );
			FileInfo[]    fiArr      = di.GetFiles();
			foreach ( FileInfo fi in fiArr ) fi.Delete();


			DirectoryInfo[] subDirs  = di.GetDirectories();
			foreach ( var subDir in subDirs ) subDir.Delete( true );
		}

		public static string GetStartFolderPath()
		{
			string path = Path.GetDirectoryName( Assembly.GetAssembly( typeof( FolderUtil ) ).CodeBase );

			if ( path != null )
				return path.Replace( @"file:\", "" );

			return null;
		}
	}
}

namespace BelsaLor
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using BelsaLor.Api.Was;
    using BelsaLor.Env;
    using BelsaLor.Exceptions.Download;

    /// <summary>
    /// AppFramework's file helpers, with the client's own: file types and their icons, opening
    /// local files, and the DES that keeps the session key.
    /// </summary>
    public class FileUtil : AppFramework.Utils.FileUtil
    {
        private const string DesKey = "CHANGEME";
        private const string UnknownType = "etc";
        private static readonly string[] IconTypes = { "document", "image", "music", "video", "code", "zip", "mail", "note", UnknownType };

        /// <summary>
        /// The type the WAS gives an extension ("document", "image", ...); "etc" when it gives none.
        /// </summary>
        public static string GetFileType(string extension)
        {
            try
            {
                if (SharedData.Instance.FileTypeMap == null)
                    SharedData.Instance.FileTypeMap = WasApi.Instance.ExtensionList();
            }
            catch (Exception)
            {
                return UnknownType;
            }
            return extension != null && SharedData.Instance.FileTypeMap.TryGetValue(extension.ToLowerInvariant(), out var type) ? type : UnknownType;
        }

        public static ImageSource GetFileTypeIcon(string type, bool attached)
        {
            var name = attached ? "attach" : Array.IndexOf(IconTypes, type) >= 0 ? type : UnknownType;
            return new BitmapImage(new Uri(string.Format("/BelsaLor;component/Images/ic_type_{0}.png", name), UriKind.Relative));
        }

        /// <summary>
        /// Opens a file of this PC with its program; throws LocalFileException when it is gone.
        /// </summary>
        public static void LocalFileOpen(string path)
        {
            if (!File.Exists(path))
                throw new LocalFileException(path);
            Process.Start(path);
        }

        public static void LocalFolderOpen(string path)
        {
            Process.Start(path);
        }

        public static string EncryptDES(string plain)
        {
            using (var des = Des())
            {
                var bytes = Encoding.UTF8.GetBytes(plain);
                return Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        public static string DecryptDES(string cipher)
        {
            using (var des = Des())
            {
                var bytes = Convert.FromBase64String(cipher);
                return Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(bytes, 0, bytes.Length));
            }
        }

        private static DESCryptoServiceProvider Des()
        {
            var key = Encoding.ASCII.GetBytes(DesKey);
            return new DESCryptoServiceProvider { Key = key, IV = key };
        }
    }
}

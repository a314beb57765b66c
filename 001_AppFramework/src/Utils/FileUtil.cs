/*
 * Static helpers for path strings, file-size text, numbered file names and Base64 object
 * serialization. The path helpers wrap System.IO.Path but handle null or empty input themselves:
 * some return an empty string and others null. SerializeObject and DeserializeObject are a pair
 * that turns BinaryFormatter bytes into Base64 text and back, which is how the binary save manager
 * stores objects as text.
 */
namespace AppFramework.Utils
{
    using System;
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    public class FileUtil
    {
        public static string PathSeparatorReplace(string path)
        {
            // Example: "a\b\c.txt" becomes "a/b/c.txt".
            return path.Replace("\\", "/");
        }


        /// <summary>
        /// 파일 중복 순서대로 이름 변경
        /// </summary>
        /// <param name="fileName">파일명</param>
        /// <param name="count">시작순번</param>
        /// <returns>변경된 파일명</returns>
        public static string ReName(string fileName, int count)
        {
            // The directory part is dropped. Example: ("docs\report.txt", 2) gives
            // "report(2).txt", and ("Makefile", 1) gives "Makefile(1)".
            string onlyFileName = Path.GetFileNameWithoutExtension(fileName);

            string extension = Path.GetExtension(fileName);
            string newFileName = $"{onlyFileName}({count})";

            if (!string.IsNullOrEmpty(extension))
            {
                newFileName += extension;
            }
            return newFileName;
        }

        /// <summary>
        /// 파일확장자(.) 제외하고 반환
        /// </summary>
        public static string GetExtension(string filePath)
        {
            // Example: "a.tar.gz" gives "gz", because Path.GetExtension returns only the last
            // extension.
            return !string.IsNullOrEmpty(filePath) ? Path.GetExtension(filePath).Replace(".", "") : "";
        }


        public static string GetFileName(string filePath)
        {
            // Empty input gives null here but "" from GetExtension and GetPathWithoutFileName.
            return !string.IsNullOrEmpty(filePath) ? Path.GetFileName(filePath) : null;
        }

        public static string GetFileNameWithoutExtension(string filePath)
        {
            return string.IsNullOrEmpty(filePath) ? null : Path.GetFileNameWithoutExtension(filePath);
        }

        /// <summary>
        /// 파일명 제외하고 폴더 경로 반환
        /// </summary>
        public static string GetPathWithoutFileName(string filePath)
        {
            return !string.IsNullOrEmpty(filePath) ? Path.GetDirectoryName(filePath) : "";
        }

        public static string ByteToString(long size)
        {
            string[] sizes = { "Bytes", "KB", "MB", "GB", "TB" };
            if (size == 0)
            {
                return "n/a";
            }
            // The order is the power of 1024 below size. Example: 1536 gives log ratio ≈ 1.06, so
            // order 1 and 1536/1024 = 1.5, which is formatted as "1.50 KB" in the current culture.
            var order = Convert.ToInt32(Math.Floor(Math.Log(size) / Math.Log(1024)));
            string fSize = $"{Math.Round(size / Math.Pow(1024, order), 2):f2} {sizes[order]}";
            return fSize;
        }

        public static string SerializeObject(object o)
        {
            // A type not marked serializable gives null rather than an exception.
            if (!o.GetType().IsSerializable)
            {
                return null;
            }
            using (var ms = new MemoryStream())
            {
                var bf = new BinaryFormatter();
                bf.Serialize(ms, o);
                // ToArray copies the whole buffer whatever the stream position is.
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static object DeserializeObject(string str)
        {
            var byteArray = Convert.FromBase64String(str);
            using (var ms = new MemoryStream(byteArray))
            {
                var bf = new BinaryFormatter();
                return bf.Deserialize(ms);
            }
        }

        public static string ReplaceInvalidFileName(string name)
        {
            // Each character the platform reports as invalid in a file name becomes '_', e.g.
            // "a:b?.txt" gives "a_b_.txt" on Windows.
            var chars = Path.GetInvalidFileNameChars();
            foreach (var c in chars)
            {
                name = name.Replace(c, '_');
            }

            return name;
        }
    }
}

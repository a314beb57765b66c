// Part of the stand-ins for the client's outside libraries: where each keeps a service's data, and
// the thumbnails they make of its images.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace ThirdPartyStandIns
{
    /// <summary>
    /// Where a stand-in keeps a service's data: the folder an environment variable names, holding
    /// one folder per access token (or user); a token with no folder is not (or no longer) valid.
    /// </summary>
    public static class StandInFolder
    {
        public static string ForToken(string variable, string token)
        {
            var root = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(root) || string.IsNullOrEmpty(token))
                return null;
            var folder = Path.Combine(root, token);
            return Directory.Exists(folder) ? folder : null;
        }

        /// <summary>A PNG thumbnail of an image file, no larger than the size; null for other files.</summary>
        public static byte[] Thumbnail(string file, int size)
        {
            try
            {
                using (var image = Image.FromFile(file))
                {
                    var scale = Math.Min(1.0, Math.Min((double)size / image.Width, (double)size / image.Height));
                    using (var thumb = new Bitmap(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale))))
                    {
                        using (var g = Graphics.FromImage(thumb))
                        {
                            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                            g.DrawImage(image, 0, 0, thumb.Width, thumb.Height);
                        }
                        using (var stream = new MemoryStream())
                        {
                            thumb.Save(stream, ImageFormat.Png);
                            return stream.ToArray();
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

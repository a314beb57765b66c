/*
 * Loads the tray's start and stop icons from embedded resources on every access, so each read
 * returns a new Icon that the caller owns.
 */
using System.Drawing;

namespace fenlania.Properties
{
    /// <summary>
    /// The tray icons, embedded in the assembly.
    /// </summary>
    internal class Resources
    {
        internal static Icon start => Load("start");

        internal static Icon stop => Load("stop");

        private static Icon Load(string name)
        {
            // The stream is disposed once the Icon is built; a wrong name gives a null stream.
            using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("fenlania.Properties." + name + ".ico"))
                return new Icon(stream);
        }
    }
}

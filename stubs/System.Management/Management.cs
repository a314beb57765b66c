// Stand-in for WMI (System.Management), which this machine lacks: only the members SystemInfo calls.
// It answers "select * from Win32_OperatingSystem" from /proc/meminfo (MemTotal, MemAvailable, in KB)
// and no other query.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string _query;

        public ManagementObjectSearcher(string query)
        {
            _query = query;
        }

        public ManagementObjectCollection Get()
        {
            if (!string.Equals(_query.Trim(), "select * from Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
                throw new ManagementException("Unsupported query: " + _query);

            var meminfo = new Dictionary<string, string>();
            foreach (var line in File.ReadAllLines("/proc/meminfo"))
            {
                var parts = line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 2) meminfo[parts[0]] = parts[1];
            }

            var os = new ManagementObject();
            // Both values are kept as the strings read from /proc/meminfo, whereas WMI gives these
            // properties as UInt64 numbers in kilobytes, so a caller that casts instead of
            // converting would fail here.
            os.Properties["TotalVisibleMemorySize"] = meminfo["MemTotal"];
            os.Properties["FreePhysicalMemory"] = meminfo["MemAvailable"];
            return new ManagementObjectCollection(new List<ManagementObject> { os });
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public object this[string propertyName]
        {
            get { return Properties[propertyName]; }
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }
}

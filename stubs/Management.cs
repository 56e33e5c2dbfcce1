// Stand-in for Windows: the members of System.Management (WMI) that GetUniqueID calls. A query
// "SELECT * FROM <Class>" answers with the instances recorded in <Class>.txt in the current
// directory, in the form of `wmic <alias> get /format:list`: Name=Value lines, a blank line
// between instances.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal ManagementObject() { }

        internal void Add(string name, string value) { properties[name] = value; }

        // A property that is empty or not recorded reads as null.
        public object this[string propertyName]
        {
            get { return properties.TryGetValue(propertyName, out string value) && value != "" ? value : null; }
        }
    }

    // The stand-in holds no WMI resources, so Dispose has nothing to release.
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string className;

        public ManagementObjectSearcher(string scope, string query)
        {
            className = query.Substring(query.IndexOf(" FROM ", StringComparison.OrdinalIgnoreCase) + 6).Trim();
        }

        public void Dispose() { }

        public ManagementObjectCollection Get()
        {
            string path = className + ".txt";
            if (!File.Exists(path))
            {
                throw new ManagementException("Invalid class");
            }

            ManagementObjectCollection rows = new ManagementObjectCollection();
            ManagementObject row = null;
            foreach (string line in File.ReadAllLines(path))
            {
                int equals = line.IndexOf('=');
                if (line.Trim() == "")
                {
                    row = null;
                }
                else if (equals > 0)
                {
                    if (row == null)
                    {
                        row = new ManagementObject();
                        rows.Add(row);
                    }
                    row.Add(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
                }
            }
            return rows;
        }
    }
}

// Stand-in for the Windows host off Windows: the few WMI (System.Management) and service manager
// (System.ServiceProcess) members that ReadinessScanner calls, serving a Windows machine described
// in the plain text file named by the environment variable WINDOWS_HOST_FILE. Not Windows itself.
//
// The file holds one block per instance, headed "[namespace Class]" (for example
// "[root\CIMV2 Win32_OperatingSystem]"), or "[Service]" for a service with ServiceName, DisplayName
// and Status, followed by Property=Value lines; a value in braces, {a, b}, is an array (string[]).
// Blank lines and lines starting with '#' are skipped. With no file, every query, Connect and
// GetServices throw, as on a machine without WMI.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal sealed class HostBlock
    {
        public string Header;
        public readonly Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string name]
        {
            get { object value; return Values.TryGetValue(name, out value) ? value : null; }
        }

        /// <summary>True when the header names this class in this namespace, both ignoring case.</summary>
        public bool Is(string ns, string className)
        {
            string[] parts = Header.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length == 2 && string.Equals(parts[0], ns, StringComparison.OrdinalIgnoreCase)
                && (className == null || string.Equals(parts[1], className, StringComparison.OrdinalIgnoreCase));
        }

        public static List<HostBlock> ReadAll()
        {
            string path = Environment.GetEnvironmentVariable("WINDOWS_HOST_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) throw new NotSupportedException("WMI is not available: WINDOWS_HOST_FILE names no host file.");
            var blocks = new List<HostBlock>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    blocks.Add(new HostBlock { Header = line.Substring(1, line.Length - 2).Trim() });
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq < 0 || blocks.Count == 0) throw new FormatException("Not a Property=Value line in a block: " + raw);
                string value = line.Substring(eq + 1).Trim();
                blocks[blocks.Count - 1].Values[line.Substring(0, eq).Trim()] = value.StartsWith("{") && value.EndsWith("}")
                    ? value.Substring(1, value.Length - 2).Split(',').Select(item => item.Trim()).Where(item => item.Length > 0).ToArray()
                    : (object)value;
            }
            return blocks;
        }
    }

    public class ManagementScope
    {
        internal readonly string Namespace;

        public ManagementScope(string path)
        {
            // "\\.\root\CIMV2" and "root\CIMV2" name the same namespace on the local machine.
            Namespace = path.StartsWith(@"\\") ? path.Substring(path.IndexOf('\\', 2) + 1) : path;
        }

        public void Connect()
        {
            if (!HostBlock.ReadAll().Any(block => block.Is(Namespace, null))) throw new InvalidOperationException("Invalid namespace: " + Namespace);
        }
    }

    public class ObjectQuery
    {
        internal readonly string QueryString;

        public ObjectQuery(string query)
        {
            QueryString = query;
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        public ManagementObjectSearcher(string scope, string query) : this(new ManagementScope(scope), new ObjectQuery(query))
        {
        }

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        /// <summary>
        /// The instances of the query's FROM class in the scope's namespace, kept only where the
        /// property named by "WHERE Property = Value" has that value (ignoring case).
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match match = Regex.Match(query.QueryString, @"\bFROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'?([^']*?)'?)?\s*$", RegexOptions.IgnoreCase);
            if (!match.Success) throw new ArgumentException("Unsupported query: " + query.QueryString);
            var found = HostBlock.ReadAll()
                .Where(block => block.Is(scope.Namespace, match.Groups[1].Value))
                .Where(block => !match.Groups[2].Success || string.Equals(Convert.ToString(block[match.Groups[2].Value]), match.Groups[3].Value, StringComparison.OrdinalIgnoreCase))
                .Select(block => new ManagementObject(block));
            return new ManagementObjectCollection(found.ToList());
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    public class ManagementBaseObject
    {
        private readonly HostBlock block;

        internal ManagementBaseObject(HostBlock block)
        {
            this.block = block;
        }

        /// <summary>The property's value: a string, a string[] for an array, or null when absent.</summary>
        public object this[string propertyName]
        {
            get { return block[propertyName]; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(HostBlock block) : base(block)
        {
        }
    }
}

namespace System.ServiceProcess
{
    using System.Management;

    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        public string ServiceName { get; private set; }
        public string DisplayName { get; private set; }
        public ServiceControllerStatus Status { get; private set; }

        /// <summary>The "[Service]" blocks of the host file.</summary>
        public static ServiceController[] GetServices()
        {
            return HostBlock.ReadAll()
                .Where(block => string.Equals(block.Header, "Service", StringComparison.OrdinalIgnoreCase))
                .Select(block => new ServiceController
                {
                    ServiceName = Convert.ToString(block["ServiceName"]),
                    DisplayName = Convert.ToString(block["DisplayName"]),
                    Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), Convert.ToString(block["Status"]), true)
                })
                .ToArray();
        }
    }
}

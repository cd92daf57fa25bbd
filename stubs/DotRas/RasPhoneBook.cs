// Stand-in for the DotRas library over Windows RAS (see README.md). The phone book is a plain
// text file with one [entry name] section of key=value lines each, read and written whole.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DotRas
{
    /// <summary>
    /// Default is the only strategy in this stub, unlike DotRas, which also names others such as
    /// PptpOnly and L2tpOnly; the stub's dial reads only the entry's host, so the strategy, device
    /// and options written to the file do not change how it dials.
    /// </summary>
    public enum RasVpnStrategy { Default }

    public enum RasDeviceType { Vpn }

    public class RasDevice
    {
        // The RAS devices of this stand-in: one PPTP VPN port.
        private static readonly RasDevice[] devices = { new RasDevice("WAN Miniport (PPTP)", RasDeviceType.Vpn) };

        private readonly string name;
        private readonly RasDeviceType deviceType;

        private RasDevice(string name, RasDeviceType deviceType)
        {
            this.name = name;
            this.deviceType = deviceType;
        }

        /// <summary>
        /// The first device of the type whose name contains the text, or null when none does.
        /// </summary>
        public static RasDevice GetDeviceByName(string name, RasDeviceType deviceType)
        {
            return devices.FirstOrDefault(d => d.deviceType == deviceType && d.name.Contains(name));
        }

        public override string ToString()
        {
            return name;
        }
    }

    public class RasEntryOptions
    {
        public bool RequireMSChap2, PreviewDomain, RequireSpap, RequireMSChap, RequireChap,
            RequireWin95MSChap, RequirePap, UseLogOnCredentials;
    }

    public class RasEntry
    {
        internal string Name;
        private string host;
        private RasVpnStrategy strategy;
        private RasDevice device;

        public RasEntryOptions Options { get; } = new RasEntryOptions();

        public static RasEntry CreateVpnEntry(string name, string serverAddress, RasVpnStrategy strategy, RasDevice device)
        {
            if (device == null)
                throw new ArgumentNullException(nameof(device));
            return new RasEntry { Name = name, host = serverAddress, strategy = strategy, device = device };
        }

        internal Dictionary<string, string> ToSection()
        {
            var section = new Dictionary<string, string>
            {
                { RasPhoneBook.HostKey, host },
                { "Device", device.ToString() },
                { "VpnStrategy", strategy.ToString() }
            };
            foreach (var option in typeof(RasEntryOptions).GetFields())
                section.Add(option.Name, (bool)option.GetValue(Options) ? "1" : "0");
            return section;
        }
    }

    public class RasEntryCollection
    {
        private string path;
        private Dictionary<string, Dictionary<string, string>> sections = RasPhoneBook.Read(null);

        internal void Open(string path)
        {
            sections = RasPhoneBook.Read(path);
            this.path = path;
        }

        public void Add(RasEntry entry)
        {
            if (path == null)
                throw new InvalidOperationException("The phone book is not open.");
            if (sections.ContainsKey(entry.Name))
                throw new ArgumentException("The phone book already holds an entry named " + entry.Name + ".");
            sections.Add(entry.Name, entry.ToSection());
            Save();
        }

        public bool Remove(string name)
        {
            if (!sections.Remove(name))
                return false;
            Save();
            return true;
        }

        private void Save()
        {
            File.WriteAllLines(path, sections.SelectMany(s =>
                new[] { "[" + s.Key + "]" }.Concat(s.Value.Select(kv => kv.Key + "=" + kv.Value))));
        }
    }

    public class RasPhoneBook : IDisposable
    {
        internal const string HostKey = "PhoneNumber";

        public RasEntryCollection Entries { get; } = new RasEntryCollection();

        /// <summary>
        /// Reads the book at the path; a missing file is an empty book.
        /// </summary>
        public void Open(string path)
        {
            Entries.Open(path);
        }

        /// <summary>
        /// The book holds no open file between calls, so it stays usable after this.
        /// </summary>
        public void Dispose()
        {
        }

        internal static Dictionary<string, Dictionary<string, string>> Read(string path)
        {
            var sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            Dictionary<string, string> section = null;
            if (File.Exists(path))
                foreach (string line in File.ReadAllLines(path))
                {
                    int equals = line.IndexOf('=');
                    if (line.StartsWith("[") && line.EndsWith("]"))
                        sections[line.Substring(1, line.Length - 2)] = section = new Dictionary<string, string>();
                    else if (section != null && equals > 0)
                        section[line.Substring(0, equals)] = line.Substring(equals + 1);
                }
            return sections;
        }
    }
}

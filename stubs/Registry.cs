// Stand-in for the Windows registry (Microsoft.Win32.Registry.LocalMachine) where Windows is not the
// host: Mono's own registry folds key names to lower case. The simulated machine is read from the
// .reg file (Registry Editor text format) named by the environment variable REGISTRY_FILE, afresh on
// each LocalMachine access; without it the machine is empty. Lookups ignore case, names keep it.
// Nothing is held open, so Dispose does nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Win32
{
    public static class Registry
    {
        const string LocalMachineName = "HKEY_LOCAL_MACHINE";

        public static RegistryKey LocalMachine
        {
            get
            {
                RegistryKey root = new RegistryKey(LocalMachineName);
                string file = Environment.GetEnvironmentVariable("REGISTRY_FILE");
                if (string.IsNullOrEmpty(file))
                    return root;

                RegistryKey key = null;
                foreach (string text in File.ReadAllLines(file))
                {
                    string line = text.Trim();
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        string path = line.Substring(1, line.Length - 2);
                        if (path.Equals(LocalMachineName, StringComparison.OrdinalIgnoreCase))
                            key = root;
                        else if (path.StartsWith(LocalMachineName + "\\", StringComparison.OrdinalIgnoreCase))
                            key = root.CreateSubKey(path.Substring(LocalMachineName.Length + 1));
                        else
                            key = null;
                    }
                    else if (key != null && line.StartsWith("\""))
                    {
                        key.SetValue(line);
                    }
                }
                return root;
            }
        }
    }

    public class RegistryKey : IDisposable
    {
        readonly string name;
        readonly List<RegistryKey> subKeys = new List<RegistryKey>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        internal RegistryKey(string name)
        {
            this.name = name;
        }

        public RegistryKey OpenSubKey(string name)
        {
            RegistryKey key = this;
            foreach (string part in name.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                key = key.subKeys.FirstOrDefault(x => x.name.Equals(part, StringComparison.OrdinalIgnoreCase));
                if (key == null)
                    return null;
            }
            return key;
        }

        public string[] GetSubKeyNames()
        {
            return subKeys.Select(x => x.name).ToArray();
        }

        public object GetValue(string name, object defaultValue)
        {
            object value;
            return values.TryGetValue(name, out value) ? value : defaultValue;
        }

        public void Dispose()
        {
        }

        internal RegistryKey CreateSubKey(string path)
        {
            RegistryKey key = this;
            foreach (string part in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                RegistryKey child = key.OpenSubKey(part);
                if (child == null)
                {
                    child = new RegistryKey(part);
                    key.subKeys.Add(child);
                }
                key = child;
            }
            return key;
        }

        /// <summary>
        /// Takes one value line: "Name"="text" or "Name"=dword:0000000a; other value types are skipped.
        /// </summary>
        internal void SetValue(string line)
        {
            int index = 0;
            string valueName = ReadQuoted(line, ref index);
            if (index >= line.Length || line[index] != '=')
                return;
            string data = line.Substring(index + 1).Trim();
            if (data.StartsWith("\""))
            {
                index = 0;
                values[valueName] = ReadQuoted(data, ref index);
            }
            else if (data.StartsWith("dword:", StringComparison.OrdinalIgnoreCase))
            {
                values[valueName] = unchecked((int)uint.Parse(data.Substring(6), NumberStyles.HexNumber));
            }
        }

        /// <summary>
        /// Reads the quoted string that starts at index, undoing the \\ and \" escapes, and leaves
        /// index just past its closing quote.
        /// </summary>
        static string ReadQuoted(string text, ref int index)
        {
            StringBuilder result = new StringBuilder();
            for (index++; index < text.Length && text[index] != '"'; index++)
            {
                if (text[index] == '\\' && index + 1 < text.Length)
                    index++;
                result.Append(text[index]);
            }
            index++;
            return result.ToString();
        }
    }
}

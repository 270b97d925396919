// Stand-in for WMI (System.Management) where Windows is not the host: Mono's searcher throws
// NotImplementedException. Only Win32_OperatingSystem is answered, from the stand-in registry: one
// object whose Caption is the ProductName under SOFTWARE\Microsoft\Windows NT\CurrentVersion, and no
// object when that value is missing. Nothing is held, so Dispose does nothing.
using System.Collections.Generic;
using Microsoft.Win32;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            ManagementObjectCollection result = new ManagementObjectCollection();
            string[] words = queryString.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string className = words[Array.FindIndex(words, x => x.Equals("FROM", StringComparison.OrdinalIgnoreCase)) + 1];
            if (!className.Equals("Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("The stand-in answers only Win32_OperatingSystem: " + queryString);

            RegistryKey currentVersion = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
            object productName = currentVersion == null ? null : currentVersion.GetValue("ProductName", null);
            if (productName != null)
                result.Add(new ManagementObject(new Dictionary<string, object> { { "Caption", productName } }));
            return result;
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class ManagementObject : IDisposable
    {
        readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object GetPropertyValue(string propertyName)
        {
            return properties[propertyName];
        }

        public void Dispose()
        {
        }
    }
}

/*
 * Checks a Windows machine against the requirements in the XML software list: service pack, .NET
 * Framework versions, .NET hotfixes and the Visual C++ 2008 and 2010 redistributables.
 * InitializeXmlNode must run first. It reads the OS caption through WMI and the architecture text
 * from the XML, then fills the static node-path fields with XPath strings for one OS and
 * architecture, and every later check uses those paths to look up expected values. Each check
 * reads HKLM subkeys and values and compares them with the XML text. GetScanSummaryToList runs the
 * steps in order and returns lines tagged [PASSED] or [Update Required], which
 * GetValidationFailedList filters. Most methods log exceptions and return a default value instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Microsoft.Win32;
using System.Reflection;

namespace ThirdPartySoftwareDetector
{
    public class SoftwareDetectorHelper
    {
        /// <summary>
        /// Also read directly by MenuProcessArchitecture and ValidateCDistribution2010Version; its
        /// text, such as x86 or x64, selects the node set and names the registry subkey checked for
        /// the 2010 package.
        /// </summary>
        private const string menuProcessArchitectureXmlNode = "/SoftwareList/MenuProcessArchitecture";
        private const string xmlVersionXmlNode = "/SoftwareList/XMLVersion";

        /// <summary>
        /// XPath strings set by one of the Initialize...Node methods; until one runs they are
        /// empty, so lookups through them fail inside GetXmlInnerText and the calling check falls
        /// back to its default.
        /// </summary>
        private static string redistribution2008XmlNode = string.Empty;
        private static string redistribution2008VersionNode = string.Empty;
        private static string redistribution2010XmlNode = string.Empty;
        private static string redistribution2010Name = string.Empty;
        private static string redistribution2010Value = string.Empty;
        private static string dotNetFrameworkXmlNode = string.Empty;
        private static string dotNetFrameworkHotFixXmlNode = string.Empty;
        private static string hotFixKBXmlNode = string.Empty;
        private static string SPXmlNode = string.Empty;
        /// <summary>
        /// HKLM path whose subkeys list the installed .NET versions; it is read from the XML at the
        /// start of InitializeXmlNode.
        /// </summary>
        private static string dotNetFrameworkSetupSubKey = string.Empty;

        /// <summary>
        /// Function to get GetWindowEdition
        /// </summary>
        /// <returns></returns>
        public static string GetWindowEdition()
        {
            string edition = string.Empty;
            try
            {
                // WMI query for the operating system; only the first instance is used, and its
                // Caption is the edition string that every OS test in this class matches by
                // substring, e.g. a caption containing "Windows 7".
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                using (ManagementObjectCollection operatingSystems = searcher.Get())
                using (ManagementObject operatingSystem = operatingSystems.OfType<ManagementObject>().First())
                {
                    edition = operatingSystem.GetPropertyValue("Caption").ToString();
                }
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                // Errors are recorded twice, in the Windows event log and through LogWritter;
                // every catch block in this class follows the same pattern.
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }

            // edition starts as an empty string, so when the query fails the result is empty and
            // none of the OS-specific branches match.
            return edition == null ? "Unknown" : edition;
        }

        /// <summary>
        /// Function to get registry key
        /// </summary>
        /// <param name="subKey"></param>
        /// <returns></returns>
        public static RegistryKey GetRegistryKey(string subKey)
        {
            try
            {
                // Opens the key read-only and returns null when the subkey is missing; callers
                // that chain GetSubKeyNames on the result then throw NullReferenceException into
                // their own catch.
                return Registry.LocalMachine.OpenSubKey(subKey);
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
                // Logs here and then rethrows, so a caller with its own catch logs the same error
                // a second time.
                throw ex;
            }
        }

        /// <summary>
        /// Function to validate Distribution 2008 Version
        /// </summary>
        /// <returns></returns>
        public static bool ValidateDistribution2008Version()
        {
            bool result = false;

            try
            {
                // Lists the subkey names under the configured 2008 registry key; the check passes
                // when any name equals the configured version text exactly, e.g. a subkey named
                // 1.0 passes only when the node text is exactly 1.0.
                List<string> regKeyValues = GetDistributionRegistryKey(XmlConfigurationManager.GetXmlInnerText(redistribution2008XmlNode));
                if (regKeyValues != null)
                {
                    foreach (string val in regKeyValues)
                    {
                        // The version node is reread from the XML file for each subkey name
                        // compared.
                        if (val.Equals(XmlConfigurationManager.GetXmlInnerText(redistribution2008VersionNode)))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }

            return result;
        }

        /// <summary>
        /// Function to validate C++Redistribution 2010
        /// </summary>
        /// <returns></returns>
        public static bool ValidateCDistribution2010Version()
        {
            bool result = false;
            string distributionRegistry = string.Empty;
            string distributionRegistryKeyName = string.Empty;
            string distributionValue = string.Empty;
            List<string> regKeyValues = new List<string>();
            try
            {
                // The key path comes from the XML; one of its subkeys must be named after the
                // architecture text, and that subkey's value, named by the Name node's text, must
                // equal the Value node's text.
                distributionRegistry = XmlConfigurationManager.GetXmlInnerText(redistribution2010XmlNode);

                regKeyValues = GetDistributionRegistryKey(distributionRegistry);
                if (regKeyValues != null)
                {
                    foreach (string val in regKeyValues)
                    {
                        // Only a subkey whose name equals the architecture text, e.g. x64, is
                        // examined; the key is then reopened from HKLM to read the value.
                        if (val.Equals(XmlConfigurationManager.GetXmlInnerText(menuProcessArchitectureXmlNode)))
                        {
                            distributionRegistryKeyName = XmlConfigurationManager.GetXmlInnerText(redistribution2010Name);
                            // GetValue defaults to 0, so a missing value becomes "0" and the check
                            // fails unless the XML Value text is also "0".
                            distributionValue = Convert.ToString(GetRegistryKey(distributionRegistry).OpenSubKey(XmlConfigurationManager.GetXmlInnerText(menuProcessArchitectureXmlNode)).GetValue(distributionRegistryKeyName, 0));
                            // Exact, case-sensitive comparison of the value's string form, e.g. a
                            // DWORD 1 is compared as "1".
                            if (distributionValue.Equals(XmlConfigurationManager.GetXmlInnerText(redistribution2010Value)))
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }
            finally
            {
                distributionRegistry = string.Empty;
                distributionRegistryKeyName = string.Empty;
                distributionValue = string.Empty;
                regKeyValues = null;
            }
            return result;
        }

        /// <summary>
        /// Function to validate dot net
        /// </summary>
        /// <returns></returns>
        public static bool ValidateDotNet()
        {
            bool result = false;
            try
            {
                // Names come after GetDoNetVersionNumber's renaming, e.g. "v4 Full", so the XML
                // list must use those forms.
                List<string> regKeyValues = GetDoNetVersionNumber();

                // Example: XML "v2.0.50727,v4 Full" against registry "v2.0.50727,v3.5 Sp 1,v4
                // Full" leaves nothing missing and passes; extra installed versions never cause a
                // failure.
                string xmlString = XmlConfigurationManager.GetXmlInnerText(dotNetFrameworkXmlNode);
                string regString = string.Join(",", regKeyValues.ToArray());
                List<string> finalResult = Compare(xmlString, regString);
                // An exception leaves result false, so a failed read is reported as missing .NET.
                if (finalResult.Count > 0)
                    result = false;
                else
                    result = true;
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }
            return result;
        }

        /// <summary>
        /// Function to Get Missing Dot Net Version
        /// </summary>
        /// <returns></returns>
        public static List<string> GetMissingDotNetVersion()
        {
            List<string> missingVersions = new List<string>();

            try
            {
                List<string> regKeyValues = GetDoNetVersionNumber();

                string xmlString = XmlConfigurationManager.GetXmlInnerText(dotNetFrameworkXmlNode);
                string regString = string.Join(",", regKeyValues.ToArray());
                // Same comparison as ValidateDotNet, but returns the names of XML entries absent
                // from the registry list; after an exception the list is empty.
                missingVersions = Compare(xmlString, regString);
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }

            return missingVersions;
        }

        /// <summary>
        /// Function to Compare List
        /// </summary>
        /// <param name="setA"></param>
        /// <param name="setB"></param>
        /// <returns></returns>
        public static List<string> Compare(string setA, string setB)
        {
            List<string> finalResult = new List<string>();

            try
            {
                // Entries are matched exactly, including case and any spaces around commas, so "v4
                // Full, v4.5" yields " v4.5" with a leading space.
                IEnumerable<String> a = setA.Split(',').Distinct();
                IEnumerable<String> b = setB.Split(',').Distinct();

                // Except returns entries of setA not in setB, without duplicates and in setA
                // order; e.g. "a,b,b" against "b" gives [a].
                finalResult = a.Except(b).ToList();
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }

            return finalResult;
        }

        /// <summary>
        /// Function to get xml version
        /// </summary>
        /// <returns></returns>
        public static string GetXmlVersion()
        {
            // No catch here, so a missing XMLVersion node throws to the caller.
            return XmlConfigurationManager.GetXmlInnerText(xmlVersionXmlNode);
        }

        /// <summary>
        /// Function to initialize xml nodes for the current operating system
        /// </summary>
        public static void InitializeXmlNode()
        {
            try
            {
                // Read before the OS branches, so GetDoNetVersionNumber has its path even when no
                // branch below matches.
                dotNetFrameworkSetupSubKey = XmlConfigurationManager.GetXmlInnerText("/SoftwareList/DotNetFrameworkSetup");
                // The OS comes from the WMI caption, which is queried again for each test, but the
                // architecture comes from the XML MenuProcessArchitecture text, not from the
                // machine; with no matching edition and architecture the node fields keep their
                // previous values, empty on the first call.
                if (GetWindowEdition().ToUpper().Contains("Windows xp".ToUpper()))
                {
                    InitializeWinodwsXPx86Node();
                }
                else if (GetWindowEdition().ToUpper().Contains("Windows 7".ToUpper()) && MenuProcessArchitecture().Contains("x86"))
                {
                    InitializeWindows7x86Node();
                }
                else if (GetWindowEdition().ToUpper().Contains("Windows 7".ToUpper()) && MenuProcessArchitecture().Contains("x64"))
                {
                    InitializeWindows7x64Node();
                }
                else if (GetWindowEdition().ToUpper().Contains("Windows 8".ToUpper()) && MenuProcessArchitecture().Contains("x86"))
                {
                    InitializeWindows8x86Node();
                }
                else if (GetWindowEdition().ToUpper().Contains("Windows 8".ToUpper()) && MenuProcessArchitecture().Contains("x64"))
                {
                    InitializeWindows8x64Node();
                }
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }
        }

        /// <summary>
        /// Function to validate OS
        /// </summary>
        /// <returns></returns>
        public static bool ValidateOS()
        {
            string supportedOS = XmlConfigurationManager.GetXmlInnerText("/SoftwareList/SupportedOS");
            // Split returns at least one entry, and each entry is a case-insensitive substring
            // test against the caption, e.g. "Windows 7" matches "Microsoft Windows 7 Enterprise";
            // a WMI query runs per entry, and a missing SupportedOS node throws to the caller.
            string[] osList = supportedOS.Split(',');
            if (osList.Length > 0)
            {
                foreach (string os in osList)
                {
                    if (GetWindowEdition().ToUpper().Contains(os.ToUpper()))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Function to initialize Windows XP x86 nodes
        /// </summary>
        public static void InitializeWinodwsXPx86Node()
        {
            // Windows XP has only this x86 node set; these paths are read later by the validation
            // methods.
            redistribution2008XmlNode = "/SoftwareList/WindowsXp/Cdistribution2008/x86RegistryKey";
            redistribution2008VersionNode = "/SoftwareList/WindowsXp/Cdistribution2008/x86Version";
            redistribution2010XmlNode = "/SoftwareList/WindowsXp/Cdistribution2010/x86RegistryKey";
            redistribution2010Name = "/SoftwareList/WindowsXp/Cdistribution2010/Name";
            redistribution2010Value = "/SoftwareList/WindowsXp/Cdistribution2010/Value";
            // The .NET node holds the comma-separated version list used by Compare, while HotFixKB
            // nodes are read with SelectNodes, so several can list one KB each.
            dotNetFrameworkXmlNode = "/SoftwareList/WindowsXp/DotNetFrameWork";
            dotNetFrameworkHotFixXmlNode = "/SoftwareList/WindowsXp/WindowsHotFix/RegistryKey";
            hotFixKBXmlNode = "/SoftwareList/WindowsXp/WindowsHotFix/HotFixKB";
            SPXmlNode = "/SoftwareList/WindowsXp/SP";
        }

        /// <summary>
        /// Function to initialize Windows 7 x86 nodes
        /// </summary>
        public static void InitializeWindows7x86Node()
        {
            redistribution2008XmlNode = "/SoftwareList/Windows7/Cdistribution2008/x86RegistryKey";
            redistribution2008VersionNode = "/SoftwareList/Windows7/Cdistribution2008/x86Version";
            redistribution2010XmlNode = "/SoftwareList/Windows7/Cdistribution2010/x86RegistryKey";
            redistribution2010Name = "/SoftwareList/Windows7/Cdistribution2010/Name";
            redistribution2010Value = "/SoftwareList/Windows7/Cdistribution2010/Value";
            dotNetFrameworkXmlNode = "/SoftwareList/Windows7/DotNetFrameWork";
            dotNetFrameworkHotFixXmlNode = "/SoftwareList/Windows7/WindowsHotFix/RegistryKey";
            hotFixKBXmlNode = "/SoftwareList/Windows7/WindowsHotFix/HotFixKB";
            SPXmlNode = "/SoftwareList/Windows7/SP";
        }

        /// <summary>
        /// Function to initialize Windows 7 x64 nodes
        /// </summary>
        public static void InitializeWindows7x64Node()
        {
            // Differs from the Windows 7 x86 set only in the 2008 registry-key and version nodes
            // and the 2010 registry-key node; the Name, Value, .NET, hotfix and SP nodes are
            // shared.
            redistribution2008XmlNode = "/SoftwareList/Windows7/Cdistribution2008/x64RegistryKey";
            redistribution2008VersionNode = "/SoftwareList/Windows7/Cdistribution2008/x64Version";
            redistribution2010XmlNode = "/SoftwareList/Windows7/Cdistribution2010/x64RegistryKey";
            redistribution2010Name = "/SoftwareList/Windows7/Cdistribution2010/Name";
            redistribution2010Value = "/SoftwareList/Windows7/Cdistribution2010/Value";
            dotNetFrameworkXmlNode = "/SoftwareList/Windows7/DotNetFrameWork";
            dotNetFrameworkHotFixXmlNode = "/SoftwareList/Windows7/WindowsHotFix/RegistryKey";
            hotFixKBXmlNode = "/SoftwareList/Windows7/WindowsHotFix/HotFixKB";
            SPXmlNode = "/SoftwareList/Windows7/SP";
        }

        /// <summary>
        /// Function to initialize Windows 8 x86 nodes
        /// </summary>
        public static void InitializeWindows8x86Node()
        {
            // Same layout as the Windows 7 sets, under the Windows8 element.
            redistribution2008XmlNode = "/SoftwareList/Windows8/Cdistribution2008/x86RegistryKey";
            redistribution2008VersionNode = "/SoftwareList/Windows8/Cdistribution2008/x86Version";
            redistribution2010XmlNode = "/SoftwareList/Windows8/Cdistribution2010/x86RegistryKey";
            redistribution2010Name = "/SoftwareList/Windows8/Cdistribution2010/Name";
            redistribution2010Value = "/SoftwareList/Windows8/Cdistribution2010/Value";
            dotNetFrameworkXmlNode = "/SoftwareList/Windows8/DotNetFrameWork";
            dotNetFrameworkHotFixXmlNode = "/SoftwareList/Windows8/WindowsHotFix/RegistryKey";
            hotFixKBXmlNode = "/SoftwareList/Windows8/WindowsHotFix/HotFixKB";
            SPXmlNode = "/SoftwareList/Windows8/SP";
        }

        /// <summary>
        /// Function to initialize Windows 8 x64 nodes
        /// </summary>
        public static void InitializeWindows8x64Node()
        {
            redistribution2008XmlNode = "/SoftwareList/Windows8/Cdistribution2008/x64RegistryKey";
            redistribution2008VersionNode = "/SoftwareList/Windows8/Cdistribution2008/x64Version";
            redistribution2010XmlNode = "/SoftwareList/Windows8/Cdistribution2010/x64RegistryKey";
            redistribution2010Name = "/SoftwareList/Windows8/Cdistribution2010/Name";
            redistribution2010Value = "/SoftwareList/Windows8/Cdistribution2010/Value";
            dotNetFrameworkXmlNode = "/SoftwareList/Windows8/DotNetFrameWork";
            dotNetFrameworkHotFixXmlNode = "/SoftwareList/Windows8/WindowsHotFix/RegistryKey";
            hotFixKBXmlNode = "/SoftwareList/Windows8/WindowsHotFix/HotFixKB";
            SPXmlNode = "/SoftwareList/Windows8/SP";
        }

        /// <summary>
        /// Function to get menu process architecture
        /// </summary>
        /// <returns></returns>
        public static string MenuProcessArchitecture()
        {
            string architecture = string.Empty;
            try
            {
                // A missing node throws inside GetXmlInnerText and is logged; that and empty text
                // both give an empty string, so the x86 and x64 tests in InitializeXmlNode fail.
                if (!string.IsNullOrEmpty(XmlConfigurationManager.GetXmlInnerText(menuProcessArchitectureXmlNode)))
                {
                    architecture = XmlConfigurationManager.GetXmlInnerText(menuProcessArchitectureXmlNode);
                    return architecture;
                }
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }
            return architecture;
        }

        /// <summary>
        /// Function to validate windows service pack version
        /// </summary>
        /// <returns></returns>
        public static bool ValidateWindowsSpVersion()
        {
            bool result = false;
            try
            {
                // Environment.OSVersion.ServicePack is text such as "Service Pack 1" and must
                // equal the SP node text exactly.
                if (GetWindowEdition().ToUpper().Contains("Windows 7".ToUpper()))
                {
                    if (Environment.OSVersion.ServicePack.Equals(XmlConfigurationManager.GetXmlInnerText(SPXmlNode)))
                        return true;
                }
                else if (GetWindowEdition().ToUpper().Contains("Windows Xp".ToUpper()))
                {
                    if (Environment.OSVersion.ServicePack.Equals(XmlConfigurationManager.GetXmlInnerText(SPXmlNode)))
                        return true;
                }
                else if (GetWindowEdition().ToUpper().Contains("Windows 8".ToUpper()))
                {
                    // For Windows 8, an empty service pack passes when the SP node is empty too; a
                    // non-empty node still needs the exact match below.
                    if (string.IsNullOrEmpty(Environment.OSVersion.ServicePack) && string.IsNullOrEmpty(XmlConfigurationManager.GetXmlInnerText(SPXmlNode)))
                        return true;
                    if (Environment.OSVersion.ServicePack.Equals(XmlConfigurationManager.GetXmlInnerText(SPXmlNode)))
                        return true;
                }
                else
                {
                    // Editions other than XP, 7 and 8 fail this check.
                    return false;
                }
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }
            return result;
        }

        /// <summary>
        /// Function to get distribution registry key
        /// </summary>
        /// <param name="keyName"></param>
        /// <returns></returns>
        public static List<string> GetDistributionRegistryKey(string keyName)
        {
            List<string> subKeyNames = new List<string>();
            try
            {
                // Opened directly from HKLM rather than through GetRegistryKey, so errors are
                // logged once here; a missing key or a read error gives an empty list, never null.
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(keyName))
                {
                    if (registryKey != null)
                    {
                        subKeyNames = registryKey.GetSubKeyNames().ToList();
                        return subKeyNames;
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }
            return subKeyNames;
        }

        /// <summary>
        /// Function to get dot net version number
        /// </summary>
        /// <returns></returns>
        public static List<string> GetDoNetVersionNumber()
        {
            List<string> versions = new List<string>();
            try
            {
                // A missing Setup key makes setupKey null, so GetSubKeyNames throws, the catch
                // logs it and the method returns the empty list.
                using (RegistryKey setupKey = GetRegistryKey(dotNetFrameworkSetupSubKey))
                {
                    // Setup's subkey names are the raw version keys, e.g. v2.0.50727, v3.5 and v4.
                    versions = setupKey.GetSubKeyNames().ToList();
                }
                if (versions.Contains("v3.5"))
                {
                    // Select rewrites every name containing v3.5 using the SP value, e.g. "v3.5"
                    // with SP 1 becomes "v3.5 Sp 1"; a missing SP value gives "v3.5 Sp 0" because
                    // of the GetValue default.
                    versions = versions.Select(x => x.Replace("v3.5", string.Format("v3.5 Sp {0}", GetRegistrySubKeyValue(dotNetFrameworkSetupSubKey, "v3.5", "SP")))).ToList();
                }
                if (versions.Contains("v4"))
                {
                    List<string> v4SubKeys;
                    // A missing v4 key gives null here, so GetSubKeyNames throws and the method
                    // returns the list with the v3.5 renaming already applied.
                    using (RegistryKey v4Key = GetRegistryKey(string.Format("{0}\\v4", dotNetFrameworkSetupSubKey)))
                    {
                        v4SubKeys = v4Key.GetSubKeyNames().ToList();
                    }
                    // A plain v4.0 subkey is dropped, and v4 is replaced by one entry per profile
                    // found, so with both Client and Full present the list gains "v4 Client
                    // Profile" and "v4 Full".
                    versions.Remove("v4.0");
                    if (v4SubKeys.Contains("Client"))
                    {
                        versions.Remove("v4");
                        versions.Add("v4 Client Profile");
                    }
                    if (v4SubKeys.Contains("Full"))
                    {
                        versions.Remove("v4");
                        versions.Add("v4 Full");
                        // Editions match by caption substring; e.g. Full\Version "4.5.50709"
                        // appends "v4.5" after "v4 Full", while "4.0.30319" does not.
                        if (GetWindowEdition().ToUpper().Contains("Windows 7".ToUpper()) || GetWindowEdition().ToUpper().Contains("Windows 8".ToUpper()))
                        {
                            // v4.5 is reported only on Windows 7 or 8, when Full\Version is a 4.5
                            // release or update (4.5.x). It reads the registry twice.
                            if (!GetRegistrySubKeyValue(string.Format("{0}\\v4", dotNetFrameworkSetupSubKey), "Full", "Version").Equals("4.0.30319") && GetRegistrySubKeyValue(string.Format("{0}\\v4", dotNetFrameworkSetupSubKey), "Full", "Version").StartsWith("4.5."))
                            {
                                versions.Add("v4.5");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }
            return versions;
        }

        /// <summary>
        /// Function to get registry sub key value
        /// </summary>
        /// <param name="registryKey"></param>
        /// <param name="subKey"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetRegistrySubKeyValue(string registryKey, string subKey, string name)
        {
            string value = string.Empty;
            // No catch here: an exception rethrown by GetRegistryKey goes to the caller. A missing
            // key or subkey gives an empty string; a missing value gives "0" because of the
            // GetValue default.
            using (RegistryKey key = GetRegistryKey(registryKey))
            {
                if (key != null)
                {
                    using (RegistryKey childKey = key.OpenSubKey(subKey))
                    {
                        if (childKey != null)
                        {
                            object keyValue = childKey.GetValue(name, 0);
                            if (keyValue != null)
                            {
                                value = Convert.ToString(keyValue);
                            }
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Function to get dot net hot fix
        /// </summary>
        /// <returns></returns>
        public static List<string> GetDotNetHotFix()
        {
            List<string> hotFixes = new List<string>();
            try
            {
                // XP reads the native SOFTWARE\Microsoft path, 7 and 8 take the branch below, and
                // other editions return an empty list.
                if (GetWindowEdition().ToUpper().Contains("Windows xp".ToUpper()))
                {
                    // The hotfix list is read only when Updates holds a "Microsoft .NET Framework
                    // 4 Client Profile" subkey; otherwise the result stays empty.
                    if (GetRegistryKey("SOFTWARE\\Microsoft").GetSubKeyNames().ToList().Contains("Updates") && GetRegistryKey("SOFTWARE\\Microsoft\\Updates").GetSubKeyNames().ToList().Contains("Microsoft .NET Framework 4 Client Profile"))
                    {
                        // The configured key's subkey names are taken as the installed hotfix IDs,
                        // later compared with the HotFixKB entries.
                        RegistryKey hotFixKey = GetRegistryKey(XmlConfigurationManager.GetXmlInnerText(dotNetFrameworkHotFixXmlNode));
                        if (hotFixKey != null)
                        {
                            hotFixes = hotFixKey.GetSubKeyNames().ToList();
                        }
                        else
                        {
                            // The warning goes only to the event log, and the list stays empty.
                            EventLogManager.LogWarningEvent("Windows xp SOFTWARE\\Microsoft\\Updates\\Microsoft .NET Framework 4 Client Profile registry key does not exist at xml " + dotNetFrameworkHotFixXmlNode);
                        }
                    }
                }
                else if (GetWindowEdition().ToUpper().Contains("Windows 7".ToUpper()) || GetWindowEdition().ToUpper().Contains("Windows 8".ToUpper()))
                {
                    // Windows 7 and 8 use the Wow6432Node path; 32-bit installs have no such key,
                    // so there the native path is read, for the gate and the configured key alike.
                    string wow6432Node = GetRegistryKey("SOFTWARE\\Wow6432Node") != null ? "Wow6432Node\\" : string.Empty;
                    if (GetRegistryKey("SOFTWARE\\" + wow6432Node + "Microsoft").GetSubKeyNames().ToList().Contains("Updates") && GetRegistryKey("SOFTWARE\\" + wow6432Node + "Microsoft\\Updates").GetSubKeyNames().ToList().Contains("Microsoft .NET Framework 4 Client Profile"))
                    {
                        RegistryKey hotFixKey = GetRegistryKey(XmlConfigurationManager.GetXmlInnerText(dotNetFrameworkHotFixXmlNode).Replace("Wow6432Node\\", wow6432Node));
                        if (hotFixKey != null)
                        {
                            hotFixes = hotFixKey.GetSubKeyNames().ToList();
                        }
                        else
                        {
                            EventLogManager.LogWarningEvent("Windows SOFTWARE\\Wow6432Node\\Microsoft\\Updates\\Microsoft .NET Framework 4 Client Profile registry key does not exist at xml" + dotNetFrameworkHotFixXmlNode);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }
            return hotFixes;
        }

        /// <summary>
        /// Function to get the items of set2 that are missing in set1
        /// </summary>
        /// <param name="set1"></param>
        /// <param name="set2"></param>
        /// <returns></returns>
        public static List<string> CompareList(IEnumerable<string> set1, IEnumerable<string> set2)
        {
            List<string> finalResult = new List<string>();
            try
            {
                // Returns set2 items absent from set1, without duplicates; e.g. required [KB1,
                // KB2] and installed [KB2] give [KB1].
                finalResult = set2.Except(set1).ToList();
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }
            return finalResult;
        }

        /// <summary>
        /// Function to validate dot net hot fix
        /// </summary>
        /// <returns></returns>
        public static bool ValidateDotNetHotFix()
        {
            bool result = false;
            try
            {
                List<string> hotFixKBList = XmlConfigurationManager.GetXmlInnerTextToList(hotFixKBXmlNode);
                // No HotFixKB entries means nothing is required, so the check passes without
                // reading the registry.
                if (hotFixKBList.Count == 0)
                    return true;

                IEnumerable<string> requiredHotFixes = XmlConfigurationManager.GetXmlInnerTextToList(hotFixKBXmlNode);
                IEnumerable<string> installedHotFixes = GetDotNetHotFix();
                // Argument order matters: installed first and required second, so the result is
                // the required hotfixes that are not installed.
                List<string> missingHotFixes = CompareList(installedHotFixes, requiredHotFixes);
                if (missingHotFixes.Count > 0)
                    result = false;
                else
                    result = true;
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }
            return result;
        }

        /// <summary>
        /// Function to get missing hot fix version
        /// </summary>
        /// <returns></returns>
        public static List<string> GetMissingHotFixVersion()
        {
            List<string> missingHotFixes = new List<string>();
            try
            {
                IEnumerable<string> installedHotFixes = GetDotNetHotFix();
                IEnumerable<string> requiredHotFixes = XmlConfigurationManager.GetXmlInnerTextToList(hotFixKBXmlNode);
                // Unlike ValidateDotNetHotFix this has no shortcut for an empty XML list; it
                // simply returns an empty list then.
                missingHotFixes = CompareList(installedHotFixes, requiredHotFixes);
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }
            return missingHotFixes;
        }

        /// <summary>
        /// Function to get scan summary as list
        /// </summary>
        /// <returns></returns>
        public static List<string> GetScanSummaryToList()
        {
            List<string> summary = new List<string>();
            try
            {
                // Must run first, because every check below reads the node paths it sets.
                InitializeXmlNode();
                string architecture = MenuProcessArchitecture();
                // The edition line is always tagged [PASSED].
                summary.Add(string.Format("{0} [PASSED]", GetWindowEdition()));

                // Passing lines show the machine's service pack text; failing lines show the
                // expected text from the XML instead.
                if (ValidateWindowsSpVersion())
                    summary.Add(string.Format("Windows Service Pack Updated {0} [PASSED]", Environment.OSVersion.ServicePack));
                else
                    summary.Add(string.Format("Windows Service Pack not updated  {0}. [Update Required]", XmlConfigurationManager.GetXmlInnerText(SPXmlNode)));

                // Installed versions are listed in the renamed forms from GetDoNetVersionNumber,
                // e.g. "v3.5 Sp 1" and "v4 Full".
                List<string> installedVersions = GetDoNetVersionNumber();
                foreach (string version in installedVersions)
                {
                    // A Setup subkey named CDF is left out of the listing.
                    if (!version.Equals("CDF"))
                        summary.Add(string.Format("Microsoft .Net Framework Version {0} Installed. [PASSED]", version));
                }

                if (!ValidateDotNet())
                {
                    List<string> missingVersions = GetMissingDotNetVersion();
                    foreach (string version in missingVersions)
                    {
                        summary.Add(string.Format("Microsoft .Net Framework Version {0} [Update Required]", version));
                    }
                }

                if (ValidateDotNetHotFix())
                {
                    // On success the required KB names from the XML are listed as installed, not
                    // the names read from the registry.
                    List<string> hotFixes = XmlConfigurationManager.GetXmlInnerTextToList(hotFixKBXmlNode);
                    foreach (string hotFix in hotFixes)
                    {
                        summary.Add(string.Format(".Net Hot Fixes {0} is installed. [PASSED]", hotFix));
                    }
                }
                else
                {
                    // Each missing KB gets its own [Update Required] line.
                    List<string> missingHotFixes = GetMissingHotFixVersion();
                    string hotFixArchitecture = string.Empty;
                    // The label is fixed by edition: x86 for XP and x64 for 7 or 8, whatever the
                    // configured architecture; other editions get an empty label.
                    if (GetWindowEdition().ToUpper().Contains("Windows xp".ToUpper()))
                        hotFixArchitecture = "x86";
                    else if (GetWindowEdition().ToUpper().Contains("Windows 7".ToUpper()) || GetWindowEdition().ToUpper().Contains("Windows 8".ToUpper()))
                        hotFixArchitecture = "x64";

                    foreach (string hotFix in missingHotFixes)
                    {
                        summary.Add(string.Format("Microsoft .Net hot fix {0} {1} [Update Required]", hotFix, hotFixArchitecture));
                    }
                }

                // The architecture in these lines is the XML text read above, e.g.
                // "C++Redistributable2008-x86 Package is installed. [PASSED]".
                if (ValidateDistribution2008Version())
                    summary.Add(string.Format("C++Redistributable2008-{0} Package is installed. [PASSED]", architecture));
                else
                    summary.Add(string.Format("C++Redistributable2008-{0} Package is not installed. [Update Required]", architecture));

                if (ValidateCDistribution2010Version())
                    summary.Add(string.Format("C++Redistributable2010-{0} Package is installed. [PASSED]", architecture));
                else
                    summary.Add(string.Format("C++Redistributable2010-{0} Package is not installed. [Update Required]", architecture));
            }
            catch (Exception ex)
            {
                // An exception here returns the lines collected so far, so a short summary is
                // possible.
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }
            return summary;
        }

        /// <summary>
        /// Function to get validation failed list
        /// </summary>
        /// <returns></returns>
        public static List<string> GetValidationFailedList()
        {
            List<string> failedList = new List<string>();
            try
            {
                // Runs the whole scan again, including InitializeXmlNode and every WMI and
                // registry read.
                List<string> summary = GetScanSummaryToList();
                foreach (string item in summary)
                {
                    // Selection depends on the exact [Update Required] tag written by
                    // GetScanSummaryToList.
                    if (item.Contains("[Update Required]"))
                        failedList.Add(item);
                }
            }
            catch (Exception ex)
            {
                EventLogManager.LogExceptionEvent(ex);
                LogWritter objLogWritter = new LogWritter();
                objLogWritter.LogException(ex);
            }
            // Empty when every check passed or when the scan stopped before adding any failing
            // line.
            return failedList;
        }
    }
}

/*
 * Runs the detector against simulated machines. Each test writes a .reg file, points REGISTRY_FILE
 * at it and re-initializes the settings node paths, then checks what the helper reports. The Ndp
 * and Wow prefixes and the Windows7 lines build that file, where a value line belongs to the
 * section header above it. The constructor sends event-log entries to events.log and deletes the
 * file, so each test sees only its own events. Registry reads reread the file on each access, but
 * the node paths change only when InitializeXmlNode or InitializeWindows8x64Node runs, which is
 * why Machine ends with the first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ThirdPartySoftwareDetector;
using Xunit;

// The library keeps its node paths in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SoftwareDetectorTests
{
    /// <summary>
    /// Opening of a .reg section header under the NDP key; each use appends the subkey name and the
    /// closing bracket.
    /// </summary>
    const string Ndp = @"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\";
    /// <summary>
    /// The same opening for keys under Wow6432Node, which the Windows 7 and 8 cases use.
    /// </summary>
    const string Wow = @"[HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Microsoft\";
    /// <summary>
    /// Uninstall subkey whose presence lets the 2008 x86 check pass; RegistryReads expects it back
    /// as the only subkey name.
    /// </summary>
    const string Vc2008x86 = "{9A25302D-30C0-39D9-BD6F-21E6EC160475}";
    /// <summary>
    /// Version value line for the Full section; Windows 7 and 8 report v4.5 from it.
    /// </summary>
    const string Full45 = "\"Version\"=\"4.5.50709\"";

    /// <summary>
    /// Windows 7 machine that passes every .NET and redistributable check but lacks KB2533523 and a
    /// service pack. The SP dword lands in v3.5 because it follows that header, and dword:00000001
    /// parses to 1, which reads back as "1".
    /// </summary>
    static readonly string[] Windows7 =
    {
        Ndp + "CDF]", Ndp + "v3.5]", "\"SP\"=dword:00000001", Ndp + @"v4\Client]", Ndp + @"v4\Full]", "\"Version\"=\"4.0.30319\"", Ndp + "v4.0]",
        Wow + @"Updates\Microsoft .NET Framework 4 Client Profile\KB2468871]",
        Wow + @"Windows\CurrentVersion\Uninstall\" + Vc2008x86 + "]",
        Wow + @"VisualStudio\10.0\VC\VCRedist\x86]", "\"Installed\"=dword:00000001",
    };

    /// <summary>
    /// Target of the event log, set through EVENTLOG_FILE in the constructor and read back by the
    /// logging tests.
    /// </summary>
    const string EventFile = "events.log";

    /// <summary>
    /// xUnit builds a new instance for each test, so this runs before every test. Deleting the file
    /// keeps earlier events out of the counts, and File.Delete does not throw when the file is
    /// absent.
    /// </summary>
    public SoftwareDetectorTests()
    {
        Environment.SetEnvironmentVariable("EVENTLOG_FILE", EventFile);
        File.Delete(EventFile);
    }

    /// <summary>
    /// Writes the simulated machine, named by its product name, with the given .reg lines.
    /// </summary>
    static void Machine(string productName, params string[] lines)
    {
        // The header and the CurrentVersion ProductName come first, because that value becomes the
        // Caption of the single Win32_OperatingSystem object that the OS checks read.
        File.WriteAllLines("machine.reg", new[] { "Windows Registry Editor Version 5.00", "",
            @"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion]", "\"ProductName\"=\"" + productName + "\"" });
        // Extra lines follow, so a value line with no header of its own would land in
        // CurrentVersion.
        File.AppendAllLines("machine.reg", lines);
        Environment.SetEnvironmentVariable("REGISTRY_FILE", "machine.reg");
        // Must come after the file write. It picks the settings section from the product name, and
        // the static node paths keep the previous machine's section until it runs again.
        SoftwareDetectorHelper.InitializeXmlNode();
    }

    [Fact]
    public void ScanSummaryMarksEachCheck()
    {
        Machine("Windows 7 Professional", Windows7);
        // Lines come in a fixed order: OS, service pack, each .NET version, the missing hot fix,
        // then both redistributables. Windows 7 fails only the service pack, which is never found
        // here, and KB2533523, which Windows7 lacks.
        Assert.Equal(new[]
        {
            "Windows 7 Professional [PASSED]",
            "Windows Service Pack not updated  Service Pack 1. [Update Required]",
            "Microsoft .Net Framework Version v3.5 Sp 1 Installed. [PASSED]",
            "Microsoft .Net Framework Version v4 Client Profile Installed. [PASSED]",
            "Microsoft .Net Framework Version v4 Full Installed. [PASSED]",
            "Microsoft .Net hot fix KB2533523 x64 [Update Required]",
            "C++Redistributable2008-x86 Package is installed. [PASSED]",
            "C++Redistributable2010-x86 Package is installed. [PASSED]",
        }, SoftwareDetectorHelper.GetScanSummaryToList());
    }

    [Fact]
    public void ScanSummaryOnWindows8PassesAnEmptyServicePackAndInstalledHotFixes()
    {
        // Windows 8 expects no service pack, and Full's 4.5.50709 adds v4.5. The hot fix is read
        // from the Wow6432Node Updates key. No Uninstall key exists, so the 2008 check fails.
        Machine("Windows 8 Pro", Ndp + "v3.5]", "\"SP\"=dword:00000001", Ndp + @"v4\Client]", Ndp + @"v4\Full]", Full45,
            Wow + @"Updates\Microsoft .NET Framework 4 Client Profile\KB2600211]");
        List<string> summary = SoftwareDetectorHelper.GetScanSummaryToList();
        Assert.Contains("Windows Service Pack Updated  [PASSED]", summary);
        Assert.Contains("Microsoft .Net Framework Version v4.5 Installed. [PASSED]", summary);
        Assert.Contains(".Net Hot Fixes KB2600211 is installed. [PASSED]", summary);
        Assert.Contains("C++Redistributable2008-x86 Package is not installed. [Update Required]", summary);
    }

    [Fact]
    public void FailedListHoldsOnlyTheUpdateRequiredLines()
    {
        Machine("Windows 7 Professional", Windows7);
        // On the same Windows 7 machine, the failed list keeps the summary's [Update Required]
        // lines in summary order.
        Assert.Equal(new[]
        {
            "Windows Service Pack not updated  Service Pack 1. [Update Required]",
            "Microsoft .Net hot fix KB2533523 x64 [Update Required]",
        }, SoftwareDetectorHelper.GetValidationFailedList());
    }

    [Fact]
    public void ValidateOSMatchesTheSupportedList()
    {
        Machine("Windows 7 Professional");
        Assert.True(SoftwareDetectorHelper.ValidateOS());
        // Machine reruns InitializeXmlNode for the new name; Vista is not in the supported list.
        Machine("Windows Vista Business");
        Assert.False(SoftwareDetectorHelper.ValidateOS());
    }

    [Fact]
    public void SettingsFileVersionAndActions()
    {
        // Reads only the settings file, so no machine is written first.
        Assert.Equal("1.0", SoftwareDetectorHelper.GetXmlVersion());
        Dictionary<string, string> actions = XmlConfigurationManager.GetActionList();
        Assert.Equal(5, actions.Count);
        Assert.Equal("Install the missing .NET Framework versions", actions["1002"]);
    }

    [Fact]
    public void DotNetCheckNamesVersionsAsTheSettingsDo()
    {
        // v4.0 gives no entry, and v3.5 gets " Sp 1" from its SP value of 1. Against the Windows 7
        // list (v3.5 Sp 1, v4 Client Profile, v4 Full) only v4 Full is missing, so validation
        // fails.
        Machine("Windows 7 Professional", Ndp + "CDF]", Ndp + "v3.5]", "\"SP\"=dword:00000001", Ndp + @"v4\Client]", Ndp + "v4.0]");
        Assert.Equal(new[] { "CDF", "v3.5 Sp 1", "v4 Client Profile" }, SoftwareDetectorHelper.GetDoNetVersionNumber());
        Assert.False(SoftwareDetectorHelper.ValidateDotNet());
        Assert.Equal(new[] { "v4 Full" }, SoftwareDetectorHelper.GetMissingDotNetVersion());

        Machine("Windows 7 Professional", Windows7);
        // With the v4\Full section present, every required version is found.
        Assert.True(SoftwareDetectorHelper.ValidateDotNet());
        Assert.Empty(SoftwareDetectorHelper.GetMissingDotNetVersion());

        // v4.5 is reported from Full's version on Windows 7 and 8 only, later 4.5 updates included.
        Machine("Windows 8 Pro", Ndp + @"v4\Full]", Full45);
        Assert.Equal(new[] { "v4 Full", "v4.5" }, SoftwareDetectorHelper.GetDoNetVersionNumber());
        // 4.5.51641 still counts as v4.5, so the check is not an exact match on 4.5.50709.
        Machine("Windows 8.1 Pro", Ndp + @"v4\Full]", "\"Version\"=\"4.5.51641\"");
        Assert.Equal(new[] { "v4 Full", "v4.5" }, SoftwareDetectorHelper.GetDoNetVersionNumber());
        // The same registry on XP yields no v4.5.
        Machine("Windows XP Professional", Ndp + @"v4\Full]", Full45);
        Assert.Equal(new[] { "v4 Full" }, SoftwareDetectorHelper.GetDoNetVersionNumber());
    }

    [Fact]
    public void HotFixCheckReadsTheKeyOfEachWindows()
    {
        // XP reads the Updates key outside Wow6432Node, and KB2468871 found there is enough to
        // pass.
        Machine("Windows XP Professional", @"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Updates\Microsoft .NET Framework 4 Client Profile\KB2468871]");
        Assert.Equal(new[] { "KB2468871" }, SoftwareDetectorHelper.GetDotNetHotFix());
        Assert.True(SoftwareDetectorHelper.ValidateDotNetHotFix());

        Machine("Windows 7 Professional", Windows7);
        // Windows 7 finds KB2468871 under Wow6432Node, but its list also names KB2533523, which is
        // reported as missing.
        Assert.Equal(new[] { "KB2468871" }, SoftwareDetectorHelper.GetDotNetHotFix());
        Assert.False(SoftwareDetectorHelper.ValidateDotNetHotFix());
        Assert.Equal(new[] { "KB2533523" }, SoftwareDetectorHelper.GetMissingHotFixVersion());

        // Windows 7 looks under Wow6432Node, not at the XP key, unless a 32-bit install has no Wow6432Node.
        Machine("Windows 7 Professional", Wow + "Updates]", @"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Updates\Microsoft .NET Framework 4 Client Profile\KB2468871]");
        // The Wow6432Node Updates key exists but is empty, so nothing is found even though the XP
        // key holds a KB.
        Assert.Empty(SoftwareDetectorHelper.GetDotNetHotFix());
        Machine("Windows 7 Professional", @"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Updates\Microsoft .NET Framework 4 Client Profile\KB2468871]");
        // With no Wow6432Node at all, the XP key is read instead.
        Assert.Equal(new[] { "KB2468871" }, SoftwareDetectorHelper.GetDotNetHotFix());
    }

    [Fact]
    public void RedistributableChecksNeedTheProductCodeAndTheInstalledValue()
    {
        Machine("Windows 7 Professional", Windows7);
        // Windows7 has both the Vc2008x86 uninstall subkey and Installed = 1 under VCRedist x86.
        Assert.True(SoftwareDetectorHelper.ValidateDistribution2008Version());
        Assert.True(SoftwareDetectorHelper.ValidateCDistribution2010Version());

        // Installed = 0 fails the 2010 check, and without the uninstall subkey the 2008 check
        // fails too.
        Machine("Windows 7 Professional", Wow + @"VisualStudio\10.0\VC\VCRedist\x86]", "\"Installed\"=dword:00000000");
        Assert.False(SoftwareDetectorHelper.ValidateDistribution2008Version());
        Assert.False(SoftwareDetectorHelper.ValidateCDistribution2010Version());

        // The Windows 8 2008 check ignores this uninstall subkey outside Wow6432Node until
        // InitializeWindows8x64Node switches the node paths.
        Machine("Windows 8 Pro", @"[HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8220EEFE-38CD-377E-8595-13398D740ACE}]");
        Assert.False(SoftwareDetectorHelper.ValidateDistribution2008Version());
        SoftwareDetectorHelper.InitializeWindows8x64Node();
        Assert.True(SoftwareDetectorHelper.ValidateDistribution2008Version());
    }

    [Fact]
    public void ServicePackCheckFollowsTheWindows()
    {
        // Mono reports no service pack.
        Machine("Windows 7 Professional");
        Assert.False(SoftwareDetectorHelper.ValidateWindowsSpVersion());
        Machine("Windows 8 Pro");
        // Windows 8 requires no service pack, so the empty report passes; Vista fails.
        Assert.True(SoftwareDetectorHelper.ValidateWindowsSpVersion());
        Machine("Windows Vista Business");
        Assert.False(SoftwareDetectorHelper.ValidateWindowsSpVersion());
    }

    [Theory]
    [InlineData("Microsoft Windows XP Professional", "v2.0.50727,v3.5 Sp 1,v4 Client Profile")]
    [InlineData("Windows 7 Professional", "v3.5 Sp 1,v4 Client Profile,v4 Full")]
    [InlineData("Windows 8 Pro", "v3.5 Sp 1,v4 Client Profile,v4 Full,v4.5")]
    public void InitializeXmlNodePicksTheSectionOfTheWindows(string productName, string required)
    {
        // Apart from ProductName the machine is empty, so the missing list is the section's whole
        // required list in settings order. The caption comes back unchanged and the architecture
        // as x86.
        Machine(productName);
        Assert.Equal(productName, SoftwareDetectorHelper.GetWindowEdition());
        Assert.Equal("x86", SoftwareDetectorHelper.MenuProcessArchitecture());
        Assert.Equal(required.Split(','), SoftwareDetectorHelper.GetMissingDotNetVersion());
    }

    [Fact]
    public void RegistryReads()
    {
        Machine("Windows 7 Professional", Windows7);
        // A missing path gives null rather than throwing; subkey names keep their .reg order and
        // case.
        Assert.Null(SoftwareDetectorHelper.GetRegistryKey(@"SOFTWARE\Missing"));
        Assert.Equal(new[] { "Client", "Full" }, SoftwareDetectorHelper.GetRegistryKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4").GetSubKeyNames());
        // The dword 1 comes back as text. A missing value gives "0", and a missing subkey gives an
        // empty string.
        Assert.Equal("1", SoftwareDetectorHelper.GetRegistrySubKeyValue(@"SOFTWARE\Microsoft\NET Framework Setup\NDP", "v3.5", "SP"));
        Assert.Equal("0", SoftwareDetectorHelper.GetRegistrySubKeyValue(@"SOFTWARE\Microsoft\NET Framework Setup\NDP", "v3.5", "Missing"));
        Assert.Equal("", SoftwareDetectorHelper.GetRegistrySubKeyValue(@"SOFTWARE\Microsoft\NET Framework Setup\NDP", "v9", "SP"));
        // Returns the subkey names under the path, and an empty result rather than null when the
        // path is missing.
        Assert.Equal(new[] { Vc2008x86 }, SoftwareDetectorHelper.GetDistributionRegistryKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"));
        Assert.Empty(SoftwareDetectorHelper.GetDistributionRegistryKey(@"SOFTWARE\Missing"));
    }

    [Fact]
    public void ListComparison()
    {
        // Compare splits the comma list, drops the entry named in the second string and collapses
        // duplicates, so v4 Full appears once.
        Assert.Equal(new[] { "v4 Full" }, SoftwareDetectorHelper.Compare("v3.5 Sp 1,v4 Full,v4 Full", "v3.5 Sp 1"));
        // CompareList returns what the second list has and the first lacks: KB2.
        Assert.Equal(new[] { "KB2" }, SoftwareDetectorHelper.CompareList(new[] { "KB1", "KB3" }, new[] { "KB1", "KB2" }));
    }

    [Fact]
    public void SettingsLookups()
    {
        // XPath lookups on the settings file. A missing node gives an empty list, but it makes
        // GetXmlInnerText throw NullReferenceException.
        Assert.Equal("Service Pack 1", XmlConfigurationManager.GetXmlInnerText("/SoftwareList/Windows7/SP"));
        Assert.Equal(new[] { "KB2468871", "KB2533523" }, XmlConfigurationManager.GetXmlInnerTextToList("/SoftwareList/Windows7/WindowsHotFix/HotFixKB"));
        Assert.Empty(XmlConfigurationManager.GetXmlInnerTextToList("/SoftwareList/Missing"));
        Assert.Throws<NullReferenceException>(() => XmlConfigurationManager.GetXmlInnerText("/SoftwareList/Missing"));
    }

    [Fact]
    public void EventLogEntriesCarryTypeAndText()
    {
        EventLogManager.LogExceptionEvent(new InvalidOperationException("broken"));
        EventLogManager.LogWarningEvent("careful");
        EventLogManager.LogInformationEvent("hello");
        EventLogManager.WriteEventLogTextEntryApi("raw", EventLogManager.EVENTLOG_WARNING_TYPE, 7, new byte[] { 1, 2 });
        string[] events = File.ReadAllLines(EventFile);
        Assert.Equal(4, events.Length);
        // Each entry is one line, in call order, ending with type, event id and text. The
        // exception gets id 1, an Error Message prefix and more text after its message. The raw
        // call's bytes do not show in the line.
        Assert.Contains(" Error 1 Error Message broken ", events[0]);
        Assert.EndsWith(" Warning 1 careful", events[1]);
        Assert.EndsWith(" Information 1 hello", events[2]);
        Assert.EndsWith(" Warning 7 raw", events[3]);
    }

    [Fact]
    public void FailuresAreLoggedAndTheScanGoesOn()
    {
        // No ProductName: every OS query fails, is logged, and yields an empty caption.
        File.WriteAllText("machine.reg", "Windows Registry Editor Version 5.00\r\n");
        // With no ProductName, Get returns an empty collection, so taking its first object throws.
        // The failure is logged as an Error event, and the caption falls back to empty.
        Environment.SetEnvironmentVariable("REGISTRY_FILE", "machine.reg");
        Assert.Equal("", SoftwareDetectorHelper.GetWindowEdition());
        Assert.Contains(" Error 1 Error Message Sequence contains no elements", File.ReadAllText(EventFile));

        List<string> summary = SoftwareDetectorHelper.GetScanSummaryToList();
        // The empty caption still gets [PASSED] as the first summary line, and the scan goes on to
        // the redistributable checks.
        Assert.Equal(" [PASSED]", summary[0]);
        Assert.Contains("C++Redistributable2010-x86 Package is not installed. [Update Required]", summary);
    }

    [Fact]
    public void LogWritterInstancesShareTheLogFile()
    {
        // Unique texts, so lines that earlier runs left in the shared file cannot satisfy the
        // assertions.
        string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
        LogWritter one = new LogWritter();
        LogWritter two = new LogWritter();
        one.LogInformation(first);
        two.LogException(new Exception(second));
        // Only two is closed, yet one's line is in the file too, so both instances write to the
        // same default log.
        two.Close();
        string log = File.ReadAllText("C:\\K-FrameLog\\ThirdPartySoftwareAuditor.log");
        Assert.Contains(first, log);
        Assert.Contains(second, log);

        // Open writes where Path names, and Append false starts the file afresh.
        LogWritter other = new LogWritter { Path = Path.Combine(Path.GetTempPath(), "LogWritterTest"), Append = false };
        other.Open();
        other.LogInformation(first);
        other.Open();
        other.LogInformation(second);
        other.Close();
        // The file is read as Path joined by a backslash to the same name as the default log.
        log = File.ReadAllText(other.Path + "\\ThirdPartySoftwareAuditor.log");
        Assert.DoesNotContain(first, log);
        Assert.Contains(second, log);
    }
}

/*
 * Tests the scanner's rules by writing a few sections of host-file text, in the form "[namespace
 * class]" followed by "key=value" lines, and passing it to TestHost.ScanWith. ScanWith saves the
 * text to a temp file, points WINDOWS_HOST_FILE at it and runs ReadinessScanner.Scan. Each test
 * then uses TestHost.Check to pick a check by its name and compares its status and summary.
 * Passing null creates no file, which covers the case where nothing can be read. The profile test
 * skips the scan: it builds SystemFacts directly and calls the private profile rule through
 * reflection.
 */
using System.Reflection;
using Xunit;

namespace AlsaVia.ReadinessChecker.Tests
{
    /// <summary>
    /// The rules of the scan, each fed through the Windows host stand-in with a small host file.
    /// </summary>
    public class ScannerRuleTests
    {
        /// <summary>
        /// This header is left open on purpose: each use appends a class name and "]\n". Storage,
        /// by contrast, is a complete header.
        /// </summary>
        private const string Cimv2 = "[root\\CIMV2 ";
        private const string Storage = "[root\\Microsoft\\Windows\\Storage MSFT_PhysicalDisk]\n";

        /// <summary>
        /// A Home caption still fails on a Windows 11 build, so the edition is judged before the
        /// build. The Server 2019 row passes with a ProductType of "?", so the caption alone is
        /// enough to identify a server.
        /// </summary>
        [Theory]
        [InlineData("Microsoft Windows 11 Home", "22631", "1", "Fail", "Nem Pro/Enterprise kiadásnak tűnik")]
        [InlineData("Microsoft Windows 10 Pro", "19045", "1", "Warning", "Windows 10 Pro alkalmas pilotra")]
        [InlineData("Microsoft Windows 11 Pro", "22631", "1", "Pass", "Megfelelő Windows kiadás")]
        [InlineData("Microsoft Windows Server 2022 Standard", "20348", "3", "Pass", "Windows Server környezet")]
        [InlineData("Microsoft Windows Server 2019 Datacenter", "17763", "?", "Pass", "Windows Server környezet")]
        public void OperatingSystemFollowsEditionThenBuild(string caption, string build, string productType, string status, string summary)
        {
            // The same build number goes into both Version and BuildNumber, so these rows cannot
            // tell which of the two fields the scanner reads.
            var check = TestHost.Check(TestHost.ScanWith(Cimv2 + "Win32_OperatingSystem]\nCaption=" + caption + "\nVersion=10.0." + build + "\nBuildNumber=" + build + "\nProductType=" + productType + "\nOSArchitecture=64-bit\n"), "Operációs rendszer");
            Assert.Equal(status, check.Status.ToString());
            Assert.Equal(summary, check.Summary);
        }

        /// <summary>
        /// The third row uses its cores argument to add a second Win32_Processor section, so two
        /// sections are in the text.
        /// </summary>
        [Theory]
        // The OS reports usable memory, slightly under the installed 4, 8 and 16 GB.
        [InlineData("2", "4", 4185403392L, "4 magnál kevesebb CPU", "8 GB alatti RAM")]
        [InlineData("4", "8", 8469393408L, "Legalább 4 CPU mag", "8 GB RAM")]
        // Two sockets of 4 cores sum to 8.
        [InlineData("4\nNumberOfLogicalProcessors=8\n" + Cimv2 + "Win32_Processor]\nNumberOfCores=4", "8", 17045651456L, "8 vagy több CPU mag", "16 GB vagy több RAM")]
        [InlineData("8", "16", 34359738368L, "8 vagy több CPU mag", "32 GB vagy több RAM")]
        public void ProcessorAndMemoryThresholds(string cores, string logical, long ramBytes, string cpuSummary, string memorySummary)
        {
            // The byte counts are below the nominal sizes (8469393408 bytes is about 7.89 GiB),
            // yet the expected tiers are 8 and 16 GB. This holds only if the memory rule rounds or
            // allows for that gap.
            var report = TestHost.ScanWith(Cimv2 + "Win32_Processor]\nName=Test CPU\nNumberOfLogicalProcessors=" + logical + "\nNumberOfCores=" + cores + "\n" + Cimv2 + "Win32_ComputerSystem]\nTotalPhysicalMemory=" + ramBytes + "\n");
            Assert.Equal(cpuSummary, TestHost.Check(report, "Processzor").Summary);
            Assert.Equal(memorySummary, TestHost.Check(report, "Memória").Summary);
        }

        /// <summary>
        /// Rows with media codes 4 and 5 expect SSD, and media 0 on bus 17 expects NVMe. The two
        /// Win32_DiskDrive rows differ only in model and interface. The last row has no disk
        /// section at all and expects Warning.
        /// </summary>
        [Theory]
        [InlineData(Storage + "FriendlyName=WDC WD10EZEX\nMediaType=3\nBusType=11\nSize=1000204886016", "Fail", "Nem látszik SSD/NVMe tárhely")]
        [InlineData(Storage + "FriendlyName=Crucial MX500\nMediaType=4\nBusType=11\nSize=500107862016", "Pass", "SSD tárhely észlelve")]
        [InlineData(Storage + "FriendlyName=Generic disk\nMediaType=0\nBusType=17\nSize=500107862016", "Pass", "NVMe tárhely észlelve")]
        [InlineData(Storage + "FriendlyName=Optane module\nMediaType=5\nBusType=11\nSize=128000000000", "Pass", "SSD tárhely észlelve")]
        [InlineData(Cimv2 + "Win32_DiskDrive]\nModel=Samsung SSD 870 EVO\nMediaType=Fixed hard disk media\nInterfaceType=SCSI\nSize=500105249280", "Pass", "SSD tárhely észlelve")]
        [InlineData(Cimv2 + "Win32_DiskDrive]\nModel=ST1000DM010\nMediaType=Fixed hard disk media\nInterfaceType=IDE\nSize=1000202273280", "Fail", "Nem látszik SSD/NVMe tárhely")]
        [InlineData(Cimv2 + "Win32_OperatingSystem]\nCaption=Microsoft Windows 11 Pro", "Warning", "A lemeztípus nem ellenőrizhető biztosan")]
        public void StorageTypeFromMediaAndBusCodesOrTheDiskDriveFallback(string hostText, string status, string summary)
        {
            var check = TestHost.Check(TestHost.ScanWith(hostText), "Tárhely típusa");
            Assert.Equal(status, check.Status.ToString());
            Assert.Equal(summary, check.Summary);
        }

        /// <summary>
        /// Only the first row is true, and it needs all three conditions. The third row's address
        /// is outside the private ranges, and the last row's adapter is not enabled. The first
        /// row's braced list mixes IPv4 and IPv6, so the parser must split it and find the private
        /// IPv4 entry.
        /// </summary>
        [Theory]
        [InlineData("True", "False", "{192.168.1.10, fe80::1}", true)]
        [InlineData("True", "True", "{192.168.1.10}", false)]
        [InlineData("True", "False", "{203.0.113.5}", false)]
        [InlineData("False", "False", "{10.0.0.5}", false)]
        public void FixedIpNeedsAnEnabledPrivateAdapterWithoutDhcp(string ipEnabled, string dhcp, string addresses, bool fixedIp)
        {
            // A fixed IP turns the check into Pass. Without one the check is Warning, not Fail.
            var report = TestHost.ScanWith(Cimv2 + "Win32_NetworkAdapterConfiguration]\nIPEnabled=" + ipEnabled + "\nDHCPEnabled=" + dhcp + "\nIPAddress=" + addresses + "\n");
            Assert.Equal(fixedIp, report.Facts.HasFixedPrivateIp);
            Assert.Equal(fixedIp ? "Pass" : "Warning", TestHost.Check(report, "Fix belső IP").Status.ToString());
        }

        /// <summary>
        /// The second row uses lowercase mpssvc, so the firewall service name is matched without
        /// regard to case. A backup service only gives a hint: that check stays Warning in every
        /// row.
        /// </summary>
        [Theory]
        [InlineData("ServiceName=MpsSvc\nDisplayName=Windows Defender Firewall\nStatus=Running", "A Windows tűzfal szolgáltatás fut", "Automatikusan nem igazolható")]
        [InlineData("ServiceName=mpssvc\nDisplayName=Windows Defender Firewall\nStatus=Stopped", "A Windows tűzfal szolgáltatás nem fut", "Automatikusan nem igazolható")]
        [InlineData("ServiceName=VeeamEndpointBackupSvc\nDisplayName=Veeam Agent for Microsoft Windows\nStatus=Running", "A Windows tűzfal szolgáltatás nem található", "Mentési szolgáltatás nyoma látszik, de a mentés ténye nem bizonyított")]
        [InlineData(null, "Nem sikerült ellenőrizni", "Automatikusan nem igazolható")]
        public void FirewallAndBackupServices(string service, string firewallSummary, string backupSummary)
        {
            // The section header here has no namespace, unlike the other sections in these tests.
            var report = TestHost.ScanWith(service == null ? null : "[Service]\n" + service + "\n");
            Assert.Equal(firewallSummary, TestHost.Check(report, "Windows tűzfal").Summary);
            Assert.Equal(backupSummary, TestHost.Check(report, "Rendszeres mentés").Summary);
            Assert.Equal("Warning", TestHost.Check(report, "Rendszeres mentés").Status.ToString());
            // The details string is the display name followed by the status in brackets.
            if (service != null && service.Contains("Veeam")) Assert.Equal("Veeam Agent for Microsoft Windows (Running)", TestHost.Check(report, "Rendszeres mentés").Details);
        }

        [Theory]
        [InlineData(false, false, false, 8, 64, true, true, "Nem éri el a minimális ajánlott szintet")]
        [InlineData(true, false, false, 4, 8, false, false, "Pilot / kisebb használat")]
        [InlineData(true, true, false, 6, 16, false, false, "Ajánlott üzemi használat")]
        [InlineData(true, true, true, 8, 32, true, false, "Ajánlott üzemi használat")]
        [InlineData(true, true, true, 8, 32, true, true, "Több felhasználó / telephely szint")]
        public void ProfileLevelsNest(bool pro, bool windows11, bool server, int cores, double ramGb, bool nvme, bool fixedIp, string profile)
        {
            // HasSsd and HasPrivateNetwork stay true in every row, so each row moves through the
            // levels by changing the other flags. Rows four and five differ only in fixedIp, which
            // alone decides the top level.
            var facts = new SystemFacts { IsWorkstationProOrBetter = pro, IsWindows11OrServer = windows11, IsServer = server, CpuPhysicalCores = cores, RamGb = ramGb, HasSsd = true, HasNvme = nvme, HasPrivateNetwork = true, HasFixedPrivateIp = fixedIp };
            // GetMethod returns null if the private method is renamed or its binding changes, and
            // then Invoke throws.
            var rule = typeof(ReadinessScanner).GetMethod("DetermineProfile", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(profile, rule.Invoke(null, new object[] { facts }));
        }
    }
}

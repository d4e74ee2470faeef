/*
 * Checks whether a Windows machine is ready to host KészletCenter and builds a ScanReport of the
 * results. Scan runs in two phases. First the Collect methods fill one shared SystemFacts from
 * WMI, the registry, network interfaces and the file system, swallowing their own errors. Then the
 * Check methods turn those facts, plus a few live probes, into CheckResult entries. The profile
 * tier is computed from the facts alone. The score and overall status are computed from the check
 * results only, so the Collect phase must finish before any fact-based check runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Principal;
using System.ServiceProcess;
using System.Text;

namespace AlsaVia.ReadinessChecker
{
    /// <summary>
    /// Stateless entry point: every call to Scan gathers everything afresh and keeps nothing
    /// between calls.
    /// </summary>
    internal static class ReadinessScanner
    {
        /// <summary>
        /// Copied unchanged into the report as WebsiteRequirementsSource; nothing here fetches it.
        /// </summary>
        private const string RequirementsUrl = "https://vendor.example/bevezetesi-felmeres.html#gepigeny";

        public static ScanReport Scan()
        {
            // The facts object is shared by every Collect method and read by the fact-based
            // checks, so all Collect calls must run before the checks that use it.
            var facts = new SystemFacts();
            var checks = new List<CheckResult>();

            CollectOperatingSystem(facts);
            CollectProcessor(facts);
            CollectMemory(facts);
            CollectStorage(facts);
            CollectNetwork(facts);
            CollectBrowser(facts);
            CollectSecurityFacts(facts);

            // The checks are added in a fixed order, and that order is the order they appear in
            // the report. Fifteen checks are added, and CalculateScore deducts points from each
            // non-passing one.
            checks.Add(CheckOperatingSystem(facts));
            checks.Add(CheckProcessor(facts));
            checks.Add(CheckMemory(facts));
            checks.Add(CheckStorageType(facts));
            checks.Add(CheckStorageSpace(facts));
            checks.Add(CheckNetwork(facts));
            checks.Add(CheckFixedIp(facts));
            checks.Add(CheckBrowser(facts));
            checks.Add(CheckAdminRights(facts));
            // From here on the checks take no facts; each probes the machine itself at the moment
            // it runs.
            checks.Add(CheckProgramDataWrite());
            checks.Add(CheckPortAvailability(4000, "KészletCenter HTTP port"));
            checks.Add(CheckPortAvailability(4443, "KészletCenter helyi HTTPS port"));
            checks.Add(CheckFirewallService());
            checks.Add(CheckBackupEvidence());
            checks.Add(CheckBundledDependencies());

            // The profile comes from the raw facts, while the score and overall status come from
            // the check results. A machine can therefore reach a profile tier and still have
            // failed checks.
            string profile = DetermineProfile(facts);
            int score = CalculateScore(checks);
            string overall = DetermineOverallStatus(checks, profile);

            return new ScanReport
            {
                CreatedAt = DateTime.Now,
                ProductName = "KészletCenter",
                MachineName = Environment.MachineName,
                HighestProfile = profile,
                OverallStatus = overall,
                Score = score,
                Summary = BuildSummary(overall, profile, checks),
                WebsiteRequirementsSource = RequirementsUrl,
                Facts = facts,
                Checks = checks
            };
        }

        #region Collect

        private static void CollectOperatingSystem(SystemFacts facts)
        {
            try
            {
                // Only the first Win32_OperatingSystem row is used. If the query returns no row,
                // none of the OS facts are touched, including the caption.
                var os = FirstWmi(@"root\CIMV2", "SELECT Caption, Version, BuildNumber, ProductType, OSArchitecture FROM Win32_OperatingSystem");
                if (os != null)
                {
                    facts.OsCaption = Value(os, "Caption");
                    facts.OsVersion = Value(os, "Version");
                    facts.OsArchitecture = Value(os, "OSArchitecture");
                    int productType = ToInt(Value(os, "ProductType"));
                    // In Win32_OperatingSystem, ProductType 2 and 3 are the domain controller and
                    // server types. A caption containing "Server" also counts, so either source
                    // alone is enough.
                    facts.IsServer = productType == 2 || productType == 3 || facts.OsCaption.IndexOf("Server", StringComparison.OrdinalIgnoreCase) >= 0;
                    // Matches on caption words; the leading space in " Pro" keeps it from matching
                    // inside other words. For example, "Microsoft Windows 11 Pro" qualifies and
                    // "Microsoft Windows 11 Home" does not.
                    facts.IsWorkstationProOrBetter = facts.IsServer
                        || facts.OsCaption.IndexOf(" Pro", StringComparison.OrdinalIgnoreCase) >= 0
                        || facts.OsCaption.IndexOf("Professional", StringComparison.OrdinalIgnoreCase) >= 0
                        || facts.OsCaption.IndexOf("Enterprise", StringComparison.OrdinalIgnoreCase) >= 0
                        || facts.OsCaption.IndexOf("Education", StringComparison.OrdinalIgnoreCase) >= 0;
                    int build = ToInt(Value(os, "BuildNumber"));
                    // Build 22000 or later counts as Windows 11; servers pass regardless of build.
                    // A missing or unparsable BuildNumber becomes 0 through ToInt.
                    facts.IsWindows11OrServer = facts.IsServer || build >= 22000;
                }
            }
            catch
            {
                // On a WMI failure only the display strings are filled from Environment; IsServer,
                // IsWorkstationProOrBetter and IsWindows11OrServer are left untouched.
                facts.OsCaption = Environment.OSVersion.VersionString;
                facts.OsVersion = Environment.OSVersion.Version.ToString();
                facts.OsArchitecture = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
            }
        }

        private static void CollectProcessor(SystemFacts facts)
        {
            // Set before the WMI query so that both the fallback below and the catch block have a
            // value to fall back on.
            facts.CpuLogicalProcessors = Environment.ProcessorCount;

            try
            {
                int physicalCores = 0;
                int logical = 0;
                string name = "";
                using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Name, NumberOfCores, NumberOfLogicalProcessors FROM Win32_Processor"))
                {
                    foreach (ManagementObject cpu in searcher.Get())
                    {
                        // The name is taken from the first processor that reports one. Cores and
                        // threads are summed across all processor rows, so two 8-core sockets give
                        // 16 physical cores.
                        if (string.IsNullOrWhiteSpace(name)) name = Value(cpu, "Name");
                        physicalCores += ToInt(Value(cpu, "NumberOfCores"));
                        logical += ToInt(Value(cpu, "NumberOfLogicalProcessors"));
                    }
                }
                // If WMI reports no cores, the logical count stands in. For example, 0 cores with
                // 8 logical processors gives CpuPhysicalCores = 8.
                facts.CpuPhysicalCores = physicalCores > 0 ? physicalCores : facts.CpuLogicalProcessors;
                // WMI's logical total replaces Environment.ProcessorCount only when it is
                // positive.
                if (logical > 0) facts.CpuLogicalProcessors = logical;
                facts.CpuName = name;
            }
            catch
            {
                facts.CpuPhysicalCores = facts.CpuLogicalProcessors;
            }
        }

        private static void CollectMemory(SystemFacts facts)
        {
            try
            {
                var cs = FirstWmi(@"root\CIMV2", "SELECT TotalPhysicalMemory FROM Win32_ComputerSystem");
                if (cs != null)
                {
                    double bytes = ToDouble(Value(cs, "TotalPhysicalMemory"));
                    // Bytes to binary gigabytes: 17,179,869,184 bytes gives exactly 16.0, so the
                    // 16 and 32 GB thresholds compare against GiB. TotalPhysicalMemory is the usable
                    // memory, slightly under the installed size, so it is rounded up to whole GB.
                    facts.RamGb = Math.Ceiling(bytes / 1024.0 / 1024.0 / 1024.0);
                }
            }
            catch
            {
                facts.RamGb = 0;
            }
        }

        private static void CollectStorage(SystemFacts facts)
        {
            try
            {
                // Uses the drive that holds the Windows folder, falling back to C:\ when no root
                // can be derived.
                string root = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
                if (string.IsNullOrEmpty(root)) root = "C:\\";
                var drive = new DriveInfo(root);
                // Sizes are in binary GB (bytes / 1024³). If DriveInfo throws, both values are
                // left as they were, and CheckStorageSpace grades whatever they hold.
                facts.SystemDriveFreeGb = drive.AvailableFreeSpace / 1024.0 / 1024.0 / 1024.0;
                facts.SystemDriveTotalGb = drive.TotalSize / 1024.0 / 1024.0 / 1024.0;
            }
            catch
            {
            }

            var descriptions = new List<string>();

            try
            {
                // The Storage namespace's MSFT_PhysicalDisk reports media and bus types directly.
                // Any exception here, including a failed Connect, switches to the Win32_DiskDrive
                // pass in the catch block.
                var scope = new ManagementScope(@"\\.\root\Microsoft\Windows\Storage");
                scope.Connect();
                var query = new ObjectQuery("SELECT FriendlyName, MediaType, BusType, Size FROM MSFT_PhysicalDisk");
                using (var searcher = new ManagementObjectSearcher(scope, query))
                {
                    foreach (ManagementObject disk in searcher.Get())
                    {
                        string name = Value(disk, "FriendlyName");
                        int media = ToInt(Value(disk, "MediaType"));
                        int bus = ToInt(Value(disk, "BusType"));
                        double sizeGb = ToDouble(Value(disk, "Size")) / 1024.0 / 1024.0 / 1024.0;
                        // The MSFT_PhysicalDisk codes mapped here are 3 = HDD, 4 = SSD, 5 = SCM
                        // and 17 (bus) = NVMe. Any other value shows as the unknown label and sets
                        // no flag.
                        string mediaText = media == 4 ? "SSD" : media == 3 ? "HDD" : media == 5 ? "SCM" : "ismeretlen";
                        string busText = bus == 17 ? "NVMe" : "";
                        // The flags are only ever set to true. A single matching disk anywhere in
                        // the machine is enough, whichever drive holds Windows.
                        if (media == 4 || media == 5) facts.HasSsd = true;
                        if (bus == 17) facts.HasNvme = true;

                        string text = (name + " " + mediaText + " " + busText).ToUpperInvariant();
                        // Besides the numeric codes, keywords in the friendly name also set the
                        // flags. A model such as "Samsung SSD 970" therefore counts as SSD even
                        // when its MediaType code is unknown.
                        if (text.IndexOf("SSD", StringComparison.OrdinalIgnoreCase) >= 0) facts.HasSsd = true;
                        if (text.IndexOf("NVME", StringComparison.OrdinalIgnoreCase) >= 0) facts.HasNvme = true;

                        descriptions.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} ({3:0} GB)", name, mediaText, busText, sizeGb).Trim());
                    }
                }
            }
            catch
            {
                try
                {
                    // This fallback can only detect drive types by keywords in the model, media
                    // and interface text. Entries already added by a first pass that failed
                    // partway are kept alongside these.
                    using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT Model, MediaType, InterfaceType, Size FROM Win32_DiskDrive"))
                    {
                        foreach (ManagementObject disk in searcher.Get())
                        {
                            string model = Value(disk, "Model");
                            string media = Value(disk, "MediaType");
                            string iface = Value(disk, "InterfaceType");
                            double sizeGb = ToDouble(Value(disk, "Size")) / 1024.0 / 1024.0 / 1024.0;
                            string text = (model + " " + media + " " + iface).ToUpperInvariant();
                            if (text.IndexOf("SSD", StringComparison.OrdinalIgnoreCase) >= 0) facts.HasSsd = true;
                            if (text.IndexOf("NVME", StringComparison.OrdinalIgnoreCase) >= 0) facts.HasNvme = true;
                            descriptions.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} ({3:0} GB)", model, media, iface, sizeGb).Trim());
                        }
                    }
                }
                catch
                {
                }
            }

            // This line is always reached, because both passes swallow their errors.
            // CheckStorageType recognises the fallback message by its opening words, so that text
            // must stay in step with the check.
            facts.StorageSummary = descriptions.Count > 0 ? string.Join("; ", descriptions.ToArray()) : "Nem sikerült megbízhatóan kiolvasni a fizikai lemezek típusát.";
        }

        private static void CollectNetwork(SystemFacts facts)
        {
            try
            {
                // This pass sets the interface-type flags and detects any private IPv4 address on
                // adapters that are up. Loopback and tunnel adapters are skipped.
                foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != OperationalStatus.Up) continue;
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;
                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel) continue;

                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet || nic.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet)
                    {
                        facts.HasEthernet = true;
                    }

                    if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        facts.HasWifi = true;
                    }

                    var props = nic.GetIPProperties();
                    // Only IPv4 addresses count; IPv6 addresses on the same adapter are ignored.
                    foreach (var address in props.UnicastAddresses)
                    {
                        if (address.Address.AddressFamily != AddressFamily.InterNetwork) continue;
                        if (IsPrivateIPv4(address.Address))
                        {
                            facts.HasPrivateNetwork = true;
                        }
                    }
                }
            }
            catch
            {
            }

            try
            {
                // This second pass looks at every IP-enabled adapter configuration, whether or not
                // the adapter is currently up. Its only job is to decide HasFixedPrivateIp.
                using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT DHCPEnabled, IPAddress FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = True"))
                {
                    foreach (ManagementObject config in searcher.Get())
                    {
                        var ips = config["IPAddress"] as string[];
                        bool hasPrivate = false;
                        if (ips != null)
                        {
                            foreach (string ipText in ips)
                            {
                                IPAddress ip;
                                if (IPAddress.TryParse(ipText, out ip) && ip.AddressFamily == AddressFamily.InterNetwork && IsPrivateIPv4(ip))
                                {
                                    hasPrivate = true;
                                }
                            }
                        }

                        bool dhcp = false;
                        // If DHCPEnabled cannot be converted, the adapter is treated as not using
                        // DHCP.
                        try { dhcp = Convert.ToBoolean(config["DHCPEnabled"]); } catch { }
                        // An adapter counts as fixed only if it has at least one private IPv4
                        // address and DHCP is off. One such adapter is enough to set the flag.
                        if (hasPrivate && !dhcp) facts.HasFixedPrivateIp = true;
                    }
                }
            }
            catch
            {
            }
        }

        private static void CollectBrowser(SystemFacts facts)
        {
            var browsers = FindBrowsers();
            // Only presence is recorded here; CheckBrowser calls FindBrowsers again to list the
            // browsers it finds.
            facts.HasBrowser = browsers.Count > 0;
        }

        private static void CollectSecurityFacts(SystemFacts facts)
        {
            try
            {
                var identity = WindowsIdentity.GetCurrent();
                var principal = new WindowsPrincipal(identity);
                // This reflects the running process's token, so an administrator account without
                // elevation usually reads as false.
                facts.IsAdministrator = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                facts.IsAdministrator = false;
            }
        }

        #endregion

        #region Checks

        /// <summary>
        /// The branches are evaluated in a fixed order. Windows 10 Pro at build 19045 returns
        /// Warning, Windows 11 Home returns Fail, and any Server passes before the edition test is
        /// reached.
        /// </summary>
        private static CheckResult CheckOperatingSystem(SystemFacts facts)
        {
            string detail = string.Format("{0}, verzió: {1}, architektúra: {2}", facts.OsCaption, facts.OsVersion, facts.OsArchitecture);
            // Bitness is read from Environment rather than from the collected facts, so it works
            // even when the WMI query failed.
            if (!Environment.Is64BitOperatingSystem)
            {
                return new CheckResult("Rendszer", "Operációs rendszer", CheckStatus.Fail, "32 bites Windows", detail, "A KészletCenterhez 64 bites Windows 10/11 Pro vagy Windows Server javasolt.");
            }
            if (facts.IsServer)
            {
                return new CheckResult("Rendszer", "Operációs rendszer", CheckStatus.Pass, "Windows Server környezet", detail, "Többfelhasználós vagy telephelyes használathoz ez a legerősebb alap.");
            }
            if (!facts.IsWorkstationProOrBetter)
            {
                return new CheckResult("Rendszer", "Operációs rendszer", CheckStatus.Fail, "Nem Pro/Enterprise kiadásnak tűnik", detail, "A honlapon szereplő gépigény Windows 10/11 Pro vagy Windows Server rendszert jelöl meg.");
            }
            if (!facts.IsWindows11OrServer)
            {
                return new CheckResult("Rendszer", "Operációs rendszer", CheckStatus.Warning, "Windows 10 Pro alkalmas pilotra", detail, "Üzemi használathoz Windows 11 Pro vagy Windows Server javasolt.");
            }
            return new CheckResult("Rendszer", "Operációs rendszer", CheckStatus.Pass, "Megfelelő Windows kiadás", detail, "A rendszer megfelel az ajánlott operációs rendszer elvárásnak.");
        }

        private static CheckResult CheckProcessor(SystemFacts facts)
        {
            string detail = string.Format("{0}; fizikai mag: {1}, logikai szál: {2}", facts.CpuName, facts.CpuPhysicalCores, facts.CpuLogicalProcessors);
            // The 8-core and 4-core tiers both pass and differ only in wording; the 8-core
            // threshold matters again in DetermineProfile.
            if (facts.CpuPhysicalCores >= 8) return new CheckResult("Hardver", "Processzor", CheckStatus.Pass, "8 vagy több CPU mag", detail, "Több felhasználóhoz/telephelyhez is jó alap.");
            if (facts.CpuPhysicalCores >= 4) return new CheckResult("Hardver", "Processzor", CheckStatus.Pass, "Legalább 4 CPU mag", detail, "Pilot és általános üzemi használathoz megfelelő.");
            return new CheckResult("Hardver", "Processzor", CheckStatus.Fail, "4 magnál kevesebb CPU", detail, "Legalább 4 magos processzor javasolt.");
        }

        private static CheckResult CheckMemory(SystemFacts facts)
        {
            string detail = string.Format(CultureInfo.InvariantCulture, "Memória: {0:0.0} GB", facts.RamGb);
            // RamGb has already been rounded up, so a machine reporting about 15.8 GiB reads as 16
            // and passes the 16 GB tier.
            if (facts.RamGb >= 32) return new CheckResult("Hardver", "Memória", CheckStatus.Pass, "32 GB vagy több RAM", detail, "Több felhasználóhoz/telephelyhez is megfelelő.");
            if (facts.RamGb >= 16) return new CheckResult("Hardver", "Memória", CheckStatus.Pass, "16 GB vagy több RAM", detail, "Ajánlott üzemi használathoz megfelelő.");
            if (facts.RamGb >= 8) return new CheckResult("Hardver", "Memória", CheckStatus.Warning, "8 GB RAM", detail, "Pilot/kisebb használathoz elég lehet, üzemi használathoz 16 GB javasolt.");
            return new CheckResult("Hardver", "Memória", CheckStatus.Fail, "8 GB alatti RAM", detail, "Legalább 8 GB RAM szükséges, ajánlott üzemi használathoz 16 GB.");
        }

        private static CheckResult CheckStorageType(SystemFacts facts)
        {
            string detail = facts.StorageSummary;
            // Flags and summary text are both consulted. A summary line mentioning NVMe or SSD
            // passes even if neither flag was set.
            bool nvme = facts.HasNvme || detail.IndexOf("NVMe", StringComparison.OrdinalIgnoreCase) >= 0;
            bool ssd = facts.HasSsd || detail.IndexOf("SSD", StringComparison.OrdinalIgnoreCase) >= 0;
            if (nvme) return new CheckResult("Hardver", "Tárhely típusa", CheckStatus.Pass, "NVMe tárhely észlelve", detail, "Ez megfelel a legerősebb ajánlási szintnek.");
            if (ssd) return new CheckResult("Hardver", "Tárhely típusa", CheckStatus.Pass, "SSD tárhely észlelve", detail, "A honlapon szereplő SSD elvárás teljesül.");
            // Reaching this line means no SSD or NVMe keyword was found. Here the fallback message
            // from CollectStorage downgrades the result to Warning instead of Fail.
            if (detail.IndexOf("Nem sikerült", StringComparison.OrdinalIgnoreCase) >= 0)
                return new CheckResult("Hardver", "Tárhely típusa", CheckStatus.Warning, "A lemeztípus nem ellenőrizhető biztosan", detail, "Ellenőrizd kézzel, hogy a rendszermeghajtó SSD vagy NVMe legyen.");
            return new CheckResult("Hardver", "Tárhely típusa", CheckStatus.Fail, "Nem látszik SSD/NVMe tárhely", detail, "A KészletCenterhez SSD tárhely javasolt.");
        }

        private static CheckResult CheckStorageSpace(SystemFacts facts)
        {
            string detail = string.Format(CultureInfo.InvariantCulture, "Rendszermeghajtó: {0:0.0} GB szabad / {1:0.0} GB összes", facts.SystemDriveFreeGb, facts.SystemDriveTotalGb);
            // Thresholds are in binary GB. For example, 15.3 GB free falls between 10 and 20 and
            // yields Warning; 9.9 GB yields Fail.
            if (facts.SystemDriveFreeGb >= 20) return new CheckResult("Hardver", "Szabad tárhely", CheckStatus.Pass, "Legalább 20 GB szabad hely", detail, "A telepítéshez, naplózáshoz és mentésekhez megfelelő tartalék van.");
            if (facts.SystemDriveFreeGb >= 10) return new CheckResult("Hardver", "Szabad tárhely", CheckStatus.Warning, "10-20 GB közötti szabad hely", detail, "Telepítéshez elég lehet, de mentésekhez érdemes több helyet biztosítani.");
            return new CheckResult("Hardver", "Szabad tárhely", CheckStatus.Fail, "Kevés szabad tárhely", detail, "Legalább 10 GB, üzemi használathoz inkább 20 GB vagy több szabad hely javasolt.");
        }

        private static CheckResult CheckNetwork(SystemFacts facts)
        {
            string detail = string.Format("Privát hálózati IP: {0}; vezetékes LAN: {1}; Wi-Fi: {2}", YesNo(facts.HasPrivateNetwork), YesNo(facts.HasEthernet), YesNo(facts.HasWifi));
            // Without a private IPv4 address the check fails even if wired LAN is present. With
            // one, any result other than Pass comes out as the Wi-Fi-only Warning, including cases
            // where neither interface flag was set.
            if (!facts.HasPrivateNetwork) return new CheckResult("Hálózat", "Belső hálózat", CheckStatus.Fail, "Nem látszik aktív privát hálózati kapcsolat", detail, "A KészletCenter helyi hálózati eléréséhez stabil belső hálózat szükséges.");
            if (facts.HasEthernet) return new CheckResult("Hálózat", "Belső hálózat", CheckStatus.Pass, "Aktív belső hálózat, vezetékes LAN észlelve", detail, "Ez a stabil helyi használathoz jó alap.");
            return new CheckResult("Hálózat", "Belső hálózat", CheckStatus.Warning, "Aktív belső hálózat, de csak Wi-Fi látszik", detail, "Szerver gépnek lehetőleg vezetékes LAN kapcsolatot adj.");
        }

        private static CheckResult CheckFixedIp(SystemFacts facts)
        {
            string detail = string.Format("Fix privát IP észlelve: {0}", YesNo(facts.HasFixedPrivateIp));
            // This check can only Pass or warn; a missing fixed address never produces Fail.
            if (facts.HasFixedPrivateIp) return new CheckResult("Hálózat", "Fix belső IP", CheckStatus.Pass, "Fix belső IP valószínűsíthető", detail, "Több felhasználó és helyi HTTPS esetén előnyös.");
            return new CheckResult("Hálózat", "Fix belső IP", CheckStatus.Warning, "DHCP vagy nem igazolható fix IP", detail, "Több felhasználóhoz, mobilos eléréshez és helyi HTTPS-hez rendszergazdával egyeztetett fix IP javasolt.");
        }

        private static CheckResult CheckBrowser(SystemFacts facts)
        {
            // The detail lists each browser found together with the path where it was found.
            var browsers = FindBrowsers();
            string detail = browsers.Count > 0 ? string.Join("; ", browsers.ToArray()) : "Nem találtam Edge/Chrome/Firefox telepítést.";
            if (browsers.Count > 0)
                return new CheckResult("Szoftver", "Böngésző", CheckStatus.Pass, "Modern böngésző elérhető", detail, "A felhasználók belső hálózaton böngészőből tudják használni a programot.");
            return new CheckResult("Szoftver", "Böngésző", CheckStatus.Warning, "Nem találtam modern böngészőt", detail, "Telepíts vagy engedélyezz Microsoft Edge, Chrome vagy Firefox böngészőt.");
        }

        private static CheckResult CheckAdminRights(SystemFacts facts)
        {
            // The result is at worst Warning, so running without elevation costs points but never
            // fails the scan.
            if (facts.IsAdministrator)
                return new CheckResult("Jogosultság", "Rendszergazdai jogosultság", CheckStatus.Pass, "A felmérő emelt jogosultsággal fut", "Az aktuális folyamat rendszergazdai jogosultságú.", "A telepítő is rendszergazdai jogosultságot kér.");
            return new CheckResult("Jogosultság", "Rendszergazdai jogosultság", CheckStatus.Warning, "A felmérő nem rendszergazdaként fut", "A legtöbb ellenőrzés így is működik, de telepítéshez admin jogosultság kell.", "Telepítéskor rendszergazdai jóváhagyás szükséges.");
        }

        private static CheckResult CheckProgramDataWrite()
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            if (string.IsNullOrWhiteSpace(root)) root = Environment.GetEnvironmentVariable("ProgramData") ?? "C:\\ProgramData";
            string dir = Path.Combine(root, "AlsaViaReadinessProbe");
            string file = Path.Combine(dir, "write-test.txt");
            try
            {
                // The probe creates the folder, writes a small file and deletes it. Success means
                // the current process can create and remove files there.
                Directory.CreateDirectory(dir);
                File.WriteAllText(file, "AlsaVia readiness write test " + DateTime.Now.ToString("s"), Encoding.UTF8);
                File.Delete(file);
                // If the folder cannot be removed, for example because it holds other files, it is
                // simply left behind and the check still passes.
                try { Directory.Delete(dir); } catch { }
                return new CheckResult("Jogosultság", "ProgramData írhatóság", CheckStatus.Pass, "ProgramData írható", root, "A KészletCenter futási adatai a ProgramData alá kerülnek.");
            }
            catch (Exception ex)
            {
                // Any failure in creating, writing or deleting gives Warning with the exception
                // message as detail.
                return new CheckResult("Jogosultság", "ProgramData írhatóság", CheckStatus.Warning, "Nem sikerült próbaírást végezni", ex.Message, "Telepítéskor rendszergazdai jogosultsággal a telepítő létrehozza a szükséges mappákat.");
            }
        }

        private static CheckResult CheckPortAvailability(int port, string name)
        {
            try
            {
                var listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
                listener.Stop();
                return new CheckResult("Hálózat", name, CheckStatus.Pass, "A port szabadnak tűnik", "Port: " + port.ToString(CultureInfo.InvariantCulture), "Alapértelmezett beállítással használható.");
            }
            catch (Exception ex)
            {
                return new CheckResult("Hálózat", name, CheckStatus.Warning, "A port foglalt vagy nem nyitható", "Port: " + port.ToString(CultureInfo.InvariantCulture) + "; " + ex.Message, "A port átállítható, de telepítés előtt érdemes egyeztetni.");
            }
        }

        private static CheckResult CheckFirewallService()
        {
            try
            {
                // The firewall service is found by its service name. If it is absent or not
                // running, the result is Warning, never Fail.
                var svc = ServiceController.GetServices().FirstOrDefault(item => string.Equals(item.ServiceName, "MpsSvc", StringComparison.OrdinalIgnoreCase));
                if (svc == null) return new CheckResult("Biztonság", "Windows tűzfal", CheckStatus.Warning, "A Windows tűzfal szolgáltatás nem található", "", "A belső hálózati eléréshez tűzfalszabály egyeztetés lehet szükséges.");
                if (svc.Status == ServiceControllerStatus.Running)
                    return new CheckResult("Biztonság", "Windows tűzfal", CheckStatus.Pass, "A Windows tűzfal szolgáltatás fut", svc.DisplayName, "Telepítéskor vagy üzembe helyezéskor a szükséges portokat engedélyezni kell.");
                return new CheckResult("Biztonság", "Windows tűzfal", CheckStatus.Warning, "A Windows tűzfal szolgáltatás nem fut", svc.DisplayName + " - " + svc.Status.ToString(), "Rendszergazdával egyeztetni kell a hálózati elérést.");
            }
            catch (Exception ex)
            {
                return new CheckResult("Biztonság", "Windows tűzfal", CheckStatus.Warning, "Nem sikerült ellenőrizni", ex.Message, "Rendszergazdával egyeztetni kell a hálózati elérést.");
            }
        }

        private static CheckResult CheckBackupEvidence()
        {
            try
            {
                // Matching is by substring against the lower-cased service name plus display name.
                // A service is listed whatever its status, running or stopped.
                string[] keywords = new[] { "backup", "veeam", "acronis", "macrium", "synology", "qnap", "wbengine", "sdrsvc" };
                var foundServices = new List<string>();
                foreach (var svc in ServiceController.GetServices())
                {
                    string combined = (svc.ServiceName + " " + svc.DisplayName).ToLowerInvariant();
                    foreach (string keyword in keywords)
                    {
                        if (combined.IndexOf(keyword, StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            foundServices.Add(svc.DisplayName + " (" + svc.Status + ")");
                            // Stops after the first matching keyword, so each service is listed at
                            // most once even if it matches several keywords.
                            break;
                        }
                    }
                }

                // Even a match only warns, and the detail shows at most the first six services
                // found.
                if (foundServices.Count > 0)
                    return new CheckResult("Üzemeltetés", "Rendszeres mentés", CheckStatus.Warning, "Mentési szolgáltatás nyoma látszik, de a mentés ténye nem bizonyított", string.Join("; ", foundServices.Take(6).ToArray()), "Ellenőrizd, hogy a KészletCenter adatbázis és csatolmányok rendszeresen mentésre kerüljenek.");
            }
            catch
            {
            }

            // This result is used both when no service matches and when the service enumeration
            // throws.
            return new CheckResult(
                "Üzemeltetés",
                "Rendszeres mentés",
                CheckStatus.Warning,
                "Automatikusan nem igazolható",
                "A Windows API alapján nem találtam egyértelmű mentési bizonyítékot.",
                "Üzemi használathoz rendszeres, visszaállítással is tesztelt mentés szükséges.");
        }

        private static CheckResult CheckBundledDependencies()
        {
            string detail = "A KészletCenter telepítője saját Node.js futtatókörnyezetet csomagol. Külső Node.js telepítés nem előfeltétel. A Windows Script Host és PowerShell megléte az indító/karbantartó scriptekhez hasznos.";
            bool wsh = File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "wscript.exe"));
            bool powershell = File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "WindowsPowerShell\\v1.0\\powershell.exe"));
            // The result passes only when both wscript.exe and powershell.exe exist in the system
            // folder; either one missing gives Warning.
            CheckStatus status = wsh && powershell ? CheckStatus.Pass : CheckStatus.Warning;
            string result = wsh && powershell ? "Alap Windows segédprogramok elérhetők" : "Egyes Windows segédprogramok nem látszanak";
            return new CheckResult("Szoftver", "Segédprogramok és függőségek", status, result, detail, "Külső Node.js telepítést nem kell külön kérni az ügyféltől.");
        }

        #endregion

        private static string DetermineProfile(SystemFacts facts)
        {
            // The tiers are nested: each requires the one below it. For example, Windows 11 Pro,
            // 64-bit, 6 cores, 16 GB, SSD and a private network reach "recommended". Adding
            // Server, 8 or more cores, 32 GB, NVMe and a fixed private IP would reach "high".
            bool modern = facts.IsWorkstationProOrBetter && Environment.Is64BitOperatingSystem && facts.CpuPhysicalCores >= 4 && facts.RamGb >= 8 && facts.HasSsd && facts.HasPrivateNetwork;
            bool recommended = modern && facts.IsWindows11OrServer && facts.RamGb >= 16;
            bool high = recommended && facts.IsServer && facts.CpuPhysicalCores >= 8 && facts.RamGb >= 32 && facts.HasNvme && facts.HasFixedPrivateIp;
            // The tiers are tested from the highest down, so the first one that holds is returned.
            if (high) return "Több felhasználó / telephely szint";
            if (recommended) return "Ajánlott üzemi használat";
            if (modern) return "Pilot / kisebb használat";
            return "Nem éri el a minimális ajánlott szintet";
        }

        private static int CalculateScore(List<CheckResult> checks)
        {
            // Each Fail costs 22 points and each Warning 7, clamped at 0. For example, 1 Fail and
            // 3 Warnings give 100 − 22 − 21 = 57; 15 Fails would give −230, which is clamped to 0.
            int score = 100;
            foreach (CheckResult c in checks)
            {
                if (c.Status == CheckStatus.Fail) score -= 22;
                else if (c.Status == CheckStatus.Warning) score -= 7;
            }
            if (score < 0) score = 0;
            return score;
        }

        private static string DetermineOverallStatus(List<CheckResult> checks, string profile)
        {
            int fail = checks.Count(c => c.Status == CheckStatus.Fail);
            int warn = checks.Count(c => c.Status == CheckStatus.Warning);
            // Any Fail outranks any number of Warnings, and a Warning outranks a clean pass.
            if (fail > 0) return "Nem javasolt telepítés előtt javítás nélkül";
            if (warn > 0) return "Alkalmas lehet, egyeztetendő pontokkal";
            return "Alkalmas";
        }

        private static string BuildSummary(string overall, string profile, List<CheckResult> checks)
        {
            // Counts are computed again here rather than passed in, so they always match the same
            // checks list given to DetermineOverallStatus.
            int fail = checks.Count(c => c.Status == CheckStatus.Fail);
            int warn = checks.Count(c => c.Status == CheckStatus.Warning);
            return string.Format("{0}. Elért szint: {1}. Hibák: {2}, figyelmeztetések: {3}.", overall, profile, fail, warn);
        }

        #region Helpers

        private static ManagementObject FirstWmi(string scope, string query)
        {
            using (var searcher = new ManagementObjectSearcher(scope, query))
            {
                // Returns the first row; for an empty result it returns null, and callers test for
                // that before reading.
                foreach (ManagementObject obj in searcher.Get()) return obj;
            }
            return null;
        }

        private static string Value(ManagementBaseObject obj, string name)
        {
            try
            {
                // A null property gives an empty string. Any exception, such as a property the
                // query did not select, is also turned into an empty string.
                object value = obj[name];
                return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            catch
            {
                return "";
            }
        }

        private static int ToInt(string value)
        {
            int result;
            // An empty or unparsable text gives 0, so a missing number reads as 0 rather than
            // throwing.
            return int.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        private static double ToDouble(string value)
        {
            double result;
            // Like ToInt, this returns 0 on failure. Callers turn byte counts into GB, so a failed
            // parse shows as 0 GB.
            return double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        private static bool IsPrivateIPv4(IPAddress address)
        {
            byte[] b = address.GetAddressBytes();
            // Only 4-byte (IPv4) addresses qualify; an IPv6 address always returns false.
            if (b.Length != 4) return false;
            if (b[0] == 10) return true;
            if (b[0] == 172 && b[1] >= 16 && b[1] <= 31) return true;
            if (b[0] == 192 && b[1] == 168) return true;
            return false;
        }

        private static string YesNo(bool value)
        {
            return value ? "igen" : "nem";
        }

        /// <summary>
        /// Edge, Chrome and Firefox are checked in that order. Each can appear at most once, and
        /// the list order is the order shown in the report detail.
        /// </summary>
        private static List<string> FindBrowsers()
        {
            var result = new List<string>();
            AddBrowserIfExists(result, "Microsoft Edge", "msedge.exe", new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Microsoft\Edge\Application\msedge.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Microsoft\Edge\Application\msedge.exe")
            });
            AddBrowserIfExists(result, "Google Chrome", "chrome.exe", new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Google\Chrome\Application\chrome.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Google\Chrome\Application\chrome.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Google\Chrome\Application\chrome.exe")
            });
            AddBrowserIfExists(result, "Mozilla Firefox", "firefox.exe", new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), @"Mozilla Firefox\firefox.exe"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"Mozilla Firefox\firefox.exe")
            });
            return result;
        }

        private static void AddBrowserIfExists(List<string> result, string displayName, string exeName, string[] paths)
        {
            // The App Paths registry entry is preferred, but only if the file it points to exists.
            // Otherwise the listed install paths are tried in order and the first existing one
            // wins.
            string appPath = GetAppPath(exeName);
            if (!string.IsNullOrEmpty(appPath) && File.Exists(appPath))
            {
                result.Add(displayName + " (" + appPath + ")");
                return;
            }
            foreach (string path in paths)
            {
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    result.Add(displayName + " (" + path + ")");
                    break;
                }
            }
        }

        private static string GetAppPath(string exeName)
        {
            // Keys are tried in order: native HKLM, native HKCU, then HKLM and HKCU under
            // WOW6432Node. The first non-empty default value wins; if none is found, an empty
            // string is returned.
            string key = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + exeName;
            string[] keys = new[] { key, @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\App Paths\" + exeName };
            foreach (string subKey in keys)
            {
                string value = RegistryValue(Microsoft.Win32.Registry.LocalMachine, subKey);
                if (!string.IsNullOrEmpty(value)) return value;
                value = RegistryValue(Microsoft.Win32.Registry.CurrentUser, subKey);
                if (!string.IsNullOrEmpty(value)) return value;
            }
            return "";
        }

        private static string RegistryValue(Microsoft.Win32.RegistryKey root, string path)
        {
            try
            {
                using (var key = root.OpenSubKey(path))
                {
                    if (key == null) return "";
                    // Reads the key's unnamed default value, where App Paths stores the executable
                    // path.
                    object value = key.GetValue("");
                    return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            catch
            {
                return "";
            }
        }

        #endregion
    }
}

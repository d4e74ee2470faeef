/*
 * Runs either a headless report export or the interactive app, chosen by the command-line
 * arguments. It also loads PdfSharp from an embedded resource, and it defines the shared palette
 * and the data types that carry a scan's results. With "--export-report" the scan result is
 * written to disk and becomes an exit code. Otherwise the EULA dialog must be accepted before the
 * main window runs. The resolver is hooked up before anything else in Main, so any later request
 * for PdfSharp can be met from the executable's own resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace AlsaVia.ReadinessChecker
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            // Registered before any other work, so a PdfSharp load triggered by the export or the
            // UI can be resolved.
            EmbeddedAssemblyLoader.Register();

            // Needs at least two arguments, with the flag matched case-insensitively; any
            // arguments after the path are ignored.
            if (args.Length >= 2 && string.Equals(args[0], "--export-report", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var report = ReadinessScanner.Scan();
                    // The ".pdf" test ignores case, so "Report.PDF" also produces a PDF. Any other
                    // extension produces text plus a JSON file beside it, e.g. "out/report.txt"
                    // gives "out/report.txt" and "out/report.json".
                    if (string.Equals(Path.GetExtension(args[1]), ".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        ReportWriters.WritePdf(args[1], report);
                    }
                    else
                    {
                        ReportWriters.WriteText(args[1], report);
                        // For a path with no extension, ChangeExtension appends one, so "report"
                        // yields "report.json".
                        var jsonPath = Path.ChangeExtension(args[1], ".json");
                        ReportWriters.WriteJson(jsonPath, report);
                    }
                    // Exit code 2 means at least one check has status Fail. Warnings alone still
                    // return 0.
                    return report.HasFail ? 2 : 0;
                }
                catch
                {
                    // Every exception from the scan or the writers becomes exit code 1, with no
                    // message printed.
                    return 1;
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Any result other than OK, including closing the dialog, ends the program with exit
            // code 0. The dialog is disposed before the main form starts.
            using (var eulaForm = new EulaForm())
            {
                if (eulaForm.ShowDialog() != DialogResult.OK) return 0;
            }
            Application.Run(new MainForm());
            return 0;
        }
    }

    /// <summary>
    /// Serves one dependency, PdfSharp, from bytes embedded in this executable. It only takes
    /// effect for loads that the runtime's normal probing cannot resolve.
    /// </summary>
    internal static class EmbeddedAssemblyLoader
    {
        public static void Register()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveEmbeddedAssembly;
        }

        /// <summary>
        /// Returns null for every other assembly name, so the runtime's usual failure for those
        /// stays unchanged. The resource must be named exactly "PdfSharp.dll" in the manifest.
        /// </summary>
        private static Assembly ResolveEmbeddedAssembly(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name);
            if (!string.Equals(name.Name, "PdfSharp", StringComparison.OrdinalIgnoreCase)) return null;

            var executing = Assembly.GetExecutingAssembly();
            using (var stream = executing.GetManifestResourceStream("PdfSharp.dll"))
            {
                if (stream == null) return null;
                // The buffer is sized from the stream length, so this assumes the resource stream
                // reports its length.
                var data = new byte[stream.Length];
                var offset = 0;
                // Read may return fewer bytes than asked for, so it loops until the buffer is
                // full. It stops early if the stream ends first.
                while (offset < data.Length)
                {
                    var read = stream.Read(data, offset, data.Length - offset);
                    if (read <= 0) break;
                    offset += read;
                }
                return Assembly.Load(data);
            }
        }
    }

    /// <summary>
    /// Colours are held once as System.Drawing values for the WinForms UI. The Pdf overloads
    /// convert them when drawing with PdfSharp.
    /// </summary>
    internal static class BrandPalette
    {
        public static readonly System.Drawing.Color AppBackground = System.Drawing.Color.FromArgb(241, 245, 249);
        public static readonly System.Drawing.Color AppBackgroundSoft = System.Drawing.Color.FromArgb(248, 250, 252);
        public static readonly System.Drawing.Color Header = System.Drawing.Color.FromArgb(11, 17, 32);
        public static readonly System.Drawing.Color HeaderSoft = System.Drawing.Color.FromArgb(13, 20, 36);
        public static readonly System.Drawing.Color HeaderMuted = System.Drawing.Color.FromArgb(203, 213, 225);
        public static readonly System.Drawing.Color Text = System.Drawing.Color.FromArgb(15, 23, 42);
        public static readonly System.Drawing.Color TextMuted = System.Drawing.Color.FromArgb(71, 85, 105);
        public static readonly System.Drawing.Color TextSoft = System.Drawing.Color.FromArgb(100, 116, 139);
        public static readonly System.Drawing.Color Border = System.Drawing.Color.FromArgb(203, 213, 225);
        public static readonly System.Drawing.Color BorderLight = System.Drawing.Color.FromArgb(226, 232, 240);
        public static readonly System.Drawing.Color Surface = System.Drawing.Color.White;
        public static readonly System.Drawing.Color SurfaceTint = System.Drawing.Color.FromArgb(240, 253, 250);
        public static readonly System.Drawing.Color SurfaceTintBorder = System.Drawing.Color.FromArgb(153, 246, 228);
        public static readonly System.Drawing.Color AccentBlue = System.Drawing.Color.FromArgb(110, 168, 255);
        public static readonly System.Drawing.Color AccentBlueSoft = System.Drawing.Color.FromArgb(219, 234, 254);
        public static readonly System.Drawing.Color AccentTeal = System.Drawing.Color.FromArgb(53, 208, 186);
        public static readonly System.Drawing.Color AccentTealSoft = System.Drawing.Color.FromArgb(204, 251, 241);
        public static readonly System.Drawing.Color TextOnAccent = System.Drawing.Color.FromArgb(6, 16, 29);
        public static readonly System.Drawing.Color UiBackground = System.Drawing.Color.FromArgb(6, 16, 29);
        public static readonly System.Drawing.Color UiBackgroundSoft = System.Drawing.Color.FromArgb(9, 21, 37);
        public static readonly System.Drawing.Color UiPanel = System.Drawing.Color.FromArgb(16, 26, 43);
        public static readonly System.Drawing.Color UiPanelSoft = System.Drawing.Color.FromArgb(24, 36, 56);
        public static readonly System.Drawing.Color UiText = System.Drawing.Color.FromArgb(248, 250, 252);
        public static readonly System.Drawing.Color UiMuted = System.Drawing.Color.FromArgb(184, 196, 214);
        public static readonly System.Drawing.Color UiMuted2 = System.Drawing.Color.FromArgb(127, 141, 163);
        public static readonly System.Drawing.Color UiBorder = System.Drawing.Color.FromArgb(43, 60, 84);
        public static readonly System.Drawing.Color UiBorderSoft = System.Drawing.Color.FromArgb(32, 46, 68);

        public static PdfSharp.Drawing.XColor Pdf(System.Drawing.Color color)
        {
            // Keeps the source colour's own alpha, which is 255 for every colour built here with
            // three components and for White.
            return PdfSharp.Drawing.XColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        public static PdfSharp.Drawing.XColor Pdf(System.Drawing.Color color, int alpha)
        {
            // Replaces the alpha instead of keeping it. For example, Pdf(AccentTeal, 64) gives
            // ARGB (64, 53, 208, 186).
            return PdfSharp.Drawing.XColor.FromArgb(alpha, color.R, color.G, color.B);
        }
    }

    /// <summary>
    /// Outcome of one check; a single Fail makes ScanReport.HasFail true.
    /// </summary>
    internal enum CheckStatus
    {
        Pass,
        Warning,
        Fail
    }

    /// <summary>
    /// Mutable holder for one check's outcome and its explanatory text. The constructor simply
    /// copies its arguments into the public fields.
    /// </summary>
    internal sealed class CheckResult
    {
        public CheckResult(string category, string name, CheckStatus status, string summary, string details, string recommendation)
        {
            Category = category;
            Name = name;
            Status = status;
            Summary = summary;
            Details = details;
            Recommendation = recommendation;
        }

        public string Category;
        public string Name;
        public CheckStatus Status;
        public string Summary;
        public string Details;
        public string Recommendation;
    }

    /// <summary>
    /// Aggregate produced by ReadinessScanner.Scan and consumed by the report writers. HasFail
    /// drives the export's exit code.
    /// </summary>
    internal sealed class ScanReport
    {
        public DateTime CreatedAt;
        public string ProductName;
        public string MachineName;
        public string HighestProfile;
        public string OverallStatus;
        public int Score;
        public string Summary;
        public string WebsiteRequirementsSource;
        public SystemFacts Facts;
        public List<CheckResult> Checks;

        public bool HasFail
        {
            // Re-evaluated on every access. It gives false for an empty list and throws if Checks
            // was never assigned.
            get { return Checks.Any(item => item.Status == CheckStatus.Fail); }
        }
    }

    /// <summary>
    /// String fields start as "" rather than null, while numeric and bool fields keep their zero or
    /// false defaults until a scan fills them in.
    /// </summary>
    internal sealed class SystemFacts
    {
        public string OsCaption = "";
        public string OsVersion = "";
        public string OsArchitecture = "";
        public bool IsServer;
        public bool IsWorkstationProOrBetter;
        public bool IsWindows11OrServer;
        public string CpuName = "";
        public int CpuPhysicalCores;
        public int CpuLogicalProcessors;
        public double RamGb;
        public double SystemDriveFreeGb;
        public double SystemDriveTotalGb;
        public bool HasSsd;
        public bool HasNvme;
        public string StorageSummary = "";
        public bool HasPrivateNetwork;
        public bool HasEthernet;
        public bool HasWifi;
        public bool HasFixedPrivateIp;
        public bool HasBrowser;
        public bool IsAdministrator;
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// The tests share the process environment (WINDOWS_HOST_FILE) and Windows Forms, so they run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlsaVia.ReadinessChecker.Tests
{
    internal static class TestHost
    {
        public static readonly string Exe = Path.GetFullPath(typeof(TestHost).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(item => item.Key == "ReadinessCheckerExe").Value);
        public static readonly string ExampleHost = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Exe), "../../../../stubs/windows11-pro.host"));

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "readiness-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>Scans with the stand-in serving the given host file text; null means no file.</summary>
        public static ScanReport ScanWith(string hostText)
        {
            string path = null;
            if (hostText != null) File.WriteAllText(path = Path.Combine(TempDir(), "host.txt"), hostText);
            Environment.SetEnvironmentVariable("WINDOWS_HOST_FILE", path);
            return ReadinessScanner.Scan();
        }

        public static CheckResult Check(ScanReport report, string name)
        {
            return report.Checks.Single(item => item.Name == name);
        }

        /// <summary>Runs the built exe as a user does (under Mono where the tests run on it) and returns its exit code.</summary>
        public static int RunExe(params string[] args)
        {
            bool mono = Type.GetType("Mono.Runtime") != null;
            string arguments = string.Join(" ", (mono ? new[] { Exe } : new string[0]).Concat(args).Select(item => "\"" + item + "\""));
            var info = new ProcessStartInfo(mono ? "mono" : Exe, arguments) { UseShellExecute = false };
            info.EnvironmentVariables["WINDOWS_HOST_FILE"] = ExampleHost;
            using (var process = Process.Start(info))
            {
                if (!process.WaitForExit(120000)) process.Kill();
                return process.ExitCode;
            }
        }

        public static T Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                var found = child as T ?? Find<T>(child);
                if (found != null) return found;
            }
            return null;
        }
    }
}

using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace AlsaVia.ReadinessChecker.Tests
{
    public class JobTests
    {
        [Fact]
        public void TextExportWritesTheWholeReportWithJsonBeside()
        {
            string dir = TestHost.TempDir();
            // Exporting to out.txt is expected to also leave out.json in the same folder. The JSON
            // is used here to check the text.
            int exitCode = TestHost.RunExe("--export-report", Path.Combine(dir, "out.txt"));

            var json = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(File.ReadAllBytes(Path.Combine(dir, "out.json")), XmlDictionaryReaderQuotas.Max));
            string text = File.ReadAllText(Path.Combine(dir, "out.txt"), Encoding.UTF8);
            var checks = json.Element("Checks").Elements().ToList();
            Assert.Equal(15, checks.Count);
            // The exit code is 2 when any check fails, otherwise 0.
            Assert.Equal(checks.Any(item => item.Element("Status").Value == "Fail") ? 2 : 0, exitCode);
            // These expected values tie the test to the host data the run reads.
            Assert.Equal("Microsoft Windows 11 Pro", json.Element("Facts").Element("OsCaption").Value);
            // A RamGb of 16 comes out as "16" in the JSON via "R". The text report shows the same
            // value as "16.0".
            Assert.Equal("16", json.Element("Facts").Element("RamGb").Value);
            foreach (string field in new[] { "ProductName", "MachineName", "OverallStatus", "HighestProfile", "Summary", "WebsiteRequirementsSource" })
                Assert.Contains(json.Element(field).Value, text);
            Assert.Contains("Pontszám: " + json.Element("Score").Value + "/100", text);
            Assert.Contains("OsCaption: Microsoft Windows 11 Pro", text);
            foreach (var check in checks)
                foreach (string field in new[] { "Category", "Name", "Summary", "Details", "Recommendation" })
                    Assert.Contains(check.Element(field).Value, text);
        }

        [Fact]
        public void PdfExportWritesPagesThroughTheEmbeddedPdfSharp()
        {
            string pdf = Path.Combine(TestHost.TempDir(), "out.pdf");
            int exitCode = TestHost.RunExe("--export-report", pdf);

            Assert.Equal(TestHost.ScanWith(File.ReadAllText(TestHost.ExampleHost)).HasFail ? 2 : 0, exitCode);
            // No PdfSharp.dll may sit beside the executable, so the PDF library must ship inside
            // it.
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(TestHost.Exe), "PdfSharp.dll")));
            string content = Encoding.ASCII.GetString(File.ReadAllBytes(pdf));
            Assert.StartsWith("%PDF-", content);
            // The lookahead skips "/Pages", the page tree. Two or more page objects prove the
            // report runs past its first page.
            Assert.True(Regex.Matches(content, @"/Type\s*/Page(?!s)").Count >= 2);
        }

        [Fact]
        public void JsonEscapesStringsAndKeepsInvariantNumbersUnderAHungarianCulture()
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // hu-HU writes a comma decimal, so a culture leak would show as "15,5". The finally
            // block restores the thread's culture for the other tests.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("hu-HU");
            try
            {
                var report = TestHost.ScanWith(null);
                report.Facts.RamGb = 15.5;
                // The quotes, backslashes, CRLF and tab must all round-trip unchanged.
                report.Checks[0].Details = "\"C:\\Program Files\"\r\n\tvége";
                string path = Path.Combine(TestHost.TempDir(), "out.json");
                ReportWriters.WriteJson(path, report);

                var json = XElement.Load(JsonReaderWriterFactory.CreateJsonReader(File.ReadAllBytes(path), XmlDictionaryReaderQuotas.Max));
                Assert.Equal("15.5", json.Element("Facts").Element("RamGb").Value);
                Assert.Equal(report.Checks[0].Details, json.Element("Checks").Elements().First().Element("Details").Value);
                Assert.Equal(report.CreatedAt.ToString("s", System.Globalization.CultureInfo.InvariantCulture), json.Element("CreatedAt").Value);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData("out.txt")]
        [InlineData("out.pdf")]
        public void ExportIntoAMissingFolderExitsWithOne(string file)
        {
            // Both the text and the PDF export must exit with 1 when the target folder is missing.
            Assert.Equal(1, TestHost.RunExe("--export-report", Path.Combine(TestHost.TempDir(), "missing", file)));
        }

        [Fact]
        public void ConsentDialogAcceptsOnlyOnceTheBoxIsTicked()
        {
            using (var form = new EulaForm())
            using (var timer = new Timer { Interval = 200 })
            {
                var box = TestHost.Find<CheckBox>(form);
                var accept = (Button)form.AcceptButton;
                bool[] enabled = new bool[3];
                timer.Tick += delegate
                {
                    timer.Stop();
                    enabled[0] = accept.Enabled;
                    box.Checked = true;
                    enabled[1] = accept.Enabled;
                    box.Checked = false;
                    enabled[2] = accept.Enabled;
                    box.Checked = true;
                    accept.PerformClick();
                    // If the click did not close the dialog, it is closed here so the test fails
                    // instead of hanging.
                    if (form.DialogResult != DialogResult.OK) form.Close();
                };
                timer.Start();

                Assert.Equal(DialogResult.OK, form.ShowDialog());
                Assert.Equal(new[] { false, true, false }, enabled);
            }
        }

        [Fact]
        public void MainWindowShowsEveryCheckAndSavesThePdf()
        {
            // This must be set before the form is built, because the constructor runs the scan.
            System.Environment.SetEnvironmentVariable("WINDOWS_HOST_FILE", TestHost.ExampleHost);
            using (var form = new MainForm())
            {
                var items = TestHost.Find<ListView>(form).Items.Cast<ListViewItem>().ToList();
                Assert.Equal(15, items.Count);
                Assert.Contains(items, item => item.SubItems[1].Text == "Operációs rendszer" && item.SubItems[2].Text == "Megfelelő" && item.SubItems[3].Text == "Megfelelő Windows kiadás");
                foreach (var item in items)
                {
                    var check = (CheckResult)item.Tag;
                    Assert.Equal(new[] { check.Category, check.Name, ReportWriters.StatusText(check.Status), check.Summary, check.Details, check.Recommendation }, item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text));
                }

                string pdf = Path.Combine(TestHost.TempDir(), "saved.pdf");
                Assert.True(form.SavePdf(pdf));
                Assert.StartsWith("%PDF-", File.ReadAllText(pdf));

                // A failed write opens a message box, which the timer closes, and leaves the window.
                using (var closer = new Timer { Interval = 300 })
                {
                    closer.Tick += delegate
                    {
                        foreach (Form open in Application.OpenForms.Cast<Form>().Where(item => item != form).ToList()) open.Close();
                    };
                    closer.Start();
                    Assert.False(form.SavePdf(Path.Combine(TestHost.TempDir(), "missing", "saved.pdf")));
                }
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace AlsaVia.ReadinessChecker
{
    /// <summary>
    /// Writes a ScanReport as text, JSON or PDF. Every writer lets its exceptions through (a
    /// missing folder, a locked file), so the caller decides how a failed write is told.
    /// </summary>
    internal static class ReportWriters
    {
        /// <summary>
        /// Any status other than Pass or Warning reads as "Hiba". The window, the text and PDF
        /// reports, and the tests all use this text.
        /// </summary>
        public static string StatusText(CheckStatus status)
        {
            return status == CheckStatus.Pass ? "Megfelelő" : status == CheckStatus.Warning ? "Figyelmeztetés" : "Hiba";
        }

        /// <summary>The report's own lines, in the order the text and PDF reports show them.</summary>
        public static List<KeyValuePair<string, string>> Overview(ScanReport report)
        {
            // The order of this list is the order of the lines in the text and PDF reports.
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Termék", report.ProductName),
                new KeyValuePair<string, string>("Gép", report.MachineName),
                new KeyValuePair<string, string>("Időpont", report.CreatedAt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)),
                new KeyValuePair<string, string>("Összesített állapot", report.OverallStatus),
                new KeyValuePair<string, string>("Elért szint", report.HighestProfile),
                new KeyValuePair<string, string>("Pontszám", report.Score.ToString(CultureInfo.InvariantCulture) + "/100"),
                new KeyValuePair<string, string>("Összegzés", report.Summary),
                new KeyValuePair<string, string>("Követelmények forrása", report.WebsiteRequirementsSource)
            };
        }

        /// <summary>Every collected fact under its field name; yes/no in Hungarian, sizes with one decimal.</summary>
        public static List<KeyValuePair<string, string>> Facts(SystemFacts facts)
        {
            var result = new List<KeyValuePair<string, string>>();
            // Only public fields are listed. A property on SystemFacts would not appear here or in
            // the JSON.
            foreach (var field in typeof(SystemFacts).GetFields())
            {
                object value = field.GetValue(facts);
                // Doubles always get one invariant decimal: 16 gives "16.0" and 7.96 gives "8.0".
                // The JSON writes 16 as "16".
                string text = value is bool ? ((bool)value ? "igen" : "nem")
                    : value is double ? ((double)value).ToString("0.0", CultureInfo.InvariantCulture)
                    : Convert.ToString(value, CultureInfo.InvariantCulture);
                result.Add(new KeyValuePair<string, string>(field.Name, text));
            }
            return result;
        }

        public static void WriteText(string path, ScanReport report)
        {
            var text = new StringBuilder();
            text.AppendLine(report.ProductName + " gépigény-felmérés");
            text.AppendLine();
            foreach (var line in Overview(report)) text.AppendLine(line.Key + ": " + line.Value);
            text.AppendLine();
            text.AppendLine("Gépadatok");
            foreach (var line in Facts(report.Facts)) text.AppendLine("  " + line.Key + ": " + line.Value);
            text.AppendLine();
            text.AppendLine("Ellenőrzések");
            foreach (CheckResult check in report.Checks)
            {
                text.AppendLine();
                text.AppendLine("[" + StatusText(check.Status) + "] " + check.Category + " / " + check.Name);
                text.AppendLine("  Összegzés: " + check.Summary);
                text.AppendLine("  Részletek: " + check.Details);
                text.AppendLine("  Javaslat: " + check.Recommendation);
            }
            // The text file gets a UTF-8 byte-order mark. The JSON file below is written without
            // one.
            File.WriteAllText(path, text.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// The whole report under the model's field names; enums by name, dates as ISO 8601 and
        /// numbers in the invariant culture.
        /// </summary>
        public static void WriteJson(string path, ScanReport report)
        {
            var json = new StringBuilder();
            AppendJson(json, report, "");
            json.AppendLine();
            File.WriteAllText(path, json.ToString(), new UTF8Encoding(false));
        }

        /// <summary>
        /// The branch order matters. A string is also IEnumerable, so it must be caught first or it
        /// would be written as an array of characters. Any value that matches no branch is written
        /// as an object of its public fields.
        /// </summary>
        private static void AppendJson(StringBuilder json, object value, string indent)
        {
            string inner = indent + "  ";
            if (value == null) json.Append("null");
            else if (value is string || value is Enum) AppendJsonString(json, value.ToString());
            else if (value is bool) json.Append((bool)value ? "true" : "false");
            else if (value is DateTime) AppendJsonString(json, ((DateTime)value).ToString("s", CultureInfo.InvariantCulture));
            else if (value is double) json.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            else if (value is int) json.Append(((int)value).ToString(CultureInfo.InvariantCulture));
            else if (value is IEnumerable)
            {
                json.Append("[");
                // A comma goes before every element but the first, and each element sits on its
                // own line. An empty collection still closes on a new line at the parent's indent.
                string separator = "";
                foreach (object item in (IEnumerable)value)
                {
                    json.Append(separator).AppendLine().Append(inner);
                    AppendJson(json, item, inner);
                    separator = ",";
                }
                json.AppendLine().Append(indent).Append("]");
            }
            else
            {
                json.Append("{");
                string separator = "";
                foreach (var field in value.GetType().GetFields())
                {
                    json.Append(separator).AppendLine().Append(inner);
                    AppendJsonString(json, field.Name);
                    json.Append(": ");
                    AppendJson(json, field.GetValue(value), inner);
                    separator = ",";
                }
                json.AppendLine().Append(indent).Append("}");
            }
        }

        private static void AppendJsonString(StringBuilder json, string text)
        {
            json.Append('"');
            foreach (char c in text)
            {
                if (c == '"' || c == '\\') json.Append('\\').Append(c);
                else if (c < ' ') json.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                else json.Append(c);
            }
            json.Append('"');
        }

        public static void WritePdf(string path, ScanReport report)
        {
            // The system fonts stay first; the package's bundled font serves only where the
            // platform has none, as off Windows.
            if (GlobalFontSettings.FallbackFontResolver == null)
                GlobalFontSettings.FallbackFontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();

            var document = new PdfDocument();
            document.Info.Title = report.ProductName + " gépigény-felmérés";
            // The cursor's constructor adds the first page, so the header below draws on page one
            // at fixed positions.
            var pdf = new PdfCursor(document);

            // The dark band is 92 high and the teal stripe runs from 92 to 95. Content starts at
            // 115, below both.
            pdf.Gfx.DrawRectangle(new XSolidBrush(BrandPalette.Pdf(BrandPalette.Header)), 0, 0, pdf.PageWidth, 92);
            pdf.Gfx.DrawRectangle(new XSolidBrush(BrandPalette.Pdf(BrandPalette.AccentTeal)), 0, 92, pdf.PageWidth, 3);
            pdf.Gfx.DrawString(report.ProductName + " gépigény-felmérés", PdfCursor.Font(20, true), new XSolidBrush(BrandPalette.Pdf(BrandPalette.UiText)), PdfCursor.Margin, 34, XStringFormats.TopLeft);
            pdf.Gfx.DrawString(report.MachineName + " - " + report.CreatedAt.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture), PdfCursor.Font(10, false), new XSolidBrush(BrandPalette.Pdf(BrandPalette.HeaderMuted)), PdfCursor.Margin, 64, XStringFormats.TopLeft);
            pdf.Y = 115;

            pdf.Write(report.OverallStatus, 14, true, BrandPalette.Text, 0);
            foreach (var line in Overview(report)) pdf.Write(line.Key + ": " + line.Value, 10, false, BrandPalette.TextMuted, 0);

            pdf.Section("Gépadatok");
            foreach (var line in Facts(report.Facts)) pdf.Write(line.Key + ": " + line.Value, 9, false, BrandPalette.TextMuted, 0);

            pdf.Section("Ellenőrzések");
            foreach (CheckResult check in report.Checks)
            {
                // This reserves room for the pill and the title line together. Otherwise the
                // title's own page break could move it to the next page and leave the pill behind.
                pdf.Need(60);
                var colour = check.Status == CheckStatus.Pass ? BrandPalette.AccentTeal : check.Status == CheckStatus.Warning ? BrandPalette.AccentBlue : BrandPalette.Header;
                var pill = new XRect(PdfCursor.Margin, pdf.Y, 92, 16);
                pdf.Gfx.DrawRoundedRectangle(new XSolidBrush(BrandPalette.Pdf(colour)), pill, new XSize(8, 8));
                pdf.Gfx.DrawString(StatusText(check.Status), PdfCursor.Font(8, true), new XSolidBrush(BrandPalette.Pdf(check.Status == CheckStatus.Fail ? BrandPalette.UiText : BrandPalette.TextOnAccent)), pill, XStringFormats.Center);
                // An indent of 100 places the title beside the 92-wide pill, on the same Y.
                pdf.Write(check.Category + " / " + check.Name, 11, true, BrandPalette.Text, 100);
                pdf.Y += 4;
                pdf.Write(check.Summary, 10, false, BrandPalette.Text, 0);
                pdf.Write("Részletek: " + check.Details, 9, false, BrandPalette.TextMuted, 0);
                pdf.Write("Javaslat: " + check.Recommendation, 9, false, BrandPalette.TextSoft, 0);
                // The divider sits 5 below the last line of the check, and the next check starts
                // 12 lower.
                pdf.Gfx.DrawLine(new XPen(BrandPalette.Pdf(BrandPalette.BorderLight), 0.8), PdfCursor.Margin, pdf.Y + 5, pdf.PageWidth - PdfCursor.Margin, pdf.Y + 5);
                pdf.Y += 12;
            }

            document.Save(path);
        }

        /// <summary>
        /// Draws wrapped lines down the page and starts a new page when the next line no longer
        /// fits above the bottom margin.
        /// </summary>
        private sealed class PdfCursor
        {
            /// <summary>
            /// The same 42-point margin applies on all four sides.
            /// </summary>
            public const double Margin = 42;
            private readonly PdfDocument document;
            public XGraphics Gfx;
            public double PageWidth;
            private double pageHeight;
            public double Y;

            public PdfCursor(PdfDocument document)
            {
                this.document = document;
                NewPage();
            }

            public static XFont Font(double size, bool bold)
            {
                return new XFont("Segoe UI", size, bold ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            }

            private void NewPage()
            {
                PdfPage page = document.AddPage();
                Gfx = XGraphics.FromPdfPage(page);
                PageWidth = page.Width.Point;
                pageHeight = page.Height.Point;
                Y = Margin;
            }

            public void Need(double height)
            {
                // This uses a strict comparison. On an 842-high page the limit is 800, so with Y
                // at 790 a 14-high line (10 × 1.4) breaks to a new page.
                if (Y + height > pageHeight - Margin) NewPage();
            }

            public void Section(string title)
            {
                Y += 12;
                // Reserving 40 keeps the heading off the bottom of a page, apart from its first
                // lines.
                Need(40);
                Write(title, 13, true, BrandPalette.Text, 0);
                // The rule is drawn just under the heading's last line.
                Gfx.DrawLine(new XPen(BrandPalette.Pdf(BrandPalette.AccentTeal), 1.5), Margin, Y + 1, PageWidth - Margin, Y + 1);
                Y += 8;
            }

            public void Write(string text, double size, bool bold, System.Drawing.Color colour, double indent)
            {
                XFont font = Font(size, bold);
                var brush = new XSolidBrush(BrandPalette.Pdf(colour));
                // A 10-point line is 14 high.
                double lineHeight = size * 1.4;
                // Null or empty text still yields one empty line, so it advances Y by one line
                // height.
                foreach (string line in Wrap(text ?? "", font, PageWidth - 2 * Margin - indent))
                {
                    Need(lineHeight);
                    Gfx.DrawString(line, font, brush, Margin + indent, Y, XStringFormats.TopLeft);
                    Y += lineHeight;
                }
            }

            /// <summary>Breaks at spaces; a single word wider than the line is cut where it fills it.</summary>
            private IEnumerable<string> Wrap(string text, XFont font, double width)
            {
                // CRLF is folded to LF so no stray CR is drawn. Each paragraph starts a new line,
                // and an empty paragraph leaves a blank line.
                foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
                {
                    string line = "";
                    foreach (string word in paragraph.Split(' '))
                    {
                        string candidate = line.Length == 0 ? word : line + " " + word;
                        // The line.Length check always places the first word of a line, even one
                        // wider than the width; the loop below cuts it.
                        if (line.Length > 0 && Gfx.MeasureString(candidate, font).Width > width)
                        {
                            yield return line;
                            candidate = word;
                        }
                        line = candidate;
                        // The cut never goes below 1, so every pass shortens the line. A single
                        // character wider than the width is emitted on its own, and the loop ends
                        // there.
                        while (line.Length > 1 && Gfx.MeasureString(line, font).Width > width)
                        {
                            int cut = line.Length - 1;
                            while (cut > 1 && Gfx.MeasureString(line.Substring(0, cut), font).Width > width) cut--;
                            yield return line.Substring(0, cut);
                            // The remainder stays open as the current line, so the next word can
                            // join it.
                            line = line.Substring(cut);
                        }
                    }
                    yield return line;
                }
            }
        }
    }
}

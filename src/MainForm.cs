using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlsaVia.ReadinessChecker
{
    /// <summary>
    /// Main window: runs the survey once when it is created and shows the overall result with
    /// every check; the selected check's full text is shown below the list.
    /// </summary>
    internal sealed class MainForm : Form
    {
        private readonly ScanReport report;

        /// <summary>
        /// The scan runs once here, before any control exists, so every label and row shows the
        /// same report. The window cannot appear until the scan returns.
        /// </summary>
        public MainForm()
        {
            report = ReadinessScanner.Scan();

            Text = "KészletCenter gépigény-felmérő - eredmény";
            StartPosition = FormStartPosition.CenterScreen;
            Width = 1040;
            Height = 720;
            MinimumSize = new Size(820, 560);
            Font = new Font("Segoe UI", 10F);
            BackColor = BrandPalette.UiBackground;

            Panel header = new BrandHeaderPanel();
            header.Dock = DockStyle.Top;
            header.Height = 104;

            BrandLogoBadge logo = new BrandLogoBadge();
            logo.Left = 18;
            logo.Top = 20;
            logo.Width = 58;
            logo.Height = 58;

            Label title = new Label();
            title.Text = report.OverallStatus;
            title.Font = new Font("Segoe UI Semibold", 16F, FontStyle.Bold);
            title.ForeColor = Color.White;
            title.BackColor = Color.Transparent;
            title.Left = 92;
            title.Top = 16;
            title.Height = 34;

            Label subtitle = new Label();
            subtitle.Text = string.Format("Elért szint: {0} · Pontszám: {1}/100 · {2}", report.HighestProfile, report.Score, report.MachineName);
            subtitle.ForeColor = BrandPalette.UiMuted;
            subtitle.BackColor = Color.Transparent;
            subtitle.Left = 94;
            subtitle.Top = 56;
            subtitle.Height = 26;

            header.Controls.Add(logo);
            header.Controls.Add(title);
            header.Controls.Add(subtitle);
            // The labels are kept 20 short of the header's right edge. A 1000-wide header gives
            // the title 888 (1000 - 92 - 20) and the subtitle 886.
            header.Resize += delegate
            {
                title.Width = header.ClientSize.Width - title.Left - 20;
                subtitle.Width = header.ClientSize.Width - subtitle.Left - 20;
            };

            Label summary = new Label();
            summary.Text = report.Summary;
            summary.Dock = DockStyle.Top;
            summary.Height = 44;
            summary.Padding = new Padding(18, 12, 18, 4);
            summary.ForeColor = BrandPalette.UiText;
            summary.BackColor = BrandPalette.UiBackground;

            ListView checks = new ListView();
            checks.View = View.Details;
            checks.FullRowSelect = true;
            checks.MultiSelect = false;
            checks.HideSelection = false;
            checks.BorderStyle = BorderStyle.None;
            checks.BackColor = BrandPalette.UiPanel;
            checks.ForeColor = BrandPalette.UiText;
            checks.Dock = DockStyle.Fill;
            checks.Columns.Add("Kategória", 110);
            checks.Columns.Add("Ellenőrzés", 190);
            checks.Columns.Add("Állapot", 120);
            checks.Columns.Add("Összegzés", 260);
            checks.Columns.Add("Részletek", 220);
            checks.Columns.Add("Javaslat", 260);
            foreach (CheckResult check in report.Checks)
            {
                // The cell order must match the six columns above. Index 2 is the status cell,
                // which the next lines style, and the tests compare the cells in this order.
                var item = new ListViewItem(new[] { check.Category, check.Name, ReportWriters.StatusText(check.Status), check.Summary, check.Details, check.Recommendation });
                item.Tag = check;
                // Without this, WinForms would ignore the colour and font set on the status cell
                // and use the item's style.
                item.UseItemStyleForSubItems = false;
                // Pass is teal and Warning is blue. Any other status keeps the default text colour
                // and is marked by bold type instead.
                item.SubItems[2].ForeColor = check.Status == CheckStatus.Pass ? BrandPalette.AccentTeal : check.Status == CheckStatus.Warning ? BrandPalette.AccentBlue : BrandPalette.UiText;
                item.SubItems[2].Font = new Font("Segoe UI", 10F, check.Status == CheckStatus.Fail ? FontStyle.Bold : FontStyle.Regular);
                checks.Items.Add(item);
            }

            TextBox details = new TextBox();
            details.Multiline = true;
            details.ReadOnly = true;
            details.ScrollBars = ScrollBars.Vertical;
            details.BorderStyle = BorderStyle.FixedSingle;
            details.BackColor = BrandPalette.UiPanelSoft;
            details.ForeColor = BrandPalette.UiMuted;
            details.Dock = DockStyle.Bottom;
            details.Height = 110;
            details.Text = "Válasszon ki egy ellenőrzést a részletek megtekintéséhez.";
            checks.SelectedIndexChanged += delegate
            {
                // The event also fires when the selection is cleared. Returning here keeps the
                // last check's text in the box.
                if (checks.SelectedItems.Count == 0) return;
                // Tag holds the CheckResult stored when the row was built.
                var check = (CheckResult)checks.SelectedItems[0].Tag;
                details.Text = check.Category + " / " + check.Name + " - " + ReportWriters.StatusText(check.Status) + Environment.NewLine
                    + check.Summary + Environment.NewLine
                    + "Részletek: " + check.Details + Environment.NewLine
                    + "Javaslat: " + check.Recommendation;
            };

            Panel contentPanel = new Panel();
            contentPanel.Dock = DockStyle.Fill;
            contentPanel.Padding = new Padding(18, 6, 18, 12);
            contentPanel.BackColor = BrandPalette.UiBackground;
            // Docking goes in reverse order of addition, so the details box claims the bottom edge
            // first and the list fills what remains.
            contentPanel.Controls.Add(checks);
            contentPanel.Controls.Add(details);

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 58;
            buttons.Padding = new Padding(18, 8, 18, 12);
            // With right-to-left flow, the save button, added first, sits at the far right and the
            // close button sits to its left.
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.BackColor = BrandPalette.UiBackground;

            Button saveButton = new Button();
            saveButton.Text = "Mentés PDF-be";
            saveButton.Width = 170;
            saveButton.Height = 34;
            saveButton.BackColor = BrandPalette.AccentTeal;
            saveButton.ForeColor = BrandPalette.TextOnAccent;
            saveButton.FlatStyle = FlatStyle.Flat;
            saveButton.FlatAppearance.BorderSize = 0;
            saveButton.Click += delegate { AskAndSavePdf(); };

            Button closeButton = new Button();
            closeButton.Text = "Bezárás";
            closeButton.Width = 110;
            closeButton.Height = 34;
            closeButton.BackColor = BrandPalette.UiPanelSoft;
            closeButton.ForeColor = BrandPalette.UiText;
            closeButton.FlatStyle = FlatStyle.Flat;
            closeButton.FlatAppearance.BorderColor = BrandPalette.UiBorder;
            closeButton.FlatAppearance.BorderSize = 1;
            closeButton.Click += delegate { Close(); };

            buttons.Controls.Add(saveButton);
            buttons.Controls.Add(closeButton);

            // As in the consent dialog, the edges are claimed in reverse order of addition.
            Controls.Add(contentPanel);
            Controls.Add(buttons);
            Controls.Add(summary);
            // The header is added last so it takes the top edge before the summary, which leaves
            // the summary directly below it.
            Controls.Add(header);
            // Escape triggers the close button.
            CancelButton = closeButton;
        }

        private void AskAndSavePdf()
        {
            using (var dialog = new SaveFileDialog())
            {
                dialog.Title = "Jelentés mentése PDF-be";
                dialog.Filter = "PDF dokumentum (*.pdf)|*.pdf";
                dialog.DefaultExt = "pdf";
                // DefaultExt adds ".pdf" if the user types a name without an extension.
                dialog.FileName = "KeszletCenter-gepigeny-" + report.MachineName + ".pdf";
                // Cancelling the dialog writes nothing.
                if (dialog.ShowDialog(this) == DialogResult.OK) SavePdf(dialog.FileName);
            }
        }

        /// <summary>
        /// Writes the report as PDF; a failed write is told in a message box and leaves the window
        /// open. Returns whether the file was written.
        /// </summary>
        internal bool SavePdf(string path)
        {
            // The tests call this directly, without the dialog. Any exception from the writer,
            // including one from the file system, is caught here.
            try
            {
                ReportWriters.WritePdf(path, report);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "A jelentés mentése nem sikerült." + Environment.NewLine + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }
    }
}

/*
 * Shows a consent dialog with a read-only, formatted disclosure text, and lets it close with
 * DialogResult.OK only through an accept button that stays disabled until the consent checkbox is
 * ticked. The constructor builds a header, the text area and a bottom panel holding the checkbox
 * and buttons. The text comes from GetEulaText, split into lines by GetEulaLines and loaded into
 * the RichTextBox. FormatEulaText then styles it by searching for known heading strings with
 * FormatEulaLine. The text must be loaded before it is formatted, because the search runs over the
 * box's current content.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlsaVia.ReadinessChecker
{
    internal sealed class EulaForm : Form
    {
        /// <summary>
        /// Both are fields rather than locals because the CheckedChanged handler reads and writes
        /// them after the constructor has finished.
        /// </summary>
        private readonly CheckBox acceptCheckBox;
        private readonly Button acceptButton;

        public EulaForm()
        {
            Text = "KészletCenter gépigény-felmérő - hozzájárulás";
            StartPosition = FormStartPosition.CenterScreen;
            Width = 760;
            Height = 620;
            MinimumSize = new Size(680, 520);
            Font = new Font("Segoe UI", 10F);
            BackColor = BrandPalette.UiBackground;

            Panel header = new BrandHeaderPanel();
            header.Dock = DockStyle.Top;
            header.Height = 104;
            header.Padding = new Padding(18, 14, 18, 10);

            BrandLogoBadge logo = new BrandLogoBadge();
            logo.Left = 18;
            logo.Top = 20;
            logo.Width = 58;
            logo.Height = 58;

            Label title = new Label();
            title.Text = "KészletCenter gépigény-felmérő";
            title.Font = new Font("Segoe UI Semibold", 18F, FontStyle.Bold);
            title.ForeColor = Color.White;
            title.BackColor = Color.Transparent;
            title.Left = 92;
            title.Top = 18;
            title.Width = 610;
            title.Height = 36;

            Label subtitle = new Label();
            subtitle.Text = "A folytatáshoz kérjük, fogadja el az adatgyűjtési és felhasználási nyilatkozatot.";
            subtitle.Left = 94;
            subtitle.Top = 58;
            subtitle.Width = 610;
            subtitle.Height = 26;
            subtitle.ForeColor = BrandPalette.UiMuted;
            subtitle.BackColor = Color.Transparent;

            header.Controls.Add(logo);
            header.Controls.Add(title);
            header.Controls.Add(subtitle);
            // Keeps both labels stretched to the header width less a 20 px right margin. For
            // example, a client width of 744 gives the title 744 - 92 - 20 = 632. Until the first
            // resize they keep their fixed 610 width.
            header.Resize += delegate
            {
                title.Width = header.ClientSize.Width - title.Left - 20;
                subtitle.Width = header.ClientSize.Width - subtitle.Left - 20;
            };

            RichTextBox box = new RichTextBox();
            box.Multiline = true;
            box.ReadOnly = true;
            box.ScrollBars = RichTextBoxScrollBars.Vertical;
            box.BorderStyle = BorderStyle.FixedSingle;
            box.Font = new Font("Segoe UI", 10F);
            box.BackColor = BrandPalette.UiPanel;
            box.ForeColor = BrandPalette.UiMuted;
            box.WordWrap = true;
            box.DetectUrls = false;
            // This has to run before FormatEulaText, since formatting finds its spans by searching
            // the text already in the box.
            box.Lines = GetEulaLines();
            FormatEulaText(box);
            box.Dock = DockStyle.Fill;
            box.Margin = new Padding(18);

            Panel bottom = new Panel();
            bottom.Dock = DockStyle.Bottom;
            bottom.Height = 108;
            bottom.Padding = new Padding(18, 10, 18, 16);
            bottom.BackColor = BrandPalette.UiBackground;

            acceptCheckBox = new CheckBox();
            acceptCheckBox.Text = "Elfogadom a nyilatkozatot, és hozzájárulok a gépadatok helyi felméréséhez.";
            acceptCheckBox.ForeColor = BrandPalette.UiText;
            acceptCheckBox.BackColor = BrandPalette.UiBackground;
            acceptCheckBox.AutoSize = false;
            acceptCheckBox.Height = 36;
            acceptCheckBox.Dock = DockStyle.Top;
            // The handler uses acceptButton, which is only assigned further down. That is fine,
            // because the handler runs only when the user toggles the box, and by then
            // construction is complete.
            acceptCheckBox.CheckedChanged += delegate { acceptButton.Enabled = acceptCheckBox.Checked; };

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 42;
            // Controls flow from the right, so acceptButton, added first, sits rightmost and
            // cancelButton sits to its left.
            buttons.FlowDirection = FlowDirection.RightToLeft;

            acceptButton = new Button();
            acceptButton.Text = "Elfogadom és indítás";
            acceptButton.Width = 170;
            acceptButton.Height = 34;
            // The form starts with no way to return OK. Only ticking acceptCheckBox enables this
            // button, and unticking it disables the button again.
            acceptButton.Enabled = false;
            acceptButton.BackColor = BrandPalette.AccentTeal;
            acceptButton.ForeColor = BrandPalette.TextOnAccent;
            acceptButton.FlatStyle = FlatStyle.Flat;
            acceptButton.FlatAppearance.BorderSize = 0;
            // In a modal dialog, clicking a button with a DialogResult set closes the form and
            // returns that result.
            acceptButton.DialogResult = DialogResult.OK;

            Button cancelButton = new Button();
            cancelButton.Text = "Mégsem";
            cancelButton.Width = 110;
            cancelButton.Height = 34;
            cancelButton.BackColor = BrandPalette.UiPanelSoft;
            cancelButton.ForeColor = BrandPalette.UiText;
            cancelButton.FlatStyle = FlatStyle.Flat;
            cancelButton.FlatAppearance.BorderColor = BrandPalette.UiBorder;
            cancelButton.FlatAppearance.BorderSize = 1;
            cancelButton.DialogResult = DialogResult.Cancel;

            buttons.Controls.Add(acceptButton);
            buttons.Controls.Add(cancelButton);
            // The checkbox docks to the top of the bottom panel and the buttons dock to its
            // bottom, with the panel's padding around both.
            bottom.Controls.Add(acceptCheckBox);
            bottom.Controls.Add(buttons);

            Panel contentPanel = new Panel();
            contentPanel.Dock = DockStyle.Fill;
            contentPanel.Padding = new Padding(18, 6, 18, 12);
            contentPanel.BackColor = BrandPalette.UiBackground;
            contentPanel.Controls.Add(box);

            // WinForms docks the most recently added control first. Adding contentPanel before
            // bottom and header therefore lets those two claim their strips, and the Fill panel
            // then takes only the space left between them.
            Controls.Add(contentPanel);
            Controls.Add(bottom);
            Controls.Add(header);
            // Enter triggers acceptButton and Esc triggers cancelButton, the same as clicking
            // them.
            AcceptButton = acceptButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// First resets the whole text to regular muted styling, then overrides the two title lines
        /// and each section heading. Finally it collapses the selection to the start, so no text is
        /// left highlighted.
        /// </summary>
        private static void FormatEulaText(RichTextBox box)
        {
            box.SelectAll();
            box.SelectionFont = new Font("Segoe UI", 10F, FontStyle.Regular);
            box.SelectionColor = BrandPalette.UiMuted;

            FormatEulaLine(box, "KÉSZLETCENTER GÉPIGÉNY-FELMÉRŐ SEGÉDPROGRAM", 12.5F, FontStyle.Bold, BrandPalette.UiText);
            FormatEulaLine(box, "ADATGYŰJTÉSI ÉS FELHASZNÁLÁSI NYILATKOZAT", 11F, FontStyle.Bold, BrandPalette.AccentTeal);

            // Each entry must match a heading in GetEulaText. A string that is not found is
            // skipped without error, so an edited heading silently loses its styling.
            string[] headings = new string[] { "Miről szól ez a program?", "Milyen adatokat ellenőriz?", "Mit nem gyűjt a program?", "Mire használható a jelentés?", "Szellemi tulajdon", "Elfogadás" };
            foreach (string heading in headings)
            {
                FormatEulaLine(box, heading, 10.5F, FontStyle.Bold, BrandPalette.UiText);
            }

            // Moves the caret to the top with an empty selection, undoing the last FormatEulaLine
            // selection.
            box.Select(0, 0);
        }

        /// <summary>
        /// Normalizes \r\n, then any lone \r, to \n and splits on it. For example, "A\r\nB\rC"
        /// gives ["A","B","C"]. The order matters, because replacing lone \r first would turn each
        /// \r\n into \n\n and double the line breaks. Blank lines stay as empty entries, which
        /// keeps the paragraph gaps.
        /// </summary>
        private static string[] GetEulaLines()
        {
            return GetEulaText().Replace("\r\n", "\n").Replace("\r", "\n").Split(new char[] { '\n' });
        }

        /// <summary>
        /// Styles the first match only. With RichTextBoxFinds.None the search ignores case, so if
        /// the same words appeared earlier in the body, the earlier occurrence would be styled
        /// instead.
        /// </summary>
        private static void FormatEulaLine(RichTextBox box, string text, float size, FontStyle style, Color color)
        {
            int index = box.Find(text, RichTextBoxFinds.None);
            // A text that is not found returns without changing the selection or any styling.
            if (index < 0) return;
            box.Select(index, text.Length);
            // A new Font is built on every call, using the given size and style in the same Segoe
            // UI family as the body.
            box.SelectionFont = new Font("Segoe UI", size, style);
            box.SelectionColor = color;
        }

        /// <summary>
        /// Paragraphs are separated by blank \r\n lines. The first two lines and the section titles
        /// here must stay character-for-character in step with the strings passed to FormatEulaLine
        /// in FormatEulaText.
        /// </summary>
        private static string GetEulaText()
        {
            return
                "KÉSZLETCENTER GÉPIGÉNY-FELMÉRŐ SEGÉDPROGRAM\r\n" +
                "ADATGYŰJTÉSI ÉS FELHASZNÁLÁSI NYILATKOZAT\r\n" +
                "\r\n" +
                "Miről szól ez a program?\r\n" +
                "\r\n" +
                "Ez a segédprogram a KészletCenter bevezetési és gépigény-felmérési folyamatához tartozik. Célja annak előzetes ellenőrzése, hogy a számítógép vagy helyi szerver alkalmas lehet-e a KészletCenter fő program futtatására.\r\n" +
                "\r\n" +
                "A felmérés nem telepíti a KészletCentert, nem módosít rendszerbeállításokat, és nem küld adatot automatikusan az interneten keresztül. A program helyben, az Ön gépén készít technikai állapotképet.\r\n" +
                "\r\n" +
                "Milyen adatokat ellenőriz?\r\n" +
                "\r\n" +
                "A program a felmérés során kizárólag műszaki jellegű adatokat olvas ki, különösen:\r\n" +
                "\r\n" +
                "- operációs rendszer neve, verziója, kiadása és architektúrája,\r\n" +
                "- processzor magok és logikai szálak száma,\r\n" +
                "- fizikai memória mennyisége,\r\n" +
                "- tárhely típusa és szabad kapacitása,\r\n" +
                "- hálózati adapterek, belső hálózati elérés és IP-beállítások alapadatai,\r\n" +
                "- böngészők és alap Windows segédprogramok elérhetősége,\r\n" +
                "- alapértelmezett portok elérhetősége,\r\n" +
                "- rendszergazdai jogosultság, ProgramData írhatóság, tűzfal és mentési környezet ellenőrizhető jelei.\r\n" +
                "\r\n" +
                "Mit nem gyűjt a program?\r\n" +
                "\r\n" +
                "A program nem olvassa be a személyes dokumentumok, képek, levelezés, böngészési előzmények, jelszavak vagy üzleti adatfájlok tartalmát.\r\n" +
                "\r\n" +
                "A felhasználó dönthet úgy, hogy a helyben elkészített jelentést PDF formátumban elmenti, és azt e-mailben vagy más módon megosztja a KészletCenter bevezetési egyeztetéséhez.\r\n" +
                "\r\n" +
                "Mire használható a jelentés?\r\n" +
                "\r\n" +
                "A felmérés tájékoztató jellegű. Nem minősül garanciának, megrendelésnek vagy kötelező ajánlatnak. A végleges alkalmasság függhet a felhasználók számától, az adatmennyiségtől, a hálózati környezettől, a mentési rendtől, a rendszergazdai beállításoktól és a tényleges bevezetési igényektől.\r\n" +
                "\r\n" +
                "Szellemi tulajdon\r\n" +
                "\r\n" +
                "A program és annak működése a KészletCenterhez kapcsolódó szellemi termék. A segédprogram módosítása, visszafejtése, jogosulatlan terjesztése vagy a KészletCenterrel nem összefüggő célra történő felhasználása nem megengedett.\r\n" +
                "\r\n" +
                "Elfogadás\r\n" +
                "\r\n" +
                "Amennyiben nem fogadja el ezt a nyilatkozatot, kérjük, zárja be a programot.\r\n" +
                "\r\n" +
                "Az elfogadással Ön önként hozzájárul a fenti technikai gépadatok helyi felméréséhez, és tudomásul veszi, hogy a jelentés a KészletCenter bevezetési egyeztetését segítő műszaki dokumentum.";
        }
    }
}

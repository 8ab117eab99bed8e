/*
 * Shows a small always-on-top picker of vault entries near the mouse cursor, where one click
 * copies an entry's username or password. The constructor captures the full entry list, and
 * filtering rebuilds the rows from it. The form closes after a copy or as soon as it loses focus.
 */
using Cysazo.Models;
using Cysazo.Services;
using Cysazo.UI;

namespace Cysazo.Forms;

public partial class QuickPopupForm : Form
{
    public QuickPopupForm(List<VaultEntry> entries)
    {
        InitializeComponent();
        Icon = AppIcon.Default;
        _list.Columns.Add("Cible", 120);
        _list.Columns.Add("Lien", 130);
        _list.Columns.Add("Identifiant (clic = copier)", 130);
        _list.Columns.Add("Mot de passe", 90);
        Fill(entries);

        _txtFilter.TextChanged += (_, _) =>
        {
            var term = _txtFilter.Text.Trim();
            // Only Target is matched, ignoring case, and a blank filter restores the full list.
            Fill(string.IsNullOrEmpty(term)
                ? entries
                : entries.Where(e => e.Target.Contains(term, StringComparison.OrdinalIgnoreCase)).ToList());
        };
        _list.MouseClick += (_, e) =>
        {
            var hit = _list.HitTest(e.Location);
            if (hit.Item is null) return;
            // The real password comes from the entry stored in Tag, because the visible cell holds
            // only a mask.
            var entry = (VaultEntry)hit.Item.Tag!;

            // Column indexes follow the order Fill adds sub-items: 0 target, 1 link, 2 username, 3
            // masked password. Clicks on the first two columns copy nothing.
            var colIndex = hit.Item.SubItems.IndexOf(hit.SubItem!);

            var textToCopy = colIndex switch
            {
                2 => entry.Username,
                3 => entry.Password,
                _ => null
            };
            if (textToCopy is null) return;

            ClipboardHelper.CopyTemporarily(textToCopy);
            Close();
        };
        Deactivate += (_, _) => Close();
    }

    private void Fill(List<VaultEntry> entries)
    {
        _list.Items.Clear();
        foreach (var e in entries)
        {
            var item = new ListViewItem(e.Target) { Tag = e };
            item.SubItems.Add(e.Link);
            item.SubItems.Add(e.Username);
            item.SubItems.Add("••••••••");
            _list.Items.Add(item);
        }
    }

    public void ShowAtCursor()
    {
        var cursor = Cursor.Position;
        var screen = Screen.FromPoint(cursor).WorkingArea;
        // Keeps the window inside the working area of the screen under the cursor. With a
        // 1920-wide area and a 526-wide form, a cursor at x 1800 puts the left edge at 1394.
        var x = Math.Min(cursor.X, screen.Right - Width);
        var y = Math.Min(cursor.Y, screen.Bottom - Height);
        Location = new Point(Math.Max(x, screen.Left), Math.Max(y, screen.Top));
        Show();
        Activate();
    }
}

using System.Diagnostics;
using Cysazo.Services;

namespace Cysazo.Forms;

/// <summary>
/// Dossier sécurisé (licence à vie) : fichiers chiffrés dans le coffre. Ajouter copie un fichier
/// chiffré, Ouvrir en déchiffre une copie temporaire (effacée à la fermeture de Cysazo).
/// </summary>
public class SecureFolderForm : Form
{
    private readonly SecureFolderService _service;
    private readonly ListView _list;
    /// <summary>
    /// 32-bit depth keeps the shell icons' transparency. Images are keyed by extension and live as
    /// long as the form, so RefreshList never loads an icon twice.
    /// </summary>
    private readonly ImageList _icons = new() { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(16, 16) };
    private readonly Label _lblStatus;

    public SecureFolderForm(SecureFolderService service)
    {
        _service = service;
        Text = "Cysazo — Dossier sécurisé";
        Icon = AppIcon.Default;
        StartPosition = FormStartPosition.CenterScreen;
        MinimizeBox = false;
        Font = new Font("Segoe UI", 9F);
        ClientSize = new Size(620, 400);

        _list = new ListView
        {
            Location = new Point(12, 12),
            Size = new Size(596, 300),
            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            View = View.Details,
            FullRowSelect = true,
            MultiSelect = false,
            SmallImageList = _icons
        };
        _list.Columns.Add("Nom", 330);
        _list.Columns.Add("Taille", 90);
        _list.Columns.Add("Ajouté le", 150);
        _list.DoubleClick += (_, _) => OpenSelected();

        _lblStatus = new Label
        {
            Location = new Point(12, 318),
            Size = new Size(596, 30),
            Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
            ForeColor = Color.Firebrick
        };
        var btnAdd = new Button { Text = "Ajouter un fichier...", Location = new Point(12, 355), Size = new Size(140, 30), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
        var btnOpen = new Button { Text = "Ouvrir", Location = new Point(160, 355), Size = new Size(100, 30), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
        var btnDelete = new Button { Text = "Supprimer", Location = new Point(268, 355), Size = new Size(100, 30), Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
        var btnClose = new Button { Text = "Fermer", Location = new Point(508, 355), Size = new Size(100, 30), Anchor = AnchorStyles.Bottom | AnchorStyles.Right, DialogResult = DialogResult.Cancel };
        btnAdd.Click += (_, _) => AddFile();
        btnOpen.Click += (_, _) => OpenSelected();
        btnDelete.Click += (_, _) => DeleteSelected();

        Controls.AddRange(new Control[] { _list, _lblStatus, btnAdd, btnOpen, btnDelete, btnClose });
        CancelButton = btnClose;
        RefreshList();
    }

    /// <summary>
    /// MultiSelect is off, so at most one item is selected. Its Tag is always the SecureFileEntry
    /// set in RefreshList.
    /// </summary>
    private SecureFileEntry? Selected => _list.SelectedItems.Count == 0 ? null : (SecureFileEntry)_list.SelectedItems[0].Tag!;

    private void RefreshList()
    {
        _list.Items.Clear();
        foreach (var file in _service.ListFiles())
        {
            // One icon per extension, taken from the shell; "." for a file with no extension.
            string ext = Path.GetExtension(file.OriginalName).ToLowerInvariant();
            if (ext.Length == 0) ext = ".";
            if (!_icons.Images.ContainsKey(ext)) _icons.Images.Add(ext, ShellIcon.GetIconForExtension(ext));

            // The image key is the same lowercased extension used as the ImageList key above.
            var item = new ListViewItem(file.OriginalName, ext) { Tag = file };
            item.SubItems.Add(FormatSize(file.Size));
            item.SubItems.Add(file.AddedAt.ToString("dd/MM/yyyy HH:mm"));
            _list.Items.Add(item);
        }
    }

    private void AddFile()
    {
        using var dialog = new OpenFileDialog { Title = "Choisir un fichier à placer dans le dossier sécurisé" };
        // Cancelling the file dialog leaves the status and the list untouched.
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            _service.AddFile(dialog.FileName);
            _lblStatus.ForeColor = Color.SeaGreen;
            _lblStatus.Text = "Fichier ajouté et chiffré. L'original n'a pas été modifié : supprimez-le si besoin.";
        }
        catch (Exception ex)
        {
            _lblStatus.ForeColor = Color.Firebrick;
            _lblStatus.Text = "Ajout impossible : " + ex.Message;
        }
        // The list is reloaded even after a failed add.
        RefreshList();
    }

    private void OpenSelected()
    {
        if (Selected is not { } file) return;
        try
        {
            // The plain-text copy stays in the temp folder until Cysazo closes.
            string path = _service.DecryptToTemp(file);
            // UseShellExecute is required to open a data file with its associated program. Without
            // it the path is started as an executable.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            // This clears the text but keeps the colour of the previous message.
            _lblStatus.Text = "";
        }
        catch (Exception ex)
        {
            _lblStatus.ForeColor = Color.Firebrick;
            _lblStatus.Text = "Ouverture impossible : " + ex.Message;
        }
    }

    private void DeleteSelected()
    {
        if (Selected is not { } file) return;
        // Button2 (No) is the default, so Enter alone never deletes.
        var confirm = MessageBox.Show(this,
            "Supprimer définitivement « " + file.OriginalName + " » du dossier sécurisé ?\n\nCette action est irréversible.",
            "Cysazo — Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
        if (confirm != DialogResult.Yes) return;
        _service.DeleteFile(file);
        RefreshList();
    }

    /// <summary>
    /// Example: 512 gives "512 o", 1536 gives "1.5 Ko" and 1048576 gives "1 Mo". The decimal
    /// separator follows the current culture.
    /// </summary>
    private static string FormatSize(long bytes) =>
        bytes < 1024 ? bytes + " o"
        : bytes < 1024 * 1024 ? $"{bytes / 1024.0:0.#} Ko"
        : $"{bytes / (1024.0 * 1024):0.#} Mo";
}

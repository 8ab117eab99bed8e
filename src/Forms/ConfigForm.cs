/*
 * Shows the account, licence and vault-file details, and lets the user open two web pages, point
 * the vault at another file, export a copy or restore one. The constructor reads the account
 * setting, licence state and entry count once, then wires each control to its handler. Relocation
 * and restore set VaultChanged and close the form with DialogResult.OK. A backup only reports its
 * outcome in the status label. File errors from the three vault actions are shown in red in that
 * same label.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Cysazo.Services;

namespace Cysazo.Forms;

public partial class ConfigForm : Form
{
    private const string SiteUrl = "https://editeur.example/cysazo/index.php";
    private const string TarifsUrl = "https://editeur.example/cysazo/tarifs.php";

    private readonly VaultService _vault;
    private readonly LicenseService _license;

    /// <summary>
    /// Set to true only after a relocation or a restore succeeds; a backup or a plain close leaves
    /// it false.
    /// </summary>
    public bool VaultChanged { get; private set; } = false;

    public ConfigForm(VaultService vault, LicenseService license)
    {
        _vault = vault;
        _license = license;
        InitializeComponent();
        Icon = AppIcon.Default;

        string email = _vault.GetSetting("account_email");
        // A null, empty or whitespace-only setting counts as no account.
        _lblEmail.Text = string.IsNullOrWhiteSpace(email) ? "Aucun compte associé sur ce poste." : $"Email : {email}";
        // The free-version text puts the current entry count against VaultService.FreeEntryLimit,
        // e.g. 12 entries gives "12/" followed by the limit.
        _lblLicense.Text = _license.IsLicensed
            ? $"Licence : active à vie (clé {_license.LicenseKey})"
            : $"Licence : version gratuite ({_vault.CountEntries()}/{VaultService.FreeEntryLimit} mots de passe utilisés)";
        _lblFichierActuel.Text = $"Fichier actuel : {AppPaths.VaultDbPath}";

        _linkSite.LinkClicked += (_, _) => OpenUrl(SiteUrl);
        _linkTarifs.LinkClicked += (_, _) => OpenUrl(TarifsUrl);

        _btnChangeLocation.Click += (_, _) => ChangeVaultLocation();
        _btnBackup.Click += (_, _) => BackupVault();
        _btnRestore.Click += (_, _) => RestoreVault();
        _btnClose.Click += (_, _) => Close();
    }

    private static void OpenUrl(string url)
    {
        try
        {
            // UseShellExecute lets the operating system open the address with its default handler;
            // any launch error is swallowed and the form stays open.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
        catch { }
    }

    private void ChangeVaultLocation()
    {
        using var choice = new VaultChoiceForm("Choisissez le nouvel emplacement de votre coffre fort : vous pouvez le déplacer vers un nouvel endroit (ex: OneDrive ou Dropbox), ou pointer directement vers un coffre déjà existant ailleurs (ex: déjà synchronisé depuis un autre ordinateur).");
        if (choice.ShowDialog(this) != DialogResult.OK) return;

        try
        {
            // CreateNew copies the current vault to the chosen path without overwrite, so an
            // existing target file throws and ends in the catch; the other mode copies nothing and
            // just points to the chosen file.
            if (choice.Mode == VaultChoiceMode.CreateNew)
            {
                File.Copy(AppPaths.VaultDbPath, choice.ChosenPath);
            }

            // The stored path changes only after any copy has succeeded, so a failed copy keeps
            // the old location.
            AppPaths.SetVaultDbPath(choice.ChosenPath);
            VaultChanged = true;
            MessageBox.Show(this, "Emplacement du coffre mis à jour. Cysazo va se verrouiller et vous demander\nle mot de passe principal du coffre à ce nouvel emplacement.", "Cysazo", MessageBoxButtons.OK, MessageBoxIcon.Information);
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex)
        {
            _lblStatus.ForeColor = Color.Firebrick;
            _lblStatus.Text = "Impossible de changer l'emplacement : " + ex.Message;
        }
    }

    private void BackupVault()
    {
        using var dialog = new SaveFileDialog
        {
            Title = "Exporter une copie du coffre sécurisé",
            Filter = "Base de données Cysazo (*.db)|*.db",
            FileName = $"Cysazo_sauvegarde_{DateTime.Now:yyyyMMdd_HHmm}.db"
        };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;

        try
        {
            // Overwrite is allowed because the save dialog has already let the user pick the
            // target name.
            File.Copy(AppPaths.VaultDbPath, dialog.FileName, true);
            _lblStatus.ForeColor = Color.SeaGreen;
            _lblStatus.Text = "Copie de sauvegarde créée avec succès.";
        }
        catch (Exception ex)
        {
            _lblStatus.ForeColor = Color.Firebrick;
            _lblStatus.Text = "Impossible de créer la sauvegarde : " + ex.Message;
        }
    }

    private void RestoreVault()
    {
        using var dialog = new OpenFileDialog
        {
            Title = "Choisir une copie de coffre à restaurer",
            Filter = "Base de données Cysazo (*.db)|*.db|Tous les fichiers (*.*)|*.*"
        };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;

        var confirm = MessageBox.Show(this,
            "ATTENTION - Cette opération va REMPLACER le coffre de cet ordinateur par le fichier sélectionné.\n\nUtilisez ensuite le mot de passe principal du fichier restauré (pas forcément celui\nde ce poste) pour tout déverrouiller.\n\nContinuer ?",
            "Confirmation de restauration", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        if (confirm != DialogResult.Yes) return;

        try
        {
            string current = AppPaths.VaultDbPath;
            // The pre-restore copy sits beside the current file with a timestamp down to the
            // second, so repeated restores keep separate copies; it is skipped if no vault file
            // exists yet.
            if (File.Exists(current)) File.Copy(current, current + $".avant-restauration-{DateTime.Now:yyyyMMddHHmmss}.bak", true);
            // Pooled connections keep the old database open, so they are released before replacing it.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            // The selected file replaces the current one; it then unlocks with its own master
            // password.
            File.Copy(dialog.FileName, current, true);

            VaultChanged = true;
            MessageBox.Show(this, "Coffre restauré avec succès. Cysazo va se verrouiller et vous demander\nle mot de passe principal du coffre restauré.", "Cysazo", MessageBoxButtons.OK, MessageBoxIcon.Information);
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex)
        {
            // If the pre-restore copy was already made before the failure, that .bak file remains
            // next to the vault.
            _lblStatus.ForeColor = Color.Firebrick;
            _lblStatus.Text = "Impossible de restaurer ce fichier : " + ex.Message;
        }
    }
}

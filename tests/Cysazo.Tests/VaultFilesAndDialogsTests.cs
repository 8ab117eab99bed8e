/*
 * Drives the vault backup, restore and relocation in ConfigForm, BackupService's zip backup and
 * restore, the schema migration, the rotation of ErrorLog, entry encryption and the checks of
 * several dialogs. What ends up on disk is checked by opening fresh VaultService instances through
 * Unlocks, and by reading or altering the SQLite file with Sql. FileDialog fills in Mono's
 * internal file dialog through its private fields, and other modals are answered through
 * Ui.Answer.
 */
using System.IO.Compression;
using Cysazo.Forms;
using Cysazo.Models;
using Cysazo.Services;
using Microsoft.Data.Sqlite;

namespace Cysazo.Tests;

public class VaultFilesAndDialogsTests : TestData
{
    [Fact]
    public void Settings_export_then_restore_replaces_the_vault_and_keeps_the_old_one()
    {
        // The current vault sits at the default path with password "ancien-1".
        var vault = NewVault("ancien-1");
        string copy = Path.Combine(Root, "copie.db"), other = Path.Combine(Root, "autre.db");
        // A second vault at another path with its own password serves as the restore source.
        new VaultService(new CryptoService(), other).SetMasterPassword("autre-1");
        using var form = new ConfigForm(vault, new LicenseService(new ApiClient(), vault));
        form.Show();

        // The backup button's save dialog is given the copy path.
        Ui.WhileModal(() => Ui.Field<Button>(form, "_btnBackup").PerformClick(), f => FileDialog(f, copy));
        // The copy opens with the password of the vault it was taken from.
        Assert.True(Unlocks(copy, "ancien-1"));

        // The file dialog receives the source vault; another modal whose title starts with
        // "Confirmation" gets Yes, and every other one gets OK.
        Ui.WhileModal(() => Ui.Field<Button>(form, "_btnRestore").PerformClick(),
            f => { if (!FileDialog(f, other)) Ui.Answer(f, f.Text.StartsWith("Confirmation") ? DialogResult.Yes : DialogResult.OK); });
        Assert.True(form.VaultChanged);
        // Rouvert comme le fait ReloadVaultFromDisk : un nouveau VaultService au même chemin
        Assert.True(Unlocks(null, "autre-1"), "le coffre restauré ne s'ouvre pas avec son mot de passe");
        // The replaced vault is kept in DataFolder as one vault.db.avant-restauration-*.bak file
        // that still opens with the old password.
        Assert.True(Unlocks(Assert.Single(Directory.GetFiles(AppPaths.DataFolder, "vault.db.avant-restauration-*.bak")), "ancien-1"));
    }

    [Fact]
    public void Settings_move_copies_the_vault_and_AppPaths_follows_it()
    {
        var vault = NewVault("principal-1");
        // The target folder is created under Root, so disposal removes it.
        string target = Path.Combine(Directory.CreateDirectory(Path.Combine(Root, "nuage")).FullName, "vault.db");
        using var form = new ConfigForm(vault, new LicenseService(new ApiClient(), vault));
        form.Show();

        // The location button first opens VaultChoiceForm, then a file dialog that receives the
        // target path; any remaining modal gets OK.
        Ui.WhileModal(() => Ui.Field<Button>(form, "_btnChangeLocation").PerformClick(), f =>
        {
            // Le clic sur « créer » ouvre son propre dialogue : hors du Tick du minuteur.
            if (f is VaultChoiceForm choice) choice.BeginInvoke(() => Ui.Field<Button>(choice, "_btnCreate").PerformClick());
            else if (!FileDialog(f, target)) Ui.Answer(f, DialogResult.OK);
        });

        Assert.True(form.VaultChanged);
        // AppPaths now points at the new file, so Unlocks(null, …) opens the moved vault.
        Assert.Equal(target, AppPaths.VaultDbPath);
        Assert.True(Unlocks(null, "principal-1"));
    }

    [Fact]
    public void Auto_lock_delay_defaults_to_15_and_keeps_0()
    {
        var vault = NewVault();
        // With nothing stored, the delay reads as 15 minutes.
        Assert.Equal(15, MainManagerForm.ReadAutoLockMinutes(vault));
        // A value that cannot be read falls back to 15, while "0" is kept as 0 instead of being
        // treated as missing.
        foreach (var (stored, minutes) in new[] { ("illisible", 15), ("0", 0) })
        {
            vault.SetSetting(MainManagerForm.AutoLockSettingKey, stored);
            Assert.Equal(minutes, MainManagerForm.ReadAutoLockMinutes(vault));
        }
    }

    [Fact]
    public void Full_backup_restores_over_another_vault_and_keeps_the_old_files_aside()
    {
        // The vault to be saved holds one entry, and a secured file a.enc sits in
        // DataFolder/SecurityFolders.
        NewVault("sauve-1").AddEntry(new VaultEntry { Target = "Mail", Username = "moi@x.fr" }, isLicensed: false);
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(AppPaths.DataFolder, "SecurityFolders")).FullName, "a.enc"), "AAA");
        string zip = Path.Combine(Root, "complet.zip");

        Assert.Equal(1, BackupService.CreateFullBackup(zip));
        // Sorting by ordinal fixes the order: 'L' (76) comes before 'S' (83), which comes before
        // 'v' (118).
        using (var archive = ZipFile.OpenRead(zip))
            Assert.Equal(["LISEZMOI-Cysazo.txt", "SecurityFolders/a.enc", "vault.db"], archive.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal));

        // Un autre coffre, ailleurs, avec son propre dossier sécurisé
        string dir = Path.Combine(Root, "autre"), folder = Path.Combine(dir, "SecurityFolders");
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(folder).FullName, "b.enc"), "BBB");
        // The vault path now points elsewhere, so restoring lands in dir and its SecurityFolders,
        // not in the first DataFolder.
        AppPaths.SetVaultDbPath(Path.Combine(dir, "vault.db"));
        NewVault("autre-1");

        BackupService.RestoreFullBackup(zip);

        var restored = new VaultService(new CryptoService());
        Assert.True(restored.TryUnlock("sauve-1"));
        Assert.Equal("moi@x.fr", Assert.Single(restored.GetAllEntries()).Username);
        // The secured file from the zip ends up in the SecurityFolders folder beside the current
        // vault path.
        Assert.Equal("AAA", File.ReadAllText(Path.Combine(folder, "a.enc")));
        // The vault that was replaced is kept as a .bak file that opens with its own password.
        Assert.True(Unlocks(Assert.Single(Directory.GetFiles(dir, "vault.db.avant-restauration-*.bak")), "autre-1"));
        // The old secured folder is renamed aside with the same suffix, and still holds b.enc.
        Assert.True(File.Exists(Path.Combine(Assert.Single(Directory.GetDirectories(dir, "SecurityFolders.avant-restauration-*")), "b.enc")));
    }

    [Fact]
    public void Full_restore_refuses_a_zip_without_vault_db_before_touching_anything()
    {
        NewVault();
        byte[] before = File.ReadAllBytes(AppPaths.VaultDbPath);
        string zip = Path.Combine(Root, "faux.zip");
        // The archive holds a secured file entry but no vault.db.
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create)) archive.CreateEntry("SecurityFolders/x.enc");

        Assert.Throws<InvalidDataException>(() => BackupService.RestoreFullBackup(zip));
        // The vault bytes are unchanged, no .bak exists and no SecurityFolders folder was created,
        // so the check runs before any write.
        Assert.Equal(before, File.ReadAllBytes(AppPaths.VaultDbPath));
        Assert.Empty(Directory.GetFiles(AppPaths.DataFolder, "*.bak"));
        Assert.False(Directory.Exists(Path.Combine(AppPaths.DataFolder, "SecurityFolders")));
    }

    [Fact]
    public void Old_schema_vault_gains_logo_and_favourite_columns_keeps_its_entries_and_a_backup()
    {
        // Un vrai coffre ramené à l'ancien schéma (sans logo ni is_favorite)
        NewVault("vieux-1").AddEntry(new VaultEntry { Target = "Forum", Username = "pseudo", Password = "pw" }, isLicensed: false);
        // Dropping both columns and the schema_version row makes the next open see an older
        // schema.
        Sql(AppPaths.VaultDbPath, "ALTER TABLE vault_entries DROP COLUMN logo; ALTER TABLE vault_entries DROP COLUMN is_favorite; DELETE FROM vault_meta WHERE key = 'schema_version'");

        var vault = new VaultService(new CryptoService());
        Assert.True(vault.TryUnlock("vieux-1"));
        var entry = Assert.Single(vault.GetAllEntries());
        // Migrated entries keep their decrypted fields and are not favourites.
        Assert.Equal(("Forum", "pseudo", "pw", false), (entry.Target, entry.Username, entry.Password, entry.IsFavorite));
        const string columns = "SELECT group_concat(name) FROM pragma_table_info('vault_entries')";
        // group_concat lists the column names in table order, so the two added columns come last.
        Assert.EndsWith(",logo,is_favorite", (string)Sql(AppPaths.VaultDbPath, columns)!);
        // A copy taken before migration is kept under a name with 1.0.3 and a suffix, and its
        // columns still end at updated_at.
        var bak = Assert.Single(Directory.GetFiles(AppPaths.DataFolder, "vault.db.avant-migration-1.0.3-*.bak"));
        Assert.EndsWith(",updated_at", (string)Sql(bak, columns)!);
    }

    [Fact]
    public void Error_log_writes_the_exception_and_starts_over_past_1_MB()
    {
        // Write returns the log path it used, under DataFolder/logs.
        string? path = ErrorLog.Write(new InvalidOperationException("panne-une"));
        Assert.Equal(Path.Combine(AppPaths.DataFolder, "logs", "cysazo-erreurs.log"), path);
        Assert.Contains("panne-une", File.ReadAllText(path!));

        // Appending 1,048,576 bytes pushes the file past 1 MB, so the next write starts the file
        // over and the first message is gone.
        File.AppendAllText(path!, new string('x', 1024 * 1024));
        ErrorLog.Write(new InvalidOperationException("panne-deux"));
        string text = File.ReadAllText(path!);
        Assert.Contains("panne-deux", text);
        Assert.DoesNotContain("panne-une", text);
    }

    [Fact]
    public void Entries_are_stored_encrypted_favourites_first_and_a_damaged_one_shows_a_placeholder()
    {
        var vault = NewVault();
        // Three entries are added, and only zeta is a favourite.
        foreach (var (name, favourite) in new[] { ("beta", false), ("Alpha", false), ("zeta", true) })
            vault.AddEntry(new VaultEntry { Target = name, Username = "id-" + name, Password = "mdp-" + name, IsFavorite = favourite }, isLicensed: false);
        string db = AppPaths.VaultDbPath;
        // Aucun « - » du texte clair dans les colonnes chiffrées (le base64 n'en a pas)
        Assert.Equal(0L, Sql(db, "SELECT COUNT(*) FROM vault_entries WHERE username_enc || password_enc LIKE '%-%'"));

        // Même bloc, IV altéré : base64 valide, remplissage faux au déchiffrement
        byte[] bytes = Convert.FromBase64String((string)Sql(db, "SELECT password_enc FROM vault_entries WHERE target = 'beta'")!);
        // XOR with 0xFF flips all eight bits of that byte.
        bytes[15] ^= 0xFF;
        // Sql binds the new base64 value as $p.
        Sql(db, "UPDATE vault_entries SET password_enc = $p WHERE target = 'beta'", Convert.ToBase64String(bytes));
        var list = vault.GetAllEntries();
        // The favourite comes first, then Alpha and beta.
        Assert.Equal(["zeta", "Alpha", "beta"], list.Select(e => e.Target));
        // The damaged entry stays in the list; only its password is replaced by Placeholder.
        Assert.Equal(["mdp-zeta", "mdp-Alpha", Placeholder], list.Select(e => e.Password));

        // Valeur tronquée (plus courte que l'IV) : même règle
        Sql(db, "UPDATE vault_entries SET password_enc = 'AAAA' WHERE target = 'Alpha'");
        // Index 1 is Alpha in the order above; "AAAA" decodes to only 3 bytes.
        Assert.Equal(Placeholder, vault.GetAllEntries()[1].Password);
    }

    [Fact]
    public void Entry_dialog_requires_a_name()
    {
        using var form = new EntryEditForm();
        form.Show();
        // Les deux boutons prennent le clic de la souris : aucune étiquette ne les couvre.
        foreach (var name in new[] { "_btnOk", "_btnCancel" })
        {
            var button = Ui.Field<Button>(form, name);
            // A hit test at each button's centre must return the button itself.
            Assert.Same(button, form.GetChildAtPoint(new Point(button.Left + button.Width / 2, button.Top + button.Height / 2)));
        }
        // A name of spaces alone is refused just like an empty one.
        Ui.Field<TextBox>(form, "_txtTarget").Text = "   ";
        Ui.Field<Button>(form, "_btnOk").PerformClick();
        Assert.Equal("Le champ Cible est obligatoire.", Ui.Field<Label>(form, "_lblStatus").Text);
        Assert.NotEqual(DialogResult.OK, form.DialogResult);
    }

    [Fact]
    public void Security_questions_must_differ_and_need_both_answers()
    {
        using var form = new SecurityQuestionsForm();
        form.Show();
        var q1 = Ui.Field<ComboBox>(form, "_cmbQuestion1");
        q1.SelectedIndex = 0;
        // Picking in the second box the question already chosen in the first clears the first, so
        // the two never match.
        Ui.Field<ComboBox>(form, "_cmbQuestion2").SelectedIndex = 0;
        Assert.Equal(-1, q1.SelectedIndex);
        // With distinct questions but only one answer, the form refuses to close.
        q1.SelectedIndex = 1;
        Ui.Field<TextBox>(form, "_txtAnswer1").Text = "rex";
        Ui.Field<Button>(form, "_btnOk").PerformClick();
        Assert.Equal("Merci de renseigner les 2 réponses.", Ui.Field<Label>(form, "_lblStatus").Text);
        Assert.NotEqual(DialogResult.OK, form.DialogResult);
    }

    [Fact]
    public void Reconnect_dialog_requires_email_and_password()
    {
        using var form = new ReconnectForm(new ApiClient(), "moi@exemple.fr");
        form.Show();
        // With the email field left as given but no password, the form shows its message and sets
        // no Result.
        Ui.Field<Button>(form, "_btnOk").PerformClick();
        Assert.Equal("Merci de renseigner l'email et le mot de passe.", Ui.Field<Label>(form, "_lblStatus").Text);
        Assert.Null(form.Result);
    }

    /// <summary>
    /// The text GetAllEntries puts in place of a value that fails to decrypt.
    /// </summary>
    private const string Placeholder = "*** ERREUR DE DÉCHIFFREMENT ***";

    /// <summary>
    /// A null path opens the vault at the path AppPaths currently holds.
    /// </summary>
    private static bool Unlocks(string? db, string password) => new VaultService(new CryptoService(), db).TryUnlock(password);

    /// <summary>Répond à un dialogue de fichier de Mono (un Form interne) : chemin tapé puis bouton Ouvrir/Enregistrer.</summary>
    private static bool FileDialog(Form form, string path)
    {
        // Only Mono's internal DialogForm wrapping a FileDialog is handled; false lets the caller
        // answer any other modal.
        if (form.GetType().Name != "DialogForm" || Ui.Field<CommonDialog>(form, "owner") is not FileDialog dialog) return false;
        // Sans dossier initial, Mono part du Bureau (absent ici) et refuse tout : on ouvre d'abord le dossier visé.
        var view = Ui.Field<Control>(dialog, "mwfFileView");
        // ChangeDirectory is called through reflection with a null sender and the folder of the
        // target path.
        view.GetType().GetMethod("ChangeDirectory", [typeof(object), typeof(string)])!.Invoke(view, [null, Path.GetDirectoryName(path)]);
        Ui.Field<ComboBox>(dialog, "fileNameComboBox").Text = path;
        // The name typed with the full path is confirmed with the Open/Save button.
        Ui.Field<Button>(dialog, "openSaveButton").PerformClick();
        return true;
    }
}

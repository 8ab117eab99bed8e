/*
 * Covers MasterPasswordForm in its create, verify and change modes, and the rewrite of entries and
 * secure-folder files when the master password changes. It also covers SecureFolderService and its
 * form, and the licence checks on the secure folder and on the entry count. Forms are filled
 * through their private text boxes and submitted with their AcceptButton. Results are checked by
 * reopening the vault with a new CryptoService, so they come from what is stored on disk and not
 * from keys held in memory. SQL run through the Sql helper adds write failures and damaged
 * ciphertext.
 */
using System.Security.Cryptography;
using Cysazo.Forms;
using Cysazo.Models;
using Cysazo.Services;
using Microsoft.Data.Sqlite;

namespace Cysazo.Tests;

public class MasterPasswordSecureFolderTests : TestData
{
    // Saisit le mot de passe (et sa confirmation) puis clique le bouton Valider/Déverrouiller.
    private static void Submit(MasterPasswordForm form, string password, string confirm = "")
    {
        // Confirm defaults to empty for modes that only ask for the password.
        Ui.Field<TextBox>(form, "_txtPassword").Text = password;
        Ui.Field<TextBox>(form, "_txtConfirm").Text = confirm;
        ((Button)form.AcceptButton).PerformClick();
    }

    private static string Status(MasterPasswordForm form) => Ui.Field<Label>(form, "_lblStatus").Text;

    private string SampleFile(string name)
    {
        var path = Path.Combine(Root, name);
        var bytes = new byte[3000];
        // Seeding Random with the name length makes the content repeatable: "contrat.pdf" has 11
        // characters and always gives the same 3000 bytes.
        new Random(name.Length).NextBytes(bytes);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    [Fact]
    public void Create_mode_refuses_an_empty_password_and_a_mismatched_confirmation()
    {
        var vault = new VaultService(new CryptoService());
        using var create = new MasterPasswordForm(vault, MasterPasswordMode.Create, new ApiClient());
        create.Show();
        Submit(create, "", "");
        Assert.Contains("saisir", Status(create));
        Submit(create, "principal-1", "principal-2");
        Assert.Contains("ne correspondent pas", Status(create));
        // Both refusals keep the dialog open, no master password is created and the keys stay
        // locked.
        Assert.True(create.Visible);
        Assert.False(vault.HasMasterPassword());
        Assert.False(vault.Crypto.IsUnlocked);
    }

    [Fact]
    public void Verify_on_a_broken_vault_reports_the_error_and_closes()
    {
        NewVault("principal-1");
        // The service is opened while the vault is whole. Dropping vault_meta afterwards means
        // that checking the password has to fail on the database.
        var vault = new VaultService(new CryptoService());
        using (var conn = new SqliteConnection("Data Source=" + AppPaths.VaultDbPath))
        {
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "DROP TABLE vault_meta";
            cmd.ExecuteNonQuery();
        }

        using var form = new MasterPasswordForm(vault, MasterPasswordMode.Verify, new ApiClient());
        form.Show();
        Submit(form, "principal-1");

        // C'est VaultError qui fait proposer la réparation par Forc3ApplicationContext.
        Assert.NotNull(form.VaultError);
        // The form hides and does not unlock the vault.
        Assert.False(form.Visible);
        Assert.False(vault.Crypto.IsUnlocked);
    }

    [Fact]
    public void Changing_the_master_password_reencrypts_entries_and_secure_files()
    {
        var vault = NewVault("ancien-1");
        vault.AddEntry(new VaultEntry { Target = "Banque", Username = "alice", Password = "s3cret!" }, isLicensed: false);
        // The secure folder uses the vault's own crypto service, so a password change must
        // re-encrypt its files as well.
        var folder = new SecureFolderService(vault.Crypto);
        var source = SampleFile("contrat.pdf");
        folder.AddFile(source);

        using (var form = new MasterPasswordForm(vault, MasterPasswordMode.Change, new ApiClient(), folder))
        {
            form.Show();
            Submit(form, "nouveau-2", "nouveau-2");
            Assert.Equal(DialogResult.OK, form.DialogResult);
        }

        // A new CryptoService and a new SecureFolderService read everything back from disk using
        // only the new password.
        var crypto = new CryptoService();
        var reopened = new VaultService(crypto);
        Assert.False(reopened.TryUnlock("ancien-1"));
        Assert.True(reopened.TryUnlock("nouveau-2"));
        var entry = Assert.Single(reopened.GetAllEntries());
        Assert.Equal(("alice", "s3cret!"), (entry.Username, entry.Password));
        var files = new SecureFolderService(crypto);
        var file = Assert.Single(files.ListFiles());
        Assert.Equal("contrat.pdf", file.OriginalName);
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(files.DecryptToTemp(file)));
        // Sauvegardes gardées : la base et le dossier sécurisé d'avant le changement.
        Assert.NotEmpty(Directory.GetFiles(AppPaths.DataFolder, "vault.db.avant-changement-mdp-*"));
        Assert.NotEmpty(Directory.GetDirectories(AppPaths.DataFolder, "SecurityFolders_avant-changement-mdp-*"));
    }

    [Fact]
    public void Changing_the_master_password_rolls_back_a_failed_rewrite_and_keeps_a_damaged_entry()
    {
        var vault = NewVault("ancien-1");
        vault.AddEntry(new VaultEntry { Target = "Banque", Username = "alice", Password = "s3cret!" }, isLicensed: false);
        vault.AddEntry(new VaultEntry { Target = "Mail", Username = "bob", Password = "m41l" }, isLicensed: false);
        string db = AppPaths.VaultDbPath;

        // Une écriture refusée en cours de ré-écriture : rien n'est changé, l'ancien mot de passe reste.
        Sql(db, "CREATE TRIGGER panne BEFORE UPDATE ON vault_entries WHEN old.target = 'Mail' BEGIN SELECT RAISE(ABORT, 'disque plein'); END");
        // The trigger aborts the Mail row's update. The exception must reach the caller, both
        // passwords must still decrypt in the open vault, and the old password must unlock a new
        // service.
        Assert.Throws<SqliteException>(() => vault.ChangeMasterPassword("nouveau-2"));
        Assert.Equal(["s3cret!", "m41l"], vault.GetAllEntries().Select(e => e.Password));
        Assert.True(new VaultService(new CryptoService()).TryUnlock("ancien-1"));

        // Une entrée indéchiffrable garde son chiffré d'origine.
        Sql(db, "DROP TRIGGER panne");
        // 'AAAA' replaces Mail's ciphertext with a value that cannot be decrypted. The change must
        // still succeed, keep that value unchanged and re-encrypt Banque.
        Sql(db, "UPDATE vault_entries SET password_enc = 'AAAA' WHERE target = 'Mail'");
        vault.ChangeMasterPassword("nouveau-2");
        Assert.Equal("AAAA", Sql(db, "SELECT password_enc FROM vault_entries WHERE target = 'Mail'"));
        var reopened = new VaultService(new CryptoService());
        Assert.True(reopened.TryUnlock("nouveau-2"));
        Assert.Equal("s3cret!", reopened.GetAllEntries()[0].Password);
    }

    [Fact]
    public void Secure_folder_adds_lists_opens_and_deletes_a_file()
    {
        var service = new SecureFolderService(NewVault().Crypto);
        var source = SampleFile("releve.pdf");
        service.AddFile(source);
        var stored = Assert.Single(service.ListFiles());
        var encPath = Path.Combine(SecureFolderService.FolderDir, stored.StoredName);
        // The hex dumps are compared to check that the full plain content does not appear in the
        // stored file.
        Assert.DoesNotContain(BitConverter.ToString(File.ReadAllBytes(source)), BitConverter.ToString(File.ReadAllBytes(encPath)));
        Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(service.DecryptToTemp(stored)));

        using var form = new SecureFolderForm(service);
        form.Show();
        var list = Ui.Field<ListView>(form, "_list");
        Assert.Equal("releve.pdf", Assert.Single(list.Items.Cast<ListViewItem>()).Text);

        list.Items[0].Selected = true;
        // The delete button is found by its caption.
        var delete = form.Controls.OfType<Button>().Single(b => b.Text == "Supprimer");
        string question = "";
        // The confirmation, answered Yes, must name the file. Afterwards the list row, the
        // service's record and the encrypted file are all gone.
        Ui.WhileModal(delete.PerformClick, dialog => { question = Ui.Text(dialog); Ui.Answer(dialog, DialogResult.Yes); });

        Assert.Contains("releve.pdf", question);
        Assert.Empty(list.Items);
        Assert.Empty(service.ListFiles());
        Assert.False(File.Exists(encPath));
    }

    [Fact]
    public void Tampered_secure_file_is_refused()
    {
        var service = new SecureFolderService(NewVault().Crypto);
        service.AddFile(SampleFile("photo.jpg"));
        var stored = Assert.Single(service.ListFiles());
        var encPath = Path.Combine(SecureFolderService.FolderDir, stored.StoredName);
        var bytes = File.ReadAllBytes(encPath);
        // Flipping the lowest bit of the last byte must make decryption fail with a
        // CryptographicException or a subclass of it.
        bytes[bytes.Length - 1] ^= 0x01;
        File.WriteAllBytes(encPath, bytes);

        Assert.ThrowsAny<CryptographicException>(() => service.DecryptToTemp(stored));
    }

    [Fact]
    public void Secure_folder_without_licence_shows_the_pricing_prompt_only()
    {
        AppPaths.SetVaultDbPath(Path.Combine(Root, "coffre.db"));
        NewVault("principal-1");
        var context = new Forc3ApplicationContext();
        try
        {
            var seen = new List<string>();
            // OpenSecureFolder is private and is called by reflection. Without a licence, the only
            // dialog allowed is the pricing message.
            Ui.WhileModal(() => Ui.Call(context, "OpenSecureFolder"), dialog =>
            {
                seen.Add(dialog.GetType().Name == "MessageBoxForm" ? Ui.Text(dialog) : dialog.GetType().Name);
                // Si la garde sautait : mot de passe juste, puis le dossier sécurisé s'ouvrirait (noté ci-dessus).
                if (dialog is MasterPasswordForm master) Submit(master, "principal-1");
                else Ui.Answer(dialog, dialog is SecureFolderForm ? DialogResult.Cancel : DialogResult.No);
            });

            Assert.Contains("licences à vie", Assert.Single(seen));
        }
        finally
        {
            // The context is closed even when an assertion fails.
            Close(context);
        }
    }

    [Fact]
    public void Licensed_vault_accepts_an_eleventh_entry()
    {
        var vault = NewVault();
        vault.SetSetting("license_active", "1");
        var licensed = new LicenseService(new ApiClient(), vault);
        // FreeEntryLimit + 1 additions go past the free quota. Each one must be accepted while the
        // flag says licensed, and the final count of 11 ties the limit to 10.
        for (int i = 1; i <= VaultService.FreeEntryLimit + 1; i++)
            Assert.True(vault.AddEntry(new VaultEntry { Target = "Compte " + i }, licensed.IsLicensed));
        Assert.Equal(11, vault.CountEntries());
    }
}

/*
 * Checks account sign-up and login through WelcomeForm, licence activation and refresh through
 * LicenseForm and LicenseService, the configured vault path in AppPaths, and VaultRepairService on
 * vaults copied into a changed schema. Forms are driven through their private controls with
 * Ui.Field and button clicks. Ui.PumpUntil keeps the message loop running until an asynchronous
 * server call has settled. Several tests need the API that ApiClient targets to answer, since new
 * accounts, logins and an unknown licence key are checked against its real replies. DamagedVault
 * builds a real two-account vault and copies it into a file with renamed account columns; the
 * repair tests read that file and must leave it byte-for-byte unchanged.
 */
using Cysazo.Forms;
using Cysazo.Models;
using Cysazo.Services;
using Microsoft.Data.Sqlite;

namespace Cysazo.Tests;

public class AccountLicenseRepairTests : TestData
{
    [Fact]
    public void Account_is_created_then_used_to_log_in()
    {
        // A new random address on each run, so sign-up never collides with an account left on the
        // server by an earlier run.
        var email = $"{Guid.NewGuid():N}@exemple.fr";
        using var create = Submit(email, "Secret-42", "_btnCreate");
        // A successful create closes the dialog with OK and exposes Result, and the token shows
        // that the server issued a session.
        Assert.Equal(DialogResult.OK, create.DialogResult);
        Assert.True(create.Result!.Ok);
        Assert.False(string.IsNullOrEmpty(create.Result.Token));

        // The same credentials go through the login button, and the returned email must match the
        // one typed.
        using var login = Submit(email, "Secret-42", "_btnLogin");
        Assert.Equal(DialogResult.OK, login.DialogResult);
        Assert.Equal(email, login.Result!.Email);
        Assert.False(string.IsNullOrEmpty(login.Result.Token));
    }

    [Fact]
    public void Welcome_form_refuses_missing_field_taken_email_and_wrong_password()
    {
        var email = $"{Guid.NewGuid():N}@exemple.fr";
        // The account is created first so that the second create hits the duplicate-email refusal
        // and the wrong password applies to an existing account.
        Submit(email, "Secret-42", "_btnCreate").Dispose();

        Assert.Equal("Merci de renseigner l'email et le mot de passe.", Status(Submit(email, "", "_btnLogin")));
        Assert.Equal("Un compte existe déjà avec cet email.", Status(Submit(email, "Autre-1", "_btnCreate")));
        Assert.Equal("Email ou mot de passe incorrect.", Status(Submit(email, "Mauvais-1", "_btnLogin")));

        // Shared check for a refused submit: no Result, no OK and a message in the status label.
        // It also disposes the form, because each Submit call builds a new one.
        static string Status(WelcomeForm form)
        {
            using (form)
            {
                Assert.Null(form.Result);
                Assert.NotEqual(DialogResult.OK, form.DialogResult);
                return Ui.Field<Label>(form, "_lblStatus").Text;
            }
        }
    }

    [Fact]
    public void License_form_refuses_empty_key_and_shows_server_refusal()
    {
        var vault = NewVault();
        var license = new LicenseService(new ApiClient(), vault);
        using var form = new LicenseForm(license);
        form.Show();
        var key = Ui.Field<TextBox>(form, "_txtKey");
        var activate = Ui.Field<Button>(form, "_btnActivate");
        var status = Ui.Field<Label>(form, "_lblStatus");

        // Whitespace alone counts as an empty key, so the status is set at once without a server
        // call.
        key.Text = "   ";
        activate.PerformClick();
        Assert.Equal("Merci de saisir une clé de licence.", status.Text);

        key.Text = "CYS-0000-1111-2222";
        activate.PerformClick();
        // Activation is asynchronous. The test waits until the button is enabled again and the
        // status differs from the local message, which means the server reply is shown.
        Ui.PumpUntil(() => activate.Enabled && status.Text != "Merci de saisir une clé de licence.");
        Assert.Equal("Clé de licence inconnue ou déjà activée.", status.Text);
        // A refused key must leave the service unlicensed and must not write the active flag into
        // the vault settings.
        Assert.False(license.IsLicensed);
        Assert.NotEqual("1", vault.GetSetting("license_active"));
    }

    [Fact]
    public void License_refresh_stores_server_state_and_keeps_cache_when_offline()
    {
        var vault = NewVault();
        // The cached flag starts at "1" to show that a reachable server overrides it: after the
        // refresh this vault is unlicensed and "0" is stored.
        vault.SetSetting("license_active", "1");
        var online = new LicenseService(new ApiClient(), vault);
        Refresh(online);
        Assert.False(online.IsLicensed);
        Assert.Equal("0", vault.GetSetting("license_active"));

        // Serveur injoignable : l'état en cache est gardé
        vault.SetSetting("license_active", "1");
        // The previous value is saved and restored in finally, so the override only reaches the
        // client built here. The test relies on ApiClient taking its URL when it is constructed.
        var url = Environment.GetEnvironmentVariable("CYSAZO_API_URL");
        ApiClient offlineApi;
        try
        {
            Environment.SetEnvironmentVariable("CYSAZO_API_URL", "http://127.0.0.1:9/");
            offlineApi = new ApiClient();
        }
        finally { Environment.SetEnvironmentVariable("CYSAZO_API_URL", url); }
        var offline = new LicenseService(offlineApi, vault);
        // A refresh that cannot reach the server must not throw and must keep the "1" written just
        // before, so the cached licence still counts.
        Refresh(offline);
        Assert.True(offline.IsLicensed);
        Assert.Equal("1", vault.GetSetting("license_active"));

        // The task may continue on the UI message loop, so the loop is pumped until the task
        // completes. GetResult then rethrows any failure.
        static void Refresh(LicenseService service)
        {
            var task = service.RefreshFromServerAsync();
            Ui.PumpUntil(() => task.IsCompleted);
            task.GetAwaiter().GetResult();
        }
    }

    [Fact]
    public void Configured_vault_path_is_kept_until_cleared()
    {
        var chosen = Path.Combine(Root, "OneDrive", "coffre.db");
        AppPaths.SetVaultDbPath(chosen);
        Assert.True(AppPaths.HasConfiguredVaultPath);
        Assert.Equal(chosen, AppPaths.VaultDbPath);

        AppPaths.ClearConfiguredVaultPath();
        Assert.False(AppPaths.HasConfiguredVaultPath);
        // Once the configured path is cleared, the vault falls back to vault.db inside the data
        // folder.
        Assert.Equal(Path.Combine(AppPaths.DataFolder, "vault.db"), AppPaths.VaultDbPath);
    }

    [Fact]
    public void Repair_recovers_entries_from_renamed_columns()
    {
        var damaged = DamagedVault("ancien.db");
        // The bytes are captured to prove that the repair works on a copy and never writes into
        // the damaged file.
        var before = File.ReadAllBytes(damaged);

        var result = VaultRepairService.Repair(damaged);

        Assert.True(result.Success, result.FailureReason);
        // Both rows copied by DamagedVault come back. The Actions log records each renamed column
        // matched to its expected name, and the missing columns that were recreated.
        Assert.Equal(2, result.EntriesRecovered);
        Assert.Contains(result.Actions, a => a.Contains("« name » reconnue comme « target »"));
        Assert.Contains(result.Actions, a => a.Contains("« password » reconnue comme « password_enc »"));
        Assert.Contains(result.Actions, a => a.Contains("recréée(s) : logo, is_favorite"));
        Assert.Equal(before, File.ReadAllBytes(damaged));

        // The repaired copy must open with the original master password, because DamagedVault
        // copies the vault_meta rows unchanged.
        var repaired = new VaultService(new CryptoService(), result.RepairedPath);
        Assert.True(repaired.TryUnlock("principal-1"));
        var entries = repaired.GetAllEntries();
        // DamagedVault inserted Courriel before Banque, yet Banque comes first, so the order comes
        // from GetAllEntries and not from insertion.
        Assert.Equal(new[] { "Banque", "Courriel" }, entries.Select(e => e.Target));
        Assert.Equal(("alice", "s3cret"), (entries[0].Username, entries[0].Password));
        Assert.Equal("https://mail.exemple.fr", entries[1].Link);
    }

    [Fact]
    public void Repair_refuses_non_database_and_vault_without_master_password()
    {
        // A text file with a .db name that is long enough to fill a file header, so it is refused
        // as not being a database.
        var notDb = Path.Combine(Root, "abime", "texte.db");
        Directory.CreateDirectory(Path.GetDirectoryName(notDb)!);
        File.WriteAllText(notDb, "Ceci n'est pas une base SQLite, juste du texte assez long pour un en-tête.");
        var noMaster = DamagedVault("sans-maitre.db", withMaster: false);

        // Each case pairs a file with the part of the failure reason it must produce. Both must
        // fail with no repaired path and with the source file unchanged.
        foreach (var (file, reason) in new[] { (notDb, "plus reconnu comme une base"), (noMaster, "mot de passe principal sont perdues") })
        {
            var before = File.ReadAllBytes(file);
            var result = VaultRepairService.Repair(file);
            Assert.False(result.Success);
            Assert.Contains(reason, result.FailureReason);
            Assert.Null(result.RepairedPath);
            Assert.Equal(before, File.ReadAllBytes(file));
        }
        // No partial ".repare-" copy may be left beside either refused file.
        Assert.Empty(Directory.GetFiles(Path.Combine(Root, "abime"), "*.repare-*"));
    }

    [Fact]
    public void Program_repairs_an_unreadable_configured_vault_and_switches_to_the_copy()
    {
        var original = DamagedVault("coffre.db");
        AppPaths.SetVaultDbPath(original);
        // Creating the context runs the normal startup against the damaged vault configured above.
        // The tray icon it shows is disposed in finally so it does not outlive the test.
        var context = new Forc3ApplicationContext();
        try
        {
            // Le démarrage ouvre le coffre (réglages lisibles) et rafraîchit la licence, sans dialogue
            Ui.WhileModal(() => Ui.PumpUntil(() => Ui.Field<VaultService?>(context, "_vault")?.GetSetting("license_active") == "0"),
                f => Ui.Answer(f, DialogResult.No));
            // … mais ses comptes ne se lisent pas : c'est l'erreur que le popup rapide transmet à la réparation
            var error = Record.Exception(() => Ui.Field<VaultService>(context, "_vault").GetAllEntries());
            Assert.NotNull(error);

            var texts = new List<string>();
            bool repaired = false;
            // OfferVaultRepair is private and is called by reflection with the read error. The
            // first dialog is the repair question, answered Yes; the second is the result message,
            // closed with OK.
            Ui.WhileModal(() => repaired = (bool)Ui.Call(context, "OfferVaultRepair", error)!,
                f => { texts.Add(Ui.Text(f)); Ui.Answer(f, texts.Count == 1 ? DialogResult.Yes : DialogResult.OK); });

            Assert.True(repaired);
            Assert.Equal(2, texts.Count);
            Assert.Contains("Veux-tu que Cysazo tente de le réparer", texts[0]);
            Assert.Contains("Coffre réparé ! 2 comptes récupérés", texts[1]);
            // After the repair, the configured path points at the repaired copy and the original
            // file stays on disk.
            Assert.Contains(".repare-", AppPaths.VaultDbPath);
            Assert.True(File.Exists(original));
            // The context now holds a vault opened on the copy, and it unlocks with the original
            // master password.
            var vault = Ui.Field<VaultService>(context, "_vault");
            Assert.True(vault.TryUnlock("principal-1"));
            Assert.Equal("alice", vault.GetAllEntries()[0].Username);
        }
        finally
        {
            var icon = Ui.Field<NotifyIcon>(context, "_trayIcon");
            icon.Visible = false;
            icon.Dispose();
        }
    }

    /// <summary>Remplit le formulaire de bienvenue, clique le bouton et attend la fin de l'appel au serveur.</summary>
    private static WelcomeForm Submit(string email, string password, string button)
    {
        // Each call builds and shows a new form, and the caller must dispose it.
        var form = new WelcomeForm(new ApiClient());
        form.Show();
        Ui.Field<TextBox>(form, "_txtEmail").Text = email;
        Ui.Field<TextBox>(form, "_txtPassword").Text = password;
        var clicked = Ui.Field<Button>(form, button);
        clicked.PerformClick();
        // Waits for the server call to end: the button is enabled again, and either the form has
        // closed on success or the status label shows a refusal.
        Ui.PumpUntil(() => clicked.Enabled && (!form.Visible || Ui.Field<Label>(form, "_lblStatus").Text != ""));
        return form;
    }

    /// <summary>
    /// Un vrai coffre (2 comptes) recopié dans le dossier « abime » avec des colonnes de comptes renommées
    /// (name, url, username…), sans logo ni favori ; sans les données du mot de passe principal si demandé.
    /// </summary>
    private string DamagedVault(string fileName, bool withMaster = true)
    {
        // NewVault provides the working vault at AppPaths.VaultDbPath with this master password.
        // The SQL below attaches that file as its source and copies the two encrypted entries as
        // they are stored.
        var vault = NewVault("principal-1");
        vault.AddEntry(new VaultEntry { Target = "Courriel", Link = "https://mail.exemple.fr", Username = "bob", Password = "p4ss" }, false);
        vault.AddEntry(new VaultEntry { Target = "Banque", Username = "alice", Password = "s3cret" }, false);

        var path = Path.Combine(Root, "abime", fileName);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // With pooling off, disposing the connection releases the file, so the repair can open it
        // at once.
        using var db = new SqliteConnection($"Data Source={path};Pooling=False");
        db.Open();
        using var cmd = db.CreateCommand();
        // The copied entries keep their encrypted values under other names: target becomes name,
        // link becomes url, username_enc becomes username, password_enc becomes password, and the
        // timestamps become created and updated. The copy has no logo or is_favorite column. When
        // withMaster is false, the three master-password keys are left out of vault_meta.
        cmd.CommandText = $"""
            ATTACH '{AppPaths.VaultDbPath}' AS src;
            CREATE TABLE vault_meta (key TEXT PRIMARY KEY, value TEXT);
            INSERT INTO vault_meta SELECT key, value FROM src.vault_meta
                {(withMaster ? "" : "WHERE key NOT IN ('master_hash', 'master_hash_salt', 'kdf_salt')")};
            CREATE TABLE vault_entries (id INTEGER PRIMARY KEY, name TEXT, url TEXT, username TEXT, password TEXT, created TEXT, updated TEXT);
            INSERT INTO vault_entries SELECT id, target, link, username_enc, password_enc, created_at, updated_at FROM src.vault_entries;
            DETACH src;
            """;
        cmd.ExecuteNonQuery();
        return path;
    }
}

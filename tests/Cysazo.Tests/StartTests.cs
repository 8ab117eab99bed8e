/*
 * Drives Forc3ApplicationContext through its private fields and methods, using the Ui reflection
 * helpers, and answers each modal window it opens. Ui.WhileModal hands every new modal to a
 * handler from a 50 ms timer, while Ui.PumpUntil keeps messages flowing until the test's condition
 * holds. Each test runs with its own data folder from TestData. Each test ends with
 * Close(context), which pumps 300 ms so the delayed start can run, then frees the manager, the
 * tray icon and the auto-lock timer.
 */
using Cysazo.Forms;
using Cysazo.Services;
using Microsoft.Win32;

namespace Cysazo.Tests;

/// <summary>Démarrage, premier lancement et déverrouillage, par Forc3ApplicationContext comme Program.Main le crée.</summary>
public class StartTests : TestData
{
    /// <summary>
    /// The test deletes the "Cysazo" value under this HKCU key before starting, so a value found
    /// afterwards can only come from the context.
    /// </summary>
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    [Fact]
    public void Start_shows_the_tray_menu_registers_autostart_and_purges_the_clear_folder()
    {
        // This folder lies under the temp folder, not under Root, so TestData.Dispose never
        // removes it; seeding it with a file before start shows that startup deletes it.
        var clearCopy = Path.Combine(Path.GetTempPath(), "Cysazo", "SecureOpen", "ouvert");
        Directory.CreateDirectory(clearCopy);
        File.WriteAllText(Path.Combine(clearCopy, "releve.txt"), "en clair");
        using (var run = Registry.CurrentUser.CreateSubKey(RunKey)) run.DeleteValue("Cysazo", throwOnMissingValue: false);

        // The assertions that follow run before any message pumping, so the tray icon, its menu,
        // the autostart value and the purge must all be done by the constructor itself.
        var context = new Forc3ApplicationContext();
        try
        {
            var tray = Ui.Field<NotifyIcon>(context, "_trayIcon");
            Assert.True(tray.Visible);
            // The menu texts are compared in order and OfType skips separators, so adding,
            // renaming or reordering an item fails this line.
            Assert.Equal(new[] { "Ouvrir le gestionnaire", "Dossier sécurisé...", "Générateur de mot de passe", "Licence", "Quitter" },
                tray.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().Select(i => i.Text));
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey))
                Assert.NotNull(run?.GetValue("Cysazo"));
            Assert.False(Directory.Exists(clearCopy));

            // Sans coffre, le démarrage différé ouvre la fenêtre de bienvenue (refermée ici : Cysazo quitte).
            var welcomed = false;
            // The handler runs from the WhileModal timer, which only ticks while PumpUntil calls
            // DoEvents; Cancel closes the welcome window directly.
            Ui.WhileModal(() => Ui.PumpUntil(() => welcomed), dialog =>
            {
                welcomed = dialog is WelcomeForm;
                Ui.Answer(dialog, DialogResult.Cancel);
            });
        }
        finally { Close(context); }
    }

    [Fact]
    public void First_launch_creates_the_account_the_vault_and_the_master_password_then_opens_the_manager()
    {
        // A "N" Guid gives 32 hex digits, so each run creates a distinct account email.
        var email = Guid.NewGuid().ToString("N") + "@exemple.fr";
        var chosen = Path.Combine(Root, "OneDrive", "coffre.db");
        Directory.CreateDirectory(Path.GetDirectoryName(chosen)!);

        var context = new Forc3ApplicationContext();
        try
        {
            // The timeout is raised from the 15 s default because the manager only becomes visible
            // after three dialogs have been answered in turn.
            Ui.WhileModal(
                () => Ui.PumpUntil(() => Ui.Field<MainManagerForm?>(context, "_mainForm")?.Visible == true, 60000),
                dialog =>
                {
                    // Any other modal matches no case and is left open, so the manager never shows
                    // and PumpUntil times out.
                    switch (dialog)
                    {
                        case WelcomeForm welcome:
                            Ui.Field<TextBox>(welcome, "_txtEmail").Text = email;
                            Ui.Field<TextBox>(welcome, "_txtPassword").Text = "compte-client";
                            Ui.Field<Button>(welcome, "_btnCreate").PerformClick();
                            break;
                        // GetProperty without binding flags finds only a public ChosenPath, so
                        // renaming it or hiding it breaks this case.
                        case VaultChoiceForm choice:
                            // Le choix passe d'ordinaire par un SaveFileDialog : on pose son résultat.
                            typeof(VaultChoiceForm).GetProperty("ChosenPath")!.SetValue(choice, chosen);
                            Ui.Answer(choice, DialogResult.OK);
                            break;
                        case MasterPasswordForm master:
                            Ui.Field<TextBox>(master, "_txtPassword").Text = "principal-1";
                            Ui.Field<TextBox>(master, "_txtConfirm").Text = "principal-1";
                            ((Button)master.AcceptButton).PerformClick();
                            break;
                    }
                });

            // AppPaths keeps the path picked in VaultChoiceForm, so a VaultService built with no
            // path opens that file.
            Assert.Equal(chosen, AppPaths.VaultDbPath);
            var vault = new VaultService(new CryptoService());
            Assert.Equal(email, vault.GetSetting("account_email"));
            Assert.False(string.IsNullOrEmpty(vault.GetSetting("session_token")));
            // A new account is stored as unlicensed, "0".
            Assert.Equal("0", vault.GetSetting("license_active"));
            Assert.True(vault.TryUnlock("principal-1"));
        }
        finally { Close(context); }
    }

    [Fact]
    public void A_vault_missing_from_its_place_is_announced_then_the_first_launch_runs_again()
    {
        // The configured path points into a folder that was never created, so the vault cannot be
        // found at startup.
        AppPaths.SetVaultDbPath(Path.Combine(Root, "disparu", "vault.db"));
        var seen = new List<string>();

        var context = new Forc3ApplicationContext();
        try
        {
            // Every dialog, the announcement included, is recorded and cancelled until the welcome
            // window shows up.
            Ui.WhileModal(
                () => Ui.PumpUntil(() => seen.Any(t => t.Contains("Bienvenue"))),
                dialog =>
                {
                    seen.Add(Ui.Text(dialog));
                    Ui.Answer(dialog, DialogResult.Cancel);
                });
            // The first dialog seen is the announcement of the missing vault, before the welcome
            // window.
            Assert.Contains("introuvable", seen[0]);
            // The configured path is cleared, so first launch runs again as if no vault had been
            // set.
            Assert.False(AppPaths.HasConfiguredVaultPath);
        }
        finally { Close(context); }
    }

    [Fact]
    public void Quit_on_a_free_vault_shows_the_closing_ad_then_purges_the_clear_folder()
    {
        // The vault is created at the default path under Root, so the delayed start finds one and
        // opens it instead of the welcome window.
        NewVault();
        var context = new Forc3ApplicationContext();
        try
        {
            // Démarrage différé : coffre ouvert et licence rafraîchie (version gratuite).
            Ui.PumpUntil(() => Ui.Field<VaultService?>(context, "_vault")?.GetSetting("license_active") == "0");
            // The folder is seeded only after startup, since the constructor already purged it
            // once.
            var clearCopy = Path.Combine(Path.GetTempPath(), "Cysazo", "SecureOpen", "ouvert");
            Directory.CreateDirectory(clearCopy);
            File.WriteAllText(Path.Combine(clearCopy, "releve.txt"), "en clair");
            var quit = Ui.Field<NotifyIcon>(context, "_trayIcon").ContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Quitter");

            var shown = new List<string>();
            // PerformClick runs the quit handler synchronously; each modal it shows is answered
            // through its _btnQuit field.
            Ui.WhileModal(quit.PerformClick, dialog =>
            {
                shown.Add(dialog.GetType().Name);
                Ui.Field<Button>(dialog, "_btnQuit").PerformClick();
            });

            // Assert.Single proves the closing ad is the only modal shown on quit.
            Assert.Equal("AdCloseForm", Assert.Single(shown));
            Assert.False(Directory.Exists(clearCopy));
        }
        finally { Close(context); }
    }

    [Fact]
    public void The_quick_popup_asks_the_master_password_once_and_refuses_a_wrong_one()
    {
        NewVault("principal-1").AddEntry(new Models.VaultEntry { Target = "Banque", Username = "moi", Password = "s3cret" }, false);
        // The wrong password is dequeued first, then the right one, within a single
        // MasterPasswordForm.
        var attempts = new Queue<string>(new[] { "mauvais", "principal-1" });
        var messages = new List<string>();

        var context = new Forc3ApplicationContext();
        try
        {
            Ui.WhileModal(
                () =>
                {
                    // The first call shows MasterPasswordForm modally; the handler below unlocks
                    // it, then the popup opens.
                    Ui.Call(context, "ShowQuickPopup");
                    Assert.Single(Application.OpenForms.OfType<QuickPopupForm>());
                    Application.OpenForms.OfType<QuickPopupForm>().Single().Close();
                    // Déjà déverrouillé pour cette session : plus de mot de passe demandé.
                    Ui.Call(context, "ShowQuickPopup");
                },
                dialog =>
                {
                    // The cast assumes that MasterPasswordForm is the only modal in this test; any
                    // other window throws inside the timer tick.
                    var master = (MasterPasswordForm)dialog;
                    var status = Ui.Field<Label>(master, "_lblStatus");
                    Ui.Field<TextBox>(master, "_txtPassword").Text = attempts.Dequeue();
                    ((Button)master.AcceptButton).PerformClick();
                    // The status is read after the wrong attempt, while the form is still open.
                    messages.Add(status.Text);
                    // One attempt remains after the first dequeue, so the right password follows
                    // in the same form.
                    if (attempts.Count > 0)
                    {
                        Ui.Field<TextBox>(master, "_txtPassword").Text = attempts.Dequeue();
                        ((Button)master.AcceptButton).PerformClick();
                    }
                });
            // Exactly one message means a single MasterPasswordForm was shown, so the second
            // ShowQuickPopup asked for nothing.
            Assert.Equal("Mot de passe principal incorrect.", messages.Single());
            // After the first popup is closed, the second call leaves exactly one open.
            Assert.Single(Application.OpenForms.OfType<QuickPopupForm>());
        }
        finally
        {
            // ToList copies the list first, because closing a form changes OpenForms during the
            // loop.
            foreach (var popup in Application.OpenForms.OfType<QuickPopupForm>().ToList()) popup.Close();
            Close(context);
        }
    }
}

using Cysazo.Forms;
using Cysazo.Models;
using Cysazo.Services;
using Microsoft.Win32;
using Timer = System.Windows.Forms.Timer;

namespace Cysazo;

/// <summary>
/// Cœur de l'app : icône en zone de notification (clic droit = menu, clic gauche
/// = popup rapide), gestion du verrouillage, et coordination des fenêtres.
/// </summary>
public class Forc3ApplicationContext : ApplicationContext
{
    private readonly NotifyIcon _trayIcon;
    private CryptoService _crypto = new();
    private VaultService? _vault;
    private readonly ApiClient _api = new();
    private LicenseService? _license;
    private MainManagerForm? _mainForm;
    private readonly Timer _autoLockTimer = new();

    /// <summary>
    /// Le mot de passe principal n'est en principe demandé qu'une fois (au
    /// déverrouillage du manager), puis le popup rapide réutilise la session.
    /// Réinitialisé au verrouillage automatique.
    /// </summary>
    private bool _quickPopupUnlockedThisSession;
    private bool _repairInProgress;

    public Forc3ApplicationContext()
    {
        _autoLockTimer.Tick += (_, _) => LockNow();

        SystemEvents.SessionSwitch += OnSessionSwitch;
        SystemEvents.PowerModeChanged += OnPowerModeChanged;

        var menu = new ContextMenuStrip();
        menu.Items.Add("Ouvrir le gestionnaire", null, (_, _) => OpenFullManager());
        menu.Items.Add("Dossier sécurisé...", null, (_, _) => OpenSecureFolder());
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Générateur de mot de passe", null, (_, _) => OpenPasswordGenerator());
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Licence", null, (_, _) => OpenLicense());
        menu.Items.Add(new ToolStripSeparator());
        menu.Items.Add("Quitter", null, (_, _) => RequestQuit());

        _trayIcon = new NotifyIcon
        {
            Icon = AppIcon.Default,
            Text = "Cysazo — gestionnaire de mots de passe",
            ContextMenuStrip = menu,
            Visible = true
        };
        _trayIcon.MouseClick += (_, e) =>
        {
            if (e.Button == MouseButtons.Left) ShowQuickPopup();
        };

        // On différe le premier affichage pour laisser la boucle de messages
        // Windows démarrer et afficher l'icône de la barre système AVANT toute
        // fenêtre modale bloquante (Welcome, choix de coffre, mot de passe,
        // MessageBox de réparation…). Sinon l'icône reste invisible
        // pendant que l'utilisateur navigue dans les dialogues de premier
        // lancement.
        StartupService.EnableAutoStart();
        SecureFolderService.CleanupTempCache();

        // The delay lets the message loop start and show the tray icon before any modal dialog of
        // the first launch.
        var startupTimer = new Timer { Interval = 200 };
        startupTimer.Tick += async (_, _) =>
        {
            startupTimer.Stop();
            // The timer is one-shot: stopped and disposed on the first tick so the startup flow
            // runs once. Awaiting it hands an exception to Application.ThreadException.
            startupTimer.Dispose();
            await RunStartupFlowAsync();
        };
        startupTimer.Start();
    }

    /// <summary>
    /// Schéma :
    ///   1) Premier lancement (pas de coffre) : Bienvenue cloud → choix du
    ///      coffre (nouveau ou existant) → mot de passe principal.
    ///   2) Coffre existant, mdp principal pas encore défini.
    ///   3) Mdp principal déjà défini → demandé au clic icône.
    /// </summary>
    private async Task RunStartupFlowAsync()
    {
        // Cas spécial : un coffre est déjà configuré mais Cysazo ne le trouve
        // plus à l'emplacement attendu (renommé, déplacé, synchro cloud non
        // démarrée, volume absent...). On prévient l'utilisateur plutôt que
        // de retomber silencieusement sur le parcours "premier lancement".
        if (AppPaths.HasConfiguredVaultPath && !File.Exists(AppPaths.VaultDbPath))
        {
            // The path is captured before ClearConfiguredVaultPath, since VaultDbPath may resolve
            // to a different location afterwards.
            var lostPath = AppPaths.VaultDbPath;
            MessageBox.Show(
                "Le coffre Cysazo est introuvable à son dernier emplacement connu :\n" +
                lostPath + "\n\nIl a peut-être été renommé, déplacé, ou son dossier synchronisé " +
                "(OneDrive, etc.) est temporairement indisponible.\n\n" +
                "Tu vas pouvoir indiquer où se trouve ton coffre existant, ou en créer un nouveau.",
                "Coffre introuvable", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // Clearing the stale path makes freshInstall true below only if no vault exists at the
            // default location either, sending the user through the vault choice.
            AppPaths.ClearConfiguredVaultPath();
        }

        bool freshInstall = !AppPaths.HasConfiguredVaultPath && !File.Exists(AppPaths.VaultDbPath);

        if (freshInstall)
        {
            // 1) Bienvenue cloud (connexion ou hors ligne)
            using var welcome = new WelcomeForm(_api);
            if (welcome.ShowDialog() != DialogResult.OK) { Quit(); return; }

            // 2) Choix du coffre
            using var choice = new VaultChoiceForm(
                "Où veux-tu stocker ton coffre Cysazo ? Tu peux créer un nouveau coffre, " +
                "ou reprendre un coffre existant (par exemple déjà présent dans ton OneDrive " +
                "depuis un autre ordinateur).");
            if (choice.ShowDialog() != DialogResult.OK) { Quit(); return; }

            AppPaths.SetVaultDbPath(choice.ChosenPath);

            // Settings can be written only once the vault is open; on failure the repair has
            // already been offered, so only quitting remains.
            if (!TryOpenVault(out _)) { Quit(); return; }  // réparation déjà proposée par TryOpenVault
            _vault!.SetSetting("account_email", welcome.Result?.Email ?? "");
            _vault.SetSetting("session_token", welcome.Result?.Token ?? "");

            // 3) Mot de passe principal
            if (choice.Mode == VaultChoiceMode.CreateNew)
            {
                using var createMaster = new MasterPasswordForm(_vault, MasterPasswordMode.Create, _api);
                if (createMaster.ShowDialog() != DialogResult.OK) { Quit(); return; }
            }
            else
            {
                // Coffre existant : on VERIFIE que le mot de passe correspond,
                // plutôt que d'en créer un nouveau par-dessus (ce qui ecraserait
                // l'ancien sel + hash et verrouillerait définitivement
                // l'utilisateur hors de son propre coffre).
                if (!AskMasterPassword(allowRepair: true)) { Quit(); return; }
            }
            // The password was just created or verified, so the quick popup must not ask for it a
            // second time.
            _quickPopupUnlockedThisSession = true;
            ResetAutoLockTimer();
            await _license!.RefreshFromServerAsync();
            ShowManagerWindow();
            return;
        }

        // A false result means the vault is unreadable and repair was refused or failed; the
        // context stays alive with only the tray icon.
        if (!TryOpenVault(out bool wasRepaired)) return;   // coffre illisible, refusé → on quitte

        // The repaired copy comes from the old file, so the session token stored there is reused;
        // OpenFullManager then asks for the master password.
        if (wasRepaired)
        {
            // Le coffre a été remplacé par une copie réparée : on restaure la
            // session et on chaîne directement sur le manager.
            _api.RestoreSession(_vault!.GetSetting("session_token"));
            await _license!.RefreshFromServerAsync();
            OpenFullManager();
        }
        else if (!_vault!.HasMasterPassword())
        {
            // Cas inhabituel : coffre existant mais sans mot de passe principal
            using (var welcome = new WelcomeForm(_api))
            {
                if (welcome.ShowDialog() != DialogResult.OK) { Quit(); return; }
                using var createMaster = new MasterPasswordForm(_vault, MasterPasswordMode.Create, _api);
                if (createMaster.ShowDialog() != DialogResult.OK) { Quit(); return; }

                _vault.SetSetting("account_email", welcome.Result?.Email ?? "");
                _vault.SetSetting("session_token", welcome.Result?.Token ?? "");
            }
            _quickPopupUnlockedThisSession = true;
            ResetAutoLockTimer();
            await _license!.RefreshFromServerAsync();
            ShowManagerWindow();
        }
        else
        {
            // A known master password means nothing is asked at startup; it is requested at the
            // first tray click or manager opening.
            _api.RestoreSession(_vault.GetSetting("session_token"));
            // Non bloquant : on tente le cloud en arrière-plan.
            await _license!.RefreshFromServerAsync();
        }
    }

    private void ShowQuickPopup()
    {
        // Vault opening comes before the unlock check, because AskMasterPassword dereferences
        // _vault.
        if (!EnsureVaultReady()) return;
        if (!EnsureUnlockedForQuickPopup()) return;
        ResetAutoLockTimer();

        List<VaultEntry> entries;
        try
        {
            entries = _vault!.GetAllEntries();
        }
        catch (Exception ex)
        {
            // Filet de secours : si le coffre tombe en erreur même au décryptage
            // (bien qu'on valide déjà à l'ouverture), on propose à tout moment
            // de le réparer plutôt que de laisser une exception non gérée.
            if (OfferVaultRepair(ex)) OpenFullManager();
            return;
        }

        var popup = new QuickPopupForm(entries);
        popup.FormClosed += (_, _) => popup.Dispose();
        popup.ShowAtCursor();
    }

    /// <summary>
    /// Le popup rapide (clic gauche sur l'icône de la barre système) est une
    /// porte d'entrée vers toutes les données du coffre (recherche +
    /// autocopie du mot de passe) : il doit le même niveau de protection que
    /// le manager, donc on demande le mot de passe principal — mais une seule
    /// fois par session, pour ne pas imposer deux saisies d'affilée à qui
    /// utilise le manager puis le popup (ou inversement).
    /// </summary>
    private bool EnsureUnlockedForQuickPopup()
    {
        if (_quickPopupUnlockedThisSession) return true;
        if (!AskMasterPassword()) return false;
        _quickPopupUnlockedThisSession = true;
        ResetAutoLockTimer();
        return true;
    }

    private void OpenSecureFolder()
    {
        // Without any vault, EnsureVaultReady would fail silently, so a message is shown first.
        if (_vault == null && !AppPaths.HasConfiguredVaultPath && !File.Exists(AppPaths.VaultDbPath))
        {
            MessageBox.Show("Configure d'abord ton coffre Cysazo (premier lancement) avant d'utiliser le dossier sécurisé.",
                "Cysazo", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        if (!EnsureVaultReady()) return;

        // Gating licence (29 €, lifetime uniquement) — même garde que les actions sensibles
        if (!_license!.IsLicensed)
        {
            var ask = MessageBox.Show(
                "Le dossier sécurisé est réservé aux licences à vie (29 €).\n\nVeux-tu consulter la page des tarifs ?",
                "Fonctionnalité verrouillée", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
            if (ask == DialogResult.Yes)
            {
                try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://vendor.example/cysazo/tarifs.php") { UseShellExecute = true }); }
                catch { }
            }
            return;
        }

        // The password is asked on every opening, even if the session is already unlocked.
        if (!AskMasterPassword()) return;

        SecureFolderService service;
        try
        {
            service = new SecureFolderService(_crypto);
            // The result is ignored; listing only makes a bad key or format fail before the window
            // opens.
            service.ListFiles();   // valide clé/coffre/format avant d'afficher la fenêtre
        }
        catch (Exception ex)
        {
            // Filet de secours : même logique que pour le popup rapide.
            if (OfferVaultRepair(ex)) OpenFullManager();
            return;
        }

        using var form = new SecureFolderForm(service);
        form.ShowDialog();
    }

    private void OpenFullManager()
    {
        if (!EnsureVaultReady()) return;
        if (!AskMasterPassword()) return;

        // Filet de secours : si le coffre est illisible (schéma corrompu,
        // colonne manquante, etc.), on propose une réparation assistée
        // plutôt que d'afficher une erreur brute.
        try
        {
            // The entries are read only to prove the vault decrypts; the manager loads its own
            // data in RefreshData.
            _vault!.GetAllEntries();
        }
        catch (Exception ex)
        {
            // After a successful repair the whole flow restarts so the repaired vault goes through
            // the password check too.
            if (OfferVaultRepair(ex)) OpenFullManager();
            return;
        }

        // Unlocking the manager also unlocks the quick popup for this session.
        _quickPopupUnlockedThisSession = true;
        ResetAutoLockTimer();
        ShowManagerWindow();
    }

    /// <summary>
    /// Ouvre le coffre du chemin enregistré. S'il est illisible, propose une
    /// réparation : repaired=true signale que le coffre ouvert est une copie
    /// réparée, ce qui permet à l'appelant de restaurer la session. Retourne
    /// false si le coffre reste illisible.
    /// </summary>
    private bool TryOpenVault(out bool repaired)
    {
        repaired = false;
        try
        {
            var vault = new VaultService(_crypto);
            var license = new LicenseService(_api, vault);
            // The result is ignored; the call exists to make an unreadable schema or format throw
            // here, inside the catch that offers repair.
            vault.HasMasterPassword();   // valide la structure (schéma, format)
            // Both fields are assigned only after the structural check passes, so callers never
            // see a half-opened vault paired with a license bound to another file.
            _vault = vault; _license = license;
            return true;
        }
        catch (Exception ex)
        {
            _vault = null; _license = null;
            // The return value mirrors the repair outcome: true means _vault and _license were
            // rebuilt on the repaired copy by ResetVaultServices, false leaves both null.
            repaired = OfferVaultRepair(ex);
            return repaired;
        }
    }

    /// <summary>
    /// Garantit que les services (crypto + coffre + licence) ciblent bien le
    /// fichier configuré, en (ré)ouvrant si nécessaire.
    /// </summary>
    private bool EnsureVaultReady()
    {
        if (_vault != null) return true;
        // No configured path and no default file means first launch is not done; nothing is opened
        // and no repair is offered.
        if (!AppPaths.HasConfiguredVaultPath && !File.Exists(AppPaths.VaultDbPath)) return false;
        if (!TryOpenVault(out bool wasRepaired)) return false;

        // Le coffre rouvert a été substitué (réparation) : on restaure la
        // session enregistrée dans le nouveau coffre.
        if (wasRepaired)
            _api.RestoreSession(_vault!.GetSetting("session_token"));
        return true;
    }

    /// <summary>
    /// Demande le mot de passe principal du coffre et le vérifie. S'il y a
    /// une erreur technique (sel/hash absent ou structure de coffre invalide),
    /// on la remonte avec le détail plutôt qu'un échec silencieux.
    ///
    /// Si le coffre est illisible, on propose une réparation puis on redemande
    /// le mot de passe une seule fois.
    /// </summary>
    private bool AskMasterPassword(bool allowRepair = true)
    {
        Exception? error;
        try
        {
            using var form = new MasterPasswordForm(_vault!, MasterPasswordMode.Verify, _api);
            var result = form.ShowDialog();
            // A non-null VaultError wins over the dialog result, so a technical failure is routed
            // to repair even when the form closed with OK.
            if (form.VaultError == null) return result == DialogResult.OK;
            error = form.VaultError;
        }
        catch (Exception ex)
        {
            error = ex;
        }

        // Erreur technique du coffre : on propose une réparation assistée,
        // puis on repropose la saisie du mot de passe une seule fois — au
        // lieu d'échouer silencieusement ou de crasher.
        if (!allowRepair || !OfferVaultRepair(error)) return false;
        // The retry passes allowRepair: false, so a repaired vault that still fails ends here with
        // false instead of looping through another repair offer.
        return AskMasterPassword(allowRepair: false);
    }

    /// <summary>
    /// Propose une réparation assistée du coffre pour un problème détecté
    /// (colonne manquante, fichier abîmé...), puis substitue le coffre
    /// réparé au chemin configuré si elle réussit. Retourne true si le
    /// coffre a été remplacé par une copie réparée et rouvert.
    /// </summary>
    private bool OfferVaultRepair(Exception error)
    {
        // The guard stops a nested repair: a MasterPasswordForm opened during repair that fails
        // again would call back here and stack a second repair dialog over the first; returning
        // false makes the outer caller simply give up.
        if (_repairInProgress) return false;   // coupe court à toute boucle de rappel Verify → AskMasterPassword
        var logPath = ErrorLog.Write(error);

        var path = AppPaths.VaultDbPath;
        var choice = MessageBox.Show(
            "Cysazo n'arrive pas à lire ton coffre :\n" + path +
            "\n\nDétail : " + error.Message +
            "\n\nLe fichier est peut-être endommagé (colonne manquante ou abîmée, " +
            "synchronisation cloud interrompue...).\n\n" +
            "Veux-tu que Cysazo tente de le réparer ?\n\n" +
            "•  ton coffre actuel n'est PAS modifié : la réparation se fait sur une copie ;\n" +
            "•  aucun compte n'est supprimé ;\n" +
            "•  si la copie réparée s'ouvre correctement, elle devient ton coffre principal " +
            "et ton mot de passe principal te sera demandé.",
            "Cysazo — Coffre illisible", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

        if (choice != DialogResult.Yes) return false;

        _repairInProgress = true;
        VaultRepairResult result;
        try
        {
            Cursor.Current = Cursors.WaitCursor;
            result = VaultRepairService.Repair(path);
        }
        finally
        {
            Cursor.Current = Cursors.Default;
            _repairInProgress = false;
        }

        var analysis = result.Actions.Count > 0
            ? "\n\nAnalyse :\n• " + string.Join("\n• ", result.Actions)
            : "";

        if (!result.Success)
        {
            MessageBox.Show(
                "La réparation n'a pas abouti :\n\n" +
                result.FailureReason + analysis +
                "\n\nTon coffre d'origine n'a pas été modifié." +
                (logPath == null ? "" : "\nJournal des erreurs : " + logPath),
                "Cysazo — Réparation impossible",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        // The configured path switches to the repaired copy before services are rebuilt, because
        // VaultService reads the path at construction; on failure it is set back to the original.
        AppPaths.SetVaultDbPath(result.RepairedPath!);

        // Reconstruit tous les services ciblant désormais le nouveau chemin ;
        // si l'ouverture échoue, on revient au coffre d'origine.
        try
        {
            ResetVaultServices();
        }
        catch (Exception ex)
        {
            ErrorLog.Write(ex);
            // Rolls the configured path back to the original vault so the next start does not
            // target a copy that would not open.
            AppPaths.SetVaultDbPath(path);   // revient à l'état d'avant la tentative
            _vault = null; _license = null;
            MessageBox.Show(
                "Le coffre réparé n'a finalement pas pu être ouvert : " + ex.Message +
                "\n\nTon coffre d'origine reste le coffre principal, inchangé.",
                "Cysazo — Réparation impossible",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        MessageBox.Show(
            $"Coffre réparé ! {result.EntriesRecovered} compte{(result.EntriesRecovered > 1 ? "s" : "")} récupéré{(result.EntriesRecovered > 1 ? "s" : "")}" +
            (result.SecureFilesRecovered > 0
                ? $", {result.SecureFilesRecovered} fichier(s) du dossier sécurisé"
                : "") + "." +
            analysis +
            "\n\nNouveau coffre principal :\n" + result.RepairedPath +
            "\n\nTon coffre d'origine est conservé intact (tu pourras le supprimer " +
            "une fois tout vérifié) :\n" + path +
            "\n\nSaisis maintenant ton mot de passe principal pour ouvrir le coffre réparé.",
            "Cysazo — Coffre réparé", MessageBoxButtons.OK, MessageBoxIcon.Information);
        return true;
    }

    /// <summary>
    /// Repart de zéro sur le chemin de coffre courant (par exemple après
    /// substitution par un coffre réparé) : tout verrouillé, services
    /// reconstruits ciblant le bon fichier, fenêtre principale fermée.
    /// </summary>
    private void ResetVaultServices()
    {
        _autoLockTimer.Stop();
        _quickPopupUnlockedThisSession = false;
        // The old key is locked before the instance is replaced, so nothing keeps it usable once
        // the path changes.
        _crypto.Lock();
        _crypto = new CryptoService();
        if (_mainForm != null)
        {
            _mainForm.Hide();
            _mainForm.Dispose();
            _mainForm = null;
        }
        // Clearing first means an exception from the constructors below leaves both fields null
        // rather than pointing at services built on the discarded CryptoService.
        _vault = null; _license = null;   // repart d'un état propre même si ce qui suit lève une exception
        var vault = new VaultService(_crypto);
        _license = new LicenseService(_api, vault);
        _vault = vault;
    }

    private void ShowManagerWindow()
    {
        // The form is rebuilt when null or disposed, because ResetVaultServices disposes it and it
        // must be bound to the current vault and license.
        if (_mainForm == null || _mainForm.IsDisposed)
        {
            _mainForm = new MainManagerForm(_vault!, _license!,
                onVaultRestored: ReloadVaultFromDisk,
                api: _api,
                onAutoLockChanged: ReconfigureAutoLock,
                openSecureFolder: OpenSecureFolder,
                lockNow: LockNow);
        }
        _mainForm!.RefreshData();
        _mainForm.Show();
        _mainForm.WindowState = FormWindowState.Normal;
        _mainForm.BringToFront();
        _mainForm.Activate();
        // Force le paint immédiat des contrôles (sinon liste vide en attendant
        // la prochaine interaction).
        _mainForm.Refresh();
    }

    private void OpenLicense()
    {
        if (!EnsureVaultReady()) return;
        using var form = new LicenseForm(_license!);
        form.ShowDialog();
    }

    private void OpenPasswordGenerator()
    {
        using var form = new PasswordGeneratorForm();
        form.ShowDialog();
    }

    /// <summary>
    /// Recharge le coffre depuis le nouveau chemin configuré et, s'il est lisible,
    /// rouvre directement le manager principal pour que les données affichées
    /// correspondent déjà au coffre choisi (au lieu d'attendre un nouveau
    /// cycle déverrouillage → clic icône en barre système).
    /// </summary>
    public void ReloadVaultFromDisk()
    {
        // Verrouille et reconstruit les services EN PREMIER : l'ancienne clé
        // ne doit pas survivre, même si le nouveau chemin est illisible.
        try
        {
            ResetVaultServices();
            _api.RestoreSession(_vault!.GetSetting("session_token"));
        }
        catch (Exception ex)
        {
            // Le nouveau coffre n'est pas ouvrable : on propose la réparation
            // plutôt que de quitter brutalement le manager.
            _vault = null; _license = null;
            if (!OfferVaultRepair(ex)) return;
            // Reached only after a successful repair, so _vault was rebuilt by ResetVaultServices
            // and is non-null.
            _api.RestoreSession(_vault!.GetSetting("session_token"));
        }

        // Le dialogue Paramètres est peut-être encore en train de se fermer :
        // on diffère l'ouverture du manager via SynchronizationContext.Post()
        // pour laisser la boucle de messages modale se terminer d'abord.
        var sc = SynchronizationContext.Current;
        // Without a SynchronizationContext the manager opens synchronously, possibly while the
        // Settings dialog is still closing.
        if (sc != null) sc.Post(_ => OpenFullManager(), null);
        else OpenFullManager();
    }

    private void ResetAutoLockTimer()
    {
        if (_vault == null) return;
        int minutes = MainManagerForm.ReadAutoLockMinutes(_vault);
        _autoLockTimer.Stop();
        // Zero or a negative value means never; the timer stays stopped.
        if (minutes <= 0) return;   // "Jamais"

        // Example: 5 minutes gives 5 × 60 × 1000 = 300000 ms.
        _autoLockTimer.Interval = minutes * 60 * 1000;
        _autoLockTimer.Start();
    }

    /// <summary>Appelé quand l'utilisateur change le délai dans Paramètres.</summary>
    private void ReconfigureAutoLock(int minutes) => ResetAutoLockTimer();

    /// <summary>
    /// Locking only hides the manager and resets the session flag; the vault and key stay loaded,
    /// and the next opening asks for the password again.
    /// </summary>
    private void LockNow()
    {
        _autoLockTimer.Stop();
        _quickPopupUnlockedThisSession = false;
        if (_mainForm != null && !_mainForm.IsDisposed && _mainForm.Visible)
        {
            _mainForm.Hide();
        }
    }

    private void OnSessionSwitch(object? sender, SessionSwitchEventArgs e)
    {
        // Écran verrouillé, session changée ou Fast User Switching → on verrouille
        if (e.Reason is SessionSwitchReason.SessionLock
                     or SessionSwitchReason.SessionLogoff
                     or SessionSwitchReason.ConsoleDisconnect
                     or SessionSwitchReason.RemoteDisconnect)
        {
            LockNow();
        }
    }

    private void OnPowerModeChanged(object? sender, PowerModeChangedEventArgs e)
    {
        if (e.Mode == PowerModes.Suspend)
        {
            // Machine qui se met en veille → on verrouille juste avant
            LockNow();
        }
    }

    private void RequestQuit()
    {
        // The closing dialog is shown only when a license service exists and is not licensed;
        // without an open vault the app quits directly.
        if (_license != null && !_license.IsLicensed)
        {
            using var close = new AdCloseForm();
            var result = close.ShowDialog();
            if (result != DialogResult.OK) return;   // l'utilisateur est resté dans l'app
        }
        Quit();
    }

    private void Quit()
    {
        SystemEvents.SessionSwitch -= OnSessionSwitch;
        SystemEvents.PowerModeChanged -= OnPowerModeChanged;
        _autoLockTimer.Stop();
        _autoLockTimer.Dispose();
        // The temporary folder is purged before the key is locked.
        SecureFolderService.CleanupTempCache();   // purge le dossier temporaire ouvert dans une app
        _crypto.Lock();
        _trayIcon.Visible = false;
        _trayIcon.Dispose();
        Application.Exit();
    }
}

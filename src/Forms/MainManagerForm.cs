/*
 * Runs the main password-manager window. It is a borderless form with a hand-built title bar, a
 * side menu, a filterable account list and an editable detail panel. Every entry is loaded from
 * VaultService into _allEntries. ApplyFilter narrows that set by the search text into the list,
 * and a list selection flows into the detail panel. Saves, deletes and favorite toggles write to
 * the vault and then reload. Most actions that move away from the current entry go first through
 * ConfirmLeaveDetail, which can trigger a save and reads back _lastSaveSucceeded. A close by the
 * user only hides the window, and hiding clears everything shown; dragging, resizing and
 * maximizing are handled by hand through hit-testing and MaximizedBounds.
 */
using System.ComponentModel;
using System.Drawing;
using Cysazo.Models;
using Cysazo.Services;
using Cysazo.UI;

namespace Cysazo.Forms;

/// <summary>
/// Gestionnaire de mots de passe : volet latéral (marque, recherche, menu, quota, licence, version)
/// + liste des comptes filtrable + panneau de détail modifiable inline.
/// Copie du mot de passe par bouton ou double-clic (effacement auto du presse-papier).
/// </summary>
public class MainManagerForm : Form
{
    /// <summary>
    /// Holds every entry, the settings and the crypto state; RefreshAll reads nothing while its
    /// Crypto is locked.
    /// </summary>
    private readonly VaultService _vault;
    private readonly LicenseService _license;
    /// <summary>
    /// Invoked in place of a local refresh after a full backup restore, or when ConfigForm reports
    /// VaultChanged.
    /// </summary>
    private readonly Action _onVaultRestored;
    private readonly ApiClient _api;
    /// <summary>
    /// Receives the newly chosen auto-lock delay in minutes, with 0 for never, right after it is
    /// stored in the vault settings.
    /// </summary>
    private readonly Action<int> _onAutoLockChanged;
    /// <summary>
    /// Optional; when null, the secure-folder menu item shows an information box instead.
    /// </summary>
    private readonly Action? _openSecureFolder;
    /// <summary>
    /// Optional; when null, locking only hides the window, and hiding still clears the display
    /// through OnVisibleChanged.
    /// </summary>
    private readonly Action? _lockNow;

    /// <summary>
    /// The auto-lock delay is stored under this key as a decimal string and parsed back by
    /// ReadAutoLockMinutes.
    /// </summary>
    public const string AutoLockSettingKey = "autolock_minutes";
    public const int DefaultAutoLockMinutes = 15;
    /// <summary>
    /// Choices offered in the settings submenu; the minute value is both stored and passed to the
    /// auto-lock callback, with 0 turning the lock off.
    /// </summary>
    private static readonly (int Minutes, string Label)[] AutoLockChoices =
    { (0, "Jamais"), (5, "Après 5 minutes"), (15, "Après 15 minutes"), (30, "Après 30 minutes"), (60, "Après 1 heure") };

    /// <summary>
    /// These keys tie each SidebarMenu item to its branch in OnMenuClicked, so a key must match in
    /// both places.
    /// </summary>
    private const string MenuAccounts = "accounts";
    private const string MenuGenerator = "generator";
    private const string MenuSecure = "secure";
    private const string MenuSettings = "settings";
    private const string MenuBackup = "backup";

    /// <summary>
    /// Computed on every access rather than stored once.
    /// </summary>
    private int SidebarWidth => Theme.D(272);
    /// <summary>
    /// Serves as the form padding in the normal state and as the width of the resize band tested in
    /// WndProc.
    /// </summary>
    private int ResizeBorder => Theme.D(6);
    /// <summary>
    /// Set to false before a save is requested and set to true by SaveEntry only after the vault
    /// write succeeds; ConfirmLeaveDetail reads it back to decide whether to go on.
    /// </summary>
    private bool _lastSaveSucceeded;

    // UI
    private Panel _titleBar = null!;
    private BrandHeader _brand = null!;
    private SearchBox _search = null!;
    private ModernButton _addButton = null!;
    private IconButton _minButton = null!;
    private IconButton _maxButton = null!;
    private IconButton _closeButton = null!;

    private SidebarMenu _menu = null!;
    private Panel _quotaHost = null!;
    private QuotaCard _quota = null!;
    private VersionFooter _footer = null!;

    private ListHeader _listHeader = null!;
    private AccountList _list = null!;
    private AccountDetailPanel _detail = null!;

    /// <summary>
    /// Unfiltered copy of every vault entry. The list shows a filtered subset, but favorites,
    /// totals, quota and id lookups all use this full set. It is emptied when the form is hidden.
    /// </summary>
    private List<VaultEntry> _allEntries = new();

    private IContainer? components = null;

    /// <summary>
    /// Stores the services and callbacks, builds the controls, then refreshes on both Load and
    /// Shown; each refresh is skipped while the vault is locked.
    /// </summary>
    public MainManagerForm(VaultService vault, LicenseService license, Action onVaultRestored,
        ApiClient api, Action<int> onAutoLockChanged, Action? openSecureFolder = null, Action? lockNow = null)
    {
        _vault = vault;
        _license = license;
        _onVaultRestored = onVaultRestored;
        _api = api;
        _onAutoLockChanged = onAutoLockChanged;
        _openSecureFolder = openSecureFolder;
        _lockNow = lockNow;

        // Must run before BuildUi, whose computed Size replaces the ClientSize set in
        // InitializeComponent.
        InitializeComponent();
        Icon = AppIcon.Default;
        KeyPreview = true;
        BuildUi();
        Load += (_, _) => RefreshAll();
        Shown += (_, _) => RefreshAll();
    }

    /// <summary>Lit le délai de verrouillage automatique configuré (0 = jamais).</summary>
    public static int ReadAutoLockMinutes(VaultService vault)
    {
        // A missing or non-numeric setting falls back to 15 minutes. Any integer that parses is
        // returned unchanged, even one not in AutoLockChoices: "45" gives 45.
        var raw = vault.GetSetting(AutoLockSettingKey);
        return int.TryParse(raw, out var minutes) ? minutes : DefaultAutoLockMinutes;
    }

    /// <summary>
    /// Entry point for outside callers; it behaves like RefreshAll, so it also returns at once
    /// while the vault is locked.
    /// </summary>
    public void RefreshData() => RefreshAll();

    private void BuildUi()
    {
        // Scale is the DPI relative to 96, so 144 dpi gives 1.5. It is set first, before any other
        // layout value in this method is computed.
        using (var g = CreateGraphics()) Theme.Scale = g.DpiX / 96f;

        SuspendLayout();
        BackColor = Theme.Bg;
        ForeColor = Theme.Text;
        Font = Theme.Ui(10f);
        Padding = new Padding(ResizeBorder);   // bordure invisible pour les redimensionnements

        // Dimensions initiales + minimum, bornés au bureau disponible (marge côté petits écrans).
        var workArea = Screen.FromPoint(Cursor.Position).WorkingArea;
        // Each minimum is capped by the work area so the window can always fit. The initial size
        // takes the smaller of the preferred size and 94% of the work area, so a work area 1280
        // pixels wide allows at most 1203.
        MinimumSize = new Size(Math.Min(Theme.D(1180), workArea.Width), Math.Min(Theme.D(660), workArea.Height));
        Size = new Size(Math.Min(Theme.D(1380), (int)(workArea.Width * 0.94)), Math.Min(Theme.D(860), (int)(workArea.Height * 0.94)));

        // ============ Barre de titre arrondie ============
        _titleBar = new Panel { Dock = DockStyle.Top, Height = Theme.D(78), BackColor = Theme.Bg };

        _brand = new BrandHeader { BackColor = Theme.Bg };

        _search = new SearchBox { Height = Theme.D(46) };
        // Every change to the search text re-runs ApplyFilter over _allEntries.
        _search.Input.TextChanged += (_, _) => ApplyFilter();
        _search.Input.KeyDown += (_, e) =>
        {
            // The Down arrow moves focus into the account list, and SuppressKeyPress stops the
            // textbox from handling the key as well.
            if (e.KeyCode == Keys.Down) { _list.Focus(); e.SuppressKeyPress = true; }
        };

        _addButton = new ModernButton
        {
            Text = "Ajouter un compte",
            Glyph = Glyphs.Add,
            Size = new Size(Theme.D(214), Theme.D(46)),
            FontSize = 11f
        };
        _addButton.Click += (_, _) => StartNewEntry();

        _minButton = new IconButton(Glyphs.Minimize, "Réduire", 44) { GlyphSize = 10f };
        _maxButton = new IconButton(Glyphs.Maximize, "Agrandir", 44) { GlyphSize = 10f };
        // For a close by the user this only hides the window; see OnFormClosing.
        _closeButton = new IconButton(Glyphs.Close, "Fermer (Cysazo reste dans la zone de notification)", 44)
        {
            GlyphSize = 10f,
            HoverBackColor = Theme.Accent,
            HoverGlyphColor = Color.White
        };
        _minButton.Click += (_, _) => WindowState = FormWindowState.Minimized;
        _maxButton.Click += (_, _) => ToggleMaximize();
        _closeButton.Click += (_, _) => Close();

        _titleBar.Controls.AddRange(new Control[] { _brand, _search, _addButton, _minButton, _maxButton, _closeButton });
        // The buttons and the search box are placed by hand in LayoutTitleBar, so it runs on each
        // resize of the title bar.
        _titleBar.Resize += (_, _) => LayoutTitleBar();

        foreach (Control c in new Control[] { _titleBar, _brand })
        {
            c.MouseDown += (_, e) =>
            {
                // Only a single left click starts the drag, so the second click of a double-click
                // still reaches DoubleClick and toggles maximize.
                if (e.Button == MouseButtons.Left && e.Clicks == 1) Native.BeginWindowDrag(this);
            };
            c.DoubleClick += (_, _) => ToggleMaximize();
        }

        // ============ Volet latéral : marque · menu · actions compactes ============
        var sidebar = new Panel
        {
            Dock = DockStyle.Left,
            Width = SidebarWidth,
            BackColor = Theme.Bg,
            Padding = new Padding(0, Theme.D(8), Theme.D(2), 0)
        };

        _menu = new SidebarMenu { Dock = DockStyle.Top, BackColor = Theme.Bg, SelectedKey = MenuAccounts };
        _menu.Add(MenuAccounts, Glyphs.Key, "Comptes");
        _menu.Add(MenuGenerator, Glyphs.Refresh, "Générateur de mot de passe");
        _menu.Add(MenuSecure, Glyphs.Folder, "Dossier sécurisé");
        _menu.Add(MenuSettings, Glyphs.Settings, "Paramètres");
        _menu.Add(MenuBackup, Glyphs.Cloud, "Sauvegarde / Restauration");
        // ItemClicked passes the clicked item and a screen anchor that places the popup menus.
        _menu.ItemClicked += OnMenuClicked;

        _quota = new QuotaCard { Dock = DockStyle.Fill };
        _quota.OffersButton.Click += (_, _) => OpenLicenseForm();

        _quotaHost = new Panel
        {
            Dock = DockStyle.Bottom,
            BackColor = Theme.Bg,
            Padding = new Padding(Theme.D(14), Theme.D(8), Theme.D(12), Theme.D(4))
        };
        _quotaHost.Controls.Add(_quota);

        _footer = new VersionFooter { Dock = DockStyle.Bottom };
        // The lock button goes through LockNow, which checks for unsaved edits first.
        _footer.LockButton.Click += (_, _) => LockNow();

        // Réinsertion dans l'ordre visuel : menu d'abord, puis Bottom (version, puis quota au-dessus).
        sidebar.Controls.Add(_menu);
        sidebar.Controls.Add(_quotaHost);
        sidebar.Controls.Add(_footer);

        // ============ Corps : liste + détail ============
        var body = new Panel
        {
            Dock = DockStyle.Fill,
            BackColor = Theme.Bg,
            Padding = new Padding(Theme.D(8), Theme.D(2), Theme.D(10), Theme.D(10))
        };

        var cardPanel = new RoundedPanel
        {
            Dock = DockStyle.Fill,
            Radius = 16,
            Padding = new Padding(Theme.D(18), Theme.D(12), Theme.D(14), Theme.D(16))
        };
        _listHeader = new ListHeader { Dock = DockStyle.Top, Height = Theme.D(72) };
        _list = new AccountList { Dock = DockStyle.Fill };
        // Selection in the list drives the detail panel through OnListSelectionChanged. Copy, edit
        // and favorite requests from the list reuse the handlers shared with the detail panel.
        _list.SelectionChanged += OnListSelectionChanged;
        _list.CopyPasswordRequested += entry => CopyPassword(entry);
        _list.EditRequested += _ => _detail.FocusName();
        _list.FavoriteToggled += ToggleFavorite;
        cardPanel.Controls.Add(_list);
        cardPanel.Controls.Add(_listHeader);

        var cardGap = new Panel { Dock = DockStyle.Right, Width = Theme.D(16), BackColor = Theme.Bg };
        _detail = new AccountDetailPanel { Dock = DockStyle.Right, Width = Theme.D(440) };
        _detail.SaveRequested += SaveEntry;
        _detail.DeleteRequested += DeleteEntry;
        _detail.CancelNewRequested += CancelNewEntry;
        _detail.AddRequested += StartNewEntry;
        _detail.FavoriteToggled += ToggleFavorite;
        // Messages from the detail panel are shown as toasts in the list header.
        _detail.Notify += (message, error) => _listHeader.ShowToast(message, error);

        body.Controls.Add(cardPanel);
        body.Controls.Add(cardGap);
        body.Controls.Add(_detail);

        // Ordre d'ajout = ordre d'empilement DockStyle : Fill d'abord, puis Left, puis Top
        Controls.Add(body);
        Controls.Add(sidebar);
        Controls.Add(_titleBar);
        // LayoutTitleBar runs explicitly once layout resumes, so the title-bar controls are placed
        // even if no Resize event fired after they were added.
        ResumeLayout(performLayout: true);
        LayoutTitleBar();
    }

    private void LayoutTitleBar()
    {
        // Returns early if called before BuildUi has created the title bar.
        if (_titleBar is null) return;
        var h = _titleBar.Height;
        var w = _titleBar.Width;

        _brand.SetBounds(0, 0, SidebarWidth, h);

        // The window buttons go right to left from the right edge (close, then maximize, then
        // minimize) with small gaps, centered vertically and lifted slightly above center.
        var closeY = (h - _closeButton.Height) / 2 - Theme.D(4);
        _closeButton.Location = new Point(w - _closeButton.Width - Theme.D(4), closeY);
        _maxButton.Location = new Point(_closeButton.Left - _maxButton.Width - Theme.D(2), closeY);
        _minButton.Location = new Point(_maxButton.Left - _minButton.Width - Theme.D(2), closeY);

        // The add button sits to the left of the minimize button, so its position depends on the
        // three placements above.
        _addButton.Location = new Point(_minButton.Left - Theme.D(20) - _addButton.Width, (h - _addButton.Height) / 2);

        // Barre de recherche étalée : du bord du volet latéral jusqu'au bouton Ajouter.
        var searchLeft = SidebarWidth + Theme.D(8);
        // The search width is the room between its left edge and the add button, clamped between
        // Theme.D(200) and Theme.D(620).
        var searchWidth = Math.Max(Theme.D(200), Math.Min(Theme.D(620), _addButton.Left - Theme.D(24) - searchLeft));
        _search.SetBounds(searchLeft, (h - _search.Height) / 2, searchWidth, _search.Height);
    }

    // ---------------- Rafraîchissement ----------------

    private void RefreshAll()
    {
        // Nothing is read from a locked vault; if Load or Shown fires while locked, the display
        // stays as it is.
        if (!_vault.Crypto.IsUnlocked) return;
        // To remember what to reselect, the entry in the detail panel takes priority over the list
        // selection.
        var previousSelection = _detail.CurrentEntryId ?? _list.SelectedEntry?.Id;
        // ReloadEntries runs ApplyFilter, which already restores the list selection to the detail
        // entry without notifying.
        ReloadEntries();

        // Une fiche en cours de création n'est jamais écrasée par un rafraîchissement
        if (_detail.Mode == DetailMode.Edit && previousSelection is int selectedId)
        {
            var stillThere = _allEntries.FirstOrDefault(e => e.Id == selectedId);
            // If the edited entry has left the vault, the detail is cleared. If it still exists
            // with no unsaved edits, it is shown again with fresh data. With unsaved edits it is
            // left untouched.
            if (stillThere is null)
            {
                _detail.ShowEmpty();
                _list.SetSelected(null, notify: true);
            }
            else if (!_detail.IsDirty)
            {
                _detail.ShowEntry(stillThere);
                _list.SetSelected(selectedId, notify: true);
            }
        }
        // License state is refreshed last, once _allEntries holds the new count.
        RefreshLicenseState();
    }

    private void ReloadEntries()
    {
        // On a read failure the list is emptied and an error toast is shown; the filter still
        // runs, so the list and counts reflect the empty set.
        try { _allEntries = _vault.GetAllEntries(); }
        catch (Exception ex)
        {
            _allEntries = new List<VaultEntry>();
            _listHeader.ShowToast("Lecture du coffre impossible : " + ex.Message, error: true);
        }
        ApplyFilter();
    }

    private void ApplyFilter()
    {
        // Surrounding spaces are trimmed, so a search made only of spaces counts as no search.
        var term = _search.Input.Text.Trim();
        IEnumerable<VaultEntry> filtered = _allEntries;
        if (term.Length > 0)
        {
            // Matching is a case-insensitive substring test in the current culture over target,
            // username and link only; the password is never searched.
            filtered = _allEntries.Where(e =>
                e.Target.Contains(term, StringComparison.CurrentCultureIgnoreCase) ||
                e.Username.Contains(term, StringComparison.CurrentCultureIgnoreCase) ||
                e.Link.Contains(term, StringComparison.CurrentCultureIgnoreCase));
        }
        var filteredList = filtered.ToList();   // évite une double évaluation de l'énumération

        // The empty-state text tells "no match for this search" apart from "vault has no accounts
        // yet".
        if (term.Length > 0)
        {
            _list.EmptyTitle = "Aucun résultat";
            _list.EmptySubtitle = "Aucun compte ne correspond à « " + term + " ».";
        }
        else
        {
            _list.EmptyTitle = "Aucun compte pour l'instant";
            _list.EmptySubtitle = "Cliquez sur « Ajouter un compte » pour enregistrer votre premier identifiant.";
        }
        _list.SetItems(filteredList);
        // Reselects the entry shown in the detail panel without raising SelectionChanged, so
        // filtering never starts the leave-confirmation flow.
        _list.SetSelected(_detail.CurrentEntryId, notify: false);

        var favoritesCount = _allEntries.Count(e => e.IsFavorite);
        // With the term "mail" and 3 matches this gives "3 résultats pour « mail »". With no term
        // and 1 favorite it gives "1 favori en tête de liste", and with neither it is null. Only
        // counts above 1 take the plural s, so 0 stays singular.
        var subtitle = term.Length > 0
            ? $"{filteredList.Count} résultat{(filteredList.Count > 1 ? "s" : "")} pour « {term} »"
            : favoritesCount > 0 ? $"{favoritesCount} favori{(favoritesCount > 1 ? "s" : "")} en tête de liste" : null;
        // The header count is always the total, not the filtered count.
        _listHeader.SetCount(_allEntries.Count, subtitle);

        var accountsItem = _menu.Get(MenuAccounts);
        // The Accounts badge shows the total entry count, and Invalidate repaints the menu with
        // it.
        if (accountsItem is not null) accountsItem.Badge = _allEntries.Count.ToString();
        _menu.Invalidate();
    }

    private void RefreshLicenseState()
    {
        var licensed = _license.IsLicensed;
        // The quota card gets the total count, the free limit and the license flag; the host panel
        // height is then fitted to the card's desired height plus its padding.
        _quota.UpdateState(_allEntries.Count, VaultService.FreeEntryLimit, licensed);
        _quotaHost.Height = _quota.DesiredHeight + _quotaHost.Padding.Vertical;

        var secureItem = _menu.Get(MenuSecure);
        if (secureItem is not null)
        {
            // Unlicensed users see a Premium badge on the secure-folder item; licensed users see
            // no badge.
            secureItem.Badge = licensed ? null : "Premium";
            secureItem.BadgeIsPremium = true;
        }
        _menu.Invalidate();
    }

    private void OnListSelectionChanged(VaultEntry? entry)
    {
        // Null selections are ignored here; the code that clears the selection also clears the
        // detail itself.
        if (entry is null) return;
        // Selecting again the entry already being edited does nothing, so no confirmation is
        // asked.
        if (_detail.Mode == DetailMode.Edit && _detail.CurrentEntryId == entry.Id) return;

        // If the user cancels the prompt or the save fails, the list is set back to the editor's
        // entry with notify. The checks above then ignore that event, because its id matches or it
        // is null.
        if (!ConfirmLeaveDetail())
        {
            // Revert the selection to what's still displayed in the editor
            _list.SetSelected(_detail.CurrentEntryId, notify: true);
            return;
        }

        // The copy in _allEntries is preferred over the event's object, which is used only if the
        // id is not found.
        var fresh = _allEntries.FirstOrDefault(e => e.Id == entry.Id) ?? entry;
        _list.SetSelected(fresh.Id, notify: true);
        _detail.ShowEntry(fresh);
    }

    /// <summary>
    /// Gère les modifications non enregistrées au moment de quitter la fiche (onglet menu, autre
    /// compte, etc.), sur le modèle « nouveau document dans Notepad » : Enregistrer / Ne pas
    /// enregistrer / Annuler.
    /// </summary>
    private bool ConfirmLeaveDetail()
    {
        // There is nothing to confirm when the detail has no unsaved edits.
        if (!_detail.IsDirty) return true;

        // The prompt names the entry, or says "ce nouveau compte" when the name field is empty.
        var what = _detail.CurrentName.Length > 0 ? $"« {_detail.CurrentName} »" : "ce nouveau compte";
        var answer = MessageBox.Show(this,
            $"Vous avez des modifications non enregistrés sur {what}.\n\nVoulez-vous les enregistrer ?",
            "Cysazo — Modifications non enregistrées",
            MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        switch (answer)
        {
            case DialogResult.Yes:
                // Enregistrer (création comme modification) ; en cas d'échec le détail reste
                // affiché et l'action lancée est interrompue pour laisser l'utilisateur corriger.
                _lastSaveSucceeded = false;
                // The flag is read right after RequestSave, so leaving is allowed only if
                // SaveEntry ran and succeeded during that call; a quota refusal or an exception
                // leaves it false.
                _detail.RequestSave();
                return _lastSaveSucceeded;
            // No drops the edits and lets the action go on; Cancel, or closing the box, stops it.
            case DialogResult.No:
                return true;
            default:
                return false;
        }
    }

    // ---------------- Ajout / modification / suppression ----------------

    private void StartNewEntry()
    {
        // Unsaved edits are settled before the quota check, so an entry saved from the prompt is
        // counted by CountEntries.
        if (!ConfirmLeaveDetail()) return;
        // The limit uses the vault's own count, not _allEntries. An unlicensed user at or above
        // the limit gets a message and the license form, and no new entry is started.
        if (!_license.IsLicensed && _vault.CountEntries() >= VaultService.FreeEntryLimit)
        {
            MessageBox.Show(this,
                $"La version gratuite est limitée à {VaultService.FreeEntryLimit} comptes.\n" +
                "Passez à la licence à vie (29 €) pour un stockage illimité et le Dossier sécurisé !",
                "Limite atteinte", MessageBoxButtons.OK, MessageBoxIcon.Information);
            OpenLicenseForm();
            return;
        }
        // The list selection is cleared before the blank new-entry form appears.
        _list.SetSelected(null, notify: true);
        _detail.ShowNew();
    }

    /// <summary>
    /// Used both by the detail panel's cancel request and by Escape on a blank new entry.
    /// </summary>
    private void CancelNewEntry()
    {
        _detail.ShowEmpty();
        _list.SetSelected(null, notify: true);
    }

    private void SaveEntry(VaultEntry entry, bool isNew)
    {
        // Reset first, so an early return or an exception leaves the save marked as failed for
        // ConfirmLeaveDetail.
        _lastSaveSucceeded = false;
        try
        {
            int savedId;
            if (isNew)
            {
                // AddEntry takes the license flag and returns false when the free limit blocks the
                // add; the error is shown in the detail panel and nothing is reloaded.
                if (!_vault.AddEntry(entry, _license.IsLicensed))
                {
                    _detail.SetStatus($"Limite de la version gratuite atteinte ({VaultService.FreeEntryLimit} comptes).", error: true);
                    return;
                }
                ReloadEntries();
                // After the reload, the new entry is taken to be the one with the highest Id. If
                // the vault reads back empty, 0 is used and no entry matches below.
                savedId = _allEntries.Count == 0 ? 0 : _allEntries.Max(e => e.Id);
                _listHeader.ShowToast("Compte « " + entry.Target + " » créé");
            }
            else
            {
                _vault.UpdateEntry(entry);
                ReloadEntries();
                savedId = entry.Id;
                _listHeader.ShowToast("Modifications enregistrées");
            }
            // Marked successful once the vault write and reload are done, so an exception in the
            // display steps below still leaves the save counted as done.
            _lastSaveSucceeded = true;

            var saved = _allEntries.FirstOrDefault(e => e.Id == savedId);
            if (saved is not null)
            {
                // If the active search hides the saved entry, the search is cleared. Clearing
                // fires TextChanged, which refilters the list so the entry can be selected.
                if (!_list.Items.Any(e => e.Id == savedId) && _search.Input.TextLength > 0) _search.Input.Clear();
                _detail.ShowEntry(saved);
                _list.SetSelected(savedId, notify: true);
            }
            // The quota card is updated because an add changes the entry count.
            RefreshLicenseState();
        }
        catch (Exception ex)
        {
            _detail.SetStatus("Enregistrement impossible : " + ex.Message, error: true);
        }
    }

    private void DeleteEntry(VaultEntry entry)
    {
        // The default button is No, so pressing Enter does not delete.
        var confirm = MessageBox.Show(this,
            "Supprimer définitivement le compte « " + entry.Target + " » ?\n\nCette action est irréversible.",
            "Cysazo — Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
        if (confirm != DialogResult.Yes) return;

        try
        {
            _vault.DeleteEntry(entry.Id);
            // The detail and the selection are cleared before the reload, so ApplyFilter does not
            // try to reselect the deleted id.
            _detail.ShowEmpty();
            _list.SetSelected(null, notify: true);
            ReloadEntries();
            RefreshLicenseState();
            _listHeader.ShowToast("Compte « " + entry.Target + " » supprimé");
        }
        catch (Exception ex)
        {
            _detail.SetStatus("Suppression impossible : " + ex.Message, error: true);
        }
    }

    private void ToggleFavorite(VaultEntry entry)
    {
        // The current state comes from _allEntries rather than from the passed object, which may
        // be an older copy held by the list or the detail panel; an unknown id does nothing.
        var current = _allEntries.FirstOrDefault(e => e.Id == entry.Id);
        if (current is null) return;
        var newValue = !current.IsFavorite;
        // If the write fails, a toast reports it and nothing is reloaded, so the display keeps the
        // old state.
        try { _vault.SetFavorite(current.Id, newValue); }
        catch (Exception ex)
        {
            _listHeader.ShowToast("Favori non enregistré : " + ex.Message, error: true);
            return;
        }
        ReloadEntries();
        // Only the id and the new value are passed on to the detail panel, rather than a reloaded
        // entry.
        _detail.SyncFavorite(current.Id, newValue);
        _listHeader.ShowToast(newValue ? "« " + current.Target + " » ajouté aux favoris" : "« " + current.Target + " » retiré des favoris");
    }

    private void CopyPassword(VaultEntry entry)
    {
        // A null or empty password is rejected with an error toast, and nothing is copied.
        if (string.IsNullOrEmpty(entry.Password))
        {
            _listHeader.ShowToast("Aucun mot de passe enregistré pour « " + entry.Target + " »", error: true);
            return;
        }
        // CopyTemporarily reports whether the copy worked, and its result picks both the toast
        // text and the error styling.
        var copied = ClipboardHelper.CopyTemporarily(entry.Password);
        _listHeader.ShowToast(copied
            ? $"Mot de passe de « {entry.Target} » copié (25 s)"
            : "Presse-papier indisponible, réessaie", error: !copied);
    }

    // ---------------- Menu latéral & actions ----------------

    private void OnMenuClicked(SidebarItem item, Point anchor)
    {
        // Accounts clears the search, which refilters to all entries, then focuses the list.
        switch (item.Key)
        {
            case MenuAccounts:
                _search.Input.Clear();
                _list.Focus();
                break;
            case MenuGenerator:
                // The generator is a modal dialog, disposed when it closes.
                using (var gen = new PasswordGeneratorForm())
                {
                    gen.ShowDialog(this);
                }
                break;
            case MenuSecure:
                if (_openSecureFolder is not null) _openSecureFolder();
                else MessageBox.Show(this, "Le dossier sécurisé est également accessible depuis l'icône Cysazo de la zone de notification.",
                    "Cysazo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                break;
            // Settings and backup open popup menus at the screen anchor given by the side menu.
            case MenuSettings: ShowSettingsMenu(anchor); break;
            case MenuBackup: ShowBackupMenu(anchor); break;
        }
    }

    private void ShowSettingsMenu(Point anchor)
    {
        var menu = DarkMenuRenderer.CreateMenu();
        menu.Items.Add("Configurations (compte, emplacement du coffre)…", null, (_, _) => OpenConfigForm());
        menu.Items.Add("Licence…", null, (_, _) => OpenLicenseForm());
        menu.Items.Add("Changer le mot de passe principal…", null, (_, _) => ChangeMasterPassword());
        menu.Items.Add(new ToolStripSeparator());
        var autoLockItem = new ToolStripMenuItem("Verrouillage automatique (fenêtre rapide)");
        // The current delay is read from the vault each time the menu is built; a stored value
        // that is not among the choices leaves every item unchecked.
        var currentMinutes = ReadAutoLockMinutes(_vault);
        foreach (var (minutes, label) in AutoLockChoices)
        {
            var choice = new ToolStripMenuItem(label) { Checked = minutes == currentMinutes };
            // Each handler captures its own minutes and label from this iteration. It stores the
            // setting, notifies the callback, then shows the lowercased label in a toast.
            choice.Click += (_, _) =>
            {
                _vault.SetSetting(AutoLockSettingKey, minutes.ToString());
                _onAutoLockChanged(minutes);
                _listHeader.ShowToast("Verrouillage automatique : " + label.ToLowerInvariant());
            };
            autoLockItem.DropDownItems.Add(choice);
        }
        // The submenu's drop-down takes the parent menu's renderer and colors.
        if (autoLockItem.DropDown is ToolStripDropDownMenu sub)
        {
            sub.Renderer = menu.Renderer;
            sub.BackColor = Theme.SurfaceAlt;
            sub.ForeColor = Theme.Text;
        }
        menu.Items.Add(autoLockItem);
        ShowMenu(menu, anchor);
    }

    private void ShowBackupMenu(Point anchor)
    {
        var menu = DarkMenuRenderer.CreateMenu();
        menu.Items.Add("Sauvegarde complète (coffre + dossier sécurisé)…", null, (_, _) => CreateFullBackup());
        menu.Items.Add("Restaurer une sauvegarde complète…", null, (_, _) => RestoreFullBackup());
        menu.Items.Add(new ToolStripSeparator());
        // Vault-only export and restore are reached through ConfigForm.
        menu.Items.Add("Coffre seul (.db) : exporter / restaurer…", null, (_, _) => OpenConfigForm());
        ShowMenu(menu, anchor);
    }

    /// <summary>
    /// A new menu is built on each click and disposed once it closes, so menus do not pile up.
    /// </summary>
    private static void ShowMenu(ContextMenuStrip menu, Point screenAnchor)
    {
        menu.Closed += (_, _) => menu.BeginInvoke(new Action(menu.Dispose)); // différé : le clic parent n'est pas encore fini
        menu.Show(screenAnchor);
    }

    private void CreateFullBackup()
    {
        // Unsaved edits are settled before the file dialog opens; cancelling the prompt cancels
        // the backup.
        if (!ConfirmLeaveDetail()) return;
        // The suggested file name carries the local date and time to the minute, in yyyyMMdd_HHmm
        // form.
        using var dialog = new SaveFileDialog
        {
            Title = "Sauvegarde complète Cysazo (coffre + dossier sécurisé)",
            Filter = BackupService.FileFilter,
            FileName = $"Cysazo_sauvegarde_complete_{DateTime.Now:yyyyMMdd_HHmm}.zip"
        };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        try
        {
            UseWaitCursor = true;
            var filesIncluded = BackupService.CreateFullBackup(dialog.FileName);
            // A count of zero or less gives the plain message; otherwise the number of
            // secure-folder files is shown, with a plural above 1.
            _listHeader.ShowToast(filesIncluded <= 0
                ? "Sauvegarde complète créée"
                : $"Sauvegarde créée (coffre + {filesIncluded} fichier{(filesIncluded > 1 ? "s" : "")} du dossier sécurisé)");
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Impossible de créer la sauvegarde :\n\n" + ex.Message, "Cysazo", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally
        {
            // The wait cursor is cleared in finally, after success and failure alike.
            UseWaitCursor = false;
        }
    }

    private void RestoreFullBackup()
    {
        if (!ConfirmLeaveDetail()) return;
        using var dialog = new OpenFileDialog
        {
            Title = "Choisir une sauvegarde complète Cysazo à restaurer",
            Filter = BackupService.FileFilter
        };
        if (dialog.ShowDialog(this) != DialogResult.OK) return;
        // The default button is No; replacing the data needs this explicit confirmation after the
        // file is chosen.
        var confirm = MessageBox.Show(this,
            "Cette opération va REMPLACER le coffre ET le dossier sécurisé de cet ordinateur par le contenu de la sauvegarde.\n\n" +
            "L'actuel est conservé à côté (suffixe « .avant-restauration »), au cas où.\n" +
            "Cysazo sera ensuite verrouillé et vous demandera le mot de passe principal du coffre restauré.\n\n" +
            "Continuer ?",
            "Cysazo — Restauration complète", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
        if (confirm != DialogResult.Yes) return;
        try
        {
            UseWaitCursor = true;
            BackupService.RestoreFullBackup(dialog.FileName);
        }
        catch (Exception ex)
        {
            // On failure the window stays open and usable, and an error box is shown.
            UseWaitCursor = false;
            MessageBox.Show(this, "Restauration impossible :\n\n" + ex.Message, "Cysazo", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return;
        }
        UseWaitCursor = false;
        // After success the window hides first, which clears its display, so the information box
        // is shown without an owner; _onVaultRestored then takes over.
        Hide();
        MessageBox.Show("Sauvegarde restaurée avec succès.\n\nCysazo est maintenant verrouillé : saisissez le mot de passe principal du coffre restauré\npour le rouvrir.",
            "Cysazo", MessageBoxButtons.OK, MessageBoxIcon.Information);
        _onVaultRestored();
    }

    private void ChangeMasterPassword()
    {
        if (!ConfirmLeaveDetail()) return;
        // A SecureFolderService built on the vault's crypto object goes to the change form along
        // with the vault and the API client.
        var sfService = new SecureFolderService(_vault.Crypto);
        using var form = new MasterPasswordForm(_vault, MasterPasswordMode.Change, _api, sfService);
        form.Text = "Cysazo — Nouveau mot de passe principal";
        if (form.ShowDialog(this) == DialogResult.OK)
        {
            MessageBox.Show(this, "Mot de passe principal mis à jour, toutes les entrées et votre dossier sécurisé ont été re-chiffrés.",
                "Cysazo", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Entries are reloaded only when the dialog returns OK.
            RefreshAll();
        }
    }

    private void OpenLicenseForm()
    {
        using var form = new LicenseForm(_license);
        form.ShowDialog(this);
        RefreshAll();   // met à jour l'état de la licence affiché
    }

    private void OpenConfigForm()
    {
        if (!ConfirmLeaveDetail()) return;
        // When ConfigForm reports VaultChanged, control passes to _onVaultRestored instead of a
        // refresh.
        using var form = new ConfigForm(_vault, _license);
        form.ShowDialog(this);
        if (form.VaultChanged) _onVaultRestored();
        else RefreshAll();
    }

    /// <summary>Verrouille Cysazo (bouton « Verrouiller » du pied de volet).</summary>
    private void LockNow()
    {
        // Unsaved edits are settled first; cancelling the prompt keeps the window unlocked.
        if (!ConfirmLeaveDetail()) return;
        if (_lockNow is not null) _lockNow();
        else Hide();
    }

    // ---------------- Raccourcis clavier ----------------

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        switch (keyData)
        {
            // Ctrl+F focuses the search box and selects its text; returning true stops the key
            // from going any further.
            case Keys.Control | Keys.F:
                _search.Input.Focus();
                _search.Input.SelectAll();
                return true;
            case Keys.Control | Keys.N:
                StartNewEntry();
                return true;
            // Ctrl+S sends the same save request to the detail panel that ConfirmLeaveDetail uses.
            case Keys.Control | Keys.S:
                _detail.RequestSave();
                return true;
            case Keys.Escape:
                // Échap n'annule qu'une nouvelle fiche encore vierge.
                if (_detail.Mode != DetailMode.New || _detail.IsDirty) break;
                CancelNewEntry();
                return true;
        }
        // Keys not handled above go to the base handler, including Escape when it does not apply.
        return base.ProcessCmdKey(ref msg, keyData);
    }

    // ---------------- Coins arrondis ----------------

    protected override CreateParams CreateParams
    {
        get
        {
            var cp = base.CreateParams;
            cp.Style |= 0x20000 | 0x10000 | 0x80000; // WS_MINIMIZEBOX | WS_MAXIMIZEBOX | WS_SYSMENU : réduction barre des tâches + agrandissement
            return cp;
        }
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // Rounded corners and the border need a window handle, so they are applied here each time
        // a handle is created.
        Native.ApplyRoundedCorners(Handle, small: false, borderColor: Theme.Border, border: true);
    }

    // ---------------- Redimensionnement bordure invisible ----------------

    /// <summary>Redimensionnement via la bordure invisible (fenêtre à l'état normal uniquement).</summary>
    protected override void WndProc(ref Message m)
    {
        // The base handler runs first, so m.Result holds the default hit test. Only points it
        // reports as client area, in the normal state, are turned into resize edges.
        base.WndProc(ref m);
        if (m.Msg != 0x84 /* WM_NCHITTEST */ || WindowState != FormWindowState.Normal) return;
        if ((int)m.Result != 1 /* HTCLIENT */) return; // laisse les contrôles internes gérer leur clic

        // LParam holds the screen x in its low 16 bits and y in its high 16 bits, read as signed
        // shorts so monitors left of or above the primary give negative coordinates.
        var screenPoint = new Point((short)(long)m.LParam, (short)((long)m.LParam >> 16));
        var clientPoint = PointToClient(screenPoint);
        var b = ResizeBorder;
        // With a border of 6 pixels and a 1000×700 client area, the point (3, 698) is both left
        // and bottom and yields bottom-left, because corners are tested before single edges.
        var left = clientPoint.X <= b;
        var right = clientPoint.X >= ClientSize.Width - b;
        var top = clientPoint.Y <= b;
        var bottom = clientPoint.Y >= ClientSize.Height - b;

        if (top && left) m.Result = (IntPtr)13;            // HTTOPLEFT
        else if (top && right) m.Result = (IntPtr)14;      // HTTOPRIGHT
        else if (bottom && left) m.Result = (IntPtr)16;    // HTBOTTOMLEFT
        else if (bottom && right) m.Result = (IntPtr)17;   // HTBOTTOMRIGHT
        else if (left) m.Result = (IntPtr)10;              // HTLEFT
        else if (right) m.Result = (IntPtr)11;             // HTRIGHT
        else if (top) m.Result = (IntPtr)12;               // HTTOP
        else if (bottom) m.Result = (IntPtr)15;            // HTBOTTOM
    }

    private void ToggleMaximize()
    {
        // MaximizedBounds is refreshed before the toggle, so maximizing fills the work area of the
        // monitor the window is on now.
        UpdateMaximizedBounds();
        WindowState = WindowState == FormWindowState.Maximized ? FormWindowState.Normal : FormWindowState.Maximized;
    }

    /// <summary>MaximizedBounds = zone travail du moniteur de la fenêtre (fenêtre sans bordure : sinon elle couvrirait la barre des tâches).</summary>
    private void UpdateMaximizedBounds()
    {
        var screen = Screen.FromHandle(Handle);
        var wa = screen.WorkingArea;
        // MaximizedBounds is relative to the monitor's origin, so the work area is offset by the
        // screen bounds. A screen at (1920, 0) whose work area equals its bounds gives (0, 0,
        // width, height).
        MaximizedBounds = new Rectangle(wa.X - screen.Bounds.X, wa.Y - screen.Bounds.Y, wa.Width, wa.Height);
    }

    protected override void OnMove(EventArgs e)
    {
        base.OnMove(e);
        // Kept up to date on each move in the normal state, so a window dragged to another monitor
        // maximizes there.
        if (IsHandleCreated && WindowState == FormWindowState.Normal) UpdateMaximizedBounds();
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        if (_maxButton is null) return; // Resize peut arriver avant la construction de l'UI
        var maximized = WindowState == FormWindowState.Maximized;
        // There is no resize padding while maximized, since WndProc offers resize edges only in
        // the normal state; the button glyph and tooltip switch between restore and maximize.
        Padding = new Padding(maximized ? 0 : ResizeBorder);
        _maxButton.Glyph = maximized ? Glyphs.Restore : Glyphs.Maximize;
        Tips.Set(_maxButton, maximized ? "Restaurer" : "Agrandir");
    }

    // ---------------- Verrouillage (fermeture de la fenêtre) ----------------

    protected override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        // Fermée/verrouillée : on vide l'affichage pour ne rien laisser en RAM côté UI
        if (Visible || _detail is null) return;   // Hide initial (avant 1er affichage) : _detail pas encore créé
        // Hiding clears the detail, the cached entries, the search and the list; showing data
        // again needs another RefreshAll, for example through RefreshData.
        _detail.ShowEmpty();
        _allEntries = new List<VaultEntry>();
        // Clearing the search fires TextChanged and ApplyFilter, which runs over the already
        // emptied _allEntries.
        _search.Input.Clear();
        _list.SetItems(Array.Empty<VaultEntry>());
        _list.SetSelected(null, notify: true);
    }

    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        // A close by the user is always cancelled. The window hides only after unsaved edits are
        // settled, and it stays visible if that prompt is cancelled. Every other close reason
        // takes the normal closing path.
        if (e.CloseReason == CloseReason.UserClosing)
        {
            e.Cancel = true;
            if (!ConfirmLeaveDetail()) return;
            Hide();
        }
        else
        {
            base.OnFormClosing(e);
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Disposes the container created in InitializeComponent.
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Automatic scaling is off and the window has no border. The ClientSize set here is replaced
    /// by the Size that BuildUi computes.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        SuspendLayout();
        AutoScaleMode = AutoScaleMode.None;
        BackColor = Color.FromArgb(17, 18, 22);
        ClientSize = new Size(1320, 840);
        FormBorderStyle = FormBorderStyle.None;
        Name = "MainManagerForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Cysazo — Gestionnaire de mots de passe";
        ResumeLayout(false);
    }
}

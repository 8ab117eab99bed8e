/*
 * Shows the right-hand detail panel for one vault entry in one of three modes: empty, creating a
 * new entry, or editing an existing one. The Show methods fill or clear the inputs under a loading
 * flag, switch the mode and call ApplyModeVisibility, which sets control visibility, button
 * labels, layout and repaint. Edits update the header, status and Save button state, and
 * RequestSave validates the input and builds a VaultEntry. Saving, deleting, cancelling, adding,
 * toggling favourites and notifications all happen outside the panel through its events, and
 * SyncFavorite lets the host push the favourite state back. OnLayout computes the rectangles that
 * OnPaint later uses for the caption, strength bar, dates and status.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Cysazo.Models;

namespace Cysazo.UI;

/// <summary>Mode d'affichage du panneau de détail.</summary>
internal enum DetailMode
{
    /// <summary>Aucun compte sélectionné.</summary>
    Empty,

    /// <summary>Création d'un nouveau compte.</summary>
    New,

    /// <summary>Consultation / modification d'un compte existant.</summary>
    Edit,
}

/// <summary>
/// Panneau de détail affiché à droite de la fenêtre : consultation ou modification des
/// identifiants (programme, identifiant, mot de passe, lien), logo personnalisable et
/// infos de création / modification.
/// </summary>
internal sealed class AccountDetailPanel : RoundedPanel
{
    // ------------------------------------------------------------------ //
    // Contrôles
    // ------------------------------------------------------------------ //
    private readonly LogoTile _logoTile = new LogoTile();
    private readonly TextBox _nameBox;
    private readonly IconButton _favButton;
    private readonly FieldCard _userCard;
    private readonly FieldCard _passCard;
    private readonly FieldCard _linkCard;
    private readonly IconButton _eyeButton;
    private readonly ModernButton _primary;
    private readonly ModernButton _secondary;
    private readonly ModernButton _emptyAdd;

    // ------------------------------------------------------------------ //
    // État
    // ------------------------------------------------------------------ //
    private VaultEntry? _original;
    /// <summary>
    /// Logo key given to the tile and copied into the saved entry; ClearInputs and ShowNew reset it
    /// to the empty string.
    /// </summary>
    private string _logo = "";
    private bool _favorite;
    /// <summary>
    /// Once true, name edits no longer replace the logo with a suggestion; OnNameChanged only
    /// suggests in New mode while this is false.
    /// </summary>
    private bool _logoChosenByUser;
    /// <summary>
    /// True while the Show methods fill or clear the inputs, so the TextChanged handlers skip logo
    /// suggestion and button updates for programmatic changes.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// A null message hides the status line; _statusIsError picks the colours and lets a name edit
    /// clear error messages only.
    /// </summary>
    private string? _status;
    private bool _statusIsError;

    // Zones de paint (mises à jour au layout).
    private Rectangle _nameCaptionRect;
    private Rectangle _strengthRect;
    private Rectangle _datesRect;
    private Rectangle _statusRect;
    private int _nameUnderlineY;

    /// <summary>Mode courant.</summary>
    public DetailMode Mode { get; private set; } = DetailMode.Empty;

    /// <summary>Id de l'entrée actuellement affichée (null en mode nouveau / vide).</summary>
    public int? CurrentEntryId => Mode == DetailMode.Edit ? _original?.Id : null;

    /// <summary>Demande l'enregistrement de l'entrée saisie ; le bool indique une création.</summary>
    public event Action<VaultEntry, bool>? SaveRequested;

    /// <summary>Demande la suppression de l'entrée affichée.</summary>
    public event Action<VaultEntry>? DeleteRequested;

    /// <summary>Demande l'annulation de la création en cours.</summary>
    public event Action? CancelNewRequested;

    /// <summary>Demande la création d'un nouveau compte.</summary>
    public event Action? AddRequested;

    /// <summary>Demande la bascule du favori sur l'entrée affichée (mode consultation).</summary>
    public event Action<VaultEntry>? FavoriteToggled;

    /// <summary>Notification utilisateur (presse-papier, etc.). Le bool = erreur.</summary>
    public event Action<string, bool>? Notify;

    /// <summary>Initialise le panneau de détail.</summary>
    public AccountDetailPanel()
    {
        Radius = 16;
        BackColor = Theme.Surface;
        BorderColor = Theme.BorderSoft;

        // Clicking the logo tile opens the picker, which is the only place that sets
        // _logoChosenByUser outside ShowEntry.
        _logoTile.Click += (_, _) => OpenLogoPicker();

        _nameBox = new TextBox
        {
            BorderStyle = BorderStyle.None,
            BackColor = Theme.Surface,
            ForeColor = Theme.Text,
            Font = Theme.Semibold(15),
            PlaceholderText = "Ex : Mon Gmail perso",
            MaxLength = 120,
        };
        // The underline's colour and thickness depend on _nameBox.Focused, so only a 6-pixel strip
        // around that line is repainted when focus changes.
        _nameBox.GotFocus += (_, _) => Invalidate(new Rectangle(0, _nameUnderlineY - 2, Width, 6));
        _nameBox.LostFocus += (_, _) => Invalidate(new Rectangle(0, _nameUnderlineY - 2, Width, 6));
        // OnNameChanged returns early while _loading is set, so filling the name from ShowEntry
        // does not trigger a logo suggestion.
        _nameBox.TextChanged += (_, _) => OnNameChanged();

        _favButton = new IconButton(Glyphs.Star, "Favori : remonte ce compte en tête de liste", 40)
        {
            ActiveGlyph = Glyphs.StarFilled,
            GlyphSize = 14,
            Framed = true,
        };
        // In Edit mode the click only raises FavoriteToggled; the star changes when the host calls
        // SyncFavorite.
        _favButton.Click += (_, _) => ToggleFavorite();

        _userCard = new FieldCard(Glyphs.Person, "Identifiant / E-mail");
        _userCard.Input.PlaceholderText = "ex : prenom.nom@gmail.com";
        var copyUser = _userCard.AddButton<IconButton>(new IconButton(Glyphs.Copy, "Copier l'identifiant", 38) { Framed = true });
        copyUser.Click += (_, _) => Copy(_userCard.Input.Text, "Identifiant copié");

        _passCard = new FieldCard(Glyphs.Lock, "Mot de passe");
        // The password starts masked; SetPasswordVisible keeps this flag and the eye button's
        // Active state in step.
        _passCard.Input.UseSystemPasswordChar = true;
        _passCard.Input.PlaceholderText = "Saisissez ou génèrez un mot de passe";
        _eyeButton = _passCard.AddButton<IconButton>(new IconButton(Glyphs.Eye, "Afficher / masquer le mot de passe", 38)
        {
            ActiveGlyph = Glyphs.EyeOff,
            ActiveColor = Theme.Text,
        });
        _eyeButton.Click += (_, _) => SetPasswordVisible(!_eyeButton.Active);
        var copyPass = _passCard.AddButton<IconButton>(new IconButton(Glyphs.Copy, "Copier le mot de passe", 38) { Framed = true });
        copyPass.Click += (_, _) => Copy(_passCard.Input.Text, "Mot de passe copié (effacé du presse-papier dans 25 s)");
        var genPass = _passCard.AddButton<IconButton>(new IconButton(Glyphs.Refresh, "Générer un mot de passe robuste", 38) { Framed = true });
        genPass.Click += (_, _) => GeneratePassword();
        // The strength bar is drawn from the current password text, so its rectangle must be
        // repainted on every change, and the Save button may become enabled.
        _passCard.Input.TextChanged += (_, _) =>
        {
            Invalidate(_strengthRect);
            UpdateButtons();
        };

        _linkCard = new FieldCard(Glyphs.Globe, "Site web ou programme (facultatif)");
        _linkCard.Input.PlaceholderText = "ex : https://accounts.google.com";
        var openLink = _linkCard.AddButton<IconButton>(new IconButton(Glyphs.OpenLink, "Ouvrir le lien", 38) { Framed = true });
        openLink.Click += (_, _) =>
        {
            if (!LinkHelper.Open(_linkCard.Input.Text))
                Notify?.Invoke(string.IsNullOrWhiteSpace(_linkCard.Input.Text) ? "Aucun lien renseigné" : "Impossible d'ouvrir ce lien", true);
        };
        // Username and link edits can change IsDirty, which decides whether Save is enabled in
        // Edit mode.
        _userCard.Input.TextChanged += (_, _) => UpdateButtons();
        _linkCard.Input.TextChanged += (_, _) => UpdateButtons();

        _primary = new ModernButton { Variant = ButtonVariant.Primary, Height = Theme.D(50), FontSize = 11 };
        _secondary = new ModernButton { Variant = ButtonVariant.Secondary, Height = Theme.D(50), FontSize = 11 };
        // The primary button saves in both modes; the secondary one cancels in New mode and
        // deletes in Edit mode, as decided in OnSecondaryClick.
        _primary.Click += (_, _) => RequestSave();
        _secondary.Click += (_, _) => OnSecondaryClick();

        _emptyAdd = new ModernButton
        {
            Text = "Ajouter un compte",
            Glyph = Glyphs.Add,
            Variant = ButtonVariant.Primary,
            Size = new Size(Theme.D(220), Theme.D(46)),
        };
        _emptyAdd.Click += (_, _) => AddRequested?.Invoke();

        Controls.AddRange(new Control[]
        {
            _logoTile, _nameBox, _favButton, _userCard, _passCard, _linkCard,
            _primary, _secondary, _emptyAdd,
        });
        // Puts the panel in the empty state so that only the add button is visible until a Show
        // method is called.
        ShowEmpty();
    }

    // ------------------------------------------------------------------ //
    // API publique
    // ------------------------------------------------------------------ //

    /// <summary>Affiche l'état « aucun compte sélectionné ».</summary>
    public void ShowEmpty()
    {
        // Setting _loading around ClearInputs stops the cleared TextChanged events from running
        // OnNameChanged and UpdateButtons; ApplyModeVisibility then updates the buttons once.
        _loading = true;
        Mode = DetailMode.Empty;
        _original = null;
        ClearInputs();
        _loading = false;
        SetStatus(null);
        ApplyModeVisibility();
    }

    /// <summary>Bascule en mode création d'un nouveau compte.</summary>
    public void ShowNew()
    {
        _loading = true;
        Mode = DetailMode.New;
        _original = null;
        ClearInputs();
        // ClearInputs has already reset the logo and favourite, and _logoChosenByUser is cleared
        // here so typing a name can suggest a logo again.
        _logo = "";
        _favorite = false;
        _logoChosenByUser = false;
        _loading = false;
        SetStatus(null);
        ApplyModeVisibility();
        RefreshHeader();
        _nameBox.Focus();
    }

    /// <summary>Affiche les détails d'une entrée existante.</summary>
    public void ShowEntry(VaultEntry entry)
    {
        _loading = true;
        Mode = DetailMode.Edit;
        // The panel keeps the result of entry.Clone() as the reference for IsDirty, the dates and
        // the entries it later raises in events.
        _original = entry.Clone();
        _nameBox.Text = entry.Target;
        _userCard.Input.Text = entry.Username;
        _passCard.Input.Text = entry.Password;
        _linkCard.Input.Text = entry.Link;
        _logo = entry.Logo ?? "";
        _favorite = entry.IsFavorite;
        // The logo stored on the entry counts as chosen, so it is not treated like an automatic
        // suggestion.
        _logoChosenByUser = true;
        // Each newly shown entry starts with its password masked, even if the previous one was
        // revealed.
        SetPasswordVisible(false);
        _loading = false;
        SetStatus(null);
        ApplyModeVisibility();
        RefreshHeader();
    }

    /// <summary>Met à jour l'état favori affiché si elle correspond à l'entrée en cours.</summary>
    public void SyncFavorite(int entryId, bool isFavorite)
    {
        // Ignores updates for any other entry, or when no entry is being edited, so a favourite
        // toggled in the list does not change an unrelated panel.
        if (Mode != DetailMode.Edit || _original?.Id != entryId) return;
        _favorite = isFavorite;
        // Updating _original as well keeps the raised clones and the next save consistent with the
        // star now shown.
        _original.IsFavorite = isFavorite;
        RefreshHeader();
    }

    /// <summary>True si le contenu saisi diffère de l'entrée affichée.</summary>
    public bool IsDirty => Mode switch
    {
        DetailMode.New => _nameBox.TextLength > 0 || _userCard.Input.TextLength > 0
                          || _passCard.Input.TextLength > 0 || _linkCard.Input.TextLength > 0,
        DetailMode.Edit when _original != null =>
            _nameBox.Text.Trim() != _original.Target
            || _userCard.Input.Text != _original.Username
            || _passCard.Input.Text != _original.Password
            || _linkCard.Input.Text.Trim() != (_original.Link ?? "")
            || !string.Equals(_logo, _original.Logo ?? "", StringComparison.OrdinalIgnoreCase),
        _ => false,
    };

    /// <summary>Nom actuellement saisi.</summary>
    public string CurrentName => _nameBox.Text.Trim();

    /// <summary>Donne le focus au champ du nom.</summary>
    public void FocusName() => _nameBox.Focus();

    /// <summary>Déclenche l'enregistrement (création ou modification) après validation.</summary>
    public void RequestSave()
    {
        // Nothing is raised in the empty state.
        if (Mode == DetailMode.Empty) return;
        var name = _nameBox.Text.Trim();
        // A blank or whitespace-only name blocks both creation and saving, shows an error status
        // and moves the focus back to the name box.
        if (name.Length == 0)
        {
            SetStatus("Donnez un nom à ce compte (ex : « Messagerie Gmail pro »).", true);
            _nameBox.Focus();
            return;
        }
        // Saving an unchanged entry is a silent no-op, matching the disabled primary button.
        if (Mode == DetailMode.Edit && !IsDirty) return;

        // In Edit mode the entry is built from a clone of the original, so fields not shown here,
        // such as Id and the dates, come from the original; a new entry starts from a default
        // VaultEntry.
        var entry = Mode == DetailMode.Edit && _original != null ? _original.Clone() : new VaultEntry();
        entry.Target = name;
        entry.Username = _userCard.Input.Text;
        entry.Password = _passCard.Input.Text;
        entry.Link = _linkCard.Input.Text.Trim();
        entry.Logo = _logo;
        entry.IsFavorite = _favorite;
        // The second argument is true only for a creation; the panel itself neither stores nor
        // changes mode here, leaving that to the handler.
        SaveRequested?.Invoke(entry, Mode == DetailMode.New);
    }

    /// <summary>Affiche un message d'état (null pour effacer).</summary>
    public void SetStatus(string? message, bool error = false)
    {
        _status = message;
        _statusIsError = error;
        // Only the status strip is repainted, using the rectangle from the last layout.
        Invalidate(_statusRect);
    }

    // ------------------------------------------------------------------ //
    // Logique interne
    // ------------------------------------------------------------------ //
    private void OnSecondaryClick()
    {
        // In Empty mode neither event is raised, and the entry raised for deletion is a clone
        // rather than _original itself.
        if (Mode == DetailMode.New)
            CancelNewRequested?.Invoke();
        else if (Mode == DetailMode.Edit && _original != null)
            DeleteRequested?.Invoke(_original.Clone());
    }

    private void ToggleFavorite()
    {
        // A new entry has no stored copy yet, so its favourite flag lives only in _favorite until
        // RequestSave writes it into the entry.
        if (Mode == DetailMode.New)
        {
            _favorite = !_favorite;
            RefreshHeader();
        }
        else if (Mode == DetailMode.Edit && _original != null)
        {
            FavoriteToggled?.Invoke(_original.Clone());
        }
    }

    private void OpenLogoPicker()
    {
        // The picker gets the current logo key and the typed name, or "?" when the name is blank,
        // as text for its preview.
        var popup = new LogoPickerPopup(_logo,
            string.IsNullOrWhiteSpace(_nameBox.Text) ? "?" : _nameBox.Text);
        popup.LogoPicked += key =>
        {
            // Marking the logo as user-chosen stops later name edits from replacing it, and
            // UpdateButtons is needed because the logo takes part in IsDirty.
            _logo = key;
            _logoChosenByUser = true;
            RefreshHeader();
            UpdateButtons();
        };
        popup.ShowBelow(_logoTile);
    }

    private void OnNameChanged()
    {
        // Text changes made while the Show methods fill the panel are ignored.
        if (_loading) return;
        // Suggestion automatique du logo d'après le nom, tant que l'utilisateur n'a pas choisi.
        if (Mode == DetailMode.New && !_logoChosenByUser)
            _logo = LogoLibrary.Suggest(_nameBox.Text) ?? "";
        // Only error messages are cleared by typing, for example the missing-name warning, while
        // other messages stay.
        if (Mode != DetailMode.Empty && _status != null && _statusIsError) SetStatus(null);
        RefreshHeader();
        UpdateButtons();
    }

    private void GeneratePassword()
    {
        if (Mode == DetailMode.Empty) return;
        // An existing password is replaced only after a Yes in the confirmation box; an empty
        // field is filled without asking.
        if (_passCard.Input.TextLength > 0)
        {
            var confirm = MessageBox.Show(FindForm(), "Remplacer le mot de passe actuel par un nouveau mot de passe généré ?",
                "Cysazo", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (confirm != DialogResult.Yes) return;
        }
        // The generated 20-character password is shown in clear so it can be seen, and its
        // TextChanged event repaints the strength bar and updates Save.
        _passCard.Input.Text = PasswordTools.Generate(20);
        SetPasswordVisible(true);
        Notify?.Invoke("Mot de passe robuste généré (pense à enregistrer)", false);
    }

    private void Copy(string value, string message)
    {
        // Null or empty values produce an error notification instead of touching the clipboard.
        if (string.IsNullOrEmpty(value))
        {
            Notify?.Invoke("Rien à copier", true);
            return;
        }
        // The success message is shown only when CopyTemporarily returns true; otherwise an error
        // notification is raised.
        if (ClipboardHelper.CopyTemporarily(value))
            Notify?.Invoke(message, false);
        else
            Notify?.Invoke("Presse-papier indisponible, reessayez...", true);
    }

    private void SetPasswordVisible(bool visible)
    {
        // The eye button being active means the password is shown, so masking is its inverse.
        _eyeButton.Active = visible;
        _passCard.Input.UseSystemPasswordChar = !visible;
    }

    private void ClearInputs()
    {
        // These Clear calls raise TextChanged, which is why callers set _loading before calling
        // this method.
        _nameBox.Clear();
        _userCard.Input.Clear();
        _passCard.Input.Clear();
        _linkCard.Input.Clear();
        _logo = "";
        _favorite = false;
        SetPasswordVisible(false);
    }

    private void RefreshHeader()
    {
        // The tile receives the name as well as the logo key, so the header changes whenever
        // either of them changes.
        _logoTile.SetLogo(_logo, _nameBox.Text);
        _favButton.Active = _favorite;
        Tips.Set(_favButton, _favorite ? "Retirer des favoris" : "Mettre en favori (remonte en tête de liste)");
    }

    private void ApplyModeVisibility()
    {
        // Edit and New both show the form; Empty shows only the centred add button, which OnPaint
        // draws around.
        bool editing = Mode != DetailMode.Empty;
        foreach (var c in new Control[] { _logoTile, _nameBox, _favButton, _userCard, _passCard, _linkCard, _primary, _secondary })
            c.Visible = editing;
        _emptyAdd.Visible = !editing;
        // Edit mode and the hidden buttons of Empty mode share the Save and Delete labels.
        if (Mode == DetailMode.New)
        {
            _primary.Text = "Créer le compte";
            _primary.Glyph = Glyphs.Add;
            _secondary.Text = "Annuler";
            _secondary.Glyph = "";
        }
        else
        {
            _primary.Text = "Enregistrer";
            _primary.Glyph = Glyphs.Save;
            _secondary.Text = "Supprimer";
            _secondary.Glyph = Glyphs.Delete;
        }
        // PerformLayout recomputes the paint rectangles and Invalidate repaints the whole panel,
        // since the mode changes what OnPaint draws.
        UpdateButtons();
        PerformLayout();
        Invalidate();
    }

    private void UpdateButtons()
    {
        // Button updates are skipped during loading; the final ApplyModeVisibility call in each
        // Show method performs the update.
        if (_loading) return;
        // In New mode Save stays enabled and the name check happens in RequestSave; in Edit mode
        // it needs a change; in Empty mode it is disabled.
        _primary.Enabled = Mode == DetailMode.New || (Mode == DetailMode.Edit && IsDirty);
    }

    // ------------------------------------------------------------------ //
    // Layout & rendu
    // ------------------------------------------------------------------ //
    protected override void OnLayout(LayoutEventArgs levent)
    {
        base.OnLayout(levent);
        // Layout is skipped until the constructor has assigned these controls, since the code
        // below reads their sizes.
        if (_primary == null || _secondary == null || _emptyAdd == null || _linkCard == null) return;
        int pad = Theme.D(22);
        int inner = Width - pad * 2;
        int y = pad;

        // Logo + bouton favori.
        _logoTile.Location = new Point(pad, y);
        _favButton.Location = new Point(Width - pad - _favButton.Width, y + Theme.D(2));
        int nameLeft = _logoTile.Right + Theme.D(18);
        // The name box fills the space between the logo and the star minus a 12-unit gap, with a
        // minimum of 40 pixels on very narrow panels.
        int nameWidth = Math.Max(40, _favButton.Left - Theme.D(12) - nameLeft);
        _nameCaptionRect = new Rectangle(nameLeft, y + Theme.D(6), nameWidth, Theme.D(20));
        _nameBox.Location = new Point(nameLeft, y + Theme.D(30));
        _nameBox.Width = nameWidth;
        _nameUnderlineY = _nameBox.Bottom + Theme.D(5);
        y += _logoTile.Height + Theme.D(22);

        // Cartes de champs.
        _userCard.SetBounds(pad, y, inner, Theme.D(70));
        y = _userCard.Bottom + Theme.D(12);
        _passCard.SetBounds(pad, y, inner, Theme.D(70));
        // The strength bar has no control of its own; it is the strip painted just below the
        // password card, and the link card is placed after it.
        _strengthRect = new Rectangle(pad + Theme.D(4), _passCard.Bottom + Theme.D(8), inner - Theme.D(8), Theme.D(18));
        y = _strengthRect.Bottom + Theme.D(12);
        _linkCard.SetBounds(pad, y, inner, Theme.D(70));
        y = _linkCard.Bottom + Theme.D(18);

        _datesRect = new Rectangle(pad, y, inner, Theme.D(46));

        // Boutons en bas.
        int btnTop = Height - pad - _primary.Height;
        // The two bottom buttons split the inner width around a 12-unit gap. If Theme.D returns
        // its argument unchanged and Width is 400, then pad is 22, inner is 356 and half is 172.
        // Primary then spans 22 to 194, and Secondary starts at 206 with a width of 172, absorbing
        // any odd pixel.
        int half = (inner - Theme.D(12)) / 2;
        _primary.SetBounds(pad, btnTop, half, _primary.Height);
        _secondary.SetBounds(pad + half + Theme.D(12), btnTop, inner - half - Theme.D(12), _secondary.Height);
        // The status line sits just above the buttons, and SetStatus invalidates exactly this
        // rectangle.
        _statusRect = new Rectangle(pad, btnTop - Theme.D(34), inner, Theme.D(26));

        // État vide.
        _emptyAdd.Location = new Point((Width - _emptyAdd.Width) / 2, Height / 2 + Theme.D(70));
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        var g = e.Graphics;
        Theme.HighQuality(g);

        // The empty state paints only its placeholder and none of the form decorations.
        if (Mode == DetailMode.Empty)
        {
            PaintEmpty(g);
            return;
        }

        // Légende du nom + ligne d'accent sous le champ.
        Theme.DrawTextLeft(g, Mode == DetailMode.New ? "Nouveau compte — nom affiché" : "Nom du compte",
            Theme.Ui(9), _nameCaptionRect, Theme.TextDim);
        using (var line = new Pen(_nameBox.Focused ? Theme.Accent : Theme.Border, _nameBox.Focused ? Theme.Df(2) : 1f))
            g.DrawLine(line, _nameBox.Left, _nameUnderlineY, _nameBox.Right, _nameUnderlineY);

        // Barre de force du mot de passe.
        var (level, strengthText) = PasswordTools.Evaluate(_passCard.Input.Text);
        // Four segments share the width left after 110 units for the label and three 3-unit gaps.
        // With a width of 348 at unit scale, each segment is (348 - 110 - 9) / 4 = 57.25.
        float segW = (_strengthRect.Width - Theme.D(110) - Theme.D(3) * 3) / 4f;
        for (int i = 0; i < 4; i++)
        {
            var segRect = new RectangleF(_strengthRect.X + i * (segW + Theme.D(3)),
                _strengthRect.Y + (_strengthRect.Height - Theme.D(5)) / 2f, segW, Theme.D(5));
            // Segments with an index below the level are filled: level 1 uses the accent, 2 the
            // warning colour and higher levels the success colour, and the others keep the neutral
            // colour.
            Color color = i < level
                ? (level switch { 1 => Theme.Accent, 2 => Theme.Warning, _ => Theme.Success })
                : Theme.SurfaceHover;
            Theme.FillRound(g, color, segRect, Theme.Df(2.5f));
        }
        // At level 0 the label is not drawn, and the label takes the rightmost 100 units of the
        // strip.
        if (level > 0)
            Theme.DrawTextLeft(g, strengthText, Theme.Ui(9),
                new Rectangle(_strengthRect.Right - Theme.D(100), _strengthRect.Y, Theme.D(100), _strengthRect.Height),
                Theme.TextDim);

        // Dates.
        if (Mode == DetailMode.Edit && _original != null)
        {
            // The dates row is split in half, creation on the left and last update on the right,
            // both read from the stored original and not from the inputs.
            int half = _datesRect.Width / 2;
            PaintDate(g, Glyphs.Calendar, "Date de création", _original.CreatedAt, new Rectangle(_datesRect.X, _datesRect.Y, half, _datesRect.Height));
            PaintDate(g, Glyphs.Sync, "Dernière modification", _original.UpdatedAt, new Rectangle(_datesRect.X + half, _datesRect.Y, _datesRect.Width - half, _datesRect.Height));
        }
        else if (Mode == DetailMode.New)
        {
            TextRenderer.DrawText(g, "Astuce : cliquez sur le logo pour le personnaliser, et sur l'étoile pour mettre ce compte en favori.",
                Theme.Ui(9), _datesRect, Theme.TextFaint, TextFormatFlags.Left | TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
        }

        // Message d'état.
        if (_status != null)
        {
            // The info glyph and the text share the same colour rule, with errors drawn in a
            // lightened accent.
            Theme.DrawGlyph(g, Glyphs.Info, new Rectangle(_statusRect.X, _statusRect.Y, Theme.D(20), _statusRect.Height),
                _statusIsError ? Theme.Accent : Theme.Success, 10f);
            Theme.DrawTextLeft(g, _status, Theme.Ui(9.5f),
                new Rectangle(_statusRect.X + Theme.D(26), _statusRect.Y, _statusRect.Width - Theme.D(26), _statusRect.Height),
                _statusIsError ? Theme.Blend(Theme.Accent, Color.White, 0.35f) : Theme.Success);
        }
    }

    private static void PaintDate(Graphics g, string glyph, string caption, DateTime value, Rectangle r)
    {
        Theme.DrawGlyph(g, glyph, new Rectangle(r.X, r.Y, Theme.D(32), r.Height), Theme.TextDim, 14f);
        Theme.DrawTextLeft(g, caption, Theme.Ui(9), new Rectangle(r.X + Theme.D(40), r.Y + Theme.D(2), r.Width - Theme.D(40), Theme.D(20)), Theme.TextDim);
        // An unset DateTime is shown as a dash rather than as a formatted default date.
        string text = value == default ? "—" : value.ToString("dd/MM/yyyy - HH:mm");
        Theme.DrawTextLeft(g, text, Theme.Ui(10), new Rectangle(r.X + Theme.D(40), r.Y + Theme.D(22), r.Width - Theme.D(40), Theme.D(22)), Theme.Text);
    }

    private void PaintEmpty(Graphics g)
    {
        // The circle's centre is 70 units above the middle, mirroring the add button placed 70
        // units below it in OnLayout.
        int cy = Height / 2 - Theme.D(70);
        var r = new Rectangle(Width / 2 - Theme.D(46), cy - Theme.D(46), Theme.D(92), Theme.D(92));
        using (var fill = new SolidBrush(Theme.SurfaceAlt))
            g.FillEllipse(fill, r);
        using (var ring = new Pen(Color.FromArgb(90, Theme.Accent), Theme.Df(1.5f)))
            g.DrawEllipse(ring, r);
        Theme.DrawGlyph(g, Glyphs.Lock, r, Theme.Accent, 28);

        TextRenderer.DrawText(g, "Aucun compte sélectionné", Theme.Semibold(13f),
            new Rectangle(0, r.Bottom + Theme.D(20), Width, Theme.D(30)), Theme.Text,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
        // The second line wraps inside a box inset 40 units on each side.
        TextRenderer.DrawText(g, "Cliquez sur un compte de la liste pour l'afficher et le modifier, ou créez-en un nouveau.",
            Theme.Ui(10), new Rectangle(Theme.D(40), r.Bottom + Theme.D(54), Width - Theme.D(80), Theme.D(44)),
            Theme.TextDim, TextFormatFlags.HorizontalCenter | TextFormatFlags.WordBreak | TextFormatFlags.NoPrefix);
    }
}

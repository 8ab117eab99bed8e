/*
 * Drives MainManagerForm, built the way the tray application builds it, against a fresh vault from
 * TestData. The tests cover adding, searching, deleting, marking favourites and editing accounts,
 * the free-version limit, clipboard copying and locking. Private members are reached through
 * reflection: Ui.Field reads controls and event delegates, Click calls a control's protected
 * OnClick, and Press sends a key combination to the form's ProcessCmdKey. Shortcuts therefore run
 * without real input. Modal dialogs opened by an action are answered in Ui.WhileModal callbacks,
 * which can also record their text. The last tests check PasswordTools, PasswordGeneratorForm and
 * QuickPopupForm on their own.
 */
using System.Reflection;
using Cysazo.Forms;
using Cysazo.Models;
using Cysazo.Services;
using Cysazo.UI;

namespace Cysazo.Tests;

public class ManagerTests : TestData
{
    /// <summary>
    /// The tests add entries through this service before calling Open, so the form loads them in
    /// its first RefreshData.
    /// </summary>
    private readonly VaultService _vault;

    public ManagerTests() => _vault = NewVault();   // après TestData : coffre dans le dossier du test

    // Le gestionnaire tel que Forc3ApplicationContext.ShowManagerWindow le construit.
    private MainManagerForm Open(Action? lockNow = null)
    {
        var api = new ApiClient();
        // The callbacks do nothing and lockNow is optional, so a test can count lock requests
        // without any real locking.
        var form = new MainManagerForm(_vault, new LicenseService(api, _vault), () => { }, api, _ => { }, null, lockNow);
        form.RefreshData();
        form.Show();
        // One pass of the message loop lets the shown form finish handling its pending messages
        // before the test reads its controls.
        Application.DoEvents();
        return form;
    }

    private void Add(string name, string login = "", string password = "pw", string link = "") =>
        _vault.AddEntry(new VaultEntry { Target = name, Username = login, Password = password, Link = link }, isLicensed: false);

    /// <summary>
    /// Calling OnClick directly works for any Control, including custom ones that have no
    /// PerformClick.
    /// </summary>
    private static void Click(Control button) => Ui.Call(button, "OnClick", EventArgs.Empty);

    /// <summary>
    /// ProcessCmdKey receives the keys directly, so the form's shortcut handling runs whatever
    /// control has the focus.
    /// </summary>
    private static void Press(Form form, Keys keys) =>
        Ui.Call(form, "ProcessCmdKey", Message.Create(form.Handle, 0x100, IntPtr.Zero, IntPtr.Zero), keys);

    [Fact]
    public void Adding_an_account_in_the_detail_panel_stores_and_selects_it()
    {
        using var form = Open();
        var detail = Ui.Field<AccountDetailPanel>(form, "_detail");
        // Ctrl+N puts the detail panel into New mode, ready for a new account.
        Press(form, Keys.Control | Keys.N);
        Assert.Equal(DetailMode.New, detail.Mode);

        // Nom obligatoire : Ctrl+S sans nom n'enregistre rien.
        Press(form, Keys.Control | Keys.S);
        Assert.Empty(_vault.GetAllEntries());

        Ui.Field<TextBox>(detail, "_nameBox").Text = "Messagerie pro";
        Ui.Field<FieldCard>(detail, "_userCard").Input.Text = "alice@exemple.fr";
        Ui.Field<FieldCard>(detail, "_passCard").Input.Text = "S3cret!mot";
        Ui.Field<FieldCard>(detail, "_linkCard").Input.Text = "https://mail.exemple.fr";
        var prompts = new List<string>();
        // In New mode _primary saves. Any confirmation dialog would be recorded and refused, so an
        // empty list shows that a creation asks nothing.
        Ui.WhileModal(() => Click(Ui.Field<Control>(detail, "_primary")), f => { prompts.Add(Ui.Text(f)); Ui.Answer(f, DialogResult.No); });

        Assert.Empty(prompts);   // rien à confirmer après une création
        var stored = Assert.Single(_vault.GetAllEntries());
        Assert.Equal(("Messagerie pro", "alice@exemple.fr", "S3cret!mot", "https://mail.exemple.fr"),
            (stored.Target, stored.Username, stored.Password, stored.Link));
        var list = Ui.Field<AccountList>(form, "_list");
        // The new entry must be the only row in the list, selected there and shown in the panel.
        Assert.Equal(stored.Id, Assert.Single(list.Items).Id);
        Assert.Equal(stored.Id, list.SelectedEntry?.Id);
        Assert.Equal(stored.Id, detail.CurrentEntryId);
    }

    [Fact]
    public void Search_filters_on_name_login_and_link_ignoring_case()
    {
        Add("Gmail perso", "alice@mail.fr", link: "https://mail.google.com");
        Add("Banque", "bob.martin", link: "https://banque.fr");
        Add("Steam", "carol", link: "store.steampowered.com");
        using var form = Open();
        var search = Ui.Field<SearchBox>(form, "_search").Input;
        var list = Ui.Field<AccountList>(form, "_list");
        // Setting the search text filters the list at once; the helper returns the names still
        // listed.
        string[] Shown(string term) { search.Text = term; return list.Items.Select(e => e.Target).ToArray(); }

        // Each term matches a different field and differs in case: PERSO matches the name, BOB.M
        // the login, and SteamPowered part of the link.
        Assert.Equal(new[] { "Gmail perso" }, Shown("PERSO"));
        Assert.Equal(new[] { "Banque" }, Shown("BOB.M"));
        Assert.Equal(new[] { "Steam" }, Shown("SteamPowered"));
        Assert.Equal(3, Shown("").Length);
    }

    [Fact]
    public void Deleting_an_account_asks_for_confirmation()
    {
        Add("A garder");
        Add("A supprimer");
        using var form = Open();
        var list = Ui.Field<AccountList>(form, "_list");
        var detail = Ui.Field<AccountDetailPanel>(form, "_detail");
        // notify: true raises the selection event, so the panel loads the entry and _secondary
        // acts as its delete button.
        list.SetSelected(list.Items.Single(e => e.Target == "A supprimer").Id, notify: true);
        var delete = Ui.Field<Control>(detail, "_secondary");

        // Answering No must keep both accounts. Only Yes removes the entry from both the vault and
        // the list.
        Ui.WhileModal(() => Click(delete), f => Ui.Answer(f, DialogResult.No));
        Assert.Equal(2, _vault.CountEntries());
        Ui.WhileModal(() => Click(delete), f => Ui.Answer(f, DialogResult.Yes));
        Assert.Equal(new[] { "A garder" }, _vault.GetAllEntries().Select(e => e.Target));
        Assert.Equal(new[] { "A garder" }, list.Items.Select(e => e.Target));
    }

    [Fact]
    public void Favourite_toggled_from_the_list_is_stored_and_listed_first()
    {
        Add("Alpha");
        Add("Zeta");
        using var form = Open();
        var list = Ui.Field<AccountList>(form, "_list");
        var detail = Ui.Field<AccountDetailPanel>(form, "_detail");
        var zeta = list.Items.Single(e => e.Target == "Zeta");
        // Zeta is selected first so the panel shows the entry whose favourite flag is about to
        // change.
        list.SetSelected(zeta.Id, notify: true);

        // L'étoile d'une ligne lève AccountList.FavoriteToggled.
        Ui.Field<Action<VaultEntry>>(list, "FavoriteToggled")(zeta);

        Assert.True(_vault.GetAllEntries().Single(e => e.Id == zeta.Id).IsFavorite);
        // Favourites are listed first, so Zeta now comes before Alpha despite alphabetical order.
        Assert.Equal(new[] { "Zeta", "Alpha" }, list.Items.Select(e => e.Target));
        Assert.True(Ui.Field<bool>(detail, "_favorite"));   // le panneau suit
    }

    [Fact]
    public void Free_version_is_limited_to_ten_accounts()
    {
        // Exactly ten entries fill the free quota, so the next add is refused.
        for (var i = 0; i < 10; i++) Add("Compte " + i);
        using var form = Open();
        var seen = new List<string>();
        // The refusal shows a message, answered OK, and then LicenseForm, which is cancelled.
        // Without a licence the panel must not enter New mode.
        Ui.WhileModal(() => Click(Ui.Field<Control>(form, "_addButton")), f =>
        {
            seen.Add(f is LicenseForm ? "LicenseForm" : Ui.Text(f));
            Ui.Answer(f, f is LicenseForm ? DialogResult.Cancel : DialogResult.OK);
        });

        Assert.Equal(2, seen.Count);
        Assert.Contains("limitée à 10", seen[0]);
        Assert.Equal("LicenseForm", seen[1]);
        Assert.NotEqual(DetailMode.New, Ui.Field<AccountDetailPanel>(form, "_detail").Mode);
    }

    [Fact]
    public void Leaving_an_edited_account_asks_to_save_it()
    {
        Add("Alpha", password: "ancien");
        Add("Beta");
        using var form = Open();
        var list = Ui.Field<AccountList>(form, "_list");
        var detail = Ui.Field<AccountDetailPanel>(form, "_detail");
        // The items are listed as Alpha then Beta, so the first row is the one being edited.
        int alpha = list.Items[0].Id, beta = list.Items[1].Id;
        list.SetSelected(alpha, notify: true);
        Ui.Field<FieldCard>(detail, "_passCard").Input.Text = "nouveau";

        var asked = "";
        // Cancelling the unsaved-changes prompt keeps Alpha selected in both the list and the
        // panel, and nothing is written.
        Ui.WhileModal(() => list.SetSelected(beta, notify: true), f => { asked = Ui.Text(f); Ui.Answer(f, DialogResult.Cancel); });
        Assert.Contains("non enregistr", asked);
        Assert.Equal((alpha, alpha), (detail.CurrentEntryId, list.SelectedEntry?.Id));
        Assert.Equal("ancien", _vault.GetAllEntries()[0].Password);

        // Yes saves the new password and then moves to Beta.
        Ui.WhileModal(() => list.SetSelected(beta, notify: true), f => Ui.Answer(f, DialogResult.Yes));
        Assert.Equal("nouveau", _vault.GetAllEntries().Single(e => e.Id == alpha).Password);
        Assert.Equal(beta, detail.CurrentEntryId);
    }

    [Fact]
    public void Generated_passwords_hold_every_character_set_and_are_graded()
    {
        // Twenty runs at length 8 leave only four free characters once each set has one, so a
        // missing set is likely to show up. One run checks length 50.
        foreach (var length in Enumerable.Repeat(8, 20).Append(50))
        {
            var password = PasswordTools.Generate(length);
            Assert.Equal(length, password.Length);
            Assert.Contains(password, char.IsLower);
            Assert.Contains(password, char.IsUpper);
            Assert.Contains(password, char.IsDigit);
            Assert.Contains(password, c => !char.IsLetterOrDigit(c));
        }
        // Evaluate grades by level: 0 for an empty password, 1 for six lowercase letters, 4 for a
        // long password that mixes every set.
        Assert.Equal(0, PasswordTools.Evaluate("").level);
        Assert.Equal(4, PasswordTools.Evaluate("Tr0ub4dour&3-Cheval!").level);
        Assert.Equal(1, PasswordTools.Evaluate("abcdef").level);
    }

    [Fact]
    public void Password_generator_keeps_the_length_in_8_to_50_uses_each_chosen_set_and_copies()
    {
        using var form = new PasswordGeneratorForm();   // comme OpenPasswordGenerator
        form.Show();
        var length = Ui.Field<NumericUpDown>(form, "_numLength");
        var result = Ui.Field<TextBox>(form, "_txtResult");
        // With special characters off, every generated password must hold only letters and digits.
        Ui.Field<CheckBox>(form, "_chkSpecial").Checked = false;
        // Typed lengths outside the range are clamped: 60 becomes 50 and 3 becomes 8.
        foreach (var (typed, expected) in new[] { ("60", 50), ("3", 8) })
        {
            // Longueur tapée au clavier, validée à la sortie du champ.
            length.Text = typed;
            // The protected ValidateEditText moves the typed text into Value and clamps it to the
            // control's range.
            Ui.Call(length, "ValidateEditText");
            for (var i = 0; i < 20; i++)
            {
                Ui.Field<Button>(form, "_btnGenerate").PerformClick();
                Assert.Equal(expected, result.Text.Length);
                Assert.Contains(result.Text, char.IsLower);
                Assert.Contains(result.Text, char.IsUpper);
                Assert.Contains(result.Text, char.IsDigit);
                Assert.All(result.Text, c => Assert.True(char.IsLetterOrDigit(c)));
            }
        }

        // The clipboard is seeded with other text, so the check proves that the copy replaced it.
        Clipboard.SetText("avant");
        Ui.Field<Button>(form, "_btnCopy").PerformClick();
        Assert.Equal(result.Text, Clipboard.GetText());
    }

    [Fact]
    public void Quick_popup_filters_by_name_and_copies_the_clicked_password()
    {
        Add("Gmail", "alice", "mdp-gmail");
        Add("Banque", "gmail.fan", "mdp-banque");
        using var popup = new QuickPopupForm(_vault.GetAllEntries());   // comme ShowQuickPopup
        popup.Show();
        // Filtering looks at names only: Banque's login contains the term, but Banque is not
        // listed.
        Ui.Field<TextBox>(popup, "_txtFilter").Text = "GMA";
        var list = Ui.Field<ListView>(popup, "_list");
        var item = Assert.Single(list.Items.Cast<ListViewItem>());
        Assert.Equal("Gmail", item.Text);

        void ClickColumn(int column)
        {
            // The click lands at the centre of the subitem's bounds, a point that the list maps to
            // that column.
            var b = item.SubItems[column].Bounds;
            Ui.Call(list, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, b.X + b.Width / 2, b.Y + b.Height / 2, 0));
        }
        Clipboard.SetText("avant");
        ClickColumn(0);   // colonne du nom : rien n'est copié
        Assert.Equal("avant", Clipboard.GetText());
        Assert.False(popup.IsDisposed);

        // Column 3 holds the password. Clicking it copies the password and closes or hides the
        // popup.
        ClickColumn(3);
        Assert.Equal("mdp-gmail", Clipboard.GetText());
        Assert.True(popup.IsDisposed || !popup.Visible);
    }

    [Fact]
    public void Copied_password_is_cleared_later_only_if_unchanged()
    {
        // Tick reaches ClipboardHelper's static _pending timer by reflection and fires its OnTick
        // at once.
        Add("Gmail", password: "mdp-gmail");
        using var form = Open();
        var list = Ui.Field<AccountList>(form, "_list");
        // Double-clic d'une ligne : AccountList.CopyPasswordRequested.
        void Copy() => Ui.Field<Action<VaultEntry>>(list, "CopyPasswordRequested")(list.Items[0]);
        // Minuterie d'effacement (25 s) déclenchée tout de suite.
        void Tick() => Ui.Call(typeof(ClipboardHelper).GetField("_pending", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!,
            "OnTick", EventArgs.Empty);

        // After the first copy the user copies something else, so the clear timer must find
        // changed text and leave it alone.
        Copy();
        Assert.Equal("mdp-gmail", Clipboard.GetText());
        Assert.Contains("copié", Ui.Field<string>(Ui.Field<ListHeader>(form, "_listHeader"), "_toast"));
        Clipboard.SetText("copie de l'utilisateur");
        Tick();
        Assert.Equal("copie de l'utilisateur", Clipboard.GetText());

        // The second copy is left unchanged, so the tick empties the clipboard.
        Copy();
        Tick();
        Assert.False(Clipboard.ContainsText());
    }

    [Fact]
    public void Lock_button_locks_after_leaving_the_detail()
    {
        var locks = 0;
        using var form = Open(lockNow: () => locks++);
        var lockButton = Ui.Field<VersionFooter>(form, "_footer").LockButton;
        // With no account being edited, the lock button calls lockNow once and shows no prompt.
        Click(lockButton);
        Assert.Equal(1, locks);

        // Fiche en cours : « Ne pas enregistrer » verrouille.
        Press(form, Keys.Control | Keys.N);
        Ui.Field<TextBox>(Ui.Field<AccountDetailPanel>(form, "_detail"), "_nameBox").Text = "Brouillon";
        // Answering No to the save prompt discards the draft and still locks.
        Ui.WhileModal(() => Click(lockButton), f => Ui.Answer(f, DialogResult.No));
        Assert.Equal(2, locks);
    }
}

/*
 * Modal dialog that edits a VaultEntry through a working copy. The constructor copies an existing
 * entry's five fields into Entry and fills the text boxes from it. The OK handler writes the boxes
 * back into Entry only after the Target check passes. The caller reads Entry once the dialog
 * returns DialogResult.OK, and a passed-in entry is only read, never changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Cysazo.Models;

namespace Cysazo.Forms;

public class EntryEditForm : Form
{
    public VaultEntry Entry { get; } = new VaultEntry();

    public EntryEditForm(VaultEntry? existing = null)
    {
        if (existing != null)
        {
            // Copying rather than keeping the reference means edits land on the copy, so a
            // cancelled dialog leaves the caller's entry untouched.
            Entry = new VaultEntry
            {
                Id = existing.Id,
                Target = existing.Target,
                Link = existing.Link,
                Username = existing.Username,
                Password = existing.Password
            };
        }

        InitializeComponent();
        Icon = Cysazo.Services.AppIcon.Default;
        Text = existing == null ? "Ajouter une entrée" : "Modifier l'entrée";

        _txtPassword.UseSystemPasswordChar = true;
        _chkShow.CheckedChanged += (_, _) => _txtPassword.UseSystemPasswordChar = !_chkShow.Checked;

        _txtTarget.Text = Entry.Target;
        _txtLink.Text = Entry.Link;
        _txtUsername.Text = Entry.Username;
        _txtPassword.Text = Entry.Password;

        _btnOk.Click += (_, _) =>
        {
            // A Target that is empty or only whitespace keeps the dialog open with the message
            // shown.
            if (string.IsNullOrWhiteSpace(_txtTarget.Text))
            {
                _lblStatus.Text = "Le champ Cible est obligatoire.";
                return;
            }
            // Target and Link are trimmed, but the username and password are stored exactly as
            // typed.
            Entry.Target = _txtTarget.Text.Trim();
            Entry.Link = _txtLink.Text.Trim();
            Entry.Username = _txtUsername.Text;
            Entry.Password = _txtPassword.Text;
            // Because AcceptButton is _btnOk, pressing Enter runs this same validation path.
            DialogResult = DialogResult.OK;
            Close();
        };
    }

    private void InitializeComponent()
    {
        _lblTargetCaption = new Label();
        _lblLinkCaption = new Label();
        _lblUsernameCaption = new Label();
        _lblPasswordCaption = new Label();
        _lblHint = new Label();
        _txtTarget = new TextBox();
        _txtLink = new TextBox();
        _txtUsername = new TextBox();
        _txtPassword = new TextBox();
        _chkShow = new CheckBox();
        _lblStatus = new Label();
        _btnOk = new Button();
        _btnCancel = new Button();
        SuspendLayout();

        _lblTargetCaption.Location = new Point(20, 23);
        _lblTargetCaption.Name = "_lblTargetCaption";
        _lblTargetCaption.Size = new Size(100, 23);
        _lblTargetCaption.TabIndex = 0;
        _lblTargetCaption.Text = "Cible (nom) :";

        _lblLinkCaption.Location = new Point(20, 58);
        _lblLinkCaption.Name = "_lblLinkCaption";
        _lblLinkCaption.Size = new Size(100, 23);
        _lblLinkCaption.TabIndex = 1;
        _lblLinkCaption.Text = "Lien (optionnel) :";

        _lblUsernameCaption.Location = new Point(20, 93);
        _lblUsernameCaption.Name = "_lblUsernameCaption";
        _lblUsernameCaption.Size = new Size(100, 23);
        _lblUsernameCaption.TabIndex = 2;
        _lblUsernameCaption.Text = "Identifiant :";

        _lblPasswordCaption.Location = new Point(20, 128);
        _lblPasswordCaption.Name = "_lblPasswordCaption";
        _lblPasswordCaption.Size = new Size(100, 23);
        _lblPasswordCaption.TabIndex = 3;
        _lblPasswordCaption.Text = "Mot de passe :";

        _lblHint.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        _lblHint.Location = new Point(20, 230);
        _lblHint.Name = "_lblHint";
        _lblHint.Size = new Size(330, 23);
        _lblHint.TabIndex = 4;
        _lblHint.Text = "Tapez la touche Entrer du clavier pour valider";

        _txtTarget.Location = new Point(130, 20);
        _txtTarget.Name = "_txtTarget";
        _txtTarget.Size = new Size(260, 23);
        _txtTarget.TabIndex = 5;

        _txtLink.Location = new Point(130, 55);
        _txtLink.Name = "_txtLink";
        _txtLink.Size = new Size(260, 23);
        _txtLink.TabIndex = 6;

        _txtUsername.Location = new Point(130, 90);
        _txtUsername.Name = "_txtUsername";
        _txtUsername.Size = new Size(260, 23);
        _txtUsername.TabIndex = 7;

        _txtPassword.Location = new Point(130, 125);
        _txtPassword.Name = "_txtPassword";
        _txtPassword.Size = new Size(220, 23);
        _txtPassword.TabIndex = 8;
        _txtPassword.UseSystemPasswordChar = true;

        _chkShow.Location = new Point(355, 128);
        _chkShow.Name = "_chkShow";
        _chkShow.Size = new Size(40, 23);
        _chkShow.TabIndex = 9;
        _chkShow.Text = "👁";
        _chkShow.UseVisualStyleBackColor = true;

        _lblStatus.ForeColor = Color.Firebrick;
        _lblStatus.Location = new Point(20, 160);
        _lblStatus.Name = "_lblStatus";
        _lblStatus.Size = new Size(370, 23);
        _lblStatus.TabIndex = 10;

        _btnOk.Location = new Point(130, 195);
        _btnOk.Name = "_btnOk";
        _btnOk.Size = new Size(100, 23);
        _btnOk.TabIndex = 11;
        _btnOk.Text = "Enregistrer";
        _btnOk.UseVisualStyleBackColor = true;

        _btnCancel.DialogResult = DialogResult.Cancel;
        _btnCancel.Location = new Point(240, 195);
        _btnCancel.Name = "_btnCancel";
        _btnCancel.Size = new Size(100, 23);
        _btnCancel.TabIndex = 12;
        _btnCancel.Text = "Annuler";
        _btnCancel.UseVisualStyleBackColor = true;

        AcceptButton = _btnOk;
        CancelButton = _btnCancel;
        ClientSize = new Size(404, 266);
        Controls.Add(_lblTargetCaption);
        Controls.Add(_lblLinkCaption);
        Controls.Add(_lblUsernameCaption);
        Controls.Add(_lblPasswordCaption);
        Controls.Add(_lblHint);
        Controls.Add(_txtTarget);
        Controls.Add(_txtLink);
        Controls.Add(_txtUsername);
        Controls.Add(_txtPassword);
        Controls.Add(_chkShow);
        Controls.Add(_lblStatus);
        Controls.Add(_btnOk);
        Controls.Add(_btnCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "EntryEditForm";
        StartPosition = FormStartPosition.CenterParent;
        Text = "Ajouter / Modifier une entrée";
        ResumeLayout(false);
        PerformLayout();
    }

    private IContainer components = null;
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private Label _lblTargetCaption;
    private Label _lblLinkCaption;
    private Label _lblUsernameCaption;
    private Label _lblPasswordCaption;
    private Label _lblHint;
    private TextBox _txtTarget;
    private TextBox _txtLink;
    private TextBox _txtUsername;
    private TextBox _txtPassword;
    private CheckBox _chkShow;
    private Label _lblStatus;
    private Button _btnOk;
    private Button _btnCancel;
}

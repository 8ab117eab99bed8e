using Cysazo.Services;

namespace Cysazo.Forms;

/// <summary>
/// Create, Verify and Change select how a master password dialog behaves.
/// </summary>
public enum MasterPasswordMode { Create, Verify, Change }

/// <summary>
/// Mot de passe principal du coffre : création (premier lancement), vérification (déverrouillage)
/// ou changement (entrées et dossier sécurisé re-chiffrés sous le nouveau mot de passe).
/// </summary>
public class MasterPasswordForm : Form
{
    private readonly VaultService _vault;
    private readonly MasterPasswordMode _mode;
    private readonly SecureFolderService? _secureFolder;
    private readonly TextBox _txtPassword;
    private readonly TextBox _txtConfirm;
    private readonly Label _lblStatus;

    /// <summary>
    /// Erreur technique du coffre pendant la vérification (structure illisible, sel absent…) :
    /// le dialogue se ferme et l'appelant propose la réparation.
    /// </summary>
    public Exception? VaultError { get; private set; }

    /// <summary>
    /// The api argument is not stored. The secureFolder argument is only passed on in Change mode.
    /// </summary>
    public MasterPasswordForm(VaultService vault, MasterPasswordMode mode, ApiClient api, SecureFolderService? secureFolder = null)
    {
        _vault = vault;
        _mode = mode;
        _secureFolder = secureFolder;
        // Create and Change ask for the password twice. Verify hides the confirmation box and uses
        // a shorter dialog (200 instead of 255 pixels high).
        bool confirm = mode != MasterPasswordMode.Verify;
        Text = mode == MasterPasswordMode.Create ? "Cysazo — Création du mot de passe principal" : "Cysazo — Déverrouillage";
        Icon = AppIcon.Default;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterScreen;
        MaximizeBox = false;
        MinimizeBox = false;
        // TopMost, together with Activate in Shown, keeps the prompt in front of other windows
        // when it opens.
        TopMost = true;
        Font = new Font("Segoe UI", 9F);
        ClientSize = new Size(440, confirm ? 255 : 200);

        var lblInfo = new Label
        {
            Text = mode switch
            {
                MasterPasswordMode.Create => "Choisissez le mot de passe principal de votre coffre.\nIl chiffre tous vos comptes : sans lui, rien ne peut être récupéré.",
                MasterPasswordMode.Change => "Saisissez le nouveau mot de passe principal.\nVos comptes et votre dossier sécurisé seront re-chiffrés.",
                _ => "Saisissez le mot de passe principal de votre coffre Cysazo."
            },
            Location = new Point(20, 15),
            Size = new Size(400, 50)
        };
        var lblPassword = new Label
        {
            Text = mode == MasterPasswordMode.Change ? "Nouveau mot de passe principal :" : "Mot de passe principal :",
            Location = new Point(20, 70),
            AutoSize = true
        };
        _txtPassword = new TextBox { Location = new Point(20, 90), Size = new Size(400, 23), UseSystemPasswordChar = true };
        var lblConfirm = new Label { Text = "Confirmation :", Location = new Point(20, 125), AutoSize = true, Visible = confirm };
        _txtConfirm = new TextBox { Location = new Point(20, 145), Size = new Size(400, 23), UseSystemPasswordChar = true, Visible = confirm };

        // The status label and buttons move up to 125, the confirmation label's place, when
        // confirmation is hidden.
        int y = confirm ? 180 : 125;
        _lblStatus = new Label { Location = new Point(20, y), Size = new Size(400, 30), ForeColor = Color.Firebrick };
        var btnOk = new Button { Text = mode == MasterPasswordMode.Verify ? "Déverrouiller" : "Valider", Location = new Point(20, y + 35), Size = new Size(195, 28) };
        var btnCancel = new Button { Text = "Annuler", Location = new Point(225, y + 35), Size = new Size(195, 28), DialogResult = DialogResult.Cancel };

        Controls.AddRange(new Control[] { lblInfo, lblPassword, _txtPassword, lblConfirm, _txtConfirm, _lblStatus, btnOk, btnCancel });
        // btnOk has no DialogResult, so the dialog stays open while the input is rejected.
        AcceptButton = btnOk;
        CancelButton = btnCancel;
        btnOk.Click += (_, _) => Submit();
        // Focus is set in Shown because a control cannot take focus before its form is visible.
        Shown += (_, _) =>
        {
            Activate();
            _txtPassword.Focus();
        };
    }

    private void Submit()
    {
        _lblStatus.Text = "";
        var password = _txtPassword.Text;
        // Only an empty password is refused here. Whitespace-only input reaches the vault.
        if (password.Length == 0)
        {
            _lblStatus.Text = "Merci de saisir le mot de passe principal.";
            return;
        }
        // Confirmation is compared only where it is visible. In Verify the hidden box would always
        // be empty.
        if (_mode != MasterPasswordMode.Verify && password != _txtConfirm.Text)
        {
            _lblStatus.Text = "Les deux mots de passe ne correspondent pas.";
            return;
        }

        Cursor = Cursors.WaitCursor;
        try
        {
            switch (_mode)
            {
                case MasterPasswordMode.Create:
                    _vault.SetMasterPassword(password);
                    break;
                case MasterPasswordMode.Change:
                    _vault.ChangeMasterPassword(password, _secureFolder);
                    break;
                default:
                    // A wrong password keeps the dialog open. The text is selected, so retyping
                    // replaces it.
                    if (!_vault.TryUnlock(password))
                    {
                        _lblStatus.Text = "Mot de passe principal incorrect.";
                        _txtPassword.SelectAll();
                        _txtPassword.Focus();
                        return;
                    }
                    break;
            }
            // OK is only reached after the mode's vault call returned without throwing.
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex) when (_mode == MasterPasswordMode.Verify)
        {
            // The vault itself is at fault, not the password, so the caller offers the repair.
            VaultError = ex;
            DialogResult = DialogResult.Abort;
            Close();
        }
        catch (Exception ex)
        {
            // In Create and Change a failure leaves DialogResult unset, so the user can retry or
            // cancel.
            _lblStatus.Text = "Enregistrement impossible : " + ex.Message;
        }
        finally
        {
            // This runs on every exit, including the early return after a wrong password.
            Cursor = Cursors.Default;
        }
    }
}

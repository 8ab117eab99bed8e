/*
 * Modal dialog that logs the user back into the web client account through ApiClient.LoginAsync
 * after the session has expired. The email is filled in by the caller, so usually only the account
 * password is needed. On success the login result is stored in Result and the dialog closes with
 * DialogResult.OK. Cancel closes it with DialogResult.Cancel and leaves Result null. Server and
 * network errors are shown inside the dialog, so the user can retry without reopening it.
 */
using Cysazo.Services;

namespace Cysazo.Forms;

public class ReconnectForm : Form
{
    private readonly ApiClient _api;
    private readonly TextBox _txtEmail;
    private readonly TextBox _txtPassword;
    private readonly Label _lblStatus;
    private readonly Button _btnOk;
    private readonly Button _btnCancel;

    /// <summary>
    /// Set only after a successful login, so callers should read it only once the dialog has
    /// returned OK.
    /// </summary>
    public AuthResult? Result { get; private set; }

    public ReconnectForm(ApiClient api, string email)
    {
        _api = api;
        Text = "Cysazo — Reconnexion au compte client";
        Icon = AppIcon.Default;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = false;
        TopMost = true;
        Font = new Font("Segoe UI", 9F);
        ClientSize = new Size(400, 250);

        var lblInfo = new Label
        {
            Text = "Votre session sur le compte client web Cysazo a expiré.\n" +
                   "Reconnectez-vous avec le mot de passe de votre COMPTE CLIENT\n" +
                   "(pas le mot de passe maître du coffre).",
            Location = new Point(20, 15),
            Size = new Size(360, 52)
        };

        var lblEmail = new Label { Text = "Email :", Location = new Point(20, 75), AutoSize = true };
        _txtEmail = new TextBox { Text = email, Location = new Point(20, 95), Size = new Size(360, 23) };

        var lblPwd = new Label { Text = "Mot de passe du compte client :", Location = new Point(20, 125), AutoSize = true };
        _txtPassword = new TextBox { Location = new Point(20, 145), Size = new Size(360, 23), UseSystemPasswordChar = true };

        _lblStatus = new Label
        {
            Location = new Point(20, 175),
            Size = new Size(360, 30),
            ForeColor = Color.Firebrick
        };

        _btnOk = new Button { Text = "Se reconnecter", Location = new Point(20, 210), Size = new Size(175, 28) };
        // Cancel needs no click handler, because its DialogResult closes the modal dialog.
        _btnCancel = new Button { Text = "Annuler", Location = new Point(205, 210), Size = new Size(175, 28), DialogResult = DialogResult.Cancel };

        Controls.AddRange(new Control[] { lblInfo, lblEmail, _txtEmail, lblPwd, _txtPassword, _lblStatus, _btnOk, _btnCancel });
        AcceptButton = _btnOk;
        CancelButton = _btnCancel;

        // Enter also triggers this through AcceptButton, and the async handler keeps the window
        // responsive while the request runs.
        _btnOk.Click += async (_, _) => await SubmitAsync();
        // Focus goes to the email box when no email was supplied, and otherwise straight to the
        // password box.
        Shown += (_, _) =>
        {
            Activate();
            BringToFront();
            (string.IsNullOrWhiteSpace(email) ? _txtEmail : _txtPassword).Focus();
        };
    }

    private async Task SubmitAsync()
    {
        _lblStatus.Text = "";
        var email = _txtEmail.Text.Trim();
        var pwd = _txtPassword.Text;
        // Both fields are checked before any network call. The password is not trimmed, so
        // surrounding spaces are sent as typed.
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(pwd))
        {
            _lblStatus.Text = "Merci de renseigner l'email et le mot de passe.";
            return;
        }

        // Both buttons stay disabled while the request is pending, so the dialog cannot be
        // submitted twice or cancelled partway through.
        _btnOk.Enabled = false;
        _btnCancel.Enabled = false;
        Cursor = Cursors.WaitCursor;
        try
        {
            var result = await _api.LoginAsync(email, pwd);
            // A failed login keeps the dialog open, shows the server's error and selects the
            // password for retyping.
            if (!result.Ok)
            {
                _lblStatus.Text = result.Error ?? "Erreur inconnue.";
                _txtPassword.SelectAll();
                _txtPassword.Focus();
                return;
            }
            Result = result;
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex)
        {
            // Exceptions from LoginAsync are shown here and not rethrown, because nothing awaits
            // the click handler's task.
            _lblStatus.Text = "Connexion au serveur impossible : " + ex.Message;
        }
        finally
        {
            // Runs on every path, including after a successful Close, and restores the buttons and
            // the cursor.
            _btnOk.Enabled = true;
            _btnCancel.Enabled = true;
            Cursor = Cursors.Default;
        }
    }
}

using Cysazo.Services;
using Cysazo.UI;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cysazo.Forms;

public partial class WelcomeForm : Form
{
    private readonly ApiClient _api;
    private Label _lblEmailCaption;
    private Label _lblPasswordCaption;
    private TextBox _txtEmail;
    private TextBox _txtPassword;
    private Label _lblStatus;
    private Button _btnCreate;
    private Button _btnLogin;

    public AuthResult? Result { get; private set; }

    public WelcomeForm(ApiClient api)
    {
        _api = api;
        InitializeComponent();
        Icon = AppIcon.Default;
        // Click handlers are async void lambdas, so any exception escaping SubmitAsync would crash
        // the UI thread; SubmitAsync catches all exceptions itself.
        _btnCreate.Click += async (_, _) => await SubmitAsync(isCreate: true);
        _btnLogin.Click += async (_, _) => await SubmitAsync(isCreate: false);
    }

    private async System.Threading.Tasks.Task SubmitAsync(bool isCreate)
    {
        _lblStatus.Text = "";
        // Only the email is trimmed; the password is sent exactly as typed, so leading or trailing
        // spaces remain part of it.
        var email = _txtEmail.Text.Trim();
        var password = _txtPassword.Text;
        if (string.IsNullOrWhiteSpace(email) || string.IsNullOrWhiteSpace(password))
        {
            _lblStatus.Text = "Merci de renseigner l'email et le mot de passe.";
            return;
        }
        // Both buttons are disabled before the await so a second click cannot start a parallel
        // register or login; the finally block re-enables them on every path.
        _btnCreate.Enabled = false; _btnLogin.Enabled = false;
        Cursor = Cursors.WaitCursor;
        try
        {
            var result = isCreate
                ? await _api.RegisterAsync(email, password)
                : await _api.LoginAsync(email, password);
            // A failed result with no message falls back to a generic text instead of leaving the
            // status label blank.
            if (!result.Ok) { _lblStatus.Text = result.Error ?? "Erreur inconnue."; return; }
            // Result is set before DialogResult so the caller can read it as soon as the dialog
            // returns OK.
            Result = result;
            DialogResult = DialogResult.OK;
            Close();
        }
        catch (Exception ex)
        {
            // Only exceptions land here, such as network failures; server-side refusals arrive as
            // a non-Ok result above.
            _lblStatus.Text = "Connexion au serveur impossible : " + ex.Message;
        }
        finally
        {
            _btnCreate.Enabled = true; _btnLogin.Enabled = true;
            Cursor = Cursors.Default;
        }
    }
}

/*
 * Dialog for activating a license key through LicenseService, or for opening the purchase page in
 * the default browser. The constructor shows either the active key or the free-tier limit from
 * VaultService.FreeEntryLimit, and disables key entry when a license is already active. Activation
 * trims the key and awaits the service. On success it closes with DialogResult.OK; otherwise it
 * shows the service's error or the exception message in the red status label.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using Cysazo.Services;

namespace Cysazo.Forms;

public class LicenseForm : Form
{
    private readonly LicenseService _license;
    private const string PurchaseUrl = "https://brightline-studio.example/cysazo/index.php";

    public LicenseForm(LicenseService license)
    {
        _license = license;
        InitializeComponent();
        Icon = AppIcon.Default;

        _lblStatusInfo.Text = license.IsLicensed
            ? $"Licence active ✅ ({license.LicenseKey})"
            : $"Version gratuite — {VaultService.FreeEntryLimit} mots de passe maximum.\nLicence à vie : 29 € (Brightline Studio, micro-entreprise,\nSIRET 123 456 789 00012 — TVA non applicable, art. 293 B du CGI).";

        _txtKey.Enabled = !license.IsLicensed;
        _btnActivate.Enabled = !license.IsLicensed;

        _btnActivate.Click += async (_, _) => await ActivateAsync();
        _btnBuy.Click += (_, _) =>
        {
            // UseShellExecute lets the operating system open the address with its registered
            // handler, and any failure to launch is ignored.
            try { Process.Start(new ProcessStartInfo(PurchaseUrl) { UseShellExecute = true }); }
            catch { }
        };
    }

    private async System.Threading.Tasks.Task ActivateAsync()
    {
        var key = _txtKey.Text.Trim();
        if (string.IsNullOrWhiteSpace(key)) { _lblStatus.Text = "Merci de saisir une clé de licence."; return; }
        // The button is disabled and a wait cursor is shown during the await so the key cannot be
        // submitted twice, and the finally block restores both whatever the outcome.
        _btnActivate.Enabled = false;
        Cursor = Cursors.WaitCursor;
        try
        {
            var (success, error) = await _license.ActivateAsync(key);
            if (success)
            {
                MessageBox.Show(this, "Licence activée avec succès, merci ! Vous pouvez désormais ajoutés autant de comptes et mots de passe que souhaités, retrouvez également votre dossier sécurisé disponible pour vos fichiers les plus sensibles.", "Cysazo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // A null error from the service falls back to a generic message.
                _lblStatus.Text = error ?? "Activation impossible.";
            }
        }
        catch (Exception ex)
        {
            _lblStatus.Text = "Erreur réseau : " + ex.Message;
        }
        finally
        {
            _btnActivate.Enabled = true;
            Cursor = Cursors.Default;
        }
    }

    private void InitializeComponent()
    {
        _lblStatusInfo = new Label();
        _lblKeyCaption = new Label();
        _txtKey = new TextBox();
        _lblStatus = new Label();
        _btnActivate = new Button();
        _btnBuy = new Button();
        SuspendLayout();

        _lblStatusInfo.Location = new Point(20, 15);
        _lblStatusInfo.Name = "_lblStatusInfo";
        _lblStatusInfo.Size = new Size(340, 90);
        _lblStatusInfo.TabIndex = 0;

        _lblKeyCaption.Location = new Point(20, 110);
        _lblKeyCaption.Name = "_lblKeyCaption";
        _lblKeyCaption.Size = new Size(340, 23);
        _lblKeyCaption.TabIndex = 1;
        _lblKeyCaption.Text = "Clé de licence :";

        _txtKey.Location = new Point(20, 136);
        _txtKey.Name = "_txtKey";
        _txtKey.Size = new Size(340, 23);
        _txtKey.TabIndex = 2;

        _lblStatus.ForeColor = Color.Firebrick;
        _lblStatus.Location = new Point(20, 165);
        _lblStatus.Name = "_lblStatus";
        _lblStatus.Size = new Size(340, 23);
        _lblStatus.TabIndex = 3;

        _btnActivate.Location = new Point(20, 195);
        _btnActivate.Name = "_btnActivate";
        _btnActivate.Size = new Size(160, 23);
        _btnActivate.TabIndex = 4;
        _btnActivate.Text = "Activer la licence";
        _btnActivate.UseVisualStyleBackColor = true;

        _btnBuy.Location = new Point(200, 195);
        _btnBuy.Name = "_btnBuy";
        _btnBuy.Size = new Size(160, 23);
        _btnBuy.TabIndex = 5;
        _btnBuy.Text = "Acheter une licence";
        _btnBuy.UseVisualStyleBackColor = true;

        ClientSize = new Size(384, 241);
        Controls.Add(_lblStatusInfo);
        Controls.Add(_lblKeyCaption);
        Controls.Add(_txtKey);
        Controls.Add(_lblStatus);
        Controls.Add(_btnActivate);
        Controls.Add(_btnBuy);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "LicenseForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Cysazo — Licence";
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

    private Label _lblStatusInfo;
    private Label _lblKeyCaption;
    private TextBox _txtKey;
    private Label _lblStatus;
    private Button _btnActivate;
    private Button _btnBuy;
}

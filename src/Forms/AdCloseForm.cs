/*
 * Shows a closing screen with an embedded ad image above one quit button, plus a hidden fallback
 * label placed at the image's position. Double-clicking the image opens the pricing page in the
 * default browser. The quit button sets DialogResult to OK and then closes the form.
 */
using Cysazo.Services;

namespace Cysazo.Forms;

/// <summary>
/// Écran affiché à la fermeture du coffre en mode DÉMO (licence non activée) :
/// publicité (image 876×590 incrustée dans l'exe) au-dessus d'un seul bouton "Quitter Cysazo".
/// Un double-clic sur l'image ouvre la page des tarifs.
/// </summary>
public class AdCloseForm : Form
{
    private const string TarifsUrl = "https://vendor.example/cysazo/tarifs.php";

    private PictureBox _pictureBox = null!;
    private Label _lblFallback = null!;
    private Button _btnQuit = null!;
    private System.ComponentModel.IContainer? components = null;

    public AdCloseForm()
    {
        InitializeComponent();
        Icon = AppIcon.Default;
        _pictureBox.DoubleClick += (_, _) =>
        {
            // UseShellExecute hands the address to the shell's default handler. Any failure is
            // swallowed, so the quit button still works when no browser can start.
            try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(TarifsUrl) { UseShellExecute = true }); }
            catch { /* sans navigateur : le bouton reste le chemin principal */ }
        };
        _btnQuit.Click += (_, _) =>
        {
            DialogResult = DialogResult.OK; // l'appelant ferme alors l'application
            Close();
        };
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        _pictureBox = new PictureBox();
        _lblFallback = new Label();
        _btnQuit = new Button();
        ((System.ComponentModel.ISupportInitialize)_pictureBox).BeginInit();
        SuspendLayout();

        // _pictureBox
        _pictureBox.BorderStyle = BorderStyle.FixedSingle;
        _pictureBox.Image = Properties.Resources.donotquitme_freetestpub;
        _pictureBox.Location = new Point(12, 12);
        _pictureBox.Name = "_pictureBox";
        _pictureBox.Size = new Size(876, 590);
        _pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
        _pictureBox.TabIndex = 0;
        _pictureBox.TabStop = false;

        // _lblFallback
        _lblFallback.BorderStyle = BorderStyle.FixedSingle;
        _lblFallback.Location = new Point(12, 12);
        _lblFallback.Name = "_lblFallback";
        _lblFallback.Size = new Size(460, 357);
        _lblFallback.TabIndex = 1;
        _lblFallback.Text = "Passez à la licence à vie (29 €) pour débloquer\ntoutes les fonctionnalités de Cysazo !";
        _lblFallback.TextAlign = ContentAlignment.MiddleCenter;
        _lblFallback.Visible = false;

        // _btnQuit
        _btnQuit.Font = new Font("Segoe UI", 11f, FontStyle.Bold);
        _btnQuit.Location = new Point(12, 608);
        _btnQuit.Name = "_btnQuit";
        _btnQuit.Size = new Size(876, 32);
        _btnQuit.TabIndex = 4;
        _btnQuit.Text = "Quitter Cysazo";
        _btnQuit.UseVisualStyleBackColor = true;

        // AdCloseForm
        ClientSize = new Size(901, 655);
        Controls.Add(_pictureBox);
        Controls.Add(_lblFallback);
        Controls.Add(_btnQuit);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "AdCloseForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Cysazo — Passez à la licence à vie";
        TopMost = true;
        ((System.ComponentModel.ISupportInitialize)_pictureBox).EndInit();
        ResumeLayout(false);
    }
}

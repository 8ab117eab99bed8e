namespace Cysazo.Forms;

partial class PasswordGeneratorForm
{
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label _lblLengthCaption;
    private System.Windows.Forms.NumericUpDown _numLength;
    private System.Windows.Forms.CheckBox _chkLower;
    private System.Windows.Forms.CheckBox _chkUpper;
    private System.Windows.Forms.CheckBox _chkDigits;
    private System.Windows.Forms.CheckBox _chkSpecial;
    private System.Windows.Forms.TextBox _txtResult;
    private System.Windows.Forms.Button _btnGenerate;
    private System.Windows.Forms.Button _btnCopy;
    private System.Windows.Forms.Label _lblStatus;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        _lblLengthCaption = new System.Windows.Forms.Label();
        _numLength = new System.Windows.Forms.NumericUpDown();
        _chkLower = new System.Windows.Forms.CheckBox();
        _chkUpper = new System.Windows.Forms.CheckBox();
        _chkDigits = new System.Windows.Forms.CheckBox();
        _chkSpecial = new System.Windows.Forms.CheckBox();
        _txtResult = new System.Windows.Forms.TextBox();
        _btnGenerate = new System.Windows.Forms.Button();
        _btnCopy = new System.Windows.Forms.Button();
        _lblStatus = new System.Windows.Forms.Label();
        ((System.ComponentModel.ISupportInitialize)_numLength).BeginInit();
        SuspendLayout();

        _lblLengthCaption.Location = new System.Drawing.Point(20, 18);
        _lblLengthCaption.Size = new System.Drawing.Size(130, 23);
        _lblLengthCaption.Text = "Longueur (8 à 50) :";

        _numLength.Location = new System.Drawing.Point(160, 15);
        _numLength.Size = new System.Drawing.Size(70, 23);
        _numLength.Minimum = 8;
        _numLength.Maximum = 50;
        _numLength.Value = 16;

        _chkLower.Location = new System.Drawing.Point(20, 50);
        _chkLower.Size = new System.Drawing.Size(200, 23);
        _chkLower.Text = "Minuscules (a-z)";
        _chkLower.Checked = true;
        _chkLower.UseVisualStyleBackColor = true;

        _chkUpper.Location = new System.Drawing.Point(20, 75);
        _chkUpper.Size = new System.Drawing.Size(200, 23);
        _chkUpper.Text = "Majuscules (A-Z)";
        _chkUpper.Checked = true;
        _chkUpper.UseVisualStyleBackColor = true;

        _chkDigits.Location = new System.Drawing.Point(20, 100);
        _chkDigits.Size = new System.Drawing.Size(200, 23);
        _chkDigits.Text = "Chiffres (0-9)";
        _chkDigits.Checked = true;
        _chkDigits.UseVisualStyleBackColor = true;

        _chkSpecial.Location = new System.Drawing.Point(20, 125);
        _chkSpecial.Size = new System.Drawing.Size(200, 23);
        _chkSpecial.Text = "Caractères spéciaux (!@#...)";
        _chkSpecial.Checked = false;
        _chkSpecial.UseVisualStyleBackColor = true;

        _txtResult.Location = new System.Drawing.Point(20, 160);
        _txtResult.Size = new System.Drawing.Size(300, 23);
        _txtResult.ReadOnly = true;
        _txtResult.Font = new System.Drawing.Font("Consolas", 11f);

        _btnGenerate.Location = new System.Drawing.Point(20, 195);
        _btnGenerate.Size = new System.Drawing.Size(145, 23);
        _btnGenerate.Text = "Régénérer";
        _btnGenerate.UseVisualStyleBackColor = true;

        _btnCopy.Location = new System.Drawing.Point(175, 195);
        _btnCopy.Size = new System.Drawing.Size(145, 23);
        _btnCopy.Text = "Copier";
        _btnCopy.UseVisualStyleBackColor = true;

        _lblStatus.Location = new System.Drawing.Point(20, 230);
        _lblStatus.Size = new System.Drawing.Size(300, 23);
        _lblStatus.ForeColor = System.Drawing.Color.SeaGreen;
        _lblStatus.Text = "";

        Controls.Add(_lblLengthCaption);
        Controls.Add(_numLength);
        Controls.Add(_chkLower);
        Controls.Add(_chkUpper);
        Controls.Add(_chkDigits);
        Controls.Add(_chkSpecial);
        Controls.Add(_txtResult);
        Controls.Add(_btnGenerate);
        Controls.Add(_btnCopy);
        Controls.Add(_lblStatus);

        FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        TopMost = true;
        Text = "Cysazo — Générateur de mot de passe";
        Size = new System.Drawing.Size(350, 300);
        ((System.ComponentModel.ISupportInitialize)_numLength).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}

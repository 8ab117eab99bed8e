using System.Drawing;
using System.Windows.Forms;

namespace Cysazo.Forms;

partial class WelcomeForm
{
    /// <summary>
    /// Designer-created components.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Releases the resources in use.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WelcomeForm));
            _lblEmailCaption = new Label();
            _lblPasswordCaption = new Label();
            _txtEmail = new TextBox();
            _txtPassword = new TextBox();
            _lblStatus = new Label();
            _btnCreate = new Button();
            _btnLogin = new Button();
            label1 = new Label();
            groupBox1 = new GroupBox();
            pictureBox2 = new PictureBox();
            groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox2).BeginInit();
            SuspendLayout();
            // 
            // _lblEmailCaption
            // 
            _lblEmailCaption.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            _lblEmailCaption.Location = new Point(383, 43);
            _lblEmailCaption.Name = "_lblEmailCaption";
            _lblEmailCaption.Size = new Size(110, 23);
            _lblEmailCaption.TabIndex = 1;
            _lblEmailCaption.Text = "Email :";
            // 
            // _lblPasswordCaption
            // 
            _lblPasswordCaption.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            _lblPasswordCaption.Location = new Point(383, 78);
            _lblPasswordCaption.Name = "_lblPasswordCaption";
            _lblPasswordCaption.Size = new Size(110, 23);
            _lblPasswordCaption.TabIndex = 2;
            _lblPasswordCaption.Text = "Mot de passe :";
            // 
            // _txtEmail
            // 
            _txtEmail.Location = new Point(503, 41);
            _txtEmail.Name = "_txtEmail";
            _txtEmail.Size = new Size(240, 27);
            _txtEmail.TabIndex = 3;
            // 
            // _txtPassword
            // 
            _txtPassword.Location = new Point(503, 76);
            _txtPassword.Name = "_txtPassword";
            _txtPassword.Size = new Size(240, 27);
            _txtPassword.TabIndex = 4;
            _txtPassword.UseSystemPasswordChar = true;
            // 
            // _lblStatus
            // 
            _lblStatus.ForeColor = Color.Firebrick;
            _lblStatus.Location = new Point(383, 106);
            _lblStatus.Name = "_lblStatus";
            _lblStatus.Size = new Size(360, 23);
            _lblStatus.TabIndex = 5;
            // 
            // _btnCreate
            // 
            _btnCreate.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            _btnCreate.ForeColor = Color.DarkGreen;
            _btnCreate.Location = new Point(336, 137);
            _btnCreate.Name = "_btnCreate";
            _btnCreate.Size = new Size(211, 34);
            _btnCreate.TabIndex = 6;
            _btnCreate.Text = "Créer un compte gratuitement";
            _btnCreate.UseVisualStyleBackColor = true;
            // 
            // _btnLogin
            // 
            _btnLogin.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            _btnLogin.ForeColor = Color.SteelBlue;

            _btnLogin.Location = new Point(563, 137);
            _btnLogin.Name = "_btnLogin";
            _btnLogin.Size = new Size(263, 34);
            _btnLogin.TabIndex = 7;
            _btnLogin.Text = "J'ai déjà un compte : je me connecte";
            _btnLogin.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            label1.ForeColor = Color.DimGray;
            label1.Location = new Point(260, 191);
            label1.Name = "label1";
            label1.Size = new Size(619, 75);
            label1.TabIndex = 8;
            label1.Text = resources.GetString("label1.Text");
            label1.TextAlign = ContentAlignment.TopCenter;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(label1);
            groupBox1.Controls.Add(_btnLogin);
            groupBox1.Controls.Add(_btnCreate);
            groupBox1.Controls.Add(_lblEmailCaption);
            groupBox1.Controls.Add(_lblStatus);
            groupBox1.Controls.Add(_lblPasswordCaption);
            groupBox1.Controls.Add(_txtPassword);
            groupBox1.Controls.Add(_txtEmail);
            groupBox1.Font = new Font("Segoe UI", 11F, FontStyle.Bold);
            groupBox1.Location = new Point(20, 480);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(1131, 269);
            groupBox1.TabIndex = 10;
            groupBox1.TabStop = false;
            groupBox1.Text = "Créer un nouveau compte ou connectez vous à votre compte Cysazo ci-dessous :";
            // 
            // pictureBox2
            // 
            pictureBox2.Image = Properties.Resources._0fd6d464_a4f4_43d8_9fe1_98b6c7331fd4;
            pictureBox2.Location = new Point(20, 12);
            pictureBox2.Name = "pictureBox2";
            pictureBox2.Size = new Size(1131, 462);
            pictureBox2.SizeMode = PictureBoxSizeMode.Zoom;
            pictureBox2.TabIndex = 11;
            pictureBox2.TabStop = false;
            // 
            // WelcomeForm
            // 
            ClientSize = new Size(1163, 761);
            Controls.Add(pictureBox2);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "WelcomeForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Cysazo — Bienvenue ! (Version 1.0.4)";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox2).EndInit();
            ResumeLayout(false);
        }

        #endregion
        private Label label1;
        private GroupBox groupBox1;
        private PictureBox pictureBox2;
}

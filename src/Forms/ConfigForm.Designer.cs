using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Cysazo.Forms;

partial class ConfigForm
{
    private IContainer components = null;

    // En-tête Société
    private Label _lblTitleSociete;
    private Label _lblJaldaRix;
    private Label _lblSiret;
    private Label _lblTva;
    private Label _sep1;

    // Compte connecté
    private Label _lblTitleCompte;
    private Label _lblEmail;
    private Label _lblLicense;
    private Label _sep2;

    // Liens
    private Label _lblTitleLiens;
    private LinkLabel _linkSite;
    private LinkLabel _linkTarifs;
    private Label _sep3;

    // Emplacement du coffre
    private Label _lblTitleEmplacement;
    private Label _lblEmplacementExplain;
    private Label _lblFichierActuel;
    private Button _btnChangeLocation;
    private Label _sep4;

    // Sauvegarde
    private Label _lblTitleSauvegarde;
    private Label _lblSauvegardeExplain;
    private Button _btnBackup;
    private Button _btnRestore;
    private Label _lblStatus;

    private Button _btnClose;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        _lblTitleSociete = new Label();
        _lblJaldaRix = new Label();
        _lblSiret = new Label();
        _lblTva = new Label();
        _sep1 = new Label();
        _lblTitleCompte = new Label();
        _lblEmail = new Label();
        _lblLicense = new Label();
        _sep2 = new Label();
        _lblTitleLiens = new Label();
        _linkSite = new LinkLabel();
        _linkTarifs = new LinkLabel();
        _sep3 = new Label();
        _lblTitleEmplacement = new Label();
        _lblEmplacementExplain = new Label();
        _lblFichierActuel = new Label();
        _btnChangeLocation = new Button();
        _sep4 = new Label();
        _lblTitleSauvegarde = new Label();
        _lblSauvegardeExplain = new Label();
        _btnBackup = new Button();
        _btnRestore = new Button();
        _lblStatus = new Label();
        _btnClose = new Button();
        SuspendLayout();
        // 
        // _lblTitleSociete
        // 
        _lblTitleSociete.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
        _lblTitleSociete.Location = new Point(20, 15);
        _lblTitleSociete.Name = "_lblTitleSociete";
        _lblTitleSociete.Size = new Size(420, 20);
        _lblTitleSociete.TabIndex = 0;
        _lblTitleSociete.Text = "Société";
        // 
        // _lblJaldaRix
        // 
        _lblJaldaRix.Location = new Point(20, 37);
        _lblJaldaRix.Name = "_lblJaldaRix";
        _lblJaldaRix.Size = new Size(420, 18);
        _lblJaldaRix.TabIndex = 1;
        _lblJaldaRix.Text = "Studio Exemple — micro-entreprise";
        // 
        // _lblSiret
        // 
        _lblSiret.Location = new Point(20, 57);
        _lblSiret.Name = "_lblSiret";
        _lblSiret.Size = new Size(420, 18);
        _lblSiret.TabIndex = 2;
        _lblSiret.Text = "SIRET : 000 000 000 00000";
        // 
        // _lblTva
        // 
        _lblTva.Location = new Point(20, 77);
        _lblTva.Name = "_lblTva";
        _lblTva.Size = new Size(420, 18);
        _lblTva.TabIndex = 3;
        _lblTva.Text = "TVA non applicable (article 293 B du CGI).";
        // 
        // _sep1
        // 
        _sep1.BorderStyle = BorderStyle.Fixed3D;
        _sep1.Location = new Point(20, 107);
        _sep1.Name = "_sep1";
        _sep1.Size = new Size(420, 2);
        _sep1.TabIndex = 4;
        // 
        // _lblTitleCompte
        // 
        _lblTitleCompte.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
        _lblTitleCompte.Location = new Point(20, 119);
        _lblTitleCompte.Name = "_lblTitleCompte";
        _lblTitleCompte.Size = new Size(420, 20);
        _lblTitleCompte.TabIndex = 5;
        _lblTitleCompte.Text = "Compte connecté";
        // 
        // _lblEmail
        // 
        _lblEmail.Location = new Point(20, 141);
        _lblEmail.Name = "_lblEmail";
        _lblEmail.Size = new Size(420, 18);
        _lblEmail.TabIndex = 6;
        // 
        // _lblLicense
        // 
        _lblLicense.Location = new Point(20, 161);
        _lblLicense.Name = "_lblLicense";
        _lblLicense.Size = new Size(420, 18);
        _lblLicense.TabIndex = 7;
        // 
        // _sep2
        // 
        _sep2.BorderStyle = BorderStyle.Fixed3D;
        _sep2.Location = new Point(20, 191);
        _sep2.Name = "_sep2";
        _sep2.Size = new Size(420, 2);
        _sep2.TabIndex = 8;
        // 
        // _lblTitleLiens
        // 
        _lblTitleLiens.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
        _lblTitleLiens.Location = new Point(20, 203);
        _lblTitleLiens.Name = "_lblTitleLiens";
        _lblTitleLiens.Size = new Size(420, 20);
        _lblTitleLiens.TabIndex = 9;
        _lblTitleLiens.Text = "Liens utiles";
        // 
        // _linkSite
        // 
        _linkSite.Location = new Point(20, 225);
        _linkSite.Name = "_linkSite";
        _linkSite.Size = new Size(420, 18);
        _linkSite.TabIndex = 10;
        _linkSite.TabStop = true;
        _linkSite.Text = "Ouvrir le site officiel (editeur.example/cysazo)";
        // 
        // _linkTarifs
        // 
        _linkTarifs.Location = new Point(20, 247);
        _linkTarifs.Name = "_linkTarifs";
        _linkTarifs.Size = new Size(420, 18);
        _linkTarifs.TabIndex = 11;
        _linkTarifs.TabStop = true;
        _linkTarifs.Text = "Voir les tarifs en vigueur";
        // 
        // _sep3
        // 
        _sep3.BorderStyle = BorderStyle.Fixed3D;
        _sep3.Location = new Point(20, 279);
        _sep3.Name = "_sep3";
        _sep3.Size = new Size(420, 2);
        _sep3.TabIndex = 12;
        // 
        // _lblTitleEmplacement
        // 
        _lblTitleEmplacement.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
        _lblTitleEmplacement.Location = new Point(20, 291);
        _lblTitleEmplacement.Name = "_lblTitleEmplacement";
        _lblTitleEmplacement.Size = new Size(420, 20);
        _lblTitleEmplacement.TabIndex = 13;
        _lblTitleEmplacement.Text = "Emplacement du coffre";
        // 
        // _lblEmplacementExplain
        // 
        _lblEmplacementExplain.Location = new Point(20, 313);
        _lblEmplacementExplain.Name = "_lblEmplacementExplain";
        _lblEmplacementExplain.Size = new Size(420, 90);
        _lblEmplacementExplain.TabIndex = 14;
        _lblEmplacementExplain.Text = "Vous pouvez déplacer le coffre vers un dossier synchronisé (OneDrive, Dropbox, Google Drive...) ou le placer sur un disque externe pour le partager entre ordinateurs. Un seul ordinateur doit pointer vers le même fichier de coffre à la fois.";
        // 
        // _lblFichierActuel
        // 
        _lblFichierActuel.Location = new Point(20, 420);
        _lblFichierActuel.Name = "_lblFichierActuel";
        _lblFichierActuel.Size = new Size(420, 32);
        _lblFichierActuel.TabIndex = 15;
        // 
        // _btnChangeLocation
        // 
        _btnChangeLocation.Location = new Point(20, 454);
        _btnChangeLocation.Name = "_btnChangeLocation";
        _btnChangeLocation.Size = new Size(420, 23);
        _btnChangeLocation.TabIndex = 16;
        _btnChangeLocation.Text = "Changer de coffre fort...";
        _btnChangeLocation.UseVisualStyleBackColor = true;
        // 
        // _sep4
        // 
        _sep4.BorderStyle = BorderStyle.Fixed3D;
        _sep4.Location = new Point(20, 496);
        _sep4.Name = "_sep4";
        _sep4.Size = new Size(420, 2);
        _sep4.TabIndex = 17;
        // 
        // _lblTitleSauvegarde
        // 
        _lblTitleSauvegarde.Font = new Font("Segoe UI", 9.5F, FontStyle.Bold);
        _lblTitleSauvegarde.Location = new Point(20, 508);
        _lblTitleSauvegarde.Name = "_lblTitleSauvegarde";
        _lblTitleSauvegarde.Size = new Size(420, 20);
        _lblTitleSauvegarde.TabIndex = 18;
        _lblTitleSauvegarde.Text = "Sauvegarde ponctuelle";
        // 
        // _lblSauvegardeExplain
        // 
        _lblSauvegardeExplain.Location = new Point(20, 530);
        _lblSauvegardeExplain.Name = "_lblSauvegardeExplain";
        _lblSauvegardeExplain.Size = new Size(420, 48);
        _lblSauvegardeExplain.TabIndex = 19;
        _lblSauvegardeExplain.Text = "Exportez une copie du fichier de coffre avant une réinitialisation ou un changement d'ordinateur. La restauration remplace le coffre actuel (déverrouillé avec le mot de passe principal du fichier restauré).";
        // 
        // _btnBackup
        // 
        _btnBackup.Location = new Point(20, 580);
        _btnBackup.Name = "_btnBackup";
        _btnBackup.Size = new Size(200, 23);
        _btnBackup.TabIndex = 20;
        _btnBackup.Text = "Exporter une copie...";
        _btnBackup.UseVisualStyleBackColor = true;
        // 
        // _btnRestore
        // 
        _btnRestore.Location = new Point(230, 580);
        _btnRestore.Name = "_btnRestore";
        _btnRestore.Size = new Size(210, 23);
        _btnRestore.TabIndex = 21;
        _btnRestore.Text = "Restaurer une copie...";
        _btnRestore.UseVisualStyleBackColor = true;
        // 
        // _lblStatus
        // 
        _lblStatus.ForeColor = Color.Firebrick;
        _lblStatus.Location = new Point(20, 618);
        _lblStatus.Name = "_lblStatus";
        _lblStatus.Size = new Size(420, 32);
        _lblStatus.TabIndex = 22;
        // 
        // _btnClose
        // 
        _btnClose.Location = new Point(20, 656);
        _btnClose.Name = "_btnClose";
        _btnClose.Size = new Size(420, 23);
        _btnClose.TabIndex = 23;
        _btnClose.Text = "Fermer";
        _btnClose.UseVisualStyleBackColor = true;
        // 
        // ConfigForm
        // 
        ClientSize = new Size(464, 703);
        Controls.Add(_lblTitleSociete);
        Controls.Add(_lblJaldaRix);
        Controls.Add(_lblSiret);
        Controls.Add(_lblTva);
        Controls.Add(_sep1);
        Controls.Add(_lblTitleCompte);
        Controls.Add(_lblEmail);
        Controls.Add(_lblLicense);
        Controls.Add(_sep2);
        Controls.Add(_lblTitleLiens);
        Controls.Add(_linkSite);
        Controls.Add(_linkTarifs);
        Controls.Add(_sep3);
        Controls.Add(_lblTitleEmplacement);
        Controls.Add(_lblEmplacementExplain);
        Controls.Add(_lblFichierActuel);
        Controls.Add(_btnChangeLocation);
        Controls.Add(_sep4);
        Controls.Add(_lblTitleSauvegarde);
        Controls.Add(_lblSauvegardeExplain);
        Controls.Add(_btnBackup);
        Controls.Add(_btnRestore);
        Controls.Add(_lblStatus);
        Controls.Add(_btnClose);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ConfigForm";
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Cysazo — Configurations";
        ResumeLayout(false);
    }
}

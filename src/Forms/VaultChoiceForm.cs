/*
 * A dialog asking whether to create a new vault file or use an existing one, returning the chosen
 * mode and path. Each button opens a file dialog. Only a confirmed pick sets ChosenPath and Mode
 * and closes this form with OK, while cancelling the file dialog leaves the choice open. If the
 * form is closed any other way, Mode stays at CreateNew and ChosenPath stays empty, so callers
 * must check the DialogResult first.
 */
using System.Drawing;
using System.Windows.Forms;
using Cysazo.Services;

namespace Cysazo.Forms
{
    /// <summary>
    /// Mode demande a l'utilisateur lors du choix d'emplacement / creation du
    /// fichier coffre : nouveau chemin a creer (a stocker idealement dans un
    /// dossier portable type OneDrive) ou reutilisation d'un .db existant
    /// (utilisation a partir d'un poste secondaire).
    /// </summary>
    public enum VaultChoiceMode
    {
        CreateNew,
        UseExisting
    }

    /// <summary>
    /// Petite dialogue d'orientation : propose de creer un nouveau coffre dans
    /// un dossier personnel (pour synchronisation) ou bien d'utiliser un
    /// coffre deja existant sur le disque (poste secondaire). Le formulaire
    /// retourne un <see cref="VaultChoiceMode"/> + le chemin choisi.
    /// </summary>
    public class VaultChoiceForm : Form
    {
        /// <summary>
        /// Defaults to CreateNew, the first enum member, until a file dialog is confirmed.
        /// </summary>
        public VaultChoiceMode Mode { get; private set; }
        public string ChosenPath { get; private set; } = "";

        private Label _lblIntro;
        private Button _btnCreate;
        private Label _lblCreateHint;
        private Button _btnExisting;
        private Label _lblExistingHint;

        /// <summary>
        /// The caller supplies the intro wording, so one dialog serves different situations.
        /// </summary>
        public VaultChoiceForm(string introText)
        {
            InitializeComponent();
            Icon = AppIcon.Default;
            _lblIntro.Text = introText;
            _btnCreate.Click += (_, _) => PickCreateLocation();
            _btnExisting.Click += (_, _) => PickExistingFile();
        }

        private void PickCreateLocation()
        {
            // InitialDirectory falls back to an empty string when AppPaths.DataFolder is null.
            using var dlg = new SaveFileDialog
            {
                Title = "Choisir où créer le nouveau coffre Cysazo",
                Filter = "Base de données Cysazo (*.db)|*.db",
                FileName = "vault.db",
                InitialDirectory = AppPaths.DataFolder ?? ""
            };
            // Picking an existing file asks for confirmation, and if the user agrees, that path is
            // still returned with CreateNew.
            dlg.OverwritePrompt = true;
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            ChosenPath = dlg.FileName;
            Mode = VaultChoiceMode.CreateNew;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void PickExistingFile()
        {
            // No initial folder is set, and the extra "all files" filter lets a vault with another
            // extension be chosen.
            using var dlg = new OpenFileDialog
            {
                Title = "Choisir le fichier .db du coffre existant",
                Filter = "Base de données Cysazo (*.db)|*.db|Tous les fichiers (*.*)|*.*"
            };
            // Cancelling the picker returns to this form without changing Mode or ChosenPath.
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            ChosenPath = dlg.FileName;
            Mode = VaultChoiceMode.UseExisting;
            DialogResult = DialogResult.OK;
            Close();
        }

        private System.ComponentModel.IContainer components = null;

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
            _lblIntro = new Label();
            _btnCreate = new Button();
            _lblCreateHint = new Label();
            _btnExisting = new Button();
            _lblExistingHint = new Label();
            SuspendLayout();

            _lblIntro.Location = new Point(20, 15);
            _lblIntro.Name = "_lblIntro";
            _lblIntro.Size = new Size(400, 60);
            _lblIntro.TabIndex = 0;

            _btnCreate.Location = new Point(20, 85);
            _btnCreate.Name = "_btnCreate";
            _btnCreate.Size = new Size(400, 40);
            _btnCreate.TabIndex = 1;
            _btnCreate.Text = "Créer un nouveau coffre...";
            _btnCreate.UseVisualStyleBackColor = true;

            _lblCreateHint.ForeColor = Color.DimGray;
            _lblCreateHint.Location = new Point(20, 128);
            _lblCreateHint.Name = "_lblCreateHint";
            _lblCreateHint.Size = new Size(400, 32);
            _lblCreateHint.TabIndex = 2;
            _lblCreateHint.Text = "A choisir dans un dossier personnel (OneDrive, DropBox, etc.) pour le\nretrouver plus tard sur un autre ordinateur.";

            _btnExisting.Location = new Point(20, 165);
            _btnExisting.Name = "_btnExisting";
            _btnExisting.Size = new Size(400, 40);
            _btnExisting.TabIndex = 3;
            _btnExisting.Text = "Utiliser un coffre déjà existant...";
            _btnExisting.UseVisualStyleBackColor = true;

            _lblExistingHint.ForeColor = Color.DimGray;
            _lblExistingHint.Location = new Point(20, 208);
            _lblExistingHint.Name = "_lblExistingHint";
            _lblExistingHint.Size = new Size(400, 18);
            _lblExistingHint.TabIndex = 4;
            _lblExistingHint.Text = "Choisissez un fichier .db (ex: déjà synchronisé depuis un autre poste).";

            ClientSize = new Size(444, 251);
            Controls.Add(_lblIntro);
            Controls.Add(_btnCreate);
            Controls.Add(_lblCreateHint);
            Controls.Add(_btnExisting);
            Controls.Add(_lblExistingHint);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "VaultChoiceForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Cysazo — Emplacement du coffre";
            ResumeLayout(false);
        }
    }
}

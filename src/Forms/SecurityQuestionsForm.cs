/*
 * A modal dialog that collects two different secret questions from a fixed list and a lowercase
 * answer for each. The constructor fills both combo boxes from the shared Questions array and
 * wires handlers that clear the other box when the same question is picked twice. Submit runs on
 * the OK button, which is also the AcceptButton. It validates the choices and copies them into the
 * public properties, then closes with OK. Cancel closes through the CancelButton without touching
 * the properties, so callers should read them only after an OK result.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Cysazo.Services;

namespace Cysazo.Forms
{
    /// <summary>
    /// Formulaire integre de choix des 2 questions secretes + reponses pour
    /// la recuperation du mot de passe maitre, avec ComboBox + validation
    /// temps reel.
    /// </summary>
    public class SecurityQuestionsForm : Form
    {
        /// <summary>
        /// Stays an empty string unless Submit succeeds.
        /// </summary>
        public string Question1 { get; private set; } = "";
        public string Answer1 { get; private set; } = "";
        public string Question2 { get; private set; } = "";
        public string Answer2 { get; private set; } = "";

        private Label _lblIntro;
        private Label _lblQuestion1Caption;
        private ComboBox _cmbQuestion1;
        private Label _lblAnswer1Caption;
        private TextBox _txtAnswer1;
        private Label _lblQuestion2Caption;
        private ComboBox _cmbQuestion2;
        private Label _lblAnswer2Caption;
        private TextBox _txtAnswer2;
        private Label _lblStatus;
        private Button _btnOk;
        private Button _btnCancel;

        /// <summary>
        /// Both combo boxes hold these same string instances, so the duplicate checks compare
        /// identical items.
        /// </summary>
        public static readonly string[] Questions = new string[]
        {
            "Quel était votre surnom enfant ?",
            "Quel était le nom de votre premier animal de compagnie ?",
            "Quelle était la marque de votre première voiture ?",
            "Quel est le prénom de votre compagne ?",
            "Quelle est votre voiture de rêve ?",
            "Quel était le nom de votre professeur préféré ?",
            "Quelle est la ville de vos rêve où vous aimeriez habiter ?"
        };

        public SecurityQuestionsForm()
        {
            InitializeComponent();
            Icon = AppIcon.Default;
            _cmbQuestion1.Items.AddRange(Questions);
            _cmbQuestion2.Items.AddRange(Questions);

            // Quand l'utilisateur selectionne une question dans cmb1, on
            // verifie qu'elle n'est pas en double dans cmb2 (et inversement).
            _cmbQuestion1.SelectedIndexChanged += (_, _) =>
            {
                // The null test matters because clearing the other box fires its handler with no
                // selection, and that handler must then do nothing.
                if (_cmbQuestion1.SelectedItem != null && _cmbQuestion1.SelectedItem.Equals(_cmbQuestion2.SelectedItem))
                {
                    _cmbQuestion2.SelectedIndex = -1;
                    _lblStatus.Text = "Cette question était déjà choisie en n\u00B02 : merci d'en choisir une autre pour la n\u00B02.";
                }
            };
            _cmbQuestion2.SelectedIndexChanged += (_, _) =>
            {
                if (_cmbQuestion2.SelectedItem != null && _cmbQuestion2.SelectedItem.Equals(_cmbQuestion1.SelectedItem))
                {
                    _cmbQuestion1.SelectedIndex = -1;
                    _lblStatus.Text = "Cette question était déjà choisie en n\u00B01 : merci d'en choisir une autre pour la n\u00B01.";
                }
            };
            _btnOk.Click += (_, _) => Submit();
        }

        private void Submit()
        {
            var q1 = _cmbQuestion1.SelectedItem as string;
            var q2 = _cmbQuestion2.SelectedItem as string;
            // The as cast yields null when a box has no selection, for example right after a
            // duplicate pick cleared it.
            if (q1 == null || q2 == null)
            {
                _lblStatus.Text = "Merci de choisir les 2 questions secrètes.";
                return;
            }
            // The selection handlers usually prevent duplicates, and this is the last check before
            // any property is set.
            if (q1 == q2)
            {
                _lblStatus.Text = "Les 2 questions secrètes doivent être différentes.";
                return;
            }
            // Answers made only of spaces are rejected, the same as empty ones.
            if (string.IsNullOrWhiteSpace(_txtAnswer1.Text) || string.IsNullOrWhiteSpace(_txtAnswer2.Text))
            {
                _lblStatus.Text = "Merci de renseigner les 2 réponses.";
                return;
            }
            Question1 = q1;
            // The text boxes already lowercase typed input, and Trim drops surrounding spaces, so
            // "  rex " is stored as "rex".
            Answer1 = _txtAnswer1.Text.Trim();
            Question2 = q2;
            Answer2 = _txtAnswer2.Text.Trim();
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
            _lblQuestion1Caption = new Label();
            _cmbQuestion1 = new ComboBox();
            _lblAnswer1Caption = new Label();
            _txtAnswer1 = new TextBox();
            _lblQuestion2Caption = new Label();
            _cmbQuestion2 = new ComboBox();
            _lblAnswer2Caption = new Label();
            _txtAnswer2 = new TextBox();
            _lblStatus = new Label();
            _btnOk = new Button();
            _btnCancel = new Button();
            SuspendLayout();

            _lblIntro.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
            _lblIntro.Location = new Point(20, 15);
            _lblIntro.Name = "_lblIntro";
            _lblIntro.Size = new Size(400, 40);
            _lblIntro.TabIndex = 0;
            _lblIntro.Text = "Choisissez 2 questions secrètes : " +
                             "elles permettront de récupérer votre mot de passe maître en cas d'oubli.";

            _lblQuestion1Caption.Location = new Point(20, 65);
            _lblQuestion1Caption.Name = "_lblQuestion1Caption";
            _lblQuestion1Caption.Size = new Size(400, 18);
            _lblQuestion1Caption.TabIndex = 1;
            _lblQuestion1Caption.Text = "Question secr\u00E8te n\u00B01 :";

            _cmbQuestion1.DropDownStyle = ComboBoxStyle.DropDownList;
            _cmbQuestion1.Location = new Point(20, 85);
            _cmbQuestion1.Name = "_cmbQuestion1";
            _cmbQuestion1.Size = new Size(400, 23);
            _cmbQuestion1.TabIndex = 2;

            _lblAnswer1Caption.Location = new Point(20, 113);
            _lblAnswer1Caption.Name = "_lblAnswer1Caption";
            _lblAnswer1Caption.Size = new Size(400, 18);
            _lblAnswer1Caption.TabIndex = 3;
            _lblAnswer1Caption.Text = "R\u00E9ponse (en minuscules) :";

            _txtAnswer1.CharacterCasing = CharacterCasing.Lower;
            _txtAnswer1.Location = new Point(20, 133);
            _txtAnswer1.Name = "_txtAnswer1";
            _txtAnswer1.Size = new Size(400, 23);
            _txtAnswer1.TabIndex = 4;

            _lblQuestion2Caption.Location = new Point(20, 166);
            _lblQuestion2Caption.Name = "_lblQuestion2Caption";
            _lblQuestion2Caption.Size = new Size(400, 18);
            _lblQuestion2Caption.TabIndex = 5;
            _lblQuestion2Caption.Text = "Question secr\u00E8te n\u00B02 :";

            _cmbQuestion2.DropDownStyle = ComboBoxStyle.DropDownList;
            _cmbQuestion2.Location = new Point(20, 186);
            _cmbQuestion2.Name = "_cmbQuestion2";
            _cmbQuestion2.Size = new Size(400, 23);
            _cmbQuestion2.TabIndex = 6;

            _lblAnswer2Caption.Location = new Point(20, 214);
            _lblAnswer2Caption.Name = "_lblAnswer2Caption";
            _lblAnswer2Caption.Size = new Size(400, 18);
            _lblAnswer2Caption.TabIndex = 7;
            _lblAnswer2Caption.Text = "R\u00E9ponse (en minuscules) :";

            _txtAnswer2.CharacterCasing = CharacterCasing.Lower;
            _txtAnswer2.Location = new Point(20, 234);
            _txtAnswer2.Name = "_txtAnswer2";
            _txtAnswer2.Size = new Size(400, 23);
            _txtAnswer2.TabIndex = 8;

            _lblStatus.ForeColor = Color.Firebrick;
            _lblStatus.Location = new Point(20, 262);
            _lblStatus.Name = "_lblStatus";
            _lblStatus.Size = new Size(400, 36);
            _lblStatus.TabIndex = 9;

            _btnOk.Location = new Point(20, 302);
            _btnOk.Name = "_btnOk";
            _btnOk.Size = new Size(190, 30);
            _btnOk.TabIndex = 10;
            _btnOk.Text = "Valider";
            _btnOk.UseVisualStyleBackColor = true;

            _btnCancel.DialogResult = DialogResult.Cancel;
            _btnCancel.Location = new Point(230, 302);
            _btnCancel.Name = "_btnCancel";
            _btnCancel.Size = new Size(190, 30);
            _btnCancel.TabIndex = 11;
            _btnCancel.Text = "Annuler";
            _btnCancel.UseVisualStyleBackColor = true;

            AcceptButton = _btnOk;
            CancelButton = _btnCancel;
            ClientSize = new Size(424, 341);
            Controls.Add(_lblIntro);
            Controls.Add(_lblQuestion1Caption);
            Controls.Add(_cmbQuestion1);
            Controls.Add(_lblAnswer1Caption);
            Controls.Add(_txtAnswer1);
            Controls.Add(_lblQuestion2Caption);
            Controls.Add(_cmbQuestion2);
            Controls.Add(_lblAnswer2Caption);
            Controls.Add(_txtAnswer2);
            Controls.Add(_lblStatus);
            Controls.Add(_btnOk);
            Controls.Add(_btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SecurityQuestionsForm";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Cysazo — Questions secr\u00E8tes de r\u00E9cup\u00E9ration";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

namespace Cysazo.Forms;

partial class QuickPopupForm
{
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    ///  Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    ///  Required method for Designer support - do not modify
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
            _txtFilter = new TextBox();
            _list = new ListView();
            SuspendLayout();
            // 
            // _txtFilter
            // 
            _txtFilter.Location = new Point(8, 4);
            _txtFilter.Name = "_txtFilter";
            _txtFilter.PlaceholderText = "Filtrer...";
            _txtFilter.Size = new Size(490, 23);
            _txtFilter.TabIndex = 0;
            // 
            // _list
            // 
            _list.FullRowSelect = true;
            _list.Location = new Point(0, 30);
            _list.MultiSelect = false;
            _list.Name = "_list";
            _list.Size = new Size(498, 320);
            _list.TabIndex = 1;
            _list.UseCompatibleStateImageBehavior = false;
            _list.View = View.Details;
            // 
            // QuickPopupForm
            // 
            ClientSize = new Size(510, 361);
            Controls.Add(_txtFilter);
            Controls.Add(_list);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            Name = "QuickPopupForm";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Cysazo - Cliquez bouton gauche souris sur le compte ou le mot de passe pour le copier";
            TopMost = true;
            ResumeLayout(false);
            PerformLayout();
    }

    #endregion

    private TextBox _txtFilter;
    private ListView _list;
}

// Remplaçant : TextBox.PlaceholderText (.NET Core 3+), absent de net48 / Mono.
// Le texte d'aide est une étiquette grisée posée dans la zone de saisie, visible tant que
// celle-ci est vide et n'a pas le focus.
using System.Runtime.CompilerServices;

namespace System.Windows.Forms;

internal static class TextBoxPlaceholder
{
    private static readonly ConditionalWeakTable<TextBox, Label> Labels = new();

    extension(TextBox box)
    {
        public string PlaceholderText
        {
            get => Labels.TryGetValue(box, out var label) ? label.Text : "";
            set => Labels.GetValue(box, Attach).Text = value;
        }
    }

    private static Label Attach(TextBox box)
    {
        var label = new Label { AutoSize = true, Location = new Point(1, 1), ForeColor = SystemColors.GrayText, Cursor = Cursors.IBeam };
        void Refresh()
        {
            label.Font = box.Font;
            label.BackColor = box.BackColor;
            label.Visible = box.TextLength == 0 && !box.Focused;
        }
        label.Click += (_, _) => box.Focus();
        box.TextChanged += (_, _) => Refresh();
        box.GotFocus += (_, _) => Refresh();
        box.LostFocus += (_, _) => Refresh();
        box.FontChanged += (_, _) => Refresh();
        box.BackColorChanged += (_, _) => Refresh();
        box.Controls.Add(label);
        Refresh();
        return label;
    }
}

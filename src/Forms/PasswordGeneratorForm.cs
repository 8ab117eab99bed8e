/*
 * Builds random passwords from the character sets ticked in the dialog, using the cryptographic
 * RandomNumberGenerator for every pick. The constructor wires each option change and the
 * regenerate button to Generate, so the text box follows the current settings, and produces a
 * first password before the form is shown. The copy button puts the current result on the
 * clipboard.
 */
using System.Security.Cryptography;
using Cysazo.Services;

namespace Cysazo.Forms;

/// <summary>
/// Simple generateur de mot de passe aleatoire, manuel (l'utilisateur peut ensuite copier le resultat).
/// Garantit au moins un caractere de chaque jeu coche. Min 8, max 50.
/// </summary>
public partial class PasswordGeneratorForm : Form
{
    private const string Lower = "abcdefghijklmnopqrstuvwxyz";
    private const string Upper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    private const string Digits = "0123456789";
    private const string Special = "!@#$%^&*()-_=+[]{};:,.?/";

    public PasswordGeneratorForm()
    {
        InitializeComponent();
        Icon = AppIcon.Default;
        _numLength.ValueChanged += (_, _) => Generate();
        _chkLower.CheckedChanged += (_, _) => Generate();
        _chkUpper.CheckedChanged += (_, _) => Generate();
        _chkDigits.CheckedChanged += (_, _) => Generate();
        _chkSpecial.CheckedChanged += (_, _) => Generate();
        _btnGenerate.Click += (_, _) => Generate();
        _btnCopy.Click += (_, _) => CopyResult();
        Generate();
    }

    private void Generate()
    {
        _lblStatus.Text = "";
        var setsUsed = new List<string>();
        if (_chkLower.Checked) setsUsed.Add(Lower);
        if (_chkUpper.Checked) setsUsed.Add(Upper);
        if (_chkDigits.Checked) setsUsed.Add(Digits);
        if (_chkSpecial.Checked) setsUsed.Add(Special);
        // With no set ticked there is nothing to draw from, so lowercase is ticked again; its
        // CheckedChanged handler calls Generate once more, and that call produces the password.
        if (setsUsed.Count == 0)
        {
            _chkLower.Checked = true;
            return;
        }

        var length = (int)_numLength.Value;
        // Example: length 16 with lower, upper and digits ticked gives three guaranteed
        // characters, one per set, then 13 drawn from the 62-character union.
        var all = string.Concat(setsUsed);
        var chars = new char[length];
        // Au moins un de chaque ensemble coche.
        for (var i = 0; i < setsUsed.Count && i < length; i++)
            chars[i] = setsUsed[i][RandomNumberGenerator.GetInt32(setsUsed[i].Length)];
        // Remplit le reste depuis tout.
        for (var i = setsUsed.Count; i < length; i++)
            chars[i] = all[RandomNumberGenerator.GetInt32(all.Length)];
        // The first loop leaves the guaranteed characters at the front in set order, and shuffling
        // spreads them through the password.
        Shuffle(chars);

        _txtResult.Text = new string(chars);
    }

    private static void Shuffle(char[] array)
    {
        for (var i = array.Length - 1; i > 0; i--)
        {
            // Fisher-Yates: j ranges over 0..i inclusive, so every permutation is equally likely.
            var j = RandomNumberGenerator.GetInt32(i + 1);
            (array[i], array[j]) = (array[j], array[i]);
        }
    }

    private void CopyResult()
    {
        if (string.IsNullOrEmpty(_txtResult.Text)) return;
        try
        {
            // Clipboard access can throw when another process holds the clipboard, so the failure
            // is shown in the status label and not passed on.
            Clipboard.SetText(_txtResult.Text);
            _lblStatus.ForeColor = Color.SeaGreen;
            _lblStatus.Text = "Mot de passe copié !";
        }
        catch
        {
            _lblStatus.ForeColor = Color.Firebrick;
            _lblStatus.Text = "Impossible de copier (presse-papier verrouillé par une autre appli).";
        }
    }
}

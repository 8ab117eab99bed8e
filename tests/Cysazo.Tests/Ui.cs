using System.Diagnostics;
using System.Reflection;

namespace Cysazo.Tests;

/// <summary>Aides des tests d'interface : pompe de messages, champs privés, réponses aux dialogues modaux.</summary>
internal static class Ui
{
    private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>Traite les messages jusqu'à ce que la condition soit vraie (échec au bout du délai).</summary>
    public static void PumpUntil(Func<bool> done, int timeoutMs = 15000)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("Condition jamais atteinte.");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    /// <summary>Traite les messages pendant ce délai.</summary>
    public static void Pump(int milliseconds)
    {
        var end = DateTime.Now.AddMilliseconds(milliseconds);
        PumpUntil(() => DateTime.Now >= end);
    }

    /// <summary>Champ privé d'un objet (cherché aussi dans ses classes de base).</summary>
    public static T Field<T>(object owner, string name)
    {
        for (var type = owner.GetType(); type != null; type = type.BaseType)
            if (type.GetField(name, Members) is { } field) return (T)field.GetValue(owner)!;
        throw new MissingFieldException(owner.GetType().Name, name);
    }

    /// <summary>Appelle une méthode privée.</summary>
    public static object? Call(object owner, string name, params object?[] args) =>
        owner.GetType().GetMethod(name, Members)!.Invoke(owner, args);

    /// <summary>
    /// Lance l'action ; chaque fenêtre modale qui s'ouvre pendant ce temps (dialogue, MessageBox)
    /// est passée à onDialog, qui doit la fermer.
    /// </summary>
    public static void WhileModal(Action action, Action<Form> onDialog)
    {
        var seen = new HashSet<Form>();
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                if (form.Modal && form.Visible && seen.Add(form)) onDialog(form);
        };
        timer.Start();
        action();
    }

    /// <summary>
    /// Clique le bouton d'une MessageBox (ou d'un dialogue) qui rend ce résultat. Annuler ferme la
    /// fenêtre : sous Mono, le bouton « Non » d'une MessageBox Oui/Non/Annuler porte aussi Cancel.
    /// </summary>
    public static void Answer(Form dialog, DialogResult result)
    {
        var button = All(dialog).OfType<Button>().FirstOrDefault(b => b.DialogResult == result);
        if (button != null && result != DialogResult.Cancel) button.PerformClick();
        else { dialog.DialogResult = result; dialog.Close(); }
    }

    /// <summary>Titre et textes d'une fenêtre ; pour une MessageBox de Mono, son message (dessiné, sans contrôle).</summary>
    public static string Text(Form dialog) =>
        dialog.Text + "\n" + (dialog.GetType().Name == "MessageBoxForm" ? Field<string>(dialog, "msgbox_text") + "\n" : "")
        + string.Join("\n", All(dialog).Select(c => c.Text));

    private static IEnumerable<Control> All(Control parent) =>
        parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
}

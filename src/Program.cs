using System.Threading;
using Cysazo.Services;

namespace Cysazo;

internal static class Program
{
    [STAThread]
    private static void Main()
    {
        // Empêche que Cysazo soit lancé deux fois (ex: double-clic sur l'icône)
        using var mutex = new Mutex(true, "Cysazo_SingleInstance_Mutex", out bool isNewInstance);
        // The mutex is kept until Main returns, so a second instance sees it already owned and
        // stops here.
        if (!isNewInstance)
        {
            MessageBox.Show("Cysazo est déjà lancé (regardez la zone de notification, en bas près de l'heure).",
                "Cysazo", MessageBoxButtons.OK, MessageBoxIcon.Information);
            return;
        }

        // Capture les exceptions non gérées sur le thread UI et les affiche
        // dans une MessageBox lisible au lieu d'un crash silencieux.
        Application.ThreadException += (_, e) => ShowUnexpectedError(e.Exception);
        // CatchException routes UI-thread exceptions to ThreadException instead of ending the
        // process.
        Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            if (e.ExceptionObject is Exception ex) ShowUnexpectedError(ex);
        };

        // EnableVisualStyles DOIT être appelé avant tout Form.new()
        ApplicationConfiguration.Initialize();

        Application.Run(new Forc3ApplicationContext());
    }

    private static void ShowUnexpectedError(Exception ex)
    {
        var logPath = ErrorLog.Write(ex);
        var detail = ex.ToString();
        // Clipboard failures are ignored so the error can still be shown.
        try { Clipboard.SetText(detail); } catch { }
        MessageBox.Show("Erreur inattendue (détail copié dans le presse-papier" +
                        (logPath == null ? "" : " et enregistré dans :\n" + logPath) + ") :\n\n" + detail,
            "Cysazo — Erreur (Debug)", MessageBoxButtons.OK, MessageBoxIcon.Error);
    }
}

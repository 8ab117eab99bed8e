using Microsoft.Win32;

namespace Cysazo.Services;

/// <summary>Lancement de Cysazo à l'ouverture de la session Windows (clé Run de l'utilisateur).</summary>
public static class StartupService
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>Inscrit (ou met à jour) le chemin actuel de Cysazo.exe dans HKCU\...\Run.</summary>
    public static void EnableAutoStart()
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(RunKey);
            key.SetValue("Cysazo", "\"" + Application.ExecutablePath + "\"");
        }
        catch { /* registre inaccessible : Cysazo fonctionne quand même, sans démarrage auto */ }
    }
}

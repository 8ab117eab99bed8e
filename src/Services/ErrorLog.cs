using System.IO;

namespace Cysazo.Services;

/// <summary>
/// Journal d'erreurs local pour le mode développeur / diagnostic.
/// Écrit dans logs\cysazo-erreurs.log du dossier de données (un seul fichier, effacé au-delà de 1 Mo).
/// Volontairement simple : le but est de donner au client un fichier qu'il peut
/// m'envoyer quand "l'application plante parfois", pas de faire de l'observabilité.
/// </summary>
public static class ErrorLog
{
    /// <summary>
    /// Once the log exceeds 1 MiB, it is deleted whole before the next write rather than trimmed.
    /// </summary>
    private const long MaxBytes = 1024 * 1024; // 1 Mo

    public static string LogPath =>
        Path.Combine(AppPaths.DataFolder, "logs", "cysazo-erreurs.log");

    /// <summary>
    /// Enregistre une exception avec version, OS et date. Ne lève jamais :
    /// si l'écriture du log échoue (disque plein, droits…), l'erreur d'origine compte plus.
    /// Retourne le chemin du fichier (utile pour l'afficher au client), ou null en cas d'échec.
    /// </summary>
    public static string? Write(Exception? ex)
    {
        try
        {
            string path = LogPath;
            // This creates the logs folder on first use; the path always has a parent directory.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);

            if (File.Exists(path) && new FileInfo(path).Length > MaxBytes)
                File.Delete(path);

            var version = typeof(ErrorLog).Assembly.GetName().Version;
            // ex may be null, in which case only the header line and blank lines are written.
            File.AppendAllText(path,
                $"===== {DateTime.Now:yyyy-MM-dd HH:mm:ss} — Cysazo {version} — Windows {Environment.OSVersion.Version} ====={Environment.NewLine}"
                + $"{ex}{Environment.NewLine}{Environment.NewLine}");
            return path;
        }
        catch
        {
            return null;
        }
    }
}

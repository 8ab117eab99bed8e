namespace Cysazo.Services;

/// <summary>
/// Emplacements de Cysazo : dossier de données (%APPDATA%\Cysazo) et chemin du coffre.
/// Le chemin choisi par l'utilisateur est gardé dans un petit fichier du dossier de données,
/// pour être retrouvé au prochain lancement.
/// </summary>
public static class AppPaths
{
    public static string DataFolder
    {
        get
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Cysazo");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    private static string ConfigFile => Path.Combine(DataFolder, "emplacement-coffre.txt");

    public static bool HasConfiguredVaultPath => ReadConfiguredPath() != null;

    /// <summary>Chemin configuré du coffre, sinon vault.db dans le dossier de données.</summary>
    public static string VaultDbPath => ReadConfiguredPath() ?? Path.Combine(DataFolder, "vault.db");

    public static void SetVaultDbPath(string path) => File.WriteAllText(ConfigFile, Path.GetFullPath(path));

    public static void ClearConfiguredVaultPath()
    {
        if (File.Exists(ConfigFile)) File.Delete(ConfigFile);
    }

    private static string? ReadConfiguredPath()
    {
        if (!File.Exists(ConfigFile)) return null;
        string path = File.ReadAllText(ConfigFile).Trim();
        return path.Length == 0 ? null : path;
    }
}

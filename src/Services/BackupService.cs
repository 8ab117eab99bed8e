/*
 * Packs the vault database and the flat contents of the secure folder next to it into one zip, and
 * restores such a zip. Creation takes a consistent copy of the live database through SQLite's
 * online backup into a temp file. It zips that copy, each top-level secure-folder file under a
 * prefix, and a text manifest. Restore extracts and checks the database first, keeps the current
 * vault as a timestamped .bak and moves a non-empty folder aside, then installs the archive's
 * contents. Both paths delete their temp database in finally.
 */
using System.IO;
using System.IO.Compression;
using Microsoft.Data.Sqlite;

namespace Cysazo.Services;

/// <summary>
/// Sauvegarde complète Cysazo : coffre (vault.db) + dossier sécurisé, dans un seul fichier .zip.
///
/// Le coffre chiffré (mots de passe) et les fichiers du dossier sécurisé (déjà chiffrés)
/// restent protégés sur l'autre machine par le mot de passe principal — rien n'est en clair.
/// </summary>
public static class BackupService
{
    /// <summary>
    /// Uses the "label|pattern" form that file dialogs expect.
    /// </summary>
    public const string FileFilter = "Sauvegarde complète Cysazo (*.zip)|*.zip";

    private const string DbEntryName = "vault.db";
    /// <summary>
    /// Restore extracts only entries starting with this exact prefix, so it must stay the same for
    /// create and restore.
    /// </summary>
    private const string SecureFolderPrefix = "SecurityFolders/";
    private const string ManifestName = "LISEZMOI-Cysazo.txt";

    /// <summary>Crée une sauvegarde complète. Retourne le nombre de fichiers du dossier sécurisé inclus.</summary>
    public static int CreateFullBackup(string zipPath)
    {
        // A GUID name keeps concurrent backups from sharing a snapshot file; finally removes it
        // even if zipping fails.
        var snapshot = Path.Combine(Path.GetTempPath(), $"cysazo-sauvegarde-{Guid.NewGuid():N}.db");
        try
        {
            // Photographie cohérente du coffre : évite de copier une base en plein milieu d'une écriture
            using (var source = new SqliteConnection("Data Source=" + AppPaths.VaultDbPath + ";Pooling=False"))
            using (var target = new SqliteConnection("Data Source=" + snapshot + ";Pooling=False"))
            {
                // Pooling=False means disposing these connections really closes the files, so the
                // snapshot can be deleted afterwards.
                source.Open();
                target.Open();
                source.BackupDatabase(target);
            }

            // Create mode needs a fresh file, so an existing archive at this path is deleted first
            // and is gone if a later step fails.
            if (File.Exists(zipPath)) File.Delete(zipPath);
            using var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create);

            zip.CreateEntryFromFile(snapshot, DbEntryName, CompressionLevel.Optimal);

            int fileCount = 0;
            string folder = SecureFolderDir;
            // A missing folder just gives a count of 0; GetFiles is not recursive, so subfolders
            // are skipped.
            if (Directory.Exists(folder))
            {
                foreach (var file in Directory.GetFiles(folder))
                {
                    zip.CreateEntryFromFile(file, SecureFolderPrefix + Path.GetFileName(file), CompressionLevel.Optimal);
                    fileCount++;
                }
            }

            // Written last so it can report the final file count.
            var manifest = zip.CreateEntry(ManifestName);
            using (var writer = new StreamWriter(manifest.Open()))
            {
                writer.WriteLine("Sauvegarde complète Cysazo (Studio Exemple)");
                writer.WriteLine($"Créée le : {DateTime.Now:dd/MM/yyyy HH:mm}");
                writer.WriteLine($"Fichiers du dossier sécurisé : {fileCount}");
                writer.WriteLine();
                writer.WriteLine("Tout est chiffré. Pour restaurer : Cysazo > Sauvegarde / Restauration > Restaurer une sauvegarde complète,");
                writer.WriteLine("puis déverrouiller avec le mot de passe principal du coffre sauvegardé.");
            }

            // Counts only secure-folder files, not vault.db or the manifest.
            return fileCount;
        }
        finally
        {
            // Cleanup errors are swallowed so they never replace the result or the original
            // exception.
            try { if (File.Exists(snapshot)) File.Delete(snapshot); } catch { }
        }
    }

    /// <summary>
    /// Restaure une sauvegarde complète. Sauvegarde d'abord le coffre et le dossier sécurisé
    /// actuels (renommés .avant-restauration) avant d'écraser quoi que ce soit.
    /// </summary>
    public static void RestoreFullBackup(string zipPath)
    {
        var tempDb = Path.Combine(Path.GetTempPath(), $"cysazo-restauration-{Guid.NewGuid():N}.db");
        try
        {
            using (var zip = ZipFile.OpenRead(zipPath))
            {
                // A missing vault.db entry stops the restore before anything on disk changes.
                var dbEntry = zip.GetEntry(DbEntryName)
                              ?? throw new InvalidDataException("Ce fichier n'est pas une sauvegarde complète Cysazo (vault.db introuvable).");

                dbEntry.ExtractToFile(tempDb, overwrite: true);
                // Validation runs before any live file is touched; if it throws, the current vault
                // and folder stay as they are.
                EnsureLooksLikeVault(tempDb);

                SqliteConnection.ClearAllPools(); // relâche les poignées sur l'ancienne base avant de la remplacer

                // Second precision: two restores in the same second give the same .bak name, and
                // the copy below overwrites it.
                string stamp = DateTime.Now.ToString("yyyyMMddHHmmss");

                string vaultPath = AppPaths.VaultDbPath;
                // The current vault is copied, not moved, so it stays in place until the overwrite
                // below.
                if (File.Exists(vaultPath))
                    File.Copy(vaultPath, vaultPath + ".avant-restauration-" + stamp + ".bak", overwrite: true);

                string folder = SecureFolderDir;
                // Only a folder with content is set aside; an empty or missing one is reused or
                // recreated.
                if (Directory.Exists(folder) && Directory.EnumerateFileSystemEntries(folder).Any())
                    Directory.Move(folder, folder + ".avant-restauration-" + stamp);

                File.Copy(tempDb, vaultPath, overwrite: true);
                // Recreates the folder after the move so extraction has a target.
                Directory.CreateDirectory(folder);

                foreach (var entry in zip.Entries)
                {
                    // Ordinal match on the prefix skips vault.db, the manifest and any other
                    // entry.
                    if (!entry.FullName.StartsWith(SecureFolderPrefix, StringComparison.Ordinal)) continue;
                    string leaf = Path.GetFileName(entry.FullName);
                    // Directory entries end with "/" and give an empty name; GetFileName also
                    // flattens any deeper path to its last part.
                    if (string.IsNullOrEmpty(leaf)) continue;
                    entry.ExtractToFile(Path.Combine(folder, leaf), overwrite: true);
                }
            }
        }
        finally
        {
            // Runs on success and failure, so pooled connections don't keep handles on the swapped
            // file.
            SqliteConnection.ClearAllPools();
            try { if (File.Exists(tempDb)) File.Delete(tempDb); } catch { }
        }
    }

    /// <summary>
    /// Same folder as SecureFolderService.FolderDir, but without creating the directory.
    /// </summary>
    private static string SecureFolderDir =>
        Path.Combine(Path.GetDirectoryName(AppPaths.VaultDbPath) ?? AppPaths.DataFolder, "SecurityFolders");

    private static void EnsureLooksLikeVault(string dbFile)
    {
        try
        {
            // Opened read-only, without pooling, so the check cannot change the file and leaves no
            // handle that would block its deletion.
            using var conn = new SqliteConnection("Data Source=" + dbFile + ";Mode=ReadOnly;Pooling=False");
            conn.Open();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT COUNT(*) FROM vault_meta WHERE key = 'master_hash'";
            // This InvalidDataException is not a SqliteException, so it passes the catch
            // unchanged; a non-SQLite file or a missing table ends in the catch.
            if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                throw new InvalidDataException("Le coffre contenu dans cette sauvegarde n'a pas de mot de passe principal.");
        }
        catch (SqliteException)
        {
            throw new InvalidDataException("Le coffre contenu dans cette sauvegarde est illisible ou n'est pas un coffre Cysazo.");
        }
    }
}

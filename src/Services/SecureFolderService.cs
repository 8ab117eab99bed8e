using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Data.Sqlite;

namespace Cysazo.Services;

public class SecureFileEntry
{
    public int Id { get; set; }
    public string StoredName { get; set; } = "";
    public string OriginalName { get; set; } = "";
    public long Size { get; set; }
    public DateTime AddedAt { get; set; }
}

/// <summary>
/// Chiffre des FICHIERS individuels (à la différence du coffre de mots de passe qui
/// chiffre des champs texte). Les fichiers sont stockés en AES-256-GCM dans un
/// sous-dossier du coffre ; les noms d'origine et tailles sont eux-mêmes
/// chiffrés dans la table. On peut "ouvrir" un fichier : il est déchiffré
/// temporairement dans %TEMP%\Cysazo (en clair le temps d'ouvrir, effacé par CleanupTempCache).
/// </summary>
public class SecureFolderService
{
    private readonly CryptoService _crypto;
    private readonly string _connectionString;

    public SecureFolderService(CryptoService crypto)
    {
        _crypto = crypto;
        _connectionString = "Data Source=" + AppPaths.VaultDbPath;
        EnsureSchema();
    }

    public static string FolderDir
    {
        get
        {
            // This path must match BackupService.SecureFolderDir; every read creates the folder if
            // it is missing.
            string dir = Path.Combine(Path.GetDirectoryName(AppPaths.VaultDbPath) ?? AppPaths.DataFolder, "SecurityFolders");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }

    private SqliteConnection OpenConnection()
    {
        var conn = new SqliteConnection(_connectionString);
        conn.Open();
        return conn;
    }

    private void EnsureSchema()
    {
        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = @"CREATE TABLE IF NOT EXISTS secure_files (
    id          INTEGER PRIMARY KEY AUTOINCREMENT,
    stored_name TEXT NOT NULL,
    meta_enc    TEXT NOT NULL,
    created_at  TEXT NOT NULL
);";
        cmd.ExecuteNonQuery();
    }

    /// <summary>Liste les fichiers du dossier sécurisé (métadonnées déchiffrées pour l'affichage).</summary>
    public List<SecureFileEntry> ListFiles()
    {
        var list = new List<SecureFileEntry>();
        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        // created_at is ISO-8601 "O" in UTC, so sorting the text gives chronological order.
        cmd.CommandText = "SELECT id, stored_name, meta_enc, created_at FROM secure_files ORDER BY created_at DESC";
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            int id = reader.GetInt32(0);
            string storedName = reader.GetString(1);
            string metaEnc = reader.GetString(2);
            // Parsing the "O" format may convert the value to local time.
            DateTime added = DateTime.Parse(reader.GetString(3));
            string originalName;
            long size;
            try
            {
                string json = _crypto.Decrypt(metaEnc);
                var meta = JsonSerializer.Deserialize<FileMeta>(json)!;
                originalName = meta.Name;
                size = meta.Size;
            }
            catch (CryptographicException)
            {
                originalName = "*** ERREUR DE DÉCHIFFREMENT ***";
                size = 0;
            }
            list.Add(new SecureFileEntry
            {
                Id = id, StoredName = storedName, OriginalName = originalName,
                Size = size, AddedAt = added
            });
        }
        return list;
    }

    /// <summary>Importe un fichier dans le dossier sécurisé (copie chiffrée).</summary>
    public void AddFile(string sourcePath)
    {
        byte[] key = _crypto.DeriveFileKey();
        byte[] plain = File.ReadAllBytes(sourcePath);
        byte[] enc = _crypto.EncryptBytes(plain, key);
        // The plaintext buffer is zeroed once it has been encrypted; the key array returned by
        // DeriveFileKey is not.
        Array.Clear(plain, 0, plain.Length);

        string storedName = Guid.NewGuid().ToString("N") + ".enc";
        string destPath = Path.Combine(FolderDir, storedName);
        // The file is written before its row is inserted, so a failed insert leaves an orphan .enc
        // file, never a row without a file.
        File.WriteAllBytes(destPath, enc);

        // The size is read again from disk after the bytes have been read.
        var meta = new FileMeta(Path.GetFileName(sourcePath), new FileInfo(sourcePath).Length);
        string metaJson = JsonSerializer.Serialize(meta);
        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "INSERT INTO secure_files (stored_name, meta_enc, created_at) VALUES ($s, $m, $c)";
        cmd.Parameters.AddWithValue("$s", storedName);
        // The name and size are encrypted with the vault key (CBC), not the file key.
        cmd.Parameters.AddWithValue("$m", _crypto.Encrypt(metaJson));
        cmd.Parameters.AddWithValue("$c", DateTime.UtcNow.ToString("O"));
        cmd.ExecuteNonQuery();
    }

    /// <summary>Déchiffre le fichier dans un dossier temporaire et renvoie le chemin en clair.</summary>
    public string DecryptToTemp(SecureFileEntry entry)
    {
        byte[] key = _crypto.DeriveFileKey();
        string encPath = Path.Combine(FolderDir, entry.StoredName);
        byte[] combined = File.ReadAllBytes(encPath);
        byte[] plain = _crypto.DecryptBytes(combined, key);

        // A new subfolder per opening lets the original file name be reused without clashing with
        // a copy that is still open.
        string tempDir = Path.Combine(Path.GetTempPath(), "Cysazo", "SecureOpen", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tempDir);
        string outPath = Path.Combine(tempDir, entry.OriginalName);
        File.WriteAllBytes(outPath, plain);
        Array.Clear(plain, 0, plain.Length);
        return outPath;
    }

    public void DeleteFile(SecureFileEntry entry)
    {
        using (var conn = OpenConnection())
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "DELETE FROM secure_files WHERE id = $id";
            cmd.Parameters.AddWithValue("$id", entry.Id);
            cmd.ExecuteNonQuery();
        }
        string path = Path.Combine(FolderDir, entry.StoredName);
        // The row is removed first, so a file that can't be deleted is left unlisted rather than
        // listed with missing contents.
        if (File.Exists(path)) File.Delete(path);
    }

    /// <summary>Efface le cache de fichiers en clair de %TEMP%\Cysazo.</summary>
    public static void CleanupTempCache()
    {
        string dir = Path.Combine(Path.GetTempPath(), "Cysazo", "SecureOpen");
        if (!Directory.Exists(dir)) return;
        try { Directory.Delete(dir, recursive: true); }
        catch { /* fichier encore ouvert par une autre app : on laisse */ }
    }

    /// <summary>Re-chiffre tous les fichiers du dossier avec une nouvelle clé fichier (changement de mot de passe principal).
    /// oldVaultKey est la clé courante du coffre, newVaultKey est la nouvelle clé du coffre.
    /// Cette fonction dérive elle-même les 2 clés fichier — pas besoin de déverrouiller.</summary>
    public void ReencryptAll(byte[] oldVaultKey, byte[] newVaultKey)
    {
        byte[] oldKey = _crypto.DeriveFileKeyFrom(oldVaultKey);
        byte[] newKey = _crypto.DeriveFileKeyFrom(newVaultKey);

        // All rows are read before any writes, so no reader stays open while updating.
        var rows = new List<(int id, string storedName, string metaEnc)>();
        using (var conn = OpenConnection())
        {
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT id, stored_name, meta_enc FROM secure_files";
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
                rows.Add((reader.GetInt32(0), reader.GetString(1), reader.GetString(2)));
        }

        foreach (var (id, storedName, metaEnc) in rows)
        {
            // 1) Fichier principal : déchiffrer avec l'ancienne clé fichier, re-chiffrer avec la nouvelle
            string encPath = Path.Combine(FolderDir, storedName);
            byte[] combined = File.ReadAllBytes(encPath);
            // A failure part-way leaves earlier files under the new key and later ones under the
            // old key; BackupBeforeReencrypt exists to allow recovery.
            byte[] plain = _crypto.DecryptBytes(combined, oldKey);
            byte[] newCombined = _crypto.EncryptBytes(plain, newKey);
            Array.Clear(plain, 0, plain.Length);
            // The file is overwritten in place; if its metadata update then fails, the file and
            // its row use different keys.
            File.WriteAllBytes(encPath, newCombined);

            // 2) Métadonnées du fichier (nom d'origine, taille) : re-chiffrées avec la clé du coffre
            string plainMeta = _crypto.DecryptWithKey(metaEnc, oldVaultKey);
            string newMetaEnc = _crypto.EncryptWithKey(plainMeta, newVaultKey);

            using var conn = OpenConnection();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "UPDATE secure_files SET meta_enc = $m WHERE id = $id";
            cmd.Parameters.AddWithValue("$m", newMetaEnc);
            cmd.Parameters.AddWithValue("$id", id);
            cmd.ExecuteNonQuery();
        }
    }

    /// <summary>Sauvegarde de sécurité du dossier sécurisé avant un changement de mot de passe principal,
    /// au cas où le re-chiffrement échoue.</summary>
    public void BackupBeforeReencrypt()
    {
        try
        {
            string[] files = Directory.GetFiles(FolderDir);
            // An empty folder needs no backup, so no backup directory is created.
            if (files.Length == 0) return;
            string backupDir = FolderDir + "_avant-changement-mdp-" + DateTime.Now.ToString("yyyyMMddHHmmss");
            Directory.CreateDirectory(backupDir);
            foreach (string f in files)
                File.Copy(f, Path.Combine(backupDir, Path.GetFileName(f)), overwrite: true);
        }
        catch { /* sauvegarde de sécurité opportuniste : ne pas empêcher la suite */ }
    }

    private record FileMeta(string Name, long Size);
}

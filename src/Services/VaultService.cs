using System.Security.Cryptography;
using Cysazo.Models;
using Microsoft.Data.Sqlite;

namespace Cysazo.Services;

/// <summary>
/// Persistance du coffre (entrées chiffrées + configuration du mot de passe maître) dans une base
/// SQLite stockée dans le dossier d'application de l'utilisateur.
/// </summary>
public class VaultService
{
    private readonly CryptoService _crypto;
    private readonly string _connectionString;

    /// <summary>Nombre maximal d'entrées autorisées en mode gratuit.</summary>
    public const int FreeEntryLimit = 10;

    /// <summary>Version courante du schéma.</summary>
    public const int CurrentSchemaVersion = 2;

    /// <summary>Texte mis à la place d'un identifiant ou d'un mot de passe indéchiffrable.</summary>
    private const string DecryptionErrorText = "*** ERREUR DE DÉCHIFFREMENT ***";

    public CryptoService Crypto => _crypto;

    /// <param name="dbPath">Chemin du fichier .sqlite du coffre. Par défaut : AppPaths.VaultDbPath.</param>
    public VaultService(CryptoService crypto, string? dbPath = null)
    {
        _crypto = crypto;
        _connectionString = $"Data Source={dbPath ?? AppPaths.VaultDbPath}";
        EnsureSchema();
    }

    private SqliteConnection OpenConnection()
    {
        var conn = new SqliteConnection(_connectionString);
        conn.Open();
        return conn;
    }

    /// <summary>
    /// CREATE TABLE IF NOT EXISTS never alters an existing table, so a database created before logo
    /// and is_favorite existed still lacks them until MigrateSchema adds them.
    /// </summary>
    private void EnsureSchema()
    {
        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = """
            CREATE TABLE IF NOT EXISTS vault_meta (
                key   TEXT PRIMARY KEY,
                value TEXT NOT NULL
            );

            CREATE TABLE IF NOT EXISTS vault_entries (
                id            INTEGER PRIMARY KEY AUTOINCREMENT,
                target        TEXT NOT NULL,
                link          TEXT NOT NULL DEFAULT '',
                username_enc  TEXT NOT NULL DEFAULT '',
                password_enc  TEXT NOT NULL DEFAULT '',
                created_at    TEXT NOT NULL,
                updated_at    TEXT NOT NULL,
                logo          TEXT NOT NULL DEFAULT '',
                is_favorite   INTEGER NOT NULL DEFAULT 0
            );
            """;
        cmd.ExecuteNonQuery();
        MigrateSchema(conn);
    }

    /// <summary>
    /// Migration de schéma v1.0.3 : ajout des colonnes 'logo' et 'is_favorite' si elles manquent.
    /// Idempotent : les colonnes déjà présentes ne sont pas recréées ; la version du schéma est
    /// tracée dans vault_meta.
    /// </summary>
    private static void MigrateSchema(SqliteConnection conn)
    {
        // Column names are compared case-insensitively, as SQLite treats identifiers.
        var cols = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using (var pragma = conn.CreateCommand())
        {
            pragma.CommandText = "PRAGMA table_info(vault_entries)";
            using var r = pragma.ExecuteReader();
            while (r.Read()) cols.Add(r.GetString(1));
        }

        // Each ALTER is queued only when its column is missing, so running this on an up-to-date
        // database adds nothing and takes the early return.
        var pending = new List<string>();
        if (!cols.Contains("logo")) pending.Add("ALTER TABLE vault_entries ADD COLUMN logo TEXT NOT NULL DEFAULT ''");
        if (!cols.Contains("is_favorite")) pending.Add("ALTER TABLE vault_entries ADD COLUMN is_favorite INTEGER NOT NULL DEFAULT 0");

        if (pending.Count == 0)
        {
            // Schéma déjà à jour : on pose la version sans sauvegarde ni transaction.
            if (GetMeta(conn, "schema_version") == null) SetMeta(conn, "schema_version", CurrentSchemaVersion.ToString());
            return;
        }

        // Migration réelle : filet de sécurité = copie du fichier avant modification.
        try
        {
            // DataSource is the file path of the open connection; an empty value is skipped, so
            // there is no backup in that case and migration still runs.
            var dbFile = conn.DataSource;
            if (!string.IsNullOrEmpty(dbFile) && File.Exists(dbFile))
            {
                // The timestamp suffix to the second keeps successive backups from overwriting
                // each other, e.g. vault.sqlite.avant-migration-1.0.3-20240101093000.bak.
                var backup = dbFile + $".avant-migration-1.0.3-{DateTime.Now:yyyyMMddHHmmss}.bak";
                // Pooling is off so the backup file is released when dest is disposed instead of
                // staying held by the pool.
                using var dest = new SqliteConnection($"Data Source={backup};Pooling=False");
                dest.Open();
                conn.BackupDatabase(dest);
            }
        }
        catch { /* la sauvegarde ne doit pas empêcher le lancement */ }

        // The ALTERs and the version mark commit together: if one fails, none of them is kept and
        // the next launch retries the whole migration.
        using var tx = conn.BeginTransaction();
        foreach (var sql in pending)
        {
            using var cmd = conn.CreateCommand();
            cmd.Transaction = tx;
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }
        using (var mark = conn.CreateCommand())
        {
            mark.Transaction = tx;
            mark.CommandText = "INSERT INTO vault_meta (key, value) VALUES ('schema_version', $v) ON CONFLICT(key) DO UPDATE SET value = excluded.value";
            mark.Parameters.AddWithValue("$v", CurrentSchemaVersion.ToString());
            mark.ExecuteNonQuery();
        }
        tx.Commit();
    }

    public bool HasMasterPassword()
    {
        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM vault_meta WHERE key = 'master_hash'";
        // COUNT(*) always returns a row, so the cast never sees null; SQLite returns it as a
        // 64-bit integer, hence long.
        return (long)cmd.ExecuteScalar()! > 0;
    }

    /// <summary>Crée la configuration du mot de passe maître (premier lancement) et déverrouille la clé.</summary>
    public void SetMasterPassword(string masterPassword)
    {
        // Two separate salts: one for the verification hash, one for deriving the encryption key,
        // so the stored hash does not reveal the key.
        var (hash, salt) = CryptoService.HashMasterPassword(masterPassword);
        var kdfSalt = _crypto.GenerateSalt();

        using var conn = OpenConnection();
        // The three meta values are written in one transaction so a crash never leaves a hash
        // without its matching KDF salt.
        using var tx = conn.BeginTransaction();
        SetMeta(conn, "master_hash", Convert.ToBase64String(hash));
        SetMeta(conn, "master_hash_salt", Convert.ToBase64String(salt));
        SetMeta(conn, "kdf_salt", Convert.ToBase64String(kdfSalt));
        tx.Commit();

        // The key is unlocked only after the commit, so an in-memory key never exists for a
        // configuration that failed to save.
        _crypto.Unlock(masterPassword, kdfSalt);
    }

    /// <summary>
    /// Changement du mot de passe maître.
    ///
    /// Problème : le chiffrement des entrées dépend du sel KDF, stocké en base. Changer
    /// le mot de passe SANS toucher aux entrées les rendrait irrécupérables (même avec le bon
    /// mot de passe, la clé dérivée change). Solution :
    /// 1) on sauvegarde le dossier sécurisé AVANT le changement (clé actuelle) ;
    /// 2) on lit en clair toutes les entrées avec la clé actuelle ;
    /// 3) on crée la nouvelle configuration (nouveau sel + nouveau hash) en base et on ré-écrit
    ///    chaque entrée avec la nouvelle clé, dans une seule transaction ;
    /// 4) on déverrouille avec le nouveau mot de passe.
    /// </summary>
    public void ChangeMasterPassword(string newPassword, SecureFolderService? secureFolder = null)
    {
        // Entries must be decrypted with the current key before it is replaced; without it they
        // would read as decryption errors and be rewritten that way.
        if (!_crypto.IsUnlocked)
            throw new InvalidOperationException("Le coffre doit d'abord être déverrouillé avec l'ancien mot de passe.");

        // Sauvegarde prudente : copie du fichier de la base avant toute modification.
        // L'utilisateur peut restaurer ce fichier en cas de problème.
        try
        {
            // The file copied is the one this service opened. overwrite: false makes a same-second
            // collision throw, which the catch swallows.
            var dbPath = new SqliteConnectionStringBuilder(_connectionString).DataSource;
            var backupPath = dbPath + $".avant-changement-mdp-{DateTime.Now:yyyyMMddHHmmss}.bak";
            File.Copy(dbPath, backupPath, overwrite: false);
        }
        catch { /* la sauvegarde ne doit pas empêcher le changement */ }

        // Dossier sécurisé tant que la CLÉ ACTUELLE est encore en mémoire
        secureFolder?.BackupBeforeReencrypt();

        // 1) lecture en clair des entrées avec la clé actuelle
        var entries = GetAllEntries();
        // The old key is kept so the secure folder can be re-encrypted after the session has
        // switched to the new key.
        var oldKey = _crypto.ExportKey();

        // 2) nouvelle configuration (hash + KDF salt) et ré-écriture, sans verrouiller la session
        var (hash, salt) = CryptoService.HashMasterPassword(newPassword);
        var newKdfSalt = _crypto.GenerateSalt();
        // The new key is derived apart from the session, which keeps the current key until the
        // commit: a failed rewrite rolls back the new configuration with it.
        var next = new CryptoService();
        next.Unlock(newPassword, newKdfSalt);
        var newKey = next.ExportKey();
        next.Lock();
        using (var conn = OpenConnection())
        using (var tx = conn.BeginTransaction())
        {
            SetMeta(conn, "master_hash", Convert.ToBase64String(hash));
            SetMeta(conn, "master_hash_salt", Convert.ToBase64String(salt));
            SetMeta(conn, "kdf_salt", Convert.ToBase64String(newKdfSalt));
            // Each entry is re-encrypted with the new key and its updated_at reset to the current
            // time. One the current key cannot read keeps its stored ciphertext instead of the
            // placeholder text.
            foreach (var entry in entries.Where(e => e.Password != DecryptionErrorText))
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = "UPDATE vault_entries SET username_enc = $u, password_enc = $p, updated_at = $c WHERE id = $id";
                cmd.Parameters.AddWithValue("$u", _crypto.EncryptWithKey(entry.Username, newKey));
                cmd.Parameters.AddWithValue("$p", _crypto.EncryptWithKey(entry.Password, newKey));
                cmd.Parameters.AddWithValue("$c", DateTime.UtcNow.ToString("O"));
                cmd.Parameters.AddWithValue("$id", entry.Id);
                cmd.ExecuteNonQuery();
            }
            tx.Commit();
        }

        // 3) déverrouillage avec le nouveau mot de passe
        _crypto.Unlock(newPassword, newKdfSalt);

        // 4) re-chiffrement des fichiers du dossier sécurisé sous la nouvelle clé
        secureFolder?.ReencryptAll(oldKey, newKey);

        // Both exported key copies are zeroed once the re-encryption is done so they do not stay
        // in memory.
        Array.Clear(oldKey, 0, oldKey.Length);
        Array.Clear(newKey, 0, newKey.Length);
    }

    public bool TryUnlock(string masterPassword)
    {
        using var conn = OpenConnection();
        // A missing value becomes an empty array; an empty hash means no master password is
        // configured, so unlocking fails instead of verifying against nothing.
        var hash = Convert.FromBase64String(GetMeta(conn, "master_hash") ?? "");
        var salt = Convert.FromBase64String(GetMeta(conn, "master_hash_salt") ?? "");
        var kdfSalt = Convert.FromBase64String(GetMeta(conn, "kdf_salt") ?? "");

        if (hash.Length == 0 || !CryptoService.VerifyMasterPassword(masterPassword, hash, salt))
            return false;

        _crypto.Unlock(masterPassword, kdfSalt);
        return true;
    }

    private static void SetMeta(SqliteConnection conn, string key, string value)
    {
        using var cmd = conn.CreateCommand();
        // Upsert: an existing key is overwritten, so repeated calls never create duplicates.
        cmd.CommandText = "INSERT INTO vault_meta (key, value) VALUES ($k, $v) ON CONFLICT(key) DO UPDATE SET value = excluded.value";
        cmd.Parameters.AddWithValue("$k", key);
        cmd.Parameters.AddWithValue("$v", value);
        cmd.ExecuteNonQuery();
    }

    private static string? GetMeta(SqliteConnection conn, string key)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT value FROM vault_meta WHERE key = $k";
        cmd.Parameters.AddWithValue("$k", key);
        // Returns null when the key is absent; a stored value is always text because the column is
        // TEXT NOT NULL.
        return cmd.ExecuteScalar() as string;
    }

    /// <summary>Enregistre un réglage (ex. localisation) dans le coffre.</summary>
    public void SetSetting(string key, string value)
    {
        using var conn = OpenConnection();
        SetMeta(conn, key, value);
    }

    public string? GetSetting(string key)
    {
        using var conn = OpenConnection();
        return GetMeta(conn, key);
    }

    public int CountEntries()
    {
        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "SELECT COUNT(*) FROM vault_entries";
        return Convert.ToInt32(cmd.ExecuteScalar());
    }

    public List<VaultEntry> GetAllEntries()
    {
        var list = new List<VaultEntry>();
        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        // Favorites come first, then target in case-insensitive order.
        cmd.CommandText = "SELECT id, target, link, username_enc, password_enc, created_at, updated_at, logo, is_favorite FROM vault_entries ORDER BY is_favorite DESC, target COLLATE NOCASE";
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
        {
            // Gestion des erreurs de déchiffrement (si jamais la clé utilisée est fausse ou les datas corrompues)
            string userDec, pwdDec;
            try
            {
                userDec = _crypto.Decrypt(reader.GetString(3));
                pwdDec = _crypto.Decrypt(reader.GetString(4));
            }
            catch (Exception ex) when (ex is CryptographicException or FormatException or ArgumentException)
            {
                // An undecryptable entry is kept in the list with a placeholder rather than
                // aborting the whole read, so one damaged row does not hide the others.
                userDec = DecryptionErrorText;
                pwdDec = DecryptionErrorText;
            }

            list.Add(new VaultEntry
            {
                Id = reader.GetInt32(0),
                Target = reader.GetString(1),
                Link = reader.GetString(2),
                Username = userDec,
                Password = pwdDec,
                CreatedAt = DateTime.Parse(reader.GetString(5)),
                UpdatedAt = DateTime.Parse(reader.GetString(6)),
                Logo = reader.IsDBNull(7) ? "" : reader.GetString(7),
                IsFavorite = !reader.IsDBNull(8) && reader.GetInt64(8) != 0
            });
        }
        return list;
    }

    /// <returns>false si la limite d'entrées en mode gratuit est atteinte.</returns>
    public bool AddEntry(VaultEntry entry, bool isLicensed)
    {
        // The limit is checked before insert: with 10 entries stored a free user is refused the
        // 11th; licensed users have no limit.
        if (!isLicensed && CountEntries() >= FreeEntryLimit)
            return false;

        // created_at and updated_at both take this value through the shared $c parameter.
        var now = DateTime.UtcNow.ToString("O");
        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = """
            INSERT INTO vault_entries (target, link, username_enc, password_enc, created_at, updated_at, logo, is_favorite)
            VALUES ($t, $l, $u, $p, $c, $c, $logo, $fav)
            """;
        cmd.Parameters.AddWithValue("$logo", entry.Logo ?? "");
        cmd.Parameters.AddWithValue("$fav", entry.IsFavorite ? 1 : 0);
        cmd.Parameters.AddWithValue("$t", entry.Target);
        cmd.Parameters.AddWithValue("$l", entry.Link ?? "");
        cmd.Parameters.AddWithValue("$u", _crypto.Encrypt(entry.Username));
        cmd.Parameters.AddWithValue("$p", _crypto.Encrypt(entry.Password));
        cmd.Parameters.AddWithValue("$c", now);
        cmd.ExecuteNonQuery();
        return true;
    }

    public void UpdateEntry(VaultEntry entry)
    {
        // An Id that matches no row updates nothing and raises no error.
        var now = DateTime.UtcNow.ToString("O");
        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = """
            UPDATE vault_entries
            SET target = $t, link = $l, username_enc = $u, password_enc = $p, updated_at = $c,
                logo = $logo, is_favorite = $fav
            WHERE id = $id
            """;
        cmd.Parameters.AddWithValue("$logo", entry.Logo ?? "");
        cmd.Parameters.AddWithValue("$fav", entry.IsFavorite ? 1 : 0);
        cmd.Parameters.AddWithValue("$t", entry.Target);
        cmd.Parameters.AddWithValue("$l", entry.Link ?? "");
        cmd.Parameters.AddWithValue("$u", _crypto.Encrypt(entry.Username));
        cmd.Parameters.AddWithValue("$p", _crypto.Encrypt(entry.Password));
        cmd.Parameters.AddWithValue("$c", now);
        cmd.Parameters.AddWithValue("$id", entry.Id);
        cmd.ExecuteNonQuery();
    }

    public void SetFavorite(int id, bool isFavorite)
    {
        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "UPDATE vault_entries SET is_favorite = $fav WHERE id = $id";
        cmd.Parameters.AddWithValue("$fav", isFavorite ? 1 : 0);
        cmd.Parameters.AddWithValue("$id", id);
        cmd.ExecuteNonQuery();
    }

    public void DeleteEntry(int id)
    {
        using var conn = OpenConnection();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = "DELETE FROM vault_entries WHERE id = $id";
        cmd.Parameters.AddWithValue("$id", id);
        cmd.ExecuteNonQuery();
    }
}

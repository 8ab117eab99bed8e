/*
 * Rebuilds a SQLite vault that may be damaged into a new file next to the original, reading only
 * from a temporary copy. Repair copies the file and its journal and WAL companions to the temp
 * folder, lists the tables and runs an integrity check. It then creates a fresh schema in the
 * output file and, inside one transaction, copies settings, entries, secure file records and any
 * extra tables, then stamps the schema version. Column names are matched through alias lists, and
 * rows are read by rowid so that unreadable areas can be skipped. The same actions list goes to
 * every step and is returned in the result whether the repair succeeds or fails. A repaired file
 * that fails validation or any other step is deleted, and the temp copy is deleted on every path.
 */
using Microsoft.Data.Sqlite;
using System.Globalization;
using System.Text;

namespace Cysazo.Services
{
    /// <summary>
    /// Tente une réparation conservatrice d'un coffre .db dont la structure interne SQLite n'est plus
    /// fiable, en récupérant toutes les lignes encore lisibles via le curseur rowid.
    ///
    /// Ce que N'EST PAS cette fonction : une restauration d'une sauvegarde. Ce service travaille uniquement
    /// à partir du fichier corrompu lui-même.
    ///
    /// Principe de sécurité : le fichier .db d'origine N'EST JAMAIS modifié, écrasé ou supprimé. La copie
    /// réparée est écrite dans un nouveau fichier .repare-... à côté de l'original, dont l'intégrité
    /// structurelle PUIS l'ouverture (mot de passe principal, lecture des comptes) sont vérifiées avant de
    /// l'annoncer comme utilisable. En cas de doute, la copie réparée est supprimée et la réparation est
    /// abandonnée avec un message clair.
    /// </summary>
    public static class VaultRepairService
    {
        /// <summary>
        /// Nombre maximal d'erreurs de lecture consécutives tolérées pendant un balayage de récupération.
        /// Au-delà, on estime avoir atteint une zone réellement détruite et on s'arrête pour la partie
        /// concernée, plutôt que de boucler indéfiniment sur du vide.
        /// </summary>
        private const int MaxConsecutiveSkips = 2000;

        /// <summary>
        /// Noms alternatifs acceptés pour chaque colonne lors du transfert vers un schéma sain. Le premier
        /// alias présent dans le fichier corrompu (casse ignorée) est retenu. Une colonne absente est lue
        /// comme null (voir <see cref="AsText"/>, <see cref="AsLong"/>, NormalizeDate).
        /// </summary>
        private static readonly Dictionary<string, string[]> EntryAliases = new()
        {
            ["id"] = new[] { "id", "entry_id", "_id" },
            ["target"] = new[] { "target", "cible", "name", "nom", "title", "titre" },
            ["link"] = new[] { "link", "lien", "url", "site" },
            ["username_enc"] = new[] { "username_enc", "username", "user_enc", "login_enc", "identifiant_enc" },
            ["password_enc"] = new[] { "password_enc", "password", "pass_enc", "motdepasse_enc" },
            ["created_at"] = new[] { "created_at", "created", "date_creation" },
            ["updated_at"] = new[] { "updated_at", "updated", "modified_at", "date_modification" },
            ["logo"] = new[] { "logo", "icon", "icone" },
            ["is_favorite"] = new[] { "is_favorite", "favorite", "favori", "is_favori" },
        };

        /// <summary>
        /// Aliases for the two settings columns follow the same first-match rule as the entry
        /// aliases, so a table that has both "cle" and "name" maps key to "cle".
        /// </summary>
        private static readonly Dictionary<string, string[]> MetaAliases = new()
        {
            ["key"] = new[] { "key", "cle", "name" },
            ["value"] = new[] { "value", "valeur", "val" },
        };

        /// <summary>
        /// CopySecureFiles needs both stored_name and meta_enc; a missing id or created_at falls
        /// back to a new number or the current UTC time.
        /// </summary>
        private static readonly Dictionary<string, string[]> SecureFileAliases = new()
        {
            ["id"] = new[] { "id", "_id" },
            ["stored_name"] = new[] { "stored_name", "storedname", "file_name", "filename" },
            ["meta_enc"] = new[] { "meta_enc", "meta", "metadata_enc" },
            ["created_at"] = new[] { "created_at", "created", "date_creation" },
        };

        /// <summary>
        /// These tables are handled by the dedicated copy methods. CopyOtherTables skips these
        /// names, ignoring case, so they are never recreated from their original CREATE statement.
        /// </summary>
        private static readonly string[] KnownTables = { "vault_meta", "vault_entries", "secure_files" };

        /// <summary>
        /// Every handled problem comes back as a failure result instead of an exception: a missing
        /// file, a copy error, an unreadable header, a failed validation or any unexpected
        /// exception. On success the result carries the new path and the counts.
        /// </summary>
        public static VaultRepairResult Repair(string sourcePath)
        {
            // Collects the human-readable steps. The same list is passed to every copy method and
            // is returned in the result on success and on failure.
            var actions = new List<string>();

            if (!File.Exists(sourcePath))
                return Fail("Le fichier est introuvable :\n" + sourcePath, actions);

            // The local time to the second goes into the output name, so for vault.db the repaired
            // file is vault.repare-<timestamp>.db in the same folder.
            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            // GetDirectoryName returns null for a root path, so in that case the app data folder
            // is used as the output location.
            string outFolder = Path.GetDirectoryName(sourcePath) ?? AppPaths.DataFolder;
            string repairedPath = Path.Combine(outFolder,
                Path.GetFileNameWithoutExtension(sourcePath) + ".repare-" + timestamp + Path.GetExtension(sourcePath));
            // The analysis copy gets a random name in the temp folder, so two repairs never share
            // a work file.
            string workPath = Path.Combine(Path.GetTempPath(), $"cysazo-analyse-{Guid.NewGuid():N}.db");
            // Clearing the pools first releases any pooled connection that could still hold the
            // source file open while it is being copied.
            SqliteConnection.ClearAllPools();

            try
            {
                try
                {
                    File.Copy(sourcePath, workPath, true);
                    // The rollback journal and WAL companions are copied under matching names, so
                    // SQLite sees the same pending state when it opens the copy. Any replay SQLite
                    // performs on open changes only the copy.
                    foreach (string suffix in new[] { "-journal", "-wal" })
                        if (File.Exists(sourcePath + suffix))
                            File.Copy(sourcePath + suffix, workPath + suffix, true);
                }
                catch (Exception ex)
                {
                    // A copy that fails ends the repair before anything has been written next to
                    // the original.
                    return Fail("Impossible de faire une copie de travail du coffre : " + ex.Message, actions);
                }

                // ReadWrite mode lets SQLite process the copied journal or WAL when it opens the
                // file. Pooling is off so the handle is released on dispose and the finally block
                // can delete the work file.
                using var src = new SqliteConnection("Data Source=" + workPath + ";Mode=ReadWrite;Pooling=False");
                List<(string Name, string? Sql)> tables;
                try
                {
                    // Open and ListTables are the first real reads of the file. A destroyed header
                    // fails here, and no row could then be recovered.
                    src.Open();
                    tables = ListTables(src);
                }
                catch (Exception ex)
                {
                    // With no readable schema there is nothing to scan row by row, so the message
                    // points the user to a backup.
                    return Fail(
                        "Le fichier n'est plus reconnu comme une base de données (en-tête détruit ou fichier remplacé). " +
                        "Il ne peut pas être réparé automatiquement : restaure plutôt une sauvegarde.\n\nDétail technique : " + ex.Message,
                        actions);
                }

                // The result only chooses a message. Rows go through the tolerant reader whether
                // or not the check passes.
                string integrity = RunIntegrityCheck(src);
                actions.Add(integrity == "ok"
                    ? "Structure interne du fichier : intacte."
                    : "Structure interne du fichier : ABÎMÉE (" + integrity + ") — lecture ligne par ligne.");

                // A leftover file with the same name is removed, because CreateCleanSchema would
                // fail on tables that already exist.
                if (File.Exists(repairedPath))
                    File.Delete(repairedPath);

                int entriesRecovered;
                int filesRecovered;

                // No Mode is given, so SQLite creates the file. Pooling is off so the handle
                // closes at the end of this block, before Validate reopens the file.
                using (var dst = new SqliteConnection("Data Source=" + repairedPath + ";Pooling=False"))
                {
                    dst.Open();
                    // The schema is created outside the transaction. If a later step throws, the
                    // outer catch deletes the whole file anyway.
                    CreateCleanSchema(dst);

                    // All inserts share one transaction. If any copy step throws, the transaction
                    // is never committed and is rolled back on dispose, so no partial data is
                    // committed.
                    using var tx = dst.BeginTransaction();
                    // FindTable returns null when a table is absent, and each copy method then
                    // records that in the actions instead of failing.
                    CopyMeta(src, dst, tx, FindTable(tables, "vault_meta"), actions);
                    entriesRecovered = CopyEntries(src, dst, tx, FindTable(tables, "vault_entries"), actions);
                    filesRecovered = CopySecureFiles(src, dst, tx, FindTable(tables, "secure_files"), actions);
                    // This receives the full table list and filters out the three known tables
                    // itself.
                    CopyOtherTables(src, dst, tx, tables, actions);
                    // The version is written after CopyMeta, so INSERT OR REPLACE overwrites any
                    // version copied from the damaged file. The rows now follow the clean schema.
                    using (var stamp = dst.CreateCommand())
                    {
                        stamp.Transaction = tx;
                        stamp.CommandText = "INSERT OR REPLACE INTO vault_meta (key, value) VALUES ('schema_version', $v)";
                        stamp.Parameters.AddWithValue("$v", VaultService.CurrentSchemaVersion.ToString());
                        stamp.ExecuteNonQuery();
                    }
                    tx.Commit();
                }

                // This runs after the destination connection has been disposed, so the committed
                // file is read afresh. A null result means every check passed.
                string? validationError = Validate(repairedPath);
                if (validationError != null)
                {
                    // A file that fails validation is deleted, so only a file that passed every
                    // check stays next to the original.
                    TryDelete(repairedPath);
                    return Fail(validationError, actions);
                }

                // Both counts come from the copy methods and count rows actually inserted, not
                // rows read.
                return new VaultRepairResult
                {
                    Success = true,
                    RepairedPath = repairedPath,
                    EntriesRecovered = entriesRecovered,
                    SecureFilesRecovered = filesRecovered,
                    Actions = actions
                };
            }
            catch (Exception ex)
            {
                // Reached for any exception not handled above, including non-SQLite errors that
                // escape the tolerant reader. The partial output is removed before the failure is
                // reported.
                TryDelete(repairedPath);
                ErrorLog.Write(ex);
                return Fail("Erreur inattendue pendant la réparation : " + ex.Message, actions);
            }
            finally
            {
                // The finally block runs on every return, including the early failures, so the
                // temp copy and its companions never outlive the call.
                SqliteConnection.ClearAllPools();
                TryDelete(workPath);
                TryDelete(workPath + "-journal");
                TryDelete(workPath + "-wal");
            }
        }

        /// <summary>
        /// The tables are created without IF NOT EXISTS, so this needs a new, empty file.
        /// AUTOINCREMENT makes SQLite add its own sqlite_sequence table, which ListTables leaves
        /// out on the source side.
        /// </summary>
        private static void CreateCleanSchema(SqliteConnection dst)
        {
            using var cmd = dst.CreateCommand();
            cmd.CommandText = """
                CREATE TABLE vault_meta (
                    key   TEXT PRIMARY KEY,
                    value TEXT NOT NULL
                );

                CREATE TABLE vault_entries (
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

                CREATE TABLE secure_files (
                    id          INTEGER PRIMARY KEY AUTOINCREMENT,
                    stored_name TEXT NOT NULL,
                    meta_enc    TEXT NOT NULL,
                    created_at  TEXT NOT NULL
                );
                """;
            cmd.ExecuteNonQuery();
        }

        // --- vault_meta -------------------------------------------------------------

        private static void CopyMeta(SqliteConnection src, SqliteConnection dst, SqliteTransaction tx,
            string? table, List<string> actions)
        {
            // Without this table there is no master password data, and Validate will reject the
            // file later. The repair still goes on so that the other tables are reported.
            if (table is null)
            {
                actions.Add("Table des réglages (vault_meta) : ABSENTE — le mot de passe principal est donc introuvable.");
                return;
            }

            // Both key and value must map to a column. Otherwise nothing is copied and Validate
            // rejects the result.
            var map = MapColumns(src, table, MetaAliases, actions, "vault_meta");
            if (map["key"] is null || map["value"] is null)
            {
                actions.Add("Table des réglages (vault_meta) : colonnes clé/valeur introuvables.");
                return;
            }

            // Only the mapped columns are read. Distinct keeps a column from appearing twice in
            // the SELECT list if two keys resolve to the same name.
            var rows = ReadRowsTolerant(src, table, map.Values.OfType<string>().Distinct().ToList(), out int skipped);
            int copied = 0;
            foreach (var row in rows)
            {
                // A row with a blank key is dropped, because it could never be looked up.
                string? key = AsText(row[map["key"]!]);
                if (string.IsNullOrWhiteSpace(key)) continue;

                using var ins = dst.CreateCommand();
                ins.Transaction = tx;
                // INSERT OR REPLACE resolves duplicate keys. Rows arrive in rowid order, so the
                // last copy of a key in the file wins.
                ins.CommandText = "INSERT OR REPLACE INTO vault_meta (key, value) VALUES ($k, $v)";
                ins.Parameters.AddWithValue("$k", key);
                // A null value becomes an empty string to satisfy NOT NULL. Validate then rejects
                // an empty value for any of the required keys.
                ins.Parameters.AddWithValue("$v", AsText(row[map["value"]!]) ?? "");
                ins.ExecuteNonQuery();
                copied++;
            }
            // For example, 4 copied rows and 1 failed read give "Réglages récupérés : 4. (1
            // zone(s) illisible(s) du fichier contournée(s))".
            actions.Add($"Réglages récupérés : {copied}.{SkippedNote(skipped)}");
        }

        // --- vault_entries ----------------------------------------------------------

        private static int CopyEntries(SqliteConnection src, SqliteConnection dst, SqliteTransaction tx,
            string? table, List<string> actions)
        {
            if (table is null)
            {
                actions.Add("Table des comptes (vault_entries) : absente — recréée vide.");
                return 0;
            }

            var map = MapColumns(src, table, EntryAliases, actions, "vault_entries");
            var columns = map.Values.OfType<string>().Distinct().ToList();
            // Zero columns means that none of the aliases matched, so no row can be built and the
            // table is left empty.
            if (columns.Count == 0)
            {
                actions.Add("Table des comptes (vault_entries) : aucune colonne exploitable.");
                return 0;
            }

            // skipped counts failed read attempts during the forward scan, not lost rows.
            var rows = ReadRowsTolerant(src, table, columns, out int skipped);

            // On dédoublonne sur l'identifiant existant : deux lignes ne peuvent pas partager la même clé
            // primaire, et écraser silencieusement un compte au profit d'un autre serait une perte bien
            // plus grave qu'une ré-numérotation. Toutes les lignes survivantes sont conservées.
            var usedIds = new HashSet<long>();
            // One timestamp is shared by every row in this call that has no readable creation
            // date.
            string nowUtc = DateTime.UtcNow.ToString("O");

            // filled counts individual fields that were replaced, not rows. placeholderIndex
            // numbers the generated names 1, 2, 3 in insertion order.
            int inserted = 0, filled = 0, renumbered = 0, placeholderIndex = 0;

            // Deux passes : d'abord les lignes dont l'identifiant d'origine est valide et encore libre,
            // puis celles auxquelles il faut en laisser un nouveau — pour réduire autant que possible le
            // risque que l'une prenne un numéro qu'une autre réclamait déjà.
            var normalized = new List<(long? PreservedId, Dictionary<string, object> Row)>();
            // This first pass only decides ids. With source ids 5, 5, 0 and one unreadable value,
            // the first 5 is kept. The second 5 (already used), the 0 (not positive) and the
            // unreadable value (AsLong gave null) all become null, so renumbered ends at 3.
            foreach (var row in rows)
            {
                string? idCol = map["id"];
                long? preservedId = idCol is null ? null : AsLong(row[idCol]);
                // Because of short-circuiting, usedIds.Add runs only for positive ids, so an
                // invalid id never reserves a number.
                if (preservedId is not > 0 || !usedIds.Add(preservedId!.Value))
                {
                    // When the source has no id column at all, every row gets a new id, but none
                    // is reported as renumbered.
                    if (idCol is not null) renumbered++;
                    preservedId = null;
                }
                normalized.Add((preservedId, row));
            }

            // OrderBy on a bool puts false (id kept) before true and is a stable sort. Rows with
            // kept ids are therefore inserted first, each group in rowid order. Rows with a null
            // id then get AUTOINCREMENT numbers above every kept id, so they cannot collide.
            foreach (var (preservedId, row) in normalized.OrderBy(x => x.PreservedId is null))
            {
                string target = AsText(Val(map, row, "target")) ?? "";
                if (string.IsNullOrWhiteSpace(target))
                {
                    // For example, the second nameless row becomes "Compte récupéré n°2".
                    target = $"Compte récupéré n°{++placeholderIndex}";
                    filled++;
                }

                // NormalizeDate is called again on the next line only to count the fill; both
                // calls see the same value. An unparsable created_at takes nowUtc and adds 1 to
                // filled.
                string createdAt = NormalizeDate(Val(map, row, "created_at")) ?? nowUtc;
                if (NormalizeDate(Val(map, row, "created_at")) is null) filled++;

                // A missing update date falls back to createdAt, which may itself be the fallback.
                // A row missing both dates therefore gets two equal timestamps and adds 2 to
                // filled.
                string updatedAt = NormalizeDate(Val(map, row, "updated_at")) ?? createdAt;
                if (NormalizeDate(Val(map, row, "updated_at")) is null) filled++;

                using var ins = dst.CreateCommand();
                ins.Transaction = tx;
                ins.CommandText = """
                    INSERT INTO vault_entries (id, target, link, username_enc, password_enc, created_at, updated_at, logo, is_favorite)
                    VALUES ($id, $t, $l, $u, $p, $c, $m, $logo, $fav)
                    """;
                // DBNull lets SQLite assign the next AUTOINCREMENT id.
                ins.Parameters.AddWithValue("$id", (object?)preservedId ?? DBNull.Value);
                ins.Parameters.AddWithValue("$t", target);
                // Missing or null text fields become empty strings, matching the NOT NULL DEFAULT
                // '' columns.
                ins.Parameters.AddWithValue("$l", AsText(Val(map, row, "link")) ?? "");
                ins.Parameters.AddWithValue("$u", AsText(Val(map, row, "username_enc")) ?? "");
                ins.Parameters.AddWithValue("$p", AsText(Val(map, row, "password_enc")) ?? "");
                ins.Parameters.AddWithValue("$c", createdAt);
                ins.Parameters.AddWithValue("$m", updatedAt);
                ins.Parameters.AddWithValue("$logo", AsText(Val(map, row, "logo")) ?? "");
                // Any integer other than 0 becomes 1, while null, unparsable text and 0 become 0.
                // For example, "2" gives 1 and "oui" gives 0.
                ins.Parameters.AddWithValue("$fav", AsLong(Val(map, row, "is_favorite")) is not null and not 0 ? 1 : 0);
                ins.ExecuteNonQuery();
                inserted++;
            }

            // Every row that was read is inserted, so inserted equals the number of rows recovered
            // by the reader.
            actions.Add($"Comptes récupérés : {inserted}.{SkippedNote(skipped)}");
            if (filled > 0) actions.Add($"Valeurs manquantes ou mal formées complétées : {filled} (nom, dates...).");
            if (renumbered > 0)
                actions.Add($"Comptes renumérotés (identifiant en double ou invalide) : {renumbered}.");
            // This is only a warning: the entries are still kept, with empty encrypted fields.
            if (map["username_enc"] is null || map["password_enc"] is null)
                actions.Add("Attention : colonne identifiant et/ou mot de passe introuvable, ces champs sont vides.");

            return inserted;
        }

        // --- secure_files -----------------------------------------------------------

        private static int CopySecureFiles(SqliteConnection src, SqliteConnection dst, SqliteTransaction tx,
            string? table, List<string> actions)
        {
            // The secure file table is optional, and no action line is written when it is absent.
            if (table is null) return 0;

            var map = MapColumns(src, table, SecureFileAliases, actions, "secure_files");
            var columns = map.Values.OfType<string>().Distinct().ToList();
            // Unlike the entry fields, these two columns cannot be filled in, so without either
            // one the list is not rebuilt at all.
            if (map["stored_name"] is null || map["meta_enc"] is null)
            {
                actions.Add("Dossier sécurisé : colonnes introuvables, liste des fichiers non récupérée (les fichiers chiffrés restent intacts dans SecurityFolders).");
                return 0;
            }

            var rows = ReadRowsTolerant(src, table, columns, out int skipped);
            var usedIds = new HashSet<long>();
            string nowUtc = DateTime.UtcNow.ToString("O");

            int inserted = 0, dropped = 0;

            var normalized = new List<(long? PreservedId, Dictionary<string, object> Row)>();
            foreach (var row in rows)
            {
                string? idCol = map["id"];
                long? preservedId = idCol is null ? null : AsLong(row[idCol]);
                // The same id rule as in CopyEntries, except that renumbered rows are not counted.
                if (preservedId is not > 0 || !usedIds.Add(preservedId!.Value))
                    preservedId = null;
                normalized.Add((preservedId, row));
            }

            // Kept ids go first, as in CopyEntries, so that new AUTOINCREMENT ids land above them.
            foreach (var (preservedId, row) in normalized.OrderBy(x => x.PreservedId is null))
            {
                string? storedName = AsText(Val(map, row, "stored_name"));
                string? metaEnc = AsText(Val(map, row, "meta_enc"));
                // A record missing either field is dropped rather than filled and is counted in
                // dropped.
                if (string.IsNullOrWhiteSpace(storedName) || string.IsNullOrWhiteSpace(metaEnc))
                {
                    dropped++;
                    continue;
                }

                using var ins = dst.CreateCommand();
                ins.Transaction = tx;
                ins.CommandText = "INSERT INTO secure_files (id, stored_name, meta_enc, created_at) VALUES ($id, $s, $m, $c)";
                ins.Parameters.AddWithValue("$id", (object?)preservedId ?? DBNull.Value);
                ins.Parameters.AddWithValue("$s", storedName);
                ins.Parameters.AddWithValue("$m", metaEnc);
                // A missing or unparsable date becomes the current UTC time in round-trip format.
                ins.Parameters.AddWithValue("$c", NormalizeDate(Val(map, row, "created_at")) ?? nowUtc);
                ins.ExecuteNonQuery();
                inserted++;
            }

            actions.Add($"Fichiers du dossier sécurisé récupérés : {inserted}.{SkippedNote(skipped)}");
            if (dropped > 0)
                actions.Add($"Fiches du dossier sécurisé inutilisables (nom de fichier ou description manquant) : {dropped} " +
                            "— les fichiers chiffrés eux-mêmes restent dans SecurityFolders.");
            return inserted;
        }

        /// <summary>
        /// Recreates each extra table in the destination from its original CREATE statement, then
        /// copies its readable rows column by column. A failure is reported for that table only and
        /// does not stop the repair.
        /// </summary>
        private static void CopyOtherTables(
            SqliteConnection src,
            SqliteConnection dst,
            SqliteTransaction tx,
            List<(string Name, string? Sql)> tables,
            List<string> actions)
        {
            foreach (var (name, sql) in tables)
            {
                // These tables were already handled above. The comparison ignores case, to match
                // FindTable.
                if (KnownTables.Any(k => k.Equals(name, StringComparison.OrdinalIgnoreCase))) continue;
                // Without a stored CREATE statement the table cannot be recreated, so it is
                // skipped without an action line.
                if (string.IsNullOrWhiteSpace(sql)) continue;

                try
                {
                    using (var create = dst.CreateCommand())
                    {
                        create.Transaction = tx;
                        // The statement runs as stored, so the column types and constraints carry
                        // over. Indexes are not copied, because ListTables returns only tables.
                        create.CommandText = sql!;
                        create.ExecuteNonQuery();
                    }

                    // Every column of the source table is read and inserted, in declaration order.
                    var columns = GetColumns(src, name);
                    var rows = ReadRowsTolerant(src, name, columns, out _);
                    // Parameters are named by position. For columns a and b the SQL is INSERT INTO
                    // "t" ("a", "b") VALUES ($p0, $p1).
                    string insertSql = $"INSERT INTO {Q(name)} ({string.Join(", ", columns.Select(Q))}) " +
                                       $"VALUES ({string.Join(", ", columns.Select((_, i) => "$p" + i))})";
                    foreach (var row in rows)
                    {
                        using var ins = dst.CreateCommand();
                        ins.Transaction = tx;
                        ins.CommandText = insertSql;
                        for (int i = 0; i < columns.Count; i++)
                            ins.Parameters.AddWithValue("$p" + i, row[columns[i]] ?? DBNull.Value);
                        // A row rejected by a constraint fails only its own statement, and the
                        // shared transaction continues.
                        try { ins.ExecuteNonQuery(); }
                        catch (SqliteException) { /* ligne fortuitement inacceptable pour le schéma recréé */ }
                    }
                    // The count is of rows read, including any that the recreated schema rejected.
                    actions.Add($"Table supplémentaire « {name} » recopiée ({rows.Count} ligne(s)).");
                }
                catch (Exception ex)
                {
                    // This covers a failed CREATE as well as a failed read. The remaining tables
                    // are still processed.
                    actions.Add($"Table supplémentaire « {name} » non recopiée : " + ex.Message);
                }
            }
        }

        // --- validation -------------------------------------------------------------

        /// <summary>
        /// Ne fait que lire le fichier réparé. Passe volontairement par VaultService (le moteur que
        /// l'application utilise déjà) plutôt que de dupliquer sa gestion de clé/mot de passe ici : un
        /// vérificateur co-écrit ici pourrait, sans le vouloir, conclure « sain » là où l'application
        /// elle-même échouerait encore ensuite.
        /// </summary>
        private static string? Validate(string repairedPath)
        {
            try
            {
                // The file is opened read-only, so the validation cannot change the file it is
                // judging.
                using (var conn = new SqliteConnection("Data Source=" + repairedPath + ";Mode=ReadOnly;Pooling=False"))
                {
                    conn.Open();
                    // The new file must pass a full integrity check; any result other than "ok" is
                    // a failure.
                    string integrity = RunIntegrityCheck(conn);
                    if (integrity != "ok")
                        return "Le fichier réparé n'est toujours pas sain (" + integrity + ").";

                    // Each of these three settings must exist and decode as Base64. A missing row
                    // makes ExecuteScalar return null, which fails the same test.
                    foreach (string key in new[] { "master_hash", "master_hash_salt", "kdf_salt" })
                    {
                        using var cmd = conn.CreateCommand();
                        cmd.CommandText = "SELECT value FROM vault_meta WHERE key = $k";
                        cmd.Parameters.AddWithValue("$k", key);
                        // The "as string" cast also gives null for a value stored with a non-text
                        // type.
                        string? value = cmd.ExecuteScalar() as string;
                        if (string.IsNullOrEmpty(value) || !IsBase64(value))
                            return $"Les informations du mot de passe principal sont perdues ou abîmées dans ce fichier (« {key} »). " +
                                   "Sans elles, les comptes chiffrés ne peuvent plus être ouverts : restaure plutôt une sauvegarde de ton coffre.";
                    }

                    using (var cmd = conn.CreateCommand())
                    {
                        // Reads every entry column with a typed getter. A value of the wrong type,
                        // or a date DateTime.Parse cannot read, throws and turns into a failure
                        // message.
                        cmd.CommandText = "SELECT id, target, link, username_enc, password_enc, created_at, updated_at, logo, is_favorite FROM vault_entries ORDER BY is_favorite DESC, target COLLATE NOCASE";
                        using var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            _ = reader.GetInt32(0);
                            _ = reader.GetString(1);
                            _ = reader.GetString(2);
                            _ = reader.GetString(3);
                            _ = reader.GetString(4);
                            // Dates were written in round-trip format, which DateTime.Parse reads
                            // back.
                            _ = DateTime.Parse(reader.GetString(5));
                            _ = DateTime.Parse(reader.GetString(6));
                            _ = reader.GetString(7);
                            _ = reader.GetInt64(8);
                        }
                    }

                    using (var cmd = conn.CreateCommand())
                    {
                        // Secure file rows get the same typed read.
                        cmd.CommandText = "SELECT id, stored_name, meta_enc, created_at FROM secure_files";
                        using var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            _ = reader.GetInt32(0);
                            _ = reader.GetString(1);
                            _ = reader.GetString(2);
                            _ = DateTime.Parse(reader.GetString(3));
                        }
                    }
                }

                // Only the absence of an exception from CountEntries matters here; its count is
                // discarded.
                var service = new VaultService(new CryptoService(), repairedPath);
                if (!service.HasMasterPassword())
                    return "Le mot de passe principal est introuvable dans le fichier réparé.";
                service.CountEntries();
                return null;
            }
            catch (Exception ex)
            {
                // Any exception, from the direct reads or from VaultService, becomes the failure
                // reason, and Repair then deletes the file.
                return "Le fichier réparé ne s'ouvre toujours pas correctement : " + ex.Message;
            }
            finally
            {
                // Clears every pool so that no pooled connection still holds the repaired file,
                // which Repair may delete next.
                SqliteConnection.ClearAllPools();
            }
        }

        // --- lecture tolérante ------------------------------------------------------

        /// <summary>
        /// Lit toutes les lignes d'une table en tolérant les zones de page corrompues : itère par le
        /// curseur rowid vers l'avant, puis vers l'arrière si des erreurs se sont produites, ce qui
        /// permet de sauter un emplacement défectueux sans renoncer à tout un bloc de lignes saines situé
        /// après celui-ci. Une table sans rowid (WITHOUT ROWID) ne peut être balayée que dans son ordre
        /// d'origine — aucune lacune intermédiaire n'y est alors récupérable de cette façon.
        /// </summary>
        private static List<Dictionary<string, object?>> ReadRowsTolerant(
            SqliteConnection conn, string table, IReadOnlyList<string> columns, out int errors)
        {
            // errors is set before any return, as an out parameter requires.
            errors = 0;

            // Identifiers are quoted by Q, so unusual names, including names that contain quotes,
            // stay valid SQL.
            string selectList = string.Join(", ", columns.Select(Q));

            // Without a rowid there is no key to resume from, so the table gets a single read that
            // stops at the first error.
            if (!HasRowId(conn, table))
            {
                var plain = new List<Dictionary<string, object?>>();
                try
                {
                    using var cmd = conn.CreateCommand();
                    cmd.CommandText = $"SELECT {selectList} FROM {Q(table)}";
                    using var reader = cmd.ExecuteReader();
                    while (reader.Read()) plain.Add(ReadRow(reader, columns, 0));
                }
                catch (SqliteException)
                {
                    // Rows read before the error are kept, and the error counts once.
                    errors++;
                }
                return plain;
            }

            // Keyed by rowid, so the two scans merge without duplicates and the result comes out
            // in rowid order.
            var byRowid = new SortedDictionary<long, Dictionary<string, object?>>();

            // Balayage vers l'avant.
            long? from = null;
            // This is reset on every row read, so the limit applies only to failures with no
            // successful read between them.
            int consecutiveSkips = 0;
            while (true)
            {
                try
                {
                    using var cmd = conn.CreateCommand();
                    // The first attempt reads the whole table, and each retry restarts just above
                    // from.
                    cmd.CommandText = from is null
                        ? $"SELECT rowid, {selectList} FROM {Q(table)} ORDER BY rowid"
                        : $"SELECT rowid, {selectList} FROM {Q(table)} WHERE rowid > $last ORDER BY rowid";
                    if (from is not null) cmd.Parameters.AddWithValue("$last", from.Value);

                    using var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        long rid = reader.GetInt64(0);
                        // The indexer assigns directly, so the forward scan's values are the ones
                        // kept.
                        byRowid[rid] = ReadRow(reader, columns, 1);
                        from = rid;
                        consecutiveSkips = 0;
                    }
                    // Reaching the end of the reader ends the scan.
                    break;
                }
                catch (SqliteException)
                {
                    // errors counts every failed attempt, not distinct zones. The backward scan
                    // below never adds to it.
                    errors++;
                    // The long.MaxValue check stops the increment below from overflowing.
                    if (++consecutiveSkips > MaxConsecutiveSkips || from == long.MaxValue)
                        break;
                    // For example, if rows 1 to 7 were read and reading row 8 fails, from becomes
                    // 8 and the retry asks for rowid > 8, so row 8 is skipped. If no row was read
                    // yet, from becomes 1.
                    from = (from ?? 0) + 1;
                }
            }

            // Balayage vers l'arrière, seulement s'il s'est produit des erreurs : récupère les lignes
            // saines situées au-delà d'une zone que le balayage vers l'avant n'a pas pu franchir.
            if (errors > 0)
            {
                // to holds the lowest rowid read so far in this scan and stays null until one is
                // read.
                long? to = null;
                consecutiveSkips = 0;
                while (true)
                {
                    try
                    {
                        using var cmd = conn.CreateCommand();
                        cmd.CommandText = to is null
                            ? $"SELECT rowid, {selectList} FROM {Q(table)} ORDER BY rowid DESC"
                            : $"SELECT rowid, {selectList} FROM {Q(table)} WHERE rowid < $first ORDER BY rowid DESC";
                        if (to is not null) cmd.Parameters.AddWithValue("$first", to.Value);

                        using var reader = cmd.ExecuteReader();
                        while (reader.Read())
                        {
                            long rid = reader.GetInt64(0);
                            // TryAdd keeps the forward scan's values, so this scan only fills
                            // rowids the forward scan missed.
                            byRowid.TryAdd(rid, ReadRow(reader, columns, 1));
                            to = rid;
                            consecutiveSkips = 0;
                        }
                        break;
                    }
                    catch (SqliteException)
                    {
                        // Failures in this scan are not added to errors, so SkippedNote reports
                        // only forward-scan failures.
                        if (++consecutiveSkips > MaxConsecutiveSkips || to == long.MinValue)
                            break;
                        // When no row has been read yet, the first retry starts below the
                        // table's highest rowid, past the unreadable last row. Each failure steps
                        // one rowid lower. The check against long.MinValue keeps the subtraction
                        // from overflowing.
                        if (to is null)
                        {
                            using var max = conn.CreateCommand();
                            max.CommandText = $"SELECT MAX(rowid) FROM {Q(table)}";
                            // MAX returns NULL for an empty table, which is not a long, so to then
                            // starts from long.MaxValue. If the highest rowid is 50, to becomes
                            // 51, then 50 after the decrement, and the retry asks for rowid < 50.
                            to = max.ExecuteScalar() is long top ? top + 1 : long.MaxValue;
                        }
                        to--;
                    }
                }
            }

            // Rows come back in ascending rowid order, whichever scan read them.
            return byRowid.Values.ToList();
        }

        /// <summary>
        /// Builds one row keyed by column name, ignoring case, reading from reader index offset (1
        /// when the rowid is the first selected column). A cell that cannot be read becomes null
        /// instead of losing the whole row.
        /// </summary>
        private static Dictionary<string, object?> ReadRow(SqliteDataReader reader, IReadOnlyList<string> columns, int offset)
        {
            var row = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < columns.Count; i++)
            {
                try
                {
                    row[columns[i]] = reader.IsDBNull(i + offset) ? null : reader.GetValue(i + offset);
                }
                catch
                {
                    row[columns[i]] = null;
                }
            }
            return row;
        }

        /// <summary>
        /// LIMIT 0 reads no data, so this only tests whether a statement selecting rowid can run. A
        /// WITHOUT ROWID table makes it fail.
        /// </summary>
        private static bool HasRowId(SqliteConnection conn, string table)
        {
            try
            {
                using var cmd = conn.CreateCommand();
                cmd.CommandText = $"SELECT rowid FROM {Q(table)} LIMIT 0";
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (SqliteException)
            {
                return false;
            }
        }

        // --- inspection du fichier ---------------------------------------------------

        /// <summary>
        /// Associe chaque colonne du schéma sain à la colonne réellement présente dans le fichier (nom
        /// exact en priorité, alias en repli) — ou à null quand elle est absente, auquel cas une valeur
        /// de repli est utilisée à l'insertion.
        /// </summary>
        private static Dictionary<string, string?> MapColumns(
            SqliteConnection conn,
            string table,
            Dictionary<string, string[]> aliases,
            List<string> actions,
            string label)
        {
            // These are the source column names, matched below while ignoring case.
            var existing = GetColumns(conn, table);
            var map = new Dictionary<string, string?>();
            var missing = new List<string>();
            foreach (var (expected, synonyms) in aliases)
            {
                // Aliases are tried in list order and the first one present wins. For a table with
                // "titre" and "name", target maps to "name", because "name" comes earlier in the
                // list.
                string? match = synonyms
                    .Select(n => existing.FirstOrDefault(e => e.Equals(n, StringComparison.OrdinalIgnoreCase)))
                    .FirstOrDefault(e => e is not null);

                // Every alias key gets an entry, null when the column is absent, so map[key]
                // lookups in the callers never throw.
                map[expected] = match;
                if (match is null) missing.Add(expected);
                else if (!match.Equals(expected, StringComparison.OrdinalIgnoreCase))
                    actions.Add($"{label} : colonne « {match} » reconnue comme « {expected} ».");
            }
            // All missing columns are reported together on one line.
            if (missing.Count > 0)
                actions.Add($"{label} : colonne(s) manquante(s) recréée(s) : {string.Join(", ", missing)}.");
            return map;
        }

        private static List<string> GetColumns(SqliteConnection conn, string table)
        {
            var columns = new List<string>();
            using var cmd = conn.CreateCommand();
            cmd.CommandText = "PRAGMA table_info(" + Q(table) + ")";
            using var reader = cmd.ExecuteReader();
            while (reader.Read()) columns.Add(reader.GetString(1));
            return columns;
        }

        private static List<(string Name, string? Sql)> ListTables(SqliteConnection conn)
        {
            var tables = new List<(string Name, string? Sql)>();
            using var cmd = conn.CreateCommand();
            // Internal sqlite_ tables are excluded, and the destination creates its own
            // sqlite_sequence. The type filter leaves out views and indexes.
            cmd.CommandText = "SELECT name, sql FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'";
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
                tables.Add((reader.GetString(0), reader.IsDBNull(1) ? null : reader.GetString(1)));
            return tables;
        }

        /// <summary>
        /// Returns the name as stored in the file, with its own casing, or null.
        /// </summary>
        private static string? FindTable(List<(string Name, string? Sql)> tables, string name) =>
            tables.Select(t => t.Name).FirstOrDefault(n => n.Equals(name, StringComparison.OrdinalIgnoreCase));

        private static string RunIntegrityCheck(SqliteConnection conn)
        {
            try
            {
                using var cmd = conn.CreateCommand();
                // The argument caps the report at 20 problem lines.
                cmd.CommandText = "PRAGMA integrity_check(20)";
                using var reader = cmd.ExecuteReader();
                var lines = new List<string>();
                while (reader.Read()) lines.Add(reader.GetString(0));
                // For example, 3 problem lines give "3 problème(s), ex : " followed by the first
                // line.
                if (lines.Count == 1 && lines[0] == "ok") return "ok";
                return lines.Count == 0 ? "vérification impossible" : $"{lines.Count} problème(s), ex : {lines[0]}";
            }
            catch (Exception ex)
            {
                // A check that throws is reported as text instead of an exception. Repair then
                // carries on with the tolerant reads, while Validate fails because the text is not
                // "ok".
                return "vérification impossible : " + ex.Message;
            }
        }

        // --- conversions tolérantes --------------------------------------------------

        private static string? AsText(object? value) => value switch
        {
            null => null,
            string s => s,
            byte[] bytes => Encoding.UTF8.GetString(bytes),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()
        };

        /// <summary>
        /// Whole numbers pass through, doubles in range are truncated toward zero (3.9 gives 3),
        /// and anything else is parsed from its text ("42" gives 42, "abc" gives null). NaN fails
        /// the range test and its text does not parse, so it gives null.
        /// </summary>
        private static long? AsLong(object? value) => value switch
        {
            null => null,
            long l => l,
            int i => i,
            double d when d >= long.MinValue && d <= long.MaxValue => (long)d,
            _ => long.TryParse(AsText(value), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) ? parsed : null
        };

        /// <summary>
        /// Returns the date as UTC in round-trip "O" format, or null if neither culture can parse
        /// it. A text without a zone that the invariant parse accepts is taken as already UTC and
        /// kept as is. A text with an offset is converted to UTC. A text read only by the current
        /// culture is taken as local time and converted.
        /// </summary>
        private static string? NormalizeDate(object? value)
        {
            // Non-text values go through AsText, so a number becomes its invariant text before
            // parsing.
            string? text = AsText(value);
            if (string.IsNullOrWhiteSpace(text)) return null;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var dt) ||
                DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out dt))
                return (dt.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(dt, DateTimeKind.Utc) : dt.ToUniversalTime()).ToString("O");
            return null;
        }

        /// <summary>
        /// Valeur d'une colonne du schéma sain dans une ligne lue, via la correspondance de colonnes ;
        /// null quand la colonne est absente du fichier.
        /// </summary>
        private static object? Val(Dictionary<string, string?> map, Dictionary<string, object?> row, string col)
        {
            // Precondition: col must be a key of map. MapColumns fills in every key of its alias
            // dictionary.
            string? found = map[col];
            return found is not null ? row[found] : null;
        }

        /// <summary>
        /// A buffer as long as the text is always big enough, because Base64 decodes to fewer bytes
        /// than it has characters. Only the validity result is kept; the decoded bytes are
        /// discarded.
        /// </summary>
        private static bool IsBase64(string value)
        {
            var buffer = new byte[value.Length];
            return Convert.TryFromBase64String(value, buffer, out _);
        }

        /// <summary>
        /// For example, 3 gives " (3 zone(s) illisible(s) du fichier contournée(s))" and 0 gives an
        /// empty string, so the message then ends at its period.
        /// </summary>
        private static string SkippedNote(int errors) =>
            errors > 0 ? $" ({errors} zone(s) illisible(s) du fichier contournée(s))" : "";

        /// <summary>
        /// Wraps an identifier in double quotes and doubles any quote inside it, so a"b becomes
        /// "a""b".
        /// </summary>
        private static string Q(string identifier) => "\"" + identifier.Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Errors are ignored so that a failed cleanup cannot replace the real result of the call.
        /// </summary>
        private static void TryDelete(string path)
        {
            try { if (File.Exists(path)) File.Delete(path); } catch { }
        }

        /// <summary>
        /// Keeps the actions gathered so far, so a failure still shows the steps that ran.
        /// </summary>
        private static VaultRepairResult Fail(string reason, List<string> actions) => new()
        {
            Success = false,
            FailureReason = reason,
            Actions = actions
        };
    }
}

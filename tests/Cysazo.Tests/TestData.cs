using Cysazo.Services;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Cysazo.Tests;

/// <summary>
/// Dossier de données propre à chaque test : Mono prend ApplicationData dans XDG_CONFIG_HOME,
/// donc AppPaths (coffre, journal, emplacement configuré) y pointe pendant le test.
/// </summary>
public abstract class TestData : IDisposable
{
    protected readonly string Root = Path.Combine(Path.GetTempPath(), "cysazo-tests-" + Guid.NewGuid().ToString("N"));

    protected TestData()
    {
        Directory.CreateDirectory(Root);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Root);
    }

    /// <summary>Un coffre neuf au chemin par défaut, déverrouillé par son mot de passe principal.</summary>
    protected static VaultService NewVault(string masterPassword = "principal-1")
    {
        var vault = new VaultService(new CryptoService());
        vault.SetMasterPassword(masterPassword);
        return vault;
    }

    /// <summary>
    /// Referme un Forc3ApplicationContext de test : son démarrage différé (200 ms) a le temps de passer
    /// avant la fin du test, puis l'icône, le gestionnaire et la minuterie sont libérés.
    /// </summary>
    protected static void Close(Forc3ApplicationContext context)
    {
        Ui.Pump(300);
        Ui.Field<Forms.MainManagerForm?>(context, "_mainForm")?.Dispose();
        Ui.Field<NotifyIcon>(context, "_trayIcon").Dispose();
        Ui.Field<System.Windows.Forms.Timer>(context, "_autoLockTimer").Dispose();
    }

    /// <summary>Une requête sur la base, hors du pool, avec un paramètre $p facultatif.</summary>
    protected static object? Sql(string db, string sql, string? p = null)
    {
        using var conn = new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={db};Pooling=False");
        using var cmd = conn.CreateCommand();
        conn.Open();
        cmd.CommandText = sql;
        if (p != null) cmd.Parameters.AddWithValue("$p", p);
        return cmd.ExecuteScalar();
    }

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(Root, recursive: true); } catch { }
    }
}

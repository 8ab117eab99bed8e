using System.Reflection;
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

    public void Dispose()
    {
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        try { Directory.Delete(Root, recursive: true); } catch { }
    }
}

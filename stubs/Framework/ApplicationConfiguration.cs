// Remplaçant : ApplicationConfiguration.Initialize(), que le SDK WinForms .NET 6+ génère.
// Pour net48 : les styles visuels et le rendu de texte par défaut.
namespace Cysazo;

internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}

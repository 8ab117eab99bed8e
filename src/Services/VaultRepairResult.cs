namespace Cysazo.Services;

/// <summary>Résultat d'une tentative de réparation du coffre (voir VaultRepairService.Repair).</summary>
public class VaultRepairResult
{
    public bool Success { get; set; }
    public string? RepairedPath { get; set; }
    public string? FailureReason { get; set; }
    public int EntriesRecovered { get; set; }
    public int SecureFilesRecovered { get; set; }
    public List<string> Actions { get; set; } = new();
}

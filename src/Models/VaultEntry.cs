/*
 * Holds one decrypted vault row as VaultService returns it. Clone gives a member-wise copy that is
 * fully independent, because every member is a value type or an immutable string.
 */
namespace Cysazo.Models;

public class VaultEntry
{
    public int Id { get; set; }
    public bool IsFavorite { get; set; }
    public string Target { get; set; } = string.Empty;
    public string Link { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    public string Logo { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }

    public VaultEntry Clone() => (VaultEntry)MemberwiseClone();
}

// Remplaçant : Rfc2898DeriveBytes.Pbkdf2 (.NET 6+), absent de net48 / Mono.
// Le travail est fait par Rfc2898DeriveBytes de Mono (PBKDF2, HMAC au choix).
namespace System.Security.Cryptography;

internal static class Rfc2898DeriveBytesPbkdf2
{
    extension(Rfc2898DeriveBytes)
    {
        public static byte[] Pbkdf2(byte[] password, byte[] salt, int iterations, HashAlgorithmName hashAlgorithm, int outputLength)
        {
            using var kdf = new Rfc2898DeriveBytes(password, salt, iterations, hashAlgorithm);
            return kdf.GetBytes(outputLength);
        }
    }
}

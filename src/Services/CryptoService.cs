using System.Security.Cryptography;
using System.Text;

namespace Cysazo.Services;

/// <summary>
/// AES-256-CBC with PBKDF2-derived key (200 000 iterations, SHA-256).
/// Wire format: [16-byte IV][ciphertext], base64-encoded.
/// Also hashes the master password (PBKDF2 + random salt) for vault unlock verification.
///
/// SECURITY MODEL : le coffre est "verrouillé" tant que le mot de passe principal n'a pas
/// été renseigné dans la session en cours. La clé n'est conservée qu'en mémoire (jamais
/// sur disque) et est effacée dès que l'utilisateur verrouille.
/// </summary>
public class CryptoService
{
    /// <summary>
    /// 32 bytes serve as the AES-256 key for both the CBC vault fields and the GCM secure-folder
    /// files.
    /// </summary>
    private const int KeySizeBytes = 32;   // 256-bit AES key (also HKDF output for the secure folder)
    private const int SaltSizeBytes = 16;
    private const int Iterations = 200_000;

    private byte[]? _key;                  // PBKDF2-derived vault key (RAM only)

    public bool IsUnlocked => _key is not null;

    public byte[] GenerateSalt() => RandomNumberGenerator.GetBytes(SaltSizeBytes);

    /// <summary>Copie de la clé brute du coffre (RAM seulement). Déverrouillé requis.</summary>
    public byte[] ExportKey()
    {
        if (_key is null) throw new InvalidOperationException("Coffre verrouillé : mot de passe principal requis.");
        // A clone is returned so that callers can clear their copy without wiping the live key,
        // and so that a later Lock does not wipe theirs.
        return (byte[])_key.Clone();
    }

    /// <summary>Dérive la clé de chiffrement du coffre depuis le mot de passe principal.</summary>
    public void Unlock(string masterPassword, byte[] salt)
    {
        // The same password and salt always give the same key; a wrong password still "unlocks"
        // but then produces a padding error or garbage on Decrypt, so it must be checked with
        // VerifyMasterPassword first.
        _key = Rfc2898DeriveBytes.Pbkdf2(
            Encoding.UTF8.GetBytes(masterPassword), salt, Iterations,
            HashAlgorithmName.SHA256, KeySizeBytes);
    }

    /// <summary>Efface la clé de la mémoire — le coffre redevient illisible.</summary>
    public void Lock()
    {
        if (_key is not null)
        {
            // The array is zeroed before the reference is dropped, so the key bytes do not linger
            // until garbage collection.
            Array.Clear(_key, 0, _key.Length);
            _key = null;
        }
    }

    /// <summary>Hache un mot de passe (PBKDF2 + sel aléatoire). Retourne le hash et le sel.</summary>
    public static (byte[] hash, byte[] salt) HashMasterPassword(string masterPassword)
    {
        byte[] salt = RandomNumberGenerator.GetBytes(SaltSizeBytes);
        byte[] hash = Rfc2898DeriveBytes.Pbkdf2(
            Encoding.UTF8.GetBytes(masterPassword), salt, Iterations,
            HashAlgorithmName.SHA256, KeySizeBytes);
        return (hash, salt);
    }

    /// <summary>Vérifie un mot de passe contre un hash et un sel stockés.</summary>
    public static bool VerifyMasterPassword(string masterPassword, byte[] expectedHash, byte[] salt)
    {
        byte[] computed = Rfc2898DeriveBytes.Pbkdf2(
            Encoding.UTF8.GetBytes(masterPassword), salt, Iterations,
            HashAlgorithmName.SHA256, KeySizeBytes);
        // A constant-time comparison, so the time taken does not reveal how many leading bytes of
        // the hash matched.
        return CryptographicOperations.FixedTimeEquals(computed, expectedHash);
    }

    /// <summary>Chiffre en AES-256-CBC avec la clé du coffre. Déverrouillé requis.</summary>
    public string Encrypt(string plainText)
    {
        if (_key is null) throw new InvalidOperationException("Coffre verrouillé : mot de passe principal requis.");
        return EncryptWithKey(plainText, _key);
    }

    /// <summary>Chiffre avec une clé explicite (sert à re-chiffrer le coffre lors d'un changement de mot de passe principal).</summary>
    public string EncryptWithKey(string plainText, byte[] key)
    {
        // An empty or null input maps to an empty string with no IV, and DecryptWithKey maps it
        // back; empty values are stored in plain text as "".
        if (string.IsNullOrEmpty(plainText)) return string.Empty;

        using var aes = Aes.Create();
        aes.Key = key;
        // A fresh IV is drawn per call, so the same text encrypts differently each time. Example:
        // 5 bytes of UTF-8 pad to 16, giving 16 + 16 = 32 bytes, or 44 base64 characters.
        aes.GenerateIV();

        using var encryptor = aes.CreateEncryptor();
        byte[] plainBytes = Encoding.UTF8.GetBytes(plainText);
        byte[] cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);

        byte[] result = new byte[aes.IV.Length + cipherBytes.Length];
        Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
        Buffer.BlockCopy(cipherBytes, 0, result, aes.IV.Length, cipherBytes.Length);

        return Convert.ToBase64String(result);
    }

    /// <summary>Clé dédiée au dossier sécurisé, dérivée de la clé du coffre (HKDF-SHA256, contexte dédié).</summary>
    public byte[] DeriveFileKey()
    {
        if (_key is null) throw new InvalidOperationException("Coffre verrouillé : mot de passe principal requis.");
        return DeriveFileKeyFrom(_key);
    }

    /// <summary>
    /// HKDF-Expand with a fixed info label gives a key separate from the vault key; changing the
    /// label makes every existing .enc file undecryptable.
    /// </summary>
    public byte[] DeriveFileKeyFrom(byte[] vaultKey) => HKDF.Expand(
        HashAlgorithmName.SHA256,
        vaultKey,
        KeySizeBytes,
        Encoding.UTF8.GetBytes("Cysazo-SecureFolder-v1"));

    /// <summary>AES-256-GCM : [nonce:12][tag:16][cipher]. Sert au dossier sécurisé.
    /// GCM authentifie le fichier : un .enc corrompu ou altéré est détecté à l'ouverture
    /// au lieu de déchiffrer silencieusement des octets n'importe quoi.</summary>
    public byte[] EncryptBytes(byte[] plainBytes, byte[] key)
    {
        // A new random 12-byte nonce per call; reusing a nonce with the same GCM key would break
        // confidentiality.
        byte[] nonce = RandomNumberGenerator.GetBytes(12);
        var cipher = new byte[plainBytes.Length];
        // The tag is 16 bytes, reusing the salt size constant. Output for a 100-byte file: 12 + 16
        // + 100 = 128 bytes.
        var tag = new byte[SaltSizeBytes];
        using var gcm = new AesGcm(key, tagSizeInBytes: 16);
        gcm.Encrypt(nonce, plainBytes, cipher, tag);
        var output = new byte[nonce.Length + tag.Length + cipher.Length];
        Buffer.BlockCopy(nonce, 0, output, 0, nonce.Length);
        Buffer.BlockCopy(tag, 0, output, nonce.Length, tag.Length);
        Buffer.BlockCopy(cipher, 0, output, nonce.Length + tag.Length, cipher.Length);
        return output;
    }

    /// <summary>Inverse de EncryptBytes. Lève CryptographicException si le fichier a été altéré (tag invalide).</summary>
    public byte[] DecryptBytes(byte[] combined, byte[] key)
    {
        const int nonceSize = 12;
        var nonce = new byte[nonceSize];
        var tag = new byte[SaltSizeBytes];
        // Input shorter than 28 bytes gives a negative length and throws before decryption.
        var cipher = new byte[combined.Length - nonceSize - SaltSizeBytes];
        Buffer.BlockCopy(combined, 0, nonce, 0, nonceSize);
        Buffer.BlockCopy(combined, nonceSize, tag, 0, SaltSizeBytes);
        Buffer.BlockCopy(combined, nonceSize + SaltSizeBytes, cipher, 0, cipher.Length);
        var plain = new byte[cipher.Length];
        using var gcm = new AesGcm(key, tagSizeInBytes: 16);
        // This throws CryptographicException on a tag mismatch, which covers a wrong key as well
        // as tampering.
        gcm.Decrypt(nonce, cipher, tag, plain);
        return plain;
    }

    /// <summary>Déchiffre avec la clé du coffre. Déverrouillé requis.</summary>
    public string Decrypt(string cipherTextBase64)
    {
        if (_key is null) throw new InvalidOperationException("Coffre verrouillé : mot de passe principal requis.");
        return DecryptWithKey(cipherTextBase64, _key);
    }

    public string DecryptWithKey(string cipherTextBase64, byte[] key)
    {
        if (string.IsNullOrEmpty(cipherTextBase64)) return string.Empty;

        byte[] fullCipher = Convert.FromBase64String(cipherTextBase64);

        using var aes = Aes.Create();
        aes.Key = key;

        // The IV is the first 16 bytes, the AES block size, which matches what EncryptWithKey
        // writes.
        byte[] iv = new byte[SaltSizeBytes];
        Buffer.BlockCopy(fullCipher, 0, iv, 0, iv.Length);
        aes.IV = iv;

        byte[] cipherBytes = new byte[fullCipher.Length - iv.Length];
        Buffer.BlockCopy(fullCipher, iv.Length, cipherBytes, 0, cipherBytes.Length);

        using var decryptor = aes.CreateDecryptor();
        byte[] plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);

        return Encoding.UTF8.GetString(plainBytes);
    }
}

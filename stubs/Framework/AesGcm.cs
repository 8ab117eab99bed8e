// Remplaçant : System.Security.Cryptography.AesGcm (.NET Core 3+), absent de net48 / Mono.
// Le chiffrement AES-GCM est confié à BouncyCastle ; un tag invalide lève CryptographicException.
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace System.Security.Cryptography;

internal sealed class AesGcm : IDisposable
{
    private readonly byte[] _key;
    private readonly int _tagSize;

    /// <summary>
    /// The tag size is not checked in this stub, unlike .NET's AesGcm, which throws
    /// ArgumentException for unsupported sizes.
    /// </summary>
    public AesGcm(byte[] key, int tagSizeInBytes)
    {
        _key = (byte[])key.Clone();
        _tagSize = tagSizeInBytes;
    }

    public void Encrypt(byte[] nonce, byte[] plaintext, byte[] ciphertext, byte[] tag)
    {
        var output = Run(true, nonce, plaintext);
        Buffer.BlockCopy(output, 0, ciphertext, 0, plaintext.Length);
        Buffer.BlockCopy(output, plaintext.Length, tag, 0, _tagSize);
    }

    public void Decrypt(byte[] nonce, byte[] ciphertext, byte[] tag, byte[] plaintext)
    {
        var input = new byte[ciphertext.Length + _tagSize];
        Buffer.BlockCopy(ciphertext, 0, input, 0, ciphertext.Length);
        Buffer.BlockCopy(tag, 0, input, ciphertext.Length, _tagSize);
        try
        {
            var output = Run(false, nonce, input);
            Buffer.BlockCopy(output, 0, plaintext, 0, output.Length);
        }
        catch (InvalidCipherTextException ex)
        {
            throw new CryptographicException("Le tag d'authentification ne correspond pas.", ex);
        }
    }

    private byte[] Run(bool forEncryption, byte[] nonce, byte[] input)
    {
        var cipher = new GcmBlockCipher(new AesEngine());
        cipher.Init(forEncryption, new AeadParameters(new KeyParameter(_key), _tagSize * 8, nonce));
        var output = new byte[cipher.GetOutputSize(input.Length)];
        int length = cipher.ProcessBytes(input, 0, input.Length, output, 0);
        cipher.DoFinal(output, length);
        return output;
    }

    public void Dispose() => Array.Clear(_key, 0, _key.Length);
}

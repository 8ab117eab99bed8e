// Remplaçant : System.Security.Cryptography.HKDF (.NET 5+), absent de net48 / Mono.
// Seul Expand est appelé ; le travail est confié à BouncyCastle (RFC 5869).
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;

namespace System.Security.Cryptography;

internal static class HKDF
{
    public static byte[] Expand(HashAlgorithmName hashAlgorithmName, byte[] prk, int outputLength, byte[] info)
    {
        if (hashAlgorithmName != HashAlgorithmName.SHA256)
            throw new CryptographicException("HKDF : seul SHA-256 est pris en charge.");
        var generator = new HkdfBytesGenerator(new Sha256Digest());
        generator.Init(HkdfParameters.SkipExtractParameters(prk, info));
        var output = new byte[outputLength];
        generator.GenerateBytes(output, 0, outputLength);
        return output;
    }
}

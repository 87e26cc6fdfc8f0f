/*
 * Tests PackageCipher on its own. The layout the assertions assume is a 20-byte header followed by
 * the plaintext in 64 KiB chunks, each chunk followed by a 16-byte tag, with at least one chunk
 * even for empty input. Round-trip tests cover lengths on and around chunk boundaries. Damage
 * tests change the ciphertext, header, chunk order, length or key, and require Decrypt to throw
 * either CryptographicException or InvalidDataException.
 */
using System.Security.Cryptography;
using Privaria.Exam.Package.Crypto;

namespace Privaria.Exam.Package.Tests;

public class PackageCipherTests
{
    /// <summary>
    /// Header and ChunkRecord are the offsets the damage cases use to reach exact bytes. A full
    /// chunk record is 64 KiB of ciphertext plus its 16-byte tag.
    /// </summary>
    private const int Chunk = 64 * 1024;
    private const int Header = 20;
    private const int ChunkRecord = Chunk + 16;
    /// <summary>
    /// One random key is shared by every test in the class; the wrong-key case draws another.
    /// </summary>
    private static readonly byte[] Key = RandomNumberGenerator.GetBytes(32);

    private static byte[] Encrypt(byte[] plain)
    {
        using var output = new MemoryStream();
        PackageCipher.Encrypt(new MemoryStream(plain), output, Key);
        return output.ToArray();
    }

    private static byte[] Decrypt(byte[] cipher, byte[]? key = null)
    {
        using var output = new MemoryStream();
        PackageCipher.Decrypt(new MemoryStream(cipher), output, key ?? Key);
        return output.ToArray();
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(Chunk)]
    [InlineData(Chunk + 1)]
    [InlineData(3 * Chunk + 7)]
    public void Decrypt_GivesBackWhatWasEncrypted(int length)
    {
        var plain = RandomNumberGenerator.GetBytes(length);

        var cipher = Encrypt(plain);

        // Every chunk carries its tag, and there is always a last chunk.
        Assert.Equal(Header + length + 16 * Math.Max(1, (length + Chunk - 1) / Chunk), cipher.Length);
        Assert.Equal(plain, Decrypt(cipher));
    }

    public static TheoryData<string> Damage => new()
    {
        "flip a ciphertext byte", "flip a tag byte", "flip a nonce byte", "change the chunk size",
        "cut inside a chunk", "cut at a chunk boundary", "cut off the tag of the last chunk", "cut the header",
        "swap two chunks", "append a chunk", "wrong magic", "wrong version", "wrong key", "short key",
    };

    [Theory]
    [MemberData(nameof(Damage))]
    public void Decrypt_DamagedPackageOrWrongKey_Throws(string damage)
    {
        // 3 * Chunk + 5 bytes give three full chunk records and a last record of 5 bytes plus its
        // tag.
        var cipher = Encrypt(RandomNumberGenerator.GetBytes(3 * Chunk + 5)).ToList();
        var key = Key;
        switch (damage)
        {
            // This flips the fourth ciphertext byte of the second chunk record.
            case "flip a ciphertext byte": cipher[Header + ChunkRecord + 3] ^= 1; break;
            case "flip a tag byte": cipher[^1] ^= 0x80; break;
            // The case names place the magic at byte 0, the version at byte 4, a nonce byte at
            // byte 9 and the chunk size in byte 19 of the header.
            case "flip a nonce byte": cipher[9] ^= 1; break;
            case "change the chunk size": cipher[19] = 8; break;
            case "cut inside a chunk": cipher.RemoveRange(Header + ChunkRecord + 5, cipher.Count - Header - ChunkRecord - 5); break;
            // This leaves exactly two whole chunk records, with no partial chunk. Decryption must
            // still notice that the stream ended early.
            case "cut at a chunk boundary": cipher.RemoveRange(Header + 2 * ChunkRecord, cipher.Count - Header - 2 * ChunkRecord); break;
            case "cut off the tag of the last chunk": cipher.RemoveRange(cipher.Count - 16, 16); break;
            case "cut the header": cipher.RemoveRange(10, cipher.Count - 10); break;
            // The first chunk record is moved behind the second, so each record is intact but in
            // the wrong place.
            case "swap two chunks":
                var first = cipher.GetRange(Header, ChunkRecord);
                cipher.RemoveRange(Header, ChunkRecord);
                cipher.InsertRange(Header + ChunkRecord, first);
                break;
            // A copy of the first chunk record is added after the real last chunk.
            case "append a chunk": cipher.AddRange(cipher.GetRange(Header, ChunkRecord)); break;
            case "wrong magic": cipher[0] = (byte)'X'; break;
            case "wrong version": cipher[4] = 2; break;
            case "wrong key": key = RandomNumberGenerator.GetBytes(32); break;
            case "short key": key = new byte[7]; break;
        }

        // Record.Exception gives null when Decrypt does not throw, and the assertion message then
        // says "no exception".
        var error = Record.Exception(() => Decrypt(cipher.ToArray(), key));

        Assert.True(error is CryptographicException or InvalidDataException, $"{damage}: {error?.GetType().Name ?? "no exception"}");
    }
}

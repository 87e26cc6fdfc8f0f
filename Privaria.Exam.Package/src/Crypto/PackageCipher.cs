using System.Buffers.Binary;
using System.Security.Cryptography;

namespace Privaria.Exam.Package.Crypto;

/// <summary>
/// The package cipher "aes-256-gcm-chunked-v1": AES-256-GCM over fixed-size chunks, so a package is
/// encrypted and decrypted as a stream and every chunk is authenticated on its own.
/// <code>
/// header (20 bytes)
///   0   4  magic "PVPK" (ASCII)
///   4   1  format version, 1
///   5   3  reserved, zero
///   8   8  nonce prefix, random per package
///   16  4  chunk size in plaintext bytes, uint32 big-endian (1 .. 16 MiB)
/// chunks, one after another until the end of the file
///   ciphertext  chunk size bytes; the last chunk 0 .. chunk size bytes
///   tag         16 bytes
/// </code>
/// Chunk i (from 0) uses the 12-byte nonce = nonce prefix + i as uint32 big-endian, and the associated
/// data = the 20 header bytes + one flag byte, 1 for the last chunk and 0 for every other. There is
/// always a last chunk; it is empty only when the plaintext is empty. A changed
/// byte, a changed header, chunks swapped or the file cut anywhere fails authentication
/// (<see cref="AuthenticationTagMismatchException"/>) or is reported as <see cref="InvalidDataException"/>.
/// </summary>
public static class PackageCipher
{
    /// <summary>The name the API and the manifest give this format.</summary>
    public const string Name = "aes-256-gcm-chunked-v1";

    public const int KeySize = 32;
    private const int ChunkSize = 64 * 1024;
    private const int MaxChunkSize = 16 * 1024 * 1024;

    private const int HeaderSize = 20;
    private const int TagSize = 16;
    private const byte FormatVersion = 1;
    private static ReadOnlySpan<byte> Magic => "PVPK"u8;

    /// <summary>Encrypts all of <paramref name="input"/> into <paramref name="output"/> with a 32-byte key, in 64 KiB chunks.</summary>
    public static void Encrypt(Stream input, Stream output, byte[] key)
    {
        var header = new byte[HeaderSize];
        Magic.CopyTo(header);
        header[4] = FormatVersion;
        RandomNumberGenerator.Fill(header.AsSpan(8, 8));
        BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(16), (uint)ChunkSize);
        output.Write(header);

        using var aes = new AesGcm(key, TagSize);
        var current = new byte[ChunkSize];
        var next = new byte[ChunkSize];
        var cipher = new byte[ChunkSize];
        var tag = new byte[TagSize];
        var count = input.ReadAtLeast(current, ChunkSize, throwOnEndOfStream: false);
        for (uint index = 0; ; index = checked(index + 1))
        {
            // A chunk is the last one when nothing follows it, so the next chunk is read first.
            var nextCount = count < ChunkSize ? 0 : input.ReadAtLeast(next, ChunkSize, throwOnEndOfStream: false);
            var last = nextCount == 0;
            aes.Encrypt(Nonce(header, index), current.AsSpan(0, count), cipher.AsSpan(0, count), tag, Associated(header, last));
            output.Write(cipher, 0, count);
            output.Write(tag);
            if (last) break;
            (current, next) = (next, current);
            count = nextCount;
        }
    }

    /// <summary>
    /// Decrypts <paramref name="input"/> into <paramref name="output"/>. Each chunk is written only after
    /// it authenticated, but a later chunk can still fail, so the output is trusted only when this returns.
    /// </summary>
    public static void Decrypt(Stream input, Stream output, byte[] key)
    {
        var header = new byte[HeaderSize];
        if (input.ReadAtLeast(header, HeaderSize, throwOnEndOfStream: false) < HeaderSize)
            throw new InvalidDataException("the package is too short to be an encrypted package");
        if (!header.AsSpan(0, 4).SequenceEqual(Magic))
            throw new InvalidDataException("the file is not an encrypted package");
        if (header[4] != FormatVersion || header[5] != 0 || header[6] != 0 || header[7] != 0)
            throw new InvalidDataException($"encrypted package format version {header[4]} is not supported");
        var chunkSize = BinaryPrimitives.ReadUInt32BigEndian(header.AsSpan(16));
        if (chunkSize is 0 or > MaxChunkSize)
            throw new InvalidDataException($"the chunk size {chunkSize} is out of range");

        using var aes = new AesGcm(key, TagSize);
        var record = (int)chunkSize + TagSize;
        var current = new byte[record];
        var next = new byte[record];
        var plain = new byte[chunkSize];
        var count = input.ReadAtLeast(current, record, throwOnEndOfStream: false);
        for (uint index = 0; ; index = checked(index + 1))
        {
            if (count < TagSize) throw new InvalidDataException("the encrypted package is truncated");
            var nextCount = count < record ? 0 : input.ReadAtLeast(next, record, throwOnEndOfStream: false);
            var last = nextCount == 0;
            var length = count - TagSize;
            // The last-chunk flag is authenticated, so a file cut at a chunk boundary fails here.
            aes.Decrypt(Nonce(header, index), current.AsSpan(0, length), current.AsSpan(length, TagSize),
                plain.AsSpan(0, length), Associated(header, last));
            output.Write(plain, 0, length);
            if (last) break;
            (current, next) = (next, current);
            count = nextCount;
        }
    }

    private static byte[] Nonce(byte[] header, uint index)
    {
        var nonce = new byte[12];
        header.AsSpan(8, 8).CopyTo(nonce);
        BinaryPrimitives.WriteUInt32BigEndian(nonce.AsSpan(8), index);
        return nonce;
    }

    private static byte[] Associated(byte[] header, bool last)
    {
        var data = new byte[HeaderSize + 1];
        header.CopyTo(data, 0);
        data[HeaderSize] = last ? (byte)1 : (byte)0;
        return data;
    }
}

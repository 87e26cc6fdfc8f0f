using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using Privaria.App.Api;
using Privaria.Exam.Package;
using Privaria.Exam.Package.Crypto;

namespace Privaria.App.Services;

/// <summary>The package could not be fetched, decrypted or validated, with a reason safe for a person to read.</summary>
public sealed class PackageException : Exception
{
    public PackageException(string message, Exception? inner = null) : base(message, inner) { }
}

/// <summary>
/// Fetches an encrypted exam package, decrypts it with a content key that is zeroed once decryption is done,
/// and loads it through the shared validator.
/// Downloading resumes with a Range request when a partial file is already on disk, and the finished ciphertext is
/// checked against the size and digest of the download link before the key is ever requested.
/// </summary>
public sealed class PackageDownloader
{
    /// <summary>Tears a socket off a stalled transfer; a hundred-megabyte package legitimately takes minutes.</summary>
    private static readonly TimeSpan ReadTimeout = TimeSpan.FromSeconds(30);

    private const string EncryptedFileName = "package.mospkg";
    private const string PackageFolderName = "package";

    private readonly ApiClient _api;

    public PackageDownloader(ApiClient api) => _api = api;

    /// <summary>
    /// Downloads (or resumes downloading) the encrypted package into the session directory. The reported progress
    /// is the fraction of the artifact already on disk, so a resumed download does not restart the bar at zero.
    /// </summary>
    public async Task<string> DownloadAsync(
        ExamSummary exam, string sessionDir, IProgress<double>? progress, CancellationToken ct)
    {
        Directory.CreateDirectory(sessionDir);
        var file = Path.Combine(sessionDir, EncryptedFileName);
        var link = await _api.CreateDownloadLinkAsync(exam.ExamId, exam.Version, ct).ConfigureAwait(false);
        // A mismatch is only logged; the link's size and digest are what the download is checked
        // against.
        if (!string.Equals(link.Sha256, exam.Sha256, StringComparison.OrdinalIgnoreCase)
            || link.Size != exam.Size)
        {
            // The link describes the artifact the server will serve, so it is the record the download is checked against.
            AppLog.Write($"download link for {exam.ExamId} v{exam.Version} describes another file than the exam list; using the link");
        }
        var url = _api.Resolve(link.Url);

        await FetchAsync(url, file, link.Size, progress, ct).ConfigureAwait(false);

        // Verification also runs when FetchAsync returned early because the file already looked
        // complete.
        var finished = new FileInfo(file).Length;
        var digest = await HashAsync(file, ct).ConfigureAwait(false);
        if (finished != link.Size || !string.Equals(digest, link.Sha256, StringComparison.OrdinalIgnoreCase))
        {
            // A mismatched file is deleted so the next attempt downloads afresh instead of
            // resuming onto bad bytes.
            File.Delete(file);
            throw new PackageException(
                $"downloaded package does not match: {finished} bytes, SHA-256 {digest}; expected {link.Size} bytes, {link.Sha256}");
        }
        progress?.Report(1.0);
        return file;
    }

    /// <summary>
    /// Fetches the content key, decrypts the package, extracts and validates it. The key is zeroed as soon as the
    /// plaintext is on disk, and the encrypted artifact is deleted afterwards.
    /// </summary>
    public async Task<(ExamPackage Package, string Directory)> DecryptAsync(
        ExamSummary exam, string encryptedFile, string sessionDir, CancellationToken ct)
    {
        var contentKey = await _api.GetContentKeyAsync(exam.ExamId, exam.Version, ct).ConfigureAwait(false);
        // The name must match exactly; any other format is refused before the key is decoded.
        if (contentKey.Algorithm != "aes-256-gcm-chunked-v1")
        {
            throw new PackageException("package format '" + contentKey.Algorithm + "' is not supported by this app version");
        }
        byte[] key;
        try
        {
            key = Convert.FromBase64String(contentKey.Key);
        }
        catch (FormatException ex)
        {
            throw new PackageException("the content key is not valid base64", ex);
        }

        var packageDir = Path.Combine(sessionDir, PackageFolderName);
        try
        {
            await Task.Run(() => DecryptAndExtract(encryptedFile, key, sessionDir, packageDir), ct).ConfigureAwait(false);
        }
        finally
        {
            // Zeroing in finally wipes the key even when decryption throws.
            CryptographicOperations.ZeroMemory(key);
        }
        // The ciphertext is removed only after a successful extraction; a failure before this line
        // leaves it on disk, but a failure while loading below does not.
        File.Delete(encryptedFile);

        var package = LoadPackage(packageDir, exam.ExamId);
        return (package, packageDir);
    }

    /// <summary>
    /// Loads and validates a package directory, converting any format problem into a <see cref="PackageException"/>
    /// the candidate-facing layer already knows how to show.
    /// </summary>
    public static ExamPackage LoadPackage(string packageDir, string expectedExamId)
    {
        var load = ExamPackageLoader.Load(packageDir);
        if (!load.IsValid)
        {
            // At most five diagnostics are listed, to keep the message readable.
            throw new PackageException("the exam package is not valid: " + string.Join("; ",
                load.Diagnostics.Take(5).Select(d => $"{d.Path}: {d.Message}")));
        }
        // A valid package that belongs to another exam is rejected.
        if (load.Package!.ExamId != expectedExamId)
        {
            throw new PackageException(
                $"the package holds exam '{load.Package.ExamId}', expected '{expectedExamId}'");
        }
        return load.Package;
    }

    /// <summary>
    /// Decrypts to a temporary zip, then atomically replaces <paramref name="packageDir"/> only after every chunk
    /// authenticates. Extracting or decrypting directly into final files would leave partially written content on
    /// authentication failure.
    /// </summary>
    private static void DecryptAndExtract(string encryptedFile, byte[] key, string sessionDir, string packageDir)
    {
        var tempZip = Path.Combine(sessionDir, "package.zip.tmp");
        try
        {
            using (var input = File.OpenRead(encryptedFile))
            using (var output = File.Create(tempZip))
            {
                PackageCipher.Decrypt(input, output, key);
            }

            // The previous package directory is removed only after every chunk has authenticated.
            if (Directory.Exists(packageDir))
            {
                Directory.Delete(packageDir, recursive: true);
            }
            System.IO.Compression.ZipFile.ExtractToDirectory(tempZip, packageDir);
        }
        catch (Exception ex) when (ex is CryptographicException or InvalidDataException or IOException)
        {
            // A half-written or garbled package must never survive: the next inspection would then trust it.
            if (Directory.Exists(packageDir))
            {
                Directory.Delete(packageDir, recursive: true);
            }
            throw new PackageException("the package could not be decrypted: " + ex.Message, ex);
        }
        finally
        {
            // The temporary zip holds plaintext and is deleted on success and failure alike.
            File.Delete(tempZip);
        }
    }

    /// <summary>
    /// Writes the artifact to <paramref name="file"/>, appending with a Range request when part of it is already
    /// there. A server that ignores the Range header answers with the whole file, and appending that would corrupt
    /// it, so the partial file is discarded and the download starts again.
    /// </summary>
    private async Task FetchAsync(Uri url, string file, long expectedSize, IProgress<double>? progress, CancellationToken ct)
    {
        var existing = File.Exists(file) ? new FileInfo(file).Length : 0L;
        // A file longer than the artifact cannot be a prefix of it, so it is discarded.
        if (existing > expectedSize)
        {
            File.Delete(file);
            existing = 0;
        }
        // With an expected size of zero a request is still sent, because existing is then zero
        // too.
        if (existing == expectedSize && existing > 0)
        {
            // Nothing left to fetch; the caller verifies the bytes against the link digest and size.
            return;
        }

        using var request = new HttpRequestMessage(HttpMethod.Get, url);
        if (existing > 0)
        {
            // The open-ended range asks for everything from offset existing to the end.
            request.Headers.Range = new RangeHeaderValue(existing, null);
        }
        HttpResponseMessage response;
        try
        {
            // ResponseHeadersRead lets the body stream to disk instead of being buffered in memory
            // first.
            response = await _api.Downloads.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct)
                .ConfigureAwait(false);
        }
        catch (HttpRequestException ex)
        {
            throw ApiException.Network(ex);
        }

        using (response)
        {
            // A 416 means the server's file no longer extends past the bytes on disk, so the
            // partial file is deleted and the next attempt starts from zero.
            if (response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                File.Delete(file);
                throw new PackageException("the partial download no longer matches the package; start the download again");
            }
            if (!response.IsSuccessStatusCode)
            {
                throw await ApiClient.ToExceptionAsync(response, ct).ConfigureAwait(false);
            }

            // A 200 answer to a ranged request carries the whole file, so it is written from zero
            // with Create, which truncates the partial bytes.
            var resuming = existing > 0 && response.StatusCode == HttpStatusCode.PartialContent;
            // Progress counts bytes already on disk, so resuming at 40 MB of a 100 MB package
            // reports 0.4 on the first chunk.
            var written = resuming ? existing : 0L;
            var source = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            try
            {
                FileStream target = new(file, resuming ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None);
                await using (target.ConfigureAwait(false))
                {
                    var buffer = new byte[81920];
                    while (true)
                    {
                        // A new linked source for each read means the 30 second timer measures one
                        // stalled read, not the whole transfer.
                        using var readTimeout = CancellationTokenSource.CreateLinkedTokenSource(ct);
                        readTimeout.CancelAfter(ReadTimeout);
                        int read;
                        try
                        {
                            read = await source.ReadAsync(buffer, readTimeout.Token).ConfigureAwait(false);
                        }
                        // A cancellation without a user cancel is the stall timer.
                        catch (Exception ex) when (ex is IOException or HttpRequestException
                            || ex is OperationCanceledException && !ct.IsCancellationRequested)
                        {
                            throw ApiException.Network(ex);
                        }
                        if (read == 0)
                        {
                            break;
                        }
                        // The write uses only the caller's token, so the stall timer never
                        // interrupts a write.
                        await target.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
                        written += read;
                        if (expectedSize > 0)
                        {
                            // Math.Min keeps the bar at 1.0 if the server sends more than
                            // expected; the size check afterwards rejects such a file.
                            progress?.Report(Math.Min(1.0, written / (double)expectedSize));
                        }
                    }
                }
            }
            finally
            {
                // The source stream is not under a using, so it is disposed here on every path.
                await source.DisposeAsync().ConfigureAwait(false);
            }
        }
    }

    /// <summary>SHA-256 over the file as it sits on disk, lowercase hex.</summary>
    private static async Task<string> HashAsync(string file, CancellationToken ct)
    {
        await using var stream = File.OpenRead(file);
        var digest = await SHA256.HashDataAsync(stream, ct).ConfigureAwait(false);
        return Convert.ToHexStringLower(digest);
    }
}

using System.IO;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;

namespace Privaria.App.Services;

/// <summary>The sign-in is saved so the app opens straight to exams. Windows protects the
/// file under the user's Windows account, so another account on the same PC reads gibberish.</summary>
[SupportedOSPlatform("windows")]
public sealed class DpapiTokenStore(string file) : ITokenStore
{
    // Binds the file to this app: ciphertext copied from elsewhere won't open here.
    private static readonly byte[] Entropy = "PrivariaPractice.RefreshToken.v1"u8.ToArray();

    public string? Load()
    {
        // A missing file is the normal first-run state and means no saved sign-in, not an error.
        if (!File.Exists(file)) return null;
        try
        {
            // Only the same Windows account, with the same entropy bytes, can decrypt this;
            // anything else throws CryptographicException.
            byte[] plain = ProtectedData.Unprotect(File.ReadAllBytes(file), Entropy, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plain);
        }
        catch (Exception ex) when (ex is CryptographicException or IOException)
        {
            // Unreadable after all: dropping it asks the user to sign in again, which beats
            // rejecting the refresh on every launch with no feedback.
            AppLog.Write($"stored sign-in could not be read ({ex.GetType().Name}); cleared");
            // Clearing here means the next launch finds no file instead of failing on the same
            // unreadable bytes again.
            Clear();
            return null;
        }
    }

    /// <summary>
    /// Overwrites any earlier sign-in; only one token is ever kept per file.
    /// </summary>
    public void Save(string refreshToken)
    {
        // The folder may not exist yet on first save.
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        byte[] cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(refreshToken), Entropy, DataProtectionScope.CurrentUser);

        // Write then rename, so a crash can't leave a half-written file that fails to decrypt.
        string tmp = file + ".tmp";
        File.WriteAllBytes(tmp, cipher);
        // The rename replaces the old file in one step, so a reader sees either the old token or
        // the new one, never a partial write.
        File.Move(tmp, file, overwrite: true);
    }

    public void Clear()
    {
        // Delete does nothing when the file is already missing, so Clear can be called freely.
        try { File.Delete(file); }
        catch (IOException ex) { AppLog.Write($"could not delete the stored sign-in: {ex.Message}"); }
    }
}

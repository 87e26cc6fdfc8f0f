/*
 * Runs ExamPackager.Pack end to end. It packs the test folder into an encrypted .mospkg file with
 * a manifest, checks the manifest fields, decrypts the file with the manifest's content key,
 * unzips it and loads the result again. A second test shows that an exam with content faults is
 * refused with an exception and that no output folder is created.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using Privaria.Exam.Package.Crypto;

namespace Privaria.Exam.Package.Tests;

public class ExamPackagerTests
{
    [Fact]
    public void Pack_WritesEncryptedPackageAndManifest_ThatDecryptBackToALoadablePackage()
    {
        using var folder = new PackageFolder();
        var output = Directory.CreateTempSubdirectory("pvpk-out-").FullName;
        try
        {
            // Version 3 and Office version "2019" go into the manifest. The file name is built
            // from the exam id and the version, giving "word-t1-v3.mospkg".
            var result = ExamPackager.Pack(folder.Dir, output, 3, "2019");

            var manifest = result.Manifest;
            Assert.Equal(Path.Combine(output, "word-t1-v3.mospkg"), result.PackagePath);
            Assert.Equal(("word-t1", 3, "word", "2019"), (manifest.ExamId, manifest.Version, manifest.App, manifest.OfficeVersion));
            // The maximum is 1000, and the pass score 700 comes from the default, since ValidExam
            // sets none.
            Assert.Equal((PackageCipher.Name, 1000, 700), (manifest.Cipher, manifest.MaxScore, manifest.PassScore));
            Assert.Equal(["vi", "en"], manifest.Languages);
            // t1 has no score, so it takes what is left after t2: 1000 - 400 = 600. t2 has no
            // skill, so its skill is an empty string.
            Assert.Equal([new ManifestTask("p1", "t1", 600, "props"), new ManifestTask("p1", "t2", 400, "")], manifest.Tasks);

            var bytes = File.ReadAllBytes(result.PackagePath);
            // The manifest records the file name, the byte length and the lowercase hex SHA-256 of
            // the encrypted bytes, which is not the hash of the zip.
            Assert.Equal(new ManifestPackage("word-t1-v3.mospkg", bytes.Length, Convert.ToHexStringLower(SHA256.HashData(bytes))),
                manifest.Package);
            // Reading the manifest file back with the loader's JSON options must keep the key and
            // the package entry.
            var written = JsonSerializer.Deserialize<ExamManifest>(File.ReadAllText(result.ManifestPath), ExamPackageLoader.JsonOptions)!;
            Assert.Equal(manifest.ContentKey, written.ContentKey);
            Assert.Equal(manifest.Package, written.Package);

            // The content key is stored as base64 and must decode to 32 bytes.
            var key = Convert.FromBase64String(manifest.ContentKey);
            Assert.Equal(32, key.Length);
            using var zip = new MemoryStream();
            PackageCipher.Decrypt(new MemoryStream(bytes), zip, key);
            var unpacked = Path.Combine(output, "unpacked");
            ZipFile.ExtractToDirectory(zip, unpacked);
            // Every file in the folder is packed, including exam.json and data.xlsx even though no
            // project names data.xlsx. Separators are turned into "/" so the comparison works on
            // every platform.
            Assert.Equal(["data.xlsx", "exam.json", "media/logo.png", "start.docx"],
                Directory.EnumerateFiles(unpacked, "*", SearchOption.AllDirectories)
                    .Select(f => Path.GetRelativePath(unpacked, f).Replace('\\', '/')).Order());
            Assert.True(ExamPackageLoader.Load(unpacked).IsValid);
        }
        finally
        {
            Directory.Delete(output, recursive: true);
        }
    }

    [Fact]
    public void Pack_InvalidPackage_IsRefusedAndWritesNothing()
    {
        using var folder = new PackageFolder(exam => PackageFolder.Project(exam)["startFile"] = "gone.docx");
        // The output folder sits beside the temporary folder rather than inside it, so the Exists
        // check shows that Pack created nothing.
        var output = Path.Combine(folder.Dir, "..", Path.GetFileName(folder.Dir) + "-out");

        var error = Assert.Throws<InvalidDataException>(() => ExamPackager.Pack(folder.Dir, output, 1, "2019"));

        Assert.Contains("file 'gone.docx' not found", error.Message);
        Assert.False(Directory.Exists(output));
    }
}

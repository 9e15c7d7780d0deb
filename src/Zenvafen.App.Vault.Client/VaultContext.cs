/*
 * Reads, writes and opens vault files, and moves their contents between memory, a zip archive and
 * a content folder beside the vault. Every job that reads or creates a vault first gets that
 * vault's key from RequestKeyAsync, by vault id. ReadVault checks the header and decrypts;
 * WriteVault encrypts under a new nonce. VaultOpen lists the archive entries into VaultHelper,
 * VaultSaveNew builds a vault from VaultHelper's list, and VaultContentSaveAndClose zips a content
 * folder back into its vault and then deletes the folder. A vault and its content folder are
 * paired only by name: test.vault goes with test.content.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Obvino.Common.Client.UI;
using Obvino.Common.Http;
using Zenvafen.Client.Context;

namespace Zenvafen.App.Vault.Client;

/// <summary>
/// The vault jobs. A vault file is "ZVLT", the vault id (16 bytes), the nonce (12), the tag (16),
/// then the AES-256-GCM encrypted zip archive of its files. The key comes from the ZENVAFEN app.
/// </summary>
public class VaultContext : CommonContext
{
    private static readonly byte[] Magic = "ZVLT"u8.ToArray();
    /// <summary>
    /// 4 magic + 16 id + 12 nonce + 16 tag = 48 bytes; the ciphertext starts here and is as long as
    /// the plain archive.
    /// </summary>
    private const int HeaderSize = 4 + 16 + 12 + 16;

    public VaultContext(string tunnelServiceUri, IUserInteraction ui) : base(tunnelServiceUri, ui)
    {
    }

    public VaultHelper VaultHelper { get; private set; } = new VaultHelper();

    public VaultWrapper? VaultWrapper { get; private set; }

    public string? ContentFolder { get; set; }

    /// <summary>
    /// The work is synchronous, so the returned task is already complete. A root folder that cannot
    /// be made comes back as an error response, not an exception, and rootPath is not kept.
    /// </summary>
    public static Task<HttpResponseModel<VaultContext>> CreateInitialized(string rootPath, IUserInteraction ui)
    {
        try
        {
            Directory.CreateDirectory(rootPath);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return Task.FromResult(ErrorResponse<VaultContext>($"Cannot create folder {rootPath}: {e.Message}"));
        }
        // The environment variable wins over the built-in address, so a caller can point the app
        // at another tunnel service before start-up.
        var tunnelServiceUri = Environment.GetEnvironmentVariable("ZENVAFEN_TUNNEL_SERVICE_URI")
            ?? "https://tunnel.vault-product.example";
        ui.SetTunnelServiceUri(tunnelServiceUri);
        return Task.FromResult(new HttpResponseModel<VaultContext> { Data = new VaultContext(tunnelServiceUri, ui) });
    }

    public void VaultInit()
    {
        VaultHelper = new VaultHelper();
    }

    public async Task<ResponseModel> VaultOpen(string vaultFile)
    {
        var response = await ReadVault(vaultFile);
        if (response.IsError())
        {
            return response;
        }
        VaultWrapper = response.Data!;
        // This runs only after a successful read, so a failed open leaves the previous file list
        // in place.
        VaultInit();
        using var zip = new ZipArchive(new MemoryStream(VaultWrapper.Archive));
        // Folder entries have an empty Name and are skipped. Each entry maps to where it will sit
        // after extraction: entry docs/c.txt of /x/test.vault maps to /x/test.content/docs/c.txt.
        foreach (var entry in zip.Entries.Where(e => e.Name != ""))
        {
            VaultHelper.Files[entry.FullName] = Path.Combine(GetContentFolder(VaultWrapper.File), entry.FullName);
        }
        return SuccessResponse();
    }

    public string GetContentFolder(string vaultFile)
    {
        // ChangeExtension replaces the extension, or appends one if there is none: /x/test.vault
        // gives /x/test.content, and GetVaultFileNameFromContentFolder reverses this.
        return Path.ChangeExtension(vaultFile, ".content");
    }

    public string GetVaultFileNameFromContentFolder(string contentFolder)
    {
        return Path.ChangeExtension(contentFolder, ".vault");
    }

    public bool IsVaultCloseCommand(string cmdArgument)
    {
        // An argument naming an existing folder is taken as a content folder to save back;
        // anything else is taken as a vault file.
        return Directory.Exists(cmdArgument);
    }

    public string GetContentFolderFromVaultCloseCommand(string cmdArgument)
    {
        // The trailing separator must go: for /x/test.content/ the last segment is empty, so
        // ChangeExtension would give /x/test.content/.vault instead of /x/test.vault.
        return Path.TrimEndingDirectorySeparator(Path.GetFullPath(cmdArgument));
    }

    public async Task<ResponseModel> VaultContentExtract(VaultWrapper vaultWrapper, string contentFolder)
    {
        // The method refuses to extract over an existing folder, so edits already made there are
        // not overwritten.
        if (Directory.Exists(contentFolder))
        {
            return ErrorResponse($"The content folder is already there: {contentFolder}");
        }
        await Task.Run(() => ZipFile.ExtractToDirectory(new MemoryStream(vaultWrapper.Archive), contentFolder));
        return SuccessResponse();
    }

    public void OpenFolder(string path)
    {
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
    }

    public async Task<ResponseModel> VaultContentSaveAndClose(string contentFolder)
    {
        // The vault is read and decrypted again although only its path, id and key are used. So
        // this job also needs a key request, and it fails if the vault file is gone.
        var response = await ReadVault(GetVaultFileNameFromContentFolder(contentFolder));
        if (response.IsError())
        {
            return response;
        }
        var vault = response.Data!;
        var archive = new MemoryStream();
        ZipFile.CreateFromDirectory(contentFolder, archive);
        // With the same id and key but a new nonce, the rewritten vault still opens with the same
        // key.
        await WriteVault(vault.File, vault.Id, vault.Key, archive.ToArray());
        // The folder is deleted only after WriteVault has finished; an exception before this point
        // leaves the folder in place.
        Directory.Delete(contentFolder, true);
        return SuccessResponse();
    }

    public async Task<ResponseModel> VaultSaveNew(string vaultFile)
    {
        // This check comes before the key request, so an empty list costs no pairing and writes no
        // file.
        if (VaultHelper.Files.Count == 0)
        {
            return ErrorResponse("There are no files to save into the vault");
        }
        // Each new vault gets a fresh id, and with it its own key.
        var id = Guid.NewGuid();
        var key = await RequestKeyAsync(id);
        if (key.IsError())
        {
            return key;
        }
        var archive = new MemoryStream();
        // leaveOpen is true so the MemoryStream stays readable after the zip is disposed, which is
        // when the archive is completed.
        using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, true))
        {
            foreach (var (name, path) in VaultHelper.Files)
            {
                zip.CreateEntryFromFile(path, name);
            }
        }
        await WriteVault(vaultFile, id, key.Data!, archive.ToArray());
        return SuccessResponse();
    }

    private async Task<HttpResponseModel<VaultWrapper>> ReadVault(string vaultFile)
    {
        if (!File.Exists(vaultFile))
        {
            return ErrorResponse<VaultWrapper>($"File not found: {vaultFile}");
        }
        var data = await File.ReadAllBytesAsync(vaultFile);
        // A file shorter than 48 bytes, or one without the magic, fails before any key is
        // requested.
        if (data.Length < HeaderSize || !data.AsSpan(0, Magic.Length).SequenceEqual(Magic))
        {
            return ErrorResponse<VaultWrapper>($"Not a vault file: {vaultFile}");
        }
        // Bytes 4 to 19 are read back in the layout that Guid.ToByteArray wrote in WriteVault.
        var id = new Guid(data.AsSpan(Magic.Length, 16));
        var key = await RequestKeyAsync(id);
        if (key.IsError())
        {
            return ErrorResponse<VaultWrapper>(key.Message!);
        }
        var archive = new byte[data.Length - HeaderSize];
        try
        {
            using var aes = new AesGcm(key.Data!, 16);
            // The nonce sits at offset 20 (4 + 16), the tag at 32 (20 + 12), and the ciphertext
            // from 48 on.
            aes.Decrypt(data.AsSpan(20, 12), data.AsSpan(HeaderSize), data.AsSpan(32, 16), archive);
        }
        catch (CryptographicException)
        {
            // A failed tag check throws CryptographicException, so a wrong key and altered bytes
            // both end here.
            return ErrorResponse<VaultWrapper>("The key from your ZENVAFEN app does not open this vault");
        }
        return new HttpResponseModel<VaultWrapper>
        {
            Data = new VaultWrapper(Path.GetFullPath(vaultFile), id, key.Data!, archive)
        };
    }

    private static async Task WriteVault(string vaultFile, Guid id, byte[] key, byte[] archive)
    {
        // A fresh random nonce on each write keeps a nonce from being used twice under the same
        // key, which GCM requires.
        var nonce = RandomNumberGenerator.GetBytes(12);
        var tag = new byte[16];
        var cipher = new byte[archive.Length];
        using (var aes = new AesGcm(key, 16))
        {
            aes.Encrypt(nonce, archive, cipher, tag);
        }
        await File.WriteAllBytesAsync(vaultFile, [.. Magic, .. id.ToByteArray(), .. nonce, .. tag, .. cipher]);
    }
}
